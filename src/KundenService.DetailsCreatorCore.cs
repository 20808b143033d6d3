/*
 * Turns customer data between database rows and DTOs and upserts per-person profile records for
 * customers. BuildVermoegensZielMap keys one person's goal rows by kind. DetailsCreator keeps a
 * connection, a transaction, the raw rows and the DTO in fields that every method reads. Get picks
 * the DTO type from the row's type column and fills it from DetailDaten. Update sends the DTO to a
 * create or save routine, and each UpdateX method chooses INSERT or UPDATE from an ID or an
 * existence query, all on the same transaction.
 */
using System.Collections.Generic;
using System.Linq;
using Alnolin.Fib4.Shared;
using Alnolin.Shared;
using BJ.DB;
using System;
using System.Data;
namespace Alnolin.Agenta.DB
{
  public partial class KundenService : DataService<Kunde.KundenDto>, IKundenService
  {
      /// <summary>
      /// Returns at most one goal per ZielArt for the given person, taken from rows already loaded
      /// into dtZV. An empty table, or a person with no rows, gives an empty dictionary.
      /// </summary>
      internal static Dictionary<Kunde.VermoegensZiel.ZielArt,Kunde.VermoegensZiel> BuildVermoegensZielMap( decimal PID, DataTable dtZV )
      {
          var dictionary = new Dictionary<Kunde.VermoegensZiel.ZielArt,Kunde.VermoegensZiel>();
          // DataTable.Select filters the rows in memory by PersonID, so the query that filled dtZV
          // may hold rows for several persons.
          foreach (var r in dtZV.Select($"PersonID = {PID}").Cast<DataRow>())
          {
              var Art = (Kunde.VermoegensZiel.ZielArt)r.GetSafe<int>("ZielArt",0);
              // The indexer assignment overwrites, so if two rows share a ZielArt the later row
              // wins and no duplicate-key exception is thrown.
              dictionary[Art ] = new Kunde.VermoegensZiel
                      {
                          Person = r.GetSafe<decimal>("PersonID"),
                          Anlagehorizont = r.GetSafe<int>("Anlagehorizont"),
                          ZielDatum = r.GetSafe<DateTime>("ZielDatum"),
                          BeginnZahlung = r.GetSafe<decimal>("BeginnZahlung"),
                          FolgeZahlung = r.GetSafe<decimal>("FolgeZahlung"),
                          FolgeZahlungsDatum = r.GetSafe<DateTime>("FolgeZahlungsDatum"),
                          FolgeRate = r.GetSafe<decimal>("FolgeRate"),
                          FolgeRatenBeginn = r.GetSafe<DateTime>("FolgeRatenBeginn"),
                          FolgeRatenDauer = r.GetSafe<int>("FolgeRatenDauer"),
                          KreditArt = r["KreditArt"].ToStringSafe(),
                          KreditBetrag = r.GetSafe<decimal>("KreditBetrag"),
                          KreditLaufzeit = r.GetSafe<int>("KreditLaufzeit"),
                          LiquidierbarkeitFrist = r.GetSafe<int>("LiquidierbarkeitFrist"),
                          AusschuettungsModus = r.GetSafe<int>("AusschuettungsModus"),
                          Freitext = r["Freitext"].ToStringSafe()
                      };
          }
          return dictionary;
      }
      public partial class DetailsCreator
      { 
          /// <summary>
          /// Id, Daten and DetailDaten are set only by the static Get, and only the read path uses
          /// them. Update works from dto alone.
          /// </summary>
          decimal   Id;
          DataRow   Daten;
          DataRow   DetailDaten;
          IDbConnection Connection;
          /// <summary>
          /// Every SQL call in this class passes trans, so all inserts and updates for one customer
          /// commit or roll back together.
          /// </summary>
          IDbTransaction trans;
          /// <summary>
          /// Set only by the static Update, which falls back to a new RisikenService on the same
          /// connection.
          /// </summary>
          IRisikenService? risikenService;
          /// <summary>
          /// On read, Get creates and fills this. On write, the caller supplies it and Update
          /// dispatches on its runtime type.
          /// </summary>
          Kunde.KundenDto? dto;
          /// <summary>
          /// The DTO has no ID here, so the row is found by Person only. A count of zero inserts,
          /// and any higher count updates.
          /// </summary>
          public void UpdateAMEthOek( Kunde.AMEthOekDto ame, decimal pid )
          {
                // COUNT(*) returns a SQL int, so the boxed result unboxes directly with the (int)
                // cast.
                var cnt = (int)Connection.ExecuteEx("SELECT COUNT(*) FROM AnlagementalitaetEO WHERE Person = @PID", trans,
                    "@PID", pid);
                if (cnt == 0 )
                {
                    Create( ame, pid );
                    return;
                }
                // The UPDATE filters on Person alone, so if a person ever has several rows, all of
                // them get the same answers.
                Save( ame, pid );
          }

          private void Create( Kunde.AMEthOekDto ame, decimal pid )
          {
              string sql =
                  "INSERT INTO AnlagementalitaetEO (Person, Frage1, Frage2, Frage3, Frage4, Username, Updatedatum) "
                  + "VALUES (@PID, @Prio, @Ausschliesslich, @BranchenPro, @BranchenKontra, user_name(), GETDATE())";
              Connection.ExecuteNonQueryEx(sql, trans,
                  "@PID", pid,
                  "@Prio", ame.Prio,
                  "@Ausschliesslich", ame.Ausschliesslich,
                  "@BranchenPro", ame.BranchenPro,
                  "@BranchenKontra", ame.BranchenKontra);
          }
          private void Save( Kunde.AMEthOekDto ame, decimal pid )
          {
              string sql =      "UPDATE AnlagementalitaetEO SET Frage1=@Prio, Frage2=@Ausschliesslich, Frage3=@BranchenPro, Frage4=@BranchenKontra, "
                    + "Username=user_name(), Updatedatum=GETDATE() WHERE Person=@PID";
              Connection.ExecuteEx(sql, trans,
                  "@PID", pid,
                  "@Prio", ame.Prio,
                  "@Ausschliesslich", ame.Ausschliesslich,
                  "@BranchenPro", ame.BranchenPro,
                  "@BranchenKontra", ame.BranchenKontra);
          }
          public void UpdateAMImmo( Kunde.AMImmoDto AMImmo, decimal pid )
          {
              // An ID of 0 means the caller does not know the row. The person's highest existing
              // ID is looked up first. For example, rows 12 and 15 for the person make this update
              // 15, and no rows give 0 and lead to an insert.
              if ( AMImmo.ID == 0 )
                {
                    AMImmo.ID = GetAMImmoId( pid );
                }
                if ( AMImmo.ID == 0 )
                {
                    Create( AMImmo, pid );
                    return;
                }
                Save( AMImmo, pid );
          }

          private void Create( Kunde.AMImmoDto AMImmo, decimal pid )
          {
              string sql =
                  "INSERT INTO Immobilienmentalitaet (Person, Frage1, Frage2, Frage3, Frage4, Frage5, Frage6) "
                  + "VALUES (@PID, @Motive, @Ziele, @Typ, @Wertentwicklung, @Erwartungen, @Risiko); SELECT SCOPE_IDENTITY()";
              // Writing the new ID back into the DTO makes a repeated UpdateAMImmo call with the
              // same object update this row instead of inserting another one.
              AMImmo.ID = Convert.ToDecimal(Connection.ExecuteEx(sql, trans,
                  "@PID", pid,
                  "@Motive", AMImmo.Motive,
                  "@Ziele", AMImmo.Ziele,
                  "@Typ", AMImmo.Typ,
                  "@Wertentwicklung", AMImmo.Wertentwicklung,
                  "@Erwartungen", AMImmo.Erwartungen,
                  "@Risiko", AMImmo.Risiko));
          }
          private void Save( Kunde.AMImmoDto AMImmo, decimal pid )
          {
              // The row is found by ID, and Person is set to pid again, so a row can move to the
              // person given in this call.
              string sql =
                  "UPDATE Immobilienmentalitaet "
                  + "SET Person = @PID, Frage1 = @Motive, Frage2 = @Ziele, Frage3 = @Typ, Frage4 = @Wertentwicklung, Frage5 = @Erwartungen, Frage6 = @Risiko "
                  + "WHERE ID = @AMIID";
              Connection.ExecuteNonQuery(sql, trans,
                  "@PID", pid,
                  "@AMIID", AMImmo.ID,
                  "@Motive", AMImmo.Motive,
                  "@Ziele", AMImmo.Ziele,
                  "@Typ", AMImmo.Typ,
                  "@Wertentwicklung", AMImmo.Wertentwicklung,
                  "@Erwartungen", AMImmo.Erwartungen,
                  "@Risiko", AMImmo.Risiko);
          }
          private decimal GetAMImmoId( decimal pid )
          {
              // ISNULL(MAX(ID), 0) gives 0 when the person has no row, and the caller reads that 0
              // as "create".
              object id = Connection.ExecuteEx("SELECT ISNULL(MAX(ID), 0) FROM Immobilienmentalitaet WHERE Person = @PID",
                  trans, "@PID", pid);
              return Convert.ToDecimal(id);
          }

          public void UpdateRuhestand( Kunde.AMRuhestandDto ru, decimal pid )
          {
                // This follows the same lookup-then-create rule as UpdateAMImmo: a zero ID is
                // first resolved to the person's newest row.
                if ( ru.ID == 0 )
                {
                    ru.ID = GetRuhestandId( pid );
                }
                if ( ru.ID == 0 )
                {
                    Create( ru, pid );
                    return;
                }
                Save( ru, pid );
          }

          private void Create( Kunde.AMRuhestandDto ru, decimal pid )
          {
              string sql =
                  "INSERT INTO AnlagementalitaetRuhestand (Anlageart, Bemerkung, Person, Prioritaet, SPRI) "
                  + "VALUES (@Anlageart, @Bemerkung, @PID, @Prio, @SPRI); SELECT CAST(SCOPE_IDENTITY() AS int)";
              ru.ID = (int)Connection.ExecuteEx(sql, trans,
                  "@Anlageart", ru.Anlagementalitaet,
                  "@Bemerkung", ru.Bemerkung,
                  "@PID", pid,
                  "@Prio", ru.Prioritaet,
                  "@SPRI", ru.Risikoklassen);
              // This runs after ru.ID has been assigned, because the child rows use that ID as
              // their foreign key.
              SaveAnlageschwerpunkte( ru );
          }
          private void Save( Kunde.AMRuhestandDto ru, decimal pid )
          {
              string sql =
                  "UPDATE AnlagementalitaetRuhestand "
                  + "SET Anlageart=@Anlageart, Bemerkung=@Bemerkung, Person=@PID, Prioritaet=@Prio, SPRI=@SPRI "
                  + "WHERE ID=@ID";
              Connection.ExecuteEx(sql, trans,
                  "@ID", ru.ID,
                  "@Anlageart", ru.Anlagementalitaet,
                  "@Bemerkung", ru.Bemerkung,
                  "@PID", pid,
                  "@Prio", ru.Prioritaet,
                  "@SPRI", ru.Risikoklassen);
              // Saving the retirement row also saves its investment focus rows on every call, even
              // when only the parent's fields changed.
              SaveAnlageschwerpunkte( ru );
          }
          /// <summary>
          /// Returns 0 when the person has no retirement row. That is the same sentinel
          /// UpdateRuhestand uses to decide on an insert.
          /// </summary>
          private int GetRuhestandId( decimal pid )
          {
              object id = Connection.ExecuteEx("SELECT ISNULL(MAX(ID), 0) FROM AnlagementalitaetRuhestand WHERE Person = @PID",
                  trans, "@PID", pid);
              return Convert.ToInt32(id);
          }
          /// <summary>
          /// Writes one child row per fixed focus key for ru.ID. The foreign key must already
          /// exist, so this is called only after the parent row has been inserted or updated.
          /// </summary>
          private void SaveAnlageschwerpunkte( Kunde.AMRuhestandDto ru )
          {
              string sqlExists =
                  "SELECT COUNT(*) FROM AnlagementalitaetRuhestand_Anlageschwerpunkt WHERE AnlagementalitaetRuhestand=@FK AND Anlageschwerpunkte=@S";
              string sqlUpdate =
                  "UPDATE AnlagementalitaetRuhestand_Anlageschwerpunkt SET Aufteilung=@A WHERE AnlagementalitaetRuhestand=@FK AND Anlageschwerpunkte=@S";
              string sqlInsert =
                  "INSERT INTO AnlagementalitaetRuhestand_Anlageschwerpunkt (AnlagementalitaetRuhestand, Anlageschwerpunkte, Aufteilung) VALUES(@FK, @S, @A)";

              // The keys 1 to 7 are the stored Anlageschwerpunkte values, and each maps to one DTO
              // field. Changing a key here changes which stored row that field reads and writes.
              var ruhestandSchwerpunkte = new Dictionary<int, int>
              {
                  { 1, ru.Weltweit },
                  { 2, ru.Europa },
                  { 3, ru.Asien },
                  { 4, ru.Nordamerika },
                  { 5, ru.Nachhaltig },
                  { 6, ru.Deutschland },
                  { 7, ru.EmergingMarkets }
              };
              // Each of the seven keys costs two statements, an existence count and then an insert
              // or update, so one save runs 14 statements. All seven rows are written even when a
              // value is zero.
              foreach ( KeyValuePair<int, int> kv in ruhestandSchwerpunkte )
              {
                  if ( (int)Connection.ExecuteEx(sqlExists, trans,
                          "@FK", ru.ID,
                          "@S", kv.Key) == 0 )
                  {
                      Connection.ExecuteNonQuery(sqlInsert, trans,
                          "@FK", ru.ID,
                          "@S", kv.Key,
                          "@A", kv.Value);
                  }
                  else
                  {
                      Connection.ExecuteNonQuery(sqlUpdate, trans,
                          "@FK", ru.ID,
                          "@S", kv.Key,
                          "@A", kv.Value);
                  }
              }
          }

          public void UpdateAMVermoegen( Kunde.AMVermoegenDto amv, decimal pid )
          {
              // Unlike the property and retirement paths, no lookup by person happens here. An ID
              // of 0 always inserts a new row, even if the person already has one.
              if ( amv.ID == 0 )
              {
                  Create( amv, pid );
                  return;
              }
              Save( amv, pid );
          }

          private void Create( Kunde.AMVermoegenDto amv, decimal pid )
          {
              string sql =
                  "INSERT INTO Anlagementalitaet "
                  + "(Person, Frage1, Frage2, Frage3, Frage4, Frage5, Frage6, Frage7, Frage8) "
                  + "VALUES "
                  + "(@PID, @Einstellung, @SchwankungenGering, @SchwankungenGross, @Stabilitaet, @Ertraege, @Risiken, @Veraenderungen, @NeueSituationen); SELECT SCOPE_IDENTITY()";
              // The identity returned by SCOPE_IDENTITY() is converted and stored in the DTO, so
              // later saves of the same object take the UPDATE branch.
              amv.ID = Convert.ToDecimal(Connection.ExecuteEx(sql, trans,
                  "@PID", pid,
                  "@Einstellung", amv.Einstellung,
                  "@SchwankungenGering", amv.SchwankungenGering,
                  "@SchwankungenGross", amv.SchwankungenGross,
                  "@Stabilitaet", amv.Stabilitaet,
                  "@Ertraege", amv.Ertraege,
                  "@Risiken", amv.Risiken,
                  "@Veraenderungen", amv.Veraenderungen,
                  "@NeueSituationen", amv.NeueSituationen));
          }
          private void Save( Kunde.AMVermoegenDto amv, decimal pid )
          {
              string sql =
                  "UPDATE Anlagementalitaet "
                  + "SET Person=@PID, Frage1=@Einstellung, Frage2=@SchwankungenGering, Frage3=@SchwankungenGross, Frage4=@Stabilitaet, Frage5=@Ertraege, Frage6=@Risiken, Frage7=@Veraenderungen, Frage8=@NeueSituationen "
                  + "WHERE ID=@AMVID";
              // All parameters, including the key @AMVID, are bound by name, so their order in
              // this call does not matter.
              Connection.ExecuteNonQueryEx(sql, trans,
                  "@PID", pid,
                  "@Einstellung", amv.Einstellung,
                  "@SchwankungenGering", amv.SchwankungenGering,
                  "@SchwankungenGross", amv.SchwankungenGross,
                  "@Stabilitaet", amv.Stabilitaet,
                  "@Ertraege", amv.Ertraege,
                  "@Risiken", amv.Risiken,
                  "@Veraenderungen", amv.Veraenderungen,
                  "@NeueSituationen", amv.NeueSituationen,
                  "@AMVID", amv.ID);
          }

          public void UpdateAusgaben( Agenta.Shared.Ausgaben a, decimal pid )
          {
              // Only these three amounts are validated. All other expense fields go to the
              // database unchecked.
              decimal[] betraege = { a.Zahlungsart, a.Sparvertraege, a.VersicherungsSummen };
              foreach ( decimal betrag in betraege )
              {
                  // An amount passes when it is between 0 and 9999999999999999.99 and has at most
                  // two decimals. For example, 12.50 passes, while 12.345 rounds to 12.34, so it
                  // differs from itself and throws, as does -1.
                  if ( betrag < 0 || betrag > 9999999999999999.99m || decimal.Round(betrag, 2) != betrag )
                  {
                      // The exception is raised before any SQL runs, so invalid input leaves the
                      // expense row untouched.
                      throw new ValidationException(
                          "Ausgaben",
                          "Zusätzliche Ausgaben bitte als nichtnegative Eurobeträge mit höchstens zwei Nachkommastellen erfassen.");
                  }
              }

              if ( a.ID == 0 )
              {
                  Create( a, pid );
                  return;
              }
              Save( a, pid );
          }
          private void Create( Agenta.Shared.Ausgaben a, decimal pid )
          {
              // Several column, parameter and property names differ. AU_Freizeit takes @Kultur,
              // AU_AutoVerkehr takes Kraftstoff, AU_Leasing takes Finanzierung, and
              // AU_FahrzeugFinanzierung takes Zahlungsart. Save uses the same pairs, so any change
              // to this mapping has to be made in both places.
              string sql = @"  INSERT INTO Ausgaben
  (Person, AU_AutoVerkehr, AU_Bildung, AU_Fernsehgebuehren, AU_Gesundheit, AU_Heizung, AU_Internet,
   AU_Kabel, AU_Kaltmiete, AU_Leasing, AU_Nahrung, AU_Nebenkosten, AU_Neuanschaffung, AU_NeuanschaffungenTele,
   AU_OEPNV, AU_PayTV, AU_Restaurantbesuche, AU_Ruecklagen, AU_Shopping,
   AU_Freizeit, AU_Sport, AU_Strom, AU_TelefonFest, AU_TelefonMobil, AU_Unterhalt, AU_Urlaub,
   AU_Wasser, AU_Kinderbetreuung, AU_Kinderfreizeit, AU_Ausbildung, AU_FahrzeugFinanzierung, AU_Sparvertraege, AU_Versicherungsbeitraege, Username, Updatedatum)
  VALUES
  (@PID, @AutoVerkehr, @Bildung, @Fernsehgebuehren, @Gesundheit, @Heizung, @Internet,
   @Kabel, @Kaltmiete, @Leasing, @Nahrung, @Nebenkosten, @Neuanschaffung, @NeuanschaffungenTele,
   @OEPNV, @PayTV, @Restaurantbesuche, @Ruecklagen, @Shopping,
   @Kultur, @Sport, @Strom, @TelefonFest, @TelefonMobil, @Unterhalt, @Urlaub,
   @Wasser, @Kinderbetreuung, @Kinderfreizeit, @Ausbildung, @FahrzeugFinanzierung, @Sparvertraege, @Versicherungsbeitraege, user_name(), GETDATE()); SELECT SCOPE_IDENTITY();";
              // The trailing SELECT SCOPE_IDENTITY() makes ExecuteEx return the new key, which
              // becomes the DTO's ID.
              a.ID = Convert.ToInt32(Connection.ExecuteEx(sql, trans,
                  "@PID", pid,
                  "@AutoVerkehr", a.Kraftstoff,
                  "@Bildung", a.Bildung,
                  "@Fernsehgebuehren", a.Fernsehgebuehren,
                  "@Gesundheit", a.Gesundheit,
                  "@Heizung", a.Heizung,
                  "@Internet", a.Internet,
                  "@Kabel", a.Kabel,
                  "@Kaltmiete", a.Kaltmiete,
                  "@Leasing", a.Finanzierung,
                  "@Nahrung", a.EinkaeufeErnaehrung,
                  "@Nebenkosten", a.Nebenkosten,
                  "@Neuanschaffung", a.Neuanschaffung,
                  "@NeuanschaffungenTele", a.NeuanschaffungTele,
                  "@OEPNV", a.OeffentlicheVerkehrsmittel,
                  "@PayTV", a.PayTV,
                  "@Restaurantbesuche", a.Restaurantbesuche,
                  "@Ruecklagen", a.Ruecklagen,
                  "@Shopping", a.Shopping,
                  "@Kultur", a.Kultur,
                  "@Sport", a.Sport,
                  "@Strom", a.Strom,
                  "@TelefonFest", a.TelefonFest,
                  "@TelefonMobil", a.TelefonMobil,
                  "@Unterhalt", a.Unterhaltszahlungen,
                  "@Urlaub", a.ReisenUndUrlaub,
                  "@Wasser", a.Wasser,
                  "@Kinderbetreuung", a.Kinderbetreuung,
                  "@Kinderfreizeit", a.Kinderfreizeit,
                  "@Ausbildung", a.Ausbildung,
                  "@FahrzeugFinanzierung", a.Zahlungsart,
                  "@Sparvertraege", a.Sparvertraege,
                  "@Versicherungsbeitraege", a.VersicherungsSummen));
          }
          private void Save( Agenta.Shared.Ausgaben a, decimal pid )
          {
              // This updates by AusgabenId rather than by person, so it needs the ID that Create
              // stored or that the caller loaded.
              string sql =
                  @"UPDATE Ausgaben SET
                            Person = @PID, AU_AutoVerkehr = @AutoVerkehr, AU_Bildung = @Bildung, AU_Fernsehgebuehren = @Fernsehgebuehren,
                            AU_Gesundheit = @Gesundheit, AU_Heizung = @Heizung, AU_Internet = @Internet,
                            AU_Kabel = @Kabel, AU_Kaltmiete = @Kaltmiete, AU_Leasing = @Leasing,
                            AU_Nahrung = @Nahrung, AU_Nebenkosten = @Nebenkosten, AU_Neuanschaffung = @Neuanschaffung,
                            AU_NeuanschaffungenTele = @NeuanschaffungenTele, AU_OEPNV = @OEPNV,
                            AU_PayTV = @PayTV, AU_Restaurantbesuche = @Restaurantbesuche, AU_Ruecklagen = @Ruecklagen,
                            AU_Shopping = @Shopping, AU_Freizeit = @Kultur, AU_Sport = @Sport,
                            AU_Strom = @Strom, AU_TelefonFest = @TelefonFest, AU_TelefonMobil = @TelefonMobil,
                            AU_Unterhalt = @Unterhalt, AU_Urlaub = @Urlaub, AU_Wasser = @Wasser,
                            AU_Kinderbetreuung = @Kinderbetreuung, AU_Kinderfreizeit = @Kinderfreizeit, AU_Ausbildung = @Ausbildung,
                            AU_FahrzeugFinanzierung = @FahrzeugFinanzierung, AU_Sparvertraege = @Sparvertraege, AU_Versicherungsbeitraege = @Versicherungsbeitraege,
                            Username = user_name(), Updatedatum = GETDATE()
                            WHERE AusgabenId = @AUID";
              Connection.ExecuteNonQuery(sql, trans,
                  "@PID", pid,
                  "@AutoVerkehr", a.Kraftstoff,
                  "@Bildung", a.Bildung,
                  "@Fernsehgebuehren", a.Fernsehgebuehren,
                  "@Gesundheit", a.Gesundheit,
                  "@Heizung", a.Heizung,
                  "@Internet", a.Internet,
                  "@Kabel", a.Kabel,
                  "@Kaltmiete", a.Kaltmiete,
                  "@Leasing", a.Finanzierung,
                  "@Nahrung", a.EinkaeufeErnaehrung,
                  "@Nebenkosten", a.Nebenkosten,
                  "@Neuanschaffung", a.Neuanschaffung,
                  "@NeuanschaffungenTele", a.NeuanschaffungTele,
                  "@OEPNV", a.OeffentlicheVerkehrsmittel,
                  "@PayTV", a.PayTV,
                  "@Restaurantbesuche", a.Restaurantbesuche,
                  "@Ruecklagen", a.Ruecklagen,
                  "@Shopping", a.Shopping,
                  "@Kultur", a.Kultur,
                  "@Sport", a.Sport,
                  "@Strom", a.Strom,
                  "@TelefonFest", a.TelefonFest,
                  "@TelefonMobil", a.TelefonMobil,
                  "@Unterhalt", a.Unterhaltszahlungen,
                  "@Urlaub", a.ReisenUndUrlaub,
                  "@Wasser", a.Wasser,
                  "@Kinderbetreuung", a.Kinderbetreuung,
                  "@Kinderfreizeit", a.Kinderfreizeit,
                  "@Ausbildung", a.Ausbildung,
                  "@FahrzeugFinanzierung", a.Zahlungsart,
                  "@Sparvertraege", a.Sparvertraege,
                  "@Versicherungsbeitraege", a.VersicherungsSummen,
                  "@AUID", a.ID);
          }

          /// <summary>
          /// This fills dto from Daten and DetailDaten, so the static Get must set those fields
          /// before calling it.
          /// </summary>
          public void Get()
          {
              // Casting the boxed column value to byte only succeeds if the column arrives as a
              // byte. A wider integer type would throw an InvalidCastException.
              byte Typ = (byte)Daten["Typ"];
              switch ( (Kunde.KundenTyp)Typ )
              {
                  case Kunde.KundenTyp.Haushalt:
                      this.dto = new Kunde.HaushaltsDto() { Id = Id };
                      GetHaushalt();
                      break;
                  case Kunde.KundenTyp.Firma:
                      this.dto = new Fib4FirmenDto() { Id = Id };
                      GetFirma();
                      break;
                  // Any type value other than household or company stops the read and puts the
                  // numeric value in the message.
                  default:
                      throw new ApplicationException( $"Kundentyp {Typ} nicht implementiert!" );
              }
          }
          /// <summary>
          /// A throwaway creator is built for a single read. No transaction is assigned here. The
          /// result cannot be null, because Get either assigns dto or throws.
          /// </summary>
          public static Kunde.KundenDto Get( decimal Id, DataRow r, DataRow detailDaten, IDbConnection Connection )
          {

              DetailsCreator creator = new  ()
                  {
                      Id = Id,
                      Daten = r,
                      DetailDaten = detailDaten,
                      Connection = Connection
                  };
              creator.Get();
              return creator.dto!;
          }

        private void GetHaushalt()
        {
            Kunde.HaushaltsDto h = (Kunde.HaushaltsDto)dto!;

            // Only the presence of a detail row is checked. The household DTO keeps just the Id
            // set in Get.
            if (DetailDaten == null)
            {
                throw new ApplicationException($"Daten des Haushalts zu KundenId {h.Id} wurden nicht gefunden.");
            }          
        }
        private void GetFirma()
        {
            Fib4FirmenDto f = (Fib4FirmenDto)dto!;
            if (DetailDaten == null)
            {
                throw new ApplicationException($"Daten der Firma zu KundenId {f.Id} wurden nicht gefunden.");
            }
            DataRow r = DetailDaten;
            // GetSafe is used for the person key, which GetFirma then passes to LoadRabattvereine.
            f.Person = r.GetSafe<decimal>("PersonenID");
            f.Rechtsform = r.Get<decimal>(0, "Gesellschaftsform");
            // Nullable columns are cast only when not DBNull, so null values leave the DTO's
            // default instead of throwing. The direct casts still require the stored type to match
            // exactly.
            if ( r["Branche"] is not DBNull )
                f.Branche = (Kunde.FirmenDto.Gewerbebilanztypen)Convert.ToInt32(r["Branche"]);
            // DBNull.ToString() returns an empty string, so missing text columns become "" here,
            // while the "as string" reads below give null.
            f.Ansprechpartner = r["Ansprechpartner"].ToString();
            f.Taetigkeit = r["Taetigkeit"].ToString();
            f.Name = r["FirmenName"].ToString();
            if (r["Tarifgebunden"] is not DBNull)
                f.Tarifgebunden = (bool)r["Tarifgebunden"];
            f.Tarifvertrag = r["Tarifvertrag"].ToString();
            if ( r["Freelancer"] is not DBNull )
                f.AnzahlFreelancer = (int)r["Freelancer"];
            if ( r["Mitarbeiter"] is not DBNull )
                f.AnzahlMitarbeiter = (int)r["Mitarbeiter"];
            if (r["BAV"] is not DBNull)
                f.BAvImUnternehmen = (bool)r["BAV"];
            f.Dienstleistung = r["Dienstleistung"].ToString();
            if (r["VL"] is not DBNull)
                f.VermLeistungen = (bool)r["VL"];
            f.Absatzschwerpunkt = r["Absatzschwerpunkt"].ToString();
            // The discount-club memberships are loaded on the same connection and trans, keyed by
            // the company's person ID.
            f.Rabattvereinsmitgliedschaften = KundenService.LoadRabattvereine(Connection, f.Person, trans);
            // BAV is cleared, and the company-pension data is carried in BavDetails instead.
            f.BAV = null;
            // BAv-Details
            f.BavDetails = new Fib4BAvDto
            {
                Finanzierung = r.GetSafe<int?>("Finanzierungsform"),
                Durchfuehrungswege = r.GetSafe<int?>("Durchfuehrungswege"),
                AktuelleDurchdringung = r.GetSafe<decimal?>("Durchdringungsquote"),
                Durchdringung = r.GetSafe<int?>("ErwarteteDurchdringung"),
                DurchdringungDatum = r.GetSafe<DateTime?>("DurchdringungDatum"),
                NeuAbschluesse = r.GetSafe<int?>("ERNeuabschluss"),
                NeuAbschluesseDatum = r.GetSafe<DateTime?>("NeuabschlussDatum"),
                BWS = r.GetSafe<decimal?>("Bewertungssumme"),
                Gesellschaften = r["Gesellschaften"] as string,
                Tarife = r["Tarife"] as string,
                Tarifgruppen = r["Tarifgruppen"] as string,
                Beratungsbeginn = r.GetSafe<DateTime?>("Beratungsdatum"),
                NeuerRahmenvertrag = r.GetSafe<bool?>("NeuerRahmenvertrag"),
                VLHoehe = r.GetSafe<decimal?>("VLZuschuss"),
                VLBemerkung  = r["VLInfo"] as string
                };
        }

        public void Update()
        {
            // An Id of 0 marks a customer that has not been stored yet, and that choice is made
            // once before the type dispatch.
            bool create = this.dto!.Id == 0;
            switch ( this.dto )
            {
                case Kunde.HaushaltsDto h:
                    if ( create )
                        CreateHaushalt( h );
                    else 
                        SaveHaushalt( h );
                    break;
                // Any DTO that is neither a household nor a FirmenDto falls through to the default
                // and throws with its runtime type name.
                case Kunde.FirmenDto f:
                    if ( create )
                        CreateFirma( f );
                    else 
                        SaveFirma( f );
                    break;
                default:
                    throw new ApplicationException($"Speichern eines Kunden vom Typ {dto.GetType().Name} nicht implementiert!");
            }
            
        }
        /// <summary>
        /// Wraps the dispatch for callers that already hold an open connection and transaction. Id,
        /// Daten and DetailDaten stay unset, because Update reads only dto.
        /// </summary>
        public static void Update( Kunde.KundenDto k, IDbConnection Connection, IDbTransaction trans, IRisikenService? risikenService = null )
        {
            DetailsCreator dc = new ()
            {
                dto = k,
                Connection = Connection,
                trans = trans,
                risikenService = risikenService ?? new RisikenService(Connection)
            };
            dc.Update();
        }

        private void SaveHaushalt( Kunde.HaushaltsDto h )
        {
            // Titel is always written as an empty string, and Typ is forced to 1, whatever the DTO
            // holds.
            string sql =
                "UPDATE Kunden SET Nummer=@Nummer, Name=@Name, Titel=@Titel, Strasse=@Strasse, Hausnummer=@Hausnummer, "
                + "Landeskennzeichen=@Landeskennzeichen, Postleitzahl=@Postleitzahl, "
                + "Ort=@Ort, Status=@Status, Kennzeichen=@Kennzeichen, Bemerkung=@Bemerkung, Herkunft=@Herkunft, Alleinauftrag=@Alleinauftrag, SGIgnorieren=@SGIgnorieren, Updatedatum=GETDATE(), Mitarbeiter=@Mitarbeiter, Typ = 1 "
                + "WHERE ID=@KID";
            // The name column is filled from Haushaltsname(h) rather than a single DTO field, and
            // Mitarbeiter takes h.KBID.
            Connection.ExecuteNonQueryEx(sql, trans,
                "@KID", h.Id,
                "@Nummer", h.Nummer,
                "@Name", Haushaltsname( h ),
                "@Titel", "",
                "@Strasse", h.Adresse.Strasse,
                "@Hausnummer", h.Adresse.Hausnummer,
                "@Landeskennzeichen", h.Adresse.Landeskennzeichen,
                "@Postleitzahl", h.Adresse.Postleitzahl,
                "@Ort", h.Adresse.Ort,
                "@Status", h.Status,
                "@Kennzeichen", h.Kennzeichen,
                "@Bemerkung", h.Bemerkung,
                "@Herkunft", h.Herkunft,
                "@Alleinauftrag", h.Alleinauftrag,
                "@SGIgnorieren", h.SGIgnorieren,
                "@Mitarbeiter", h.KBID);
            // Person details are updated after the Kunden row, inside the same transaction, so a
            // failure there also rolls back the customer update.
            UpdatePersonenDetails( h );
        }
      }
  }
}
