/*
 * Loads insurance contracts (Vertraege) and their lookups from SQL Server, and turns German
 * relative date phrases into dd.MM.yyyy text. Get filters the requested IDs by read permission and
 * reads the base rows from the Fib4Data_Vertrag view. It then has DetailsCreator build the detail
 * objects for each Sparte and copies the view columns onto them. Links between contracts come from
 * VertraegeVerwandschaft plus each contract's Vorvertrag pointer. UpdateVerwandt writes these
 * links back inside the caller's transaction. preProcessDate repeats preProcessDateOnce until the
 * text stops changing, and Spezialfall handles the phrases that carry a count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BJ;
using BJ.Collections;
using BJ.DB;
using Alnolin.Agenta;
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;
using Alnolin.DBSpecial.Helper;
using Alnolin.Fib4.Shared;
using Alnolin.Shared;
using Alnolin.Agenta.Provision;
using Microsoft.Extensions.Options;
using Microsoft.Data.SqlClient;

namespace Alnolin.Agenta.DB;

public partial class VertragsService : DataService<VertragsDto>, IVertragsService
{
	/// <summary>
	/// Passed on to DetailsCreator.Get, which builds the Sparte-specific part of each contract.
	/// </summary>
	readonly IRisikenService risikenService;
	/// <summary>
	/// Offset marking the special entries in singlePat. A value above MAXVAL is not a day offset;
	/// value minus MAXVAL is the case number passed to Spezialfall.
	/// </summary>
	const int MAXVAL = 65536;
	const string dateFormat = "dd.MM.yyyy";

	readonly string VerwandtMitSql =
		"SELECT v.Vertraege AS Besitzer, vv.ID AS Vertraege, " +
		"CASE WHEN NULLIF(vv.Antragsnummer, '') IS NOT NULL THEN 'a-' + vv.Antragsnummer " +
		"ELSE 'p-' + COALESCE(NULLIF(vv.Policenummer, ''), CONVERT(varchar(20), vv.ID)) END + " +
		"' (' + CASE WHEN vp.VPName IS NULL THEN 'VN' ELSE 'VP' END + ': ' + " +
		"COALESCE(vp.VPName, LTRIM(RTRIM(COALESCE(vn.Vorname + ' ', '') + vn.Name))) + ')' AS Antragsnummer, " +
		"v.VerwGrad, v.Seit " +
		"FROM VertraegeVerwandschaft AS v " +
		"JOIN Vertraege AS vv ON vv.ID = v.Verwandt " +
		"JOIN Person AS vn ON vn.ID = vv.Person " +
		"OUTER APPLY (" +
			"SELECT TOP 1 LTRIM(RTRIM(COALESCE(pv.Vorname + ' ', '') + pv.Name)) AS VPName " +
			"FROM (SELECT LV_PoliceRef AS VID, LV_VersPerson AS VPID FROM VersLV " +
			"UNION SELECT KV_PoliceRef, KV_VerspersonID FROM VersKV " +
			"UNION SELECT UV_PoliceRef, UV_VerspersonID FROM VersUV " +
			"UNION SELECT IPR_PoliceRef, IPR_Person FROM VersIPR) AS vpid " +
			"JOIN Person AS pv ON pv.ID = vpid.VPID " +
			"WHERE vpid.VID = vv.ID AND vpid.VPID IS NOT NULL AND vpid.VPID > 0" +
		") AS vp " +
		"WHERE v.Vertraege IN (@strVIDListe)";

	/// <summary>
	/// The reverse direction: contracts whose link points at a listed ID. Besitzer is the Verwandt
	/// column here, so callers can still filter by "Besitzer = id".
	/// </summary>
	readonly string VerwandtVonSql =
		"SELECT vv.Verwandt AS Besitzer, v.ID AS Vertraege, " +
		"CASE WHEN NULLIF(v.Antragsnummer, '') IS NOT NULL THEN 'a-' + v.Antragsnummer " +
		"ELSE 'p-' + COALESCE(NULLIF(v.Policenummer, ''), CONVERT(varchar(20), v.ID)) END + " +
		"' (' + CASE WHEN vp.VPName IS NULL THEN 'VN' ELSE 'VP' END + ': ' + " +
		"COALESCE(vp.VPName, LTRIM(RTRIM(COALESCE(vn.Vorname + ' ', '') + vn.Name))) + ')' AS Antragsnummer, " +
		"vv.VerwGrad, vv.Seit " +
		"FROM Vertraege AS v " +
		"JOIN VertraegeVerwandschaft as vv ON vv.Vertraege = v.ID " +
		"JOIN Person AS vn ON vn.ID = v.Person " +
		"OUTER APPLY (" +
			"SELECT TOP 1 LTRIM(RTRIM(COALESCE(pv.Vorname + ' ', '') + pv.Name)) AS VPName " +
			"FROM (SELECT LV_PoliceRef AS VID, LV_VersPerson AS VPID FROM VersLV " +
			"UNION SELECT KV_PoliceRef, KV_VerspersonID FROM VersKV " +
			"UNION SELECT UV_PoliceRef, UV_VerspersonID FROM VersUV " +
			"UNION SELECT IPR_PoliceRef, IPR_Person FROM VersIPR) AS vpid " +
			"JOIN Person AS pv ON pv.ID = vpid.VPID " +
			"WHERE vpid.VID = v.ID AND vpid.VPID IS NOT NULL AND vpid.VPID > 0" +
		") AS vp " +
		"WHERE vv.Verwandt IN (@strVIDListe)";

	public VertragsService(
		IOptions<RepOptions> options,
		IRisikenService rs,
		IDbConnection Connection,
		IUserService usvc) 
		: base(Connection, options, usvc)
	{
		this.risikenService = rs;
	}
	/// <summary>
	/// Fall selects the target date from the table; only the entry for that Fall is used. anzahl
	/// comes from the first capture group. Phrases without a number (cases 9 to 12) have no group,
	/// so anzahl stays 0 and those entries move by a fixed single unit. Example: "vor 3 Monaten" on
	/// 15.05 is case 1, anzahl 3, date 15.02.
	/// </summary>
	static string Spezialfall(string text, Match m, int Fall, string pat)
	{
		// Only fields are assigned before use, which the compiler allows only for a struct. The
		// result is whatever text the pair holds after ApplyDateReplacement, which receives it by
		// ref.
		TextPatternPair pair;
		pair.text = text;
		pair.pat = pat;
		DateTime heute = DateTime.Now.Date;
		int anzahl = 0;
		if (m.Groups.Count > 1)
			anzahl = int.Parse(m.Groups[1].Value);
		ApplyDateReplacement(new Dictionary<int, (DateTime, int)>()
		{
			{ 1, (heute.AddMonths(-anzahl), anzahl) },
			{ 2, (heute.AddMonths(anzahl), anzahl) },
			{ 3, (heute.AddDays(-7 * anzahl), anzahl) },
			{ 4, (heute.AddDays(7 * anzahl), anzahl) },
			{ 5, (heute.AddDays(-anzahl), anzahl) },
			{ 6, (heute.AddDays(anzahl), anzahl) },
			{ 7, (heute.AddYears(-anzahl), anzahl) },
			{ 8, (heute.AddYears(anzahl), anzahl) },
			{ 9, (heute.AddMonths(1), anzahl) }, //in einem Monat
			{ 10, (heute.AddMonths(-1), anzahl) },
			{ 11, (heute.AddYears(-1), anzahl) },
			{ 12, (heute.AddYears(1), anzahl) },
		}[Fall].Item1, ref pair);
		return pair.text;
	}
	public static DateTime Neujahr(DateTime from) => new DateTime(from.Year,1,1);
	/// <summary>
	/// First day of the following month; 15.12.2024 gives 01.01.2025.
	/// </summary>
	public static DateTime NaechsterErster(DateTime from) => new DateTime(from.Year,from.Month,1).AddMonths(1);
	/// <summary>
	/// Verwandelt relative Datumsangaben in deutscher Sprache in ein standardisiertes Format
	/// </summary>
	public static string preProcessDate(string text)
	{
		// One pass handles at most one "date ± amount" expression. A phrase like "morgen + 2 Tage"
		// first becomes a date and can then be added to. So passes are repeated until a pass
		// changes nothing.
		string prev = text;
		string cur = preProcessDateOnce(prev);
		while (cur != prev)
		{
			prev = cur;
			cur = preProcessDateOnce(cur);
		}
		return cur;
	}
	static string preProcessDateOnce(string text)
	{
		if (string.IsNullOrEmpty(text)) return text;
		// Values are day offsets from today, or MAXVAL plus a case number. Longer words come
		// before the words they contain (übermorgen before morgen, vorgestern before gestern), so
		// the longer form is replaced first.
		Dictionary<string, int> singlePat = new Dictionary<string, int>()
		{
			{"heute",0},
			{"vorgestern",-2 },
			{"übermorgen",2 },
			{"morgen",1 },
			{"gestern",-1 },
			{"nächster\\s+Erster", (NaechsterErster(DateTime.Today) - DateTime.Today).Days }
		};
		// Offset back to 1 January. On 10.02 (day 41) this gives -40.
		singlePat.Add("Jahresanfang", -DateTime.Now.DayOfYear + 1);
		// Days from today to 31 December. On 10.02.2025 this is 365 - 41 = 324.
		singlePat.Add("Jahresende", ((Neujahr(DateTime.Today.AddYears(1)).AddDays(-1)).DayOfYear - DateTime.Today.DayOfYear));
		singlePat.Add("in\\s+einem\\s+Monat", MAXVAL + 9);
		singlePat.Add("vor\\s+einem\\s+Monat", MAXVAL + 10);
		singlePat.Add("vor\\s+([0-9]{1,3})\\s+Monaten", MAXVAL + 1);
		singlePat.Add("in\\s+([0-9]{1,3})\\s+Monaten", MAXVAL + 2);
		// A week ahead or back is a plain day offset, so it needs no Spezialfall case. Months and
		// years vary in length and go through the case numbers instead.
		singlePat.Add("in\\s+einer\\s+Woche", 7);
		singlePat.Add("vor\\s+einer\\s+Woche", -7);
		singlePat.Add("vor\\s+([0-9]{1,3})\\s+Wochen", MAXVAL + 3);
		singlePat.Add("in\\s+([0-9]{1,3})\\s+Wochen", MAXVAL + 4);
		singlePat.Add("vor\\s+einem\\s+Tag", -1);
		singlePat.Add("in\\s+einem\\s+Tag", 1);
		singlePat.Add("vor\\s+([0-9]{1,3})\\s+Tagen", MAXVAL + 5);
		singlePat.Add("in\\s+([0-9]{1,3})\\s+Tagen", MAXVAL + 6);
		singlePat.Add("vor\\s+einem\\s+Jahr", MAXVAL + 11);
		singlePat.Add("in\\s+einem\\s+Jahr", MAXVAL + 12);
		singlePat.Add("vor\\s+([0-9]{1,3})\\s+Jahren", MAXVAL + 7);
		singlePat.Add("in\\s+([0-9]{1,3})\\s+Jahren", MAXVAL + 8);

		// Keys are regular expressions matched case-insensitively. A plain offset replaces every
		// match, and the text is updated before the next key is tried.
		foreach (var key in singlePat.Keys)
		{
			Match m =  Regex.Match(text,key,  RegexOptions.IgnoreCase);
			if (m.Success)
			{
				if (singlePat[key] > MAXVAL)
					text = Spezialfall(text, m, singlePat[key] - MAXVAL,key);
				else
					text = Regex.Replace(text, key, (DateTime.Now.Date.AddDays(singlePat[key])).ToString(dateFormat), RegexOptions.IgnoreCase);
			}
		}
		//Datum (+/-) Zeit einaddieren
		string pat = "((0?[1-9]|[12][0-9]|3[01])[-\u00A0/.](0?[1-9]|1[012])[-\u00A0/.](19|20)\\d\\d)\\s*(\\+|\\-)\\s*([0-9]{1,6})\\s*(Tage|Wochen|Monate|Jahre)";
		var m1 = Regex.Match(text, pat, RegexOptions.IgnoreCase);
		if (m1.Success)
		{
			// The pattern allows days the month lacks, such as 31.02.2024, and DateTime.Parse
			// throws on those.
			DateTime dt = DateTime.Parse(m1.Groups[1].Value, CultureInfo.GetCultureInfo("de-DE"));
			int mx = (m1.Groups[5].Value == "-" ? -1 : 1);
			// Parsed as long so mx * val * 7 cannot overflow int before AddDays. Months and years
			// are cast to int for AddMonths and AddYears.
			long val = long.Parse(m1.Groups[6].Value);
			// The unit matched case-insensitively, so it is upper-cased before comparing.
			switch 	(m1.Groups[7].Value.ToUpper())
			{
				case "TAGE":    dt = dt.AddDays(mx * val); break;
				case "WOCHEN":  dt = dt.AddDays(mx * (val * 7)); break;
				case "MONATE":  dt = dt.AddMonths((int)(mx * val)); break;
				case "JAHRE":   dt = dt.AddYears((int)(mx * val)); break;
			}
			// Replaces every identical occurrence of the matched expression with the computed
			// date.
			text = text.Replace(m1.Groups[0].Value, dt.ToString(dateFormat));
		}
		return text;
	}
	/// <summary>
	/// Maps the single-letter database code, ignoring case. Any other code throws. Get does not
	/// catch this, so one bad row aborts the whole call.
	/// </summary>
	static Zahlweisen ToZahlweise(string strDb)
	{
		switch (strDb.ToLower())
		{
			case "m":
				return Zahlweisen.Monatlich;
			case "j":
				return Zahlweisen.Jaehrlich;
			case "u":
				return Zahlweisen.Unterjaehrlich;
			case "e":
				return Zahlweisen.Einmalbeitrag;
			case "v":
				return Zahlweisen.Vierteljahrlich;
			case "h":
				return Zahlweisen.Halbjaehrlich;
			case "q":
				return Zahlweisen.Quartal;
			case "t":
				return Zahlweisen.Taeglich;
			case "w":
				return Zahlweisen.Woechentlich;
			default:
				throw new ApplicationException("Ungültige Zahlweise: " + strDb);
		}
	}
	public async Task<List<VertragsstatusDto>> GetVertragsstatus()
	{
		List<VertragsstatusDto> erg = new List<VertragsstatusDto>();
		string sql = "SELECT Art, Gruppe FROM Vertragsstati";
		var dt =	await Connection.FillAsync(sql);
		foreach (DataRow r in dt.Rows)
		{
			erg.Add(new VertragsstatusDto
			{
				Art = VertragsstatusDto.ToVertragsstatus(r["Art"].ToString()),
				Gruppe = VertragsstatusDto.ToGruppe(r["Gruppe"].ToString())
			});
		}
		return erg;
	}
	/// <summary>
	/// Returns null when the ID is missing or the user lacks read permission, since Get drops such
	/// IDs.
	/// </summary>
	public async Task<VertragsDto> GetSingle(decimal Id)
	{
		List<VertragsDto> dtos = await Get(Id);
		return dtos.Count == 0 ? null : dtos[0];
	}
	public override async Task<List<VertragsDto>> Get(params decimal[] Ids)
	{
		List<VertragsDto> erg = new List<VertragsDto>();
		// Keeps only IDs whose permission includes the Lesen flag. If none remain, the result is
		// empty before any query runs.
		var berechtigungen = GetBerechtigungen(usvc.Current?.MAID, "Vertraege", Ids);
		Ids = berechtigungen.Where(p => p.Value.HasFlag(Berechtigungen.Lesen)).Select(p => p.Key).ToArray();
		if (Ids.Length < 1)
			return erg;
		// The decimal IDs are joined with commas and inserted into the IN lists as text.
		string strVIDListe = Ids.Concatenate(",");
		string sql = "SELECT Id, Antragsnummer, Policenummer, Beginndatum, Zahlweise, ISNULL(Beitrag, 0) AS Beitrag, VN, VNID, VN_KID, Kundenbetreuer, Produkt, ProduktID, Sparte, Mandant, MandantID, Gesellschaft, GesellschaftsId, GesKurz, Antragsdatum, AV1, AV1ID, AV2, AV2ID, Provisionsbeitrag, GemeinsamVermittelt, VollmachtKorrespondenz, Einheiten, Endedatum, Wertungssumme, Wiedervorlage, Umstellung, Tarif, Vollmacht, Agenturnummer, Vermittlerprozente, SPAbDatum, KBID, VertraegeKID, Vertragsstatus, GewerbeVertrag, Bemerkung FROM Fib4Data_Vertrag WHERE ID IN (" + strVIDListe + ")";
		DataTable dtV = await Connection.FillAsync(sql);
		if (dtV.Rows.Count < 1)
			return new List<VertragsDto>();
		string sqlVerwandtMit = VerwandtMitSql.Replace("@strVIDListe", strVIDListe);
		string sqlVerwandtVon = VerwandtVonSql.Replace("@strVIDListe", strVIDListe);
		// Both link tables are loaded once for all IDs and filtered per contract in memory further
		// down.
		var dtVM = await Connection.FillAsync(sqlVerwandtMit);
		var dtVV = await Connection.FillAsync(sqlVerwandtVon);
		// The LEFT JOINs give one row per contract even without a Vorvertrag; Vorvertrag is then
		// NULL.
		sql = "SELECT v.ID AS Vertraege, vv.ID AS Vorvertrag, " +
			"CASE WHEN NULLIF(vv.Antragsnummer, '') IS NOT NULL THEN 'a-' + vv.Antragsnummer " +
			"ELSE 'p-' + COALESCE(NULLIF(vv.Policenummer, ''), CONVERT(varchar(20), vv.ID)) END + " +
			"' (' + CASE WHEN vp.VPName IS NULL THEN 'VN' ELSE 'VP' END + ': ' + " +
			"COALESCE(vp.VPName, LTRIM(RTRIM(COALESCE(vn.Vorname + ' ', '') + vn.Name))) + ')' AS Antragsnummer " +
			"FROM Vertraege AS v " +
			"LEFT JOIN Vertraege AS vv ON vv.ID = v.Vorvertrag " +
			"LEFT JOIN Person AS vn ON vn.ID = vv.Person " +
			"OUTER APPLY (" +
				"SELECT TOP 1 LTRIM(RTRIM(COALESCE(pv.Vorname + ' ', '') + pv.Name)) AS VPName " +
				"FROM (SELECT LV_PoliceRef AS VID, LV_VersPerson AS VPID FROM VersLV " +
				"UNION SELECT KV_PoliceRef, KV_VerspersonID FROM VersKV " +
				"UNION SELECT UV_PoliceRef, UV_VerspersonID FROM VersUV " +
				"UNION SELECT IPR_PoliceRef, IPR_Person FROM VersIPR) AS vpid " +
				"JOIN Person AS pv ON pv.ID = vpid.VPID " +
				"WHERE vpid.VID = vv.ID AND vpid.VPID IS NOT NULL AND vpid.VPID > 0" +
			") AS vp " +
			"WHERE v.ID IN (" + strVIDListe + ")";
		var dtVorvertraege = await Connection.FillAsync(sql);
		// Contracts are handled in groups by Sparte, so the result follows that grouping, not the
		// order of Ids.
		foreach (string s in dtV.AsList<string>("Sparte", false).Distinct())
		{
			try
			{
				// DetailsCreator gets the full ID list. Its results are matched to view rows by
				// Id, and rows without a matching detail object are skipped.
				VertragsDto[] dtos = DetailsCreator.Get(Ids, s, Connection, this, risikenService);
				if (dtos == null || dtos.Length == 0)
					continue;
				foreach (DataRow r in dtV.Select("Sparte = '" + s + "'"))
				{
					decimal VID = r.Get<decimal>("ID");
					VertragsDto vertrag = dtos.Where(v1 => v1.Id == VID).FirstOrDefault();
					if (vertrag == null)
						continue;
					vertrag.Vertragsstatus = VertragsstatusDto.ToVertragsstatus(r["Vertragsstatus"].ToString());
					vertrag.Antragsnummer = r["Antragsnummer"].ToString();
					vertrag.Policenummer = r["Policenummer"].ToString();
					// Columns read by direct cast must not be NULL, because casting DBNull throws.
					// AV2ID, Wiedervorlage, Umstellung and SPAbDatum use Get with a null fallback
					// instead.
					vertrag.Beginndatum = (DateTime)r["Beginndatum"];
					vertrag.Zahlweise = ToZahlweise(r["Zahlweise"].ToString());
					vertrag.Beitrag = (decimal)r["Beitrag"];
					vertrag.VertraegeKID = (decimal)r["VertraegeKID"];
					vertrag.VN = r["VN"].ToString();
					vertrag.VNID = (decimal)r["VNID"];
					vertrag.VN_KID = (decimal)r["VN_KID"];
					vertrag.Kundenbetreuer = r["Kundenbetreuer"].ToString();
					vertrag.KBID = (decimal)r["KBID"];
					vertrag.Produkt = r["Produkt"].ToString();
					vertrag.ProduktID = (decimal)r["ProduktID"];
					vertrag.Mandant = r["Mandant"].ToString();
					vertrag.MandantID = (decimal)r["MandantID"];
					vertrag.Gesellschaft = r["Gesellschaft"].ToString();
					vertrag.GesellschaftsId = (decimal)r["GesellschaftsId"];
					vertrag.GesKurz = r["GesKurz"].ToString();
					vertrag.Antragsdatum = (DateTime)r["Antragsdatum"];
					vertrag.Provisionsbeitrag = (decimal)r["Provisionsbeitrag"];
					vertrag.GemeinsamVermittelt = (bool)r["GemeinsamVermittelt"];
					vertrag.VollmachtKorrespondenz = (bool)r["VollmachtKorrespondenz"];
					vertrag.Einheiten = (decimal)r["Einheiten"];
					vertrag.AV1 = r["AV1"].ToString();
					vertrag.AV1ID = (decimal)r["AV1ID"];
					vertrag.AV2 = r["AV2"].ToString();
					vertrag.AV2ID = r.Get<decimal?>("AV2ID", null);
					vertrag.EndeDatum = (DateTime)r["EndeDatum"];
					vertrag.Wertungssumme = r.Get<decimal>("Wertungssumme");
					vertrag.Wiedervorlage = r.Get<DateTime?>("Wiedervorlage", null);
					vertrag.Umstellung = r.Get<DateTime?>("Umstellung", null);
					vertrag.Tarif = r["Tarif"].ToString();
					vertrag.Vollmacht = r.Get<bool>("Vollmacht");
					vertrag.Agenturnummer = r["Agenturnummer"].ToString();
					vertrag.Vermittlerprozente = (decimal)r["Vermittlerprozente"];
					vertrag.SPAbDatum = r.Get<DateTime?>("SPAbDatum", null);
					vertrag.Sparte = r.fs("Sparte");
					// True only when the column text is exactly "1".
					vertrag.Gewerbe = r.Get<string>("GewerbeVertrag") == "1";
					vertrag.Bemerkung = r["Bemerkung"].ToString();
					vertrag.VerwandtMit = new List<VerwandtDto>();
					foreach (var vm in dtVM.Select($"Besitzer = {vertrag.Id}"))
						vertrag.VerwandtMit.Add(LoadFromDataRowVerwandt(vm));
					// The Vorvertrag pointer is added as a Vorversicherung link only when no
					// explicit link to the same contract already exists. This stops it from being
					// listed twice.
					var vorvs = dtVorvertraege.Select($"Vertraege = {vertrag.Id}");
					if (vorvs.Length > 0)
					{
						decimal? Vorvertrag = vorvs[0].Get<decimal?>("Vorvertrag", null);
						if (Vorvertrag.HasValue && !vertrag.VerwandtMit.Any(vm => vm.VertragsID == Vorvertrag.Value))
							vertrag.VerwandtMit.Add(new VerwandtDto
							{
								VertragsID = Vorvertrag.Value,
								Antragsnummer = vorvs[0]["Antragsnummer"].ToString(),
								VerwGrad = VerwandtDto.eVerwGrad.Vorversicherung
							});
					}
					vertrag.VerwandtVon = new List<VerwandtDto>();
					foreach (var vv in dtVV.Select($"Besitzer = {vertrag.Id}"))
						vertrag.VerwandtVon.Add(LoadFromDataRowVerwandt(vv));
					erg.Add(vertrag);
				}
			}
			catch (SparteNotFoundException ex)
			{
				Console.WriteLine(ex.Message);
			}
			catch (NotImplementedException ex)
			{
				Console.WriteLine(ex.Message);
			}
		} //Ende Heraussuchen nach Sparte
		return erg;
	}
	/// <summary>
	/// Runs one of the shared link queries for a single contract ID. Art values other than Von and
	/// Mit throw NotImplementedException.
	/// </summary>
	public async Task<List<VerwandtDto>> GetVerwandt(decimal vid, VerwandtArt art)
	{
		string sql = art switch
		{
			VerwandtArt.Von => VerwandtVonSql,
			VerwandtArt.Mit => VerwandtMitSql,
			_ => throw new NotImplementedException($"Art der Verwandtschaft ist nicht implementiert: {art}")
		};
		List<VerwandtDto> erg = new List<VerwandtDto>();
		var dt = await Connection.FillAsync(sql.Replace("@strVIDListe", vid.ToString()));
		foreach (DataRow r in dt.Rows)
		{
			erg.Add(LoadFromDataRowVerwandt(r));
		}
		return erg;
	}

	/// <summary>
	/// Makes VertraegeVerwandschaft match v.VerwandtMit (v as source) and v.VerwandtVon (v as
	/// target), all within transaction t. Stale rows are deleted first, then every listed link is
	/// upserted. Example: the rows (v→7) and (v→8) with VerwandtMit = {7} delete v→8 and update
	/// v→7.
	/// </summary>
	public async Task<VertragsDto> UpdateVerwandt(VertragsDto v, IDbTransaction t)
	{
		// Ausgehende UND eingehende Referenzen abgleichen
		foreach (DataRow r in Connection.Fill(
			"SELECT Vertraege, Verwandt FROM VertraegeVerwandschaft " +
			"WHERE Vertraege=@VID OR Verwandt=@VID", t, "@VID", v.Id).Rows)
		{
			decimal quelle = r.Get<decimal>("Vertraege");
			decimal ziel = r.Get<decimal>("Verwandt");
			// A row is stale when v is its source and the target is missing from VerwandtMit, or v
			// is its target and the source is missing from VerwandtVon.
			bool entfernt = (quelle == v.Id && !v.VerwandtMit.Any(vm => vm.VertragsID == ziel))
					 || (ziel == v.Id && !v.VerwandtVon.Any(vv => vv.VertragsID == quelle));
			if (entfernt)
			{
				Connection.ExecuteEx(
					"DELETE FROM VertraegeVerwandschaft WHERE Vertraege=@Quelle AND Verwandt=@Ziel",
					t, "@Quelle", quelle, "@Ziel", ziel);
				// When a link is removed, incoming or outgoing, the source's Vorvertrag pointer is
				// cleared as well. Otherwise Get would add it back as a Vorversicherung.
				Connection.ExecuteEx(
					"UPDATE Vertraege SET Vorvertrag=NULL WHERE ID=@Quelle AND Vorvertrag=@Ziel",
					t, "@Quelle", quelle, "@Ziel", ziel);
			}
		}

		// Updates VerwGrad and Seit when the pair already exists, and inserts it otherwise. A pair
		// listed twice is written twice, and the last entry wins.
		const string upsert =
			"IF EXISTS (SELECT 1 FROM VertraegeVerwandschaft WHERE Vertraege=@Vertraege AND Verwandt=@Verwandt) " +
			"UPDATE VertraegeVerwandschaft SET VerwGrad=@VerwGrad, Seit=@Seit WHERE Vertraege=@Vertraege AND Verwandt=@Verwandt " +
			"ELSE INSERT INTO VertraegeVerwandschaft (Vertraege, Verwandt, VerwGrad, Seit) VALUES (@Vertraege, @Verwandt, @VerwGrad, @Seit)";

		foreach (var vm in v.VerwandtMit)
			Connection.ExecuteEx(upsert, t, "@Vertraege", v.Id, "@Verwandt", vm.VertragsID, "@VerwGrad", vm.VerwGrad, "@Seit", vm.Seit);
		// Incoming links are stored with the other contract as source and v as target.
		foreach (var vv in v.VerwandtVon)
			Connection.ExecuteEx(upsert, t, "@Vertraege", vv.VertragsID, "@Verwandt", v.Id, "@VerwGrad", vv.VerwGrad, "@Seit", vv.Seit);

		return v;
	}
	//Lookups

	public async Task<List<GesellschaftsLookup>> GetGesellschaften()
	{
		List<GesellschaftsLookup> erg = new List<GesellschaftsLookup>();
		// Leaves out the one Gesellschaft whose Name equals the marker in the WHERE clause. NULL
		// names count as empty, so they stay in.
		string sql = "SELECT g.ID, g.Nummer, g.Name, g.Kurzbezeichnung, g.Strasse, g.Hausnummer, g.Landeskennzeichen, g.Postleitzahl, g.Ort, g.Bemerkung FROM Gesellschaften g WHERE ISNULL(g.Name, '') <> 'Neue' + CHAR(255) + 'Gesellschaft'";
		var dt = await Connection.FillAsync(sql);
		foreach (DataRow r in dt.Rows)
		{
			erg.Add(new GesellschaftsLookup
			{
				Bemerkung = r["Bemerkung"].ToString(),
				Id = (decimal)r["Id"],
				Kurzbezeichnung = r["Kurzbezeichnung"].ToString(),
				Name = r["Name"].ToString(),
				Nummer = r["Nummer"].ToString(),
				Adresse = new Alnolin.Agenta.Shared.Adresse
				{
					Hausnummer = r["Hausnummer"].ToString(),
					Landeskennzeichen = r["Landeskennzeichen"].ToString(),
					Ort = r["Ort"].ToString(),
					Postleitzahl = r["Postleitzahl"].ToString(),
					Strasse = r["Strasse"].ToString()
				}
			});
		}
		return erg;
	}
	#region Helper
	/// <summary>
	/// Builds an AvDto from a row that has the MandantenID, MitarbeiterID, Bezeichnung and Status
	/// columns.
	/// </summary>
	static AvDto LoadFromDataRowAV(DataRow r) =>
		new AvDto()
		{
			MandantenID = r.Get<decimal>("MandantenID"),
			MitarbeiterID = r.Get<decimal>("MitarbeiterID"),
			Bezeichnung = r.Get("Bezeichnung"),
			Status = r.Get("Status")
		};
	/// <summary>
	/// Uses the overload that takes several customer IDs and returns the list stored under kid.
	/// </summary>
	public async Task<List<PersonenLookupDto>> GetHaushaltspersonen(decimal kid, bool inklArbeitgeber = false)
	{
		var erg = await GetHaushaltspersonen(new[] { kid }, Connection, inklArbeitgeber);
		return erg[kid];
	}
	#endregion
}
