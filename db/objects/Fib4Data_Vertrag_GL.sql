-- Fib4Data_Vertrag_GL: the glass insurance details (VersGlasV) under the names the contract service reads.
CREATE VIEW Fib4Data_Vertrag_GL AS
SELECT HGV_PoliceRef AS PoliceRef, HGV_ID AS GLID, HGV_WohnFlaeche AS WohnFlaeche, HGV_Kochfelder AS Kochfelder, HGV_VolAqua AS VolAqua,
       HGV_Terrarien AS Terrarien, HGV_Vorschaeden_Art AS VorschaedenArt, HGV_Vorschaeden_Hoehe AS VorschaedenHoehe,
       HGV_Versicherungssumme AS Versicherungssumme, HGV_WohnTyp AS WohnTyp, HGV_VorvertragGekuendigtDurch AS VorvertragGekuendigtDurch
FROM VersGlasV
