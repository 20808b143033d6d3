-- VersTRA: the transport insurance details of a contract (Vertraege).
CREATE TABLE VersTRA (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Vertraege decimal(18,0),
    VersUmfang int,
    Werkvers_Umsatz money,
    Werkvers_VSFahrzeuge money,
    Werkvers_Fahrzeuge int,
    Werkvers_VS money,
    Warentransport_Umsatz money,
    Warentransport_VS money,
    Warentransport_Police smallint,
    Fracht_Haftungshoehe smallint,
    Fracht_Anzahl35 int,
    Fracht_Anzahl75 int,
    Fracht_Anzahl12 int,
    Fracht_AnzahlUe12 int,
    Aus_Anschrift nvarchar(350),
    Aus_VS money,
    Reisegep_Personen int,
    Reisegep_VS money
);
