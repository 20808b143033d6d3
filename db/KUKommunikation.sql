-- KUKommunikation: phone numbers, e-mail addresses and the like of the customers' persons;
-- Newsletter is '1' for a subscription, Rueckruf marks the main entry.
CREATE TABLE KUKommunikation (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Kunden decimal(18,0),
    Person decimal(18,0),
    Art nvarchar(50),
    Nummer nvarchar(100),
    Bemerkung nvarchar(max),
    Rueckruf bit,
    Korrespondenz bit,
    Datenaustauschordner bit,
    Newsletter nvarchar(10),
    Updatedatum datetime,
    Username nvarchar(128)
);
