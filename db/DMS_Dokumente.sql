-- DMS_Dokumente: the documents of the document management, each with its type and the person it belongs to.
CREATE TABLE DMS_Dokumente (
    Kennzeichen uniqueidentifier NOT NULL PRIMARY KEY,
    Person decimal(18,0),
    Dokumenttyp bigint,
    Bezeichnung nvarchar(255),
    Beschreibung nvarchar(max),
    DetailID decimal(18,0),
    Erstellt datetime
);
