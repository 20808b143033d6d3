/*
 * Reads and extends lookup tables through the connection held by ApiService. Each Get method runs
 * one SELECT sorted by its text column and returns that column as a list. The string Update
 * methods compare the given list with a fresh Get and insert only the values not yet stored. They
 * never delete or rename rows, and they finish with another Get so the caller receives the stored,
 * sorted state. Hobbies are the one case keyed by Id: zero means insert, and any other Id updates
 * that row's text.
 */
using System.Data;
using BJ.DB;
using Alnolin.Agenta.Shared;
using Alnolin.Shared;
using Microsoft.Extensions.Options;

namespace Alnolin.Agenta.DB;

public class SetupService : ApiService, ISetupService
{
    /// <summary>
    /// Connection and usvc, which the methods below use, come from the base class through this
    /// constructor.
    /// </summary>
    public SetupService(IDbConnection Connection, IOptions<RepOptions> options, IUserService usvc)
        : base(Connection, options, usvc) { }

    public List<string> GetBetriebsarten()
    {
        return Connection.ExecuteList<string>(
            "SELECT Bezeichnung FROM Betriebsarten ORDER BY Bezeichnung"
        );
    }

    public List<string> GetBeruflicheGefahren()
    {
        return Connection.ExecuteList<string>(
            "SELECT Bezeichnung FROM BeruflicheGefahren ORDER BY Bezeichnung"
        );
    }

    public List<string> GetFehlzeitenArten()
    {
        return Connection.ExecuteList<string>("SELECT Art FROM FehlzeitenArten ORDER BY Art");
    }

    public List<string> GetRechtsformen()
    {
        return Connection.ExecuteList<string>(
            "SELECT Bezeichnung FROM Rechtsformen ORDER BY Bezeichnung"
        );
    }

    public List<HobbyDto> GetHobbys()
    {
        List<HobbyDto> ret = [];
        foreach (
            System.Data.DataRow r in Connection.Fill(
                "SELECT Id, Bezeichnung FROM Hobbys ORDER BY Bezeichnung"
            ).Rows
        )
        {
            // Id is read as decimal; UpdateHobbys treats an Id of 0 as a hobby not yet stored.
            HobbyDto hobby = new HobbyDto { Id = r.Get<decimal>("Id"), Bezeichnung = r.Get<string>("Bezeichnung") };
            ret.Add(hobby);
        }
        return ret;
    }

    public List<string> GetKundenstatus()
    {
        return Connection.ExecuteList<string>("SELECT Art FROM Kundenstatus ORDER BY Art");
    }

    public List<string> GetMitarbeiterstatus()
    {
        return Connection.ExecuteList<string>("SELECT Art FROM Mitarbeiterstatus ORDER BY Art");
    }

    public List<string> GetRabattvereine()
    {
        return Connection.ExecuteList<string>("SELECT Name FROM Rabattvereine ORDER BY Name");
    }

    public List<string> GetZusaetze()
    {
        return Connection.ExecuteList<string>("SELECT Art FROM Mitarbzusaetze ORDER BY Art");
    }

    /// <summary>
    /// Hobbies missing from the list stay in the table. Example: [{Id 0, "X"}, {Id 5, "Y"}] inserts
    /// X and renames row 5 to Y, while an Id that matches no row changes nothing. The insert
    /// supplies no Id, so the new row's Id comes from the table itself and appears only in the list
    /// re-read at the end.
    /// </summary>
    public List<HobbyDto> UpdateHobbys(List<HobbyDto> hobbys)
    {
        string Update = "UPDATE Hobbys SET Bezeichnung=@B WHERE ID=@ID";
        string Insert = "INSERT INTO Hobbys (Bezeichnung) VALUES (@B)";

        foreach (var item in hobbys)
        {
            if (item.Id == 0)
            {
                Connection.Execute(Insert, "@B", item.Bezeichnung);
            }
            else
            {
                Connection.Execute(Update, "@B", item.Bezeichnung, "@ID", item.Id);
            }
        }
        return GetHobbys();
    }

    public List<string> UpdateKundenstatus(List<string> neu)
    {
        List<string> vorhandene = GetKundenstatus();
        // Except yields the distinct values of neu that are absent from vorhandene, compared with
        // case-sensitive string equality: for neu ["A", "D", "D"] and stored ["A", "B"], only "D"
        // is inserted, once, and "B" stays. An empty list inserts nothing.
        IEnumerable<string> fehlende = neu.Except(vorhandene);
        string Insert = "INSERT INTO Kundenstatus (Art) VALUES (@Art)";
        foreach (var eintrag in fehlende)
        {
            Connection.Execute(Insert, "@Art", eintrag);
        }
        return GetKundenstatus();
    }

    public List<string> UpdateMitarbeiterstatus(List<string> neu)
    {
        List<string> vorhandene = GetMitarbeiterstatus();
        IEnumerable<string> fehlende = neu.Except(vorhandene);
        string Insert = "INSERT INTO Mitarbeiterstatus (Art) VALUES (@Art)";
        foreach (var eintrag in fehlende)
        {
            Connection.Execute(Insert, "@Art", eintrag);
        }
        return GetMitarbeiterstatus();
    }

    public List<string> UpdateZusaetze(List<string> neu)
    {
        List<string> vorhandene = GetZusaetze();
        IEnumerable<string> fehlende = neu.Except(vorhandene);
        string Insert = "INSERT INTO MitarbZusaetze (Art) VALUES (@Art)";
        foreach (var eintrag in fehlende)
        {
            Connection.Execute(Insert, "@Art", eintrag);
        }
        return GetZusaetze();
    }

    public List<string> UpdateBetriebsarten(List<string> neu)
    {
        List<string> vorhandene = GetBetriebsarten();
        IEnumerable<string> fehlende = neu.Except(vorhandene);
        string Insert =
            "INSERT INTO Betriebsarten (Bezeichnung, Username) VALUES (@Bezeichnung, @Username)";
        foreach (var eintrag in fehlende)
        {
            // Each new row records the current user's name, or "unbekannt" when that name is null.
            Connection.Execute(Insert, "@Bezeichnung", eintrag, "@Username", usvc.Current.Username ?? "unbekannt");
        }
        return GetBetriebsarten();
    }

    public List<string> UpdateBeruflicheGefahren(List<string> neu)
    {
        List<string> vorhandene = GetBeruflicheGefahren();
        IEnumerable<string> fehlende = neu.Except(vorhandene);
        string Insert = "INSERT INTO BeruflicheGefahren (Bezeichnung) VALUES (@Bezeichnung)";
        foreach (var eintrag in fehlende)
        {
            Connection.Execute(Insert, "@Bezeichnung", eintrag);
        }
        return GetBeruflicheGefahren();
    }

    public List<string> UpdateFehlzeitenArten(List<string> neu)
    {
        List<string> vorhandene = GetFehlzeitenArten();
        IEnumerable<string> fehlende = neu.Except(vorhandene);
        string Insert = "INSERT INTO FehlzeitenArten (Art) VALUES (@Art)";
        foreach (var eintrag in fehlende)
        {
            Connection.Execute(Insert, "@Art", eintrag);
        }
        return GetFehlzeitenArten();
    }

    public List<string> UpdateRabattvereine(List<string> neu)
    {
        List<string> vorhandene = GetRabattvereine();
        IEnumerable<string> fehlende = neu.Except(vorhandene);
        string Insert = "INSERT INTO Rabattvereine (ID, Name, Kuerzel, Username) VALUES (@ID, @Name, @Kuerzel, @Username)";
        foreach (var eintrag in fehlende)
        {
            // NewId reads MAX(ID)+1 anew for every row, so each insert in the loop gets the number
            // after the previous one; the entry's text fills both Name and Kuerzel.
            Connection.Execute(Insert, "@ID", Util.NewId(Connection, null, "Rabattvereine", "ID"), "@Name", eintrag, "@Kuerzel", eintrag, "@Username", usvc.Current.Username ?? "unbekannt");
        }
        return GetRabattvereine();
    }

    public List<string> UpdateRechtsformen(List<string> Rechtsformen)
    {
        List<string> vorhandene = GetRechtsformen();
        IEnumerable<string> fehlende = Rechtsformen.Except(vorhandene);
        string Insert = "INSERT INTO Rechtsformen (Bezeichnung, JuristischePerson) VALUES (@Bezeichnung, @JuristischePerson)";
        foreach (var eintrag in fehlende)
        {
            // New legal forms are always stored with JuristischePerson set to false.
            Connection.Execute(Insert, "@Bezeichnung", eintrag, "@JuristischePerson", false);
        }
        return GetRechtsformen();
    }
}
