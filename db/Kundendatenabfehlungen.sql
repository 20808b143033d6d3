-- Kundendatenabfehlungen: the trust-center refusals of a customer, each valid from Datum to Gueltigbis.
CREATE TABLE Kundendatenabfehlungen (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    KundeID decimal(18,0),
    AbfehlungsbezeichnungenID decimal(18,0),
    Begruendung nvarchar(max),
    Datum datetime,
    Gueltigbis datetime
);
