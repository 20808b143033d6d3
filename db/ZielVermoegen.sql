-- ZielVermoegen: the asset goals of a person, one row per kind of goal (ZielArt).
CREATE TABLE ZielVermoegen (
    PersonID decimal(18,0) NOT NULL,
    ZielArt int NOT NULL,
    Anlagehorizont int,
    ZielDatum datetime,
    BeginnZahlung decimal(18,2),
    FolgeZahlung decimal(18,2),
    FolgeZahlungsDatum datetime,
    FolgeRate decimal(18,2),
    FolgeRatenBeginn datetime,
    FolgeRatenDauer int,
    KreditArt nvarchar(50),
    KreditBetrag decimal(18,2),
    KreditLaufzeit int,
    LiquidierbarkeitFrist int,
    AusschuettungsModus int,
    Freitext nvarchar(max),
    PRIMARY KEY (PersonID, ZielArt)
);
