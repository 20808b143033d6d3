/*
 * Gathers, for one employee, the customers with pending events and groups those events per person.
 * GetKunden first resolves the given number to employee IDs, then runs six loaders one after
 * another: open follow-ups on contracts, five kinds of resubmissions read through stored
 * procedures, and pension life insurance contracts ending within about a year. All loaders append
 * to one shared list and reuse an entry whose PersonID matches. The entry's customer ID, number
 * and name therefore come from whichever loader saw that person first. Each entry's Ereignise
 * dictionary maps an event kind to its list.
 */
using BJ.Collections;
using BJ.DB;
using Alnolin.Agenta.Performance;
using Alnolin.Shared;
using K = Alnolin.Agenta.Performance.KundenDto;
using Microsoft.Extensions.Options;
using System.Data;

namespace Alnolin.Agenta.DB;
public class PerformanceService(IDbConnection Connection, IOptions<RepOptions> options, IUserService usvc) : ApiService(Connection, options, usvc), IPerformanceService
{
    private const string WIEDERVORLAGE = "Wiedervorlagedatum";
    public async Task<List<K>> GetKunden(decimal maid)
    {
        List<K> Kunden = new List<K>();

        // The argument is matched against both ID and IdentifikationsID, so one value can yield
        // several employee IDs, and all of them are passed to every loader.
        string s = "Select ID from Mitarbeiter where ID = @MAID or IdentifikationsID = @MAID";
        List<decimal> MAIDs = Connection.ExecuteList<decimal>(s, new object[] { "@MAID", maid });

        // The loaders paste the IDs into an IN list or a procedure argument, so nothing runs for
        // an unknown employee and the empty list is returned instead.
        if (MAIDs.Count > 0)
        {
            // Lade offene Nacharbeiten (Ereignis 1)
            await AddServiceauftraege(Kunden, MAIDs);

            // Lade WVL - Versicherungsverträge (Ereignis 0)
            await this.AddWvlEreignis<KundenDto.WvlVertraegeDto>(
                Kunden, MAIDs, "WvlVertraege", "VID");

            // Lade WVL - Beratungen (Ereignis 0)
            await this.AddWvlEreignis<KundenDto.WvlBeratungDto>(
                Kunden, MAIDs, "WvlBeratung", "BID");

            // Lade WVL - Gesprächsprotokolle (Ereignis 0)
            await this.AddWvlEreignis<KundenDto.WvlGespraechsprotokollDto>(
                Kunden, MAIDs, "WvlGespraechsprotokoll", "GID");

            // Lade WVL - Jahresgespräche (Ereignis 0)
            await this.AddWvlEreignis<KundenDto.WvlJahresgespraechDto>(
                Kunden, MAIDs, "WvlJahresgespraech", "KBID");

            // Lade WVL - Selbstgelegt (Ereignis 0)
            await this.AddWvlEreignis<KundenDto.WvlSelbstgelegtDto>(
                Kunden, MAIDs, "WvlSelbstgelegt", "KBID");

            // Lade alle Kunden, deren Lebensversicherung in den nächsten zwölf Monaten endet (Ereignis 2)
            await AddAuslaufendeLV(Kunden, MAIDs);
        }

        return Kunden;
    }

    /// <summary>
    /// Adds follow-ups on contracts of the employees' customers that are not marked info-only and
    /// have no completion date. Customers named with one of the two CHAR(255) placeholder values
    /// are excluded, as in the other queries here.
    /// </summary>
    private async Task AddServiceauftraege(List<K> Kunden, List<decimal> maids)
    {
        //Nacharbeiten auf Vertraege
        string s = @"
        SELECT Kunden.ID AS KID, vn.ID AS VNID, Kunden.Nummer AS KNR, dbo.VollerName(vn.Vorname, vn.[Name]) AS Vollername, 
        Nacharbeiten.id AS NID, Nacharbeiten.Erledigtermin, Nacharbeiten.Grundlang AS Beschreibung
        FROM Kunden 
        JOIN Vertraege ON Kunden.ID = Vertraege.Kunden 
        JOIN Mitarbeiter ON Mitarbeiter.ID = Kunden.Mitarbeiter 
        JOIN Nacharbeiten ON Nacharbeiten.Vertraege = Vertraege.Id
        JOIN Person AS vn ON vn.ID = Vertraege.Person
        WHERE Mitarbeiter.ID IN (" + maids.Concatenate(",") + @")
        AND ISNULL(NurInfo, 0) != 1
        AND Erledigtdatum IS NULL
        AND ISNULL(Kunden.Name, '') NOT IN ('Neue' + CHAR(255) + 'Firma', 'Neuer' + CHAR(255) + 'Haushalt')";

        DataTable d = await Connection.FillAsync(s);

        foreach (DataRow row in d.Rows)
        {
            decimal VNID = row.Get<decimal>("VNID");
            // Entries are keyed by the policyholder's person ID rather than the customer ID, so
            // contracts of the same person collect in one entry. The lookup is a linear scan for
            // each row.
            KundenDto? k = Kunden.Where(k => k.PersonID == VNID).FirstOrDefault();
            if (k == null)
            {
                k = new KundenDto
                {
                    KundenID = row.Get<decimal>("KID"),
                    Kundennummer = row.Get("KNR"),
                    PersonID = VNID,
                    Vollername = row.Get("Vollername"),
                    Ereignise = new Dictionary<K.Ereignis, List<K.EreignisDto>>(),
                };
                Kunden.Add(k);
            }

            var nac = new K.ServiceauftragsDto()
            {
                ID = row.Get<decimal>("NID"),
                Termin = row.Get<DateTime>("Erledigtermin"),
                Beschreibung = row.Get("Beschreibung")
            };

            if (!k.Ereignise.ContainsKey(K.Ereignis.OpenNachArbeit))
            {
                k.Ereignise.Add(K.Ereignis.OpenNachArbeit, new List<K.EreignisDto>());
            }

            k.Ereignise[K.Ereignis.OpenNachArbeit].Add(nac);
        }
    }

    /// <summary>
    /// Runs the named resubmission procedure and files each kept row as a T under
    /// Ereignis.Wiedervorlage. All five kinds therefore share one list per person and are told
    /// apart only by their DTO type. idFeldName names the column that holds the source record's ID,
    /// which differs per procedure.
    /// </summary>
    private async Task AddWvlEreignis<T>(List<K> kunden, List<decimal> maids, string prozedurName, string idFeldName) where T : KundenDto.EreignisDto, new()
    {
        DateTime now = DateTime.Now;

        // Arguments are the employee IDs as one comma-separated string, null, a fixed lower date
        // bound, today's date as yyyyMMdd and a constant last value, so everything due up to today
        // is returned.
        string sql = $"EXEC {prozedurName} '{maids.Concatenate(",")}', null, '17530101', '{now:yyyyMMdd}', 'Oskar';";
        DataTable wvls = await Connection.FillAsync(sql);

        // Rows whose customer is dropped here, because the ID is unknown in Kunden or the customer
        // has a placeholder name, are skipped below.
        HashSet<decimal> gefilterteKunden = GetSichtbareKunden(wvls.AsList<decimal>("KundenID", false));

        foreach (DataRow re in wvls.Rows)
        {
            if (gefilterteKunden.Contains(re.Get<decimal>("KundenID")))
            {
                decimal PID = re.Get<decimal>("PID");
                KundenDto? m = kunden.Where(k => k.PersonID == PID).FirstOrDefault();
                if (m == null)
                {
                    m = new KundenDto
                    {
                        KundenID = re.Get<decimal>("KundenID"),
                        Kundennummer = re.Get("KNR"),
                        PersonID = PID,
                        Vollername = (re.Get("Vorname") + " " + re.Get("Name")).Trim(),
                        Ereignise = [],
                    };
                    kunden.Add(m);
                }

                var wvl = new T
                {
                    ID = re.Get<decimal>(idFeldName),
                    Termin = re.Get<DateTime>(PerformanceService.WIEDERVORLAGE),
                    Beschreibung = re.Get("fGrund"),
                };

                if (!m.Ereignise.ContainsKey(K.Ereignis.Wiedervorlage))
                {
                    m.Ereignise.Add(K.Ereignis.Wiedervorlage, new List<K.EreignisDto>());
                }

                m.Ereignise[K.Ereignis.Wiedervorlage].Add(wvl);
            }
        }
    }

    /// <summary>
    /// Adds 'Vorsorge' life insurance contracts that are not Riester or Rürup funded and whose
    /// status valid right now is 'Vertrag', 'Beitragsfrei', 'Fremdvertrag' or 'Ruhend'. Customers
    /// are reached through KundenPersonen, so a person linked to several of these customers yields
    /// one row per link.
    /// </summary>
    private async Task AddAuslaufendeLV(List<K> kunden, List<decimal> maids)
    {
        // DATEDIFF counts month boundaries, not elapsed time: a contract ending on the 28th,
        // twelve months after a run on the 15th, gives 12 and is kept, although it is a little
        // over a year away. The >= test removes contracts that ended earlier this month, which
        // also give 0.
        string s = @"
          SELECT vn.ID AS VNID, RTRIM(LTRIM(ISNULL(vn.Vorname, '') + ' ' + vn.[Name])) AS VN_Vollername, k.Nummer AS KNR, 
          v.ID AS VID, k.ID AS KID, v.Antragsnummer, v.Endedatum AS Vertragsende, 
          ISNULL(lv.LV_AblaufLst, 0) AS Kapital
          FROM Vertraege AS v
          JOIN Person AS vn ON vn.ID = v.Person
          JOIN KundenPersonen AS kp ON kp.PersonID = vn.ID
          JOIN Kunden AS k ON k.ID = kp.KundenID
            AND k.Mitarbeiter IN (" + maids.Concatenate(",") + @")
          JOIN VersLV AS lv ON lv.LV_PoliceRef = v.ID
            AND NOT ISNULL(lv.LV_Foerderungsart, '') IN('Riester', 'Rürup')
          JOIN Produkte AS prod ON prod.ID = v.Produkte
          JOIN Sparten AS s ON s.Nummer = prod.Sparte
            AND s.Gruppe = 'Vorsorge'
          JOIN Vertragsstatus AS vs ON vs.Vertraege = v.ID
            AND CURRENT_TIMESTAMP BETWEEN vs.Datum AND vs.Gueltigbis
            AND vs.Status IN('Vertrag', 'Beitragsfrei', 'Fremdvertrag', 'Ruhend')
          WHERE DATEDIFF(MONTH, CURRENT_TIMESTAMP, v.Endedatum) BETWEEN 0 AND 12
          AND v.Endedatum >= CURRENT_TIMESTAMP
          AND ISNULL(k.Name, '') NOT IN ('Neue' + CHAR(255) + 'Firma', 'Neuer' + CHAR(255) + 'Haushalt')
          ORDER BY v.Endedatum ASC";

        DataTable d = await Connection.FillAsync(s);

        // Rows arrive ordered by end date, so each person's AuslaufendeLV list is ascending by
        // Termin.
        foreach (DataRow re in d.Rows)
        {
            decimal PID = re.Get<decimal>("VNID");
            KundenDto? m = kunden.Where(k => k.PersonID == PID).FirstOrDefault();
            if (m == null)
            {
                m = new KundenDto
                {
                    KundenID = re.Get<decimal>("KID"),
                    Kundennummer = re.Get("KNR"),
                    PersonID = PID,
                    Vollername = re.Get("VN_vollername"),
                    Ereignise = [],
                };
                kunden.Add(m);
            }

            var lv = new K.AuslaufendeLVDto()
            {
                ID = re.Get<decimal>("VID"),
                Termin = re.Get<DateTime>("Vertragsende"),
                Beschreibung = $"Kapital zur Auszahlung: {re.Get<decimal>("Kapital"):#,##0.}€",
            };

            if (!m.Ereignise.ContainsKey(K.Ereignis.AuslaufendeLV))
            {
                m.Ereignise.Add(K.Ereignis.AuslaufendeLV, new List<K.EreignisDto>());
            }

            m.Ereignise[K.Ereignis.AuslaufendeLV].Add(lv);
        }
    }

    /// <summary>
    /// Reduces customer IDs to those present in Kunden without a placeholder name and returns them
    /// as a set for fast membership tests. Duplicates are removed before the temp table is filled.
    /// </summary>
    private HashSet<decimal> GetSichtbareKunden(List<decimal> kundenIds)
    {
        kundenIds = kundenIds.Distinct().ToList();

        if (kundenIds.Count == 0)
        {
            // Kein SQL ausführen bei leerer Menge
            return new HashSet<decimal>();
        }

        // Temp-Table erstellen und befüllen
        Connection.Inject(kundenIds, "#tmpKIDs", "ID");

        // Finale Abfrage + Cleanup
        string sql = @"SELECT k.ID FROM Kunden k JOIN #tmpKIDs x ON x.ID = k.ID WHERE ISNULL(k.Name, '') NOT IN ('Neue' + CHAR(255) + 'Firma', 'Neuer' + CHAR(255) + 'Haushalt'); DROP TABLE #tmpKIDs";

        // The query and the DROP run in one batch on the same connection, so #tmpKIDs is gone
        // before the next call fills it again. This query runs synchronously, unlike the others.
        return Connection.Fill(sql).AsList<decimal>("ID", false).ToHashSet();
    }
}
