-- versBH_Betriebsarten: the business types (Betriebsarten) of a business liability detail row (versBH).
CREATE TABLE versBH_Betriebsarten (
    versBH int,
    Betriebsarten int
);
