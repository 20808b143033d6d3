-- versFRS_Betriebsarten: the business types (Betriebsarten) of an FRS detail row (versFRS).
CREATE TABLE versFRS_Betriebsarten (
    versFRS decimal(18,0),
    Betriebsarten int
);
