-- MAKommunikation: the phone numbers, e-mail addresses and the like of the employees.
CREATE TABLE MAKommunikation (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Mitarbeiter decimal(18,0),
    Art nvarchar(50),
    Nummer nvarchar(100),
    Updatedatum datetime,
    Username nvarchar(128)
);
