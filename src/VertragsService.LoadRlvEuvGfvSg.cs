/*
 * Loads contract details for the ids in Ids from four database views, one method per contract
 * kind, and turns each row into a typed DTO stored in the shared dtos array. Each method builds
 * one query with an IN list and fills a table through Connection. It collects the risk ids
 * referenced by the rows, fetches them all in a single RisikenService call, then walks the rows in
 * order, building each DTO and attaching the matching risk objects by id. Every method assigns a
 * new array to this.dtos, so the method called last decides what dtos holds. GetGfv also merges
 * positions from GetFLVZusaetze, keyed by contract id.
 */
using BJ;
using BJ.DB;
using BJ.Collections;
using Microsoft.Extensions.Options;
using System.Runtime.InteropServices;
using Alnolin.Agenta.Vertrag;
using static Alnolin.Agenta.Shared.BUZ;
using static Alnolin.Agenta.Vertrag.GFVDto;
using Microsoft.Data.SqlClient;
using Alnolin.Agenta.Shared;
using System.Numerics;
using System.Text.Encodings.Web;

namespace Alnolin.Agenta.DB
{
	public partial class VertragsService : DataService<VertragsDto>, IVertragsService
    {
        private partial class DetailsCreator
        {
            private void GetRlv()
            {
                // NULLIF turns -1 in the person-reference columns into NULL, so the later
                // row.Get<decimal?> calls yield null instead of -1 for those references.
                String sql = "SELECT Vertraege, LVID,AnzahlKinder,Ueberschuss,TFVerlauf,GarRente,RentenDynamik,VersSumme,BruttoBeitrag,NULLIF(BeguenstigtLeben, -1) AS BeguenstigtLeben,NULLIF(BeguenstigtTod, -1) AS BeguenstigtTod,NULLIF(VP, -1) AS VP,Foerderungsart,BeitragBis,RenteBegin,BeginnZahlung,Dynamik,Rendite,GesRente,AblaufLst,RueckKauf,RueckKaufDatum,Verwendungszweck,BUZ,TFSumme,FondsTyp,FondsName,BUZ_Berechnungsvorgabe, BUZ_Ueberschuss, BUZ_Rentensteigerung, BUZ_Beitragsanteil, BUZ_Risikozeit, BUZ_Leistungszeit, BUZ_Risikozuschlag, BUZ_BF_Vers, BUZ_Beruf, BUZ_Gruppe, VPRisiken, NULLIF(VN2, -1) AS VN2, NULLIF(VP2, -1) AS VP2, VP2Risiken, NULLIF(BeguenstigtTod2, -1) AS BeguenstigtTod2, VerbLeben, VerssummeDD, BUZ_Rente, BUZ_DynHv FROM Fib4Data_Vertrag_RLV WHERE Vertraege IN (" + Ids.Concatenate(",") + ")";
                var dt = this.Connection.Fill(sql);

                // Both risk-id columns are gathered because a row can reference a risk for its
                // main person and another for its second person, and all of them go into one
                // service request.
                List<decimal> VPRIDs = dt.AsList<decimal>("VPRisiken");
                List<decimal> VP2RIDs = dt.AsList<decimal>("VP2Risiken");
                // The combined size is known in advance, so the merged list is allocated once with
                // exactly this capacity.
                int count = VPRIDs.Count + VP2RIDs.Count;

                List<decimal> RisikenIDs = new List<decimal>(count);
                // SetCount makes the list report count elements; without it AsSpan would return an
                // empty span, and the Slice calls below would throw for any non-zero length.
                CollectionsMarshal.SetCount(RisikenIDs, count);

                // pos is the write offset into the merged span. For example, with 3 VP ids and 2
                // VP2 ids, the first copy fills slots 0 to 2 and moves pos to 3, the second fills
                // slots 3 and 4, and pos ends at 5, equal to count.
                Span<decimal> RIDsSpan = CollectionsMarshal.AsSpan(RisikenIDs);
                int pos = 0;

                // AsSpan views the list's own backing array, so neither source list may change
                // size while its span is in use.
                var VPRIDsSpan = CollectionsMarshal.AsSpan(VPRIDs);
                VPRIDsSpan.CopyTo(RIDsSpan.Slice(pos, VPRIDsSpan.Length));
                pos += VPRIDsSpan.Length;

                var VP2RIDsSpan = CollectionsMarshal.AsSpan(VP2RIDs);
                VP2RIDsSpan.CopyTo(RIDsSpan.Slice(pos, VP2RIDsSpan.Length));
                pos += VP2RIDsSpan.Length;

                // Distinct removes ids shared by several rows, or by both persons of one row, so
                // each risk is requested once. GetAwaiter().GetResult() blocks until the
                // thread-pool call finishes, which keeps this method synchronous.
                var Risiken = Task
                    .Run(() => RisikenService.Get(RisikenIDs.Distinct().ToArray()))
                    .GetAwaiter()
                    .GetResult();

                // Index i of dtos matches the row order of the result, not the order of Ids. An id
                // with no row gets no entry, so the array can be shorter than Ids.
                this.dtos = new VertragsDto[dt.Rows.Count];

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var row = dt.Rows[i];

                    // Columns read with ToString become an empty string, not null, when the
                    // database value is NULL, because DBNull.ToString() returns String.Empty.
                    Alnolin.Agenta.Vertrag.RLVDto dto = new Alnolin.Agenta.Vertrag.RLVDto()
                    {
                        Id = row.Get<decimal>("Vertraege"),
                        LVID = row.Get<long>("LVID"),
                        BeguenstigtLeben = row.Get<decimal?>("BeguenstigtLeben"),
                        BeguenstigtTod = row.Get<decimal?>("BeguenstigtTod"),
                        VP = row.Get<decimal?>("VP"),
                        Foerderungsart = row["Foerderungsart"].ToString(),
                        BeitragBis = row.Get<DateTime?>("BeitragBis"),
                        RenteBegin = row.Get<DateTime?>("RenteBegin"),
                        BeginnZahlung = row.Get<decimal>("BeginnZahlung"),
                        Dynamik = row.Get<decimal?>("Dynamik"),
                        Rendite = row.Get<decimal?>("Rendite"),
                        GesRente = row.Get<decimal?>("GesRente"),
                        AblaufLst = row.Get<decimal?>("AblaufLst"),
                        RueckKauf = row.Get<decimal?>("RueckKauf"),
                        BruttoBeitrag = row.Get<decimal?>("BruttoBeitrag"),

                        RueckKaufDatum = row.Get<DateTime?>("RueckKaufDatum"),
                        Verwendungszweck = row["Verwendungszweck"].ToString(),
                        TFSumme = row.Get<decimal?>("TFSumme"),
                        FondsName = row["FondsName"].ToString(),
                        FondsTyp = row["FondsTyp"].ToString(),
                        GarRente = row.Get<decimal?>("GarRente"),
                        VersSumme = row.Get<decimal?>("VersSumme"),
                        RentenDynamik = row.Get<decimal?>("RentenDynamik"),
                        TFVerlauf = row["TFVerlauf"].ToString(),
                        Ueberschuss = row["Ueberschuss"].ToString(),
                        AnzahlKinder = row.Get<int?>("AnzahlKinder"),
                        VerssummeDD = row.Get<decimal?>("VerssummeDD"),

                        BUZ = null
                    };

                    // BUZ stays null unless the BUZ flag column is true; in that case every BUZ_
                    // column of the row is ignored.
                    if (row.Get<bool>("BUZ"))
                    {
                        dto.BUZ = new Alnolin.Agenta.Shared.BUZ()
                        {
                            Berechnungsvorgabe = row.Get<BUZBerechnungsvorgabe?>("BUZ_Berechnungsvorgabe"),
                            Ueberschuss = row.Get<BUZUeberschuss?>("BUZ_Ueberschuss"),
                            Rentensteigerung = row.Get<int?>("BUZ_Rentensteigerung"),
                            Beitragsanteil = row.Get<decimal?>("BUZ_Beitragsanteil"),
                            Risikozeit = row.Get<DateTime?>("BUZ_Risikozeit"),
                            Leistungszeit = row.Get<DateTime?>("BUZ_Leistungszeit"),
                            Risikozuschlag = row.Get<int?>("BUZ_Risikozuschlag"),
                            Beruf = row.Get<string>("BUZ_Beruf"),
                            Gruppe = row.Get<string>("BUZ_Gruppe"),
                            Rente = row.Get<decimal?>("BUZ_Rente"),
                            DynHv = row.Get<bool?>("BUZ_DynHv")
                        };
                    }

                    // The risk is matched by Id in the prefetched list. A null or unknown
                    // VPRisiken id leaves VPRisiken null, and each row does a linear scan over
                    // Risiken.
                    decimal? VPRID = row.Get<decimal?>("VPRisiken");
                    dto.VPRisiken = Risiken.FirstOrDefault(r => r.Id == VPRID);


                    // The second person's data is attached only when VerbLeben is true. Its risk
                    // is then set on VerbundeneLeben rather than on the DTO itself. Its risk id
                    // was still prefetched above whatever the flag says.
                    if (row.Get<bool>("VerbLeben"))
                    {
                        dto.VerbundeneLeben = new Alnolin.Agenta.Shared.VerbundeneLeben()
                        {
                            VN = row.Get<decimal?>("VN2"),
                            VP = row.Get<decimal?>("VP2"),
                            BeguenstigtTod = row.Get<decimal?>("BeguenstigtTod2")
                        };

                        decimal? VP2RID = row.Get<decimal?>("VP2Risiken");
                        dto.VerbundeneLeben.VPRisiken = Risiken.FirstOrDefault(r => r.Id == VP2RID);
                    }

                    dtos[i] = dto;

                }
            }

            /// <summary>
            /// Builds EUVDto objects with the same query, prefetch and per-row steps as GetRlv, but
            /// with a single risk column and no optional sub-objects.
            /// </summary>
            private void GetEuv()
            {

                String sql = "SELECT Vertraege, LVID,NULLIF(Versperson, -1) AS Versperson,BeitragBis,Dynamik,BruttoBeitrag,Ueberschuss,Tarifart,BUZLst, BUZRente,BUZRisiko,BUZGruppe,BUZBeruf,Rentensteigerung, VPRisiken FROM Fib4Data_Vertrag_EUV WHERE Vertraege IN (" + Ids.Concatenate(",") + ")";
                var dt = this.Connection.Fill(sql);
                // Only VPRisiken is collected here, so the prefetch holds exactly the risks that
                // the rows below can look up.
                List<decimal> RisikenIDs = dt.AsList<decimal>("VPRisiken", false);
                var Risiken = Task
                    .Run(() => RisikenService.Get(RisikenIDs.Distinct().ToArray()))
                    .GetAwaiter()
                    .GetResult();

                this.dtos = new VertragsDto[dt.Rows.Count];

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var row = dt.Rows[i];

                    Alnolin.Agenta.Vertrag.EUVDto dto = new Alnolin.Agenta.Vertrag.EUVDto()
                    {
                        Id = row.Get<decimal>("Vertraege"),
                        LVID = row.Get<int>("LVID"),
                        Versperson = row.Get<decimal?>("Versperson"),
                        BeitragBis = row.Get<DateTime?>("BeitragBis"),
                        Dynamik = row.Get<decimal?>("Dynamik"),
                        BruttoBeitrag = row.Get<decimal?>("BruttoBeitrag"),
                        Ueberschuss = row.fs("Ueberschuss"),
                        Tarifart = row.Get<int?>("Tarifart"),
                        BUZLst = row.Get<DateTime?>("BUZLst"),
                        BUZRente = row.Get<decimal?>("BUZRente"),
                        BUZRisiko = row.Get<decimal?>("BUZRisiko"),
                        BUZGruppe = row["BUZGruppe"].ToString(),
                        BUZBeruf = row["BUZBeruf"].ToString(),
                        Rentensteigerung = row.Get<int?>("Rentensteigerung")
                    };

                    // As in GetRlv, a missing or unmatched risk id leaves VPRisiken null.
                    decimal? VPRID = row.Get<decimal?>("VPRisiken");
                    dto.VPRisiken = Risiken.FirstOrDefault(r => r.Id == VPRID);

                    dtos[i] = dto;

                }
            }

            /// <summary>
            /// Builds GFVDto objects and adds the positions of each contract on top of the usual
            /// query and risk prefetch.
            /// </summary>
            private void GetGfv()
            {

                // Positions are loaded before the main query and keyed by contract id, so each row
                // can find its own with a dictionary lookup.
                var Positionen = GetFLVZusaetze(this.Ids);

                // PoliceRef is aliased to Vertraege, so the row is read with the same column name
                // as in the other methods, and the IN filter is applied to PoliceRef.
                String sql = "SELECT PoliceRef AS Vertraege, LVID,NULLIF(VP, -1) AS VP,BeitragBis,Dynamik,BruttoBeitrag,Ueberschuss,BUZLst, BUZRente,BUZRisiko,BUZGruppe,BUZBeruf,Rentensteigerung, VPRisiken, Rendite, FondsTyp, Investmentguthaben, InvestmentguthabenVom, Anlagekonzept FROM Fib4Data_Vertrag_GFV WHERE PoliceRef IN (" + Ids.Concatenate(",") + ")";
                var dt = this.Connection.Fill(sql);
                List<decimal> RisikenIDs = dt.AsList<decimal>("VPRisiken", false);

                var Risiken = Task
                    .Run(() => RisikenService.Get(RisikenIDs.Distinct().ToArray()))
                    .GetAwaiter()
                    .GetResult();

                this.dtos = new VertragsDto[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var row = dt.Rows[i];

                    Alnolin.Agenta.Vertrag.GFVDto dto = new Alnolin.Agenta.Vertrag.GFVDto()
                    {
                        Id = row.Get<decimal>("Vertraege"),
                        LVID = row.Get<int>("LVID"),
                        VP = row.Get<decimal?>("VP"),
                        BeitragBis = row.Get<DateTime?>("BeitragBis"),
                        LeistungBis = row.Get<DateTime?>("BUZLst"),
                        Dynamik = row.Get<decimal?>("Dynamik"),
                        BruttoBeitrag = row.Get<decimal?>("BruttoBeitrag"),
                        Ueberschussverwendung = row.Get("Ueberschuss"),
                        Rente = row.Get<decimal?>("BUZRente"),
                        Risikozuschlag = row.Get<decimal?>("BUZRisiko"),
                        Risikogruppe = row["BUZGruppe"].ToString(),
                        Beruf = row["BUZBeruf"].ToString(),
                        Rendite = row.Get<decimal?>("Rendite"),
                        FondsTyp = row.Get("FondsTyp"),
                        Investmentguthaben = row.Get<decimal?>("Investmentguthaben"),
                        InvestmentguthabenVom = row.Get<DateTime?>("InvestmentguthabenVom"),
                        Anlagekonzept = row.Get<Anlagekonzepte?>("Anlagekonzept"),
                        Rentensteigerung = row.Get<int?>("Rentensteigerung")
                    };

                    // Contracts without an entry in Positionen keep whatever value Positionen has
                    // after the initializer.
                    if (Positionen.ContainsKey(dto.Id)) { dto.Positionen = Positionen[dto.Id]; }

                    decimal? VPRID = row.Get<decimal?>("VPRisiken");
                    // The risk is found with the same id match as in the other methods, so a null
                    // or unknown id leaves VPRisiken null.
                    dto.VPRisiken = Risiken.FirstOrDefault(r => r.Id == VPRID);

                    dtos[i] = dto;

                }
            }

            /// <summary>
            /// Builds SGDto objects. Like GetRlv, it has an optional BUZ block and an optional
            /// second person, but it reads the first person's risk from VP1Risiken.
            /// </summary>
            private void GetSg()
            {
                // VID is aliased to Vertraege, and the person columns VP1, VP2, VN2 and the
                // beneficiary columns get the same NULLIF(-1) treatment as in GetRlv.
                String sql = "SELECT VID AS Vertraege, LVID,NULLIF(VP1, -1) AS VP1,NULLIF(BeguenstigtLeben, -1) AS BeguenstigtLeben,NULLIF(BeguenstigtTod, -1) AS BeguenstigtTod,BeitragBis,Dynamik,GarRente,TFVerlauf, AnzahlKinder,VerbLeben,RentenDynamik,VersSumme,BruttoBeitrag,BUZ,Ueberschuss,UZV, NULLIF(VN2, -1) AS VN2, NULLIF(VP2, -1) AS VP2, NULLIF(BeguenstigtTod2, -1) AS BeguenstigtTod2, VP2Risiken, VP1Risiken, BUZ_Berechnungsvorgabe, UZV_Summe, BUZ_Ueberschuss, BUZ_Rentensteigerung, BUZ_Beitragsanteil, BUZ_Risikozeit, BUZ_Leistungszeit, BUZ_Risikozuschlag, BUZ_Beruf, BUZ_Gruppe, BUZ_DynHv, BUZ_Rente FROM Fib4Data_Vertrag_SG WHERE VID IN (" + Ids.Concatenate(",") + ")";
                var dt = this.Connection.Fill(sql);
                // The two risk-id columns are merged with AddRange instead of the span copy in
                // GetRlv; Distinct below still removes duplicates across both.
                List<decimal> RisikenIDs = new List<decimal>();
                RisikenIDs.AddRange(dt.AsList<decimal>("VP1Risiken"));
                RisikenIDs.AddRange(dt.AsList<decimal>("VP2Risiken"));
                var Risiken = Task
                    .Run(() => RisikenService.Get(RisikenIDs.Distinct().ToArray()))
                    .GetAwaiter()
                    .GetResult();

                // Like the other methods, this one assigns a new array to this.dtos sized to the
                // rows returned.
                this.dtos = new VertragsDto[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var row = dt.Rows[i];

                    Alnolin.Agenta.Vertrag.SGDto dto = new Alnolin.Agenta.Vertrag.SGDto()
                    {
                        Id = row.Get<decimal>("Vertraege"),
                        LVID = row.Get<int>("LVID"),
                        VP1 = row.Get<decimal?>("VP1"),
                        BeguenstigtLeben = row.Get<decimal?>("BeguenstigtLeben"),
                        BeguenstigtTod = row.Get<decimal?>("BeguenstigtTod"),
                        BeitragBis = row.Get<DateTime?>("BeitragBis"),
                        Dynamik = row.Get<decimal?>("Dynamik"),
                        GarRente = row.Get<decimal?>("GarRente"),
                        TFVerlauf = row["TFVerlauf"].ToString(),
                        AnzahlKinder = row.Get<int?>("AnzahlKinder"),
                        RentenDynamik = row.Get<int?>("RentenDynamik"),
                        VersSumme = row.Get<decimal?>("VersSumme"),
                        BruttoBeitrag = row.Get<decimal?>("BruttoBeitrag"),
                        Ueberschuss = row.Get("Ueberschuss"),
                        UZV = row.Get<bool?>("UZV"),
                        UZV_Summe = row.Get<decimal?>("UZV_Summe"),

                        BUZ = null
                    };
                    // Only a true BUZ flag leads to a BUZ object; otherwise BUZ stays null, as set
                    // in the initializer.
                    if (row.Get<bool>("BUZ"))
                    {
                        dto.BUZ = new Alnolin.Agenta.Shared.BUZ()
                        {
                            Berechnungsvorgabe = row.Get<BUZBerechnungsvorgabe?>("BUZ_Berechnungsvorgabe"),
                            Ueberschuss = row.Get<BUZUeberschuss?>("BUZ_Ueberschuss"),
                            Rentensteigerung = row.Get<int?>("BUZ_Rentensteigerung"),
                            Beitragsanteil = row.Get<decimal?>("BUZ_Beitragsanteil"),
                            Risikozeit = row.Get<DateTime?>("BUZ_Risikozeit"),
                            Leistungszeit = row.Get<DateTime?>("BUZ_Leistungszeit"),
                            Risikozuschlag = row.Get<int?>("BUZ_Risikozuschlag"),
                            Beruf = row.Get<string>("BUZ_Beruf"),
                            Gruppe = row.Get<string>("BUZ_Gruppe"),
                            Rente = row.Get<decimal?>("BUZ_Rente"),
                            DynHv = row.Get<bool?>("BUZ_DynHv")
                        };
                    }

                    decimal? VP1RID = row.Get<decimal?>("VP1Risiken");
                    // The first person's risk goes into VP1Risiken; a null or unmatched id leaves
                    // it null.
                    dto.VP1Risiken = Risiken.FirstOrDefault(r => r.Id == VP1RID);

                    // As in GetRlv, the second person and its risk are attached only when
                    // VerbLeben is true.
                    if (row.Get<bool>("VerbLeben"))
                    {
                        dto.VerbundeneLeben = new Alnolin.Agenta.Shared.VerbundeneLeben()
                        {
                            VN = row.Get<decimal?>("VN2"),
                            VP = row.Get<decimal?>("VP2"),
                            BeguenstigtTod = row.Get<decimal?>("BeguenstigtTod2")
                        };

                        decimal? VP2RID = row.Get<decimal?>("VP2Risiken");
                        dto.VerbundeneLeben.VPRisiken = Risiken.FirstOrDefault(r => r.Id == VP2RID);
                    }

                    // Each slot of dtos is filled exactly once, in row order, so every entry is
                    // non-null when the loop ends.
                    dtos[i] = dto;

                }
            }
        }
    }
}
