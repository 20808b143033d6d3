-- versFRS: the details of a company legal protection contract (Vertraege).
CREATE TABLE versFRS (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Vertraege decimal(18,0),
    Versicherungssumme money,
    MitarbeiterVollzeit int,
    MitarbeiterTeilzeit int,
    Jahresumsatz money,
    VS_Unbegrenzt bit,
    Selbstbehalt money,
    Bedingungswerk nvarchar(100),
    VersichertesRisiko int,
    WeiterePrivatRS_GF nvarchar(200),
    AnzahlPKW int,
    AnzahlLKW int,
    AnzahlAnhaenger int,
    Inkassodienstleistung bit,
    RechtsberatungTelefonisch bit
);
