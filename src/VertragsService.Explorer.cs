/*
 * Creates new contract objects for a line code, supplies lookup lists for the contract explorer,
 * exports search results, and applies bulk changes to selected contracts. The client set comes
 * from the first role of the current user that carries an M value, and the explorer lookups are
 * built from it. Those same lookups also serve as the whitelist when SammelAendern checks its
 * input. Export and bulk change both deduplicate the contract ids and check per-contract rights
 * through GetBerechtigungen before reading or writing any contract data.
 */
using System.Data;
using System.Globalization;
using System.Security;
using BJ.DB;
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;
using Alnolin.DBSpecial.Helper;
using Alnolin.Fib4.Shared;
using Alnolin.Shared;

namespace Alnolin.Agenta.DB;
public partial class VertragsService : DataService<VertragsDto>, IVertragsService
{
   /// <summary>
   /// Builds an unsaved contract of the line's concrete DTO type and fills in the policyholder,
   /// customer, company, product and current agent. The caller gets the object back with Id still
   /// unset.
   /// </summary>
   public async Task<VertragsDto> CreateFromSparte(string sparte, decimal personenId, decimal produktId)
   {
      // Zero or negative ids are rejected before any type lookup or query runs.
      if (personenId <= 0 || produktId <= 0) throw new ValidationException("Neuanlage", "Bitte Versicherungsnehmer und Produkt wählen.");
      // The class name is built from the line code, with "PRS" using the RS type. For example,
      // "KV" resolves to Alnolin.Agenta.Vertrag.KVDto.
      string pre = sparte == "PRS" ? "RS" : sparte, cls = $"Alnolin.Agenta.Vertrag.{pre}Dto";
      // GetType returns null for an unknown class name. The assignability check also stops a class
      // that exists but is not a contract type from being instantiated.
      var type = typeof(VertragsDto).Assembly.GetType(cls);
      if (type is null || !typeof(VertragsDto).IsAssignableFrom(type)) throw new ValidationException("Sparte", "Unbekannte Vertragssparte: " + sparte);
      // Requiring exactly one row makes sure the product belongs to the chosen line. The row's
      // Gesellschaften value later becomes the company.
      var prod = Connection.Fill("SELECT Gesellschaften FROM Produkte WHERE ID=@Id AND Sparte=@Sparte", null, "@Id", produktId, "@Sparte", sparte);
      if (prod.Rows.Count != 1) throw new ValidationException("Produkt", "Das Produkt gehört nicht zur gewählten Sparte.");
      // A person linked to no customer, or to several, yields a row count other than one and is
      // refused.
      var person = Connection.Fill("SELECT kp.KundenID FROM KundenPersonen kp INNER JOIN Person p ON p.ID=kp.PersonID WHERE p.ID=@Id", null, "@Id", personenId);
      if (person.Rows.Count != 1) throw new ValidationException("Versicherungsnehmer", "Bitte eine Person mit eindeutiger Kundenzuordnung wählen.");
      var dto = (VertragsDto)Activator.CreateInstance(type)!;
      dto.Sparte = sparte;
      dto.Vertragsstatus = VertragsstatusDto.Vertragsstatus.Stammdaten;
      dto.VertraegeKID = person.Rows[0].Get<decimal>("KundenID");
      dto.VNID = personenId;
      dto.GesellschaftsId = prod.Rows[0].Get<decimal>("Gesellschaften");
      dto.ProduktID = produktId;
      // Without a current user, the agent id falls back to 0.
      dto.AV1ID = usvc.Current?.MAID ?? 0;
      // For lines that have their own insured-person field, that field is set to the policyholder.
      // Optional BUZ, BAV and Riester parts are cleared so the new contract starts without them.
      if (dto is BVDto bv) bv.VPID = personenId;
      if (dto is EUVDto euv) euv.Versperson = personenId;
      if (dto is GFVDto gfv) gfv.VP = personenId;
      if (dto is SGDto sg) { sg.VP1 = personenId; sg.BUZ = null; }
      if (dto is RLVDto rlv) rlv.BUZ = null;
      if (dto is FrvRvDto frv) { frv.BUZAktiv = false; frv.BUZ = null; frv.BAV = null; frv.Riester = null; }
      if (dto is KLVDto klv) { klv.BAV = null; klv.Riester = null; }
      if (dto is GKVDto gkv) gkv.VPID = personenId;
      if (dto is KVDto kv) kv.VPID = personenId;
      if (dto is MODto mo) mo.SFSondereinstufung = false;
      // The annuity amounts start at zero rather than being left unset.
      if (dto is IPRDto ipr) { ipr.Person = personenId; ipr.GarRente = 0; ipr.Todesfallleistung = 0; ipr.Beitragsschutz = 0; ipr.BeitragsbefreiungAb = 0; ipr.Sofortleistung = 0; }
      // Not stored here: Create (VertragsService.Suche.cs) takes its key from an identity that Vertraege has not (Add draws it) and writes no
      // status, company, agent or details, so the row could not be read back. The host saves it through Update (Id 0 -> Add).
      return dto;
   }
   /// <summary>
   /// First throws when no role has an M value. In that case no explorer method can run.
   /// </summary>
   private List<Mandant> ExplorerMandanten() => Mandant.EigeneMandanten(usvc.Current!.Rollen.First(r => r.M.HasValue).M!.Value);
   public Task<ExplorerSetup> GetExplorerSetup()
   {
      var mandanten = ExplorerMandanten();
      // The name and number are filled from the Mandanten table. A client without a row there
      // keeps the values it already had.
      foreach (var m in mandanten) foreach (DataRow r in Connection.Fill("SELECT Nummer,Name FROM Mandanten WHERE ID=@ID", null, "@ID", m.ID).Rows) (m.Nummer, m.Name) = (r.Get<string>("Nummer"), r.Get<string>("Name"));
      // The ids are formatted with the invariant culture, so the list text never depends on the
      // server locale. For example, 3 and 17 give "3,17".
      var ids = string.Join(",", mandanten.Select(m => m.ID.ToString(CultureInfo.InvariantCulture)));
      // DISTINCT stops a staff member who belongs to several of these clients from being listed
      // more than once.
      var personen = Connection.Fill($@"SELECT DISTINCT m.ID,m.Nummer,m.Name,m.Vorname FROM Mitarbeiter m JOIN MitarbeiterMandant mm ON mm.Mitarbeiter=m.ID WHERE mm.Mandant IN ({ids}) ORDER BY m.Name,m.Vorname,m.Nummer");
      return Task.FromResult(new ExplorerSetup
      {
         Mandanten = mandanten.Select(m => new ExplorerLookup(m.ID, $"{m.Nummer} – {m.Name}")).OrderBy(m => m.Name).ToList(),
         Mitarbeiter = personen.AsEnumerable().Select(r => new ExplorerLookup(r.Field<decimal>("ID"), $"{r["Nummer"]} – {r["Name"]}, {r["Vorname"]}")).ToList(),
         Status = Connection.ExecuteList<string>("SELECT Art FROM Vertragsstati ORDER BY Gruppe,Art"),
         Zahlweisen = Connection.ExecuteList<string>("SELECT Kurz FROM Zahlweisen ORDER BY Kurz"),
         Exportspalten = ExplorerExportspalten()
      });
   }
   /// <summary>
   /// Reads the client's ExcelVertragsSpalten setting and splits it on semicolons, dropping blanks
   /// and trimming each name. For example, "Nr; Name;;VNMail" yields Nr, Name and VNMail. Without a
   /// setting the list is empty, and SingleOrDefault throws if the setting occurs twice.
   /// </summary>
   private List<string> ExplorerExportspalten()
      => Connection.ExecuteList<string>("SELECT me.Wert FROM MandantenEinstellungen me JOIN EinstellungenArten ea ON ea.ID=me.Art WHERE me.Mandanten=@Mandant AND ea.Art='ExcelVertragsSpalten'", "@Mandant", usvc.Current!.Rollen.First(r => r.M.HasValue).M!.Value).SingleOrDefault()?.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList() ?? [];
   public Task<ExplorerExportdatei> ExportExplorer(ExplorerExportauftrag auftrag)
   {
      // The 1 to 2500 limit is checked on the raw result count, before duplicates are removed.
      var ids = auftrag.Ergebnisse.Count is >0 and <= 2500 ? auftrag.Ergebnisse.Select(v => v.VertragsId).Distinct().ToArray() : throw new ValidationException("Export", "Bitte zunächst eine Suche mit höchstens 2500 Ergebnissen ausführen.");
      var rechte = GetBerechtigungen(usvc.Current?.MAID, "Vertraege", ids);
      // A single contract that is no longer readable blocks the whole export.
      if (ids.Any(id => !rechte[id].HasFlag(Berechtigungen.Lesen))) throw new SecurityException("Mindestens ein Vertrag darf nicht mehr gelesen werden. Bitte die Suche erneut ausführen.");
      var spalten = ExplorerExportspalten();
      // The VNMail column name is matched case-insensitively.
      if (spalten.Contains("VNMail", StringComparer.OrdinalIgnoreCase))
      {
         var idList = string.Join(",", ids.Select(id => id.ToString(CultureInfo.InvariantCulture)));
         // For each contract, picks the communication entry with the lowest ID whose Art contains
         // "Mail" among the customers linked to the contract's person. When there is none, Mail is
         // null.
         var mails = Connection.Fill($@"SELECT v.ID,(SELECT TOP 1 k.Nummer FROM KundenPersonen kp JOIN KUKommunikation k ON k.Kunden=kp.KundenID WHERE kp.PersonID=v.Person AND k.Art LIKE '%Mail%' ORDER BY k.ID) AS Mail FROM Vertraege v WHERE v.ID IN ({idList})").AsEnumerable().ToDictionary(r => r.Field<decimal>("ID"), r => r.Field<string>("Mail"));
         // Result rows that share a contract id all get the same mail value.
         foreach (var v in auftrag.Ergebnisse) v.Exportwerte["VNMail"] = new(mails[v.VertragsId]);
      }
      return Task.FromResult(VertragsExplorerExport.Erstellen(auftrag, spalten));
   }
   public Task<VertragsSammelergebnis> SammelAendern(VertragsSammelaenderung a)
   {
      // Validation failures from the request object are rethrown as the service's
      // ValidationException.
      try { a.Validate(); }
      catch (ArgumentException ex) { throw new ValidationException("Sammeländerung", ex.Message); }
      var ids = a.VertragsIDs.Distinct().ToArray();
      var rechte = GetBerechtigungen(usvc.Current?.MAID, "Vertraege", ids);
      if (ids.Any(id => !rechte[id].HasFlag(Berechtigungen.Schreiben))) throw new SecurityException("Mindestens ein ausgewählter Vertrag darf nicht geändert werden.");
      // GetExplorerSetup returns a completed task, so GetResult does not wait here. It provides
      // the allowed statuses, agents, clients and payment modes.
      var setup = GetExplorerSetup().GetAwaiter().GetResult();
      a.Status = a.Status?.Trim();
      a.Produktnummer = a.Produktnummer?.Trim();
      // The payment mode is trimmed and upper-cased before the comparison. For example, " m "
      // becomes "M".
      a.Zahlweise = a.Zahlweise?.Trim().ToUpperInvariant();
      // An empty or null status means the status is left unchanged, and the same applies to the
      // other optional fields.
      if (!string.IsNullOrEmpty(a.Status) && !setup.Status.Contains(a.Status)) throw new ValidationException("Status", "Bitte einen vorhandenen Vertragsstatus wählen.");
      if (a.AV1.HasValue && !setup.Mitarbeiter.Any(m => m.ID == a.AV1)) throw new ValidationException("AV1", "Bitte einen Vermittler der eigenen Mandanten wählen.");
      if (a.Mandant.HasValue && !setup.Mandanten.Any(m => m.ID == a.Mandant)) throw new ValidationException("Mandant", "Bitte einen eigenen Mandanten wählen.");
      if (!string.IsNullOrEmpty(a.Zahlweise) && !setup.Zahlweisen.Contains(a.Zahlweise)) throw new ValidationException("Zahlweise", "Bitte eine vorhandene Zahlweise wählen.");
      var idList = string.Join(",", ids.Select(id => id.ToString(CultureInfo.InvariantCulture)));
      using var trans = Connection.BeginTransaction();
      try
      {
         var builder = new ProduktFieldBuilder();
         // UPDLOCK and HOLDLOCK keep the selected rows locked until commit. The status and amounts
         // read here therefore stay current for the writes below.
         var rows = Connection.Fill($@"SELECT v.ID,v.Beginndatum,f.Sparte,f.Vertragsstatus,f.Einheiten,f.Beitrag,f.Wertungssumme FROM Vertraege v WITH (UPDLOCK,HOLDLOCK) JOIN Fib4Data_Vertrag f ON f.ID=v.ID WHERE v.ID IN ({idList})", trans);
         // The inner join also drops contracts that have no Fib4Data_Vertrag row, so those count
         // as missing too.
         if (rows.Rows.Count != ids.Length) throw new ValidationException("Auswahl", "Ein ausgewählter Vertrag ist nicht mehr vorhanden. Bitte die Suche erneut ausführen.");
         // Only calendar dates are compared, so an end date on the start day is allowed.
         if (a.Endedatum.HasValue && rows.AsEnumerable().Any(r => a.Endedatum.Value.Date < r.Field<DateTime>("Beginndatum").Date)) throw new ValidationException("Endedatum", "Das Endedatum liegt vor dem Beginn mindestens eines ausgewählten Vertrags.");
         // produkt is reset first because IsDifferentSparte and the field list below read it.
         builder.produkt = null;
         if (!string.IsNullOrEmpty(a.Produktnummer))
         {
            var produkte = Connection.Fill("SELECT ID,Gesellschaften,Sparte FROM Produkte WHERE Nummer=@Nummer", trans, "@Nummer", a.Produktnummer);
            if (produkte.Rows.Count != 1) throw new ValidationException("Produkt", "Die Produktnummer muss genau ein vorhandenes Produkt bezeichnen.");
            builder.produkt = produkte.Rows[0];
            if (rows.AsEnumerable().Any(builder.IsDifferentSparte)) throw new ValidationException("Produkt", "Das neue Produkt muss zur Sparte aller ausgewählten Verträge gehören.");
         }
         // Every update stamps Updatedatum and Username, even when no other field changes.
         builder.felder = new List<string> { "Updatedatum=GETDATE()", "Username=@Username" };
         builder.parameter = new List<object> { "@Username", ((GenericUser)usvc.Current!).Username };
         if (a.AV1.HasValue) { builder.AddField("Mitarbeiter", a.AV1.Value); }
         if (a.Mandant.HasValue) { builder.AddField("Mandanten", a.Mandant.Value); }
         if (builder.produkt is not null) { builder.AddField("Produkte", builder.produkt["ID"]); builder.AddField("Gesellschaften", builder.produkt["Gesellschaften"]); }
         if (!string.IsNullOrEmpty(a.Zahlweise)) builder.AddField("Zahlweise", a.Zahlweise);
         if (a.Endedatum.HasValue) builder.AddField("Endedatum", a.Endedatum.Value.Date);
         // When deletion is requested it wins over a supplied date and writes NULL.
         if (a.Wiedervorlage.HasValue || a.WiedervorlageLoeschen) builder.AddField("Wiedervorlage", a.WiedervorlageLoeschen ? DBNull.Value : a.Wiedervorlage!.Value.Date);
         // A single UPDATE applies the same values to all selected contracts.
         Connection.ExecuteNonQuery($"UPDATE Vertraege SET {string.Join(",", builder.felder)} WHERE ID IN ({idList})", trans, builder.parameter.ToArray());
         // Status changes go through the NeuerStatusMitDetails procedure one contract at a time,
         // skipping contracts that already have the target status. Each call passes the units,
         // premium and valuation sum read under lock.
         if (!string.IsNullOrEmpty(a.Status))
            foreach (var row in rows.Rows.Cast<DataRow>().Where(r => r.Field<string>("Vertragsstatus") != a.Status))
               Connection.ExecuteNonQuery("DECLARE @Datum datetime=GETDATE(); EXEC NeuerStatusMitDetails @VID,@Status,@Datum,'',@Einheiten,@Beitrag,@WS,@Username", trans, "@VID", row["ID"], "@Status", a.Status, "@Einheiten", row["Einheiten"], "@Beitrag", row["Beitrag"], "@WS", row["Wertungssumme"], "@Username", ((GenericUser)usvc.Current!).Username);
         // Committing last means any validation failure above rolls back every change in the
         // batch.
         trans.Commit();
         return Task.FromResult(new VertragsSammelergebnis(ids.Length, $"{ids.Length} Verträge geändert."));
      }
      catch { trans.Rollback(); throw; }
   }
   /// <summary>
   /// Turns each column of a row into display text plus a typed value. Dates use dateFormat, and
   /// decimals and doubles use German formatting. For example, the decimal 1234.5 becomes "1234,5",
   /// while ints use the invariant culture.
   /// </summary>
   private static Dictionary<string, ExplorerExportwert> ExplorerExportwerte(DataRow r)
   {
      var result = new Dictionary<string, ExplorerExportwert>();
      foreach (DataColumn c in r.Table.Columns)
      {
         // These two columns are skipped in the loop. The original agency number is re-added under
         // the key AgenturNr.
         if (c.ColumnName is "AgenturVID" or "OriginalAgenturNr") continue;
         var v = r[c];
         result[c.ColumnName] = v switch { DBNull => new ExplorerExportwert(null), DateTime d => new(d.ToString(dateFormat, CultureInfo.GetCultureInfo("de-DE")), Datum: d), decimal d => new(d.ToString(CultureInfo.GetCultureInfo("de-DE")), d), double d => new(d.ToString(CultureInfo.GetCultureInfo("de-DE")), (decimal)d), int i => new(i.ToString(CultureInfo.InvariantCulture), i), _ => new(Convert.ToString(v, CultureInfo.GetCultureInfo("de-DE"))) };
      }
      result["AgenturNr"] = new(Convert.ToString(r["OriginalAgenturNr"]));
      return result;
   }
   private partial class DetailsCreator
   {
      private decimal[] Ids;
      private string Sparte;
      private System.Data.IDbConnection Connection;
      private System.Data.IDbTransaction Transaction;
      private VertragsService VertragsService;
      private IRisikenService RisikenService;
      /// <summary>
      /// Falls back to an empty string when the service, the user service or the current user is
      /// missing.
      /// </summary>
      private string Username => VertragsService?.usvc?.Current?.Username ?? "";
      private VertragsDto[] dtos;
   }
   /// <summary>
   /// Replaces every case-insensitive match of pat in the text with the date formatted by
   /// dateFormat. Because of ref, the caller's variable sees the new text.
   /// </summary>
   private static void ApplyDateReplacement(DateTime d, ref TextPatternPair a) => a.text = System.Text.RegularExpressions.Regex.Replace(a.text, a.pat, d.ToString(dateFormat), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
}
