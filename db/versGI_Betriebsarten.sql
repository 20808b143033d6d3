-- versGI_Betriebsarten: the business types (Betriebsarten) of a commercial property detail row (versGI).
CREATE TABLE versGI_Betriebsarten (
    versGI int,
    Betriebsarten int
);
