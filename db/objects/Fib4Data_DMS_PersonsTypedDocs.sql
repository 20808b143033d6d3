-- Fib4Data_DMS_PersonsTypedDocs: the documents of the person @PID with their types.
CREATE PROCEDURE Fib4Data_DMS_PersonsTypedDocs
    @PID decimal(18,0)
AS
SELECT Beschreibung, Bezeichnung, DetailID, Erstellt, Kennzeichen, Dokumenttyp
FROM DMS_Dokumente
WHERE Person = @PID
