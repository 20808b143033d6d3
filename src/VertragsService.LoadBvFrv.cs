/*
 * Builds contract detail DTOs for two contract kinds and stores them in dtos, one per returned
 * row, in row order. GetBv and GetFrv each query a per-kind table for every id in Ids. Each loads
 * the referenced risk records in one batched call, then maps each row to a DTO and attaches its
 * risk. GetFrv also reads a BUZ block through ReadBuz, loads fund additions through GetFLVZusaetze
 * keyed by contract id, and calls GetBav for each BAV-funded contract. Both methods replace dtos,
 * so their results are not merged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using BJ.Collections;
using BJ.DB;
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.DB
{
	public partial class VertragsService : DataService<Vertrag.VertragsDto>, IVertragsService
	{
        private partial class DetailsCreator
        {
            private void GetBv()
            {
                // The ids are joined with commas into the IN list, so one query returns the rows
                // for all requested contracts.
                string query = $"SELECT Vertraege, LVID,Tarifart,BeitragBis,BUZLst,Dynamik,Bruttobeitrag,Ueberschuss,Rentensteigerung,BUZRente, BUZBeruf,BUZGruppe,BUZRisiko, VP, VPID, VPRisiken, BruttoBeitrag FROM Fib4Data_Vertrag_BV WHERE Vertraege IN ({Ids.Concatenate(",")})";

                DataTable table = Connection.Fill(query);

                // The risk ids are collected from every row before the loop so they can be fetched
                // in a single call rather than one per contract.
                List<decimal> RisikenIDs = table.AsList<decimal>("VPRisiken", false);
                // Distinct ensures each risk id is requested once even when many contracts share
                // it. The async service call runs on the thread pool, and this method blocks until
                // the list is available.
                List<Alnolin.Agenta.Shared.Risiken> Risiken = Task.Run(() => RisikenService.Get(RisikenIDs.Distinct().ToArray())).GetAwaiter().GetResult();

                // The array is sized by returned rows, not by Ids. An id with no row simply has no
                // DTO, and slot i always matches table row i.
                this.dtos = new Vertrag.VertragsDto[table.Rows.Count];

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow r = table.Rows[i];

                    // LVID is unboxed directly, so the column must hold a long; a DBNull there
                    // throws. The ToString columns turn DBNull into an empty string rather than
                    // null.
                    var dto = new Vertrag.BVDto()
                    {
                        Id = r.Get<decimal>("Vertraege"),
                        LVID = (long)r["LVID"],
                        Tarifart = r.Get<int?>("Tarifart"),
                        BeitragBis = r.Get<DateTime?>("BeitragBis"),
                        BUZLst = r.Get<DateTime?>("BUZLst"),
                        Dynamik = r.Get<decimal?>("Dynamik"),
                        Ueberschuss = r.fs("Ueberschuss"),
                        Rentensteigerung = r.Get<int?>("Rentensteigerung"),
                        BUZRente = r.Get<decimal?>("BUZRente"),
                        BUZBeruf = r["BUZBeruf"].ToString(),
                        BUZGruppe = r["BUZGruppe"].ToString(),
                        BUZRisiko = r.Get<int?>("BUZRisiko"),
                        VP = r["VP"].ToString(),
                        VPID = r.Get<decimal>("VPID"),
                        BruttoBeitrag = r.Get<decimal?>("BruttoBeitrag"),
                    };

                    decimal? VPRID = r.Get<decimal?>("VPRisiken");
                    // FirstOrDefault scans the whole batch for each row. An id not among the
                    // loaded risks leaves VPRisiken null.
                    dto.VPRisiken = Risiken.FirstOrDefault(r => r.Id == VPRID);

                    this.dtos[i] = dto;
                }
            }

            /// <summary>
            /// Returns null when the row carries no BUZ data, otherwise a BUZ built from the BUZ_
            /// columns.
            /// </summary>
            private static Alnolin.Agenta.Shared.BUZ ReadBuz(DataRow r)
            {
                string[] Columns = new string[] { "BUZ_Berechnungsvorgabe", "BUZ_Ueberschuss", "BUZ_Rentensteigerung", "BUZ_Beitragsanteil", "BUZ_Risikozeit", "BUZ_Leistungszeit", "BUZ_Risikozuschlag", "BUZ_Beruf", "BUZ_Gruppe", "BUZ_Rente", "BUZ_DynHv" };

                // A BUZ object is built if the flag is set or any listed column has content. For
                // example, with BUZ false and BUZ_Rente = 0, the 0 is not DBNull, so a BUZ is
                // returned. A non-null false in BUZ_DynHv also counts as content.
                if (!r.Get<bool>("BUZ") && Columns.All(f => r[f] is DBNull || r[f] is string d && d.Length == 0))
                {
                    return null;
                }

                return new Alnolin.Agenta.Shared.BUZ()
                {
                    Berechnungsvorgabe = r.Get<int?>("BUZ_Berechnungsvorgabe") is int b ? (Alnolin.Agenta.Shared.BUZ.BUZBerechnungsvorgabe?)b : null,
                    Ueberschuss = r.Get<int?>("BUZ_Ueberschuss") is int u ? (Alnolin.Agenta.Shared.BUZ.BUZUeberschuss?)u : null,
                    Rentensteigerung = r.Get<int?>("BUZ_Rentensteigerung"),
                    Beitragsanteil = r.Get<decimal?>("BUZ_Beitragsanteil"),
                    Risikozeit = r.Get<DateTime?>("BUZ_Risikozeit"),
                    Leistungszeit = r.Get<DateTime?>("BUZ_Leistungszeit"),
                    Risikozuschlag = r.Get<int?>("BUZ_Risikozuschlag"),
                    Beruf = r.Get<string>("BUZ_Beruf"),
                    Gruppe = r.Get<string>("BUZ_Gruppe"),
                    Rente = r.Get<decimal?>("BUZ_Rente"),
                    DynHv = r.Get<bool?>("BUZ_DynHv")
                };
            }

            private void GetFrv()
            {
                // The fund additions are loaded once for all ids and then looked up per contract
                // inside the loop.
                Dictionary<decimal, List<Alnolin.Agenta.Shared.FLVZusaetze>> ZusaetzeFonds = GetFLVZusaetze(Ids);

                // NULLIF maps the stored -1 for BeguenstigtLeben, BeguenstigtTod and VP to NULL,
                // so those fields read as null instead of -1. The BUZ_ columns are selected here
                // because ReadBuz reads them from the same row.
                string query = $"SELECT VID AS Vertraege, LVID,NULLIF(BeguenstigtLeben, -1) AS BeguenstigtLeben,NULLIF(BeguenstigtTod, -1) AS BeguenstigtTod,NULLIF(VP, -1) AS VP,Foerderungsart,BeitragBis,RenteBegin, BeginnZahlung,Dynamik,Anlagekonzept,Rendite,TodAnsparphase,Rentensteigerung,TodRentenbezug,Rentengarantiezeit,RentenDynamik,Rentenbezugsmodell, GarRente,VersSumme,GesRente,AblaufLst,RueckKauf,RueckKaufDatum,Witwenrente,Verwendungszweck,BUZ, VPRisiken, RiesterBerecht, RiesterBeitragsbetimmung, BUZ_Berechnungsvorgabe, BUZ_Ueberschuss, BUZ_Rentensteigerung, BUZ_Beitragsanteil, BUZ_Risikozeit, BUZ_Leistungszeit, BUZ_Risikozuschlag, BUZ_Risikozeit, BUZ_Beruf, BUZ_Gruppe, BUZ_DynHv, BUZ_Rente FROM Fib4Data_Vertrag_FRV WHERE VID IN ({Ids.Concatenate(",")})";

                DataTable table = Connection.Fill(query);

                List<decimal> RisikenIDs = table.AsList<decimal>("VPRisiken", false);
                // The risks are fetched in one batch for all rows, in the same way as GetBv.
                List<Alnolin.Agenta.Shared.Risiken> Risiken = Task.Run(() => RisikenService.Get(RisikenIDs.Distinct().ToArray())).GetAwaiter().GetResult();

                this.dtos = new Vertrag.VertragsDto[table.Rows.Count];

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow r = table.Rows[i];

                    var dto = new Alnolin.Agenta.Vertrag.FRVDto()
                    {
                        BAV = null,
                        Riester = null,
                        BUZAktiv = r.Get<bool>("BUZ"),
                        BUZ = ReadBuz(r),
                        Id = r.Get<decimal>("Vertraege"),
                        LVID = (long)r["LVID"],
                        BeguenstigtLeben = r.Get<decimal?>("BeguenstigtLeben"),
                        BeguenstigtTod = r.Get<decimal?>("BeguenstigtTod"),
                        VP = r.Get<decimal?>("VP"),
                        Foerderungsart = r.Get<int>("Foerderungsart") is int fa ? (Alnolin.Agenta.Vertrag.FrvRvDto.Foerderungsarten)fa : 0,
                        BeitragBis = r.Get<DateTime?>("BeitragBis"),
                        RenteBegin = r.Get<DateTime?>("RenteBegin"),
                        BeginnZahlung = r.Get<decimal>("BeginnZahlung"),
                        Dynamik = r.Get<decimal?>("Dynamik"),
                        Anlagekonzept = r.Get<Alnolin.Agenta.Vertrag.FRVDto.Anlagekonzepte?>("Anlagekonzept"),
                        Rendite = r.Get<decimal?>("Rendite"),
                        TodAnsparphase = r.Get<Alnolin.Agenta.Vertrag.FrvRvDto.LeistungenSparphase?>("TodAnsparphase"),
                        Rentensteigerung = r.Get<int?>("Rentensteigerung"),
                        TodRentenbezug = r.Get<Alnolin.Agenta.Vertrag.FrvRvDto.LeistungenRente?>("TodRentenbezug"),
                        Rentengarantiezeit = r.Get<int?>("Rentengarantiezeit"),
                        RentenDynamik = (Alnolin.Agenta.Vertrag.FrvRvDto.Rentendynamiken)r.Get<int>("RentenDynamik"),
                        Rentenbezugsmodell = r.Get<Alnolin.Agenta.Vertrag.FRVDto.Rentenbezugsmodelle?>("Rentenbezugsmodell"),
                        GarRente = r.Get<decimal?>("GarRente"),
                        VersSumme = r.Get<decimal?>("VersSumme"),
                        GesRente = r.Get<decimal?>("GesRente"),
                        AblaufLst = r.Get<decimal?>("AblaufLst"),
                        RueckKauf = r.Get<decimal?>("RueckKauf"),
                        RueckKaufDatum = r.Get<DateTime?>("RueckKaufDatum"),
                        Witwenrente = r.Get<decimal?>("Witwenrente"),
                        Verwendungszweck = r["Verwendungszweck"].ToString()
                    };

                    // Only BAV and Riester fill their sub-object. Every other funding kind leaves
                    // both BAV and Riester null, as set in the initializer.
                    switch (dto.Foerderungsart)
                    {
                        case Alnolin.Agenta.Vertrag.FrvRvDto.Foerderungsarten.BAV:
                            // GetBav runs once per BAV contract, so each such row adds its own
                            // lookup.
                            dto.BAV = GetBav(dto.Id);
                            break;
                        case Alnolin.Agenta.Vertrag.FrvRvDto.Foerderungsarten.Riester:
                            dto.Riester = new Alnolin.Agenta.Vertrag.FrvRvDto.FoerderungRiester()
                            {
                                Foerderungsberechtigt = (Alnolin.Agenta.Vertrag.FrvRvDto.FoerderungRiester.Foerderungsberechtigungen)r.Get<byte>("RiesterBerecht"),
                                Beitragsbestimmung = r.Get<byte?>("RiesterBeitragsbetimmung"),
                            };
                            break;
                    }

                    decimal? VPRID = r.Get<decimal?>("VPRisiken");
                    dto.VPRisiken = Risiken.FirstOrDefault(r => r.Id == VPRID);

                    // Contracts with no fund additions leave FreieFonds and Wertsicherungsfonds as
                    // the DTO initializes them.
                    if (ZusaetzeFonds.TryGetValue(dto.Id, out var z))
                    {
                        // The additions are split by Fondsnutzung. An entry with any other usage
                        // value lands in neither list.
                        dto.FreieFonds = z.FindAll(f => f.Fondsnutzung == FLVZusaetze.eFondsnutzung.Freifonds);
                        dto.Wertsicherungsfonds = z.FindAll(f => f.Fondsnutzung == FLVZusaetze.eFondsnutzung.Wertsicherungsfonds);
                    }

                    this.dtos[i] = dto;
                }
            }
        }
	}
}
