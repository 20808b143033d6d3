/*
 * Reads and writes employee records (Mitarbeiter) with eleven kinds of detail rows plus
 * communication entries. Reading goes through Get, which first keeps only the requested IDs the
 * current user may view, then loads the master rows and runs one grouped query per detail kind to
 * assemble the DTOs. Writing goes through Update, which runs every validation before any
 * transaction opens. It then either creates a record with freshly generated keys, or checks write
 * permission and saves. Master row, detail tables and direct superiors are all written in one
 * transaction. After commit the record is reloaded, and newly added details are moved to the front
 * of their lists.
 */
#pragma warning disable CS8714

using BJ;
using BJ.DB;
using BJ.Chronos;
using BJ.Collections;

using System.Data;
using Alnolin.Agenta.Shared;
using Alnolin.DBSpecial.Helper;
using Microsoft.Extensions.Options;
using Alnolin.Fib4.Shared;
using Alnolin.Shared;
using System.Data.Common;
using System.Data.SqlTypes;

namespace Alnolin.Agenta.DB;

/// <summary>
/// Connection, usvc and GetBerechtigungen are used here but come from the DataService base. All
/// reads and writes of one request share that single connection.
/// </summary>
public class MitarbeiterService : DataService<MitarbeiterDto>, IMitarbeiterService
{
  /// <summary>
  /// Joins the two words of the name given to a freshly created default employee, in place of a
  /// plain space.
  /// </summary>
  private static readonly string PlaceholderSpace = 'ÿ'.ToString();



  // die Detailmap muss für jede Art von Detaildatensatz das SQL enthalten, um sie für die MIDs zu laden
  private readonly Dictionary<Type, string> DetailSql = new()
  {
    { typeof(MitarbeiterMandantenDto), "SELECT mm.Mitarbeiter, mm.ID, mm.Eintritt, mm.Austritt, mm.Mandant, m.Name AS MandantName, mm.Abrechnung As Abrechnen, mm.Austrittsgrund FROM MitarbeiterMandant mm INNER JOIN Mandanten m ON m.ID=mm.Mandant WHERE mm.Mitarbeiter IN (@MIDs)" },
    { typeof(Alnolin.Agenta.Shared.BankDto), "SELECT Mitarbeiter, ID, IBAN, NULLIF(LTRIM(RTRIM(BIC)), '') AS BIC, Kreditinstitut As Bank, Kontoinhaber As Inhaber FROM MABankverbindung WHERE Mitarbeiter IN (@MIDs)" },
    { typeof(StufenDto), "SELECT s.Mitarbeiter, s.ID, s.Beginn, s.Ende, CONVERT(VARCHAR(MAX), k.Stufe) + ' ' + k.Bezeichnung AS Bezeichnung, COALESCE(p.Prozent, s.Prozent) AS Prozent, s.SPTeilung As Teilen, k.Mandanten As Mandant, p.BPProzent As SPProzent, p.Stornoreserve As Stornofaktor, k.ID As KarriereplanID FROM Mitarbeiterstufe s INNER JOIN Karriereplan k ON k.ID=s.Karriereplan LEFT JOIN Prozente p ON p.Stufe=k.ID AND p.Produkt IS NULL AND p.Sparte IS NULL AND p.Spartengruppe IS NULL AND p.Mitarbeiter IS NULL AND p.Gueltigab <= CURRENT_TIMESTAMP AND p.Gueltigbis > CURRENT_TIMESTAMP WHERE s.Mitarbeiter IN (@MIDs)" },
    { typeof(BueroDetDto), "SELECT b.Mitarbeiter, ID, Bueros As Buero, Beginn, Ende FROM Mitarbeiterbuero b WHERE b.Mitarbeiter IN (@MIDs)" },
    { typeof(RegisterDto), "SELECT r.Mitarbeiter, r.ID, r.Von, r.Bis, r.Behoerde, r.Paragraph, r.Typ, r.Nummer FROM RegMitarbeiter r WHERE r.Mitarbeiter IN (@MIDs)" },
    { typeof(DirektvertragsDto), "SELECT d.Mitarbeiter, d.ID, d.Beginn, d.Ende, d.Gesellschaften As Gesellschaft, d.Spartengruppe, d.SP, d.Mitarbeiternummer As Nummer, d.Bemerkung FROM Direktvertraege d WHERE d.Mitarbeiter IN (@MIDs)" },
    { typeof(ZusatzDto), "SELECT z.Mitarbeiter, z.ID, Art, Wert AS [Text] FROM Mitarbeiterzusatz z WHERE z.Mitarbeiter IN (@MIDs)" },
    { typeof(FehlzeitenDto), "SELECT f.Mitarbeiter, ID, Von As Beginn, Bis As Ende, Zeit, Art FROM Fehlzeiten f WHERE f.Mitarbeiter IN (@MIDs)" },
    { typeof(KleinunternehmerDto), "SELECT k.Mitarbeiter, ID, Seit, Kleinunternehmer As IstKleinunternehmer FROM Kleinunternehmer k WHERE k.Mitarbeiter IN (@MIDs)" },
    { typeof(ZufuehrerDto), "SELECT z.Mitarbeiter, ID, Beginn, Ende, Prozent, BezogenerID As Fuehrungskraft, ZufuehrerID As Zufuehrer FROM Zufuehrer z WHERE z.Mitarbeiter IN (@MIDs)" },
    { typeof(VorgesetztenDto), "SELECT Mitarbeiter, _ID AS ID, Beginn, Ende, Vorgesetzter FROM Mitarbeiterstrukt WHERE Mitarbeiter IN (@MIDs) AND Direkt>0 ORDER BY Mitarbeiter, Mandant, Beginn, Direkt, _ID" },
  };

  public MitarbeiterService(IDbConnection Connection, IOptions<RepOptions> options, IUserService usvc) : base(Connection, options, usvc) { }


  /// <summary>
  /// Turns the stored Taetigkeit text into a Kontotyp. Both null and the empty string mean
  /// Angestellter. Two spellings each are accepted for self-employed and for FDL employees. Any
  /// other text throws, and because Get calls this per row, one unknown value makes the whole batch
  /// load fail.
  /// </summary>
  private static MitarbeiterDto.Kontotypen GetKontotyp(string taetigkeit) => taetigkeit switch
  {
    null => MitarbeiterDto.Kontotypen.Angestellter,
    "Angestellt" => MitarbeiterDto.Kontotypen.Angestellter,
    "Selbstständig" => MitarbeiterDto.Kontotypen.Selbstraendig,
    "FDLAngestellt" => MitarbeiterDto.Kontotypen.Angestellter_bei_FDL,
    "Selbstaendig" => MitarbeiterDto.Kontotypen.Selbstraendig,
    "Konto" => MitarbeiterDto.Kontotypen.Konto,
    "Regionalbestand" => MitarbeiterDto.Kontotypen.Regionalkonto,
    "Angestellt bei FDL" => MitarbeiterDto.Kontotypen.Angestellter_bei_FDL,
    "" => MitarbeiterDto.Kontotypen.Angestellter,
    _ => throw new InvalidOperationException($"Unbekannte Mitarbeiter-Tätigkeit '{taetigkeit}'."),
  };

  /// <summary>
  /// Reverse of GetKontotyp, but always writes one canonical spelling. A row read as "Selbstaendig"
  /// or "FDLAngestellt" is written back as "Selbstständig" or "Angestellt bei FDL", so a plain load
  /// and save can change the stored text.
  /// </summary>
  private static string GetTaetigkeit(MitarbeiterDto.Kontotypen kontotyp) => kontotyp switch
  {
    MitarbeiterDto.Kontotypen.Angestellter => "Angestellt",
    MitarbeiterDto.Kontotypen.Selbstraendig => "Selbstständig",
    MitarbeiterDto.Kontotypen.Konto => "Konto",
    MitarbeiterDto.Kontotypen.Regionalkonto => "Regionalbestand",
    MitarbeiterDto.Kontotypen.Angestellter_bei_FDL => "Angestellt bei FDL",
    _ => throw new InvalidOperationException($"Unbekannter Mitarbeiter-Kontotyp '{kontotyp}'."),
  };

  private Dictionary<decimal, List<T>> Load<T>(params decimal[] MitarbeiterIDs)
  {
    var erg = new Dictionary<decimal, List<T>>();
    decimal mitarbeiterId;
    var sql = this.DetailSql[typeof(T)];
    // An empty ID array would produce "IN ()"; Get returns early before that can happen.
    var dt = Connection.Fill(sql.Replace("@MIDs", MitarbeiterIDs.Concatenate(",")));
    foreach (DataRow row in dt.Rows)
    {
      mitarbeiterId = row.Get<decimal>("Mitarbeiter");
      if (!erg.ContainsKey(mitarbeiterId))
      {
        erg.Add(mitarbeiterId, []);
      }

      erg[mitarbeiterId].Add(row.GetItem<T>(true));
    }

    return erg;
  }

  /// <summary>
  /// Same grouping as Load, but builds Kommunikation objects by hand, because this type has no
  /// entry in DetailSql.
  /// </summary>
  private Dictionary<decimal, List<Kommunikation>> LoadKommunikation(params decimal[] MitarbeiterIDs)
  {
    var erg = new Dictionary<decimal, List<Kommunikation>>();
    var sql = "SELECT Mitarbeiter, ID, Art, Nummer FROM MAKommunikation WHERE Mitarbeiter IN (@MIDs)";
    var dt = Connection.Fill(sql.Replace("@MIDs", MitarbeiterIDs.Concatenate(",")));
    foreach (DataRow row in dt.Rows)
    {
      var mitarbeiterId = row.Get<decimal>("Mitarbeiter");
      var kommunikation = new Kommunikation
      {
        Art = row.fs("Art"),
        ID = row.Get<decimal>("ID"),
        Nummer = row.Get<string>("Nummer")
      };

      if (!erg.ContainsKey(mitarbeiterId))
      {
        erg.Add(mitarbeiterId, []);
      }
      erg[mitarbeiterId].Add(kommunikation);
    }

    return erg;
  }

  /// <summary>
  /// Goes through Get, so the view-permission filter applies here too. Null means the employee
  /// either does not exist or is not visible to the current user.
  /// </summary>
  public async Task<MitarbeiterDto?> GetSingle(decimal Id)
  {
    var items = await this.Get(Id);
    if (items.Count == 0)
    {
      return null;
    }
    return items[0];
  }

  /// <summary>
  /// Filters the IDs by permission, loads master rows joined with Mitarbeiter for Taetigkeit, then
  /// runs twelve detail queries once for the whole ID set and distributes their results per
  /// employee. Detail query count does not grow with the number of IDs.
  /// </summary>
  public async override Task<List<MitarbeiterDto>> Get(params decimal[] Ids)
  {
    var erg = new List<MitarbeiterDto>();

    // Zuerst dürfen wir uns ansehen, überhaupt welche der angefragten Daten des aktuellen Benutzers angezeigt werden sollen
    var erlaubteIDs = this.GetBerechtigungen(this.usvc.Current.MAID, "Mitarbeiter", Ids);

    // Uns interessieren nur die erlaubten Zeilen
    Ids = [.. erlaubteIDs.Where(p => p.Value.HasFlag(Berechtigungen.Einsehen)).Select(p => p.Key)];
    // Also protects the detail loaders, which cannot build a valid IN list from zero IDs.
    if (Ids.Length < 1)
    {
      // Der Benutzer hat für gar keinen der übergebenen Mitarbeiter die Berechtigung.
      return erg;
    }

    var IdsString = Ids.Concatenate(",");

    // The INNER JOIN drops any Fib4Data_Mitarbeiter row that has no matching Mitarbeiter row, so
    // the result can be shorter than Ids.
    var sql = "SELECT f.*, m.Taetigkeit FROM Fib4Data_Mitarbeiter f INNER JOIN Mitarbeiter m ON m.ID=f.ID WHERE f.ID IN (" + IdsString + ")";
    var dt = await this.Connection.FillAsync(sql);
    if (dt.Rows.Count < 1)
    {
      return [];
    }

    // All detail maps are filled before the loop so each employee only needs dictionary lookups,
    // not further queries.
    var m_mm = this.Load<MitarbeiterMandantenDto>(Ids);
    var m_ban = this.Load<Alnolin.Agenta.Shared.BankDto>(Ids);
    var m_sf = this.Load<StufenDto>(Ids);
    var m_b = this.Load<BueroDetDto>(Ids);
    var m_r = this.Load<RegisterDto>(Ids);
    var m_d = this.Load<DirektvertragsDto>(Ids);
    var m_z = this.Load<ZusatzDto>(Ids);
    var m_fz = this.Load<FehlzeitenDto>(Ids);
    var m_k = this.Load<KleinunternehmerDto>(Ids);
    var m_zu = this.Load<ZufuehrerDto>(Ids);
    var m_v = this.Load<VorgesetztenDto>(Ids);
    var m_kom = this.LoadKommunikation(Ids);

    foreach (DataRow row in dt.Rows)
    {
      // Geschlecht keeps only W and G (case-insensitive); every other value, empty included,
      // becomes M. GetKontotyp may throw here for unknown Taetigkeit values.
      var m = new MitarbeiterDto
      {
        Id = row.Get<decimal>("ID"),
        Adresse = Adresse.LoadFromDataRow(row),
        Bemerkung = row["Bemerkung"].ToString(),
        Geburtsdatum = row.Get<DateTime?>("Geburtsdatum"),
        Name = row["Nachname"].ToString(),
        Vorname = row["Vorname"].ToString(),
        Nummer = row["Nummer"].ToString(),
        Zusatz = row["Zusatz"].ToString(),
        Geschlecht = row["Geschlecht"].ToString().ToUpper() switch { "W" => 'W', "G" => 'G', _ => 'M' },
        Titel = row["Titel"].ToString(),
        Beruf = row["Beruf"].ToString(),
        Geburtsort = row["Geburtsort"].ToString(),
        TeatigSeit = row.Get<DateTime?>("TaetigSeit"),
        Kontotyp = GetKontotyp(row["Taetigkeit"].ToString()),
        DatevNr = row.Get("DATEV"),
        VSHHoehe = row.Get<Decimal>("HP_VermSchaden"),
        VSHBeitrag = row.Get<Decimal>("VermSchadenBeitrag")
      };

      // Employees with no rows of a detail kind are not keys in that map, so each list is fetched
      // by Id through GetList rather than by indexer.
      m.Mandanten = m_mm.GetList(m.Id);
      m.Konten = m_ban.GetList(m.Id);
      m.Stufen = m_sf.GetList(m.Id);
      m.Bueros = m_b.GetList(m.Id);
      m.Register = m_r.GetList(m.Id);
      m.Direktvertraege = m_d.GetList(m.Id);
      m.Zusaetze = m_z.GetList(m.Id);
      m.Fehlzeiten = m_fz.GetList(m.Id);
      m.Kleinunternehmer = m_k.GetList(m.Id);
      m.Zufuehrer = m_zu.GetList(m.Id);
      m.Vorgesetzte = m_v.GetList(m.Id);
      m.Kommunikation = m_kom.GetList(m.Id);

      erg.Add(m);
    }

    return erg;
  }


  public async Task<List<string>> GetStatus()
  {
    var sql = "SELECT Art FROM Mitarbeiterstatus ORDER BY Art";
    return await this.Connection.ExecuteListAsync<string>(sql);
  }

  /// <summary>
  /// Checks run in this order and all finish before any transaction begins. VSHHoehe must be whole:
  /// 1500.50 truncates to 1500, which differs, so it fails. VSHBeitrag may have at most two
  /// decimals: 12.345 rounds to 12.34 and fails, while 12.30 passes.
  /// </summary>
  public async Task<MitarbeiterDto> Update(MitarbeiterDto dto)
  {
    if (Decimal.Truncate(dto.VSHHoehe) != dto.VSHHoehe)
    {
      throw new ValidationException("VSHHoehe", "Bitte die VSH-Höhe in ganzen Euro eingeben.");
    }

    if (decimal.Round(dto.VSHBeitrag, 2) != dto.VSHBeitrag)
    {
      throw new ValidationException("VSHBeitrag", "Bitte den VSH-Beitrag mit höchstens zwei Nachkommastellen eingeben.");
    }

    ValidateDetailgrenzen(dto);
    await ValidateVorgesetzte(dto);

    // The allowed Art list is read once. Each Zusatz must match an entry exactly, since
    // List<string>.Contains compares case-sensitively.
    if (dto.Zusaetze.Count > 0)
    {
      var items = await this.Connection.ExecuteListAsync<string>("SELECT Art FROM Mitarbzusaetze");
      foreach (var zusatz in dto.Zusaetze)
      {
        if (!items.Contains(zusatz.Art))
        {
          throw new ValidationException("Zusaetze", $"Bitte für jeden Zusatz eine gültige Art aus der Liste auswählen.");
        }
      }
    }


    // ID zero marks a new employee. The check rejects when the user may create for no Mandant at
    // all, or when any listed Mandant is outside that set; an empty Mandanten list passes as long
    // as the user has at least one.
    if (dto.Id == Decimal.Zero)
    {
      var erlaubt = this.GetAnlageMandanten();
      if (erlaubt.Count == 0 || dto.Mandanten.Any(mm => !erlaubt.Contains(mm.Mandant)))
      {
        throw new ValidationException("Mandant", "Bitte einen Mandanten wählen, für den Sie Mitarbeiter bearbeiten dürfen.");
      }

      return await this.Create(dto);
    }

    // Existing records need the Schreiben flag before Save touches anything.
    this.SchreibrechtPruefen(dto.Id);
    return await this.Save(dto);
  }

  /// <summary>
  /// Asks for the permissions on this one employee and throws a SecurityException unless the
  /// Schreiben flag is set. Used by Update and DeleteDetail.
  /// </summary>
  private void SchreibrechtPruefen(decimal mitarbeiterId)
  {
    if (!this.GetBerechtigungen(this.usvc.Current?.MAID, "Mitarbeiter", mitarbeiterId)[mitarbeiterId].HasFlag(Berechtigungen.Schreiben))
    {
      throw new System.Security.SecurityException("Sie dürfen diesen Mitarbeiter nicht bearbeiten.");
    }
  }

  /// <summary>
  /// Collects the distinct Mandanten of the current user's employee- or career-administration roles
  /// that name a Mandant. Two such roles for Mandant 3 and one for 4 give [3, 4]. Roles without a
  /// Mandant are ignored.
  /// </summary>
  public List<decimal> GetAnlageMandanten()
  {
    return
        this.usvc.Current.Rollen
        .Where(r =>
            r.M is not null
             && (r.T == Rolle.Typen.MitarbeiterVerwaltung || r.T == Rolle.Typen.KarriereVerwaltung)
        )
        .Select(r => (decimal)r.M!)
        .Distinct()
        .ToList();
  }

  /// <summary>
  /// Builds a minimal employee with one Mandant assignment starting today and open until Doomsday,
  /// then creates it directly. This path skips the field validations that Update runs.
  /// </summary>
  public async Task<MitarbeiterDto> CreateDefault(decimal? mandant)
  {
    if (mandant is null || !this.GetAnlageMandanten().Contains(mandant.Value))
    {
      throw new ValidationException("Mandant", "Bitte einen Mandanten wählen, für den Sie Mitarbeiter bearbeiten dürfen.");
    }

    var m = new MitarbeiterDto
    {
      Name = "Neuer" + PlaceholderSpace + "Mitarbeiter",
      Adresse = new Adresse(),
      Mandanten = [new MitarbeiterMandantenDto
      {
        Mandant = mandant.Value,
        Eintritt = DateTime.Today,
        Austritt = DateTools.Doomsday
      }]
    };

    return await this.Create(m);
  }


  /// <summary>
  /// Captures the new details before anything is written. Inside one transaction it obtains ID and
  /// Nummer, inserts the master row, writes all details and calls UpdateTabellen. On any failure it
  /// rolls back and rethrows unchanged. The reload happens only after commit.
  /// </summary>
  private async Task<MitarbeiterDto> Create(MitarbeiterDto dto)
  {
    var neue = new NeueDetails(dto);

    // Begun after NeueDetails is built, so the snapshot reflects the caller's entries exactly,
    // including their zero IDs.
    var trans = this.Connection.BeginTransaction();
    try
    {
      (dto.Id, dto.Nummer) = Util.NewKeys(Connection, trans, "Mitarbeiter", "Nummer", "ID");

      // Status is fixed to Aktiv, Eintrittsdatum to the server time and Austrittsdatum to
      // Doomsday, unlike Save, which derives all three from the Mandant assignments. Geschlecht is
      // stored in the Ansprechkenner column.
      var sql = @"
          INSERT INTO Mitarbeiter ( ID,  Nummer,  Name,  Vorname,  Zusatz, Bemerkung, Strasse, Hausnummer, Postleitzahl, Ort, Ansprechkenner, Beruf,  Geburtsort, Titel,  Taetigkeit,  TaetigSeit, Status,  Eintrittsdatum, Landeskennzeichen, Geburtsdatum, HP_VermSchaden, VermSchadenBeitrag, DATEV,  Austrittsdatum, Updatedatum, Username) 
          VALUES                  (@ID, @Nummer, @Name, @Vorname, @Z,     @B,        @S,      @H,         @PLZ,         @O,  @G,             @Ber,   @GO,        @T,     @Taetigkeit, @TS,         'Aktiv', GETDATE(),     @Lkz,              @GebDat,      @HPVS,          @HPBeitrag,         @DATEV, @Austritt,       GETDATE(),  @U)";

      this.Connection.ExecuteNonQueryEx(sql, trans,
  "@ID", dto.Id,
  "@Nummer", dto.Nummer,
  "@Name", dto.Name,
  "@Vorname", dto.Vorname,
  "@Z", dto.Zusatz,
  "@B", dto.Bemerkung,
  "@S", dto.Adresse.Strasse,
  "@H", dto.Adresse.Hausnummer,
  "@PLZ", dto.Adresse.Postleitzahl,
  "@O", dto.Adresse.Ort,
  "@G", dto.Geschlecht,
  "@Ber", dto.Beruf,
  "@GO", dto.Geburtsort,
  "@T", dto.Titel,
  "@Taetigkeit", GetTaetigkeit(dto.Kontotyp),
  "@TS", dto.TeatigSeit,
  "@Lkz", dto.Adresse.Landeskennzeichen,
  "@GebDat", dto.Geburtsdatum,
  "@HPVS", dto.VSHHoehe,
  "@HPBeitrag", dto.VSHBeitrag,
  "@DATEV", dto.DatevNr,
  "@Austritt", DateTools.Doomsday,
  "@U", this.usvc.Current.Username ?? "unbekannt"
  );
      // Must follow the insert and the key generation, because every detail row uses dto.Id as its
      // foreign key.
      await this.UpdateDetails(dto, trans);

      Util.UpdateTabellen(this.Connection, trans, "Mitarbeiter", dto.Id, dto.Nummer);

      trans.Commit();
    }
    catch
    {
      trans.Rollback();
      throw;
    }

    // Runs after commit, so the reload sees the committed rows.
    return await this.DetailAntwort(dto.Id, neue);
  }

  /// <summary>
  /// Writes master data, then details, in one transaction. A ValidationException, such as a stale
  /// superior assignment, passes through unchanged after rollback. Every other exception is wrapped
  /// in a generic message with the original kept as inner exception.
  /// </summary>
  private async Task<MitarbeiterDto> Save(MitarbeiterDto dto)
  {
    var neue = new NeueDetails(dto);

    var trans = this.Connection.BeginTransaction();
    try
    {
      await this.UpdateStammdaten(dto, trans);
      await this.UpdateDetails(dto, trans);

      trans.Commit();
    }
    catch (Exception ex) // das ist gewollt, es gibt zu viele Fälle. Es wird NIE etwas geschluckt.
    {
      trans.Rollback();
      if (ex is ValidationException)
      {
        throw;
      }
      throw new Exception("Der Mitarbeiter konnte nicht gespeichert werden!", ex);
    }

    return await this.DetailAntwort(dto.Id, neue);
  }

  /// <summary>
  /// Reloads through GetSingle, so the permission filter applies. If the reload yields null,
  /// Einordnen throws ArgumentNullException even though the data is already committed.
  /// </summary>
  private async Task<MitarbeiterDto> DetailAntwort(decimal id, NeueDetails neu)
  {
    var saved = await this.GetSingle(id);
    neu.Einordnen(saved);
    return saved;
  }

  /// <summary>
  /// Computes Stufe percentages first because that step compares against the Mitarbeiterstufe rows
  /// as they are before this save. Run after the Stufen updater, every row would look unchanged.
  /// Then all detail updaters run in list order, followed by the superior updates, all inside the
  /// caller's transaction.
  /// </summary>
  private async Task UpdateDetails(MitarbeiterDto dto, IDbTransaction trans)
  {
    var stufenProzente = await this.GetStufenProzente(dto, trans);
    // The Stufen evaluator indexes stufenProzente by the very objects in dto.Stufen, since that
    // dictionary uses reference equality. Fehlzeiten and Kleinunternehmer are flagged as
    // identity-keyed; Kleinunternehmer and Zufuehrer are written without audit.
    var updaters = new List<DetailUpdateRequestBase>
    {
      CreateDetailUpdater(dto.Bueros, "ID,Bueros,Beginn,Ende,Mitarbeiter", "MitarbeiterBuero", t => [t.ID, t.Buero, t.Beginn, t.Ende, dto.Id]),
      CreateDetailUpdater(dto.Konten, "ID,IBAN,BIC,Kreditinstitut,Kontoinhaber,Mitarbeiter", "MABankverbindung", t => [t.ID, t.IBAN, t.BIC, t.Bank, t.Inhaber, dto.Id]),
      CreateDetailUpdater(dto.Kommunikation, "ID,Art,Nummer,Mitarbeiter", "MAKommunikation", t => [t.ID, t.Art, t.Nummer, dto.Id]),
      CreateDetailUpdater(dto.Stufen, "ID,Beginn,Ende,Karriereplan,Prozent,SPTeilung,Mitarbeiter", "MitarbeiterStufe", t => [t.ID, t.Beginn, t.Ende, t.KarriereplanID, stufenProzente[t], t.Teilen, dto.Id]),
      CreateDetailUpdater(dto.Register, "ID,Von,Bis,Behoerde,Paragraph,Typ,Nummer,Mitarbeiter", "RegMitarbeiter", t => [t.ID, t.Von, t.Bis, t.Behoerde, t.Paragraph, t.Typ, t.Nummer, dto.Id]),
      CreateDetailUpdater(dto.Direktvertraege, "ID,Beginn,Ende,Gesellschaften,Spartengruppe,SP,Mitarbeiternummer,Bemerkung,Mitarbeiter", "Direktvertraege", t => [t.ID, t.Beginn, t.Ende, t.Gesellschaft, t.Spartengruppe, t.SP, t.Nummer, t.Bemerkung, dto.Id]),
      CreateDetailUpdater(dto.Zusaetze, "ID,Art,Wert,Mitarbeiter", "MitarbeiterZusatz", t => [t.ID, t.Art, t.Text, dto.Id]),
      CreateDetailUpdater(dto.Fehlzeiten, "ID,Von,Bis,Zeit,Art,Mitarbeiter", "Fehlzeiten", t => [t.ID, t.Beginn, t.Ende, t.Zeit, t.Art, dto.Id], true),
      CreateDetailUpdater(dto.Kleinunternehmer, "ID,Seit,Kleinunternehmer,Mitarbeiter", "Kleinunternehmer", t => [t.ID, t.Seit, t.IstKleinunternehmer, dto.Id], true, false),
      CreateDetailUpdater(dto.Zufuehrer, "ID,Beginn,Ende,Prozent,BezogenerID,ZufuehrerID,Mitarbeiter", "Zufuehrer", t => [t.ID, t.Beginn, t.Ende, t.Prozent, t.Fuehrungskraft, t.Zufuehrer, dto.Id], hasAudit: false),
      CreateDetailUpdater(dto.Mandanten, "ID,Mandant,Eintritt,Austritt,Abrechnung,Austrittsgrund,Mitarbeiter", "MitarbeiterMandant", t => [t.ID, t.Mandant, t.Eintritt, t.Austritt, t.Abrechnen, t.Austrittsgrund, dto.Id])
    };

    // One helper bound to the same connection and transaction serves every updater, so all writes
    // commit or roll back together.
    var hlp = new DetailUpdateService(this.Connection, trans);
    foreach (var item in updaters)
    {
      await item.CallUpdater(hlp);
    }

    await this.UpdateVorgesetzte(dto, trans);

    // Reads dto.Id when each request is built. In Create this happens after key generation, so FK
    // carries the new ID rather than zero.
    DetailUpdateRequest<T> CreateDetailUpdater<T>(List<T> details, string Fields, string TableName, Func<T, object[]> Evaluator, bool identityId = false, bool hasAudit = true)
      where T : DetailDto
    {
      return new DetailUpdateRequest<T>
      {
        Details = details,
        Fields = Fields,
        TableName = TableName,
        Evaluator = Evaluator,
        FK = dto.Id,
        IdentityId = identityId,
        HasAudit = hasAudit,
        Username = this.usvc.Current.Username ?? "unbekannt"
      };
    }
  }

  /// <summary>
  /// Only edits of existing superior rows are allowed; a new employee or any entry with ID zero is
  /// rejected. Each entry needs dates within the SQL datetime range, an Ende strictly after Beginn
  /// (the same moment for both fails), a superior other than the employee, and a superior that
  /// exists.
  /// </summary>
  private async Task ValidateVorgesetzte(MitarbeiterDto dto)
  {
    if (dto.Vorgesetzte.Count == 0)
    {
      return;
    }

    if (dto.Id == Decimal.Zero || dto.Vorgesetzte.Any(v => v.ID == Decimal.Zero))
    {
      throw new ValidationException("Vorgesetzte", "Neue Vorgesetztenzuordnungen benötigen eine Mandanten- und Hierarchieauswahl und können hier noch nicht angelegt werden.");
    }

    foreach (var vorgesetzt in dto.Vorgesetzte)
    {
      if (vorgesetzt.Beginn < SqlDateTime.MinValue.Value || vorgesetzt.Ende < SqlDateTime.MinValue.Value)
      {
        throw new ValidationException("Vorgesetzte", "Bitte fuer die Vorgesetztenzuordnung ein gueltiges Beginn- und Enddatum eingeben.");
      }

      if (vorgesetzt.Ende <= vorgesetzt.Beginn)
      {
        throw new ValidationException("Vorgesetzte", "Das Ende einer Vorgesetztenzuordnung muss nach dem Beginn liegen.");
      }

      if (vorgesetzt.Vorgesetzter == dto.Id)
      {
        throw new ValidationException("Vorgesetzte", "Ein Mitarbeiter kann nicht als sein eigener Vorgesetzter ausgewählt werden.");
      }

      // Runs without a transaction, since Update calls this before one is opened.
      var ids = await this.Connection.ExecuteListAsync<decimal>("SELECT ID FROM Mitarbeiter WHERE ID=@ID", "@ID", vorgesetzt.Vorgesetzter);
      if (ids.Count == 0)
      {
        throw new ValidationException("Vorgesetzte", "Bitte einen vorhandenen Mitarbeiter als Vorgesetzten auswählen.");
      }
    }
  }

  /// <summary>
  /// Updates only direct rows (Direkt&gt;0) matching both the row ID and this employee. Any count
  /// other than one raises a ValidationException, which Save passes on after rolling back all
  /// earlier writes. New rows are never inserted here; removal goes through DeleteDetail.
  /// </summary>
  private async Task UpdateVorgesetzte(MitarbeiterDto dto, IDbTransaction trans)
  {
    var sql = @"UPDATE Mitarbeiterstrukt SET Vorgesetzter=@Vorgesetzter, Beginn=@Beginn, Ende=@Ende, Updatedatum=GETDATE(), Username=@Username WHERE _ID=@ID AND Mitarbeiter=@Mitarbeiter AND Direkt>0";

    foreach (var vorgesetzt in dto.Vorgesetzte)
    {
      var rows = await this.Connection.ExecuteNonQueryExAsync(
        sql,
        (DbTransaction)trans,
        "@ID", vorgesetzt.ID,
        "@Mitarbeiter", dto.Id,
        "@Vorgesetzter", vorgesetzt.Vorgesetzter,
        "@Beginn", vorgesetzt.Beginn,
        "@Ende", vorgesetzt.Ende,
        "@Username", this.usvc.Current.Username ?? "unbekannt");

      if (rows != 1)
      {
        throw new ValidationException("Vorgesetzte", "Die Vorgesetztenzuordnung ist nicht mehr vorhanden oder gehört zu einem anderen Mitarbeiter. Bitte neu laden.");
      }
    }
  }

  /// <summary>
  /// Leaves out offices carrying the placeholder name built with CHAR(255). ISNULL turns a NULL
  /// name into an empty string for the comparison, so offices without a name are kept.
  /// </summary>
  public async Task<List<BueroLookup>> GetBueros()
  {
    var sql = "SELECT ID, Nummer, Name FROM Bueros WHERE ISNULL(Name, '') <> 'Neues' + CHAR(255) + 'Buero'";
    var dt = await this.Connection.FillAsync(sql);

    var erg = new List<BueroLookup>();
    foreach (DataRow row in dt.Rows)
    {
      erg.Add(new BueroLookup()
      {
        Bezeichnung = row.Get<string>("Name"),
        ID = row.Get<decimal>("ID"),
        Nummer = row.Get<string>("Nummer")
      });
    }
    return erg;
  }

  /// <summary>
  /// Returns data only when exactly one row matches: an active employee with a Mandant assignment
  /// covering the current moment. With two current Mandanten, DISTINCT still yields two rows, and
  /// an empty DTO comes back.
  /// </summary>
  public async Task<MitarbeiterLookupDto> GetLookup(decimal Id)
  {
    MitarbeiterLookupDto erg = new MitarbeiterLookupDto();
    string sql = @"SELECT DISTINCT m.ID, m.Nummer, m.Name, m.Vorname, mm.Mandant
          FROM Mitarbeiter m INNER JOIN Mitarbeitermandant mm ON m.ID = mm.Mitarbeiter
          WHERE mm.Eintritt <= CURRENT_TIMESTAMP
          and m.Status = 'Aktiv'
          and m.ID = @MID
          and mm.Austritt >= CURRENT_TIMESTAMP";
    var dt = await this.Connection.FillAsync(sql, "@MID", Id);
    if (dt.Rows.Count != 1)
    {
      return erg;
    }


    // After the count check this loop runs exactly once.
    foreach (DataRow row in dt.Rows)
    {
      erg.Id = row.Get<decimal>("ID", 31669);
      erg.Nummer = row.Get<string>("Nummer", string.Empty);
      erg.Mandant = row.Get<decimal>("Mandant", 10054);
      erg.Vorname = row.Get<string>("Vorname", string.Empty);
      erg.Name = row.Get<string>("Name", string.Empty);
    }

    return erg;


  }

  /// <summary>
  /// Reads register rows of all employees joined with the authority's name, then keeps one entry
  /// per (Behoerde, Name) pair. DistinctBy keeps the first row of each pair, so the other fields
  /// come from whichever row the query returns first.
  /// </summary>
  public async Task<List<RegisterDto>> GetRegisterBehoerden()
  {
    var sql = "SELECT r.ID, r.Behoerde, r.Mitarbeiter, r.Von, r.Bis, r.Paragraph, r.Typ, r.Nummer, p.Name FROM RegMitarbeiter r INNER JOIN Person p ON p.ID=r.Behoerde";
    var dt = await this.Connection.FillAsync(sql);

    var erg = new List<RegisterDto>();
    foreach (DataRow row in dt.Rows)
    {
      erg.Add(new RegisterDto()
      {
        ID = row.Get<decimal>("ID"),
        Behoerde = row.Get<decimal>("Behoerde"),
        Bis = row.Get<DateTime>("Bis"),
        Von = row.Get<DateTime>("Von"),
        Mitarbeiter = row.Get<decimal>("Mitarbeiter"),
        Nummer = row.Get<string>("Nummer"),
        Paragraph = row.Get<string>("Paragraph"),
        Typ = row.Get<byte>("Typ"),
        Name = row.fs("Name"),
      });
    }

    return [.. erg.DistinctBy(r => (r.Behoerde, r.Name))];
  }

  /// <summary>
  /// Requires write permission first. Superior rows are deleted from Mitarbeiterstrukt by _ID, and
  /// only direct ones. Every other detail name maps to a fixed table; unknown names throw
  /// ArgumentException. Both WHERE clauses also require the employee, so an ID belonging to another
  /// employee deletes nothing. Runs synchronously without a transaction.
  /// </summary>
  public Task DeleteDetail(decimal mitarbeiterId, string detail, decimal detailId)
  {
    this.SchreibrechtPruefen(mitarbeiterId);
    if (detail == "Vorgesetzte")
    {
      this.Connection.ExecuteNonQuery(
        "DELETE FROM Mitarbeiterstrukt WHERE Mitarbeiter=@MID AND _ID=@ID AND Direkt>0",
        "@MID", mitarbeiterId,
        "@ID", detailId);

      return Task.CompletedTask;
    }

    // The detail names match the MitarbeiterDto list properties, and the tables match those
    // written by UpdateDetails, so the table name put into the SQL always comes from this fixed
    // list.
    var tabelle = detail switch
    {
      "Bueros" => "MitarbeiterBuero",
      "Konten" => "MABankverbindung",
      "Kommunikation" => "MAKommunikation",
      "Stufen" => "MitarbeiterStufe",
      "Register" => "RegMitarbeiter",
      "Direktvertraege" => "Direktvertraege",
      "Zusaetze" => "MitarbeiterZusatz",
      "Fehlzeiten" => "Fehlzeiten",
      "Kleinunternehmer" => "Kleinunternehmer",
      "Zufuehrer" => "Zufuehrer",
      "Mandanten" => "MitarbeiterMandant",
      _ => throw new ArgumentException("Unbekanntes Mitarbeiterdetail: " + detail)
    };

    this.Connection.ExecuteNonQuery(
      $"DELETE FROM {tabelle} WHERE Mitarbeiter=@MID AND ID=@ID",
      "@MID", mitarbeiterId,
      "@ID", detailId);
    return Task.CompletedTask;
  }

  /// <summary>
  /// Static bounds checks that Update runs before any database work. Keys use zero-based indices
  /// and messages one-based numbers. For example, a third register entry with a 16-character
  /// Paragraph fails with key Register[2].Paragraph and the text "Paragraph der Registrierung 3
  /// darf höchstens 15 Zeichen haben."
  /// </summary>
  private static void ValidateDetailgrenzen(MitarbeiterDto dto)
  {
    for (int i = 0; i < dto.Register.Count; i++)
    {
      var register = dto.Register[i];
      ValidateDetailText(register.Nummer, 50, $"Register[{i}].Nummer", $"Nummer der Registrierung {i + 1}");
      ValidateDetailText(register.Paragraph, 15, $"Register[{i}].Paragraph", $"Paragraph der Registrierung {i + 1}");
    }

    for (int i = 0; i < dto.Mandanten.Count; i++)
    {
      MitarbeiterMandantenDto mandant = dto.Mandanten[i];
      ValidateDetailDatum(mandant.Eintritt, $"Mandanten[{i}].Eintritt", $"Eintritt bei Mandantenzuordnung {i + 1}");
      // An unset Austritt (DateTime.MinValue) is skipped, while Eintritt is always checked, so an
      // unset Eintritt fails the range test.
      if (mandant.Austritt != DateTime.MinValue)
      {
        ValidateDetailDatum(mandant.Austritt, $"Mandanten[{i}].Austritt", $"Austritt bei Mandantenzuordnung {i + 1}");
      }
    }

    for (int i = 0; i < dto.Fehlzeiten.Count; i++)
    {
      FehlzeitenDto fehlzeit = dto.Fehlzeiten[i];
      ValidateDetailDatum(fehlzeit.Beginn, $"Fehlzeiten[{i}].Beginn", $"Beginn der Fehlzeit {i + 1}");
      ValidateDetailDatum(fehlzeit.Ende, $"Fehlzeiten[{i}].Ende", $"Ende der Fehlzeit {i + 1}");
    }

    for (int i = 0; i < dto.Kleinunternehmer.Count; i++)
    {
      // Only an unset Seit is rejected; other Seit values get no range check.
      if (dto.Kleinunternehmer[i].Seit == DateTime.MinValue)
      {
        throw new ValidationException($"Kleinunternehmer[{i}].Seit", $"Bitte den Beginn des Kleinunternehmer-Eintrags {i + 1} angeben.");
      }
    }

    for (int i = 0; i < dto.Direktvertraege.Count; i++)
    {
      DirektvertragsDto vertrag = dto.Direktvertraege[i];
      ValidateDetailText(vertrag.Nummer, 30, $"Direktvertraege[{i}].Nummer", $"Nummer des Direktvertrags {i + 1}");
      ValidateDetailText(vertrag.Bemerkung, 50, $"Direktvertraege[{i}].Bemerkung", $"Kommentar des Direktvertrags {i + 1}");
      ValidateDetailText(vertrag.Spartengruppe, 30, $"Direktvertraege[{i}].Spartengruppe", $"Spartengruppe des Direktvertrags {i + 1}");
      // The length checks above run first, so an over-long Nummer is reported before this presence
      // check. Trim(' ') strips only spaces, so a Nummer of tabs counts as given.
      if (vertrag.Nummer is null || vertrag.Nummer.Trim(' ').Length == 0)
      {
        throw new ValidationException($"Direktvertraege[{i}].Nummer", $"Bitte die Nummer des Direktvertrags {i + 1} angeben.");
      }

      // A missing Spartengruppe is allowed; one given as blanks is rejected.
      if (vertrag.Spartengruppe is not null && vertrag.Spartengruppe.Trim(' ').Length == 0)
      {
        throw new ValidationException($"Direktvertraege[{i}].Spartengruppe", $"Bitte eine Spartengruppe für Direktvertrag {i + 1} auswählen.");
      }

      ValidateDetailDatum(vertrag.Beginn, $"Direktvertraege[{i}].Beginn", $"Beginn des Direktvertrags {i + 1}");
      ValidateDetailDatum(vertrag.Ende, $"Direktvertraege[{i}].Ende", $"Ende des Direktvertrags {i + 1}");
    }
  }

  /// <summary>
  /// Bounds are inclusive and match the SQL Server datetime range that SqlDateTime represents.
  /// </summary>
  private static void ValidateDetailDatum(DateTime value, string key, string title)
  {
    if (value < SqlDateTime.MinValue.Value || value > SqlDateTime.MaxValue.Value)
    {
      throw new ValidationException(key, "Bitte " + title + " zwischen 01.01.1753 und 31.12.9999 angeben.");
    }
  }

  /// <summary>
  /// A null value passes, because the lifted comparison null &gt; maximum is false.
  /// </summary>
  private static void ValidateDetailText(string? value, int maximum, string key, string title)
  {
    if (value?.Length > maximum)
    {
      throw new ValidationException(key, $"{title} darf höchstens {maximum} Zeichen haben.");
    }
  }

  /// <summary>
  /// Returns an empty list, not an error, when the user lacks view permission. Rows are sorted
  /// newest settlement first, with higher id first on ties.
  /// </summary>
  public async Task<List<MitarbeiterProvisionDto>> GetProvisionen(decimal mitarbeiterId)
  {
    var berechtigungen = this.GetBerechtigungen(this.usvc.Current.MAID, "Mitarbeiter", mitarbeiterId);
    if (!berechtigungen.Any(p => p.Key == mitarbeiterId && p.Value.HasFlag(Berechtigungen.Einsehen)))
    {
      return [];
    }

    var sql = @"SELECT p.id,p.Vertrag,v.Antragsnummer,p.AbrechDatum,p.Brutto,p.Stornores,p.Netto,p.Einheiten,p.Art,p.provisionsart,p.abrechnungsart,p.Mandanten,m.Nummer AS MandantNummer,p.GeldeingangMandant,g.Nummer AS GeldeingangsmandantNummer FROM Provision p LEFT JOIN Vertraege v ON v.ID=p.Vertrag LEFT JOIN Mandanten m ON m.ID=p.Mandanten LEFT JOIN Mandanten g ON g.ID=p.GeldeingangMandant WHERE p.Mitarbeiter=@MID ORDER BY p.AbrechDatum DESC,p.id DESC";
    var dt = await this.Connection.FillAsync(sql, "@MID", mitarbeiterId);

    var erg = new List<MitarbeiterProvisionDto>();
    foreach (DataRow row in dt.Rows)
    {
      erg.Add(new MitarbeiterProvisionDto
      {
        Id = row.Field<decimal>("id"),
        VertragId = row.Field<decimal>("Vertrag"),
        Antragsnummer = row.Field<string>("Antragsnummer"),
        AbrechDatum = row.Field<DateTime?>("AbrechDatum"),
        Brutto = row.Field<decimal?>("Brutto"),
        Stornoreserve = row.Field<decimal?>("Stornores"),
        Netto = row.Field<decimal?>("Netto"),
        Einheiten = row.Field<decimal?>("Einheiten"),
        Art = row.Field<string>("Art"),
        Provisionsart = row.Field<string>("provisionsart"),
        Abrechnungsart = row.Field<string>("abrechnungsart"),
        MandantId = row.Field<decimal?>("Mandanten"),
        MandantNummer = row.Field<string>("MandantNummer"),
        GeldeingangsmandantId = row.Field<decimal?>("GeldeingangMandant"),
        GeldeingangsmandantNummer = row.Field<string>("GeldeingangsmandantNummer"),
      });
    }

    return erg;
  }

  /// <summary>
  /// Decides which Prozent is stored per Stufe. Unchanged existing rows keep their stored value.
  /// Changed or new ones get the current general percentage of their career plan, or the DTO's own
  /// Prozent when there is none. For example, a new Stufe on plan 4 whose current general row says
  /// 35 stores 35, whatever the DTO held. The dictionary uses reference equality so that
  /// equal-looking Stufen stay separate.
  /// </summary>
  private async Task<Dictionary<StufenDto, object>> GetStufenProzente(MitarbeiterDto dto, IDbTransaction trans)
  {
    var result = new Dictionary<StufenDto, object>(ReferenceEqualityComparer.Instance);
    if (dto.Stufen.Count == 0)
    {
      return result;
    }

    var aktuell = (await this.Connection.FillAsync("SELECT ID,Karriereplan,Beginn,Ende,SPTeilung,Prozent FROM Mitarbeiterstufe WHERE Mitarbeiter=@MID", (DbTransaction)trans, 60, "@MID", dto.Id))
      .Rows.Cast<DataRow>().ToDictionary(r => r.Field<decimal>("ID"));
    var geaendert = new List<StufenDto>();
    foreach (var stufe in dto.Stufen)
    {
      // Only plan, Beginn, Ende and SPTeilung decide whether a row changed. A Stufe whose only
      // edit is its Prozent counts as unchanged and keeps the stored percentage.
      if (stufe.ID != Decimal.Zero && aktuell.TryGetValue(stufe.ID, out var row) && row.Field<decimal>("Karriereplan") == stufe.KarriereplanID && row.Field<DateTime>("Beginn") == stufe.Beginn && row.Field<DateTime>("Ende") == stufe.Ende && row.Field<bool>("SPTeilung") == stufe.Teilen)
      {
        result.Add(stufe, row["Prozent"]);
      }
      else
      {
        geaendert.Add(stufe);
      }
    }

    if (geaendert.Count == 0)
    {
      return result;
    }

    // Builds name/value pairs for the distinct plan IDs. For plans [4, 4, 9] this gives @P0=4 and
    // @P1=9 and the clause IN (@P0,@P1).
    var karriereplanIds = geaendert.Select(s => s.KarriereplanID).Distinct().ToArray();
    var parameter = new List<object>();
    for (int i = 0; i < karriereplanIds.Length; i++)
    {
      parameter.Add($"@P{i}");
      parameter.Add(karriereplanIds[i]);
    }

    var placeholders = string.Join(",", Enumerable.Range(0, karriereplanIds.Length).Select(i => $"@P{i}"));
    var sql = $"SELECT k.ID,p.Prozent FROM Karriereplan k JOIN Prozente p ON p.Stufe=k.ID WHERE k.ID IN ({placeholders}) AND p.Produkt IS NULL AND p.Sparte IS NULL AND p.Spartengruppe IS NULL AND p.Mitarbeiter IS NULL AND p.Gueltigab<=CURRENT_TIMESTAMP AND p.Gueltigbis>CURRENT_TIMESTAMP";
    // Expects at most one currently valid general row per plan; a second one would make
    // ToDictionary throw and roll the whole save back.
    var prozente = (await this.Connection.FillAsync(sql, (DbTransaction)trans, 60, parameter.ToArray()))
      .Rows.Cast<DataRow>().ToDictionary(r => r.Field<decimal>("ID"), r => r.Field<decimal?>("Prozent"));

    foreach (var stufe in geaendert)
    {
      result.Add(stufe, prozente.TryGetValue(stufe.KarriereplanID, out var value) && value.HasValue ? value.Value : stufe.Prozent);
    }

    return result;
  }

  /// <summary>
  /// Overwrites the master row, including Nummer from the DTO, unlike Create, which generates it.
  /// Eintrittsdatum is the earliest Eintritt and Austrittsdatum the latest Austritt over all
  /// Mandant assignments. Status is Aktiv when that span contains the current time, otherwise
  /// Ausgeschieden.
  /// </summary>
  private async Task UpdateStammdaten(MitarbeiterDto dto, IDbTransaction trans)
  {
    var sql = @"UPDATE Mitarbeiter SET Name=@Name, Vorname=@Vorname, Nummer=@Nummer, Zusatz=@Z, Bemerkung = @B, Strasse=@S, Hausnummer = @H, Postleitzahl = @PLZ, Ort = @O, Ansprechkenner = @G, Beruf=@Ber, Geburtsort=@GO, Titel = @T , TaetigSeit = @TS, Taetigkeit=@Taetigkeit, Status=@Status, Eintrittsdatum=@EDat, Landeskennzeichen=@Lkz, Geburtsdatum=@GebDat, HP_VermSchaden=@HPVS, VermSchadenBeitrag=@HPBeitrag, DATEV=@DATEV, Austrittsdatum=@ADat, Updatedatum=GETDATE(), Username=@U WHERE ID=@ID";


    // These defaults apply only when no Mandant assignment is present.
    var eintrittsdatum = DateTime.Now;
    var austrittsdatum = DateTime.Now;

    if (dto.Mandanten.Count > 0)
    {
      eintrittsdatum = dto.Mandanten.Min((mm) => mm.Eintritt);
      austrittsdatum = dto.Mandanten.Max((mm) => mm.Austritt);
    }

    var status = new Zeitraum(eintrittsdatum, austrittsdatum, true).Contains(DateTime.Now) ? "Aktiv" : "Ausgeschieden";

    await this.Connection.ExecuteNonQueryExAsync(
      sql,
      (DbTransaction)trans,
      "@Name", dto.Name,
      "@Vorname", dto.Vorname,
      "@Nummer", dto.Nummer,
      "@ID", dto.Id,
      "@Z", dto.Zusatz,
      "@S", dto.Adresse.Strasse,
      "@H", dto.Adresse.Hausnummer,
      "@PLZ", dto.Adresse.Postleitzahl,
      "@O", dto.Adresse.Ort,
      "@B", dto.Bemerkung,
      // allerdings ist nicht ganz klar, ob Geschlecht und Ansprechkenner deckungsgleich sind, versuchen wir halt mal...
      "@G", dto.Geschlecht,
      "@Ber", dto.Beruf,
      "@GO", dto.Geburtsort,
      "@T", dto.Titel,
      "@TS", dto.TeatigSeit,
      "@Taetigkeit", GetTaetigkeit(dto.Kontotyp),
      "@Status", status,
      "@EDat", eintrittsdatum,
      "@Lkz", dto.Adresse.Landeskennzeichen,
      "@GebDat", dto.Geburtsdatum,
      "@HPVS", dto.VSHHoehe,
      "@HPBeitrag", dto.VSHBeitrag,
      "@DATEV", dto.DatevNr,
      "@ADat", austrittsdatum,
      "@U", this.usvc.Current.Username ?? "unbekannt"
    );

  }

  /// <summary>
  /// Remembers which detail objects were new (ID zero) before saving, so the reloaded record can
  /// show them first. It holds the caller's object references, not copies of their values.
  /// </summary>
  private sealed class NeueDetails
  {
    private readonly BueroDetDto[] bueros;
    private readonly Alnolin.Agenta.Shared.BankDto[] konten;
    private readonly Kommunikation[] kommunikation;
    private readonly StufenDto[] stufen;
    private readonly RegisterDto[] register;
    private readonly DirektvertragsDto[] direktvertraege;
    private readonly ZusatzDto[] zusaetze;
    private readonly FehlzeitenDto[] fehlzeiten;
    private readonly KleinunternehmerDto[] kleinunternehmer;
    private readonly ZufuehrerDto[] zufuehrer;
    private readonly MitarbeiterMandantenDto[] mandanten;

    /// <summary>
    /// Must be built before any write, while the new entries still have ID zero.
    /// </summary>
    public NeueDetails(MitarbeiterDto dto)
    {
      this.bueros = [.. dto.Bueros.Where(b => b.ID == Decimal.Zero)];
      this.konten = [.. dto.Konten.Where(b => b.ID == Decimal.Zero)];
      this.kommunikation = [.. dto.Kommunikation.Where(b => b.ID == Decimal.Zero)];
      this.stufen = [.. dto.Stufen.Where(b => b.ID == Decimal.Zero)];
      this.register = [.. dto.Register.Where(b => b.ID == Decimal.Zero)];
      this.direktvertraege = [.. dto.Direktvertraege.Where(b => b.ID == Decimal.Zero)];
      this.zusaetze = [.. dto.Zusaetze.Where(b => b.ID == Decimal.Zero)];
      this.fehlzeiten = [.. dto.Fehlzeiten.Where(b => b.ID == Decimal.Zero)];
      this.kleinunternehmer = [.. dto.Kleinunternehmer.Where(b => b.ID == Decimal.Zero)];
      this.zufuehrer = [.. dto.Zufuehrer.Where(b => b.ID == Decimal.Zero)];
      this.mandanten = [.. dto.Mandanten.Where(b => b.ID == Decimal.Zero)];
    }

    /// <summary>
    /// Reorders every reloaded detail list: new entries come first in the caller's order, then all
    /// other rows in load order.
    /// </summary>
    public void Einordnen(MitarbeiterDto? saved)
    {
      ArgumentNullException.ThrowIfNull(saved);

      saved.Bueros = Prefix(saved.Bueros, this.bueros);
      saved.Konten = Prefix(saved.Konten, this.konten);
      saved.Kommunikation = Prefix(saved.Kommunikation, this.kommunikation);
      saved.Stufen = Prefix(saved.Stufen, this.stufen);
      saved.Register = Prefix(saved.Register, this.register);
      saved.Direktvertraege = Prefix(saved.Direktvertraege, this.direktvertraege);
      saved.Zusaetze = Prefix(saved.Zusaetze, this.zusaetze);
      saved.Fehlzeiten = Prefix(saved.Fehlzeiten, this.fehlzeiten);
      saved.Kleinunternehmer = Prefix(saved.Kleinunternehmer, this.kleinunternehmer);
      saved.Zufuehrer = Prefix(saved.Zufuehrer, this.zufuehrer);
      saved.Mandanten = Prefix(saved.Mandanten, this.mandanten);
    }

    /// <summary>
    /// Looks up each remembered object by its ID as it stands now, so the save must have put the
    /// generated IDs into these same objects. An ID that is still zero or missing from the reload
    /// makes the lookup throw. Example: loaded [A(1), B(2), C(3)] with new [C(3)] gives [C, A, B].
    /// </summary>
    private static List<T> Prefix<T>(List<T> geladen, T[] neu)
      where T : DetailDto
    {
      var zeilen = geladen.ToDictionary(b => b.ID);
      var neueIds = neu.Select(b => b.ID).ToHashSet();
      var erg = new List<T>();

      erg.AddRange(neu.Select(b => zeilen[b.ID]));
      erg.AddRange(geladen.Where(b => !neueIds.Contains(b.ID)));
      return erg;
    }
  }
}
