-- MitarbeiterMandant: the clients an employee belongs to, from Eintritt to Austritt.
CREATE TABLE MitarbeiterMandant (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Mitarbeiter decimal(18,0),
    Mandant decimal(18,0),
    Eintritt datetime,
    Austritt datetime,
    Abrechnung bit,
    Austrittsgrund nvarchar(100),
    Updatedatum datetime,
    Username nvarchar(128)
);
