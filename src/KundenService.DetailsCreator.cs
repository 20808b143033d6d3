/*
 * Writes detail data for a person, company and customer to the database, with every statement run
 * on the shared transaction trans over Connection. Save updates the Person row and inserts or
 * updates its bank accounts and contact entries. RabattvereinPerson checks that a company and its
 * person still match and returns that person's ID, and SaveRabattvereine validates and stores
 * discount-club memberships for a person ID. UpdateSteuern, UpdateVersorgungsziele and
 * UpdateWuensche each look for an existing row, choose INSERT or UPDATE, and read the row ID back
 * into the DTO with a trailing SELECT. Child lists use ID 0 for new rows, and invalid input is
 * rejected with a ValidationException whose first argument names the field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Alnolin.Agenta.Shared;
using BJ.DB;
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Options;
using Alnolin.Agenta.Kunde;
using Alnolin.Fib4.Shared;


namespace Alnolin.Agenta.DB
{
    public partial class KundenService
    {
        public partial class DetailsCreator
        {            
            /// <summary>
            /// Updates the Person row with ID p.Id, then inserts or updates each entry of p.Konten
            /// and p.Kommunikation, linking every row to person p.Id and customer k.Id.
            /// </summary>
            void Save(PersonenDto p, KundenDto k)
            {
                // Updatedatum and Username are set by the server through GETDATE() and
                // user_name(), not taken from the DTO.
                var sql =
                  @"UPDATE Person
                          SET PersonArt=@PersonArt, Vorname=@Vorname, Name=@Name, Geburtsname=@Geburtsname, Geburtsort=@Geburtsort, Geburtsdatum=@Geburtsdatum,
                              Geschlecht=@Geschlecht, Titel=@Titel, Anredepronomen=@Anrede,
                              Familienstand=@Familienstand, Gueterstand=@Gueterstand, Sterbedatum=@Sterbedatum,
                              Sozialversicherungsnummer=@Sozialversicherungsnummer, Updatedatum=GETDATE(), Username=user_name()
                          WHERE ID = @PID";
                // Geschlecht is cast to char and sent as a one-character string, not as its
                // numeric value.
                Connection.ExecuteNonQueryEx(sql, trans,
                    "@PID", p.Id,
                    "@PersonArt", p.Art, "@Vorname", p.Vorname, "@Name", p.Name,
                    "@Geburtsname", p.Geburtsname, "@Geburtsort", p.Geburtsort,
                    "@Geburtsdatum", p.Geburtsdatum, "@Geschlecht", ((char)p.Geschlecht).ToString(),
                    "@Titel", p.Titel, "@Anrede", p.Anredepronomen, "@Familienstand", p.Familienstand,
                    "@Gueterstand", p.Gueterstand, "@Sterbedatum", p.Sterbedatum,
                    "@Sozialversicherungsnummer", p.Sozialversicherungsnummer
                    );



                // The WHERE clause matches both Person and ID, so an account ID that belongs to
                // another person matches no row.
                sql = "UPDATE KUBankverbindung SET Kunden=@KID, IBAN=@IBAN, BIC=@BIC, Bank=@Bank, Kontoinhaber=@Inhaber, Freistellungsauftrag=@Freistellungsauftrag, Verwendungszweck=@Verwendungszweck, Kommentar=@Kommentar, Hauptbankverbindung=@Hauptbankverbindung, Updatedatum=GETDATE(), Username=user_name() WHERE Person = @PID AND ID = @BID";

                // Used for accounts with ID 0; the ID is drawn in code with Util.NewId rather than
                // generated by the database.
                var insert = @"INSERT INTO KUBankverbindung (ID, Kunden, Person, IBAN, BIC, Bank, Kontoinhaber, Freistellungsauftrag, Verwendungszweck, Kommentar, Hauptbankverbindung, Updatedatum, Username)
                 VALUES (@BID, @KID, @PID, @IBAN, @BIC, @Bank, @Inhaber, @Freistellungsauftrag, @Verwendungszweck, @Kommentar, @Hauptbankverbindung, GETDATE(), user_name())";
                // Set once any account is inserted, so the MaxID refresh below runs once after the
                // loop instead of once per row.
                var isInserted = false;

                // ix holds the count taken before the loop starts.
                for (int i = 0, ix = p.Konten.Count; i < ix; i++)
                {
                    var b = p.Konten[i];
                    if (b.ID == 0)
                    {
                        // The new key is written back into the DTO, so the caller's object holds
                        // the stored ID and a later Save of the same object updates that row
                        // instead of inserting it again.
                        b.ID = Util.NewId(Connection, trans, "KUBankverbindung", "ID");
                        Connection.ExecuteNonQueryEx(insert, trans, "@BID", b.ID, "@KID", k.Id, "@PID", p.Id,
                           "@Inhaber", b.Inhaber, "@Bank", b.Bank, "@IBAN", b.IBAN, "@BIC", b.BIC,
                           "@Verwendungszweck", b.Verwendungszweck, "@Kommentar", b.Kommentar,
                           "@Freistellungsauftrag", b.Freistellungsauftrag, "@Hauptbankverbindung", b.Hauptbankverbindung
                           );
                        isInserted = true;
                    }
                    else
                    {
                        Connection.ExecuteNonQueryEx(sql, trans, "@BID", b.ID, "@KID", k.Id, "@PID", p.Id,
                        "@Inhaber", b.Inhaber, "@Bank", b.Bank, "@IBAN", b.IBAN, "@BIC", b.BIC,
                        "@Verwendungszweck", b.Verwendungszweck, "@Kommentar", b.Kommentar,
                        "@Freistellungsauftrag", b.Freistellungsauftrag, "@Hauptbankverbindung", b.Hauptbankverbindung
                        );
                    }
                }
                // Sets the MaxID entry for KUBankverbindung in Tabellen to the highest ID in that
                // table after new keys were handed out by Util.NewId.
                if (isInserted)
                    Connection.ExecuteNonQueryEx("UPDATE Tabellen SET MaxID=(SELECT MAX(ID) FROM KUBankverbindung) WHERE Name = 'KUBankverbindung'", trans);


                // On update, Newsletter becomes '' when @Newsletter is 0. Otherwise a null or
                // empty stored value becomes '1' and any other stored value is kept. Example: with
                // the flag set, a stored NULL becomes '1' and a stored non-empty value stays
                // unchanged.
                sql = "UPDATE KUKommunikation SET Kunden=@KID, Art=@Art, Nummer=@Nummer, Bemerkung=@Bemerkung, Rueckruf=@Rueckruf, Korrespondenz=@Korrespondenz, Newsletter=CASE WHEN @Newsletter=0 THEN '' WHEN ISNULL(Newsletter,'')='' THEN '1' ELSE Newsletter END, Updatedatum=GETDATE(), Username=user_name() WHERE Person=@PID AND ID=@ID";
                // On insert the flag is mapped directly, 1 to '1' and anything else to ''.
                insert = @"INSERT INTO KUKommunikation (ID, Art, Kunden, Person, Nummer, Bemerkung, Rueckruf, Korrespondenz, Newsletter, Updatedatum, Username)
                 VALUES (@ID, @Art, @KID, @PID, @Nummer, @Bemerkung, @Rueckruf, @Korrespondenz, CASE WHEN @Newsletter=1 THEN '1' ELSE '' END, GETDATE(), user_name())";
                // Reset so the KUKommunikation counter is refreshed only when this second loop
                // inserts a row.
                isInserted = false;
                for (int i = 0, ix = p.Kommunikation.Count; i < ix; i++)
                {
                    var kkom = p.Kommunikation[i];
                    if (kkom.ID == 0)
                    {
                        kkom.ID = Util.NewId(Connection, trans, "KUKommunikation", "ID");
                        // Rueckruf receives Haupteintrag and Korrespondenz receives
                        // HasVertraulich; the SQL parameter names differ from the DTO property
                        // names.
                        Connection.ExecuteNonQueryEx(insert, trans, "@ID", kkom.ID, "@Art", kkom.Art, "@KID", k.Id,
                            "@PID", p.Id, "@Nummer", kkom.Nummer, "@Bemerkung", kkom.Bemerkung,
                            "@Rueckruf", kkom.Haupteintrag, "@Korrespondenz", kkom.HasVertraulich,"@Newsletter", kkom.HasNewsletter
                            );
                        isInserted = true;
                    }
                    else
                        Connection.ExecuteNonQueryEx(sql, trans, "@ID", kkom.ID, "@Art", kkom.Art, "@KID", k.Id,
                            "@PID", p.Id, "@Nummer", kkom.Nummer, "@Bemerkung", kkom.Bemerkung,
                            "@Rueckruf", kkom.Haupteintrag, "@Korrespondenz", kkom.HasVertraulich, "@Newsletter", kkom.HasNewsletter
                            );
                }
                // Same MaxID refresh as for the bank accounts, this time for KUKommunikation.
                if (isInserted)
                    Connection.ExecuteNonQueryEx("UPDATE Tabellen SET MaxID=(SELECT MAX(ID) FROM KUKommunikation) WHERE Name = 'KUKommunikation'", trans);
            }

            /// <summary>
            /// Reads the Kunden row firma.Id, joined to its Person row, and returns firma.Person
            /// after checking that the stored person matches. Companies with memberships must also
            /// meet a stricter rule on that person row.
            /// </summary>
            decimal RabattvereinPerson(FirmenDto firma)
            {
                // Only a Kunden row with Typ 2 is returned; a missing row or any other Typ leaves
                // the reader empty and fails the check below.
                using var command = RabattvereineCommand(
                    Connection,
                    trans,
                    "SELECT k.Person,p.ID,p.Kunden,p.PersonArt FROM Kunden k LEFT JOIN Person p ON p.ID=k.Person WHERE k.ID=@KID AND k.Typ=2",
                    ("@KID", firma.Id));
                using var reader = command.ExecuteReader();
                // A null k.Person is read as 0, so a company without a person passes only when
                // firma.Person is also 0.
                if (!reader.Read() ||
                    (reader.IsDBNull(0) ? 0M : reader.GetDecimal(0)) != firma.Person)
                    throw new ValidationException(
                        RabattvereineFeld,
                        "Die Firmenperson stimmt nicht mit diesem Unternehmen überein. Bitte das Unternehmen neu laden.");

                // The stricter check applies only to a Fib4FirmenDto with at least one membership;
                // a null or empty list skips it.
                if (firma is Alnolin.Fib4.Shared.Fib4FirmenDto fib4 &&
                    fib4.Rabattvereinsmitgliedschaften is {Count: > 0})
                {
                    // Requires a positive firma.Person whose Person row exists (p.ID not null) and
                    // has neither Kunden nor PersonArt set. Example: firma.Person 0 with one
                    // membership passes the first check (0 equals 0) but fails here.
                    var personBound = firma.Person > 0 &&
                        !reader.IsDBNull(1) &&
                        reader.IsDBNull(2)    &&
                        reader.IsDBNull(3);
                    if (!personBound)
                        throw new ValidationException(
                            RabattvereineFeld,
                            "Mitgliedschaften benötigen die eigene juristische Person dieses Unternehmens.");
                }

                // At this point firma.Person equals the stored k.Person.
                return firma.Person;
            }

            /// <summary>
            /// Checks each requested membership and inserts or updates it for personId. Items are
            /// handled in list order, so statements for earlier items have already run on trans
            /// when a later item throws.
            /// </summary>
            void SaveRabattvereine(FirmenDto firma, decimal personId)
            {
                // Any other firm type, or a null list, leaves the method without doing anything;
                // an empty list passes this check and the loop then writes nothing.
                if (firma is not Alnolin.Fib4.Shared.Fib4FirmenDto fib4 ||
                    fib4.Rabattvereinsmitgliedschaften is not {} requested)
                    return;

                // Loaded once, before any write. Stored memberships missing from the request are
                // neither deleted nor changed here, so they count in the club-uniqueness check.
                // Example: stored {Id 5, club 7} and a request holding only {Id 0, club 7} gives a
                // count of 2 and throws; adding {Id 5, club 9} to the request drops stored row 5
                // from the count and lets it pass.
                var current = KundenService.LoadRabattvereine(Connection, personId, trans);
                var submittedIds = new HashSet<decimal>();

                foreach (var item in requested)
                {
                    // A null entry rejects the whole request.
                    if (item is null)
                        throw new ValidationException(
                            RabattvereineFeld,
                            "Bitte eine gültige Mitgliedschaft eingeben.");

                    var results = new List<ValidationResult>();
                    // Id must be a whole number from 0 up to 18 nines, the largest whole value of
                    // decimal(18,0). Example: 12.5 truncates to 12, differs, and is rejected.
                    if (item.Id < 0 ||
                        item.Id > 999999999999999999M ||
                        decimal.Truncate(item.Id) != item.Id)
                        throw new ValidationException(
                            "Rabattvereinsmitgliedschaften.Id",
                            "Bitte eine gültige Mitgliedschaft auswählen.");

                    // Id 0 marks a new entry and may occur more than once; a positive Id seen
                    // twice is rejected.
                    if (item.Id > 0 && !submittedIds.Add(item.Id))
                        throw new ValidationException(
                            RabattvereineFeld,
                            "Eine Mitgliedschaft wurde mehrfach übermittelt. Bitte das Unternehmen neu laden.");

                    // When no stored row has this Id, existing is null and the lifted comparison
                    // below is false, so the item goes on to be validated.
                    var existing = current.FirstOrDefault(
                        row => row.Id == item.Id);
                    if (item.Id > 0 && existing is null)
                        throw new ValidationException(
                            "Rabattvereinsmitgliedschaften.Id",
                            "Diese Mitgliedschaft gehört nicht mehr zu diesem Unternehmen. Bitte das Unternehmen neu laden.");

                    // Unchanged references are kept as they are; only changes and new links
                    // are validated against the existing associations.
                    if (existing?.RabattvereinId == item.RabattvereinId)
                        continue;

                    // Runs the data-annotation rules on all properties. Only the first failure is
                    // reported, and its first member name forms the field path.
                    if (!Validator.TryValidateObject(
                            item,
                            new ValidationContext(item),
                            results,
                            validateAllProperties: true))
                    {
                        var result = results[0];
                        throw new ValidationException(
                            $"Rabattvereinsmitgliedschaften.{result.MemberNames.First()}",
                            result.ErrorMessage!);
                    }

                    // The referenced club must exist in Rabattvereine; the count must be exactly
                    // 1.
                    using var assoc = RabattvereineCommand(
                        Connection,
                        trans,
                        "SELECT COUNT(*) FROM Rabattvereine WHERE ID=@ID",
                        ("@ID", item.RabattvereinId));
                    if (Convert.ToInt32(assoc.ExecuteScalar()) != 1)
                        throw new ValidationException(
                            "Rabattvereinsmitgliedschaften.RabattvereinId",
                            "Bitte einen vorhandenen Rabattverein auswählen.");

                    // The club may appear only once among the memberships kept after this save:
                    // the submitted ones and the stored ones that were not submitted.
                    if (requested.Select(r => r?.RabattvereinId)
                            .Concat(current.Where(c => !requested.Any(r => r?.Id == c.Id)).Select(c => (decimal?)c.RabattvereinId))
                            .Count(id => id == item.RabattvereinId) > 1)
                        throw new ValidationException(
                            "Rabattvereinsmitgliedschaften.RabattvereinId",
                            "Dieser Rabattverein ist bei diesem Unternehmen bereits eingetragen.");

                    // Id 0 inserts a new link for personId.
                    if (item.Id == 0)
                    {
                        using var command = RabattvereineCommand(
                            Connection,
                            trans,
                            "INSERT INTO PersonenRabattvereine (Person,Rabattverein) VALUES (@PID,@RID); SELECT CAST(SCOPE_IDENTITY() AS decimal(18,0))",
                            ("@PID", personId),
                            ("@RID", item.RabattvereinId));
                        command.ExecuteScalar();
                    }
                    else
                    {
                        // Person=@PID in the WHERE clause limits the update to memberships of this
                        // person.
                        using var command = RabattvereineCommand(
                            Connection,
                            trans,
                            "UPDATE PersonenRabattvereine SET Rabattverein=@RID,Username=user_name(),Updatedatum=GETDATE() WHERE ID=@ID AND Person=@PID",
                            ("@ID", item.Id),
                            ("@PID", personId),
                            ("@RID", item.RabattvereinId));
                        command.ExecuteNonQuery();
                    }
                }
            }

            /// <summary>
            /// Inserts or updates the single Steuern row of person pid and stores its ID in s.ID.
            /// </summary>
            public void UpdateSteuern(Steuern s, decimal pid)
            {
                string sql;
                // The row count chooses between INSERT and UPDATE; the (int) cast unboxes the
                // COUNT(*) result.
                var count = (int)this.Connection.ExecuteEx("SELECT COUNT(*) FROM Steuern WHERE Person = @PID", trans, "@PID", pid);
                if (count == 0)
                    sql = @"INSERT INTO Steuern
                (Person, Steuernummer, TIN, Steuerklasse, Finanzamt, Kinderfreibetrag, Steuerberater, Steuerberaterhausnummer, SteuerberaterPLZ, SteuerberaterOrt, SteuerberaterTelefon, SteuerberaterHandy, SteuerberaterFax, SteuerberaterMail, SteuerberaterWebsite, Steuerberaterstrasse)
                VALUES
                (@PID, @Steuernummer, @TIN, @Steuerklasse, @Finanzamt, @Kinderfreibetrag, @SteuerberaterName, @SteuerberaterHausnummer, @SteuerberaterPostleitzahl, @SteuerberaterOrt, @SteuerberaterTelefon, @SteuerberaterHandy, @SteuerberaterFax, @SteuerberaterEMail, @SteuerberaterWebsite, @SteuerberaterStrasse)";
                else
                    sql = @"UPDATE Steuern SET Steuernummer=@Steuernummer, TIN=@TIN, Steuerklasse=@Steuerklasse, Finanzamt=@Finanzamt, Kinderfreibetrag=@Kinderfreibetrag, Steuerberater=@SteuerberaterName, Steuerberaterhausnummer=@SteuerberaterHausnummer, SteuerberaterPLZ=@SteuerberaterPostleitzahl, SteuerberaterOrt=@SteuerberaterOrt, SteuerberaterTelefon=@SteuerberaterTelefon, SteuerberaterHandy=@SteuerberaterHandy, SteuerberaterFax=@SteuerberaterFax, SteuerberaterMail=@SteuerberaterEMail, SteuerberaterWebsite=@SteuerberaterWebsite, Steuerberaterstrasse=@SteuerberaterStrasse WHERE Person=@PID";
                // The appended SELECT returns the row ID after either branch, so s.ID is set both
                // for a new row and for an existing one.
                s.ID = Convert.ToDecimal(Connection.ExecuteEx(sql + "; SELECT ID FROM Steuern WHERE Person=@PID", trans,
                    "@PID", pid, "@Steuernummer", s.Steuernummer, "@TIN", s.Steueridentifikationsnummer, "@Steuerklasse", s.Steuerklasse,
                    "@Finanzamt", s.Finanzamt,
                    "@Kinderfreibetrag", s.Kinderfreibetrag,
                    "@SteuerberaterName", s.SteuerberaterName,
                    "@SteuerberaterHausnummer", s.SteuerberaterHausnummer,
                    "@SteuerberaterPostleitzahl", s.SteuerberaterPostleitzahl,
                    "@SteuerberaterOrt", s.SteuerberaterOrt,
                    "@SteuerberaterTelefon", s.SteuerberaterTelefon,
                    "@SteuerberaterHandy", s.SteuerberaterHandy,
                    "@SteuerberaterFax", s.SteuerberaterFax,
                    "@SteuerberaterEMail", s.SteuerberaterEMail,
                    "@SteuerberaterWebsite", s.SteuerberaterWebsite,
                    "@SteuerberaterStrasse", s.SteuerberaterStrasse));

            }

            /// <summary>
            /// Checks the amounts, then in two steps writes the Versorgungsziele row of person pid
            /// and stores its ID in vz.ID.
            /// </summary>
            public void UpdateVersorgungsziele(VersorgungszieleDto vz, decimal pid)
            {
                // Pairs each amount with its field path so an error names the exact field.
                foreach (var amount in new[]
                {
                    ("Krankheit.RateMtl", vz.Krankheit.RateMtl),
                    ("Berufsunfaehigkeit.RateMtl", vz.Berufsunfaehigkeit.RateMtl),
                    ("Unfall.RateMtl", vz.Unfall.RateMtl),
                    ("Hinterbliebene.RateMtl", vz.Hinterbliebene.RateMtl),
                    ("Pflegefall.RateMtl", vz.Pflegefall.RateMtl),
                    ("Ruhestand.RateMtl", vz.Ruhestand.RateMtl),
                    ("Ruhestand.Einmalzahlung", vz.Ruhestand.Einmalzahlung)
                })
                {
                    // Amounts must be whole euros. Example: 150.50 truncates to 150, differs, and
                    // throws for "Versorgungsziele.Krankheit.RateMtl"; 150.00 passes.
                    if (decimal.Truncate(amount.Item2) != amount.Item2)
                        throw new ValidationException(
                            $"Versorgungsziele.{amount.Item1}",
                            "Dieser Versorgungsbetrag muss in ganzen Euro angegeben werden.");
                }

                string sql;
                // The row count chooses INSERT or UPDATE for priorities and KVBeitrag; the amounts
                // are written separately below.
                var count = Convert.ToInt32(this.Connection.ExecuteEx("SELECT COUNT(*) FROM Versorgungsziele WHERE Person = @PID", trans, "@PID", pid));
                if (count == 0)
                    sql = @"INSERT INTO Versorgungsziele (Person, Prio_Krankheit, Prio_Hinterbliebenen, Prio_Ruhestand, Prio_Berufsunfaehigkeit, Prio_Pflegefallabsicherung, Prio_Unfall, KVBeitragRente, Username, Updatedatum)
            VALUES (@PID, @PrioKrankheit, @PrioHinterbliebenen, @PrioRuhestand, @PrioBerufsunfaehigkeit, @PrioPflege, @PrioUnfall, @KVBeitrag, user_name(), GETDATE())";
                else
                    sql = @"UPDATE Versorgungsziele SET Prio_Krankheit=@PrioKrankheit, Prio_Hinterbliebenen=@PrioHinterbliebenen, Prio_Ruhestand=@PrioRuhestand, Prio_Berufsunfaehigkeit=@PrioBerufsunfaehigkeit, Prio_Pflegefallabsicherung=@PrioPflege, Prio_Unfall=@PrioUnfall, KVBeitragRente=@KVBeitrag, Username=user_name(), Updatedatum=GETDATE() WHERE Person=@PID";

                // Like UpdateSteuern, the trailing SELECT reads the ID back after either branch.
                vz.ID = Convert.ToDecimal(Connection.ExecuteEx(sql + "; SELECT ID FROM Versorgungsziele WHERE Person=@PID", trans,
                    "@PID", pid, "@PrioKrankheit", vz.Prios.Krankheit, "@PrioHinterbliebenen", vz.Prios.Hinterbliebene,
                    "@PrioRuhestand", vz.Prios.Ruhestand, "@PrioBerufsunfaehigkeit", vz.Prios.Berufsunfaehigkeit,
                    "@PrioPflege", vz.Prios.Pflegefall, "@PrioUnfall", vz.Prios.Unfall, "@KVBeitrag", vz.KVBeitrag));

                // This UPDATE only matches by Person, so it depends on the statement above having
                // created the row on first save.
                var updateBetraege = @"UPDATE Versorgungsziele SET ZieleinkommenKV=@KV, WertKV=@WertKV, ZieleinkommenBU=@BU, WertBU=@WertBU,
        ZieleinkommenUnfall=@Unfall, ZieleinkommenUnfallEinmalig=@UnfallEinmalig, WertUnfall=@WertUnfall,
        ZieleinkommenHinterbliebene=@Hinterbliebene, ZieleinkommenHinterbliebeneEinmalig=@HinterbliebeneEinmalig, WertHinterbliebene=@WertHinterbliebene,
        ZieleinkommenPflege=@Pflege, WertPflege=@WertPflege, SonderberechnungPflege=@PflegeDurchschnitt,
        RentenJahr=@RentenJahr, WertRuhestand=@WertRuhestand, WertRuhestandEinmalig=@RuhestandEinmalig, Inflation=@Inflation,
        Kapital=@Tilgung, KapitalJahr=@TilgungJahr, Kapitalwunsch=@Wunsch, KapitalwunschJahr=@WunschJahr, ZieleinkommenRente=@Rente, Bemerkung=@Bemerkung WHERE Person=@PID";
                                             // Besides the monthly need (BedarfMtl), each target
                                             // gets its RateMtl as its Wert column; a null
                                             // Bemerkung is stored as an empty string.
                                             this.Connection.ExecuteNonQuery(updateBetraege, trans,
                        "@PID", pid,
                        "@KV", vz.Krankheit.BedarfMtl, "@WertKV", vz.Krankheit.RateMtl,
                        "@BU", vz.Berufsunfaehigkeit.BedarfMtl, "@WertBU", vz.Berufsunfaehigkeit.RateMtl,
                        "@Unfall", vz.Unfall.BedarfMtl, "@UnfallEinmalig", vz.Unfall.BedarfEinmalig, "@WertUnfall", vz.Unfall.RateMtl,
                        "@Hinterbliebene", vz.Hinterbliebene.BedarfMtl, "@HinterbliebeneEinmalig", vz.Hinterbliebene.BedarfEinmalig, "@WertHinterbliebene", vz.Hinterbliebene.RateMtl,
                        "@Pflege", vz.Pflegefall.BedarfMtl, "@WertPflege", vz.Pflegefall.RateMtl,
                        "@PflegeDurchschnitt", vz.Pflegefall.Durchschnitt,
                        "@RentenJahr", vz.Ruhestand.Jahr, "@WertRuhestand", vz.Ruhestand.RateMtl,
                        "@RuhestandEinmalig", vz.Ruhestand.Einmalzahlung, "@Inflation", vz.Ruhestand.Inflation,
                        "@Tilgung", vz.Auszahlung.Tilgung, "@TilgungJahr", vz.Auszahlung.TilgungJahr,
                        "@Wunsch", vz.Auszahlung.Wunsch, "@WunschJahr", vz.Auszahlung.WunschJahr, "@Rente", vz.Auszahlung.Rente,
                        "@Bemerkung", vz.Bemerkung ?? ""
                        );
            }

            /// <summary>
            /// Passes the check straight to KundenPlanung.WuenscheErfasst.
            /// </summary>
            static bool WuenscheErfasst(WuenscheDto w) =>
                KundenPlanung.WuenscheErfasst(w);

            /// <summary>
            /// Inserts or updates the ZielWunsch row for customer kid and person pid, then stores
            /// its ID in w.ID.
            /// </summary>
            public void UpdateWuensche(WuenscheDto w, decimal pid, decimal kid)
            {
                // Looks up the row by customer and person together; the same person under another
                // customer is a separate row.
                var zielWunschId = this.Connection.ExecuteEx(
                    "SELECT ZielWunschId FROM ZielWunsch WHERE Kunden=@KID AND ZW_PersonID=@PID",
                    trans, "@KID", kid, "@PID", pid);

                // Convert.ToInt32 rounds a fractional pid and throws OverflowException for values
                // outside the int range.
                w.Person = Convert.ToInt32(pid);

                string sql;
                // INSERT is chosen only when the lookup result is null.
                if (zielWunschId == null)
                    sql = @"INSERT INTO ZielWunsch (Kunden, ZW_PersonID, ZW_Prio_Immobilienerwerb, ZW_Prio_Auszahlungsplan, ZW_Prio_Nachfolgeplanung, ZW_Prio_Ausbildung, ZW_Prio_Selbststaendigkeit, ZW_KostenLeer, ZW_KostenWann, ZW_Sonst, ZW_SonstBtr, ZW_SonstWann, ZW_LastUpdate)
            VALUES (@KID, @PID, @PrioImmo, @PrioAuszahlung, @PrioNachfolge, @PrioAusbildung, @PrioSelbststaendigkeit, @Kosten, @KostenJahr, @SonstArt, @SonstKapital, @SonstJahr, GETDATE())";
                else
                    sql = @"UPDATE ZielWunsch SET ZW_PersonID=@PID, ZW_Prio_Immobilienerwerb=@PrioImmo, ZW_Prio_Auszahlungsplan=@PrioAuszahlung, ZW_Prio_Nachfolgeplanung=@PrioNachfolge, ZW_Prio_Ausbildung=@PrioAusbildung, ZW_Prio_Selbststaendigkeit=@PrioSelbststaendigkeit, ZW_KostenLeer=@Kosten, ZW_KostenWann=@KostenJahr, ZW_Sonst=@SonstArt, ZW_SonstBtr=@SonstKapital, ZW_SonstWann=@SonstJahr, ZW_LastUpdate=GETDATE() WHERE Kunden=@KID AND ZW_PersonID=@PID";

                // The appended SELECT filters by the same two keys as the lookup; a null SonstArt
                // is stored as an empty string.
                w.ID = Convert.ToDecimal(Connection.ExecuteEx(sql + "; SELECT ZielWunschId FROM ZielWunsch WHERE ZW_PersonID=@PID AND Kunden=@KID", trans,
                    "@KID", kid, "@PID", pid, "@PrioImmo", w.PrioImmo, "@PrioAuszahlung", w.PrioAuszahlung, "@PrioNachfolge", w.PrioNachfolge, "@PrioAusbildung", w.PrioAusbildung,
                    "@PrioSelbststaendigkeit", w.PrioSelbstaendigkeit, "@Kosten", w.Kosten, "@KostenJahr", w.KostenJahr, "@SonstArt", w.SonstArt ?? "",
                    "@SonstKapital", w.SonstKapital, "@SonstJahr", w.SonstJahr));

            }
        }
    }
}
