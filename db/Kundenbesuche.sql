-- Kundenbesuche: the customer contacts; Art 'Jahresgespräch' marks an annual review,
-- Wiedervorlage a follow-up date the employee set himself.
CREATE TABLE Kundenbesuche (
    ID decimal(18,0) NOT NULL PRIMARY KEY,
    Kunden decimal(18,0),
    Mitarbeiter decimal(18,0),
    Zeit datetime,
    Art nvarchar(50),
    Grund nvarchar(100),
    Wiedervorlage datetime
);
