-- Zahlweisen: the payment intervals, by the letter stored in Vertraege.Zahlweise (Kurz).
CREATE TABLE Zahlweisen (
    Kurz nvarchar(1) NOT NULL PRIMARY KEY
);
