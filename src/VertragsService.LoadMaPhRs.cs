/*
 * Loads detail records for a batch of contract ids and turns each row into a typed DTO in the
 * shared dtos array. GetMa, GetPh and GetRs each build an IN list from Ids and fill a DataTable
 * through Connection. Each then sets dtos to a new array with one slot per returned row, so
 * whichever of them ran last decides what dtos holds. The array follows the order of the rows the
 * database returns, not the order of Ids. Ids with no row get no entry, and an id matching several
 * rows gets one DTO per row. GetMa runs an extra first query to attach linked ImmoAnlagen ids to
 * each of its DTOs.
 */
using System;
using System.Data;
using System.Linq;
using BJ.Collections;
using BJ.DB;
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;

namespace Alnolin.Agenta.DB;

public partial class VertragsService : DataService<VertragsDto>, IVertragsService
{
    private partial class DetailsCreator
    {

        /// <summary>
        /// Builds MADto entries in two steps: first it collects the linked ImmoAnlagen ids per
        /// contract, then it reads the main MA rows and attaches those ids to each one.
        /// </summary>
        private void GetMa()
        {
            // Joins the link table to Fib4Data_Vertrag_MA on MAID, so each result row pairs a
            // contract id (Vertraege) with one linked ImmoAnlagen id.
            var sql =
                "SELECT ImmoAnlagen, Vertraege FROM versMA_ImmoAnlagen JOIN Fib4Data_Vertrag_MA ON Fib4Data_Vertrag_MA.MAID = versMA_ImmoAnlagen.versMA WHERE Vertraege IN (" +
                Ids.Concatenate(",") + ")";

            // Groups the linked ids by contract id. For rows (5,10), (5,11) and (7,12), lookup[5]
            // gives {10,11} and lookup[7] gives {12}. Indexing a contract that has no rows, such
            // as lookup[9], returns an empty sequence and does not throw.
            var risikoorte = Connection.Fill(sql).AsEnumerable()
                .ToLookup(r => r.Get<decimal>("Vertraege"), r => r.Get<int>("ImmoAnlagen"));
            // Reuses the sql variable for the main query, which returns one row per MA record for
            // the same Ids.
            sql =
                "SELECT Vertraege, MAID,Versicherungssumme,Selbstbehalt,MaschinenMobil,MaschinenStationaer,Feuerversicherung FROM Fib4Data_Vertrag_MA WHERE Vertraege IN (" +
                Ids.Concatenate(",") + ")";
            var table = Connection.Fill(sql);
            // Slot i always holds the DTO built from row i.
            dtos = new VertragsDto[table.Rows.Count];
            for (int i = 0; i < table.Rows.Count; i++)
            {
                var row = table.Rows[i];
                // Columns read as nullable types are optional values, while Vertraege and MAID are
                // read as required.
                var dto = new MADto
                {
                    Id = row.Get<decimal>("Vertraege"),
                    MAID = row.Get<int>("MAID"),
                    Versicherungssumme = row.Get<decimal?>("Versicherungssumme"),
                    Selbstbehalt = row.Get<decimal?>("Selbstbehalt"),
                    MaschinenMobil = row.Get<bool?>("MaschinenMobil"),
                    MaschinenStationaer = row.Get<bool?>("MaschinenStationaer"),
                    Feuerversicherung = row.Get<bool?>("Feuerversicherung")
                };
                // Each DTO gets its own list from the lookup, so a contract without linked
                // ImmoAnlagen ends up with an empty list, not null.
                dto.Risikoorte = risikoorte[dto.Id].ToList();
                dtos[i] = dto;
            }
        }

        /// <summary>
        /// Reads the HP table into PHDto entries, one per row, keyed by PoliceRef.
        /// </summary>
        private void GetPh()
        {
            {
                // ISNULL(HPSparte, 1) makes the server return 1 in place of NULL. This lets
                // HPSparte be read below as a plain int.
                var sql =
                    "SELECT PoliceRef, PHID,IsNull(HPSparte, 1) As HPSparte,MitPartner,Anzahl,LageTank,VolumenTank,Bootsart,SegelFlaeche,MotorLeistung,MotorkwPS,Pauschal,DeckPers,DeckSach,DeckVerm,DeckMiet,Selbstbehalt,Berechnungsvorgabe,DurchgehendVV,VorschaedenAnzahl,VorschaedenHoehe,BesondEinschl,THHunderasse,THMischlingsRasse,THKampfhund,THAnzahlHunde,ThPferderasse,THAnzahlPferde,THReitverein,THKutsche,THAuslandMonat,THLebensnummer,THTiername,GewBaujahr,Jahresbruttomiete,ArtVermEinh,AnzVermEinh,MaklerTrf,LastUpdate,ENebenber,ENebenberVerdienst,EGewaess,EGewaessVolumen,Tarifauswahl,EBeweglicheSachen,EDiensthaftpflicht,EDiensthaftpflichtPartner,VorvertragGekuendigtDurch,AnzahlKinder,BeEntladeschaeden FROM Fib4Data_Vertrag_HP WHERE PoliceRef IN (" +
                    Ids.Concatenate(",") + ")";
                // The query asks for PoliceRef, not Vertraege, so the DTO Id comes from that
                // column.
                var table = Connection.Fill(sql);
                dtos = new VertragsDto[table.Rows.Count];
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    var row = table.Rows[i];
                    // Text columns use row[...].ToString(), and DBNull.ToString() returns an empty
                    // string, so NULL text becomes "" and not null. "Enebenber" and
                    // "THPferderasse" still find the columns selected as ENebenber and
                    // ThPferderasse, because DataRow name lookup falls back to a case-insensitive
                    // match. VorvertragGekuendigtDurch casts int? to VorKuendigung?: null stays
                    // null, and any integer is cast even if the enum defines no member for it.
                    var dto = new PHDto
                    {
                        Id = row.Get<decimal>("PoliceRef"),
                        PHID = row.Get<long>("PHID"),
                        HPSparte = row.Get<int>("HPSparte"),
                        MitPartner = row.Get<int?>("MitPartner"),
                        Anzahl = row.Get<int?>("Anzahl"),
                        LageTank = row.Get<int?>("LageTank"),
                        VolumenTank = row.Get<int?>("VolumenTank"),
                        Bootsart = row["Bootsart"].ToString(),
                        SegelFlaeche = row.Get<int?>("SegelFlaeche"),
                        MotorLeistung = row.Get<int?>("MotorLeistung"),
                        MotorkwPS = row["MotorkwPS"].ToString(),
                        Pauschal = row.Get<int?>("Pauschal"),
                        DeckPers = row.Get<int?>("DeckPers"),
                        DeckSach = row.Get<int?>("DeckSach"),
                        DeckVerm = row.Get<int?>("DeckVerm"),
                        DeckMiet = row.Get<int?>("DeckMiet"),
                        Selbstbehalt = row.Get<decimal?>("Selbstbehalt"),
                        Berechnungsvorgabe = row.Get<int?>("Berechnungsvorgabe"),
                        DurchgehendVV = row.Get<bool?>("DurchgehendVV"),
                        VorschaedenAnzahl = row.Get<int?>("VorschaedenAnzahl"),
                        VorschaedenHoehe = row.Get<decimal?>("VorschaedenHoehe"),
                        BesondEinschl = row.Get<int?>("BesondEinschl"),
                        THHunderasse = row.Get<decimal?>("THHunderasse"),
                        THMischlingsRasse = row.Get<decimal?>("THMischlingsRasse"),
                        THKampfhund = row.Get<int?>("THKampfhund"),
                        THAnzahlHunde = row.Get<int?>("THAnzahlHunde"),
                        THPferderasse = row.Get<decimal?>("THPferderasse"),
                        THAnzahlPferde = row.Get<int?>("THAnzahlPferde"),
                        THReitverein = row.Get<int?>("THReitverein"),
                        THKutsche = row.Get<int?>("THKutsche"),
                        THAuslandMonat = row.Get<int?>("THAuslandMonat"),
                        THLebensnummer = row["THLebensnummer"].ToString(),
                        THTiername = row["THTiername"].ToString(),
                        GewBaujahr = row.Get<int?>("GewBaujahr"),
                        Jahresbruttomiete = row.Get<decimal?>("Jahresbruttomiete"),
                        ArtVermEinh = row.Get<int?>("ArtVermEinh"),
                        AnzVermEinh = row.Get<int?>("AnzVermEinh"),
                        MaklerTrf = row.Get<int?>("MaklerTrf"),
                        LastUpdate = row.Get<DateTime?>("LastUpdate"),
                        ENebenber = row.Get<int?>("Enebenber"),
                        ENebenberVerdienst = row.Get<int?>("ENebenberVerdienst"),
                        EGewaess = row.Get<int?>("EGewaess"),
                        EGewaessVolumen = row.Get<int?>("EGewaessVolumen"),
                        Tarifauswahl = row["Tarifauswahl"].ToString(),
                        EBeweglicheSachen = row.Get<bool?>("EBeweglicheSachen"),
                        EDiensthaftpflicht = row.Get<bool?>("EDiensthaftpflicht"),
                        EDiensthaftpflichtPartner = row.Get<bool>("EDiensthaftpflichtPartner"),
                        VorvertragGekuendigtDurch = (VorKuendigung?)row.Get<int?>("VorvertragGekuendigtDurch"),
                        AnzahlKinder = row.Get<int?>("AnzahlKinder"),
                        BeEntladeschaeden = row.Get<bool?>("BeEntladeschaeden"),
                    };
                    // Stores the DTO through its base type VertragsDto.
                    dtos[i] = dto;
                }
            }
        }

        /// <summary>
        /// Reads the RS table into RSDto entries in the same way as GetPh: one query over Ids, one
        /// DTO per returned row, keyed by PoliceRef.
        /// </summary>
        private void GetRs()
        {
            {
                // Selects the RS columns for every id in Ids, including five pairs of Objekt
                // amount and label.
                var sql =
                    "SELECT PoliceRef, RSID,NichtSelbst,Verkehr,VerkPKW,VerkKrad,PrivBeruf,PrivVerk,PrivWohnGrund,WohnSelbst,WohnSelbstAnz,WohnVerm,WohnVermAnz,SBabs,SBquot,VSKaution,VSDeckung,Berechnungsvorgabe,DurchgehendVV,VorschaedenAnzahl,VorschaedenHoehe,ArtWohnungGeb,ArtOpfer,ErstberatungOhneSB,VSDeckUnb,Objekt1Betrag,Objekt1Bezeichnung,Objekt2Betrag,Objekt2Bezeichnung,Objekt3Betrag,Objekt3Bezeichnung,Objekt4Betrag,Objekt4Bezeichnung,Objekt5Betrag,Objekt5Bezeichnung,Tarifauswahl,Familienrechtsschutz,Internetrechtsschutz,Motorrechtsschutz,VWGerichtsschutz,Zielgruppe,VorvertragGekuendigtDurch,WuGObjektart FROM Fib4Data_Vertrag_RS WHERE PoliceRef IN (" +
                    Ids.Concatenate(",") + ")";
                // Fills a fresh table; the results of any earlier call are not used here.
                var table = Connection.Fill(sql);
                // Replaces dtos, so whatever an earlier GetMa or GetPh call left there is dropped.
                dtos = new VertragsDto[table.Rows.Count];
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    var row = table.Rows[i];
                    // Tarifauswahl is read here as decimal?, unlike the text form in GetPh. The
                    // ObjektNBezeichnung labels and Zielgruppe use ToString(), so NULL becomes "".
                    // The VorKuendigung cast follows the same rule as in GetPh.
                    var dto = new RSDto
                    {
                        Id = row.Get<decimal>("PoliceRef"),
                        RSID = row.Get<long>("RSID"),
                        NichtSelbst = row.Get<int?>("NichtSelbst"),
                        Verkehr = row.Get<int?>("Verkehr"),
                        VerkPKW = row.Get<int?>("VerkPKW"),
                        VerkKrad = row.Get<int?>("VerkKrad"),
                        PrivBeruf = row.Get<bool?>("PrivBeruf"),
                        PrivVerk = row.Get<bool?>("PrivVerk"),
                        PrivWohnGrund = row.Get<bool?>("PrivWohnGrund"),
                        WohnSelbst = row.Get<int?>("WohnSelbst"),
                        WohnSelbstAnz = row.Get<int?>("WohnSelbstAnz"),
                        WohnVerm = row.Get<int?>("WohnVerm"),
                        WohnVermAnz = row.Get<int?>("WohnVermAnz"),
                        SBabs = row.Get<decimal?>("SBabs"),
                        SBquot = row.Get<int?>("SBquot"),
                        VSKaution = row.Get<int?>("VSKaution"),
                        VSDeckung = row.Get<int?>("VSDeckung"),
                        Berechnungsvorgabe = row.Get<int?>("Berechnungsvorgabe"),
                        DurchgehendVV = row.Get<bool?>("DurchgehendVV"),
                        VorschaedenAnzahl = row.Get<int?>("VorschaedenAnzahl"),
                        VorschaedenHoehe = row.Get<decimal?>("VorschaedenHoehe"),
                        ArtWohnungGeb = row.Get<int?>("ArtWohnungGeb"),
                        ArtOpfer = row.Get<int?>("ArtOpfer"),
                        ErstberatungOhneSB = row.Get<int?>("ErstberatungOhneSB"),
                        VSDeckUnb = row.Get<bool?>("VSDeckUnb"),
                        Objekt1Betrag = row.Get<decimal?>("Objekt1Betrag"),
                        Objekt1Bezeichnung = row["Objekt1Bezeichnung"].ToString(),
                        Objekt2Betrag = row.Get<decimal?>("Objekt2Betrag"),
                        Objekt2Bezeichnung = row["Objekt2Bezeichnung"].ToString(),
                        Objekt3Betrag = row.Get<decimal?>("Objekt3Betrag"),
                        Objekt3Bezeichnung = row["Objekt3Bezeichnung"].ToString(),
                        Objekt4Betrag = row.Get<decimal?>("Objekt4Betrag"),
                        Objekt4Bezeichnung = row["Objekt4Bezeichnung"].ToString(),
                        Objekt5Betrag = row.Get<decimal?>("Objekt5Betrag"),
                        Objekt5Bezeichnung = row["Objekt5Bezeichnung"].ToString(),
                        Tarifauswahl = row.Get<decimal?>("Tarifauswahl"),
                        Familienrechtsschutz = row.Get<int?>("Familienrechtsschutz"),
                        Internetrechtsschutz = row.Get<int?>("Internetrechtsschutz"),
                        Motorrechtsschutz = row.Get<int?>("Motorrechtsschutz"),
                        VWGerichtsschutz = row.Get<int?>("VWGerichtsschutz"),
                        Zielgruppe = row["Zielgruppe"].ToString(),
                        VorvertragGekuendigtDurch = (VorKuendigung?)row.Get<int?>("VorvertragGekuendigtDurch"),
                        WuGObjektart = row.Get<int?>("WuGObjektart")
                    };
                    // Row i fills slot i, matching the array size set from the row count.
                    dtos[i] = dto;
                }
            }
        }
    }
}
