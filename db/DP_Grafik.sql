-- DP_Grafik: the graphics that templates use.
CREATE TABLE DP_Grafik (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Bezeichnung nvarchar(100)
);
