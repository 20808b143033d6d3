/*
 * Loads, creates and updates company records (Gesellschaften) with two detail lists, agency
 * numbers and contact persons, over the connection held by the base class. Reads go through Get,
 * which keeps only the requested IDs the current user may read, batch-loads both detail tables
 * into lists keyed by company ID, then maps each main row and attaches its lists. Writes go
 * through Update, which sends ID 0 to Create and any other ID to Save. Both validate first, then
 * write the main row, the details and the counters in one transaction, and reload the result
 * through GetSingle after commit. The fake class implements the same interface with fixed data and
 * no database work.
 */
using Alnolin.Agenta.Shared;
using Alnolin.DBSpecial.Helper;
using BJ.Collections;
using static BJ.DB.DataRowExtension;
using static BJ.DB.IDbConnectionExtension;
using Alnolin.Shared;
using Microsoft.Extensions.Options;
using System.Data;
using System.Globalization;

namespace Alnolin.Agenta.DB; 
public class GesellschaftenService : DataService<GesellschaftsDto>, IGesellschaftenService {
    /// <summary>
    /// Maps a detail DTO type to its query, so LoadDetails only works for these two types. Both
    /// queries alias the company column to Gesellschaften, which LoadDetails reads to group rows,
    /// and $GIDs$ is the spot for the comma-joined ID list.
    /// </summary>
    private readonly Dictionary<Type, string> DetailSql = new() {
        [typeof(AnsprechpartnerDto)] =@"
            SELECT Gesellschaften, 
                   ID, 
                   Ansprechpartner As Name, 
                   Funktion, 
                   Telefon, 
                   Fax, 
                   EMail 
            FROM GesellschaftenASP gasp
            WHERE gasp.Gesellschaften IN ($GIDs$)",
        [typeof(AgenturnummerDto)]=@"
            SELECT Gesellschaft AS Gesellschaften, 
                   ID,
                   Agenturnummer As Nummer, 
                   Hauptnummer,
                   Von, Bis, Bemerkung
            FROM Agenturen a
            WHERE a.Gesellschaft IN ($GIDs$)"
    };
    
    public GesellschaftenService(IDbConnection Connection, 
                                 IOptions<RepOptions> options, 
                                 IUserService usvc) : base(Connection, options, usvc) { }


    /// <summary>
    /// Groups detail rows by company ID; a company with no rows gets no key at all. Example: IDs 5
    /// and 7 give "IN (5,7)", and two rows for 5 yield D[5] with two items and no entry for 7.
    /// </summary>
    private Dictionary<decimal, List<T>> LoadDetails<T>(params decimal[] GesellschaftsIDs) {
        Dictionary<decimal, List<T>> D = new();
        string sql = DetailSql[typeof(T)];
        sql = sql.Replace("$GIDs$", GesellschaftsIDs.Concatenate(","));
        DataTable det = Connection.Fill(sql);
        foreach (DataRow row in det.Rows) {
            decimal GID = row.Get<decimal>("Gesellschaften");
            // The first row seen for a company creates its list; later rows append to it.
            if (D.ContainsKey(GID) == false)
                D.Add(GID, new List<T>());
            D[GID].Add(row.GetItem<T>(true));
        }
        return D;
    }
    /// <summary>
    /// Returns null both when the ID does not exist and when the user lacks read permission,
    /// because Get drops unreadable IDs before querying.
    /// </summary>
    public async Task<GesellschaftsDto> GetSingle(decimal Id) {
        var L = await Get(Id);
        if (L.Count == 0)
            return null;
        return L[0];
    }

    public override async Task<List<GesellschaftsDto>> Get(params decimal[] ids) {
        var erg = new List<GesellschaftsDto>();
        // Keeps only the IDs whose permission flags for the current user's MAID include Lesen, so
        // the detail and main queries never see other IDs.
        var IDs = GetBerechtigungen(usvc.Current.MAID,
                                    "Gesellschaft",
                                    ids)
                            .Where(p => p.Value.HasFlag(Berechtigungen.Lesen))
                            .Select(p => p.Key)
                            .ToArray();
        // With nothing readable, no query runs and an empty list is returned.
        if (IDs.Length < 1)
            return erg;
        string sids = IDs.Concatenate(",");
        // Both detail sets are loaded up front for all IDs, so each detail table is queried once
        // per call rather than once per company.
        var GAGNR = LoadDetails<AgenturnummerDto>(IDs);
        var GASP = LoadDetails<AnsprechpartnerDto>(IDs);
        //GASP: AnsprechpartnerDto
        //GAGNR: AgenturnummerDto 
        string sql;
        sql = "SELECT * FROM Fib4Data_Gesellschaften WHERE ID IN (" + sids + ")";
        DataTable dt = await Connection.FillAsync(sql);
        foreach (DataRow row in dt.Rows) {
            decimal GesellschaftId = row.Get<decimal>("ID");
            GesellschaftsDto G = new() {
                Adresse = Adresse.LoadFromDataRow(row),
                Agenturnummern = GAGNR.GetList(GesellschaftId),
                Ansprechpartner = GASP.GetList(GesellschaftId),
                Art = row["Art"].ToString(),
                Bafin = row["BaFinNummer"].ToString(),
                Id = GesellschaftId,
                Name = row["Name"].ToString(),
                Nummer = row["Nummer"].ToString()
            };
            erg.Add(G);
        }
        return erg;
    }

    /// <summary>
    /// An ID of 0 marks a record not yet stored; any other ID is treated as existing.
    /// </summary>
    public async Task<GesellschaftsDto> Update(GesellschaftsDto dto) {
        if (dto.Id == 0) {
            return await Create(dto);
        }
        return await Save(dto);
    }

    /// <summary>
    /// Persists the new record immediately. With empty lists the validation loops do nothing, and a
    /// null Bafin is written as database null.
    /// </summary>
    public async Task<GesellschaftsDto> CreateDefault() {
        var dto = new GesellschaftsDto() {
            Name = "Neue" + PlaceholderSpace + "Gesellschaft",
            Adresse = new Adresse(),
            Agenturnummern = new List<AgenturnummerDto>(),
            Ansprechpartner = new List<AnsprechpartnerDto>(),
        };
        return await Create(dto);
    }

    /// <summary>
    /// Runs synchronously and outside any transaction. The WHERE clause needs both IDs to match, so
    /// a detail ID belonging to another company deletes nothing.
    /// </summary>
    public Task DeleteAgenturnummer(decimal gesellschaftId, decimal id) {
        Connection.Execute(
            "DELETE FROM Agenturen WHERE Gesellschaft=@GID AND ID=@ID",
            "@GID", gesellschaftId, "@ID", id);
        return Task.CompletedTask;
    }
    /// <summary>
    /// Same pattern as DeleteAgenturnummer for the contact person table.
    /// </summary>
    public Task DeleteAnsprechpartner(decimal gesellschaftId, decimal id) {
        Connection.Execute(
            "DELETE FROM GesellschaftenASP WHERE Gesellschaften=@GID AND ID=@ID",
            "@GID", gesellschaftId, "@ID", id);
        return Task.CompletedTask;
    }



    private async Task<GesellschaftsDto> Create(GesellschaftsDto dto) {
        // Validation runs before the transaction opens, so invalid input never starts one and its
        // ValidationException reaches the caller unchanged.
        long? Bafin = Validate(dto);
        string user = usvc.Current.Username;
        IDbTransaction trans = Connection.BeginTransaction();
        // ID and Nummer come from Util.NewKeys inside the transaction, replacing any values the
        // caller set.
        try {
            (dto.Id,dto.Nummer) = Util.NewKeys(
                Connection, 
                trans, 
                "Gesellschaften", 
                "Nummer", 
                "ID");
            string sql = @"
        INSERT INTO Gesellschaften (ID, Nummer, Name, BafinNummer, Art, Strasse, Ort, Postleitzahl, Landeskennzeichen, Hausnummer, Updatedatum, Username)
        VALUES (@ID, @Nummer, @Name, @Bafin, @Art, @S, @Ort, @PLZ, @Land, @HNr, GETDATE(), @Username)";
            Connection.ExecuteNonQueryEx(sql, trans,
                "@ID", dto.Id,
                "@Nummer", dto.Nummer,
                "@Name", dto.Name,
                "@Bafin", (object)Bafin ?? DBNull.Value,
                "@Art", dto.Art,
                "@S", dto.Adresse.Strasse,
                "@Ort", dto.Adresse.Ort,
                "@PLZ", dto.Adresse.Postleitzahl,
                "@Land", dto.Adresse.Landeskennzeichen,
                "@HNr", dto.Adresse.Hausnummer,
                "@Username", user);
            // The detail saves use dto.Id as foreign key, so they must run after the key
            // assignment above.
            SaveAgenturnummern(dto, trans,user);
            SaveAnsprechpartner(dto, trans);
            UpdateGesellschaftZaehler(dto, trans);
            trans.Commit();
        } catch {
            trans.Rollback();
            throw;
        }
        // Reloads after commit, so the caller gets the stored state with detail IDs. The result is
        // null if the user cannot read the company.
        return await GetSingle(dto.Id);
    }

    /// <summary>
    /// Unlike Create, Nummer is written as given rather than regenerated, and failures inside the
    /// transaction are wrapped in an Exception with the original as InnerException.
    /// </summary>
    public async Task<GesellschaftsDto> Save(GesellschaftsDto dto) {
        long? Bafin = Validate(dto);
        var trans = Connection.BeginTransaction();
        try {
            string user = usvc.Current.Username;
            string sql = @"
                UPDATE Gesellschaften SET 
                    Nummer=@Nummer, 
                    Name=@Name, 
                    BafinNummer=@Bafin, 
                    Art=@Art, 
                    Strasse=@S, 
                    Ort=@Ort,
                    Postleitzahl=@PLZ, 
                    Landeskennzeichen=@Land, 
                    Hausnummer=@HNr, 
                    Updatedatum=GETDATE(),
                    Username=@Username
                WHERE ID=@GID";
            Connection.ExecuteNonQueryEx(sql, trans,
                "@Nummer", dto.Nummer,
                "@Name", dto.Name,
                "@Bafin", (object)Bafin ?? DBNull.Value,
                "@Art", dto.Art,
                "@S", dto.Adresse.Strasse,
                "@Ort", dto.Adresse.Ort,
                "@PLZ", dto.Adresse.Postleitzahl,
                "@Land", dto.Adresse.Landeskennzeichen,
                "@HNr", dto.Adresse.Hausnummer,
                "@Username", user,
                "@GID", dto.Id);
            SaveAgenturnummern(dto, trans, user);
            SaveAnsprechpartner(dto, trans);
            // Runs last, so a non-numeric Nummer rolls back the main row and detail changes
            // already written.
            UpdateGesellschaftZaehler(dto, trans);
            trans.Commit();
        } catch (Exception ex) {
            trans.Rollback();
            throw new Exception($"Die Gesellschaft konnte nicht gespeichert werden!", ex);
        }
        return await GetSingle(dto.Id);
    }

    /// <summary>
    /// Raises the stored counters for this table and never lowers them. Example: MaxID 40 and
    /// dto.Id 35 leave 40; dto.Id 41 sets 41.
    /// </summary>
    private void UpdateGesellschaftZaehler(GesellschaftsDto dto, IDbTransaction trans)
    {
        // Nummer must parse as a decimal under the current culture, otherwise the save aborts.
        if(!decimal.TryParse(dto.Nummer, out decimal nummer))
        {
            throw new Exception("MaxNummer muss numerisch sein!");
        }
        string sql = @"UPDATE Tabellen SET 
                MaxID=CASE WHEN MaxID<@MaxID THEN @MaxID ELSE MaxID END,
                MaxNummer=CASE WHEN MaxNummer<@MaxNummer THEN @MaxNummer ELSE MaxNummer END 
                WHERE Name='GESELLSCHAFTEN'";
        Connection.ExecuteNonQueryEx(sql, trans,
                "@MaxID", dto.Id,
                "@MaxNummer", dto.Nummer);
    }

    /// <summary>
    /// Checks each text against its length limit and each date against the SQL date range, then
    /// returns the parsed Bafin. Keys use 0-based paths such as "Agenturnummern[0].Nummer", while
    /// titles count from 1. Adresse and both lists must not be null.
    /// </summary>
    private static long? Validate(GesellschaftsDto dto)
    {
        ValidateText(dto.Nummer, 20, "Nummer", "Gesellschafts-Nr");
        ValidateText(dto.Name, 50, "Name", "Name der Gesellschaft");
        ValidateText(dto.Art, 30, "Art", "Art der Gesellschaft");
        ValidateText(dto.Adresse.Strasse, 30, "Adresse.Strasse", "Strasse");
        ValidateText(dto.Adresse.Hausnummer, 8, "Adresse.Hausnummer", "Hausnummer");
        ValidateText(dto.Adresse.Postleitzahl, 6, "Adresse.Postleitzahl", "PLZ");
        ValidateText(dto.Adresse.Ort, 30, "Adresse.Ort", "Ort");
        ValidateText(dto.Adresse.Landeskennzeichen, 3, "Adresse.Landeskennzeichen", "Land");

        for (int i = 0; i < dto.Agenturnummern.Count; i++) {
            AgenturnummerDto agentur = dto.Agenturnummern[i];
            ValidateText(agentur.Nummer, 20, $"Agenturnummern[{i}].Nummer", $"Nummer der Agentur {i + 1}");
            ValidateText(agentur.Bemerkung, 240, $"Agenturnummern[{i}].Bemerkung", $"Bemerkung der Agentur {i + 1}");
            ValidateDate(agentur.Von, $"Agenturnummern[{i}].Von", $"Von der Agentur {i + 1}");
            ValidateDate(agentur.Bis, $"Agenturnummern[{i}].Bis", $"Bis der Agentur {i + 1}");
        }

        for (int i = 0; i < dto.Ansprechpartner.Count; i++) {
            AnsprechpartnerDto ansprechpartner = dto.Ansprechpartner[i];
            ValidateText(ansprechpartner.Name, 30, $"Ansprechpartner[{i}].Name", $"Name des Ansprechpartners {i + 1}");
            ValidateText(ansprechpartner.Funktion, 254, $"Ansprechpartner[{i}].Funktion", $"Funktion des Ansprechpartners {i + 1}");
            ValidateText(ansprechpartner.Telefon, 255, $"Ansprechpartner[{i}].Telefon", $"Telefon des Ansprechpartners {i + 1}");
            ValidateText(ansprechpartner.Fax, 20, $"Ansprechpartner[{i}].Fax", $"Fax des Ansprechpartners {i + 1}");
            ValidateText(ansprechpartner.EMail, 50, $"Ansprechpartner[{i}].EMail", $"EMail des Ansprechpartners {i + 1}");
        }

        // Blank or whitespace Bafin means none. Example: " " gives null, "123" gives 123, "12a"
        // throws.
        if (string.IsNullOrWhiteSpace(dto.Bafin))
            return null;

        // NumberStyles.Integer accepts a leading sign and surrounding whitespace, and
        // InvariantCulture keeps parsing independent of the server culture.
        if (long.TryParse(dto.Bafin, NumberStyles.Integer, CultureInfo.InvariantCulture, out long value))
            return value;

        throw new ValidationException(
            "Bafin",
            "BaFin muss leer bleiben oder eine ganze Zahl zwischen -9223372036854775808 und 9223372036854775807 sein.");
    }

    private static void ValidateDate(DateTime value, string key, string title)
    {
        // DateTime.MinValue counts as empty and passes; the save methods store it as database
        // null.
        if (value == DateTime.MinValue)
            return;

        // Any other date must lie within SqlDateTime's range, which starts at 1753-01-01.
        if (value < System.Data.SqlTypes.SqlDateTime.MinValue.Value
            || value > System.Data.SqlTypes.SqlDateTime.MaxValue.Value) {
            throw new ValidationException(
                key,
                $"{title} muss leer bleiben oder zwischen 01.01.1753 und 31.12.9999 liegen.");
        }
    }

    private static void ValidateText(string value, int maximum, string key, string title)
    {
        // A null value passes, because the lifted comparison with a null length is false.
        if (value?.Length > maximum)
            throw new ValidationException(
                key,
                $"{title} darf hoechstens {maximum} Zeichen haben.");
    }

    // Lokale P-Functions für Create und Save
    private decimal GetNextDetailId(string table, IDbTransaction trans) {
        // Returns MAX(ID)+1, or 1 for an empty table. It runs in the caller's transaction, so it
        // sees that transaction's earlier inserts.
        using var cmd = Connection.CreateCommand();
        cmd.CommandText = "SELECT ISNULL(MAX(ID), 0)+1 FROM " + table;
        ((IDbCommand)cmd).Transaction = trans;
        return Convert.ToDecimal(cmd.ExecuteScalar());
    }

    /// <summary>
    /// Items with ID 0 are inserted with consecutive IDs; all others are updated. Example: table
    /// max 12 and two new items give IDs 13 and 14, and maxId ends at 14. Entries missing from the
    /// list are not deleted here; deletion goes through DeleteAgenturnummer.
    /// </summary>
    private void SaveAgenturnummern(GesellschaftsDto dto, IDbTransaction trans, string user) {
        decimal id = GetNextDetailId("Agenturen", trans);
        decimal maxId = 0;
        foreach (var item in dto.Agenturnummern) {
            if (item.ID == 0) {
                // The new ID is written back into the DTO item, so it is kept on the item the
                // caller holds.
                item.ID = id++;
                maxId = item.ID;
                string sqlInsert = @"INSERT INTO Agenturen (ID, Mandant, Gesellschaft, Agenturnummer, Hauptnummer, Bemerkung, Von, Bis, Username, Updatedatum) 
                                    VALUES (@ID, @M, @G, @Nr, @H, @B, @Von, @Bis, @Username, GETDATE())";
                // Mandant is always written as 1.
                Connection.ExecuteNonQueryEx(sqlInsert, trans,
                    "@ID", item.ID,
                    "@M", 1,
                    "@G", dto.Id,
                    "@Nr", item.Nummer,
                    "@H", item.Hauptnummer,
                    "@B", item.Bemerkung,
                    "@Von", item.Von == DateTime.MinValue ? null : item.Von,
                    "@Bis", item.Bis == DateTime.MinValue ? null : item.Bis,
                    "@Username", user);
            } else {
                // The filter includes the company ID, so an item carrying another company's ID
                // changes no row.
                string sqlUpdate = @"UPDATE Agenturen SET 
                        Agenturnummer=@Nr, Hauptnummer=@H, Bemerkung=@B, Von=@Von, Bis=@Bis, Username=@Username, Updatedatum=GETDATE() 
                        WHERE ID=@ID AND Gesellschaft=@GID";
                Connection.ExecuteNonQueryEx(sqlUpdate, trans,
                    "@Nr", item.Nummer,
                    "@H", item.Hauptnummer,
                    "@B", item.Bemerkung,
                    "@Von", item.Von == DateTime.MinValue ? null : item.Von,
                    "@Bis", item.Bis == DateTime.MinValue ? null : item.Bis,
                    "@Username", user,
                    "@ID", item.ID,
                    "@GID", dto.Id);
            }
        }
        // The counter update runs only when at least one row was inserted; maxId is then the last
        // and highest new ID.
        if (maxId > 0)
            Util.UpdateTabellen(Connection, trans, "Agenturen", maxId, "0");
    }

    /// <summary>
    /// Same insert-or-update pattern as SaveAgenturnummern, for contact persons. This table gets no
    /// Username or Updatedatum columns.
    /// </summary>
    private void SaveAnsprechpartner(GesellschaftsDto dto, IDbTransaction trans) {
        decimal id = GetNextDetailId("GesellschaftenASP", trans);
        decimal maxId = 0;
        foreach (var item in dto.Ansprechpartner) {
            if (item.ID == 0) {
                item.ID = id++;
                maxId = item.ID;
                string sqlInsert = @"INSERT INTO GesellschaftenASP (ID, Gesellschaften, Ansprechpartner, Funktion, Telefon, Fax, EMail, Mandant) 
                                    VALUES (@ID, @G, @Name, @F, @Tel, @Fax, @Mail, @M)";
                Connection.ExecuteNonQueryEx(sqlInsert, trans,
                    "@ID", item.ID,
                    "@G", dto.Id,
                    "@Name", item.Name,
                    "@F", item.Funktion,
                    "@Tel", item.Telefon,
                    "@Fax", item.Fax,
                    "@Mail", item.EMail,
                    "@M", 1);
            } else {
                string sqlUpdate = @"UPDATE GesellschaftenASP SET 
                                    Ansprechpartner=@Name, Funktion=@F, Telefon=@Tel, Fax=@Fax, EMail=@Mail 
                                    WHERE ID=@ID AND Gesellschaften=@GID";
                Connection.ExecuteNonQueryEx(sqlUpdate, trans,
                    "@Name", item.Name,
                    "@F", item.Funktion,
                    "@Tel", item.Telefon,
                    "@Fax", item.Fax,
                    "@Mail", item.EMail,
                    "@ID", item.ID,
                    "@GID", dto.Id);
            }
        }
        if (maxId > 0)
            Util.UpdateTabellen(Connection, trans, "GesellschaftenASP", maxId, "0");
    }

    /// <summary>
    /// Used by CreateDefault between the two words of the default name.
    /// </summary>
    private static readonly string PlaceholderSpace = 'ÿ'.ToString();
}
/// <summary>
/// Returns GesellschaftsDto.Fake whatever the ID, echoes the DTO from Update unchanged, and turns
/// both deletes into no-ops.
/// </summary>
public class FakeGesellschaftenService : IGesellschaftenService {
    public async Task<GesellschaftsDto> GetSingle(decimal Id) {
        return await Task.FromResult(GesellschaftsDto.Fake);
    }
    public async Task<List<GesellschaftsDto>> Get(params decimal[] IDs) {
        return await Task.FromResult(new List<GesellschaftsDto>() { GesellschaftsDto.Fake });
    }

    public async Task<GesellschaftsDto> Update(GesellschaftsDto dto) {
        return await Task.FromResult(dto);
    }


    public async Task<GesellschaftsDto> CreateDefault() {
        return await Task.FromResult(GesellschaftsDto.Fake);
    }

    public Task DeleteAgenturnummer(decimal gesellschaftId, decimal id) {
        return Task.CompletedTask;
    }

    public Task DeleteAnsprechpartner(decimal gesellschaftId, decimal id) {
        return Task.CompletedTask;
    }
}
