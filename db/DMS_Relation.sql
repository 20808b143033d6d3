-- DMS_Relation: links a document (Dokument) to a row (Pointer) of a table (Relation).
CREATE TABLE DMS_Relation (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    Dokument decimal(18,0),
    Relation nvarchar(50),
    Pointer decimal(18,0),
    Bezeichnung nvarchar(255),
    Dokumenttyp bigint,
    Autor nvarchar(128),
    Erstellt datetime,
    Kennzeichen uniqueidentifier,
    UpdateDatum datetime
);
