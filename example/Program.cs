// The library's start: a database from the SQL Server stand-in, the real BueroService as a host
// builds it, an office saved and loaded back.
using Alnolin.Agenta.DB;
using Alnolin.Agenta.Shared;
using Alnolin.Shared;
using Microsoft.Extensions.Options;
using SqlServerStandIn;

using var db = StandInDatabase.Create();
using var connection = db.OpenConnection();
var buero = new BueroService(connection, Options.Create(new RepOptions()), new Benutzer());

var neu = await buero.Update(new BueroDto
{
    Name = "Filiale Nord",
    Adresse = new Adresse { Strasse = "Hafenstraße", Hausnummer = "12", Postleitzahl = "20457", Ort = "Hamburg", Landeskennzeichen = "D" },
});
var geladen = await buero.GetSingle(neu.Id);
Console.WriteLine($"Büro {geladen.Nummer} (ID {geladen.Id}): {geladen.Name}, {geladen.Adresse.Strasse} {geladen.Adresse.Hausnummer}, {geladen.Adresse.Postleitzahl} {geladen.Adresse.Ort}");

/// <summary>The signed-in user that a host hands in.</summary>
class Benutzer : IUserService
{
    public GenericUser Current { get; } = new() { MAID = 1, Username = "beispiel" };
    public decimal[] GetRollenMandanten(Rolle.Typen typ) => [];
}
