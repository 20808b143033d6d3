-- RegMitarbeiter: the registrations of the employees with an authority (Behoerde, a person).
CREATE TABLE RegMitarbeiter (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Mitarbeiter decimal(18,0),
    Von datetime,
    Bis datetime,
    Behoerde decimal(18,0),
    Paragraph nvarchar(15),
    Typ tinyint,
    Nummer nvarchar(50),
    Updatedatum datetime,
    Username nvarchar(128)
);
