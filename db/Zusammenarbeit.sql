-- Zusammenarbeit: per person and cooperation document type, the document (its Kennzeichen) that documents it.
CREATE TABLE Zusammenarbeit (
    Person decimal(18,0) NOT NULL,
    Dokumenttyp bigint NOT NULL,
    Kennzeichen uniqueidentifier,
    PRIMARY KEY (Person, Dokumenttyp)
);
