/*
 * Loads contract detail records for a batch of contract ids, with one private method per contract
 * kind. Each method queries its `Fib4Data_Vertrag_*` table with an IN list built from the shared
 * `Ids`, runs it through the shared `Connection`, and replaces the shared `dtos` array with one
 * typed DTO per returned row. Several methods first query link tables and group the values into
 * lookups keyed by contract id, so each DTO can take its list-valued properties. Each call
 * reassigns `dtos`, so only the most recent call's result survives.
 */
using System;
using System.Data;
using System.Linq;
using BJ;
using BJ.Collections;
using BJ.DB;
using Alnolin.Shared;
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;

namespace Alnolin.Agenta.DB;

public partial class VertragsService : DataService<VertragsDto>, IVertragsService
{
    private partial class DetailsCreator
    {
        /// <summary>
        /// Builds one `HRDto` per row of `Fib4Data_Vertrag_HR` whose `Vertraege` value is in `Ids`.
        /// No link-table data is needed for this kind.
        /// </summary>
        private void GetHr()
        {
            // The IN list is formed by `Ids.Concatenate(",")` and embedded straight into the SQL
            // text, not passed as parameters.
            string smt = $"SELECT Vertraege, HRID,  Fahrrad, StaendigBewohnt, Bauartklasse, Objektart, Wohnflaeche, Kellerwohnflaeche, Kellerflaeche, Versicherungssumme, DurchgehendVersichert, VorschaedenAnzahl,VorschaedenHoehe, Wertsachen, Elementar, ZuersZone, Glas, Bedingungswerk, Selbstbeteiligung, Diebstahl, Aussen,VorvertragGekuendigtDurch FROM Fib4Data_Vertrag_HR WHERE Vertraege IN ({Ids.Concatenate(",")})";
            var dt = Connection.Fill(smt);
            // The array is sized by the rows returned, not by `Ids`. For example, three ids of
            // which two have HR rows give a two-element `dtos`. A contract with two HR rows gives
            // two DTOs.
            dtos = new VertragsDto[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var dr = dt.Rows[i];
                // Most columns are read through `Get<T>` with nullable types. `Bedingungswerk` and
                // `Objektart` go through the indexer and `ToString()`, so a database NULL arrives
                // as `DBNull` and becomes an empty string rather than null.
                // `VorvertragGekuendigtDurch` is cast to `VorKuendigung` only when a byte is
                // present. A stored 2 becomes `(VorKuendigung)2` whether or not that value has a
                // named member.
                var Dto = new HRDto
                {
                    Id = dr.Get<decimal>("Vertraege"),
                    HRID = dr.Get<long>("HRID"),
                    Fahrrad = dr.Get<decimal?>("Fahrrad"),
                    Bauartklasse = dr.Get<int?>("Bauartklasse"),
                    Wohnflaeche = dr.Get<int?>("Wohnflaeche"),
                    Kellerwohnflaeche = dr.Get<int?>("Kellerwohnflaeche"),
                    Kellerflaeche = dr.Get<int?>("Kellerflaeche"),
                    Versicherungssumme = dr.Get<decimal?>("Versicherungssumme"),
                    DurchgehendVersichert = dr.Get<bool?>("DurchgehendVersichert"),
                    VorschaedenAnzahl = dr.Get<byte?>("VorschaedenAnzahl"),
                    VorschaedenHoehe = dr.Get<decimal?>("VorschaedenHoehe"),
                    Wertsachen = dr.Get<decimal?>("Wertsachen"),
                    Elementar = dr.Get<byte?>("Elementar"),
                    ZuersZone = dr.Get<int?>("ZuersZone"),
                    Glas = dr.Get<bool?>("Glas"),
                    Bedingungswerk = dr["Bedingungswerk"].ToString(),
                    Selbstbeteiligung = dr.Get<decimal?>("Selbstbeteiligung"),
                    VorvertragGekuendigtDurch = dr.Get<byte?>("VorvertragGekuendigtDurch") is byte a ? (VorKuendigung)a : null,
                    Diebstahl = dr.Get<byte?>("Diebstahl"),
                    Aussen = dr.Get<int?>("Aussen"),
                    StaendigBewohnt = dr.Get<bool?>("StaendigBewohnt"),
                    Objektart = dr["Objektart"].ToString(),
                };
                // Position `i` in `dtos` matches row `i` of the result table, so the order follows
                // the database's row order.
                dtos[i] = Dto;
            }
        }
        /// <summary>
        /// Builds `BLVDto` objects in two queries. The first collects the `ImmoAnlagen` ids linked
        /// to each contract. The second reads the main BLV rows.
        /// </summary>
        private void GetBlv()
        {
            // Link rows are tied to contracts through `BLVID = versBLV`. `VID` is aliased to
            // `Vertraege` so both queries expose the contract id under the same column name.
            var smt = $@"SELECT ImmoAnlagen, VID AS Vertraege FROM versBLV_ImmoAnlagen JOIN Fib4Data_Vertrag_BLV ON Fib4Data_Vertrag_BLV.BLVID = versBLV_ImmoAnlagen.versBLV WHERE VID IN ({Ids.Concatenate(",")})";
            // `ToLookup` groups every `ImmoAnlagen` value under its contract id. Looking up a
            // contract with no link rows yields an empty sequence, so `Risikoorte` becomes an
            // empty list instead of failing.
            var risikoorte = Connection.Fill(smt).AsEnumerable().ToLookup(r => r.Get<decimal>("Vertraege"), r => r.Get<int>("ImmoAnlagen"));

            // This query must run after the lookup is built, because each row's `Risikoorte` is
            // filled from it inside the loop below.
            smt = $"SELECT VID AS Vertraege, BLVID, Versicherungssumme, Selbstbeteiligung FROM Fib4Data_Vertrag_BLV WHERE VID IN ({Ids.Concatenate(",")})";
            var dt = Connection.Fill(smt);
            dtos = new VertragsDto[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var dr = dt.Rows[i];
                // The lookup key is read with `Get<decimal>` in the same way as when the lookup
                // was built, so the keys compare as equal decimals.
                var Dto = new BLVDto
                {
                    Id = dr.Get<decimal>("Vertraege"),
                    BLVID = dr.Get<int>("BLVID"),
                    Versicherungssumme = dr.Get<decimal?>("Versicherungssumme"),
                    Selbstbeteiligung = dr.Get<decimal?>("Selbstbeteiligung"),
                    Risikoorte = [.. risikoorte[dr.Get<decimal>("Vertraege")]],
                };
                dtos[i] = Dto;
            }
        }
        /// <summary>
        /// Same two-step pattern as `GetBlv`. The link table supplies `Betriebsarten` per contract,
        /// then the FRS rows are mapped to `FRSDto`.
        /// </summary>
        private void GetFrs()
        {
            // The join uses `FRSID = versFRS`, and the filter is on the contract id `VID`.
            var smt = $@"SELECT Betriebsarten, VID AS Vertraege FROM versFRS_Betriebsarten JOIN Fib4Data_Vertrag_FRS ON Fib4Data_Vertrag_FRS.FRSID = versFRS_Betriebsarten.versFRS WHERE VID IN ({Ids.Concatenate(",")})";
            var Betriebsarten = Connection.Fill(smt).AsEnumerable().ToLookup(r => r.Get<decimal>("Vertraege"), r => r.Get<int>("Betriebsarten"));

            // Unlike the link query, `VID` is not aliased here, so the loop reads the id and the
            // lookup key from `"VID"`.
            smt = $"SELECT VID, FRSID, Versicherungssumme, VersicherungssummeUnbegrenzt,VersichertesRisiko,AnzMitarbeiterTeilzeit,AnzMitarbeiterVollzeit,Jahresumsatz,Selbstbehalt,Bedingungswerk,WeiterePrivatRS_GF,AnzahlPKW,AnzahlLKW,AnzahlAnhaenger,Inkassodienstleistung, RechtsberatungTelefonisch FROM Fib4Data_Vertrag_FRS WHERE VID IN ({Ids.Concatenate(",")})";
            var dt = Connection.Fill(smt);
            dtos = new VertragsDto[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var dr = dt.Rows[i];
                // `VersicherungssummeUnbegrenzt` and `VersichertesRisiko` are read as non-nullable
                // types, unlike most other columns. `Bedingungswerk` and `WeiterePrivatRS_GF` use
                // `ToString()`, so NULL becomes an empty string.
                var Dto = new FRSDto
                {
                    Id = dr.Get<decimal>("VID"),
                    FRSID = dr.Get<decimal>("FRSID"),
                    Versicherungssumme = dr.Get<decimal?>("Versicherungssumme"),
                    VersicherungssummeUnbegrenzt = dr.Get<bool>("VersicherungssummeUnbegrenzt"),
                    VersichertesRisiko = dr.Get<int>("VersichertesRisiko"),
                    AnzMitarbeiterTeilzeit = dr.Get<int?>("AnzMitarbeiterTeilzeit"),
                    AnzMitarbeiterVollzeit = dr.Get<int?>("AnzMitarbeiterVollzeit"),
                    Jahresumsatz = dr.Get<decimal?>("Jahresumsatz"),
                    Selbstbehalt = dr.Get<decimal?>("Selbstbehalt"),
                    Bedingungswerk = dr["Bedingungswerk"].ToString(),
                    WeiterePrivatRS_GF = dr["WeiterePrivatRS_GF"].ToString(),
                    AnzahlPKW = dr.Get<int?>("AnzahlPKW"),
                    AnzahlLKW = dr.Get<int?>("AnzahlLKW"),
                    AnzahlAnhaenger = dr.Get<int?>("AnzahlAnhaenger"),
                    Inkassodienstleistung = dr.Get<bool?>("Inkassodienstleistung"),
                    RechtsberatungTelefonisch = dr.Get<bool?>("RechtsberatungTelefonisch"),
                    Betriebsarten = [.. Betriebsarten[dr.Get<decimal>("VID")]],
                };
                dtos[i] = Dto;
            }
        }
        /// <summary>
        /// Maps `Fib4Data_Vertrag_VM` rows to `VMDto`. The table keys contracts by `PoliceRef`,
        /// which is aliased to `Vertraege`.
        /// </summary>
        private void GetVm()
        {
            string smt = $@"SELECT PoliceRef AS Vertraege, VMID, Datenverwendung, Kommunikation FROM Fib4Data_Vertrag_VM WHERE PoliceRef IN ({Ids.Concatenate(",")})";
            var dt = Connection.Fill(smt);
            dtos = new VertragsDto[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var dr = dt.Rows[i];
                var Dto = new VMDto
                {
                    Id = dr.Get<decimal>("Vertraege"),
                    VMID = dr.Get<decimal>("VMID"),
                    Datenverwendung = dr.Get<DateTime?>("Datenverwendung"),
                    Kommunikation = dr.Get<DateTime?>("Kommunikation"),
                };
                dtos[i] = Dto;
            }
        }
        /// <summary>
        /// Builds `GVDto` objects from four queries, all filtered by contract id through the GI
        /// table. The first two give `Risikoorte` and `Betriebsarten` lookups. The third gives a
        /// table of hazard rows. The fourth gives the main GI rows.
        /// </summary>
        private void GetGV()
        {
            string smt;

            // Joins on `GVID = versGI` so that link rows can be filtered by the contract column
            // `Vertraege` in the GI table.
            smt = $@"SELECT ImmoAnlagen, Vertraege FROM versGI_ImmoAnlagen JOIN Fib4Data_Vertrag_GI ON Fib4Data_Vertrag_GI.GVID = versGI_ImmoAnlagen.versGI WHERE Vertraege IN ({Ids.Concatenate(",")})";
            var risikoorte = Connection.Fill(smt).AsEnumerable().ToLookup(r => r.Get<decimal>("Vertraege"), r => r.Get<int>("ImmoAnlagen"));
            smt = $@"SELECT Betriebsarten, Vertraege FROM versGI_Betriebsarten JOIN Fib4Data_Vertrag_GI ON Fib4Data_Vertrag_GI.GVID = versGI_Betriebsarten.versGI WHERE Vertraege IN ({Ids.Concatenate(",")})";
            var branchen = Connection.Fill(smt).AsEnumerable().ToLookup(r => r.Get<decimal>("Vertraege"), r => r.Get<int>("Betriebsarten"));

            // Hazards carry several columns each, so they are kept as a `DataTable` rather than
            // turned into a lookup. They are matched to each contract later with
            // `DataTable.Select`.
            smt = $"SELECT Gefahren, SB, VS, Betriebsunterbrechung, Vertraege FROM versGI_Gefahren JOIN Fib4Data_Vertrag_GI ON Fib4Data_Vertrag_GI.GVID = versGI_Gefahren.versGI WHERE Vertraege IN ({Ids.Concatenate(",")})";
            var gefahren = Connection.Fill(smt);

            smt = $"SELECT Vertraege, Betriebsart,VSGesamt, VSEinrichtung,VSWarenVorraete,VSVorsorge,VSElektronik,VSAutoinhalt,VSWerbeanlagen,VSBetriebsschliessung,VSBetriebsunterbrechung,Bedingungswerk,UpdateGarantie, GoldeneRegel, VerzichtGrobeFahrlaessigkeit, UnterversicherungsverzichtBis, GVID FROM Fib4Data_Vertrag_GI WHERE Vertraege IN ({Ids.Concatenate(",")})";
            var dt = Connection.Fill(smt);
            dtos = new VertragsDto[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var dr = dt.Rows[i];
                // `Gefahren` starts as an empty collection so the loop below can add to it. A
                // contract with no hazard rows keeps an empty list.
                var Dto = new GVDto
                {
                    Id = dr.Get<decimal>("Vertraege"),
                    GVID = dr.Get<int>("GVID"),
                    Betriebsart = dr["Betriebsart"].ToString(),
                    VSGesamt = dr.Get<decimal?>("VSGesamt"),
                    VSEinrichtung = dr.Get<decimal?>("VSEinrichtung"),
                    VSWarenVorraete = dr.Get<decimal?>("VSWarenVorraete"),
                    VSVorsorge = dr.Get<decimal?>("VSVorsorge"),
                    VSElektronik = dr.Get<decimal?>("VSElektronik"),
                    VSAutoinhalt = dr.Get<decimal?>("VSAutoinhalt"),
                    VSWerbeanlagen = dr.Get<decimal?>("VSWerbeanlagen"),
                    VSBetriebsschliessung = dr.Get<decimal?>("VSBetriebsschliessung"),
                    VSBetriebsunterbrechung = dr.Get<decimal?>("VSBetriebsunterbrechung"),
                    Bedingungswerk = dr["Bedingungswerk"].ToString(),
                    UpdateGarantie = dr.Get<bool?>("UpdateGarantie"),
                    GoldeneRegel = dr.Get<bool?>("GoldeneRegel"),
                    VerzichtGrobeFahrlaessigkeit = dr.Get<decimal?>("VerzichtGrobeFahrlaessigkeit"),
                    UnterversicherungsverzichtBis = dr.Get<decimal?>("UnterversicherungsverzichtBis"),

                    Risikoorte = [.. risikoorte[dr.Get<decimal>("Vertraege")]],
                    Betriebsarten = [.. branchen[dr.Get<decimal>("Vertraege")]],
                    Gefahren = [],
                };
                // `Select` filters the hazard table with a text expression built from the decimal
                // `Id`. It scans the table once per GI row rather than using a lookup.
                foreach (var gefahr in gefahren.Select($"Vertraege = {Dto.Id}"))
                {
                    // `SB`, `VS` and `Betriebsunterbrechung` are read as non-nullable decimals,
                    // unlike the nullable sums on the main GI row.
                    Dto.Gefahren.Add(new Gefahren
                    {
                        GefahrenID = gefahr.Get<int>("Gefahren"),
                        SB = gefahr.Get<decimal>("SB"),
                        VS = gefahr.Get<decimal>("VS"),
                        Betriebsunterbrechung = gefahr.Get<decimal>("Betriebsunterbrechung"),
                    });
                }
                dtos[i] = Dto;
            }
        }
        /// <summary>
        /// Maps `Fib4Data_Vertrag_GL` rows to `GLDto`. Like `GetHr`, it converts a present
        /// `VorvertragGekuendigtDurch` byte to `VorKuendigung` and leaves it null otherwise.
        /// </summary>
        private void GetGL()
        {
            string smt = $"SELECT PoliceRef AS Vertraege, GLID,WohnFlaeche, Kochfelder,VolAqua, Terrarien, VorschaedenArt,VorschaedenHoehe,Versicherungssumme, WohnTyp, VorvertragGekuendigtDurch FROM Fib4Data_Vertrag_GL WHERE PoliceRef IN ({Ids.Concatenate(",")})";
            var dt = Connection.Fill(smt);
            dtos = new VertragsDto[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var dr = dt.Rows[i];
                // `Terrarien`, `VorschaedenArt` and `WohnTyp` are read as strings via
                // `ToString()`, so a NULL column gives an empty string.
                var Dto = new GLDto
                {
                    Id = dr.Get<decimal>("Vertraege"),
                    GLID = dr.Get<long>("GLID"),
                    WohnFlaeche = dr.Get<int?>("WohnFlaeche"),
                    Kochfelder = dr.Get<int?>("Kochfelder"),
                    VolAqua = dr.Get<int?>("VolAqua"),
                    Terrarien = dr["Terrarien"].ToString(),
                    VorschaedenArt = dr["VorschaedenArt"].ToString(),
                    VorschaedenHoehe = dr.Get<decimal?>("VorschaedenHoehe"),
                    Versicherungssumme = dr.Get<decimal?>("Versicherungssumme"),
                    VorvertragGekuendigtDurch = dr.Get<byte?>("VorvertragGekuendigtDurch") is byte a ? (VorKuendigung)a : null,
                    WohnTyp = dr["WohnTyp"].ToString()
                };
                dtos[i] = Dto;
            }
        }
        /// <summary>
        /// Maps `Fib4Data_Vertrag_KFZ` rows to `KFZDto`, reading the contract id from `PoliceRef`
        /// without an alias.
        /// </summary>
        private void GetKfz()
        {
            string smt = $"SELECT PoliceRef, KFZID,Kennz,Kennzeichenart,Kaskoart,HSN,Typ,TSN,HPDeckung,HPSF,KaskoSF,VKSB,TKSB,Fahrzeugidentnummer,SFSondereinstufung FROM Fib4Data_Vertrag_KFZ WHERE PoliceRef IN ({Ids.Concatenate(",")})";
            var dt = Connection.Fill(smt);
            dtos = new VertragsDto[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var dr = dt.Rows[i];
                // Most vehicle fields, including `HPSF` and `KaskoSF`, are taken as strings via
                // `ToString()`. Only `VKSB` and `TKSB` are nullable decimals, and
                // `SFSondereinstufung` is read as a non-nullable `bool`.
                var Dto = new KFZDto
                {
                    Id = dr.Get<decimal>("PoliceRef"),
                    KFZID = dr.Get<long>("KFZID"),
                    Kennz = dr["Kennz"].ToString(),
                    HSN = dr["HSN"].ToString(),
                    Typ = dr["Typ"].ToString(),
                    TSN = dr["TSN"].ToString(),
                    HPDeckung = dr["HPDeckung"].ToString(),
                    HPSF = dr["HPSF"].ToString(),
                    KaskoSF = dr["KaskoSF"].ToString(),
                    VKSB = dr.Get<decimal?>("VKSB"),
                    TKSB = dr.Get<decimal?>("TKSB"),
                    Kaskoart = dr["Kaskoart"].ToString(),
                    Kennzeichenart = dr["Kennzeichenart"].ToString(),
                    Fahrzeugidentnummer = dr["Fahrzeugidentnummer"].ToString(),
                    SFSondereinstufung = dr.Get<bool>("SFSondereinstufung"),
                };

                // As in the other loaders, each DTO lands at the index of its row, and the loop
                // leaves `dtos` fully populated when it finishes.
                dtos[i] = Dto;
            }
        }
    }
}
