/*
 * Reads contract details for the contract ids in Ids from one table per contract type and turns
 * each result row into a typed DTO in the shared dtos array. Every Get method builds a SELECT
 * whose IN list is Ids joined with commas, runs it through Connection.Fill, replaces dtos with a
 * new array sized to the row count and fills that array in row order. Several queries wrap person
 * and beneficiary columns in NULLIF(..., -1), so a -1 stored there comes back as a database NULL.
 * GetFlv first loads extra entries through GetFLVZusaetze and attaches them by contract id. Each
 * call discards whatever the previous call left in dtos.
 */
using System.Data;

using Microsoft.Extensions.Options;

using Alnolin.Agenta.Vertrag;
using Alnolin.Agenta.Shared;

using BJ.DB;
using BJ.Collections;

namespace Alnolin.Agenta.DB
{
    public partial class VertragsService : DataService<VertragsDto>, IVertragsService
    {
        private partial class DetailsCreator
        {
            /// <summary>
            /// Creates one URDto per row of Fib4Data_Vertrag_UR, taking PoliceRef as the contract
            /// id.
            /// </summary>
            private void GetUr()
            {
                // PoliceRef is aliased to Vertraege so the mapping below reads the contract id
                // under the same column name that the KV and Fonds queries use. BeguenstigtId and
                // VP pass through NULLIF, so a stored -1 arrives as NULL instead of -1.
                string squery = "SELECT " +
                    "PoliceRef AS Vertraege, " +
                    "UVID," +
                    "NULLIF(BeguenstigtId, -1) AS BeguenstigtID," +
                    "NULLIF(VP, -1) AS VP," +
                    "Progression," +
                    "Dynamik," +
                    "KTGKarenz," +
                    "KosmOp," +
                    "Bergung," +
                    "KHTG," +
                    "Genesung," +
                    "BasisInv," +
                    "Todesfall," +
                    "KTG," +
                    "Uebergang," +
                    "SofortLst," +
                    "Kur," +
                    "Rente," +
                    "Gefahrengruppe," +
                    "VorvertragGekuendigtDurch " +
                    $"FROM Fib4Data_Vertrag_UR WHERE PoliceRef IN ({Ids.Concatenate(",")})";

                // Connection.Fill runs the whole statement at once, so the rows for all requested
                // ids arrive together in a single table.
                DataTable table = Connection.Fill(squery);
                // The array length follows the row count, not the number of ids. A contract id
                // without a row adds nothing, and a contract with two rows yields two DTOs with
                // the same Id. Any earlier content of dtos is dropped at this point.
                dtos = new VertragsDto[table.Rows.Count];

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];

                    // Gefahrengruppe is read through the indexer and ToString, so a database NULL
                    // (DBNull) becomes an empty string rather than null. VorvertragGekuendigtDurch
                    // is cast from int? to the nullable enum: null stays null, and any integer is
                    // converted as it stands, including one that is not a defined VorKuendigung
                    // member, e.g. 7 becomes (VorKuendigung)7.
                    URDto dto = new()
                    {
                        Id = row.Get<decimal>("Vertraege"),
                        UVID = row.Get<long>("UVID"),
                        BeguenstigtID = row.Get<long?>("BeguenstigtID"),
                        VP = row.Get<decimal?>("VP"),
                        Progression = row.Get<int?>("Progression"),
                        Dynamik = row.Get<int?>("Dynamik"),
                        KTGKarenz = row.Get<int?>("KTGKarenz"),
                        KosmOp = row.Get<int?>("KosmOp"),
                        Bergung = row.Get<int?>("Bergung"),
                        KHTG = row.Get<int?>("KHTG"),
                        Genesung = row.Get<int?>("Genesung"),
                        BasisInv = row.Get<int?>("BasisInv"),
                        Todesfall = row.Get<int?>("Todesfall"),
                        KTG = row.Get<int?>("KTG"),
                        Uebergang = row.Get<int?>("Uebergang"),
                        SofortLst = row.Get<int?>("SofortLst"),
                        Kur = row.Get<int?>("Kur"),
                        Rente = row.Get<int?>("Rente"),
                        Gefahrengruppe = row["Gefahrengruppe"].ToString(),
                        VorvertragGekuendigtDurch = (VorKuendigung?)row.Get<int?>("VorvertragGekuendigtDurch")
                    };

                    // Index i matches the row position in the DataTable. The query has no ORDER
                    // BY, so the order of dtos is whatever order the database returns.
                    dtos[i] = dto;
                }
            }

            /// <summary>
            /// Creates one MODto per row of Fib4Data_Vertrag_MO, again taking PoliceRef as the
            /// contract id.
            /// </summary>
            private void GetMo()
            {
                // Unlike the UR query, no column here goes through NULLIF, so every value is taken
                // as stored.
                string squery = "SELECT " +
                    "PoliceRef AS Vertraege, " +
                    "KFZID, " +
                    "HPDeckung, " +
                    "Kaskoart, " +
                    "TKSB, " +
                    "SFSondereinstufung, " +
                    "HPSF, " +
                    "KaskoSF, " +
                    "VKSB, " +
                    "Typ," +
                    "Fahrzeugidentnummer," +
                    "HSN," +
                    "Kennzeichenart," +
                    "TSN," +
                    "Kennz " +
                    $"FROM Fib4Data_Vertrag_MO WHERE PoliceRef IN ({Ids.Concatenate(",")})";

                DataTable table = Connection.Fill(squery);
                dtos = new VertragsDto[table.Rows.Count];

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];

                    // SFSondereinstufung is unboxed directly to bool, so a NULL in that column
                    // (DBNull) throws InvalidCastException and ends the whole load. The text
                    // columns go through ToString and turn NULL into an empty string, while TKSB
                    // and VKSB are read as nullable decimals.
                    MODto dto = new()
                    {
                        Id = row.Get<decimal>("Vertraege"),
                        KFZID = row.Get<long>("KFZID"),
                        HPDeckung = row["HPDeckung"].ToString(),
                        Kaskoart = row["Kaskoart"].ToString(),
                        TKSB = row.Get<decimal?>("TKSB"),
                        SFSondereinstufung = (bool)row["SFSondereinstufung"],
                        HPSF = row["HPSF"].ToString(),
                        KaskoSF = row["KaskoSF"].ToString(),
                        VKSB = row.Get<decimal?>("VKSB"),
                        Typ = row["Typ"].ToString(),
                        Fahrzeugidentnummer = row["Fahrzeugidentnummer"].ToString(),
                        HSN = row["HSN"].ToString(),
                        Kennzeichenart = row["Kennzeichenart"].ToString(),
                        TSN = row["TSN"].ToString(),
                        Kennz = row["Kennz"].ToString()
                    };

                    dtos[i] = dto;
                }
            }

            /// <summary>
            /// Creates one GKVDto per row of Fib4Data_Vertrag_GKV.
            /// </summary>
            private void GetGkv()
            {
                // Person goes through NULLIF, so -1 comes back as NULL. The short column names are
                // mapped to longer property names below.
                string squery = "SELECT " +
                   "PoliceRef AS Vertraege, " +
                   "GKVID," +
                   "NULLIF(Person, -1) AS Person," +
                   "Fam," +
                   "KVBtr," +
                   "LFZ," +
                   "PVSatz," +
                   "PVBtr," +
                   "BtrAn," +
                   "Wahltarif " +
                   $"FROM Fib4Data_Vertrag_GKV WHERE PoliceRef IN ({Ids.Concatenate(",")})";

                DataTable table = Connection.Fill(squery);
                dtos = new VertragsDto[table.Rows.Count];

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];

                    // Column names and DTO properties differ here: Person fills VPID, Fam fills
                    // Familienversichert, KVBtr fills KVBeitrag, PVBtr fills PVBeitrag and BtrAn
                    // fills BeitragAN. Renaming a column in the query means changing the matching
                    // string in this mapping as well.
                    GKVDto dto = new()
                    {
                        Id = row.Get<decimal>("Vertraege"),
                        GKVID = row.Get<decimal>("GKVID"),
                        VPID = row.Get<decimal?>("Person"),
                        Familienversichert = row.Get<bool?>("Fam"),
                        KVBeitrag = row.Get<decimal?>("KVBtr"),
                        LFZ = row.Get<int?>("LFZ"),
                        PVSatz = row.Get<decimal?>("PVSatz"),
                        PVBeitrag = row.Get<decimal?>("PVBtr"),
                        BeitragAN = row.Get<decimal?>("BtrAn"),
                        Wahltarif = row.Get<bool?>("Wahltarif")
                    };

                    dtos[i] = dto;
                }
            }

            /// <summary>
            /// Creates one IPRDto per row of Fib4Data_Vertrag_IPR.
            /// </summary>
            private void GetIpr()
            {
                // Person is selected without NULLIF, so unlike the person columns of the UR, GKV
                // and FLV queries, a stored -1 reaches the DTO as -1. The FROM clause begins with
                // its own space because the last column name has none after it.
                string squery = "SELECT " +
                    "PoliceRef AS Vertraege, " +
                    "IPRId," +
                    "Person," +
                    "GarRente," +
                    "Beitragsschutz," +
                    "Todesfallleistung," +
                    "BeitragsbefreiungAb," +
                    "Sofortleistung" +
                    $" FROM Fib4Data_Vertrag_IPR WHERE PoliceRef IN ({Ids.Concatenate(",")})";

                DataTable table = Connection.Fill(squery);
                dtos = new VertragsDto[table.Rows.Count];

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];

                    IPRDto dto = new()
                    {
                        Id = row.Get<decimal>("Vertraege"),
                        IPRId = row.Get<long>("IPRId"),
                        Person = row.Get<decimal?>("Person"),
                        GarRente = row.Get<decimal?>("GarRente"),
                        Beitragsschutz = row.Get<int?>("Beitragsschutz"),
                        Todesfallleistung = row.Get<decimal?>("Todesfallleistung"),
                        BeitragsbefreiungAb = row.Get<int?>("BeitragsbefreiungAb"),
                        Sofortleistung = row.Get<int?>("Sofortleistung")
                    };

                    dtos[i] = dto;
                }
            }

            /// <summary>
            /// Generic over the KVDto subtype, so one query can fill whichever KVDto subtype the
            /// caller picks. T needs a parameterless constructor for the new() below, and only the
            /// KVDto members Id, KVID and VPID are set.
            /// </summary>
            private void GetKV<T>() where T : KVDto, new()
            {
                // This table holds the contract id in a column named Vertraege, so the filter and
                // the mapping use it directly with no alias. VPID goes through NULLIF, so -1
                // arrives as NULL.
                string squery = $"SELECT KVID, Vertraege, NULLIF(VPID, -1) AS VPID FROM Fib4Data_Vertrag_KV WHERE Vertraege IN ({Ids.Concatenate(",")})";
                DataTable table = Connection.Fill(squery);

                dtos = new VertragsDto[table.Rows.Count];

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];

                    T dto = new()
                    {
                        Id = row.Get<decimal>("Vertraege"),
                        KVID = row.Get<long>("KVID"),
                        VPID = row.Get<decimal?>("VPID")
                    };

                    dtos[i] = dto;
                }
            }

            /// <summary>
            /// Reads the same Fib4Data_Vertrag_KV table as GetKV, but takes the columns Ambulant
            /// through Zusatz instead of KVID and produces KVPDto objects.
            /// </summary>
            private void GetKvp()
            {
                string squery = "SELECT Vertraege, NULLIF(VPID, -1) AS VPID,Ambulant,Stationaer,Dental,Kur,KT,KHT,Zusatz " +
                    $"FROM Fib4Data_Vertrag_KV WHERE Vertraege IN ({Ids.Concatenate(",")})";

                DataTable table = Connection.Fill(squery);

                dtos = new VertragsDto[table.Rows.Count];

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];

                    KVPDto dto = new()
                    {
                        Id = row.Get<decimal>("Vertraege"),
                        VPID = row.Get<decimal?>("VPID"),
                        Ambulant = row.Get<bool?>("Ambulant"),
                        Stationaer = row.Get<bool?>("Stationaer"),
                        Dental = row.Get<bool?>("Dental"),
                        Kur = row.Get<bool?>("Kur"),
                        KT = row.Get<bool?>("KT"),
                        KHT = row.Get<bool?>("KHT"),
                        Zusatz = row.Get<bool?>("Zusatz")
                    };

                    dtos[i] = dto;
                }
            }

            /// <summary>
            /// Loads the FLV rows joined with VersLV for the two beneficiary columns, then attaches
            /// the extra entries that GetFLVZusaetze returns for each contract.
            /// </summary>
            private void GetFlv()
            {
                // The extra entries are fetched first, in a separate call with the same Ids. They
                // are looked up by contract id while each row is mapped.
                Dictionary<decimal, List<FLVZusaetze>> zusaetze = GetFLVZusaetze(Ids);

                // The embedded \r\n sequences are only whitespace inside the SQL text.
                // BeguenstigtLeben and BeguenstigtTod come from the VersLV alias lv through
                // NULLIF, so -1 arrives as NULL.
                string squery = "SELECT " +
                    "PoliceRef AS Vertraege, " +
                    "LVID," +
                    "NULLIF(Versperson, -1) AS Versperson," +
                    "Foerderungsart," +
                    "TFSumme," +
                    "RenteBegin," +
                    "Dynamik," +
                    "GesRente," +
                    "AblaufLst," +
                    "RueckKauf," +
                    "BUZ," +
                    "BeitragBis," +
                    "FondsTyp," +
                    "RueckKaufDatum," +
                    "BeginnZahlung," +
                    "Rendite," +
                    "FondsName," +
                    "UZV," +
                    "Verwendungszweck," +

                    "BUZ_Rente,\r\n" +
                    "BUZ_Beitragsbefreiung,\r\n" +
                    "BUZ_Risikozuschlag,\r\n" +
                    "BUZ_Beitragsanteil,\r\n" +
                    "BUZ_Risikozeit,\r\n" +
                    "BUZ_Leistungszeit,\r\n" +
                    "NULLIF(lv.LV_BeguenstigtLeben, -1) AS BeguenstigtLeben,\r\n" +
                    "NULLIF(lv.LV_BeguenstigtTod, -1) AS BeguenstigtTod " +

                    $"FROM Fib4Data_Vertrag_FLV AS flv JOIN VersLV AS lv ON lv.LebenVersId=flv.LVID WHERE flv.PoliceRef IN ({Ids.Concatenate(",")})";

                // The query uses an inner JOIN on LebenVersId = LVID. An FLV row without a
                // matching VersLV row is therefore left out, and an LVID that matches several
                // VersLV rows yields one DTO per match.
                DataTable table = Connection.Fill(squery);
                dtos = new VertragsDto[table.Rows.Count];

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];

                    FLVDto flvDto = new()
                    {
                        Id = row.Get<decimal>("Vertraege"),
                        LVID = row.Get<long>("LVID"),
                        Versperson = row.Get<decimal?>("Versperson"),
                        BeguenstigtLeben = row.Get<decimal?>("BeguenstigtLeben"),
                        BeguenstigtTod = row.Get<decimal?>("BeguenstigtTod"),
                        Foerderungsart = row["Foerderungsart"].ToString(),
                        TFSumme = row.Get<decimal?>("TFSumme"),
                        RenteBegin = row.Get<DateTime?>("RenteBegin"),
                        Dynamik = row.Get<int?>("Dynamik"),
                        GesRente = row.Get<decimal?>("GesRente"),
                        AblaufLst = row.Get<decimal?>("AblaufLst"),
                        RueckKauf = row.Get<decimal?>("RueckKauf"),
                        BUZ = row.Get<bool?>("BUZ"),
                        BeitragBis = row.Get<DateTime?>("BeitragBis"),
                        FondsTyp = row["FondsTyp"].ToString(),
                        RueckKaufDatum = row.Get<DateTime?>("RueckKaufDatum"),
                        BeginnZahlung = row.Get<decimal>("BeginnZahlung"),
                        Rendite = row.Get<decimal?>("Rendite"),
                        FondsName = row["FondsName"].ToString(),
                        Verwendungszweck = row["Verwendungszweck"].ToString(),
                        UZV = row.Get<int?>("UZV"),
                        BUZ_Rente = row.Get<decimal?>("BUZ_Rente"),
                        BUZ_Beitragsbefreiung = row.Get<bool?>("BUZ_Beitragsbefreiung"),
                        BUZ_Risikozuschlag = row.Get<decimal?>("BUZ_Risikozuschlag"),
                        BUZ_Beitragsanteil = row.Get<decimal?>("BUZ_Beitragsanteil"),
                        BUZ_Risikozeit = row.Get<DateTime?>("BUZ_Risikozeit"),
                        BUZ_Leistungszeit = row.Get<DateTime?>("BUZ_Leistungszeit")
                    };

                    // When there is no entry for the contract, Fonds keeps whatever value FLVDto
                    // gives it on construction.
                    if (zusaetze.TryGetValue(flvDto.Id, out var zusatzListe))
                    {
                        // The list is assigned by reference. When one contract has several FLV
                        // rows, all their DTOs share the same List instance, so a change made
                        // through one DTO shows up in the others.
                        flvDto.Fonds = zusatzListe;
                    }

                    dtos[i] = flvDto;
                }
            }

            /// <summary>
            /// Generic over the FondsDto subtype. Only FondsDto members are filled, and T must have
            /// a parameterless constructor.
            /// </summary>
            private void GetFonds<T>() where T : FondsDto, new()
            {
                // Like the KV queries, Fib4Data_Vertrag_Fonds holds the contract id in Vertraege,
                // so no alias is needed. No column here goes through NULLIF.
                string squery = "SELECT " +
                    "Vertraege," +
                    "InvestID," +
                    "Gesellschaften," +
                    "Vertragsnummer," +
                    "Ausgabeauf," +
                    "AnteilPreis," +
                    "Anlageart," +
                    "Riester," +
                    "VWL," +
                    "BeitragBis," +
                    "WKN," +
                    "ISIN," +
                    "AnlAktDatum," +
                    "AnlAktwert," +
                    "Kontokosten," +
                    "Verwendungszweck," +
                    "AnzAnteile," +
                    "Kaufkurs," +
                    "Zinssatz," +
                    "Fristigkeit" +
                    $" FROM Fib4Data_Vertrag_Fonds WHERE Vertraege IN ({Ids.Concatenate(",")})";

                DataTable table = Connection.Fill(squery);
                dtos = new VertragsDto[table.Rows.Count];

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];

                    // InvestID and Gesellschaften are read as non-nullable decimals. The text
                    // columns such as Vertragsnummer, WKN and ISIN use ToString, which turns NULL
                    // into an empty string. The column AnlAktwert, spelled with a lower-case w,
                    // fills the property AnlAktWert.
                    T dto = new()
                    {
                        Id = row.Get<decimal>("Vertraege"),
                        InvestID = row.Get<decimal>("InvestID"),
                        Gesellschaften = row.Get<decimal>("Gesellschaften"),
                        Vertragsnummer = row["Vertragsnummer"].ToString(),
                        Ausgabeauf = row.Get<decimal?>("Ausgabeauf"),
                        AnteilPreis = row.Get<decimal?>("AnteilPreis"),
                        Anlageart = row["Anlageart"].ToString(),
                        Riester = row.Get<bool?>("Riester"),
                        VWL = row.Get<bool?>("VWL"),
                        BeitragBis = row.Get<DateTime?>("BeitragBis"),
                        WKN = row["WKN"].ToString(),
                        ISIN = row["ISIN"].ToString(),
                        AnlAktDatum = row.Get<DateTime?>("AnlAktDatum"),
                        AnlAktWert = row.Get<decimal?>("AnlAktwert"),
                        Kontokosten = row.Get<decimal?>("Kontokosten"),
                        Verwendungszweck = row["Verwendungszweck"].ToString(),
                        AnzAnteile = row.Get<decimal?>("AnzAnteile"),
                        Kaufkurs = row.Get<decimal?>("Kaufkurs"),
                        Zinssatz = row.Get<decimal?>("Zinssatz"),
                        Fristigkeit = row.Get<int?>("Fristigkeit")
                    };

                    dtos[i] = dto;
                }
            }
        }
    }
}
