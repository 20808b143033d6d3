-- DP_DokPackVorlagen: the templates of a document package, at Position.
CREATE TABLE DP_DokPackVorlagen (
    DP_DokPack int NOT NULL,
    DP_Vorlage int NOT NULL,
    Position int,
    optional bit,
    fuellen bit,
    fuellen_optional bit,
    PRIMARY KEY (DP_DokPack, DP_Vorlage)
);
