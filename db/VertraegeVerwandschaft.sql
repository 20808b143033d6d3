-- VertraegeVerwandschaft: contracts related to a contract (Vertraege -> Verwandt), with the degree (VerwGrad) and since when.
CREATE TABLE VertraegeVerwandschaft (
    Vertraege decimal(18,0) NOT NULL,
    Verwandt decimal(18,0) NOT NULL,
    VerwGrad int,
    Seit datetime,
    PRIMARY KEY (Vertraege, Verwandt)
);
