-- versFRS_Betriebsarten: the business types (Betriebsarten) of an FRS detail row (versFRS).
CREATE TABLE versFRS_Betriebsarten (
    versFRS int,
    Betriebsarten int
);
