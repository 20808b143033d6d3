-- versVH_Betriebsarten: the business types (Betriebsarten) of a financial loss detail row (versVH).
CREATE TABLE versVH_Betriebsarten (
    versVH int,
    Betriebsarten int
);
