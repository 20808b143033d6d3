-- AnlagementalitaetRuhestand: the retirement investment attitude of a person.
CREATE TABLE AnlagementalitaetRuhestand (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Person decimal(18,0),
    Anlageart int,
    Prioritaet int,
    SPRI int,
    Bemerkung nvarchar(max)
);
