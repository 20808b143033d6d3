-- VersWGV_Betriebsarten: the business types (Betriebsarten) of a residential building detail row (VersWGV).
CREATE TABLE VersWGV_Betriebsarten (
    VersWGV bigint,
    Betriebsarten int
);
