/*
 * Loads, validates and stores product master data together with each product's commission formulas
 * and per-client sustainability flags, all through the shared Connection. Reads go through
 * Get(params decimal[]), which keeps only the ids the current user may see and then runs three
 * queries (products, Provisionsformel, MandantenProdukte) that it stitches together per product.
 * Update validates and then routes the DTO to Create or Save. Both write the product, call
 * SaveFormeln and then SaveNachhaltigkeit inside one transaction, and reread the result through
 * GetSingle. GetNachhaltigkeitsMandanten decides which clients' sustainability flags are loaded on
 * read and accepted on write.
 */
using BJ;
using BJ.Collections;
using BJ.DB;
using Alnolin.Agenta;
using Alnolin.Agenta.Shared;
using Alnolin.DBSpecial.Helper;
using Alnolin.Fib4.Shared;
using Alnolin.Shared;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace Alnolin.Agenta.DB
{
    public class ProdukteService : DataService<Fib4ProduktDto>, IProdukteService
    {
        /// <summary>
        /// CreateDefault puts this character between "Neues" and "Produkt" in the placeholder name.
        /// The list and lookup queries below hide placeholder rows by comparing against the same
        /// name built in SQL with CHAR(255), so changing it here means changing those queries too.
        /// </summary>
        private static readonly string PlaceholderSpace = '\u00FF'.ToString();

        public ProdukteService(IDbConnection Connection, IOptions<RepOptions> options, IUserService usvc) : base(Connection, options, usvc)
        {

        }

        /// <summary>
        /// Returns null despite the non-nullable return type when the id does not exist or the user
        /// lacks Sehen on it. Create and Save use this to return the freshly stored product.
        /// </summary>
        public async Task<Fib4ProduktDto> GetSingle(decimal Id)
        {
            var z = await Get(Id);
            
            return z.Count == 0 ? null! : z[0];
            
        }
        /// <summary>
        /// Ids without the Sehen right are dropped silently, not reported. For example, {1,2,3}
        /// with Sehen only on 1 and 3 yields products 1 and 3. If nothing remains, the method
        /// returns an empty list without querying.
        /// </summary>
        public override async Task<List<Fib4ProduktDto>> Get(params decimal[] Ids)
        {
            List<Fib4ProduktDto> ProduktDtos = [];

            var bs = GetBerechtigungen(usvc.Current.MAID, "Produkt", Ids);
            Ids = bs.Where(p => p.Value.HasFlag(Berechtigungen.Sehen)).Select(p => p.Key).ToArray();
            if (Ids.Length < 1) return ProduktDtos; //Nichts gefunden
            // The surviving ids form one IN list that is shared by the product, formula and
            // MandantenProdukte queries.
            string strPIDListe = Ids.Concatenate(",");

            string q = $"SELECT p.ID AS Id, p.Nummer, p.Sparte, p.Langbezeichnung, p.Kurzbezeichnung, p.Tarif, p.gueltig_bis AS GueltigBis, p.gueltig_ab AS GueltigVon, " +
                $"p.Gesellschaften AS GesellschaftsId, p.Sparte, p.USt, p.Sterne AS Kompasse, p.Bemerkung, p.Haftpflichtarten AS Haftpflichtart " +
                $"FROM Produkte p WHERE p.ID IN ({strPIDListe})";
            
            var dt = await Connection.FillAsync(q);
            ProduktDtos = dt.ToObjects<Fib4ProduktDto>();

            string q2 = $"SELECT pf.ID, pf.Produkte, pf.provisionsart, pf.beginn, pf.ende, pf.stornohaftung, pf.stornoprozente, pf.vorlaufzeit, pf.anzahlraten, " +
                $"ISNULL(pf.Geldeingang, pf.Mandanten) AS Geldeingang, pf.Mandanten, pf.eingang, pf.ausgang, pf.Verteilungsart " +
                $"FROM Provisionsformel AS pf WHERE pf.Produkte IN ({strPIDListe})";
            DataTable dtF = await Connection.FillAsync(q2);
            // With no relevant clients the MandantenProdukte query is skipped and an empty table
            // is used, so every product gets an empty NachhaltigkeitJeMandant dictionary.
            decimal[] mandanten = GetNachhaltigkeitsMandanten();
            DataTable dtN = mandanten.Length == 0 ? new DataTable() :
                await Connection.FillAsync($"SELECT Produkte, Mandanten, IstNachhaltig FROM MandantenProdukte WHERE Produkte IN ({strPIDListe}) AND Mandanten IN ({mandanten.Concatenate(",")})");
            foreach (var pdto in ProduktDtos)
            {
                pdto.Formeln = GetFormeln(dtF, pdto.Id);
                // Every allowed client starts as null, so a client without a MandantenProdukte row
                // still appears with null. Matching rows then overwrite the entry with the stored
                // flag, or with null when IstNachhaltig is NULL.
                pdto.NachhaltigkeitJeMandant = mandanten.ToDictionary(id => id, _ => (bool?)null);
                foreach (DataRow row in dtN.Rows)
                    if (row.Get<decimal>("Produkte") == pdto.Id)
                        pdto.NachhaltigkeitJeMandant[row.Get<decimal>("Mandanten")] = row.IsNull("IstNachhaltig") ? null : row.Get<bool>("IstNachhaltig");
            }
            return ProduktDtos;
        }

        /// <summary>
        /// Uses DataTable.Select to pick one product's rows from the preloaded formula table, and a
        /// null table gives an empty list. Dates lose their time part when converted to DateOnly.
        /// Verteilungsart falls back to the enum default when ToVerteilungsart returns null.
        /// </summary>
        private static List<FormelDto> GetFormeln(DataTable? dt, decimal pid)
        {
            List<FormelDto> erg = [];
            var dr = dt?.Select($"Produkte = {pid}");
            if (dr != null)
            {
                foreach (DataRow row in dr)
                {
                    erg.Add(new FormelDto()
                    {
                        ID = row.Get<decimal>("ID"),
                        Provisionsart = row["provisionsart"].ToString(),
                        Beginn = DateOnly.FromDateTime(row.Get<DateTime>("beginn")),
                        Ende = DateOnly.FromDateTime(row.Get<DateTime>("ende")),
                        Haftungszeit = row.Get<int>("stornohaftung"),
                        Stornoprozente = row.Get<decimal>("stornoprozente"),
                        Vorlaufzeit = row.Get<int>("vorlaufzeit"),
                        AnzahlRaten = row.Get<int>("anzahlraten"),
                        Geldeingang = row.Get<decimal>("Geldeingang"),
                        Mandant = row.Get<decimal>("Mandanten"),
                        Verteilungsart = FormelDto.ToVerteilungsart(row.Get("Verteilungsart")).GetValueOrDefault(),
                        Eingang = row["eingang"].ToString(),
                        Ausgang = row["ausgang"].ToString()
                    });
                }
            }
            return erg;
        }
        /// <summary>
        /// The global Nachhaltig flag is always rejected because sustainability is stored per
        /// client. Both validations run before any transaction is opened, and
        /// ValidateHaftpflichtart may clear Haftpflichtart on the DTO. An Id of 0 means a new
        /// product.
        /// </summary>
        public async Task<Fib4ProduktDto> Update(Fib4ProduktDto dto)
        {
            if (dto.Nachhaltig) throw new ValidationException("Nachhaltig", "Nachhaltigkeit wird je Mandant festgelegt und kann nicht in den globalen Produktstammdaten gespeichert werden.");
            ValidateHaftpflichtart(dto);
            ValidateNachhaltigkeit(dto);
            if (dto.Id == 0)
            {
                return await Create(dto);
            }
            else
            {
                return await Save(dto);
            }
        }

        /// <summary>
        /// Maps each Haftpflichtarten ID to its name, ordered by ID.
        /// </summary>
        public async Task<Dictionary<decimal, string>> GetHaftpflichtarten()
        {
            var dt = await Connection.FillAsync("SELECT ID, Haftpflichtart FROM Haftpflichtarten ORDER BY ID");
            return dt.AsDictionary<decimal, string>(requireUnique: true);
        }

        /// <summary>
        /// Outside Sparte "PH" the value is cleared on the DTO so that it is stored as NULL. Inside
        /// "PH" it must be set and must match exactly one Haftpflichtarten row.
        /// </summary>
        private void ValidateHaftpflichtart(Fib4ProduktDto dto)
        {
            if (dto.Sparte != "PH")
            {
                dto.Haftpflichtart = null;
                return;
            }

            if (!dto.Haftpflichtart.HasValue || Connection.ExecuteList<decimal>("SELECT ID FROM Haftpflichtarten WHERE ID=@ID", "@ID", dto.Haftpflichtart.Value).Count != 1)
                throw new ValidationException("Haftpflichtart", "Bitte eine vorhandene Haftpflichtart auswählen.");
        }

        /// <summary>
        /// Company and Sparte are checked against existing rows first. The new product gets the
        /// placeholder name, validity from now until 9999-12-31 and no formulas. Haftpflichtart
        /// goes through the same rule as in Update, so it is required for "PH" and discarded
        /// otherwise.
        /// </summary>
        public async Task<Fib4ProduktDto> CreateDefault(decimal gesellschaft, string sparte, decimal? haftpflichtart = null)
        {
            if (Connection.ExecuteList<decimal>("SELECT ID FROM Gesellschaften WHERE ID=@ID", "@ID", gesellschaft).Count != 1)
                throw new ValidationException("Gesellschaft", "Bitte eine vorhandene Gesellschaft wählen.");
            if (Connection.ExecuteList<string>("SELECT Nummer FROM Sparten WHERE Nummer=@Sparte", "@Sparte", sparte).Count != 1)
                throw new ValidationException("Sparte", "Bitte eine vorhandene Sparte wählen.");

            Fib4ProduktDto dto = new Fib4ProduktDto
            {
                Langbezeichnung = "Neues" + PlaceholderSpace + "Produkt",
                Sparte = sparte,
                GesellschaftsId = gesellschaft,
                Haftpflichtart = haftpflichtart,
                GueltigVon = DateTime.Now,
                GueltigBis = new DateTime(9999, 12, 31),
                Formeln = []
            };
            ValidateHaftpflichtart(dto);
            return await Create(dto);
        }
        /// <summary>
        /// Util.NewKeys draws the id and number inside the transaction and writes them into the DTO
        /// before the insert, so SaveFormeln and SaveNachhaltigkeit attach their rows to the new
        /// product id.
        /// </summary>
        private async Task<Fib4ProduktDto> Create(Fib4ProduktDto dto)
        {
            var trans = Connection.BeginTransaction();
            try
            {
                (dto.Id, dto.Nummer) = Util.NewKeys(Connection, trans, "Produkte", "Nummer", "ID");
                string q = "INSERT INTO Produkte (ID, Nummer, Sparte, Langbezeichnung, Tarif, gueltig_ab, gueltig_bis, Gesellschaften, Bemerkung, USt, Sterne, Haftpflichtarten, Updatedatum, Username)\r\n" +
                   "                   VALUES (@ID, @Nummer, @Sparte, @lang, @Tarif, @ab, @bis, @Ges, @Bemerkung, @USt, @Sterne, @Haftpflichtart, GETDATE(), @Username)";

                // GueltigBis before 1754-01-01, such as an unset DateTime.MinValue, becomes
                // 9999-12-31. GueltigVon outside 1754-01-01..2100-01-01 becomes the current time,
                // so for example 0001-01-01 is replaced by now.
                DateTime gueltigVonMax = new DateTime(2100, 1, 1);
                DateTime gueltigMin = new DateTime(1754,1,1);


                if (dto.GueltigBis < gueltigMin)
                    dto.GueltigBis = new DateTime(9999, 12, 31);

                if (dto.GueltigVon < gueltigMin || dto.GueltigVon > gueltigVonMax)
                    dto.GueltigVon = DateTime.Now;

                Connection.ExecuteNonQueryEx(q, trans, "@ID", dto.Id, "@Nummer", dto.Nummer, "@Sparte", dto.Sparte, "@lang", dto.Langbezeichnung, "@Tarif", dto.Tarif, "@von", dto.GueltigVon, "@bis", dto.GueltigBis, "@Ges", dto.GesellschaftsId, "@Bemerkung", dto.Bemerkung, "@ab", dto.GueltigVon, "@USt", dto.USt, "@Sterne", dto.Kompasse, "@Haftpflichtart", dto.Haftpflichtart, "@Username", usvc.Current.Username ?? "unbekannt");
                Util.UpdateTabellen(Connection, trans, "Produkte", dto.Id, dto.Nummer);

                SaveFormeln(dto, trans);
                SaveNachhaltigkeit(dto, trans);

                // Commits only after the product, its formulas and its sustainability rows have
                // all been written. Any exception, including a ValidationException from one
                // formula, rolls back the whole new product and is rethrown unchanged.
                trans.Commit();
            }
            catch
            {
                trans.Rollback();
                throw;
            }
            return await GetSingle(dto.Id);
        }

        /// <summary>
        /// Overwrites every listed column from the DTO, including Nummer, for the row with dto.Id.
        /// Formulas and sustainability are written in the same transaction, so a failure in either
        /// leaves the product row unchanged.
        /// </summary>
        private async Task<Fib4ProduktDto> Save(Fib4ProduktDto dto)
        {
            var trans = Connection.BeginTransaction();

            try
            {
                string q = "UPDATE Produkte SET Nummer=@Nummer, Sparte=@Sparte, Langbezeichnung=@lang, Tarif=@Tarif, gueltig_ab=@ab, gueltig_bis=@bis, Gesellschaften=@Ges, Bemerkung=@Bemerkung, USt=@USt, Sterne=@Sterne, Haftpflichtarten=@Haftpflichtart, Updatedatum=GETDATE(), Username=@Username WHERE ID=@PID";

                Connection.ExecuteNonQueryEx(q, trans,
                    "@Nummer", dto.Nummer, "@Sparte", dto.Sparte, "@lang", dto.Langbezeichnung, "@Tarif", dto.Tarif, "@ab", dto.GueltigVon,
                    "@bis", dto.GueltigBis, "@Ges", dto.GesellschaftsId, "@Bemerkung", dto.Bemerkung,
                    "@USt", dto.USt, "@Sterne", dto.Kompasse, "@Haftpflichtart", dto.Haftpflichtart, "@Username", usvc.Current.Username ?? "unbekannt", "@PID", dto.Id);

                SaveFormeln(dto, trans);
                SaveNachhaltigkeit(dto, trans);
                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                // ValidationException passes through as is, keeping its field name and message.
                // Any other error is wrapped in a generic message, with the original as the inner
                // exception.
                if (ex is ValidationException) throw;
                throw new Exception("Das Produkt konnte nicht gespeichert werden!", ex);
            }
            return await GetSingle(dto.Id);
        }
        /// <summary>
        /// Only roles of type GeschaeftsLeitung or ProvisionsRecht count, and no such role returns
        /// an empty array without a query. One such role with a null M opens all clients. Otherwise
        /// the distinct M values are used, so roles with M 3 and 5 give the existing clients 3 and
        /// 5, ordered by Nummer and Name.
        /// </summary>
        private decimal[] GetNachhaltigkeitsMandanten()
        {
            var rollen = usvc.Current.Rollen.Where(r => r.T is Rolle.Typen.GeschaeftsLeitung or Rolle.Typen.ProvisionsRecht).ToList();
            if (rollen.Count == 0)
                return Array.Empty<decimal>();
            string filter = rollen.Any(r => r.M == null)
                ? ""
                : " WHERE ID IN (" + rollen.Select(r => r.M!.Value).Distinct().Concatenate(",") + ")";
            return Connection.ExecuteList<decimal>("SELECT ID FROM Mandanten" + filter + " ORDER BY Nummer, Name").ToArray();
        }

        /// <summary>
        /// Lehnt Nachhaltigkeitswerte fuer nicht erlaubte Mandanten serverseitig ab.
        /// </summary>
        private void ValidateNachhaltigkeit(Fib4ProduktDto dto)
        {
            // A null or empty dictionary passes. One key outside the allowed clients rejects the
            // whole update before anything is written.
            if (dto.NachhaltigkeitJeMandant == null || dto.NachhaltigkeitJeMandant.Count == 0) return;
            var erlaubt = GetNachhaltigkeitsMandanten();
            if (dto.NachhaltigkeitJeMandant.Keys.Any(id => !erlaubt.Contains(id)))
                throw new ValidationException("NachhaltigkeitJeMandant", "Bitte Nachhaltigkeit nur für Mandanten mit Geschäftsleitungs- oder Provisionsrecht bearbeiten.");
        }

        private void SaveNachhaltigkeit(Fib4ProduktDto dto, IDbTransaction trans)
        {
            if (dto.NachhaltigkeitJeMandant == null || dto.NachhaltigkeitJeMandant.Count == 0) return;
            using var cmd = Connection.CreateCommand();
            cmd.Transaction = (DbTransaction)trans;
            var pPid = cmd.CreateParameter();
            pPid.ParameterName = "@PID";
            pPid.Value = dto.Id;
            cmd.Parameters.Add(pPid);
            int i = 0;
            // Ordering by client id makes the statement and parameter order the same for the same
            // dictionary.
            foreach (var kv in dto.NachhaltigkeitJeMandant.OrderBy(e => e.Key))
            {
                var pm = cmd.CreateParameter(); pm.ParameterName = $"@M{i}"; pm.Value = kv.Key;
                // The explicit Boolean type lets the parameter carry a type even when its value is
                // DBNull.
                var pn = cmd.CreateParameter(); pn.ParameterName = $"@N{i}"; pn.DbType = DbType.Boolean; pn.Value = (object?)kv.Value ?? DBNull.Value;
                cmd.Parameters.Add(pm); cmd.Parameters.Add(pn);
                cmd.CommandText += $"UPDATE MandantenProdukte WITH (UPDLOCK, HOLDLOCK) SET IstNachhaltig=@N{i} WHERE Produkte=@PID AND Mandanten=@M{i}; " +
                                   $"IF @N{i} IS NOT NULL AND NOT EXISTS (SELECT 1 FROM MandantenProdukte WHERE Produkte=@PID AND Mandanten=@M{i}) " +
                                   $"INSERT INTO MandantenProdukte (Produkte, Mandanten, IstNachhaltig) VALUES (@PID, @M{i}, @N{i}); ";
                i++;
            }
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Formeln is dereferenced with !, so a null list throws and rolls back the caller's
        /// transaction. Formulas that are missing from the list are not deleted here; that is
        /// DeleteFormel's job. Afterwards the current maximum Provisionsformel ID, or 0 for an
        /// empty table, is read inside the transaction and passed to Util.UpdateTabellen.
        /// </summary>
        private void SaveFormeln(Fib4ProduktDto dto, IDbTransaction trans)
        {
            foreach (var formel in dto.Formeln!)
            {
                SaveFormel(dto.Id, formel, trans);
            }

            using var pCommand = Connection.CreateCommand();
            pCommand.CommandText = "SELECT ISNULL(MAX(ID), 0) FROM Provisionsformel";
            pCommand.Transaction = (DbTransaction)trans;
            Util.UpdateTabellen(Connection, trans, "Provisionsformel", Convert.ToDecimal(pCommand.ExecuteScalar()), "0");
        }

        /// <summary>
        /// Trims Provisionsart in place, so the trimmed value is what gets stored. For the kinds
        /// recognised by GeldeingangAbgeleitet, Geldeingang is set to the Mandant and not checked
        /// on its own. For every other kind it must name an existing client.
        /// </summary>
        private void ValidateFormel(FormelDto f, IDbTransaction trans)
        {
            if (string.IsNullOrWhiteSpace(f.Provisionsart))
                throw new ValidationException("Provisionsart", "Bitte eine Provisionsart eingeben.");
            f.Provisionsart = f.Provisionsart.Trim();

            if (!MandantVorhanden(f.Mandant, trans))
                throw new ValidationException("Mandant", "Bitte einen vorhandenen Formelmandanten auswaehlen.");
            if (GeldeingangAbgeleitet(f))
            {
                f.Geldeingang = f.Mandant;
                return;
            }
            if (!MandantVorhanden(f.Geldeingang, trans))
                throw new ValidationException("Geldeingang", "Bitte einen vorhandenen Geldeingangsmandanten auswaehlen.");
        }

        /// <summary>
        /// Zero or negative ids return false without a query. The count runs inside the caller's
        /// transaction and must be exactly one.
        /// </summary>
        private bool MandantVorhanden(decimal id, IDbTransaction trans)
        {
            if (id <= 0) return false;
            using var cmd = Connection.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM Mandanten WHERE ID=@ID";
            cmd.Transaction = (DbTransaction)trans;
            var p = cmd.CreateParameter(); p.ParameterName = "@ID"; p.Value = id;
            cmd.Parameters.Add(p);
            return Convert.ToInt32(cmd.ExecuteScalar()) == 1;
        }

        /// <summary>
        /// Trims and ignores case, so " ws" and "Ein" both count as derived. A null Provisionsart
        /// counts as not derived.
        /// </summary>
        private static bool GeldeingangAbgeleitet(FormelDto f)
        {
            string art = f.Provisionsart?.Trim() ?? "";
            return string.Equals(art, "EIN", StringComparison.OrdinalIgnoreCase) || string.Equals(art, "WS", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Validation runs first and may change Provisionsart and Geldeingang. A new formula's ID
        /// is drawn inside the transaction and written back into the DTO. For derived kinds
        /// Geldeingang is stored as NULL, and the read query's ISNULL(pf.Geldeingang, pf.Mandanten)
        /// restores it as the Mandant.
        /// </summary>
        private void SaveFormel(decimal produktId, FormelDto f, IDbTransaction trans)
        {
            ValidateFormel(f, trans);
            // Midnight is used when DateOnly values are turned into DateTime parameters.
            TimeOnly timeOnly = new TimeOnly(0,0);
            if (f.ID == 0)
            {
                f.ID = Util.NewId(Connection, trans, "Provisionsformel", "ID");
                string q = "INSERT INTO Provisionsformel (ID, Produkte, Mandanten, Geldeingang, Provisionsart, Vorlaufzeit, Anzahlraten, Stornohaftung, Stornoprozente, Verteilungsart, Beginn, Ende, Eingang, Ausgang, Updatedatum, Username) VALUES (@ID, @PID, @M, @Geld, @PArt, @V, @Raten, @Haft, @Storno, @VArt, @B, @E, @Eingang, @Ausgang, GETDATE(), @Username)";
                Connection.ExecuteNonQueryEx(q, trans, "@ID", f.ID, "@PID", produktId, "@M", f.Mandant, "@Geld", GeldeingangAbgeleitet(f) ? null : (object)f.Geldeingang, "@PArt", f.Provisionsart, "@V", f.Vorlaufzeit, "@Raten", f.AnzahlRaten, "@Haft", f.Haftungszeit, "@Storno", f.Stornoprozente, "@VArt", f.Verteilungsart, "@B", f.Beginn.ToDateTime(timeOnly), "@E", f.Ende.ToDateTime(timeOnly), "@Eingang", f.Eingang, "@Ausgang", f.Ausgang, "@Username", usvc.Current.Username ?? "unbekannt");
            }
            else
            {
                // The UPDATE also matches on Produkte, so a formula ID that belongs to another
                // product changes no row and raises no error.
                string q = "UPDATE Provisionsformel SET Mandanten=@M, Geldeingang=@Geld, Provisionsart=@PArt, Vorlaufzeit=@V, Anzahlraten=@Raten, Stornohaftung=@Haft, Stornoprozente=@Storno, Verteilungsart=@VArt, Beginn=@B, Ende=@E, Eingang=@Eingang, Ausgang=@Ausgang, Updatedatum=GETDATE(), Username=@Username WHERE ID=@ID AND Produkte=@PID";
                Connection.ExecuteNonQueryEx(q, trans, "@ID", f.ID, "@PID", produktId, "@M", f.Mandant, "@Geld", GeldeingangAbgeleitet(f) ? null : (object)f.Geldeingang, "@PArt", f.Provisionsart, "@V", f.Vorlaufzeit, "@Raten", f.AnzahlRaten, "@Haft", f.Haftungszeit, "@Storno", f.Stornoprozente, "@VArt", f.Verteilungsart, "@B", f.Beginn.ToDateTime(timeOnly), "@E", f.Ende.ToDateTime(timeOnly), "@Eingang", f.Eingang, "@Ausgang", f.Ausgang, "@Username", usvc.Current.Username ?? "unbekannt");
            }
        }

        /// <summary>
        /// Runs synchronously outside any transaction and then returns an already completed task.
        /// </summary>
        public Task DeleteFormel(decimal formelId)
        {
	        Connection.ExecuteNonQuery("DELETE FROM Provisionsformel WHERE ID=@ID", "@ID", formelId);
			return Task.CompletedTask;
        }
        /// <summary>
        /// Unlike Get(params decimal[]), no permission filter applies here. Only the listed columns
        /// are filled, and placeholder products from CreateDefault are excluded. A null Sparte is
        /// sent as DBNull.
        /// </summary>
        public async Task<IEnumerable<Fib4ProduktDto>> Get(decimal GID, string? Sparte)
        {
            List<Fib4ProduktDto> erg = [];
            //Produkte gem. einer Gesellschaftsvorgabe
            var dt = await Connection.FillAsync("SELECT p.ID, p.Nummer, p.Sparte, p.Langbezeichnung, p.Tarif, p.gueltig_bis, p.Gesellschaften FROM Produkte p WHERE p.Gesellschaften=@GID AND p.Sparte=@Sparte AND ISNULL(p.Langbezeichnung, '') <> 'Neues' + CHAR(255) + 'Produkt'", "@GID", GID, "@Sparte", Sparte ?? (object)DBNull.Value);
            foreach (DataRow row in dt.Rows)
            {
                erg.Add(new Fib4ProduktDto() 
                { 
                    Id = (decimal)row["Id"], 
                    GesellschaftsId = (decimal)row["Gesellschaften"],
                    Langbezeichnung = row["Langbezeichnung"].ToString()!,
                    Nummer = row["Nummer"].ToString()!,
                    Sparte = row["Sparte"].ToString()!,
                    Tarif = row["Tarif"].ToString()!,
                    GueltigBis = (DateTime)row["gueltig_bis"],
                });
            }
            return erg;
        }

        /// <summary>
        /// Lists every product except CreateDefault placeholders, filling the same subset of
        /// columns as the company/Sparte overload.
        /// </summary>
        public async Task<List<Fib4ProduktDto>> GetAlleProdukte()
        {
            List<Fib4ProduktDto> erg = [];
            //alle Produkte
            var dt = await Connection.FillAsync("SELECT p.ID, p.Nummer, p.Sparte, p.Langbezeichnung, p.Tarif, p.gueltig_bis, p.Gesellschaften FROM Produkte p WHERE ISNULL(p.Langbezeichnung, '') <> 'Neues' + CHAR(255) + 'Produkt'");
            foreach (DataRow row in dt.Rows)
            {
                erg.Add(new Fib4ProduktDto()
                {
                    Id = (decimal)row["Id"],
                    GesellschaftsId = (decimal)row["Gesellschaften"],
                    Langbezeichnung = row["Langbezeichnung"].ToString()!,
                    Nummer = row["Nummer"].ToString()!,
                    Sparte = row["Sparte"].ToString()!,
                    Tarif = row["Tarif"].ToString()!,
                    GueltigBis = (DateTime)row["gueltig_bis"],
                });
            }
            return erg;
        }
        /// <summary>
        /// Returns each Gruppe value in Sparten once.
        /// </summary>
        public async Task<List<string>> GetSpartengruppen()
        {
            //Exe Query
            string query = "SELECT DISTINCT Gruppe FROM Sparten";
            return await Connection.ExecuteListAsync<string>(query);
        }

        /// <summary>
        /// DISTINCT applies to the whole row of four columns. A null Nummer becomes an empty
        /// string.
        /// </summary>
        public async Task<List<SpartenLookup>> GetSparten()
        {
            List<SpartenLookup> erg = [];
            //Exe Query
            string query = "SELECT DISTINCT ID, Nummer, Art, Gruppe FROM Sparten";
            var dt = await Connection.FillAsync(query);
            foreach (DataRow row in dt.Rows)
            {
                erg.Add(new SpartenLookup() { Art = row["Art"].ToString()!, Gruppe = row["Gruppe"].ToString()!, Id = row.Get<decimal>("ID"), Nummer = row["Nummer"].ToString() ?? "" , });
            }
            return erg;
        }

        public async Task<List<ProdukteLookup>> GetLookup()
        {
            List<ProdukteLookup> erg = [];
            // Aktiv is computed with the database server's clock, and BETWEEN includes both
            // validity bounds.
            string query = "SELECT ID, Nummer, Kurzbezeichnung, Langbezeichnung, Sparte, CASE WHEN GETDATE() BETWEEN gueltig_ab AND gueltig_bis THEN 1 ELSE 0 END As Aktiv FROM Produkte WHERE ISNULL(Langbezeichnung, '') <> 'Neues' + CHAR(255) + 'Produkt'";
            var dt = await Connection.FillAsync(query);
            foreach (DataRow row in dt.Rows)
            {
                bool aktiv = row.Get<bool>("Aktiv");
                decimal id = row.Get<decimal>("ID");
                string Nummer = row["Nummer"].ToString()!;
                string kurzBez = row["Kurzbezeichnung"].ToString()!;
                string langBez = row["Langbezeichnung"].ToString()!;
                string sparte = row["Sparte"].ToString()!;
                // Kurzbezeichnung is preferred and Langbezeichnung used only when it is empty. For
                // example, Sparte "PH", an empty short name, long name "Privat", Nummer "12" and
                // an inactive product give "PH: Privat (12)INAKTIV", with no space before INAKTIV.
                erg.Add(new ProdukteLookup() {
                    Aktiv = aktiv, 
                    Bezeichnung = $"{sparte}: {(string.IsNullOrEmpty(kurzBez) ? langBez : kurzBez)} ({Nummer}){(aktiv ? "" : "INAKTIV")}",
                    Id = id,
                    Nummer = Nummer,
                });
            }
            return erg;
        }
    }
}
