/*
 * Runs the contract search and the data access around it. BuildQuery turns a Fib4SuchDto into a
 * filtered SQL query over Vertragsanzeige, limited to the current user's own Mandanten. Suche then
 * runs that query and keeps only rows the user may display. Named search templates are stored and
 * loaded per user in Selektionen. The same class inserts and updates contract rows, lists
 * candidate related contracts and household persons per customer, reads two reason lookup tables
 * and builds a contract's chronology. Create and Save both pass the DTO through
 * NormalizeVertragsdaten before writing, so begin and end dates are stored in order.
 */
using Alnolin.Agenta.DB;
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;
using Alnolin.Agenta.Vertragssuche;
using Alnolin.DBSpecial.Helper;
using Alnolin.Fib4.Shared;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Linq;
using BJ;
using BJ.Collections;
using BJ.DB;
using BJ.Sys;
using Microsoft.Data.SqlClient;

namespace Alnolin.Agenta.DB;

public partial class VertragsService : DataService<Alnolin.Agenta.Vertrag.VertragsDto>, IVertragsService
{
    /// <summary>
    /// Maps each customer ID to the insured persons linked through KundenVersicherte, leaving out
    /// the customer's own Person. A customer with no such persons gets no key, so callers should
    /// use TryGetValue rather than the indexer. It takes an explicit connection because it is
    /// static.
    /// </summary>
    internal static async Task<Dictionary<decimal, List<PersonenLookupDto>>>
        GetHaushaltspersonenJeKunde(DbConnection connection, IEnumerable<decimal> kundenIds, bool inklArbeitgeber = false)
    {
        var result = new Dictionary<decimal, List<PersonenLookupDto>>();
        // {0} is filled later by string.Format with the parameter placeholders, so the text must
        // contain no other braces. DISTINCT collapses duplicate person rows per customer.
        var baseQuery = @"
            SELECT DISTINCT k.ID AS KundenID, p.ID, p.Nr, p.Vorname, p.Name, p.Geburtstag
            FROM Kunde k
            INNER JOIN KundenVersicherte kv ON kv.KundenID = k.ID
            INNER JOIN Person p ON p.ID = kv.VersichertePerson
            WHERE p.ID != k.Person AND k.ID IN ({0})";
        // The ag columns are never selected. DISTINCT removes any rows the extra join would
        // duplicate.
        if (inklArbeitgeber)
        {
            // This is a plain text replacement, so it only takes effect while baseQuery contains
            // exactly "FROM Kunde k".
            baseQuery = baseQuery.Replace("FROM Kunde k", "FROM Kunde k FULL OUTER JOIN Person ag ON ag.AG = k.Person");
        }
        // paramList alternates parameter name and value, the flat form FillAsync takes. For
        // example, ids 5 and 9 give placeholders "@k0, @k1" and paramList ["@k0", 5, "@k1", 9].
        var paramList = new List<object>();
        // Select is lazy, so paramList is filled only while string.Join enumerates it, and only
        // once. Enumerating the sequence again would append duplicate entries.
        var placeholders = string.Join(", ", kundenIds.Select((id, i) => {
                paramList.Add($"@k{i}");
                paramList.Add(id);
                return $"@k{i}";
            }));
        var query = string.Format(baseQuery, placeholders);
        var dt = await connection.FillAsync(query, paramList.ToArray());
        foreach (DataRow row in dt.Rows)
        {
            var kunde = row.Get<decimal>("KundenID");
            // Groups rows by customer, creating each list on the first row seen for that customer.
            if (!result.ContainsKey(kunde)) result[kunde] = new List<PersonenLookupDto>();
            result[kunde].Add(new PersonenLookupDto
            {
                ID = row.Get<decimal>("ID"),
                PersNr = row.Get<string>("Nr"),
                Vorname = row.Get<string>("Vorname"),
                Name = row.Get<string>("Name"),
                Geburtstag = row.Get<DateTime?>("Geburtstag", null),
            });
        }
        return result;
    }

    /// <summary>
    /// Maps a row shaped by GetMoeglicheVertraegeVerwandt. "Vertraege" carries the contract ID and
    /// "Antragsnummer" carries the display label. The query sets VerwGrad to 0 and Seit to null, so
    /// every candidate gets enum value 0 and no date.
    /// </summary>
    static VerwandtDto LoadFromDataRowVerwandt(DataRow r)
    {
        return new VerwandtDto
        {
            VertragsID = r.Get<decimal>("Vertraege"),
            Antragsnummer = r["Antragsnummer"].ToString(),
            VerwGrad = (VerwandtDto.eVerwGrad)r.Get<Byte>("VerwGrad"),
            Seit = r.Get<DateTime?>("Seit", null)
        };
    }
    /// <summary>
    /// Lists contracts that could be linked as related to vid. These are the other contracts of the
    /// same customer in the same Sparte, minus those already recorded in VertraegeVerwandschaft
    /// with vid as Vertraege.
    /// </summary>
    public async Task<List<VerwandtDto>> GetMoeglicheVertraegeVerwandt(decimal vid)
    {
        var erg = new List<VerwandtDto>();
        // The label is "a-" plus the Antragsnummer when it is non-empty. Otherwise it is "p-" plus
        // the Policenummer, or the ID if that is empty too. Then " (VP: name)" is appended when an
        // insured person was found, else " (VN: name)" with the policyholder. For example, empty
        // numbers, ID 12 and no insured person give "p-12 (VN: Vorname Name)".
        string query = @"SELECT v.ID AS Vertraege, case when nullif(v.Antragsnummer, '') is not null then 'a-' + v.Antragsnummer" +
            @" else 'p-' + coalesce(nullif(v.Policenummer, ''), convert(varchar(20), v.ID)) end" +
            @" + ' (' + CASE WHEN vp.VPName IS NULL THEN 'VN' ELSE 'VP' END" +
            @" + ': ' + COALESCE(vp.VPName, ltrim(rtrim(coalesce(vn.Vorname + ' ', '') + vn.Name))) + ')' AS Antragsnummer, 0 AS VerwGrad, null AS Seit" +
            @" FROM Vertraege AS v JOIN Produkte AS p ON p.ID = v.Produkte JOIN Person AS vn ON vn.ID = v.Person OUTER APPLY " +
            @"(SELECT TOP 1 ltrim(rtrim(coalesce(pv.Vorname + ' ', '') + pv.Name)) AS VPName FROM (SELECT LV_PoliceRef AS VID, LV_VersPerson AS VPID FROM VersLV UNION SELECT KV_PoliceRef, KV_VerspersonID FROM VersKV UNION SELECT UV_PoliceRef, UV_VerspersonID FROM VersUV UNION SELECT IPR_PoliceRef, IPR_Person FROM VersIPR) AS vpid" +
            @" JOIN Person AS pv ON pv.ID = vpid.VPID WHERE vpid.VID = v.ID AND vpid.VPID IS NOT NULL AND vpid.VPID > 0) AS vp WHERE v.Kunden = (SELECT v2.Kunden FROM Vertraege AS v2 WHERE v2.ID = @VID) AND p.Sparte = (SELECT p2.Sparte FROM Vertraege AS v2 JOIN Produkte AS p2 ON p2.ID = v2.Produkte WHERE v2.ID = @VID) AND v.ID != @VID AND v.ID NOT IN" +
            @" (SELECT vv2.Verwandt FROM VertraegeVerwandschaft AS vv2 WHERE vv2.Vertraege = @VID)";
        // The query uses @VID several times, but one named parameter covers every occurrence.
        var dt = await this.Connection.FillAsync(query, "@VID", vid);
        foreach (DataRow r in dt.Rows)
        {
            erg.Add(LoadFromDataRowVerwandt(r));
        }
        return erg;
    }

    /// <summary>
    /// Turns the search DTO into a Query. The caller executes it. Each criterion is added through
    /// the Query helpers, and the result set is capped at 2500 rows before any permission
    /// filtering.
    /// </summary>
    private Query BuildQuery(Fib4SuchDto dto)
    {
        var rollen = usvc.Current.Rollen;
        // The mandant of the first role decides the visible Mandanten, so a user without roles, or
        // whose first role has no M, cannot search at all.
        if (rollen == null || !rollen.Any() || !rollen[0].M.HasValue)
        {
            throw new Exception("Es konnte kein angemeldeter Benutzer oder kein Mandant zum angemeldeten Benutzer ermittelt werden!");
        }
        string mandanten = IEnumerableHelper.Concatenate(
            from m in Mandant.EigeneMandanten(rollen[0].M.Value)
            select m.ID, ",");
        // mandanten is a comma-separated list of numeric IDs built from the database. It is
        // formatted directly into the SQL. An empty list would produce "IN ()".
        Query result = new Query($"SELECT TOP 2500 * FROM Vertragsanzeige JOIN (SELECT ID AS AgenturVID,Agenturnummer AS OriginalAgenturNr FROM Vertraege) AS agentur ON AgenturVID=VID WHERE MAID IN ({mandanten})");
        // Any extra criterion rejects the whole search rather than being ignored.
        if (dto.WeitereKriterien.Count > 0)
        {
            throw new ValidationException("Suchvorlage", "Noch nicht unterstützte Suchkriterien: " + string.Join(", ", dto.WeitereKriterien.Keys));
        }
        // Set when the policy number input itself carried a gv/gewerbe suffix. In that case
        // dto.Gewerbe is ignored below.
        bool gewerbeAsPnr = false;
        result.addNummern("Antragsnummer", dto.ANR);
        if (!string.IsNullOrWhiteSpace(dto.PNr))
        {
            // Accepts an optional number (letters, digits, * or ?), an optional - or +, and an
            // optional gv or gewerbe, without regard to case. For example, "123* gv" gives
            // Policenummer "123*" and GewerbeVertrag "1", while "-gewerbe" gives GewerbeVertrag
            // "0" only.
            Regex regGv = new Regex("^\\s*(?'nr'[0-9a-zA-Z\\*\\?]+)?\\s*(?'vz'-|\\+)?(?'g'gv|gewerbe)?\\s*$", RegexOptions.IgnoreCase);
            MatchCollection matches = regGv.Matches(dto.PNr);
            // Because the pattern is anchored, input such as "12-34" does not match and is used
            // unchanged as a policy number in the else branch.
            if (matches.Count > 0)
            {
                GroupCollection matchGroups = matches[0].Groups;
                if (matchGroups["nr"].Success)
                {
                    result.addMenge("Policenummer", matchGroups["nr"].Value, true);
                }
                if (matchGroups["g"].Success)
                {
                    // "-" selects non-commercial contracts. "+" or no sign selects commercial
                    // ones.
                    result.addNummern("GewerbeVertrag", matchGroups["vz"].Success && matchGroups["vz"].Value == "-" ? "0" : "1");
                    gewerbeAsPnr = true;
                }
            }
            else
            {
                result.addMenge("Policenummer", dto.PNr, true);
            }
        }
        if (!gewerbeAsPnr)
        {
            if (dto.Gewerbe.HasValue)
            {
                result.addNummern("GewerbeVertrag", dto.Gewerbe.Value ? "1" : "0");
            }
        }
        // A status of Fremdvertrag+ or Fremdvertrag- also sets VollmachtKorrespondenz to 1 or 0.
        // The marker is then reduced to plain Fremdvertrag for the Status criterion. If both
        // markers appear, both VollmachtKorrespondenz criteria are added.
        string statuses = (dto.Status ?? "").Filter(" ".ToCharArray());
        if (statuses.Contains("Fremdvertrag+", StringComparison.OrdinalIgnoreCase)) result.addNummern("VollmachtKorrespondenz", "1");
        if (statuses.Contains("Fremdvertrag-", StringComparison.OrdinalIgnoreCase)) result.addNummern("VollmachtKorrespondenz", "0");
        result.addMenge("Status", statuses.Replace("Fremdvertrag+", "Fremdvertrag", StringComparison.OrdinalIgnoreCase).Replace("Fremdvertrag-", "Fremdvertrag", StringComparison.OrdinalIgnoreCase), true);
        result.addNummern("KNr", dto.KNr);
        result.addNummern("KBNr", dto.Betreuer);
        result.addNummern("AV1", dto.VNr);
        result.addNummern("AV2", dto.V2);
        result.addNummern("MNr", dto.MNr);
        result.addNummern("GNr", dto.GNr);
        // OriginalAgenturNr comes from the Vertraege subquery joined in the base SELECT, not from
        // Vertragsanzeige itself.
        result.addMenge("OriginalAgenturNr", dto.AgenturNr, true);
        result.addNummern("PNr", dto.ProdNr);
        result.addMenge("Sparte", (dto.Sparte ?? "").Filter(" ".ToCharArray()), true);
        // Date ranges pass through preProcessDate first. The Beitrag range is passed as entered.
        result.addBereich("Antragsdatum", preProcessDate(dto.Antragsdatum));
        result.addBereich("Beginndatum", preProcessDate(dto.Beginndatum));
        result.addBereich("Umstellung", preProcessDate(dto.Umstellung));
        result.addBereich("Uebertragung", preProcessDate(dto.Uebertragung));
        result.addBereich("Beitrag", dto.Beitrag);
        result.addString("VPName", dto.VersichertePerson, Query.Match.Infix);
        result.addString("Bemerkung", dto.Bemerkung, Query.Match.Infix);
        // Kennzeichen is matched as infix only when the input contains '%'. Otherwise the default
        // match mode of Query.Match applies.
        result.addString("Kennzeichen", dto.Kennzeichen, dto.Kennzeichen != null && dto.Kennzeichen.Contains('%') ? Query.Match.Infix : default(Query.Match));
        return result;
    }

    /// <summary>
    /// Runs the built query synchronously on Connection, then fetches permissions for all returned
    /// VIDs in one call. Only rows carrying the Anzeigen flag become results, so fewer rows than
    /// the 2500 cap can come back.
    /// </summary>
    public async Task<List<Fib4SuchErgebnisDto>> Suche(Fib4SuchDto dto)
    {
        Query q = BuildQuery(dto);
        DataTable dt = q.Execute(Connection);
        // Field<decimal> requires VID to be non-null in every row.
        Dictionary<decimal, Berechtigungen> berechtigungen = GetBerechtigungen(usvc.Current.MAID, "Vertraege", dt.AsEnumerable().Select((DataRow r) => r.Field<decimal>("VID")).ToArray());
        List<Fib4SuchErgebnisDto> erg = new List<Fib4SuchErgebnisDto>();
        foreach (DataRow r in dt.Rows)
        {
            // The Dictionary indexer throws KeyNotFoundException if GetBerechtigungen returned no
            // entry for a VID.
            if (berechtigungen[r.Field<decimal>("VID")].HasFlag(Berechtigungen.Anzeigen))
            {
                // Columns read with a null fallback may be absent or empty. Gewerbe is true only
                // when GewerbeVertrag is exactly "1".
                erg.Add(new Fib4SuchErgebnisDto
                {
                    VertragsId = r.Get<decimal>("VID"),
                    AgenturNr = r.Get<string>("OriginalAgenturNr", null),
                    VPName = r.Get<string>("VPName", null),
                    SPAbDatum = r.Get<DateTime?>("SPAbDatum", null),
                    MandantName = r.Get<string?>("Mandant", null),
                    AV1Name = r.Get<string>("AV1-Name", null),
                    AV2Name = r.Get<string>("AV2-Name", null),
                    Kunde = r.Get<string?>("Kunde", null),
                    Gesellschaft = r.Get<string>("Gesellschaft", null),
                    Exportwerte = ExplorerExportwerte(r),
                    MNr = r.Get<string>("MNr", null),
                    ANR = r.Get<string>("Antragsnummer", null),
                    GNr = r.Get<string>("GNr", null),
                    KNr = r.Get<string>("KNr", null),
                    PNr = r.Get<string>("PNr", null),
                    AV1 = r.Get<string>("AV1", null),
                    AV2 = r.Get<string>("AV2", null),
                    VSNr = r.Get<string>("Policenummer"),
                    Antragsdatum = r.Get<DateTime>("Antragsdatum"),
                    ZW = r.Get<string>("Zahlweise"),
                    Beginn = r.Get<DateTime>("Beginndatum"),
                    Beitrag = r.Get<decimal>("Beitrag"),
                    Einheiten = r.Get<decimal>("Einheiten"),
                    Ende = r.Get<DateTime>("Endedatum"),
                    Gewerbe = r.Get<string>("GewerbeVertrag") == "1",
                    Vorname = r.Get<string>("VNVorname", null),
                    Name = r.Get<string>("VNName"),
                    Produkt = r.Get<string>("Produkt", null),
                    Status = r.Get<string>("Status"),
                    Prozent = r.Get<decimal>("Prozent"),
                    Sparte = r.Get<string>("Sparte"),
                    WS = r.Get<decimal>("WS"),
                });
            }
        }
        return erg;
    }

    /// <summary>
    /// Returns null when the current user has no template with this name. SingleOrDefault throws if
    /// more than one row matches. The name is compared as passed, while SucheSpeichern stores it
    /// trimmed, so callers should pass a trimmed name.
    /// </summary>
    public async Task<Fib4SuchDto> SucheLaden(string bezeichnung)
    {
        string vorlage = Connection.ExecuteList<string>("SELECT Selektion FROM Selektionen WHERE Benutzer=@User AND Bezeichnung=@Bezeichnung",
            "@User", usvc.Current.Username, "@Bezeichnung", bezeichnung).SingleOrDefault();
        return vorlage == null ? null : Suchvorlage.Laden(vorlage);
    }

    /// <summary>
    /// Returns the current user's template names sorted, leaving out blank or whitespace-only
    /// names.
    /// </summary>
    public Task<List<string>> AlleSuchenLaden()
    {
        return Task.FromResult(Connection.ExecuteList<string>("SELECT Bezeichnung FROM Selektionen WHERE " +
            "Benutzer=@User AND LEN(LTRIM(RTRIM(Bezeichnung)))>0 ORDER BY Bezeichnung",
            "@User", usvc.Current.Username));
    }

    /// <summary>
    /// The length limit is checked before trimming, so a name of 100 characters plus surrounding
    /// spaces is rejected even though the trimmed name would fit.
    /// </summary>
    public async Task<Fib4SuchDto> SucheSpeichern(Fib4SuchDto dto, string bezeichnung)
    {
        if (string.IsNullOrWhiteSpace(bezeichnung) || bezeichnung.Length > 100)
        {
            throw new ValidationException("Bezeichnung", "Bitte einen Vorlagennamen mit höchstens 100 Zeichen angeben.");
        }
        // Updates the existing template of that user and name, or inserts it, in one statement.
        // Updatedatum is set on the server in both cases.
        const string query = "IF EXISTS (SELECT 1 FROM Selektionen WHERE Benutzer=@User AND Bezeichnung=@Bezeichnung) "
            + "UPDATE Selektionen SET Selektion=@Selektion,Updatedatum=GETDATE() WHERE Benutzer=@User AND Bezeichnung=@Bezeichnung "
            + "ELSE INSERT INTO Selektionen (Benutzer,Bezeichnung,Selektion,Updatedatum) VALUES (@User,@Bezeichnung,@Selektion,GETDATE())";
        await Connection.ExecuteNonQueryAsync(query, "@User", usvc.Current.Username, "@Selektion", Suchvorlage.Speichern(dto), "@Bezeichnung", bezeichnung.Trim());
        return dto;
    }

    /// <summary>
    /// Swaps begin and end when the end date lies before the begin date, so writes never store a
    /// reversed period.
    /// </summary>
    private static void NormalizeVertragsdaten(VertragsDto v)
    {
        if (v.EndeDatum < v.Beginndatum)
        {
            (v.Beginndatum, v.EndeDatum) = (v.EndeDatum, v.Beginndatum);
        }
    }

    /// <summary>
    /// Inserts a new contract for the current user's Mandant and writes the generated ID back into
    /// v. Null Antragsnummer, Policenummer and Kennzeichen are stored as empty strings. Boolean
    /// flags are sent as "1" or "0". Autogenerierung, NVM_MNr, RightNowUmschuldung and the
    /// hierherWeitervermittelt and von_weitervermittelt columns get fixed literal values.
    /// </summary>
    public async Task<VertragsDto> Create(VertragsDto v)
    {
        NormalizeVertragsdaten(v);
        using DbCommand cmd = Connection.NewCommand("INSERT INTO Vertraege ([Kunden],[Person],[Antragsnummer],[Policenummer],[Produkte],[Beginndatum],[Einheiten]," +
            "[Endedatum],[Antragsdatum],[Alte Policenummer],[Mandanten],[Beitrag],[GewerbeVertrag],[Zahlweise],[Fremdvermittlung],[Zahlungsquittierung],[Autogenerierung]," +
            "[Generalagentur],[NVM_MNr],[RightNowUmschuldung]," +
            "Dynamik,Waehrung,Bemerkung,Kennzeichen,Sicherungsobergrenze " +
            ",Weitervermittlung,hierherWeitervermittelt,hierherWeitervermittelt_Datum," +
            "von_weitervermittelt,von_weitervermittelt_Datum) " +
            "VALUES (@kndrn,@persrn,@antrgnr,@plcnr,@prdr,@bgn,@einht,@end,@antr,@altplc,@mand,@beitrg,@gwevtrg,@zw,@drtvrmttlg,@zlg,1,@gen," +
            "'0','1',@Dynamik,@Waehrung,@Bemerkung,@Kennzeichen,@Sicherungsobergrenze,@Weitervermittlung,'0',null,0,@v_weiterverm_am " +
            "); SELECT SCOPE_IDENTITY()", "@kndrn", v.VertraegeKID, "@persrn", v.VNID, "@antrgnr", v.Antragsnummer ?? "", "@plcnr", v.Policenummer == null ? "" : v.Policenummer,
            "@prdr", v.ProduktID, "@bgn", v.Beginndatum, "@einht", v.Einheiten, "@end", v.EndeDatum, "@antr", v.Antragsdatum, "@altplc", v.AltePolicenummer, "@mand", usvc.Current.Mandant.ID,
            "@beitrg", v.Beitrag, "@gwevtrg", v.Gewerbe ? "1" : "0", "@zw", v.Zahlweise, "@drtvrmttlg", v.DirektVermittlung ? "1" : "0", "@zlg", v.MitZahlungsquittierung ? "1" : "0",
            "@gen", v.Generalagentur ? "1" : "0", "@Dynamik", v.Dynamik, "@Waehrung", v.Waehrung, "@Bemerkung", v.Bemerkung, "@Kennzeichen", v.Kennzeichen ?? "", "@Sicherungsobergrenze", v.Sicherungsobergrenze,
            "@Weitervermittlung", v.Weitervermittlung ? "1" : "0", "@v_weiterverm_am", v.WeitervermittlungAm);
        // SELECT SCOPE_IDENTITY() returns the identity created by this INSERT as a decimal value,
        // hence the cast.
        v.Id = (decimal)(await cmd.ExecuteScalarAsync());
        return v;
    }

    /// <summary>
    /// Updates the row with ID v.Id. The Mandanten column is not touched. Nothing checks how many
    /// rows were changed, so an unknown ID passes silently.
    /// </summary>
    internal async Task<VertragsDto> Save(VertragsDto v)
    {
        NormalizeVertragsdaten(v);
        const string updateQuery = "UPDATE Vertraege SET Kunden=@kndrn,Person=@psn,Antragsnummer=@anrnr," +
            "Policenummer=@plcnr,[Produkte]=@prdr,Beginndatum=@bgn,Einheiten=@einht,Endedatum=@end,Antragsdatum=@antr," +
            "[Alte Policenummer]=@altplcnr,Beitrag=@beitrg,GewerbeVertrag=@gwevtrg,Zahlweise=@zw,Fremdvermittlung=@drtvrmttlg," +
            "Zahlungsquittierung=@zlg,Generalagentur=@gen," +
            "Weitervermittlung=@Weitervermittlung,[Dynamik]=@Dynamik,[Waehrung]=@Waehrung,[Bemerkung]=@Bemerkung,[Kennzeichen]=@Kennzeichen," +
            "[Sicherungsobergrenze]=@Sicherungsobergrenze,[VertragGehoertZuMarketing]=@VertragGehoertZuMarketing,[NVM_MNr]=@NVM_MNr,[Weitervermittlung_am]=@Weitervermittlung_am" +
            " WHERE ID=@id";
        await Connection.ExecuteNonQueryAsync(updateQuery, "@kndrn", v.VertraegeKID, "@psn", v.VNID, "@anrnr", v.Antragsnummer ?? "", "@plcnr", v.Policenummer == null ? "" : v.Policenummer,
            "@prdr", v.ProduktID, "@bgn", v.Beginndatum, "@einht", v.Einheiten, "@end", v.EndeDatum, "@antr", v.Antragsdatum, "@altplcnr", v.AltePolicenummer, "@beitrg", v.Beitrag, "@gwevtrg", v.Gewerbe ? "1" : "0", "@zw", v.Zahlweise, "@drtvrmttlg", v.DirektVermittlung,
            "@zlg", v.MitZahlungsquittierung, "@gen", v.Generalagentur ? "1" : "0", "@Weitervermittlung", v.Weitervermittlung ? "1" : "0", "@Dynamik", v.Dynamik,
            "@Waehrung", v.Waehrung, "@Bemerkung", v.Bemerkung, "@Kennzeichen", v.Kennzeichen ?? "", "@Sicherungsobergrenze", v.Sicherungsobergrenze,
            "@VertragGehoertZuMarketing", v.VertragGehoertZuMarketing, "@NVM_MNr", v.NvmMnr, "@id", v.Id, "@Weitervermittlung_am", v.WeitervermittlungAm
        );
        return v;
    }

    /// <summary>
    /// Maps each Grund to its long text. If a Grund repeats, the last row read wins.
    /// </summary>
    public async Task<Dictionary<string, string>> GetSAGruende()
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        string query = "SELECT Grund, Lang FROM betreuungsgrund";
        DataTable dt = await Connection.FillAsync(query);
        foreach (DataRow r in dt.Rows)
        {
            result[r["Grund"].ToString()] = r.Get("Lang").ToString();
        }
        return result;
    }
    /// <summary>
    /// Same mapping as GetSAGruende, read from the erledigungsgrund table.
    /// </summary>
    public async Task<Dictionary<string, string>> GetSAEGruende()
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        string query = "SELECT grund, Lang FROM erledigungsgrund";
        DataTable dt = await Connection.FillAsync(query);
        foreach (DataRow r in dt.Rows)
        {
            result[r["grund"].ToString()] = r.Get("Lang").ToString();
        }
        return result;
    }

    /// <summary>
    /// Builds a single dated history for one contract from four sources: status changes, contract
    /// processes, service orders and consultation appointments of the contract's customer. ORDER BY
    /// datum sorts the combined UNION ALL result, not each part.
    /// </summary>
    public async Task<List<ChronologieDto>> GetChronologie(decimal vID)
    {
        List<ChronologieDto> erg = new List<ChronologieDto>();
        // vID is formatted into the SQL text instead of being passed as a parameter. The list
        // holds one query, and the loop below appends each query's rows in list order.
        List<string> queries = new List<string>
        {
            $@"SELECT ID, datum, Username as Mitarbeiter, 'Vertragsstatus'as Art, isnull(CASE Bemerkung WHEN NULL THEN STATUS
          WHEN '' THEN STATUS ELSE STATUS + ' / ' + Bemerkung END, STATUS) as Bemerkung
          FROM Vertragsstatus WHERE Vertraege = {vID}
          UNION all
          SELECT ID, Datum, Username as Mitarbeiter, 'Vertragsprozesse'as Art, grund + ' ' + Grundlang as Bemerkung
          FROM Vertraegetermine WHERE Vertraege = {vID}
          UNION all
          SELECT ID, Datum, Username as Mitarbeiter, 'Serviceaufträge' as Art, grund + ' ' + Grundlang as Bemerkung
          FROM Nacharbeiten WHERE Vertraege = {vID}
          UNION all
          SELECT bt.ID, bt.Zeit AS Datum, m.Name AS Mitarbeiter, 'Gesprächsprotokoll' AS Art, bt.SonstigerAnlass AS Bemerkung
          FROM BER_Beratung bb INNER JOIN Vertraege v ON bb.Kunde=v.Kunden
          INNER JOIN Mitarbeiter m ON m.ID=bb.Mitarbeiter
          INNER JOIN BER_Termin bt ON bt.Beratung = bb.ID
          WHERE v.id = {vID}
          --AND bt.Zeit > '19000101'
          ORDER BY datum"
        };
        foreach (string q in queries)
        {
            var dt = await Connection.FillAsync(q);
            foreach (DataRow r in dt.Rows)
            {
                erg.Add(new ChronologieDto()
                {
                    Art = r.Get("Art"),
                    Bemerkung = r.Get("Bemerkung"),
                    Datum = DateTime.Parse(r.Get("datum")).Date,
                    ID = r.Get<decimal>("ID"),
                    Mitarbeiter = r.Get("Mitarbeiter")
                });
            }
        }
        return erg;
    }
}
