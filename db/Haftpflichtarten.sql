-- Haftpflichtarten: the liability types a liability product (Sparte PH) may have.
CREATE TABLE Haftpflichtarten (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Haftpflichtart nvarchar(100)
);
