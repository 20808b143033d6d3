-- DP_VorlagenGrafiken: the graphics of a template.
CREATE TABLE DP_VorlagenGrafiken (
    DP_Vorlage int NOT NULL,
    DP_Grafik int NOT NULL,
    PRIMARY KEY (DP_Vorlage, DP_Grafik)
);
