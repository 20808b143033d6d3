-- EinstellungenArten: the kinds of per-client setting (Art, e.g. 'ExcelVertragsSpalten').
CREATE TABLE EinstellungenArten (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Art nvarchar(100)
);
