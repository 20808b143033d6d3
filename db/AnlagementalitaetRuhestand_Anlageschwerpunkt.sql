-- AnlagementalitaetRuhestand_Anlageschwerpunkt: the share (Aufteilung) of each regional focus (1..7) of a retirement attitude.
CREATE TABLE AnlagementalitaetRuhestand_Anlageschwerpunkt (
    AnlagementalitaetRuhestand int NOT NULL,
    Anlageschwerpunkte int NOT NULL,
    Aufteilung int,
    PRIMARY KEY (AnlagementalitaetRuhestand, Anlageschwerpunkte)
);
