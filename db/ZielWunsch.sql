-- ZielWunsch: the wishes of a person of a customer; ZW_KostenLeer holds the planned costs as text.
CREATE TABLE ZielWunsch (
    ZielWunschId decimal(18,0) IDENTITY(1,1) PRIMARY KEY,
    Kunden decimal(18,0),
    ZW_PersonID decimal(18,0),
    ZW_Prio_Immobilienerwerb int,
    ZW_Prio_Auszahlungsplan int,
    ZW_Prio_Nachfolgeplanung int,
    ZW_Prio_Ausbildung int,
    ZW_Prio_Selbststaendigkeit int,
    ZW_KostenLeer nvarchar(50),
    ZW_KostenWann int,
    ZW_Sonst nvarchar(100),
    ZW_SonstBtr decimal(18,2),
    ZW_SonstWann int,
    ZW_LastUpdate datetime
);
