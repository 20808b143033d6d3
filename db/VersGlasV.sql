-- VersGlasV: the glass insurance details of a contract (HGV_PoliceRef), line GL.
CREATE TABLE VersGlasV (
    HGV_ID bigint IDENTITY(1,1) PRIMARY KEY,
    HGV_PoliceRef decimal(18,0),
    HGV_WohnFlaeche smallint,
    HGV_Kochfelder smallint,
    HGV_VolAqua smallint,
    HGV_Terrarien smallint,
    HGV_WohnTyp nvarchar(30),
    HGV_Vorschaeden_Art nvarchar(40),
    HGV_Vorschaeden_Hoehe money,
    HGV_Versicherungssumme money,
    HGV_VorvertragGekuendigtDurch tinyint
);
