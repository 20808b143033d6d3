-- versDEP: the depot of a contract; its positions are in DEP_Positionen. Lfd_Zahlweise is the letter of the payment interval.
CREATE TABLE versDEP (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    Vertraege decimal(18,0),
    VN2 decimal(18,0),
    Ausgabeaufschlag decimal(4,2),
    Rendite decimal(18,2),
    Verwendungszweck nvarchar(30),
    SonstVerw nvarchar(255),
    Lfd_Beitrag money,
    Lfd_Zahlweise nvarchar(1),
    Auszahlungsplan_LiquiVon datetime,
    Auszahlungsplan_LiquiBis datetime
);
