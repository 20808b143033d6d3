-- BER_Beratung: the consultations of a customer; Folgetermin is the follow-up date.
CREATE TABLE BER_Beratung (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Kunde decimal(18,0),
    Mitarbeiter decimal(18,0),
    AufgabenFDL nvarchar(max),
    Folgetermin datetime,
    Notizen nvarchar(max),
    AufgabenKunde nvarchar(max),
    AufgabenAssistenz nvarchar(max),
    AufgabenSpezialist nvarchar(max),
    Username nvarchar(128),
    Updatedatum datetime
);
