/*
 * Builds RVDto and KLVDto detail objects for the contract ids held in Ids and stores them in the
 * shared dtos array. Each loader runs one SQL query over all ids, replaces dtos with a new array
 * sized to the returned rows, and fills slot i from row i, so the order follows the query result
 * rather than Ids. Extra data is fetched in bulk before the row loop: GetRv loads every referenced
 * Risiken entry at once, and GetKlv loads all BAV rows into one DataView that is filtered per
 * contract. Funding-specific sub-objects are filled only when Foerderungsart matches.
 */
using BJ.Collections;
using BJ.DB;
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Alnolin.Agenta.DB;

/// <summary>
/// GetForDetails erstellt die "KLVDto" und "RVDto" Objekte für die Detailansicht.
/// Der Vertragservice ist für "VertragsDto" Objekte gedacht, und dementsprechend auch auf die
/// Anforderungen von "VertragsDto" Objekten optimiert.
/// Der DetailsCreator hilft durch erstellen der unterklassen, die für die Details gebraucht werden,
/// aus.
/// </summary>
public partial class VertragsService : DataService<VertragsDto>, IVertragsService
{

    private partial class DetailsCreator
    {
        /// <summary>
        /// Loads the RV detail rows for all ids in one query and rebuilds dtos from them, one RVDto
        /// per row.
        /// </summary>
        private void GetRv()
        {
            // NULLIF turns the stored marker -1 into NULL, so row.Get<decimal?> yields null for
            // BeguenstigtLeben, BeguenstigtTod and VP. For example, a stored -1 reads as null,
            // while 42 stays 42.
            string sql = $"SELECT VID, LVID," +
                    $"NULLIF(BeguenstigtLeben, -1) AS BeguenstigtLeben," +
                    $"NULLIF(BeguenstigtTod, -1) AS BeguenstigtTod," +
                    $"NULLIF(VP, -1) AS VP,Foerderungsart,BeitragBis,RenteBegin, BeginnZahlung,Dynamik,TodAnsparphase,Rentensteigerung,TodRentenbezug,Rentengarantiezeit,RentenDynamik, GarRente,VersSumme,GesRente,AblaufLst,RueckKauf,RueckKaufDatum,Witwenrente,Verwendungszweck,BUZ, VPRisiken, RiesterBerecht, RiesterBeitragsbetimmung, BUZ_Berechnungsvorgabe, BUZ_Ueberschuss, BUZ_Rentensteigerung, BUZ_Beitragsanteil, BUZ_Risikozeit, BUZ_Leistungszeit, BUZ_Risikozuschlag, BUZ_Risikozeit, BUZ_Beruf, BUZ_Gruppe, BUZ_DynHv, BUZ_Rente, Ueberschuss FROM Fib4Data_Vertrag_RV " +
                    $"WHERE VID IN ({Ids.Concatenate()})";
            DataTable table = Connection.Fill(sql);

            // Collects the risk references of all rows so they can be resolved with a single
            // service call instead of one call per contract.
            List<decimal> RisikenIDs =table.AsList<decimal>("VPRisiken");
            // Distinct removes repeated ids before the lookup, and the call blocks until the task
            // finishes because the loop below needs the finished list.
            List<Risiken> Risiken = Task.Run(() => RisikenService.Get(RisikenIDs.Distinct().ToArray())).GetAwaiter().GetResult();

            // Any earlier content of dtos is discarded; the array length equals the number of rows
            // the query returned.
            dtos = new VertragsDto[table.Rows.Count];
            for (int i = 0; i < table.Rows.Count; i++)
            {
                DataRow row = table.Rows[i];
                // Fills the common fields straight from the row; Foerderungsart, TodAnsparphase,
                // TodRentenbezug and RentenDynamik are stored as numbers and cast to their enum
                // types.
                RVDto dto = new()
                {
                    BUZAktiv = row.Get<bool>("BUZ"),
                    BUZ = ReadBuz(row),
                    Id = row.Get<decimal>("VID"),
                    LVID = (long)row["LVID"],
                    BeguenstigtLeben = row.Get<decimal?>("BeguenstigtLeben"),
                    BeguenstigtTod = row.Get<decimal?>("BeguenstigtTod"),
                    VP = row.Get<decimal?>("VP"),
                    Foerderungsart = (FrvRvDto.Foerderungsarten)row.Get<byte>("Foerderungsart"),
                    BeitragBis = row.Get<DateTime?>("BeitragBis"),
                    RenteBegin = row.Get<DateTime?>("RenteBegin"),
                    BeginnZahlung = row.Get<decimal>("BeginnZahlung"),
                    Dynamik = row.Get<decimal?>("Dynamik"),
                    TodAnsparphase = (FrvRvDto.LeistungenSparphase?)row.Get<int?>("TodAnsparphase"),
                    Rentensteigerung = row.Get<int?>("Rentensteigerung"),
                    TodRentenbezug = (FrvRvDto.LeistungenRente?)row.Get<byte?>("TodRentenbezug"),
                    Rentengarantiezeit = row.Get<int?>("Rentengarantiezeit"),
                    RentenDynamik = (FrvRvDto.Rentendynamiken)row.Get<byte>("RentenDynamik"),
                    GarRente = row.Get<decimal?>("GarRente"),
                    VersSumme = row.Get<decimal?>("VersSumme"),
                    GesRente = row.Get<decimal?>("GesRente"),
                    AblaufLst = row.Get<decimal?>("AblaufLst"),
                    RueckKauf = row.Get<decimal?>("RueckKauf"),
                    RueckKaufDatum = row.Get<DateTime?>("RueckKaufDatum"),
                    Witwenrente = row.Get<decimal?>("Witwenrente"),
                    Verwendungszweck = row["Verwendungszweck"].ToString(),
                    Ueberschussverwendung = row["Ueberschuss"].ToString()
                };
                // Only bAV and Riester contracts get a funding sub-object; every other kind leaves
                // both BAV and Riester unset.
                switch (dto.Foerderungsart)
                {
                    case FrvRvDto.Foerderungsarten.bAV:
                        // For bAV, the BAV data comes from GetBav, called once per bAV row with
                        // the contract id.
                        dto.BAV = GetBav(dto.Id);
                        break;
                    case FrvRvDto.Foerderungsarten.Riester:
                        // For Riester, the data is taken from columns already present in this row,
                        // so no extra query is needed.
                        dto.Riester = new()
                        {
                            Foerderungsberechtigt = (FrvRvDto.FoerderungRiester.Foerderungsberechtigungen)row.Get<byte>("RiesterBerecht"),
                            Beitragsbestimmung = row.Get<byte>("RiesterBeitragsbetimmung"),

                        };
                        break;
                }
                // A null or unknown risk id finds no match in the preloaded list, so VPRisiken
                // then stays null.
                decimal? VPRID = row.Get<decimal?>("VPRisiken");
                dto.VPRisiken = Risiken.FirstOrDefault(r => r.Id == VPRID);
                dtos[i] = dto;
            }

        }
        /// <summary>
        /// Loads the KLV detail rows for all ids and rebuilds dtos from them. BAV data is fetched
        /// in a separate query beforehand and matched per contract.
        /// </summary>
        private void GetKlv()
        {
            // The CASE maps the stored text of the implementation path to the numbers 1 to 6, and
            // any other text becomes NULL. BAV_VPRef is renamed to Vertraege so the per-contract
            // filter below can use that column name.
            string sqlBAV = $"Select BAV_VPRef AS Vertraege, CASE BAV_Durchfuehrungsweg WHEN " +
                $"'Pensionskasse 3.63' THEN 1 WHEN 'Direktversicherung 40b' THEN 2 WHEN 'Unterstützungskasse'" +
                $" " +
                $"THEN 3 WHEN 'Pensionsfonds 3.63' THEN 4 WHEN 'Direktzusage' THEN 5 WHEN " +
                $"'Direktversicherung 3.63' " +
                $"THEN 6 ELSE NULL END AS BAV_Durchfuehrungsweg, BAV.BAV_Finanzierungdurch, " +
                $"BAV.BAV_Hybridprodukt, BAV.BAV_Fondsname, BAV.BAV_Anspruch_AR, BAV.BAV_Anspruch_HR, " +
                $"BAV.BAV_Anspruch_BU, BAV.BAV_Anspruch_Kapital, BAV.BAV_gespaltenesBezugsrecht " +
                $"FROM " +
                $"BAV where BAV_VPRef IN ({Ids.Concatenate()})";
            // A single DataView holds the BAV rows of all requested contracts; its RowFilter is
            // reset for each contract in the loop.
            DataView bavView = Connection.Fill(sqlBAV).AsDataView();



            // The inner join with VersLV supplies LV_UZV_Summe as UZVSumme. Because it is an inner
            // join, any contract without a matching VersLV row is left out of the result and gets
            // no slot in dtos.
            string sql = $"SELECT Vertraege, LVID," +
                    $"NULLIF(BeguenstigtLeben, -1) AS BeguenstigtLeben," +
                    $"NULLIF(BeguenstigtTod, -1) AS BeguenstigtTod," +
                    $"NULLIF(VersPerson, -1) AS VersPerson,Foerderungsart,BeitragBis,RenteBegin,UZV,BeginnZahlung,Dynamik,VersSumme,GesRente,AblaufLst,RueckKauf,RueckKaufDatum,Verwendungszweck,BruttoBeitrag,TFSumme,lv.LV_UZV_Summe AS UZVSumme, RiesterBerecht, RiesterBeitragsbetimmung, RiesterAufbauphase, RiesterBeginnZahlung,BUZ, BUZ_Rente, BUZ_Befreiung, BUZ_Risikozuschlag, BUZ_Beitragsanteil, BUZ_Risikozeit, BUZ_Leistungszeit, Ueberschuss FROM Fib4Data_Vertrag_KLV v JOIN VersLV lv ON lv.LV_PoliceRef=v.Vertraege " +
                    $"WHERE v.Vertraege IN ({Ids.Concatenate()})";
            // As in GetRv, dtos is replaced by an array with one slot per returned row.
            DataTable table = Connection.Fill(sql);
            dtos = new VertragsDto[table.Rows.Count];
            for (int i = 0; i < table.Rows.Count; i++)
            {
                DataRow row = table.Rows[i];
                // Both sub-objects start out null and are only set in the matching switch case
                // below.
                KLVDto dto = new()
                {
                    BAV = null,
                    Riester = null,
                };
                dto.Id = row.Get<decimal>("Vertraege");
                dto.LVID = row.Get<long>("LVID");
                dto.BeguenstigtLeben = row.Get<decimal?>("BeguenstigtLeben");
                dto.BeguenstigtTod = row.Get<decimal?>("BeguenstigtTod");
                dto.VersPerson = row.Get<decimal?>("VersPerson");
                dto.BeitragBis = row.Get<DateTime?>("BeitragBis");
                dto.RenteBegin = row.Get<DateTime?>("RenteBegin");
                dto.BeginnZahlung = row.Get<decimal>("BeginnZahlung");
                dto.Dynamik = row.Get<decimal?>("Dynamik");
                dto.VersSumme = row.Get<decimal?>("VersSumme");
                dto.GesRente = row.Get<decimal?>("GesRente");
                dto.AblaufLst = row.Get<decimal?>("AblaufLst");
                dto.RueckKauf = row.Get<decimal?>("RueckKauf");
                dto.Ueberschuss = row.Get<string?>("Ueberschuss");
                dto.RueckKaufDatum = row.Get<DateTime?>("RueckKaufDatum");
                dto.Verwendungszweck = row["Verwendungszweck"].ToString();
                dto.BruttoBeitrag = row.Get<decimal?>("BruttoBeitrag");
                dto.TFSumme = row.Get<decimal?>("TFSumme");
                dto.UZV = row.Get<bool?>("UZV");
                dto.UZVSumme = row.Get<decimal?>("UZVSumme");
                // Foerderungsart is nullable here, so a NULL column matches no case and both
                // sub-objects stay null.
                dto.Foerderungsart = (KLVDto.Foerderungsarten?)row.Get<byte?>("Foerderungsart");
                switch (dto.Foerderungsart)
                {
                    case KLVDto.Foerderungsarten.bAV:
                        // Narrows the preloaded BAV rows to the current contract id.
                        bavView.RowFilter = $"Vertraege = {dto.Id}";
                        // BAV is filled only when exactly one BAV row matches; with zero or
                        // several matches it stays null.
                        if (bavView.Count == 1)
                        {
                            DataRow bavRow = bavView[0].Row;
                            dto.BAV = new()
                            {
                                Finanzierungdurch = bavRow.Get<string>("BAV_Finanzierungdurch"),
                                Durchfuehrungsweg = bavRow.Get<KLVDto.FoerderungBAV.Durchfuehrungswege?>("BAV_Durchfuehrungsweg"),
                            };
                            // Only for Direktzusage are the four claim amounts read; for other
                            // paths they stay at their defaults.
                            if (dto.BAV.Durchfuehrungsweg == KLVDto.FoerderungBAV.Durchfuehrungswege.Direktzusage)
                            {
                                // direktzusage -> Anspruch Felder holen.
                                dto.BAV.Anspruch_AR = bavRow.Get<decimal?>("BAV_Anspruch_AR");
                                dto.BAV.Anspruch_BU = bavRow.Get<decimal?>("BAV_Anspruch_BU");
                                dto.BAV.Anspruch_HR = bavRow.Get<decimal?>("BAV_Anspruch_HR");
                                dto.BAV.Anspruch_Kapital = bavRow.Get<decimal?>("BAV_Anspruch_Kapital");
                            }
                            // A null Durchfuehrungsweg passes all four inequality checks, so
                            // GespaltenesBezugsrecht is read in that case too.
                            if (dto.BAV.Durchfuehrungsweg != KLVDto.FoerderungBAV.Durchfuehrungswege.Direktzusage
                                && dto.BAV.Durchfuehrungsweg != KLVDto.FoerderungBAV.Durchfuehrungswege.Unterstuetzungskasse
                                && dto.BAV.Durchfuehrungsweg != KLVDto.FoerderungBAV.Durchfuehrungswege.Pensionskasse
                                && dto.BAV.Durchfuehrungsweg != KLVDto.FoerderungBAV.Durchfuehrungswege.DirektVers)
                            {
                                // bei Direktzusage, USK, PK, Direktversicherung 40b gibt es kein gespaltenes Bezugsrecht.
                                dto.BAV.GespaltenesBezugsrecht = bavRow.Get<bool?>("BAV_gespaltenesBezugsrecht");
                            }
                            // This check does not exclude Direktzusage. For example, a
                            // Direktzusage contract gets its claim amounts and fund fields, but no
                            // GespaltenesBezugsrecht.
                            if (dto.BAV.Durchfuehrungsweg != KLVDto.FoerderungBAV.Durchfuehrungswege.Unterstuetzungskasse
                                && dto.BAV.Durchfuehrungsweg != KLVDto.FoerderungBAV.Durchfuehrungswege.Pensionskasse
                                && dto.BAV.Durchfuehrungsweg != KLVDto.FoerderungBAV.Durchfuehrungswege.DirektVers)
                            {
                                // bei USK, PK, Direktversicherung 40b gibt es keinen Fonds, Hybridprodukt.
                                dto.BAV.Fondsname = bavRow.Get<string>("BAV_Fondsname");
                                dto.BAV.Hybridprodukt = bavRow.Get<bool?>("BAV_Hybridprodukt");
                            }
                        }
                        break;
                    case KLVDto.Foerderungsarten.Riester:
                        // All four Riester fields are nullable and are read as stored, without the
                        // enum cast that GetRv applies.
                        dto.Riester = new()
                        {
                            Foerderungsberechtigt = row.Get<byte?>("RiesterBerecht"),
                            Beitragsbestimmung = row.Get<byte?>("RiesterBeitragsbetimmung"),
                            Aufbauphase = row.Get<bool?>("RiesterAufbauphase"),
                            BeginnZahlung = row.Get<decimal?>("RiesterBeginnZahlung")
                        };
                        break;
                }
                // The BUZ detail fields are read only when BUZ is true; when it is false or null,
                // they keep their defaults.
                dto.BUZ = row.Get<bool?>("BUZ");
                if (dto.BUZ == true)
                {
                    dto.BUZ_Befreiung = row.Get<bool?>("BUZ_Befreiung");
                    dto.BUZ_Beitragsanteil = row.Get<decimal?>("BUZ_Beitragsanteil");
                    dto.BUZ_Leistungszeit = row.Get<DateTime?>("BUZ_Leistungszeit");
                    dto.BUZ_Rente = row.Get<decimal?>("BUZ_Rente");
                    dto.BUZ_Risikozeit = row.Get<DateTime?>("BUZ_Risikozeit");
                    dto.BUZ_Risikozuschlag = row.Get<int?>("BUZ_Risikozuschlag");
                }
                // Slot i matches row i of the query result.
                dtos[i] = dto;
            }


        }


    }
}
