-- DMS_Dokument: the stored files of the document management, with their SHA-512 hash.
CREATE TABLE DMS_Dokument (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    Bezeichnung nvarchar(255),
    Content varbinary(max),
    Hash varbinary(64),
    Mimetyp nvarchar(100),
    Extension nvarchar(10),
    Signiert bit,
    Kennzeichen uniqueidentifier,
    Username nvarchar(128),
    Updatedatum datetime
);
