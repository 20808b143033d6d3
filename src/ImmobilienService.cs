/*
 * Reads and writes property records (ImmoAnlagen) and their owner shares (ImmoEigentuemer), gating
 * each access on the current user's rights to the owning customer. Reads go through Get, which
 * drops properties whose customer the user may not read and then attaches owners; GetSingle and
 * GetImmoKunden funnel into it. Create, Update and DeleteEigentuemer each open a transaction,
 * check change rights on the customer, write through the Command helper bound to that transaction,
 * and roll back and rethrow on any error. Create and Update then reload the saved record through
 * GetSingle, so callers see only what the read rules allow.
 */
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Data;
using BJ;
using BJ.Collections;
using BJ.DB;
using Alnolin.Agenta.Shared;
using Alnolin.DBSpecial.Helper;
using Alnolin.Shared;
using Microsoft.Extensions.Options;

namespace Alnolin.Agenta.DB
{
    public class ImmobilienService: ApiService, IImmobilienService
    {
        public ImmobilienService(IDbConnection Connection, IOptions<RepOptions> options, IUserService usvc) : base(Connection, options, usvc)
        {
        }

        public async Task<ImmobilienDto?> GetSingle(int id)
        {
            // Yields null when the id does not exist or its customer is not readable, since Get
            // filters out both.
            return (await Get(id)).FirstOrDefault();
        }
        public async Task<List<ImmobilienDto>> Get(params int[] Ids)
        {
            // An empty IN () list would be invalid SQL, so no query runs when no ids are given.
            if(Ids.Length == 0)
            {
                return [];
            }
            string wc = Ids.Distinct().Concatenate(",");
            var ct = $"SELECT ImmoAnlageId, Kunden AS KID, IA_LageStrasse AS Strasse, IA_LageHausnummer AS Hausnummer, IA_LagePLZ AS Postleitzahl, IA_LageOrt AS Ort, IA_LageLand AS Landeskennzeichen, IA_Bezeichnung AS Bezeichnung FROM ImmoAnlagen WHERE ImmoAnlageId IN ({wc})";
            var dt = await Connection.FillAsync(ct);
            // Each distinct customer id is collected once so rights come from a single call; rows
            // whose Kunden is NULL add nothing here and are dropped by the filter below.
            decimal[] kids = [.. dt.Rows.Cast<DataRow>().Select(r => r.Field<decimal?>("KID")).Where(kid => kid != null).Select(kid => kid!.Value).Distinct()];
            if (kids.Length == 0)
            {
                return [];
            }
            var rechte = GetBerechtigungen(usvc.Current?.MAID, "Kunden", kids);
            // Keeps only rows whose customer the user may read; e.g. properties 5 and 6 of
            // customers 10 and 20, with read right only on 10, leave just property 5.
            List<DataRow> lesbare = [.. dt.Rows.Cast<DataRow>().Where(r => {
                decimal? kid = r.Field<decimal?>("KID");
                return kid is not null && rechte[kid.Value].HasFlag(Berechtigungen.Lesen);
            })];
            if (lesbare.Count == 0)
            {
                return [];
            }
            // Owners are loaded in one query for all readable properties and then split per
            // property with DataTable.Select, rather than one query per property.
            string iwc = lesbare.Select(r => r.Field<long>("ImmoAnlageId")).Concatenate(",");
            var dte = await Connection.FillAsync($"SELECT ImmoAnlagen, Person, Anteil FROM ImmoEigentuemer WHERE ImmoAnlagen IN ({iwc})");
            List<ImmobilienDto> ret = [];
            foreach (DataRow r in lesbare)
            {
                // ImmoAnlageId is read as bigint and narrowed to the int ids the interface uses.
                ImmobilienDto dto = new()
                {
                    Id = (int)r.Field<long>("ImmoAnlageId"),
                    KundenID = r.Field<decimal>("KID"),
                    Adresse = Adresse.LoadFromDataRow(r),
                    Bezeichnung = r.Get("Bezeichnung"),
                    Eigentuemer = []
                };
                foreach(DataRow re in dte.Select($"ImmoAnlagen = {dto.Id}"))
                {
                    dto.Eigentuemer.Add(re.Field<decimal>("Person"), re.Field<decimal>("Anteil"));
                }
                ret.Add(dto);
            }
            // The query has no ORDER BY, so the result order follows the database and not the
            // order of Ids.
            return ret;
        }
        public async Task<List<ImmobilienDto>> GetImmoKunden(decimal kid)
        {
            // Read right is checked before querying, so an unreadable customer yields an empty
            // list without touching ImmoAnlagen; Get repeats the check per row.
            var rechte = GetBerechtigungen(usvc.Current?.MAID, "Kunden", [kid]);
            if (!rechte[kid].HasFlag(Berechtigungen.Lesen))
            {
                return [];
            }

            var dt = await Connection.FillAsync("SELECT ImmoAnlageId FROM ImmoAnlagen WHERE Kunden=@KID", "@KID", kid);
            return await Get([.. dt.Rows.Cast<DataRow>().Select(r => (int)r.Field<long>("ImmoAnlageId"))]);
        }
        public async Task<ImmobilienDto> Create(ImmobilienDto dto)
        {
            Validate(dto);
            // A new property must arrive with Id 0; the database assigns the id.
            if (dto.Id != 0)
            {
                throw new ValidationException("Id", "Für die Neuanlage darf noch keine Immobilien-ID gesetzt sein.");
            }
            // KundenID must be a positive whole number of at most 18 digits; e.g. 0 or 12.5 is
            // rejected here, before any transaction starts.
            if (dto.KundenID <= 0 || dto.KundenID > 999999999999999999M || decimal.Truncate(dto.KundenID) != dto.KundenID)
            {
                throw new ValidationException("KundenID", "Bitte einen vorhandenen Kunden wählen.");
            }
            using var trans = Connection.BeginTransaction();
            int id;
            try
            {
                using (var kc = Command("SELECT ID FROM Kunden WHERE ID=@KID", trans, ("@KID", dto.KundenID)))
                {
                    // A missing customer makes ExecuteScalar return null, which is not decimal;
                    // this runs before CheckAendern, so an unknown id gets a validation error
                    // rather than a rights error.
                    if (kc.ExecuteScalar() is not decimal)
                    {
                        throw new ValidationException("KundenID", "Bitte einen vorhandenen Kunden wählen.");
                    }
                    CheckAendern(dto.KundenID);
                    // SCOPE_IDENTITY is converted to bigint so ExecuteScalar returns a boxed long,
                    // which the next line unboxes as long before narrowing; unboxing it straight
                    // to int would throw.
                    string csql = "INSERT INTO ImmoAnlagen (Kunden,IA_LageStrasse,IA_LageHausnummer,IA_LagePLZ,IA_LageOrt,IA_LageLand,IA_Bezeichnung,IA_LastUpdate) VALUES (@KID,@Strasse,@Hausnummer,@Postleitzahl,@Ort,@Landeskennzeichen,@Bezeichnung,GETDATE()); SELECT CONVERT(bigint,SCOPE_IDENTITY())";
                    using var c = Command(csql, trans, ("@KID", dto.KundenID), ("@Strasse", dto.Adresse!.Strasse), ("@Hausnummer", dto.Adresse.Hausnummer), ("@Postleitzahl", dto.Adresse.Postleitzahl), ("@Ort", dto.Adresse.Ort), ("@Landeskennzeichen", dto.Adresse.Landeskennzeichen), ("@Bezeichnung", dto.Bezeichnung));
                    id = (int)(long)c.ExecuteScalar()!;
                    // A fresh dto carries the generated id, because dto.Id is still 0 and
                    // SaveEigentuemer keys its rows by Id.
                    ImmobilienDto saved = new()
                    {
                        Id = id,
                        KundenID = dto.KundenID,
                        Adresse = dto.Adresse,
                        Bezeichnung = dto.Bezeichnung,
                        Eigentuemer = dto.Eigentuemer!
                    };
                    SaveEigentuemer(saved, trans);
                    trans.Commit();
                }
            }
            catch {
                // Any failure inside the try, including the validation and rights checks, undoes
                // the insert and all owner rows.
                trans.Rollback();
                throw;
            }
            // Reloaded after commit, so the result reflects stored data and passes through the
            // read filter in Get.
            return (await GetSingle(id))!;
        }
        public async Task<ImmobilienDto> Update(ImmobilienDto dto)
        {
            Validate(dto);
            using var trans = Connection.BeginTransaction();
            try
            {
                // The customer comes from the stored row rather than from the dto, and that row
                // stays locked until the transaction ends.
                decimal kid = GetGespeichertenKunden(dto.Id, trans);
                CheckAendern(kid);
                // Moving a property to another customer is refused; this runs after CheckAendern,
                // so a user without change right gets a SecurityException instead of this message.
                if (dto.KundenID != kid)
                {
                    throw new ValidationException("KundenID", "Die Kundenzuordnung dieser Immobilie kann hier nicht geändert werden.");
                }
                // The WHERE also matches Kunden, so only the row whose customer was just checked
                // can change.
                string sql = "UPDATE ImmoAnlagen SET IA_LageStrasse=@Strasse, IA_LageHausnummer=@Hausnummer, IA_LagePLZ=@Postleitzahl, IA_LageOrt=@Ort, IA_LageLand=@Landeskennzeichen, IA_Bezeichnung=@Bezeichnung, IA_LastUpdate=GETDATE() WHERE ImmoAnlageId=@IID AND Kunden=@KID";
                using var c = Command(sql, trans, ("@IID", dto.Id), ("@KID", kid), ("@Strasse", dto.Adresse!.Strasse), ("@Hausnummer", dto.Adresse.Hausnummer), ("@Postleitzahl", dto.Adresse.Postleitzahl), ("@Ort", dto.Adresse.Ort), ("@Landeskennzeichen", dto.Adresse.Landeskennzeichen), ("@Bezeichnung", dto.Bezeichnung));
                c.ExecuteNonQuery();
                // Owners are written in the same transaction, so a failed owner check also undoes
                // the address update.
                SaveEigentuemer(dto, trans);
                trans.Commit();
            }
            catch {
                trans.Rollback();
                throw;
            }
            return (await GetSingle(dto.Id))!;
        }
        /// <summary>
        /// Upserts each listed owner share: unchanged shares are skipped; otherwise the person must
        /// exist with a customer the user may read, then a missing row is inserted and an existing
        /// one updated. Owners absent from the dictionary stay as stored; removal goes through
        /// DeleteEigentuemer. E.g. stored 50 and sent 50 is skipped, sent 60 updates, and a person
        /// with no row is inserted.
        /// </summary>
        private void SaveEigentuemer(ImmobilienDto dto, IDbTransaction trans)
        {
            foreach(KeyValuePair<decimal, decimal> e in dto.Eigentuemer!)
            {
                using (var ec = Command("SELECT Anteil FROM ImmoEigentuemer WHERE ImmoAnlagen=@IID AND Person=@PID", trans, ("@IID", dto.Id), ("@PID", e.Key)))
                {
                    // ExecuteScalar yields null when no owner row exists, and that null selects
                    // INSERT below.
                    object? current = ec.ExecuteScalar();
                    if (current is decimal anteil && anteil == e.Value)
                    {
                        continue;
                    }
                    using var pc = Command("SELECT Kunden FROM Person WHERE ID=@PID", trans, ("@PID", e.Key));
                    decimal pkid;
                    object? person = pc.ExecuteScalar();
                    // A missing person gives null and a person without customer gives DBNull;
                    // neither is decimal, so both are rejected.
                    if (person is decimal p)
                    {
                        pkid = p;
                    }
                    else
                    {
                        throw new ValidationException("Eigentuemer", "Bitte eine vorhandene Person mit Kundenzuordnung als Eigentümer wählen.");
                    }
                    // Read right on the person's customer suffices to link the person as owner;
                    // change right on the property's customer is checked by the callers.
                    if (!GetBerechtigungen(usvc.Current?.MAID, "Kunden", [pkid])[pkid].HasFlag(Berechtigungen.Lesen))
                    {
                        throw new System.Security.SecurityException("Sie dürfen die ausgewählte Person nicht als Eigentümer verwenden.");
                    }
                    string csql = current is null ? "INSERT INTO ImmoEigentuemer (ImmoAnlagen,Person,Anteil) VALUES (@IID,@PID,@Anteil)" : "UPDATE ImmoEigentuemer SET Anteil=@Anteil WHERE ImmoAnlagen=@IID AND Person=@PID";
                    using var c = Command(csql, trans, ("@IID", dto.Id), ("@PID", e.Key), ("@Anteil", e.Value));
                    c.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Runs synchronously and wraps its result in a completed Task; the result is the removed
        /// person id, or null when no matching owner row existed.
        /// </summary>
        public Task<decimal?> DeleteEigentuemer(int immobilienId, decimal personenId)
        {
            using var trans = Connection.BeginTransaction();
            try
            {
                decimal kid = GetGespeichertenKunden(immobilienId, trans);
                CheckAendern(kid);
                // OUTPUT deleted.Person returns the id of the removed row, so ExecuteScalar yields
                // null when nothing matched; the join on Kunden limits deletion to the customer
                // whose rights were just checked.
                string sql = "DELETE e OUTPUT deleted.Person FROM ImmoEigentuemer e INNER JOIN ImmoAnlagen i ON i.ImmoAnlageId=e.ImmoAnlagen WHERE i.ImmoAnlageId=@IID AND i.Kunden=@KID AND e.Person=@PID";
                using var c = Command(sql, trans, ("@IID", immobilienId), ("@KID", kid), ("@PID", personenId));
                object? ret = c.ExecuteScalar();
                trans.Commit();
                return Task.FromResult<decimal?>((decimal?)ret);
            }
            catch
            {
                trans.Rollback();
                throw;
            }
        }
        private decimal GetGespeichertenKunden(int id, IDbTransaction trans)
        {
            // UPDLOCK with HOLDLOCK keeps the row locked until commit or rollback, so concurrent
            // changes to the same property wait; a missing row or NULL Kunden ends in the
            // ValidationException below.
            using var c = Command("SELECT Kunden FROM ImmoAnlagen WITH (UPDLOCK,HOLDLOCK) WHERE ImmoAnlageId=@IID", trans, ("@IID", id));
            object? kid = c.ExecuteScalar();
            if (kid is decimal kv)
            {
                return kv;
            }
            throw new ValidationException("Id", "Die Immobilie wurde nicht gefunden oder hat keine Kundenzuordnung.");
        }
        private void CheckAendern(decimal kid)
        {
            // Requires the Aendern flag, not merely Lesen, on the given customer for the current
            // user.
            if(!GetBerechtigungen(usvc.Current?.MAID, "Kunden", [kid])[kid].HasFlag(Berechtigungen.Aendern))
            {
                throw new System.Security.SecurityException("Sie dürfen die Immobilie dieses Kunden nicht ändern.");
            }
        }
        private IDbCommand Command(string sql, IDbTransaction transaction, params (string, object?)[] values)
        {
            // Every command is enlisted in the caller's transaction; null values are sent as
            // DBNull because providers reject a null parameter value.
            var c = Connection.CreateCommand();
            ((IDbCommand)c).Transaction = transaction;
            c.CommandText = sql;
            foreach ((string name, object? value) in values)
            {
                var p = c.CreateParameter();
                p.ParameterName = name;
                p.Value = value ?? DBNull.Value;
                c.Parameters.Add(p);
            }
            return c;
        }
        /// <summary>
        /// Checks only the dto's shape, not the database: an address passing its data annotations,
        /// and a non-null owner dictionary, which may be empty.
        /// </summary>
        private static void Validate(ImmobilienDto dto)
        {
            if (dto.Adresse is null)
            {
                throw new ValidationException("Adresse", "Bitte die Adresse der Immobilie angeben.");
            }
            List<ValidationResult> results = [];
            if (!Validator.TryValidateObject(dto.Adresse, new ValidationContext(dto.Adresse), results, true))
            {
                // Only the first failing annotation is reported, its member prefixed with
                // Adresse., e.g. Adresse.Postleitzahl.
                ValidationResult r = results[0];
                throw new ValidationException("Adresse." + r.MemberNames.FirstOrDefault(), r.ErrorMessage);
            }
            if (dto.Eigentuemer is null)
            {
                throw new ValidationException("Eigentuemer", "Bitte die Eigentümerliste vollständig übermitteln.");
            }
            foreach(KeyValuePair<decimal, decimal> kv in dto.Eigentuemer)
            {
                // Person ids follow the same rule as KundenID in Create: positive, whole and at
                // most 18 digits.
                if (kv.Key <= 0 || kv.Key > 999999999999999999M || decimal.Truncate(kv.Key) != kv.Key)
                {
                    throw new ValidationException("Eigentuemer", "Bitte eine gültige Person als Eigentümer wählen.");
                }
                // Shares are percentages from 0 to 100 with at most two decimals; e.g. 33.33
                // passes, while 33.333 rounds to 33.33, differs and is rejected. The sum over all
                // owners is not checked.
                if (kv.Value < 0 || kv.Value > 100 || decimal.Round(kv.Value, 2) != kv.Value)
                {
                    throw new ValidationException("Eigentuemer", "Eigentumsanteile müssen zwischen 0 und 100 Prozent liegen und dürfen höchstens zwei Nachkommastellen haben.");
                }
            }
        }
    }
}
