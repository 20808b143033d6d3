-- Einnahmen: the income of a person.
CREATE TABLE Einnahmen (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Person decimal(18,0),
    EI_EinkBrutto_pm decimal(18,2),
    EI_AnzahlGehalt decimal(18,2),
    EI_SozEink_pa decimal(18,2),
    EI_Gehaltsfortzahlung decimal(18,2),
    EI_EinkBrutto_pa decimal(18,2),
    EI_Berechnungsgrundlage decimal(18,2),
    EI_EinkNetto_pm decimal(18,2),
    EI_EinkzuVerJahr_pa decimal(18,2),
    Updatedatum datetime
);
