/*
 * Reads contract detail rows of several kinds from SQL tables into typed DTOs, and writes some
 * detail tables back. Each Get method builds a SELECT whose IN list is Ids joined by
 * Concatenate(","), fills a DataTable through Connection, and replaces the shared dtos array with
 * the results. Most loaders make one DTO per row, while GetDep merges several joined rows into one
 * depot DTO. The Rebuild methods run their statements inside Transaction, so they need Connection
 * and Transaction set first. The static Update fills in that state for a single DTO before handing
 * over to the instance Update.
 */
using BJ;
using BJ.Collections;
using BJ.DB;
using Alnolin.Agenta;
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;
using Alnolin.Fib4.Shared;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Alnolin.Agenta.DB
{
    public partial class VertragsService : DataService<VertragsDto>, IVertragsService
    {
        private partial class DetailsCreator
        {
            /// <summary>
            /// The caller picks the concrete type through T, and every T is filled from the same
            /// Zinsprodukte columns. A contract with no row in this table gets no DTO. No ORDER BY
            /// is given, so the order of dtos is whatever order the rows come back in.
            /// </summary>
            private void GetZinsprodukt<T>() where T : ZinsprodukteDto, new()
            {
                // Each CASE keeps 1 and 0 and turns any other stored value, NULL included, into
                // NULL. The bool? reads below therefore only ever see 0, 1 or null; a stored 2 in
                // Zinsfest arrives as null.
                string sqlSelect = "SELECT Vertraege, VermAnlageID, Riester, Anlageart, VWL, Spardauer, AktWert, Zinssatz, SparZiel, SparWunsch,        " +
                    "BonusHoehe, BonusHoeheProz, KostenKonto, Verwendungszweck, Fristigkeit,        " +
                    "CASE Zinsfest WHEN 1 THEN 1 WHEN 0 THEN 0 ELSE null END AS Zinsfest,        " +
                    "CASE Nominal WHEN 1 THEN 1 WHEN 0 THEN 0 ELSE null END Nominal,        " +
                    "CASE BonusArt WHEN 1 THEN 1 WHEN 0 THEN 0 ELSE null END AS BonusArt,        " +
                    "CASE BonusArtEnde WHEN 1 THEN 1 WHEN 0 THEN 0 ELSE null END BonusArtEnde " +
                    "FROM   Fib4Data_Vertrag_Zinsprodukte WHERE Vertraege IN (" + Ids.Concatenate(",") + ")";

                DataTable dt = Connection.Fill(sqlSelect);
                // dtos is replaced, not appended to, so it holds only this query's rows, one entry
                // per row at the same index.
                dtos = new VertragsDto[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow r = dt.Rows[i];
                    var dto = new T
                    {
                        Id = r.Get<decimal>("Vertraege"),
                        VermAnlageID = r.Get<decimal>("VermAnlageID"),
                        Riester = r.Get<bool?>("Riester", null),
                        Anlageart = r["Anlageart"].ToString(),
                        VWL = r.Get<bool?>("VWL", null),
                        Spardauer = r.Get<decimal?>("Spardauer", null),
                        AktWert = r.Get<decimal?>("AktWert", null),
                        Zinssatz = r.Get<decimal?>("Zinssatz", null),
                        SparZiel = r.Get<decimal?>("SparZiel", null),
                        SparWunsch = r.Get<decimal?>("SparWunsch", null),
                        BonusHoehe = r.Get<decimal?>("BonusHoehe", null),
                        BonusHoeheProz = r.Get<decimal?>("BonusHoeheProz", null),
                        KostenKonto = r.Get<decimal?>("KostenKonto", null),
                        Verwendungszweck = r["Verwendungszweck"].ToString(),
                        Fristigkeit = r.Get<int?>("Fristigkeit"),
                        Zinsfest = r.Get<bool?>("Zinsfest", null),
                        Nominal = r.Get<bool?>("Nominal", null),
                        BonusArt = r.Get<bool?>("BonusArt", null),
                        BonusArtEnde = r.Get<bool?>("BonusArtEnde", null)
                    };
                    dtos[i] = dto;
                }
            }
            private void GetBsd()
            {
                // PoliceRef is aliased as Vertraege, so the Id read below uses the same column
                // name as the other loaders.
                string sqlSelect = "SELECT PoliceRef AS Vertraege, Auszahlung,KreditSumme,Nominal,ZinsFest,TilgSatz,TilgBeginn,TilgPauseVon,TilgPauseBis,Auszahlungssumme,Zinssatz,ZinsFestZeit,Zum,TilgVerrechnung,Restschuld,DisagioTyp,Verwendung,KostenKontoSonstige,KostenKonto,Disagio,RatenPa " +
                    "FROM Fib4Data_Vertrag_BSD WHERE PoliceRef IN (" + Ids.Concatenate(",") + ")";

                DataTable dt = Connection.Fill(sqlSelect);
                dtos = new VertragsDto[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow r = dt.Rows[i];
                    var dto = new BSDDto
                    {
                        Id = r.Get<decimal>("Vertraege"),
                        Auszahlung = r.Get<DateTime?>("Auszahlung", null),
                        KreditSumme = r.Get<decimal?>("KreditSumme", null),
                        Nominal = r.Get<decimal?>("Nominal", null),
                        ZinsFest = r.Get<bool?>("ZinsFest", null),
                        TilgSatz = r.Get<decimal?>("TilgSatz"),
                        TilgBeginn = r.Get<DateTime?>("TilgBeginn", null),
                        TilgPauseVon = r.Get<DateTime?>("TilgPauseVon", null),
                        TilgPauseBis = r.Get<DateTime?>("TilgPauseBis", null),
                        Auszahlungssumme = r.Get<decimal?>("Auszahlungssumme", null),
                        Zinssatz = r.Get<decimal?>("Zinssatz", null),
                        ZinsFestZeit = r.Get<int?>("ZinsFestZeit", null),
                        Zum = r.Get<DateTime?>("Zum", null),
                        TilgVerrechnung = r["TilgVerrechnung"].ToString(),
                        Restschuld = r.Get<decimal?>("Restschuld", null),
                        DisagioTyp = r["DisagioTyp"].ToString(),
                        Verwendung = r["Verwendung"].ToString(),
                        KostenKontoSonstige = r.Get<decimal?>("KostenKontoSonstige", null),
                        KostenKonto = r.Get<decimal?>("KostenKonto", null),
                        Disagio = r.Get<decimal>("Disagio"),
                        RatenPa = r.Get<decimal?>("RatenPa", null),
                    };
                    dtos[i] = dto;
                }
            }
            /// <summary>
            /// This table's key column is VID rather than Vertraege, and that column is read
            /// directly as the Id.
            /// </summary>
            private void GetBsv()
            {
                string sqlSelect = "SELECT VID, SparZiel,Baupraemie,VWL,Zinssatz,MinSparLeistung,AktWert,Zuteilung,KostenKonto,Verwendungszweck,Darlehnzins,AktWertper,KostenAbschl,KostenSonst, Fristigkeit FROM Fib4Data_Vertrag_BSV WHERE VID IN (" + Ids.Concatenate(",") + ")";

                DataTable dt = Connection.Fill(sqlSelect);
                dtos = new VertragsDto[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow r = dt.Rows[i];
                    var dto = new BSVDto
                    {
                        Id = r.Get<decimal>("VID"),
                        SparZiel = r.Get<decimal?>("Sparziel", null),
                        Baupraemie = r.Get<bool?>("Baupraemie", null),
                        Zinssatz = r.Get<decimal?>("Zinssatz", null),
                        VWL = r.Get<bool?>("VWL", null),
                        MinSparLeistung = r.Get<decimal?>("MinSparLeistung", null),
                        AktWert = r.Get<decimal?>("AktWert", null),
                        Zuteilung = r.Get<DateTime?>("Zuteilung", null),
                        KostenKonto = r.Get<decimal?>("KostenKonto", null),
                        Verwendungszweck = r["Verwendungszweck"].ToString(),
                        Darlehnzins = r.Get<decimal?>("Darlehnzins", null),
                        AktWertper = r.Get<DateTime?>("AktWertper", null),
                        KostenAbschl = r.Get<decimal?>("KostenAbschl", null),
                        KostenSonst = r.Get<decimal?>("KostenSonst", null),
                        Fristigkeit = r.Get<int?>("Fristigkeit", null),
                    };                    
                    dtos[i] = dto;
                }
            }
            private void GetBet()
            {
                // Because this is an INNER JOIN, contracts with no versbet row produce no DTO.
                // IsNull turns a NULL Rentenauszahlung into 0, so the non-nullable decimal read
                // below always has a value.
                string sqlSelect = "SELECT b.Vertraege, b.Verwendungszweck, b.Fristigkeit, v.Steuerfrei, v.SonstVerw, " +
                    "IsNull(v.Rentenauszahlung, 0) As Rentenauszahlung FROM Fib4Data_Vertrag_BET b INNER JOIN versbet v ON b.Vertraege = v.vertraege WHERE b.Vertraege IN (" + Ids.Concatenate(",") + ")";

                DataTable dt = Connection.Fill(sqlSelect);
                dtos = new VertragsDto[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow r = dt.Rows[i];
                    var dto = new BETDto
                    {
                        Id = r.Get<decimal>("Vertraege"),
                        Verwendungszweck = r["Verwendungszweck"].ToString(),
                        Fristigkeit = r.Get<int?>("Fristigkeit"),
                        Steuerfrei = r.Get<bool?>("Steuerfrei"),
                        SonstVerw = r["SonstVerw"].ToString(),
                        Rentenauszahlung = r.Get<decimal>("Rentenauszahlung"),
                    };
                    dtos[i] = dto;
                }
            }
            private void GetDep()
            {
                // Maps only the position columns of a joined row into one DepPosition. PositionID
                // is the alias for p.ID, which is why it is read under that name.
                DepPosition LoadFromDataRowDep(DataRow r)
                {                    
                    return new DepPosition
                    {
                        ID = r.Get<int>("PositionID"),
                        WKN = r["WKN"].ToString(),
                        ISIN = r["ISIN"].ToString(),
                        Name = r["Name"].ToString(),
                        Anteile = r.Get<decimal?>("Anteile", null),
                        Anteilspreis = r.Get<decimal?>("Anteilspreis", null),
                        Waehrung = r["Waehrung"].ToString(),
                        Wert = r.Get<decimal?>("Wert", null),
                        WertDatum = r.Get<DateTime?>("WertDatum", null),
                    };
                }
                // Both joins are LEFT JOINs. A contract with n positions yields n rows that repeat
                // the contract columns, and a contract with no positions still yields one row
                // whose position columns are all NULL.
                string sqlSelect = "SELECT d.Vertraege, d.VN2, d.Ausgabeaufschlag, d.Rendite, d.Verwendungszweck, d.SonstVerw, d.Lfd_Beitrag, d.Lfd_Zahlweise, d.Auszahlungsplan_LiquiVon, d.Auszahlungsplan_LiquiBis, a.Fristigkeit, p.ID AS PositionID, p.WKN, p.ISIN, p.Name, p.Anteile, p.Anteilspreis, p.Waehrung, p.Wert, p.WertDatum FROM versDEP d LEFT JOIN VersAnlagen a ON a.Vertraege=d.Vertraege " +
                    "LEFT JOIN DEP_Positionen p ON d.Vertraege=p.Vertraege WHERE d.Vertraege IN (" + Ids.Concatenate(",") + ") ORDER BY d.ID";

                DataTable dt = Connection.Fill(sqlSelect);
                List<DEPDto> depots = [];
                foreach (DataRow r in dt.Rows)
                {
                    decimal VID = r.Get<decimal>("Vertraege");
                    // This is a linear search over the depots collected so far. The first row seen
                    // for a contract creates its DTO from the contract columns, and later rows
                    // only add positions. For example, rows (7, A), (7, B) and (8, no position)
                    // give two DTOs: contract 7 with positions A and B, and contract 8 with none
                    // added.
                    DEPDto dto = depots.FirstOrDefault(d => d.Id == VID);
                    if (dto == null)
                    {
                        dto = new DEPDto
                        {
                            Id = VID,
                            VN2 = r.Get<decimal?>("VN2"),
                            Ausgabeaufschlag = r.Get<decimal?>("Ausgabeaufschlag"),
                            Rendite = r.Get<decimal?>("Rendite"),
                            Verwendungszweck = r.Get<string>("Verwendungszweck"),
                            SonstVerw = r.Get<string>("SonstVerw"),
                            Fristigkeit = r.Get<int?>("Fristigkeit"),
                            Lfd_Beitrag = r.Get<decimal?>("Lfd_Beitrag"),
                            Lfd_Zahlweise = string.IsNullOrWhiteSpace(r["Lfd_Zahlweise"].ToString()) ? Zahlweisen.Unbekannt : ToZahlweise(r["Lfd_Zahlweise"].ToString()),
                            Auszahlungsplan_LiquiVon = r.Get<DateTime?>("Auszahlungsplan_LiquiVon"),
                            Auszahlungsplan_LiquiBis = r.Get<DateTime?>("Auszahlungsplan_LiquiBis"),
                        };
                        depots.Add(dto);
                    }
                    // A NULL PositionID marks the single row that the LEFT JOIN produces for a
                    // depot without positions, so nothing is added for it.
                    if (!r.IsNull("PositionID"))
                    {
                        dto.DepPositionen.Add(LoadFromDataRowDep(r));
                    }
                }
                // dtos takes the depots in the order each contract was first seen, which follows
                // ORDER BY d.ID.
                dtos = [.. depots];
            }
            private void GetDvm()
            {
                // PoliceRef is aliased as Vertraege here as well, so the Id read matches the other
                // loaders.
                string sqlSelect = "SELECT PoliceRef AS Vertraege, Datenverwendung,Kommunikation FROM Fib4Data_Vertrag_DVM WHERE PoliceRef IN (" + Ids.Concatenate(",") + ")";

                DataTable dt = Connection.Fill(sqlSelect);
                dtos = new VertragsDto[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow r = dt.Rows[i];
                    var dto = new DVMDto
                    {
                        Id = r.Get<decimal>("Vertraege"),
                        Datenverwendung = r.Get<DateTime?>("Datenverwendung", null),
                        Kommunikation = r.Get<DateTime?>("Kommunikation", null),
                    };                    
                    dtos[i] = dto;
                }
            }
            private void GetFiz()
            {
                // TilgSatz and Disagio come from the Verbindlichkeit row matched through
                // VerbindlichkeitID = VKreditId. They are aliased to the BSD column names, so the
                // mapping mirrors GetBsd. The JOIN is an inner join, so FIZ rows with no matching
                // Verbindlichkeit are left out.
                string sqlSelect = "SELECT Vertraege, Auszahlung,KreditSumme,Nominal,ZinsFest,h.VK_TilgSatz AS TilgSatz,TilgBeginn,TilgPauseVon,TilgPauseBis,Auszahlungssumme,Zinssatz,ZinsFestZeit,Zum,TilgVerrechnung,Restschuld,DisagioTyp,Verwendung,KostenKontoSonstige,KostenKonto,h.VK_Disagio AS Disagio,RatenPa FROM Fib4Data_Vertrag_FIZ f JOIN Verbindlichkeit h ON f.VerbindlichkeitID=h.VKreditId WHERE Vertraege IN (" + Ids.Concatenate(",") + ")";

                DataTable dt = Connection.Fill(sqlSelect);
                dtos = new VertragsDto[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow r = dt.Rows[i];
                    var dto = new FIZDto
                    {
                        Id = r.Get<decimal>("Vertraege"),
                        Auszahlung = r.Get<DateTime?>("Auszahlung", null),
                        KreditSumme = r.Get<decimal?>("KreditSumme", null),
                        Nominal = r.Get<decimal?>("Nominal", null),
                        ZinsFest = r.Get<bool?>("ZinsFest", null),
                        TilgSatz = r.Get<decimal?>("TilgSatz", null),
                        TilgBeginn = r.Get<DateTime?>("TilgBeginn", null),
                        TilgPauseVon = r.Get<DateTime?>("TilgPauseVon", null),
                        TilgPauseBis = r.Get<DateTime?>("TilgPauseBis", null),
                        Auszahlungssumme = r.Get<decimal?>("Auszahlungssumme", null),
                        Zinssatz = r.Get<decimal?>("Zinssatz", null),
                        ZinsFestZeit = r.Get<int?>("ZinsFestZeit", null),
                        Zum = r.Get<DateTime?>("Zum", null),
                        TilgVerrechnung = r["TilgVerrechnung"].ToString(),
                        Restschuld = r.Get<decimal?>("Restschuld", null),
                        DisagioTyp = r["DisagioTyp"].ToString(),
                        Verwendung = r["Verwendung"].ToString(),
                        KostenKontoSonstige = r.Get<decimal?>("KostenKontoSonstige", null),
                        KostenKonto = r.Get<decimal?>("KostenKonto", null),
                        Disagio = r.Get<decimal?>("Disagio", null),
                        RatenPa = r.Get<decimal?>("RatenPa", null),
                    };
                    dtos[i] = dto;
                }
            }
            /// <summary>
            /// This is an upsert of the single VersAnlagen row for a contract. If the row exists,
            /// only Fristigkeit is updated; otherwise a row is inserted with Id and Fristigkeit. It
            /// runs in Transaction, so it commits or rolls back together with the other detail
            /// writes.
            /// </summary>
            private void RebuildVersAnlagen(decimal Id, int? Fristigkeit)
            {
                Connection.ExecuteNonQueryEx("IF EXISTS (SELECT 1 FROM VersAnlagen WHERE Vertraege=@VID) UPDATE VersAnlagen SET Fristigkeit=@Fristigkeit WHERE Vertraege=@VID "
                  + "ELSE INSERT INTO VersAnlagen (Vertraege, Fristigkeit) VALUES (@VID, @Fristigkeit)", Transaction,
                  "@VID", Id, "@Fristigkeit", Fristigkeit);
            }
            /// <summary>
            /// A thin wrapper that fixes the detail name, so the link table is
            /// TableName_Betriebsarten and it has a Betriebsarten column.
            /// </summary>
            private void RebuildBetriebsarten(string TableName, decimal Id, List<int> l)
            {
                RebuildIntList(TableName, "Betriebsarten", Id, l);
            }
            /// <summary>
            /// The same as RebuildBetriebsarten, but it targets TableName_ImmoAnlagen.
            /// </summary>
            private void RebuildImmoAnlagen(string TableName, decimal Id, List<int> l)
            {
                RebuildIntList(TableName, "ImmoAnlagen", Id, l);
            }
            /// <summary>
            /// Syncs the link table TableName_DetailName so that Id ends up linked to exactly the
            /// values in l. A null l leaves the table untouched, and an empty l removes every row
            /// for Id. For example, if the stored values are {1, 2, 3} and l is {2, 4}, the DELETE
            /// removes 1 and 3, and the loop then inserts only 4 because 2 already exists.
            /// </summary>
            private void RebuildIntList(string TableName, string DetailName, decimal Id, List<int> l)
            {
                if (l != null)
                {
                    string sqlIn = string.Join(",", l);
                    // When l is empty, the NOT IN clause is left off, because "NOT IN ()" is not
                    // valid SQL. The DELETE then clears every row for Id.
                    Connection.ExecuteNonQuery($"DELETE FROM {TableName}_{DetailName} WHERE {TableName}=@ID"
                     + (l.Count == 0 ? "" : $" AND {DetailName} NOT IN ({sqlIn})"), Transaction, "@ID", Id);
                    // Each value is inserted only if it is not already stored. Values that
                    // survived the DELETE are therefore not duplicated, and a value repeated in l
                    // is inserted only once.
                    foreach (int i in l)
                    {
                        Connection.ExecuteNonQuery($"IF NOT EXISTS (SELECT 1 FROM {TableName}_{DetailName} WHERE {TableName}=@ID AND {DetailName}=@RID) "
                            + $"INSERT INTO {TableName}_{DetailName} ({TableName}, {DetailName}) VALUES (@ID, @RID)", Transaction, "@ID", Id, "@RID", i);
                    }
                }
            }
            /// <summary>
            /// Wraps the single DTO in dtos and sets the connection, the transaction and the
            /// services on a new DetailsCreator. The instance Update then does the writes using
            /// these fields. The caller owns t and decides whether to commit or roll back.
            /// </summary>
            public static void Update(VertragsDto v, IDbConnection connection, IDbTransaction t, IRisikenService rs, VertragsService VertragsService)
            {
                var updater = new DetailsCreator
                {
                    dtos = [v],
                    Connection = connection,
                    Transaction = t,
                    RisikenService = rs,
                    VertragsService = VertragsService,                    
                };
                updater.Update();
            }
        }
    }
}
