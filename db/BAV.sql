-- BAV: the company pension data of a contract (BAV_VPRef), at most one row per contract.
CREATE TABLE BAV (
    BAV_ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    BAV_VPRef decimal(18,0),
    BAV_Durchfuehrungsweg nvarchar(50),
    BAV_Finanzierungdurch nvarchar(50),
    BAV_Tarifoption int,
    BAV_PauschSteuer bit,
    BAV_PauschSteuerzahlt nvarchar(50),
    BAV_Anspruch_AR money,
    BAV_Anspruch_HR money,
    BAV_Anspruch_BU money,
    BAV_Anspruch_Kapital money,
    BAV_gespaltenesBezugsrecht bit,
    BAV_Hybridprodukt bit,
    BAV_Fondsname nvarchar(100),
    BAV_LastUpdate datetime
);
