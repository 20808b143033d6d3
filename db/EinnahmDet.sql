-- EinnahmDet: single income entries of a person; Einkunftsart 1 child benefit, 3 maintenance, 4..10 the kinds of income; ED_Zahlweise1 'M' monthly.
CREATE TABLE EinnahmDet (
    ID decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    Person decimal(18,0),
    Einkunftsart int,
    ED_Betrag money,
    ED_Zahlweise1 nvarchar(1),
    ED_DatumVon datetime,
    ED_DatumBis datetime
);
