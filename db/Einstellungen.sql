-- Einstellungen: settings by name (Art), their value as text (numbers in German format).
CREATE TABLE Einstellungen (
    Art nvarchar(100) NOT NULL PRIMARY KEY,
    Wert nvarchar(max)
);
