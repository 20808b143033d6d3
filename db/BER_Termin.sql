-- BER_Termin: the meetings of a consultation, whose conversation protocol the Berater keeps.
CREATE TABLE BER_Termin (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Beratung int,
    Berater decimal(18,0),
    Zeit datetime,
    Anlass nvarchar(255),
    Ort nvarchar(200),
    Beisitzer decimal(18,0),
    Teilnehmer int,
    Kontaktart tinyint,
    SonstigerAnlass nvarchar(200),
    Weitere nvarchar(max),
    SMS nvarchar(50),
    Username nvarchar(128),
    Updatedatum datetime
);
