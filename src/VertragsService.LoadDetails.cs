/*
 * Loads contract detail DTOs for one product line (Sparte) from the database and writes some of
 * their sub-records back. The static Get builds a DetailsCreator whose dtos start as plain
 * VertragsDto objects, one per ID. The instance Get then picks a loader by Sparte, and that loader
 * may replace dtos with typed DTOs; dtos is what the caller gets back. The helpers read and write
 * fund positions (FLVZusaetze) and BAV rows through the shared Connection, and the write helpers
 * run inside a transaction passed in by the caller. OhneDetails fills Sparte from the contract's
 * product when it is not yet set, and keeps that value for later calls.
 */
using System;
using System.Collections.Generic;
using BJ.Collections;
using BJ.DB;
using Alnolin.Agenta.Vertrag;
using Alnolin.Agenta.Shared;
using System.Data;
using System.Linq;
using Alnolin.Fib4.Shared;

namespace Alnolin.Agenta.DB
{
    public partial class VertragsService : DataService<VertragsDto>, IVertragsService
    {
        private partial class DetailsCreator
        {
            public void Get()
            {
                // The comparison runs on the lower-cased Sparte, so "KFZ" and "kfz" pick the same
                // loader. The product lines with an empty case are accepted without loading
                // details and leave dtos untouched (plain VertragsDto, see Get below). Any other
                // value throws NotImplementedException.
                switch (Sparte.ToLower())
                {
                    case "bh": GetBh(); break;
                    case "hr": GetHr(); break;
                    case "blv": GetBlv(); break;
                    case "frs": GetFrs(); break;
                    case "vm": GetVm(); break;
                    case "gv": GetGV(); break;
                    case "gl": GetGL(); break;
                    case "kfz": GetKfz(); break;
                    case "ma": GetMa(); break;
                    case "ph": GetPh(); break;
                    case "prs": GetRs(); break;
                    case "tv": GetTv(); break;
                    case "tra": GetTra(); break;
                    case "vh": GetVh(); break;
                    case "vgv": GetVgv(); break;
                    case "guv": GetGuv(); break;
                    case "puv": GetPuv(); break;
                    case "grv": GetGrv(); break;
                    case "bv": GetBv(); break;
                    case "frv": GetFrv(); break;
                    case "rv": GetRv(); break;
                    case "klv": GetKlv(); break;
                    case "rlv": GetRlv(); break;
                    case "euv": GetEuv(); break;
                    case "gfv": GetGfv(); break;
                    case "sg": GetSg(); break;
                    case "ur": GetUr(); break;
                    case "mo": GetMo(); break;
                    case "gkv": GetGkv(); break;
                    case "kvp": GetKvp(); break;
                    case "ipr": GetIpr(); break;
                    case "flv": GetFlv(); break;
                    case "bsd": GetBsd(); break;
                    case "bsv": GetBsv(); break;
                    case "bet": GetBet(); break;
                    case "dep": GetDep(); break;
                    case "dvm": GetDvm(); break;
                    case "fiz": GetFiz(); break;
                    case "beamtenversorgung": GetBeamtenversorgung(); break;
                    case "versorgungswerk": GetVersorgungswerk(); break;
                    // The KV product lines share one generic loader; only the DTO type passed as
                    // the type argument differs.
                    case "kva": GetKV<KVADto>(); break;
                    case "kvb": GetKV<KVBDto>(); break;
                    case "kvv": GetKV<KVVDto>(); break;
                    case "kvz": GetKV<KVZDto>(); break;
                    case "kpz": GetKV<KPZDto>(); break;
                    // The fund lines all go through GetFonds, with the DTO type as the only
                    // difference.
                    case "af": GetFonds<AFDto>(); break;
                    case "df": GetFonds<DFDto>(); break;
                    case "gf": GetFonds<GFDto>(); break;
                    case "mf": GetFonds<MFDto>(); break;
                    case "rf": GetFonds<RFDto>(); break;
                    case "sf": GetFonds<SFDto>(); break;
                    case "etf": GetFonds<ETFDto>(); break;
                    case "gmf": GetFonds<GMFDto>(); break;
                    case "krf": GetFonds<KRFDto>(); break;
                    // The Zinsprodukt lines likewise share one generic loader that is typed by its
                    // DTO.
                    case "bar": GetZinsprodukt<BARDto>(); break;
                    case "fg": GetZinsprodukt<FGDto>(); break;
                    case "fwp": GetZinsprodukt<FWPDto>(); break;
                    case "kas": GetZinsprodukt<KASDto>(); break;
                    case "kto": GetZinsprodukt<KTODto>(); break;
                    case "pf": GetZinsprodukt<PFDto>(); break;
                    case "spa": GetZinsprodukt<SPADto>(); break;
                    case "tg": GetZinsprodukt<TGDto>(); break;
                    // These eight codes must stay in step with the list in OhneDetails, which
                    // treats exactly these lines as having no detail row.
                    case "dl": break;
                    case "ws": break;
                    case "sv": break;
                    case "041": break;
                    case "imo": break;
                    case "mi": break;
                    case "so": break;
                    case "if": break;
                    // The message uses Sparte as passed in, not the lower-cased form used for
                    // matching.
                    default: throw new NotImplementedException($"Sparte {Sparte} nicht implementiert!");
                }
            }
            /// <summary>
            /// True for a plain VertragsDto of a line whose case in Get loads no details: it has no
            /// detail row to create or save. Sparte is taken from the contract's product.
            /// </summary>
            private bool OhneDetails(VertragsDto v)
            {
                // The ??= runs the query only while Sparte is null, so the first contract sets
                // Sparte for this instance and later calls reuse it without a query. The ?. keeps
                // a null query result from throwing and leaves Sparte null.
                Sparte ??= Connection.ExecuteEx("SELECT Sparte FROM Produkte WHERE ID=@ID", Transaction, "@ID", v.ProduktID)?.ToString();
                // An exact type test is used, so a subclass such as BHDto never counts as
                // detail-free. If Sparte is still null, the pattern matches none of the codes and
                // the result is false.
                return v.GetType() == typeof(VertragsDto) && Sparte?.ToLower() is "dl" or "ws" or "sv" or "041" or "imo" or "mi" or "so" or "if";
            }

            /// <summary>
            /// Entry point. It prefills dtos in the same order as Ids, runs the dispatch, and
            /// returns whatever dtos the chosen loader left behind. For example, Ids {5, 7} with
            /// Sparte "dl" returns two VertragsDto objects with Id 5 and Id 7, and this code sets
            /// no other field. An unknown Sparte makes NotImplementedException escape from here.
            /// </summary>
            public static VertragsDto[] Get(decimal[] Ids, string Sparte, IDbConnection Connection, VertragsService VertragsService, IRisikenService RisikenService)
            {
                DetailsCreator detailsCreator = new DetailsCreator()
                {
                    Ids = Ids,
                    Sparte = Sparte,
                    Connection = Connection,
                    VertragsService = VertragsService,
                    RisikenService = RisikenService,
                    // Lines without details keep these: their contracts load their common fields only.
                    dtos = Ids.Select(id => new VertragsDto { Id = id }).ToArray()
                };
                detailsCreator.Get();
                return detailsCreator.dtos;
            }

            /// <summary>
            /// Maps one query row to a fund position. The query aliases the WKN column as WKN_ISIN.
            /// DBNull.ToString gives an empty string, so text columns never come back as null.
            /// Fondsnutzung is read as a byte and cast to the enum.
            /// </summary>
            private static FLVZusaetze LoadFromDataRowFlvz(DataRow r)
            {
                return new FLVZusaetze()
                {
                    ID = Convert.ToInt32(r["ID"]),
                    WKN_ISIN = r["WKN_ISIN"].ToString(),
                    Wertpapiername = r["Wertpapiername"].ToString(),
                    Anteil = r.Get<decimal?>("Anteil"),
                    Fondsnutzung = (FLVZusaetze.eFondsnutzung)r.Get<byte>("Fondsnutzung")
                };
            }

            /// <summary>
            /// Groups fund positions by contract: each row joins the list for its Vertraege value,
            /// and that list is created the first time the value is seen. For example, rows (V=5,
            /// ID=1), (V=5, ID=2), (V=7, ID=3) give {5: [1, 2], 7: [3]}. A contract with no rows
            /// gets no key, so callers have to check for the key before indexing. The query has no
            /// ORDER BY, so the order within a list is the order the rows arrive in.
            /// </summary>
            private Dictionary<decimal, List<FLVZusaetze>> GetFLVZusaetze(decimal[] vids)
            {
                var res = new Dictionary<decimal, List<FLVZusaetze>>();

                var sql = "SELECT ID, Vertraege, Anteil, WKN AS WKN_ISIN, Wertpapiername, Fondsnutzung, Updatedatum, Username " +
                          "FROM FLVZusaetze " +
                          $"WHERE Vertraege IN ({vids.Concatenate(",")})";
                foreach (DataRow r in Connection.Fill(sql).Rows)
                {
                    var vid = r.Get<decimal>("Vertraege");
                    if (!res.ContainsKey(vid)) { res.Add(vid, new List<FLVZusaetze>()); }
                    res[vid].Add(LoadFromDataRowFlvz(r));
                }

                return res;
            }

            /// <summary>
            /// Brings a contract's stored fund positions in line with the list, inside transaction
            /// t. All entries are validated first, so a failing entry throws before any row
            /// changes. Then rows missing from the list are deleted, entries with an ID are updated
            /// and entries with ID 0 are inserted.
            /// </summary>
            private void UpdateFLVZusaetze(IDbTransaction t, decimal vid, List<FLVZusaetze> flvZusaetze)
            {
                // Null means nothing was supplied and the stored rows stay as they are; an empty
                // list instead deletes them all (see the delete below).
                if (flvZusaetze == null) { return; }

                // Validation
                for (var i = 0; i < flvZusaetze.Count; i++)
                {
                    var p = flvZusaetze[i];
                    // The label is 1-based, so the first entry is reported as "Fondsposition 1".
                    var feldid = $"Fondsposition {i + 1}";
                    // A null Anteil passes, because comparisons against an empty nullable are
                    // false. The allowed range is 0 to 9999.99, with both ends included.
                    if (p.Anteil < 0 || p.Anteil > 9999.99m) { throw new ValidationException(feldid, feldid + ": Anteil muss zwischen 0 und 9999,99 liegen."); }
                    // Example: 12.345 rounds to 12.35, which differs from 12.345, so it is
                    // rejected; 12.30 passes because rounding leaves it equal.
                    if (p.Anteil.HasValue && Math.Round(p.Anteil.Value, 2) != p.Anteil.Value) { throw new ValidationException(feldid, feldid + ": Anteil darf höchstens zwei Nachkommastellen enthalten."); }
                    if (p.WKN_ISIN?.Length > 12) { throw new ValidationException(feldid, feldid + ": WKN/ISIN darf höchstens 12 Zeichen enthalten."); }
                    if (p.Wertpapiername?.Length > 50) { throw new ValidationException(feldid, feldid + ": Name darf höchstens 50 Zeichen enthalten."); }
                }
                // Cleanup
                var idstoKeep = string.Join(",", flvZusaetze.Select(p => p.ID));
                // With an empty list the AND clause is left out, because "NOT IN ()" would not be
                // valid SQL; the delete then removes every row of the contract. The delete runs
                // before the inserts, so rows inserted in this call cannot be removed by it.
                Connection.ExecuteNonQueryEx("DELETE FROM FLVZusaetze WHERE Vertraege=@VID" + (flvZusaetze.Count == 0 ? "" : $" AND ID NOT IN ({idstoKeep})"), t, "@VID", vid);

                // Save
                var sqlInsert = "INSERT INTO FLVZusaetze (Anteil, WKN, Wertpapiername, Fondsnutzung, Vertraege, Updatedatum, Username) " +
                                "VALUES (@Anteil, @WKN, @Wertpapiername, @Fondsnutzung, @VID, GETDATE(), @Username); " +
                                "SELECT SCOPE_IDENTITY();";

                // The Vertraege condition means an ID that belongs to another contract updates
                // nothing.
                var sqlUpdate = "UPDATE FLVZusaetze SET Anteil=@Anteil, WKN=@WKN, Wertpapiername=@Wertpapiername, Fondsnutzung=@Fondsnutzung, Updatedatum=GETDATE(), Username=@Username " +
                                "WHERE ID=@ID AND Vertraege=@VID";

                foreach (var p in flvZusaetze)
                {
                    // ID 0 marks a new entry. After the insert, the generated ID is written back
                    // into the object, so saving the same list again updates the row instead of
                    // inserting a second copy. Null text is stored as an empty string.
                    if (p.ID != 0) { Connection.ExecuteNonQueryEx(sqlUpdate, t, "@ID", p.ID, "@VID", vid, "@Anteil", p.Anteil, "@Wertpapiername", p.Wertpapiername ?? "", "@WKN", p.WKN_ISIN ?? "", "@Fondsnutzung", p.Fondsnutzung, "@Username", Username); }
                    else { p.ID = Convert.ToInt32(Connection.ExecuteEx(sqlInsert, t, "@VID", vid, "@Anteil", p.Anteil, "@Wertpapiername", p.Wertpapiername ?? "", "@WKN", p.WKN_ISIN ?? "", "@Fondsnutzung", p.Fondsnutzung, "@Username", Username)); }
                }
            }

            /// <summary>
            /// Loads one contract's BAV data. It returns an empty FoerderungBAV, never null, when
            /// the query finds zero rows or more than one. Finanzierungdurch, Tarifoption and
            /// Durchfuehrungsweg are always read. Other columns are read only for Direktzusage
            /// (Bezugsrecht and the four Anspruch amounts), Direktversicherung 40b (the two tax
            /// fields) and Unterstützungskasse (Bezugsrecht).
            /// </summary>
            private FrvRvDto.FoerderungBAV GetBav(decimal id)
            {
                var bav = new FrvRvDto.FoerderungBAV();
                // The CASE turns the stored text into the numbers 1 to 6, which are then read as
                // the nullable enum; any other text becomes NULL. GetDurchfuehrungswegValue maps
                // back to the same texts when saving.
                string s = "SELECT CASE b.BAV_Durchfuehrungsweg WHEN 'Pensionskasse 3.63' THEN 1 WHEN 'Direktversicherung 40b' THEN 2 WHEN 'Unterstützungskasse' THEN 3 WHEN 'Pensionsfonds 3.63' THEN 4 WHEN 'Direktzusage' THEN 5 WHEN 'Direktversicherung 3.63' THEN 6 ELSE null END AS BAV_Durchfuehrungsweg, b.BAV_Finanzierungdurch, b.BAV_Tarifoption, b.BAV_PauschSteuer, b.BAV_PauschSteuerzahlt, b.BAV_Anspruch_AR, b.BAV_Anspruch_HR, b.BAV_Anspruch_BU, b.BAV_Anspruch_Kapital, b.BAV_gespaltenesBezugsrecht FROM BAV AS b WHERE b.BAV_VPRef = @VID";
                DataTable dataTable = Connection.Fill(s, "@VID", id);
                if (dataTable.Rows.Count == 1)
                {
                    DataRow dataRow = dataTable.Rows[0];
                    bav.Durchfuehrungsweg = dataRow.Get<FrvRvDto.FoerderungBAV.Durchfuehrungswege?>("BAV_Durchfuehrungsweg");
                    bav.Finanzierungdurch = dataRow.Get("BAV_Finanzierungdurch");
                    bav.Tarifoption = dataRow.Get<FrvRvDto.FoerderungBAV.Tarifoptionen?>("BAV_Tarifoption");
                    // Values stored for other Durchfuehrungswege stay in the table but are not
                    // loaded.
                    if (bav.Durchfuehrungsweg.HasValue)
                        switch (bav.Durchfuehrungsweg.GetValueOrDefault())
                        {
                            case FrvRvDto.FoerderungBAV.Durchfuehrungswege.Direktzusage:
                                {
                                    bav.GespaltenesBezugsrecht = dataRow.Get<bool?>("BAV_gespaltenesBezugsrecht");
                                    bav.Anspruch_AR = dataRow.Get<decimal?>("BAV_Anspruch_AR");
                                    bav.Anspruch_BU = dataRow.Get<decimal?>("BAV_Anspruch_BU");
                                    bav.Anspruch_HR = dataRow.Get<decimal?>("BAV_Anspruch_HR");
                                    bav.Anspruch_Kapital = dataRow.Get<decimal?>("BAV_Anspruch_Kapital");
                                    break;
                                }

                            case FrvRvDto.FoerderungBAV.Durchfuehrungswege.Direktversicherung_40b:
                                {
                                    bav.Pauschsteuer = dataRow.Get<bool?>("BAV_PauschSteuer");
                                    bav.PauschSteuerzahlt = dataRow.Get("BAV_PauschSteuerzahlt");
                                    break;
                                }
                            case FrvRvDto.FoerderungBAV.Durchfuehrungswege.Unterstuetzungskasse:
                                {
                                    bav.GespaltenesBezugsrecht = dataRow.Get<bool?>("BAV_gespaltenesBezugsrecht");
                                    break;
                                }
                        }
                }
                return bav;
            }

            /// <summary>
            /// Reverse of the CASE in GetBav: it turns the enum into the stored text. Null or an
            /// unlisted value gives null.
            /// </summary>
            private static string GetDurchfuehrungswegValue(FrvRvDto.FoerderungBAV.Durchfuehrungswege? x)
            {
                return x switch
                {
                    FrvRvDto.FoerderungBAV.Durchfuehrungswege.Direktzusage => "Direktzusage",
                    FrvRvDto.FoerderungBAV.Durchfuehrungswege.Direktversicherung_363 => "Direktversicherung 3.63",
                    FrvRvDto.FoerderungBAV.Durchfuehrungswege.Unterstuetzungskasse => "Unterstützungskasse",
                    FrvRvDto.FoerderungBAV.Durchfuehrungswege.Pensionsfonds_363 => "Pensionsfonds 3.63",
                    FrvRvDto.FoerderungBAV.Durchfuehrungswege.Direktversicherung_40b => "Direktversicherung 40b",
                    FrvRvDto.FoerderungBAV.Durchfuehrungswege.Pensionskasse_363 => "Pensionskasse 3.63",
                    _ => null,
                };
            }

            /// <summary>
            /// Saves BAV data in one statement: IF EXISTS chooses UPDATE or INSERT, keyed by the
            /// contract ID, and sets BAV_LastUpdate in both branches. Unlike GetBav, it writes
            /// every field whatever the Durchfuehrungsweg is.
            /// </summary>
            private void UpdateBAV(IDbTransaction t, FrvRvDto v)
            {
                string s = "IF EXISTS (SELECT 1 FROM BAV WHERE BAV_VPRef=@VID) UPDATE BAV SET BAV_Durchfuehrungsweg=@Durchfuehrungsweg, BAV_Finanzierungdurch=@Finanzierungdurch, BAV_Tarifoption=@Tarifoption, BAV_PauschSteuer=@PauschSteuer, BAV_PauschSteuerzahlt=@PauschSteuerzahlt, BAV_Anspruch_AR=@AnspruchAR, BAV_Anspruch_HR=@AnspruchHR, BAV_Anspruch_BU=@AnspruchBU, BAV_Anspruch_Kapital=@AnspruchKapital, BAV_gespaltenesBezugsrecht=@GespaltenesBezugsrecht, BAV_LastUpdate=GETDATE() WHERE BAV_VPRef=@VID ELSE INSERT INTO BAV (BAV_VPRef, BAV_Durchfuehrungsweg, BAV_Finanzierungdurch, BAV_Tarifoption, BAV_PauschSteuer, BAV_PauschSteuerzahlt, BAV_Anspruch_AR, BAV_Anspruch_HR, BAV_Anspruch_BU, BAV_Anspruch_Kapital, BAV_gespaltenesBezugsrecht, BAV_LastUpdate) VALUES (@VID, @Durchfuehrungsweg, @Finanzierungdurch, @Tarifoption, @PauschSteuer, @PauschSteuerzahlt, @AnspruchAR, @AnspruchHR, @AnspruchBU, @AnspruchKapital, @GespaltenesBezugsrecht, GETDATE())";
                // A null BAV skips the write and leaves any stored row unchanged.
                if (v.BAV != null)
                {
                    Connection.ExecuteNonQueryEx(s, t, "@VID", v.Id, "@Durchfuehrungsweg", GetDurchfuehrungswegValue(v.BAV.Durchfuehrungsweg), "@Finanzierungdurch", v.BAV.Finanzierungdurch, "@Tarifoption", v.BAV.Tarifoption, "@PauschSteuer", v.BAV.Pauschsteuer, "@PauschSteuerzahlt", v.BAV.PauschSteuerzahlt, "@AnspruchAR", v.BAV.Anspruch_AR, "@AnspruchHR", v.BAV.Anspruch_HR, "@AnspruchBU", v.BAV.Anspruch_BU, "@AnspruchKapital", v.BAV.Anspruch_Kapital, "@GespaltenesBezugsrecht", v.BAV.GespaltenesBezugsrecht);
                }
            }

            /// <summary>
            /// Runs two queries: the Betriebsarten of all requested contracts, then the main BH
            /// rows. It then replaces dtos with one BHDto per main row, in the order the rows come
            /// back. The size of dtos follows the row count, not Ids.Length.
            /// </summary>
            private void GetBh()
            {
                // The join connects Betriebsarten rows (keyed by BHID) to contract IDs, and
                // aliases VID as Vertraege for the in-memory filter below.
                var sqlB = "SELECT Betriebsarten, VID AS Vertraege FROM versBH_Betriebsarten JOIN Fib4Data_Vertrag_BH ON Fib4Data_Vertrag_BH.BHID = versBH_Betriebsarten.versBH WHERE VID IN (" + Ids.Concatenate(",") + ")";
                var bData = Connection.Fill(sqlB);

                var sql = "SELECT VID, BHID, Personenschaeden, Auszubildende,Personenschaeden, Sachschaeden, Vermoegensschaeden, Versicherungssumme, Taetigkeitsschaeden, Selbstbehalt, Maximierung, Privathaftpflicht, " +
                          "Tierhaftpflicht, Hundehaftpflicht, Pferdehaftpflicht, Gewaesserschadenhaftpflicht, Jahresumsatz, LohnGehaltssumme, VollzeitMitarbeiter, TeilzeitMitarbeiter, Aushilfen, ErweiterteProduktionshaftpflicht, Bedingungswerk, UpdateGarantie, BesondereEinschluesse " +
                          "FROM Fib4Data_Vertrag_BH WHERE VID IN (" + Ids.Concatenate(",") + ")";
                var data = Connection.Fill(sql);

                dtos = new VertragsDto[data.Rows.Count];
                for (var i = 0; i < data.Rows.Count; i++)
                {
                    var r = data.Rows[i];
                    BHDto item = new BHDto()
                    {
                        Id = r.Get<decimal>("VID"),
                        BHID = r.Get<int>("BHID"),
                        AnzAzubis = r.Get<int?>("Auszubildende"),
                        Sachschaeden = r.Get<decimal?>("Sachschaeden"),
                        Vermoegensschaeden = r.Get<decimal?>("Vermoegensschaeden"),
                        Versicherungssumme = r.Get<decimal?>("Versicherungssumme"),
                        Taetigkeitsschaeden = r.Get<decimal?>("Taetigkeitsschaeden"),
                        Selbstbehalt = r.Get<decimal?>("Selbstbehalt"),
                        Maximierung = r.Get<int?>("Maximierung"),
                        Privathaftpflicht = r.Get<bool?>("Privathaftpflicht"),
                        Tierhaftpflicht = r.Get<bool?>("Tierhaftpflicht"),
                        Hundehaftpflicht = r.Get<bool?>("Hundehaftpflicht"),
                        Pferdehaftpflicht = r.Get<bool?>("Pferdehaftpflicht"),
                        Gewaesserschadenhaftpflicht = r.Get<bool?>("Gewaesserschadenhaftpflicht"),
                        Jahresumsatz = r.Get<decimal?>("Jahresumsatz"),
                        LohnGehaltssumme = r.Get<decimal?>("LohnGehaltssumme"),
                        AnzVollzeitMitarbeiter = r.Get<int?>("VollzeitMitarbeiter"),
                        AnzTeilzeitMitarbeiter = r.Get<int?>("TeilzeitMitarbeiter"),
                        AnzAushilfen = r["Aushilfen"] == DBNull.Value ? (int?)null : (int?)r["Aushilfen"],
                        ErweiterteProduktionshaftpflicht = r.Get<bool?>("ErweiterteProduktionshaftpflicht"),
                        Bedingungswerk = r["Bedingungswerk"].ToString(),
                        BesondereEinschluesse = r.Get<int?>("BesondereEinschluesse"),
                        Personenschaeden = r.Get<decimal?>("Personenschaeden"),
                        UpdateGarantie = r.Get<bool?>("UpdateGarantie"),
                        Betriebsarten = new List<int>()
                    };
                    // DataTable.Select scans bData once per contract with a filter expression. For
                    // example, bData rows (Vertraege 5, Betriebsarten 3) and (5, 8) give item 5
                    // the Betriebsarten [3, 8]. A contract with no matches keeps an empty list,
                    // not null.
                    foreach (var rb in bData.Select($"Vertraege = {item.Id}"))
                    {
                        item.Betriebsarten.Add(rb.Get<int>("Betriebsarten"));
                    }
                    dtos[i] = item;
                }
            }
        }

    }
}
