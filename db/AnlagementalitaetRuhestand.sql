-- AnlagementalitaetRuhestand: the retirement investment attitude of a person.
CREATE TABLE AnlagementalitaetRuhestand (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Person decimal(18,0),
    Anlageart int,
    Prioritaet int,
    SPRI int,
    Bemerkung nvarchar(max),
    Frage1 int,
    Frage2 int,
    Frage3 int,
    Frage4 int
);
