/*
 * Loads, updates and deletes customer records and their dependent data (persons, bank accounts,
 * communication entries, cooperation documents and discount-association memberships), checking
 * per-customer read or write rights from GetBerechtigungen before it reads or changes anything.
 * Get is the central read path: it filters the requested ids by read right, runs one bulk query
 * per data kind for all readable ids at once, and then builds one KundenDto per id from those
 * in-memory tables. Update validates the address, writes through DetailsCreator inside a
 * transaction and then rereads the customer through GetSingle, so every write returns the same
 * shape that Get produces. The delete methods scope each statement by customer id and person id in
 * the SQL itself, so ids that do not belong together delete nothing. Lookup methods return plain
 * lists and dictionaries for selection fields.
 */
using BJ.DB;
using Alnolin.Agenta.Kunde;
using Alnolin.DBSpecial.Helper;
using Alnolin.DMS.Shared;
using Alnolin.Fib4.Shared;
using Alnolin.Shared;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using Alnolin.DBSpecial.Domain;

namespace Alnolin.Agenta.DB;

public partial class KundenService : DataService<KundenDto>, IKundenService
{

    /// <summary>
    /// Handed to DetailsCreator.Update on every save, which is the only place this service uses it.
    /// </summary>
    private readonly IRisikenService risikenService;
    /// <summary>
    /// Member name passed to every ValidationException raised by DeleteRabattverein, so callers can
    /// attach the message to the memberships field.
    /// </summary>
    private const string RabattvereineFeld = "Rabattvereinsmitgliedschaften";

    /// <summary>
    /// Connection, options and the user service go to the DataService base; usvc and Connection
    /// used throughout the class come from there.
    /// </summary>
    public KundenService(IDbConnection Connection, IOptions<RepOptions> options, IRisikenService risikenService, IUserService usvc)
        : base(Connection, options, usvc)
    {
        this.risikenService = risikenService;
    }

    /// <summary>
    /// Returns null both when the customer does not exist and when the current user lacks read
    /// right, because Get silently drops such ids.
    /// </summary>
    public async Task<KundenDto> GetSingle(decimal Id)
    {
        // Goes through Get so that the single-customer path applies the same permission filter and
        // mapping as the bulk path.
        List<KundenDto> result = await Get([Id]);
        if (result.Count == 0)
            return null;

        return result[0];
    }

    /// <summary>
    /// Each detail query filters with the same comma-separated id list, so the number of database
    /// round trips stays fixed however many ids are passed. An empty Ids array, or one whose ids
    /// are all unreadable, yields an empty list without touching the customer tables. A duplicate
    /// id in Ids appears twice in the list and so produces two identical DTOs.
    /// </summary>
    public override async Task<List<KundenDto>> Get(params decimal[] Ids)
    {
        // Prüfe Berechtigung für Kunden
        Dictionary<decimal, Berechtigungen> berechtigungen = GetBerechtigungen(usvc.Current?.MAID, "Kunden", Ids);

        // Built only from ids that carry the Lesen flag, joined with ", "; for Ids {5, 7} where
        // only 5 is readable, the result is "5". It stays null when nothing is readable.
        string strKIDListe = null;
        foreach (decimal Id in Ids)
            if (berechtigungen[Id].HasFlag(Berechtigungen.Lesen))
                if (strKIDListe == null)
                    strKIDListe = Id.ToString();
                else
                    strKIDListe += ", " + Id.ToString();

        // Checked before any query, because an empty IN () list would not be valid SQL.
        if (strKIDListe is null)
            return new();

        // Kunde Stammdaten
        DataTable d_Kunde = await FillKundenTableByIds(strKIDListe);

        // Person Stammdaten
        DataTable d_Pers = await FillPersonTableByKunden(strKIDListe);

        // BankverBindungen
        DataTable d_Konto = await Connection.FillAsync("SELECT p.Kunden As KID, kb.* FROM KUBankverbindung kb JOIN Person p ON p.Id=kb.Person WHERE p.Kunden IN (" + strKIDListe + ")");

        // Kommunikationsmittel
        DataTable d_Komm = await Connection.FillAsync("SELECT p.Kunden As KID, kk.* FROM KUKommunikation kk JOIN Person p ON p.Id=kk.Person WHERE p.Kunden IN (" + strKIDListe + ")");

        // Trust-Center
        DataTable d_TC = await Connection.FillAsync("SELECT KundeID As KID, bez.Bezeichnung As Bezeichnung, Begruendung FROM Kundendatenabfehlungen kda LEFT JOIN lib.Abfehlungsbezeichnungen As bez ON bez.ID=kda.AbfehlungsbezeichnungenID WHERE KundeID IN (" + strKIDListe + ") AND GETDATE() BETWEEN Datum AND Gueltigbis");

        // Zusammenarbeit (Fib4), Logisch Kunde, Person
        DataTable d_Zusammenarbeit = await Connection.FillAsync("SELECT z.* FROM Zusammenarbeit z JOIN Person p ON z.Person=p.ID WHERE p.Kunden IN (" + strKIDListe + ")");

        // Memberships join through Kunden.Person rather than Person.Kunden like the other detail
        // queries, and only customers with Typ=2 get rows, so other customer types always end up
        // with an empty membership list.
        DataTable d_Rabattvereinsmitgliedschaften = await Connection.FillAsync(
            "SELECT k.ID AS KID, rv.ID, rv.Rabattverein FROM PersonenRabattvereine rv JOIN Kunden k ON k.Person=rv.Person WHERE k.ID IN (" + strKIDListe + ") AND k.Typ=2");

        // Einzelne Kunden laden
        List<KundenDto> result = new();
        // Splits on the same ", " separator used to build the list, so the loop visits the
        // readable ids in their original order.
        string[] tokens = strKIDListe.Split(", ");
        foreach (string strKID in tokens)
        {
            // The token came from decimal.ToString above, and parsing it back yields the id again
            // for use in the DataTable filters.
            decimal id = decimal.Parse(strKID);
            // Permitted ids can have no customer row; such an id is left out.
            if (d_Kunde.Select($"ID={id}").Length == 0) continue;

            // Builds the base DTO from the customer, person, account and communication tables;
            // GetDatasDetail is handed in from the base class as the per-detail loader.
            KundenDto k = AgentaKundenSammler.DtoErstellen(id, d_Kunde, d_Pers, d_Konto, d_Komm, GetDatasDetail);
            k.Berechtigung = berechtigungen[id];

            // Zusammenarbeit
            foreach (DataRow row in d_Zusammenarbeit.Select($"PERSON={k.Person.Key}"))
            {
                // Each cooperation row is routed by its document type to the matching DTO
                // property. Types not listed are ignored, and if one person has two rows of the
                // same type, the later row overwrites the earlier one.
                switch (row.les("Dokumenttyp"))
                {
                    // The six cases from here fill the framework-contract and power-of-attorney
                    // properties.
                    case (long)Dokumenttyp.Dachvertrag_Sachversicherung: k.Zusammenarbeit_DachvertragSachversicherung = row.fs("Kennzeichen"); break;
                    case (long)Dokumenttyp.Dachvertrag_Lebensversicherung: k.Zusammenarbeit_DachvertragLebensversicherung = row.fs("Kennzeichen"); break;
                    case (long)Dokumenttyp.Dachvertrag_Krankenversicherung: k.Zusammenarbeit_DachvertragKrankenversicherung = row.fs("Kennzeichen"); break;
                    case (long)Dokumenttyp.Fondsvollmacht: k.Zusammenarbeit_Fondsvollmacht = row.fs("Kennzeichen"); break;
                    case (long)Dokumenttyp.Bausparvollmacht: k.Zusammenarbeit_Bausparvollmacht = row.fs("Kennzeichen"); break;
                    case (long)Dokumenttyp.Rahmenvollmacht_Finanzierung: k.Zusammenarbeit_RahmenvollmachtFinanzierung = row.fs("Kennzeichen"); break;

                    // The remaining cases fill the protocol, consumer-information and
                    // contract-document properties in the same way.
                    case (long)Dokumenttyp.Beratungsprotokoll: k.Zusammenarbeit_Beratungsprotokoll = row.fs("Kennzeichen"); break;
                    case (long)Dokumenttyp.Datenschutz: k.Zusammenarbeit_Datenschutz = row.fs("Kennzeichen"); break;
                    case (long)Dokumenttyp.VerbraucherinformationGrundbesitz: k.Zusammenarbeit_VerbraucherinformationGrundbesitz = row.fs("Kennzeichen"); break;
                    case (long)Dokumenttyp.VerbraucherinformationFondsnachranging: k.Zusammenarbeit_VerbraucherinformationFondsnachranging = row.fs("Kennzeichen"); break;
                    case (long)Dokumenttyp.Maklervertrag: k.Zusammenarbeit_Maklervertrag = row.fs("Kennzeichen"); break;
                    case (long)Dokumenttyp.Vermittlervertrag_KrankenZahnKostEH: k.Zusammenarbeit_VermittlervertragKrankenZahnKostEH = row.fs("Kennzeichen"); break;
                    case (long)Dokumenttyp.VerbraucherinformationKFZ: k.Zusammenarbeit_VerbraucherinformationKFZ = row.fs("Kennzeichen"); break;
                    case (long)Dokumenttyp.Widerrufsbelehrung: k.Zusammenarbeit_Widerrufsbelehrung = row.fs("Kennzeichen"); break;
                    case (long)Dokumenttyp.Ablehnungsbescheinigung: k.Zusammenarbeit_Ablehnungsbescheinigung = row.fs("Kennzeichen"); break;
                    case (long)Dokumenttyp.BeratungsprotokollBav: k.Zusammenarbeit_BeratungsprotokollBav = row.fs("Kennzeichen"); break;
                    case (long)Dokumenttyp.Verbraucherinformation_BAV: k.Zusammenarbeit_VerbraucherinformationBav = row.fs("Kennzeichen"); break;
                }
            }

            // Sorted by membership ID so the list order matches LoadRabattvereine, which also
            // orders by ID.
            foreach (DataRow row in d_Rabattvereinsmitgliedschaften.Select($"KID={id}", "ID"))
                k.Rabattvereinsmitgliedschaften.Add(new Fib4RabattvereinMitgliedschaft
                {
                    Id = row.fd("ID"),
                    RabattvereinId = row.fd("Rabattverein")
                });

            // TC Status
            k.KundenhinweisAbgefehlt = d_TC.Select($"KID={id}").Length > 0;

            // Angelegt von
            k.KBID = null;
            // KBID is read from the customer row and stays null when the column is NULL; the
            // unboxing cast needs the column to come back as decimal.
            if (d_Kunde.Select($"ID={id}")[0]["KBID"] != DBNull.Value)
                k.KBID = (decimal) d_Kunde.Select($"ID={id}")[0]["KBID"];

            // Only ids with a customer row reach this line, so result can be shorter than the
            // readable id list.
            result.Add(k);
        }
        return result;
    }

    /// <summary>
    /// Distinct activity values across all company details, in ascending order; a NULL value turns
    /// into an empty string because DBNull.ToString returns an empty string.
    /// </summary>
    public async Task<List<string>> GetBranchen()
    {
        // Filled in the order the query returns, which ORDER BY 1 fixes as alphabetical.
        List<string> branchen = new();
        string sql = "SELECT DISTINCT Taetigkeit FROM Firmendetails ORDER BY 1";

        DataTable dt = await Connection.FillAsync(sql);
        foreach (DataRow row in dt.Rows)
            branchen.Add(row["Taetigkeit"].ToString());

        return branchen;
    }

    /// <summary>
    /// Maps each legal-form ID to its label; the indexer assignment means a repeated ID keeps its
    /// last label instead of throwing.
    /// </summary>
    public async Task<Dictionary<int, string>> GetRechtsformen()
    {
        Dictionary<int, string> rechtsformen = new();
        string sql = "SELECT ID, Bezeichnung FROM Rechtsformen";

        DataTable dt = await Connection.FillAsync(sql);
        // The unboxing cast to int needs the ID column to be an int column; another numeric type
        // would throw InvalidCastException.
        foreach (DataRow row in dt.Rows)
            rechtsformen[(int)row["ID"]] = row["Bezeichnung"].ToString();

        return rechtsformen;
    }

    /// <summary>
    /// Address validation runs first and reports only the first failing rule. Its first member name
    /// becomes the field of the thrown ValidationException.
    /// </summary>
    public async Task<KundenDto> Update(KundenDto k)
    {
        ValidationResult adressErg = KundenAdresspruefung.Pruefen(k.Adresse).FirstOrDefault();
        if (adressErg != null)
            throw new ValidationException(adressErg.MemberNames.First(), adressErg.ErrorMessage);

        // Write right is checked only for existing Fib4 company customers whose membership list is
        // set; a new customer (Id 0) or a null list skips the check.
        if (k is Fib4FirmenDto fib4FirmenDto &&
            fib4FirmenDto.Rabattvereinsmitgliedschaften != null &&
            k.Id != 0 &&
            !GetBerechtigungen(usvc.Current.MAID, "Kunden", fib4FirmenDto.Id)[fib4FirmenDto.Id].HasFlag(Berechtigungen.Schreiben))
            throw new System.Security.SecurityException("Sie dürfen die Mitgliedschaften dieses Kunden nicht ändern.");

        // In einer Transaktion ausführen
        IDbTransaction t = Connection.BeginTransaction();

        // Everything DetailsCreator writes shares transaction t, so a failure anywhere rolls back
        // the whole save rather than leaving part of it stored.
        try
        {
            // The connection, transaction and risk service are passed explicitly; the write logic
            // itself lives in DetailsCreator.
            DetailsCreator.Update(k, Connection, t, risikenService);

            // Committed before the reread below, so GetSingle, which uses no transaction, sees the
            // saved state.
            t.Commit();
        }
        catch (Exception)
        {
            // Fehlerfall
            t.Rollback();

            // Rethrows the original exception unchanged after the rollback, so callers see the
            // real cause.
            throw;
        }

        // Rereads via GetSingle, so the result can be null if the current user may write but not
        // read this customer or the row is gone.
        return await GetSingle(k.Id);
    }

    /// <summary>
    /// Shared helper that binds a command to the given transaction, which may be null, and adds
    /// each name/value pair as a parameter in the order given.
    /// </summary>
    private static IDbCommand RabattvereineCommand(
        IDbConnection connection,
        IDbTransaction transaction,
        string sql,
        params (string Name, object Value)[] values)
    {
        // The caller owns the returned command and disposes it through its using declaration.
        IDbCommand command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = sql;

        foreach ((string key, object value) in values)
        {
            // Parameters are created through the provider-neutral IDbCommand API, so the helper
            // works with any IDbConnection.
            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = key;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
        return command;
    }

    /// <summary>
    /// Reads one person's memberships inside the given transaction, ordered by ID, the same order
    /// Get uses.
    /// </summary>
    private static List<Fib4RabattvereinMitgliedschaft> LoadRabattvereine(IDbConnection connection, decimal personId, IDbTransaction transaction)
    {
        using IDbCommand command = RabattvereineCommand(connection, transaction,
            "SELECT ID,Rabattverein FROM PersonenRabattvereine WHERE Person=@PID ORDER BY ID",
            ("@PID", personId));
        using IDataReader reader = command.ExecuteReader();
        // Stays empty when the person has no memberships.
        List<Fib4RabattvereinMitgliedschaft> result = new();
        // Reads the columns by position, so the SELECT column order (ID, then Rabattverein) must
        // not change.
        while (reader.Read())
            result.Add(new Fib4RabattvereinMitgliedschaft
            {
                Id = reader.GetDecimal(0),
                RabattvereinId = reader.GetDecimal(1)
            });
        return result;
    }

    /// <summary>
    /// Deletes one membership of a company customer and returns its ID, or null when no row
    /// matched. The work is synchronous and wrapped in a completed task.
    /// </summary>
    public Task<decimal?> DeleteRabattverein(decimal kundenId, decimal mitgliedschaftId)
    {
        // Rejects ids that cannot be stored memberships: zero, negatives, values above the bound
        // and fractions; for 12.5, Truncate gives 12, so it is rejected.
        if (mitgliedschaftId <= 0 || mitgliedschaftId > 999999999999999999m || decimal.Truncate(mitgliedschaftId) != mitgliedschaftId)
            throw new ValidationException(RabattvereineFeld, "Bitte eine gespeicherte Mitgliedschaft auswählen.");

        // The input check runs before the permission lookup, so invalid ids fail without a
        // permission query.
        if (!GetBerechtigungen(usvc.Current.MAID, "Kunden", kundenId)[kundenId].HasFlag(Berechtigungen.Schreiben))
            throw new System.Security.SecurityException("Sie dürfen die Mitgliedschaften dieses Kunden nicht ändern.");

        using IDbCommand ownerCommand = RabattvereineCommand(Connection, null,
            "SELECT k.Person FROM Kunden k " +
            "INNER JOIN Person p ON p.ID=k.Person " +
            "WHERE k.ID=@KID AND k.Typ=2 AND p.ID>0 AND p.Kunden IS NULL AND p.PersonArt IS NULL",
            ("@KID", kundenId));
        // ExecuteScalar returns null when no row matches, that is, when the customer is not Typ 2
        // or its person is not a standalone entity (ID>0, no Kunden link, no PersonArt).
        object owner = ownerCommand.ExecuteScalar() ?? throw new ValidationException(RabattvereineFeld,
            "Dieser Kunde besitzt keine eigene juristische Firmenperson für Mitgliedschaften.");

        using IDbCommand belongsCommand = RabattvereineCommand(Connection, null,
            "SELECT Person FROM PersonenRabattvereine WHERE ID=@ID",
            ("@ID", mitgliedschaftId));
        // Null here means the membership does not exist; that case passes and the DELETE below
        // then matches nothing and returns null.
        object existingOwner = belongsCommand.ExecuteScalar();
        // Compared as decimals so the check does not depend on the provider's boxed numeric type;
        // a membership of another person is rejected with a message.
        if (existingOwner != null && Convert.ToDecimal(existingOwner) != Convert.ToDecimal(owner))
            throw new ValidationException(RabattvereineFeld, "Diese Mitgliedschaft gehört nicht zu diesem Unternehmen.");

        using IDbCommand command = RabattvereineCommand(Connection, null,
            "DELETE rv OUTPUT DELETED.ID FROM PersonenRabattvereine rv " +
            "INNER JOIN Kunden k ON k.Person=rv.Person " +
            "INNER JOIN Person p ON p.ID=k.Person " +
            "WHERE k.ID=@KID AND k.Typ=2 AND rv.ID=@ID " +
            "AND p.ID>0 AND p.Kunden IS NULL AND p.PersonArt IS NULL",
            ("@KID", kundenId), ("@ID", mitgliedschaftId));

        // OUTPUT DELETED.ID yields the removed membership's ID; the same ownership filter is
        // repeated in the DELETE itself, so it deletes only a matching membership.
        object value = command.ExecuteScalar();
        return Task.FromResult<decimal?>(value == null ? null : Convert.ToDecimal(value));
    }

    /// <summary>
    /// Saves a new prospect company through Update, so the address validation and transaction apply
    /// to the default record as well.
    /// </summary>
    public async Task<FirmenDto> CreateDefaultFirma()
    {
        // The creator is the current user's MAID, or 0 when no user is present.
        FirmenDto firma = new()
        {
            Name = "Neue" + PlaceholderSpace + "Firma",
            Status = "Interessent",
            KBID = usvc.Current?.MAID ?? 0
        };
        // The cast returns null when GetSingle returns null, for example if the user cannot read
        // the new customer.
        return (FirmenDto)await Update(firma);
    }

    /// <summary>
    /// Static field initialized once for the class and placed between "Neue" and "Firma" in the
    /// default company name.
    /// </summary>
    private static readonly string PlaceholderSpace = 'ÿ'.ToString();

    /// <summary>
    /// Same as CreateDefaultFirma but for a household, with no name set.
    /// </summary>
    public async Task<HaushaltsDto> CreateDefaultHaushalt()
    {
        HaushaltsDto haushalt = new()
        {
            Status = "Interessent",
            KBID = usvc.Current?.MAID ?? 0
        };
        return (HaushaltsDto)await Update(haushalt);
    }

    /// <summary>
    /// Status labels in ascending order, for selection lists.
    /// </summary>
    public async Task<List<string>> GetStatus()
    {
        string sql = "SELECT Art FROM Kundenstatus ORDER BY Art";

        return await Connection.ExecuteListAsync<string>(sql);
    }

    /// <summary>
    /// Operating-type labels keyed by ID, ordered by label.
    /// </summary>
    public async Task<Dictionary<int, string>> GetBetriebsarten()
    {
        string sql = "SELECT Id, Bezeichnung FROM Betriebsarten ORDER BY Bezeichnung";

        return await Connection.ExecuteDictionaryAsync<int, string>(sql);
    }

    /// <summary>
    /// Runs the typed-document load outside any transaction.
    /// </summary>
    public Task<List<TypedDoc>> GetTypedDocs(decimal PID)
    {
        return LoadTypedDocs(Connection, PID, null);
    }

    /// <summary>
    /// Maps document type to document key for one person. Dictionary.Add throws if that person has
    /// two rows of the same type.
    /// </summary>
    private static Dictionary<long, Guid> ReadZusammenarbeit(DataTable data, decimal personId)
    {
        Dictionary<long, Guid> result = new();
        foreach (DataRow row in data.Select($"Person={personId}"))
            result.Add(row.Field<long>("Dokumenttyp"), row.Field<Guid>("Kennzeichen"));
        return result;
    }

    /// <summary>
    /// The casts need the IDbConnection to be a DbConnection and the transaction, which may be
    /// null, to be a DbTransaction; otherwise InvalidCastException is thrown.
    /// </summary>
    private static async Task<List<TypedDoc>> LoadTypedDocs(IDbConnection connection, decimal personId, IDbTransaction transaction)
    {
        DataTable dt = await ((DbConnection)connection).FillProcAsync("Fib4Data_DMS_PersonsTypedDocs", (DbTransaction)transaction, "@PID", personId);
        // Each row of the stored procedure's result becomes one TypedDoc, with the numeric
        // document type cast to the enum.
        List<TypedDoc> erg = new();
        foreach (DataRow row in dt.Rows)
            erg.Add(new TypedDoc
            {
                Beschreibung = row.fs("Beschreibung"),
                Bezeichnung = row.fs("Bezeichnung"),
                DetailID = row.fd("DetailID"),
                Erstellt = row.ft("Erstellt"),
                Kennzeichen = row.Field<Guid>("Kennzeichen"),
                Typ = (Dokumenttyp)row.Field<long>("Dokumenttyp")
            });

        // Empty when the procedure returns no rows for the person.
        return erg;
    }

    /// <summary>
    /// Returns each cooperation document's key as text, keyed by document type.
    /// </summary>
    public async Task<Dictionary<Dokumenttyp, string>> GetZusammenarbeit(decimal PID)
    {
        Dictionary<Dokumenttyp, string> erg = new();

        // The key column is cast to varchar(36) in SQL so it can be read as a string.
        DataTable dt = await Connection.FillAsync(@"SELECT Dokumenttyp, CAST(Kennzeichen as varchar(36)) As Kennzeichen FROM Zusammenarbeit WHERE Person=@PID", "@PID", PID);

        // Dictionary.Add throws on a repeated type, so one person with two rows of the same type
        // makes this call fail.
        foreach (var pair in dt.AsDictionary<int, string>())
            erg.Add((Dokumenttyp)pair.Key, pair.Value);

        return erg;
    }

    /// <summary>
    /// Deletes one cooperation document of a person and returns its key, or null if none of that
    /// type existed.
    /// </summary>
    public Task<Guid?> DeleteZusammenarbeit(decimal kundenId, decimal personenId, long dokumenttyp)
    {
        // The type must be a known key in ZusammenarbeitDokumentarten.Namen; this check runs
        // before any database access.
        if (!ZusammenarbeitDokumentarten.Namen.ContainsKey(dokumenttyp))
            throw new ValidationException("Zusammenarbeit", "Bitte eine gültige Dokumentart auswählen.");

        // Requires the Schreiben flag on the customer.
        if (!GetBerechtigungen(usvc.Current.MAID, "Kunden", kundenId)[kundenId].HasFlag(Berechtigungen.Schreiben))
            throw new System.Security.SecurityException("Sie dürfen die Zusammenarbeit dieses Kunden nicht ändern.");

        using IDbCommand command = Connection.CreateCommand();
        // First statement of the reused command: a count of exactly 1 confirms that the person
        // belongs to the given customer.
        command.CommandText = "SELECT COUNT(*) FROM Person WHERE ID=@PID AND Kunden=@KID";
        // All three parameters are added at once so the same command can be reused for the DELETE
        // below; @TYP is only referenced by the second statement.
        foreach ((string key, object value) in new (string, object)[] { ("@KID", kundenId), ("@PID", personenId), ("@TYP", dokumenttyp) })
        {
            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = key;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        // Any count other than 1 stops the method before the DELETE runs.
        if (Convert.ToInt32(command.ExecuteScalar()) != 1)
            throw new ValidationException("Zusammenarbeit", "Diese Person gehört nicht zur bearbeitbaren Personenliste des Kunden.");

        // Replacing CommandText keeps the parameters already added, so @KID, @PID and @TYP stay
        // bound.
        command.CommandText =
            "DELETE z OUTPUT deleted.Kennzeichen FROM Zusammenarbeit z " +
            "INNER JOIN Person p ON p.ID=z.Person " +
            "WHERE p.Kunden=@KID AND p.ID=@PID AND z.Dokumenttyp=@TYP";
        // ExecuteScalar returns the first deleted key, or null when no row matched.
        object deleted = command.ExecuteScalar();
        // A non-null result is unboxed straight to Guid, so the key column must come back as a
        // uniqueidentifier.
        return Task.FromResult<Guid?>(deleted == null ? null : (Guid)deleted);
    }

    /// <summary>
    /// Deletes one bank account or communication entry of a person; no row is removed when the ids
    /// do not belong together.
    /// </summary>
    public Task DeleteDetail(decimal kundenId, decimal personenId, string detail, decimal detailId)
    {
        // Only the two known detail names map to a table, so the table name joined into the SQL
        // comes from this switch and not from the caller's text; any other name throws before the
        // permission lookup.
        string table = detail switch
        {
            "Konten" => "KUBankverbindung",
            "Kommunikation" => "KUKommunikation",
            _ => throw new ArgumentException("Unbekanntes Personendetail: " + detail)
        };
        // Requires the Schreiben flag on the customer before deleting.
        if (!GetBerechtigungen(usvc.Current?.MAID, "Kunden", kundenId)[kundenId].HasFlag(Berechtigungen.Schreiben))
            throw new System.Security.SecurityException("Sie dürfen die Personen dieses Kunden nicht ändern.");
        // The join on Person with both @KID and @PID restricts the delete to a detail of a person
        // who belongs to this customer.
        Connection.ExecuteNonQuery(
            "DELETE d FROM " + table + " d INNER JOIN Person p ON p.ID=d.Person " +
            "WHERE p.Kunden=@KID AND p.ID=@PID AND d.ID=@ID",
            "@KID", kundenId, "@PID", personenId, "@ID", detailId);
        // The delete runs synchronously; a completed task is returned.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Deletes a person only if it is linked to the given customer.
    /// </summary>
    public Task DeletePerson(decimal kundenId, decimal personenId)
    {
        // Requires the Schreiben flag on the customer.
        if (!GetBerechtigungen(usvc.Current?.MAID, "Kunden", kundenId)[kundenId].HasFlag(Berechtigungen.Schreiben))
            throw new System.Security.SecurityException("Sie dürfen die Personen dieses Kunden nicht ändern.");
        // Filtering on both Kunden and ID means a person id from another customer deletes nothing.
        Connection.Execute(
            "DELETE FROM Person WHERE Kunden=@KID AND ID=@PID",
            "@KID", kundenId, "@PID", personenId);
        // Synchronous, like DeleteDetail.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Merges claims, visits, service orders (created and completed), consulting protocols and
    /// active contracts of a customer into one timeline, newest first.
    /// </summary>
    public async Task<List<Fib4InteraktionDto>> GetInteraktionshistorie(decimal KID)
    {
        // Uses Any instead of the indexer, so a missing permission entry yields an empty list just
        // like a missing read right does.
        if (!GetBerechtigungen(usvc.Current.MAID, "Kunden", KID).Any(p => p.Key == KID && p.Value.HasFlag(Berechtigungen.Lesen)))
            return new List<Fib4InteraktionDto>();

        // UNION removes identical rows across the six parts. Service orders appear twice, once
        // with the order date and once with the completion date, and only when a completion date
        // is set. Contracts count only with a status that is currently valid.
        string sql = @"
        -- Schaden
        SELECT 'Schaden' AS Art, sbs.ID, sbs.Datum AS Datum, m.Name AS MitarbeiterName,
        m.Vorname AS MitarbeiterVorname, m.Nummer AS MitarbeiterNr,
        ISNULL(g.Name, '') + ' ' + LTRIM(' ' +  ISNULL(prod.Langbezeichnung, '')) +
        ' (' + ISNULL(prod.Nummer, '') + ') ' + LTRIM(ISNULL(vn.Titel, '') + ' ') + LTRIM(ISNULL(vn.Vorname, '') + ' ') +
        ISNULL(vn.Name, '') + ' ' + ISNULL(v.Antragsnummer, '') AS Beschreibung,
        '/private/Schadenbearbeitung/Schaden.aspx?SchadenID=' + CONVERT(VARCHAR(MAX), sbs.ID) AS Link, m.ID As MID
        FROM SB_Schaden AS sbs
        JOIN Vertraege AS v ON v.ID = sbs.Vertrag
        LEFT JOIN Gesellschaften AS g ON g.ID = v.Gesellschaften
        LEFT JOIN Produkte AS prod ON prod.ID = v.Produkte
        LEFT JOIN Person AS vn ON vn.ID = v.Person
        LEFT JOIN Mitarbeiter AS m ON m.ID = v.Mitarbeiter
        WHERE v.Kunden = @KID

        UNION

        -- Kundenkontakte
        SELECT 'Kundenkontakt' AS Art, kb.ID, kb.Zeit AS Datum, m.Name AS MitarbeiterName,
        m.Vorname AS MitarbeiterVorname, m.Nummer AS MitarbeiterNr,
        kb.Grund AS Beschreibung,
        '/vip2/agenta/KundenbesuchBearbeiten.asp?KB=' + CONVERT(VARCHAR(MAX), kb.ID) AS Link, m.ID As MID
        FROM Kundenbesuche AS kb
        LEFT JOIN Mitarbeiter AS m ON m.ID = kb.Mitarbeiter
        WHERE kb.Kunden = @KID

        UNION

        --Serviceaufträge -- Auftragsdatum
        SELECT 'Serviceauftrag' AS Art, n.ID, n.Datum AS Datum, m.Name AS MitarbeiterName,
        m.Vorname AS MitarbeiterVorname, m.Nummer AS MitarbeiterNr,
        LTRIM(ISNULL(n.Grundlang, '') + ' ') + ISNULL(g.Name, '') + ' ' + LTRIM(' ' +  ISNULL(prod.Langbezeichnung, '')) +
        ' (' + ISNULL(prod.Nummer, '') + ') ' + LTRIM(ISNULL(vn.Titel, '') + ' ') + LTRIM(ISNULL(vn.Vorname, '') + ' ') +
        ISNULL(vn.Name, '') + ' ' + ISNULL(v.Antragsnummer, '') AS Beschreibung,
        '/vip2/agenta/serviceauftragbearbeiten.asp?SID=' + CONVERT(VARCHAR(MAX), n.ID) AS Link, m.ID As MID
        FROM Nacharbeiten AS n
        LEFT JOIN Mitarbeiter AS m ON m.ID = n.Autor
        JOIN Vertraege AS v ON V.ID = n.Vertraege
          AND v.ID IN (
          SELECT v.ID
          FROM Vertraege AS v
          WHERE v.Kunden = @KID
        )
        LEFT JOIN Gesellschaften AS g ON g.ID = v.Gesellschaften
        LEFT JOIN Produkte AS prod ON prod.ID = v.Produkte
        LEFT JOIN Person AS vn ON vn.ID = v.Person

        UNION

        --Serviceaufträge -- Erledigungsdatum
        SELECT 'Serviceauftrag-Erledigt' AS Art, n.ID, n.Erledigtdatum AS Datum, m.Name AS MitarbeiterName,
        m.Vorname AS MitarbeiterVorname, m.Nummer AS MitarbeiterNr,
        LTRIM(ISNULL(n.Grundlang, '') + ' ') + ISNULL(g.Name, '') + ' ' + LTRIM(' ' +  ISNULL(prod.Langbezeichnung, '')) +
        ' (' + ISNULL(prod.Nummer, '') + ') ' + LTRIM(ISNULL(vn.Titel, '') + ' ') + LTRIM(ISNULL(vn.Vorname, '') + ' ') +
        ISNULL(vn.Name, '') + ' ' + ISNULL(v.Antragsnummer, '') AS Beschreibung,
        '/vip2/agenta/serviceauftragbearbeiten.asp?SID=' + CONVERT(VARCHAR(MAX), n.ID) AS Link, m.ID As MID
        FROM Nacharbeiten AS n
        LEFT JOIN Mitarbeiter AS m ON m.ID = n.ErledigtDurch
        JOIN Vertraege AS v ON V.ID = n.Vertraege
          AND v.ID IN (
          SELECT v.ID
          FROM Vertraege AS v
          WHERE v.Kunden = @KID
        )
        LEFT JOIN Gesellschaften AS g ON g.ID = v.Gesellschaften
        LEFT JOIN Produkte AS prod ON prod.ID = v.Produkte
        LEFT JOIN Person AS vn ON vn.ID = v.Person
        WHERE n.Erledigtdatum IS NOT NULL

        UNION

        --Protokolle
        SELECT 'Protokoll' AS Art, ber.ID, ter.Zeit AS Datum, m.Name AS MitarbeiterName,
        m.Vorname AS MitarbeiterVorname, m.Nummer AS MitarbeiterNr,
        ISNULL(dbo.ConcatBerThemen(ber.ID), '') AS Beschreibung,
        '/vip2/consulting/consulting.aspx?ID=' + CONVERT(VARCHAR(MAX), ber.ID) AS Link, m.ID As MID
        FROM BER_Beratung AS ber
        JOIN BER_Termin AS ter ON ter.Beratung = ber.ID
        LEFT JOIN Mitarbeiter AS m ON m.ID = ber.Mitarbeiter
        WHERE ber.Kunde = @KID

        UNION

        --Verträge
        SELECT 'Vertrag' AS Art, v.ID, v.Antragsdatum AS Datum, av.Name AS MitarbeiterName,
        av.Vorname AS MitarbeiterVorname, av.Nummer AS MitarbeiterNr,
        ISNULL(g.Name, '') + LTRIM(' ' +  ISNULL(prod.Langbezeichnung, '')) + ' (' + ISNULL(prod.Nummer, '') + ') ' +
        LTRIM(ISNULL(vn.Titel, '') + ' ') + LTRIM(ISNULL(vn.Vorname, '') + ' ') + ISNULL(vn.Name, '') + ' ' +
        ISNULL(v.Antragsnummer, '') + ' Wiedervorlage: ' + ISNULL(dbo.FormatDate(v.Wiedervorlage, 'DD.MM.YYYY'), 'nicht gesetzt') AS Beschreibung,
        '/vip2/agenta/sparteRedirect.asp?ID=' + CONVERT(VARCHAR(MAX), v.ID) AS Link, av.ID As MID
        FROM Vertraege AS v
        JOIN Vertragsstatus AS vs ON vs.Vertraege = v.ID
          AND GETDATE() BETWEEN vs.Datum AND vs.Gueltigbis
          AND vs.Status IN ('Antrag', 'Vertrag', 'Policiert')
        LEFT JOIN Gesellschaften AS g ON g.ID = v.Gesellschaften
        LEFT JOIN Produkte AS prod ON prod.ID = v.Produkte
        LEFT JOIN Person AS vn ON vn.ID = v.Person
        LEFT JOIN Mitarbeiter AS av ON av.ID = v.Mitarbeiter
        WHERE v.Kunden = @KID
        ORDER BY Datum DESC, Art, ID";

        // Every part of the query filters by the same @KID parameter.
        DataTable dt = await Connection.FillAsync(sql, "@KID", KID);
        // Filled in the SQL order (date descending, then type and ID).
        List<Fib4InteraktionDto> interaktionen = new();
        // Nullable columns become null in the DTO; the employee name is null only when both first
        // and last name are missing, and otherwise the two are joined with a space and trimmed.
        foreach (var row in dt.Rows.Cast<DataRow>())
            interaktionen.Add(new Fib4InteraktionDto
            {
                Id = row.fd("ID"),
                Art = row.fs("Art"),
                Datum = row.IsNull("Datum") ? null : row.ft("Datum"),
                MID = row.IsNull("MID") ? null : row.fd("MID"),
                Mitarbeiter = (row.IsNull("MitarbeiterVorname") && row.IsNull("MitarbeiterName")) ? null : (row.fs("MitarbeiterVorname") + " " + row.fs("MitarbeiterName")).Trim(),
                MitarbeiterNr = row.IsNull("MitarbeiterNr") ? null : row.fs("MitarbeiterNr"),
                Beschreibung = row.IsNull("Beschreibung") ? null : row.fs("Beschreibung"),
                Link = row.IsNull("Link") ? null : row.fs("Link")
            });

        // Empty when the customer has no entries in any of the sources.
        return interaktionen;
    }

    #region Private Methoden (Lesen)

    /// <summary>
    /// Liest Stammdaten der Kunden ein.
    /// </summary>
    /// <param name="strKIDListe">Die String-Liste der KundenIDs, durch ", " getrennt</param>
    private async Task<DataTable> FillKundenTableByIds(string strKIDListe)
        => await Connection.FillAsync("SELECT ID, Nummer, Name, IsNull(Vorname, '') As Vorname, IsNull(Nachname, '') As Nachname, Strasse, Hausnummer, Postleitzahl, Ort, Landeskennzeichen, Bemerkung, Kundenbetreuer, Typ, Status, Kennzeichen, Alleinauftrag, Herkunft, SGIgnorieren, KBID FROM Fib4Data_Kunde WHERE ID IN (" + strKIDListe + ")");

    /// <summary>
    /// Liest Personen-Detaildaten der Kunden ein.
    /// </summary>
    /// <param name="strKIDListe">Die String-Liste der KundenIDs, durch ", " getrennt</param>
    private async Task<DataTable> FillPersonTableByKunden(string strKIDListe)
        => await Connection.FillAsync("SELECT p.ID, p.PersonArt AS Art, p.Name, IsNull(p.Vorname, '') AS Vorname, p.Geburtsname, p.Geburtsort, IsNull(p.Geburtsdatum, '01.01.1990') AS Geburtsdatum, ISNULL(p.Titel, '') AS Titel, p.Risiken, p.Anredepronomen, p.Familienstand, p.Gueterstand, p.Sterbedatum, p.Sozialversicherungsnummer, CASE p.Geschlecht WHEN 'W' THEN 'W' WHEN 'G' THEN 'G' ELSE 'M' END As Geschlecht, p.Kunden FROM Person p WHERE Kunden IN (" + strKIDListe + ")");
    #endregion
}
