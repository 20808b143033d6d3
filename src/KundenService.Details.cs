/*
 * Writes household and company customers, with their persons and person-related data, through
 * `Connection` inside the shared transaction `trans`. CreateHaushalt and CreateFirma assign new
 * keys and insert a Kunden row with Typ 1 or 2. A company also gets its own Person row, linked
 * through Kunden.Person. SaveFirma rewrites an existing company row instead. Both company paths
 * then write Firmendetails and BAV columns, then the persons through UpdatePersonenDetails, and
 * finally SaveRabattvereine. A ValidationException can be thrown partway through, after earlier
 * statements on `trans` have already run.
 */
using System.ComponentModel.DataAnnotations;
using BJ.DB;
using Alnolin.Agenta.Kunde;
using Alnolin.Agenta.Shared;
using Alnolin.Fib4.Shared;

namespace Alnolin.Agenta.DB;

public partial class KundenService
{
    public partial class DetailsCreator
    {
        /// <summary>
        /// Walks every person of the customer and writes it with UpdatePerson. It then writes each
        /// attached sub-object only when it is non-null, so a null sub-object leaves the stored
        /// data untouched. For a company, the person whose Id equals FirmenDto.Person is skipped.
        /// That row is the company's own Person record, which SaveFirma and CreateFirma maintain
        /// themselves.
        /// </summary>
        private void UpdatePersonenDetails(KundenDto h)
        {
            foreach(PersonenDto p in h.Personen)
            {
                // A household passes every person. For a company with Person 42 and persons 42 and
                // 57, only 57 is written here.
                if (h is not FirmenDto t || p.Id != t.Person)
                {
                    // This must come first, because for a new person (Id 0) UpdatePerson inserts
                    // the row and assigns p.Id. Every call below uses that Id as the owning person
                    // key.
                    UpdatePerson(p, h);
                    if (p.Einnahmen != null)
                    {
                        UpdateEinnahmen(p.Einnahmen, p.Id);
                    }

                    if (p.Ausgaben != null)
                    {
                        UpdateAusgaben(p.Ausgaben, p.Id);
                    }

                    if (p.Steuern != null)
                    {
                        UpdateSteuern(p.Steuern, p.Id);
                    }

                    if (p.AMVermoegen != null)
                    {
                        UpdateAMVermoegen(p.AMVermoegen, p.Id);
                    }

                    if (p.EthOeko != null)
                    {
                        UpdateAMEthOek(p.EthOeko, p.Id);
                    }

                    if (p.AMImmo != null)
                    {
                        UpdateAMImmo(p.AMImmo, p.Id);
                    }

                    if (p.AMRuhestand != null)
                    {
                        UpdateRuhestand(p.AMRuhestand, p.Id);
                    }

                    if (p.Versorgungsziele != null)
                    {
                        UpdateVersorgungsziele(p.Versorgungsziele, p.Id);
                    }

                    if (p.Wuensche != null)
                    {
                        // Non-null wishes are still skipped unless WuenscheErfasst accepts them.
                        // Unlike the other sub-objects, they also receive the customer Id h.Id.
                        if (WuenscheErfasst(p.Wuensche))
                        {
                            UpdateWuensche(p.Wuensche, p.Id, h.Id);
                        }
                    }

                    if (p.Vermoegensziele != null)
                    {
                        UpdateZieleVermoegen(p.Vermoegensziele, p.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Updates an existing company's Kunden row, then its Firmendetails and BAV data, then its
        /// persons, renames its own Person row, and saves Rabattvereine. RabattvereinPerson is
        /// evaluated before any of these writes, and its result is what SaveRabattvereine receives
        /// at the end.
        /// </summary>
        private void SaveFirma(FirmenDto f)
        {
            decimal personId = RabattvereinPerson(f);

            // ID is set to the same @KID it is matched on, so the key does not change. Typ is
            // forced to 2 and Updatedatum is taken from the database server clock.
            const string sql = $@"UPDATE Kunden SET ID=@KID, Nummer=@Nummer,Name=@Name,Alleinauftrag=@Alleinauftrag,Strasse=@Strasse,Hausnummer=@Hausnummer,Landeskennzeichen=@Landeskennzeichen,
                          Ort=@Ort,Postleitzahl=@Postleitzahl,Bemerkung=@Bemerkung,Herkunft=@Herkunft,Kennzeichen=@Kennzeichen,
                          SGIgnorieren=@SGIgnorieren,Status=@Status, Updatedatum=GETDATE(), Mitarbeiter=@Mitarbeiter, Typ = 2 WHERE ID=@KID";
            Connection.ExecuteNonQueryEx(sql, trans,
                "@KID", f.Id,
                "@Nummer", f.Nummer,
                "@Name", f.Name,
                "@Alleinauftrag", f.Alleinauftrag,
                "@Strasse", f.Adresse.Strasse,
                "@Hausnummer", f.Adresse.Hausnummer,
                "@Landeskennzeichen", f.Adresse.Landeskennzeichen,
                "@Ort", f.Adresse.Ort,
                "@Postleitzahl", f.Adresse.Postleitzahl,
                "@Bemerkung", f.Bemerkung,
                "@Herkunft", f.Herkunft,
                "@Kennzeichen", f.Kennzeichen,
                "@SGIgnorieren", f.SGIgnorieren,
                "@Status", f.Status,
                "@Mitarbeiter", f.KBID);

            SaveFirmendetails(f);
            UpdatePersonenDetails(f);
            // Renames the company's own Person row to the company name. It only matches when that
            // row is the one Kunden.Person points to, has no PersonArt, and belongs to this
            // customer or to none. A row failing any of these conditions is silently left as is.
            const string personSql = "UPDATE p SET Name=@Name, Updatedatum=GETDATE(), Username=user_name() FROM Person p INNER JOIN Kunden k ON k.Person=p.ID WHERE k.ID=@KID AND p.ID=@PID AND p.PersonArt IS NULL AND (p.Kunden=@KID OR p.Kunden IS NULL)";
            Connection.ExecuteNonQueryEx(personSql, trans, "@Name", f.Name, "@PID", f.Person, "@KID", f.Id);
            SaveRabattvereine(f, personId);
        }

        private void SaveFirmendetails(FirmenDto f)
        {
            // Branche 0 means "none" and is stored as NULL below. Any other value must be a
            // defined enum member, otherwise saving stops here before anything in Firmendetails is
            // written.
            if (f.Branche != 0 && !Enum.IsDefined(f.Branche))
            {
                throw new ValidationException(nameof(f.Branche), $@"Bitte eine vorhandene Branche auswaehlen.");
            }

            // A null or 0 Rechtsform is accepted and stored as NULL. Any other value must exist as
            // an ID in the Rechtsformen table.
            if (f.Rechtsform != null)
            {
                if (f.Rechtsform.Value != 0)
                {
                    using (var checkRechtsform = Connection.CreateCommand())
                    {
                        checkRechtsform.Transaction = trans;
                        checkRechtsform.CommandText = "SELECT COUNT(*) FROM Rechtsformen WHERE ID=@ID";
                        var rf = checkRechtsform.CreateParameter();
                        rf.ParameterName = "@ID";
                        rf.Value = f.Rechtsform.Value;
                        checkRechtsform.Parameters.Add(rf);
                        if (Convert.ToInt32(checkRechtsform.ExecuteScalar()) == 0)
                        {
                            throw new ValidationException(nameof(f.Rechtsform), $@"Bitte eine vorhandene Rechtsform auswaehlen.");
                        }
                    }
                }
            }

            // Makes sure a Firmendetails row exists for this customer, so the following UPDATE
            // always has a row to change. A first save therefore runs an INSERT with only Kunden
            // and then the UPDATE.
            const string checkSql = "SELECT COUNT(*) FROM Firmendetails WHERE Kunden=@KID";
            int anz = (int)Connection.ExecuteEx(checkSql, trans, "@KID", f.Id);
            if (anz == 0)
            {
                const string insertSql = "INSERT INTO Firmendetails (Kunden) VALUES (@KID)";
                Connection.ExecuteNonQueryEx(insertSql, trans, "@KID", f.Id);
            }

            const string sql = $@"UPDATE Firmendetails SET Gesellschaftsform=@Gesellschaftsform, Gewerbebilanztyp=@Gewerbebilanztyp, Ansprechpartner=@Ansprechpartner, Taetigkeit=@Taetigkeit,
                          Tarifgebunden=@Tarifgebunden, Tarifvertrag=@Tarifvertrag, Freelancer=@Freelancer, Mitarbeiter=@Mitarbeiter, BAV=@BAV, Dienstleistung=@Dienstleistung, VL=@VL,
                          Absatzschwerpunkt=@Absatzschwerpunkt, LetzteAenderung=GETDATE(), Username=user_name() WHERE Kunden=@KID";

            Connection.ExecuteNonQueryEx(sql, trans,
                "@KID", f.Id,
                "@Gesellschaftsform", f.Rechtsform is null || f.Rechtsform.Value == 0 ? DBNull.Value : f.Rechtsform.Value,
                "@Gewerbebilanztyp", f.Branche == 0 ? DBNull.Value : (int)f.Branche,
                "@Ansprechpartner", f.Ansprechpartner,
                "@Taetigkeit", f.Taetigkeit,
                "@Tarifgebunden", f.Tarifgebunden,
                "@Tarifvertrag", f.Tarifvertrag,
                "@Freelancer", f.AnzahlFreelancer,
                "@Mitarbeiter", f.AnzahlMitarbeiter,
                "@BAV", f.BAvImUnternehmen,
                "@Dienstleistung", f.Dienstleistung,
                "@VL", f.VermLeistungen,
                "@Absatzschwerpunkt", f.Absatzschwerpunkt);

            // Runs after the Firmendetails row is guaranteed to exist, because SaveBavDetails only
            // issues an UPDATE against it.
            SaveBavDetails(f);
        }

        /// <summary>
        /// Takes BAV data either from Fib4FirmenDto.BavDetails or, when absent, copies it from the
        /// older firma.BAV. In that copy, DateTime.MinValue dates become null. `toSave` is true
        /// only for the first source, and it decides whether Durchfuehrungswege and
        /// Finanzierungsform are overwritten. Data copied from firma.BAV never changes those two
        /// columns.
        /// </summary>
        private void SaveBavDetails(FirmenDto firma)
        {
            Fib4BAvDto? details = (firma as Fib4FirmenDto)?.BavDetails;
            bool toSave = details != null;
            if (details == null)
            {
                // With neither source present, no BAV column is touched at all.
                if (firma.BAV == null) { return; }
                BAvDto old = firma.BAV;
                details = new()
                {
                    Durchdringung = old.Durchdringung,
                    DurchdringungDatum = old.DurchdringungDatum is DateTime d && d != DateTime.MinValue ? old.DurchdringungDatum : null,
                    NeuAbschluesse = old.NeuAbschluesse,
                    NeuAbschluesseDatum = old.NeuAbschluesseDatum is DateTime nah && nah != DateTime.MinValue ? old.NeuAbschluesseDatum : null,
                    BWS = old.BWS,
                    Gesellschaften = old.Gesellschaften,
                    Tarife = old.Tarife,
                    Tarifgruppen = old.Tarifgruppen,
                    Beratungsbeginn = old.Beratungsbeginn is DateTime beb && beb != DateTime.MinValue ? old.Beratungsbeginn : null,
                    NeuerRahmenvertrag = old.NeuerRahmenvertrag,
                    VLHoehe = old.VLHoehe,
                    VLBemerkung = old.VLBemerkung,
                };
            }
            var valid = new List<ValidationResult>();
            // Checks all annotated properties, not just required ones. Only the first failure is
            // reported, with its member name prefixed by "BavDetails.".
            if (!Validator.TryValidateObject(details, new(details), valid, true))
            {
                var first = valid[0];
                throw new ValidationException("BavDetails." + first.MemberNames.First(), first.ErrorMessage);
            }

            if (details.Durchfuehrungswege != null)
            {
                // Masking with -16 keeps every bit except the lowest four. Values using only those
                // four bits need no database check. Any higher bits must equal the ones already
                // stored. Example: new value 19 gives 16, stored value 3 gives 0, so the save is
                // rejected.
                if ((details.Durchfuehrungswege & -16) != 0)
                {
                    const string selectSql = $"SELECT Durchfuehrungswege FROM Firmendetails WHERE Kunden=@KID";
                    using (var checkWege = Connection.CreateCommand())
                    {
                        checkWege.Transaction = trans;
                        checkWege.CommandText = selectSql;
                        var kid = checkWege.CreateParameter();
                        kid.ParameterName = "@KID";
                        kid.Value = firma.Id;
                        checkWege.Parameters.Add(kid);
                        var storedValue = checkWege.ExecuteScalar();
                        // A NULL column counts as 0, so for a row without stored
                        // Durchfuehrungswege every bit above the lowest four must be clear.
                        int stored = storedValue is DBNull ? 0 : Convert.ToInt32(storedValue);
                        if ((details.Durchfuehrungswege & -16) != (stored & -16))
                        {
                            throw new ValidationException("BavDetails.Durchfuehrungswege", $@"Bitte vorhandene Durchfuehrungswege auswaehlen.");
                        }
                    }
                }
            }

            // The CASE expressions keep the stored Durchfuehrungswege and Finanzierungsform when
            // @Auswahl is 0. All other BAV columns are always overwritten, with NULL for missing
            // values.
            const string detailSql = @"UPDATE Firmendetails SET Durchfuehrungswege=CASE WHEN @Auswahl=1 THEN @Wege ELSE Durchfuehrungswege END,
        Finanzierungsform=CASE WHEN @Auswahl=1 THEN @Finanzierung ELSE Finanzierungsform END, ERDurchdringungsquote=@Durchdringung, ERDurchdringungsquoteZeit=@DurchdringungDatum,
        ERNeuabschluss=@Neuabschluesse, ERNeuabschlussZeit=@NeuabschlussDatum, Bewertungssumme=@BWS, Gesellschaften=@Gesellschaften, Tarife=@Tarife, Tarifgruppen=@Tarifgruppen,
        Beratungsbeginn=@Beratungsbeginn, NeuerRahmenvertrag=@Rahmenvertrag, VLZuschuss=@VL, VLInfo=@VLBemerkung WHERE Kunden=@KID";
            Connection.ExecuteNonQueryEx(detailSql, trans,
                "@KID", firma.Id,
                "@Auswahl", toSave,
                "@Wege", (object?)details.Durchfuehrungswege ?? DBNull.Value,
                "@Finanzierung", (object?)details.Finanzierung ?? DBNull.Value,
                "@Durchdringung", (object?)details.Durchdringung ?? DBNull.Value,
                "@DurchdringungDatum", (object?)details.DurchdringungDatum ?? DBNull.Value,
                "@Neuabschluesse", (object?)details.NeuAbschluesse ?? DBNull.Value,
                "@NeuabschlussDatum", (object?)details.NeuAbschluesseDatum ?? DBNull.Value,
                "@BWS", (object?)details.BWS ?? DBNull.Value,
                "@Gesellschaften", (object?)details.Gesellschaften ?? DBNull.Value,
                "@Tarife", (object?)details.Tarife ?? DBNull.Value,
                "@Tarifgruppen", (object?)details.Tarifgruppen ?? DBNull.Value,
                "@Beratungsbeginn", (object?)details.Beratungsbeginn ?? DBNull.Value,
                "@Rahmenvertrag", (object?)details.NeuerRahmenvertrag ?? DBNull.Value,
                "@VL", (object?)details.VLHoehe ?? DBNull.Value,
                "@VLBemerkung", (object?)details.VLBemerkung ?? DBNull.Value);
        }

        /// <summary>
        /// Picks the name of the first resident whose Art is Kunde, otherwise the first resident's
        /// name, otherwise a placeholder built from "Neuer", KundenService.PlaceholderSpace and
        /// "Haushalt". If the Kunde resident's Name is null, the first resident's name is used
        /// instead.
        /// </summary>
        private static string Haushaltsname(HaushaltsDto h)
        {
            return h.Bewohner.FirstOrDefault(p => p.Art == Personenarten.Kunde)?.Name ??
                h.Bewohner.FirstOrDefault()?.Name ??
                $"Neuer{KundenService.PlaceholderSpace}Haushalt";
        }

        /// <summary>
        /// Assigns h.Id and h.Nummer through Util.NewKeys, so the DTO carries its new keys back to
        /// the caller. It then inserts the Kunden row with Typ 1 and writes the persons.
        /// </summary>
        private void CreateHaushalt(HaushaltsDto h)
        {
            string name = Haushaltsname(h);
            (h.Id, h.Nummer) = Util.NewKeys(Connection, trans, "Kunden", "Nummer", "ID");
            const string sql = @"INSERT INTO Kunden (ID, Nummer, Name, Bemerkung, Status, Kennzeichen, Alleinauftrag, Herkunft, SGIgnorieren, Strasse, Hausnummer, Landeskennzeichen, Postleitzahl, Ort, Mitarbeiter, Typ) VALUES (@KID, @Nummer, @Name, @Bemerkung, @Status, @Kennzeichen, @Alleinauftrag, @Herkunft, @SGIgnorieren, @Strasse, @Hausnummer, @Landeskennzeichen, @Postleitzahl, @Ort, @MAID, 1)";
            Connection.ExecuteNonQueryEx(sql, trans,
                "@KID", h.Id,
                "@Nummer", h.Nummer,
                "@Name", name,
                "@Bemerkung", h.Bemerkung,
                "@Status", h.Status,
                "@Kennzeichen", h.Kennzeichen,
                "@Alleinauftrag", h.Alleinauftrag,
                "@Herkunft", h.Herkunft,
                "@SGIgnorieren", h.SGIgnorieren,
                "@Strasse", h.Adresse.Strasse,
                "@Hausnummer", h.Adresse.Hausnummer,
                "@Landeskennzeichen", h.Adresse.Landeskennzeichen,
                "@Postleitzahl", h.Adresse.Postleitzahl,
                "@Ort", h.Adresse.Ort,
                "@MAID", h.KBID);
            Util.UpdateTabellen(Connection, trans, "Kunden", h.Id, h.Nummer!);
            // Must follow the Kunden insert, since new persons are inserted with Kunden set to
            // h.Id.
            UpdatePersonenDetails(h);
        }

        /// <summary>
        /// Inserts the Kunden row with Typ 2 and Person NULL, because the company's Person Id is
        /// not allocated yet. It then creates that Person row and links it with a second UPDATE.
        /// The Person row gets no Kunden and no PersonArt, which matches the conditions SaveFirma
        /// later uses to rename it.
        /// </summary>
        private void CreateFirma(FirmenDto f)
        {
            (f.Id, f.Nummer) = Util.NewKeys(Connection, trans, "Kunden", "Nummer", "ID");
            const string sql = @"INSERT INTO Kunden (ID, Nummer, Name, Bemerkung, Status, Kennzeichen, Alleinauftrag, Herkunft, SGIgnorieren, Strasse, Hausnummer, Landeskennzeichen, Postleitzahl, Ort, Mitarbeiter, Typ, Person) VALUES (@KID, @Nummer, @Name, @Bemerkung, @Status, @Kennzeichen, @Alleinauftrag, @Herkunft, @SGIgnorieren, @Strasse, @Hausnummer, @Landeskennzeichen, @Postleitzahl, @Ort, @MAID, 2, @Person)";
            Connection.ExecuteNonQueryEx(sql, trans,
                "@KID", f.Id,
                "@Nummer", f.Nummer,
                "@Name", f.Name,
                "@Bemerkung", f.Bemerkung,
                "@Status", f.Status,
                "@Kennzeichen", f.Kennzeichen,
                "@Alleinauftrag", f.Alleinauftrag,
                "@Herkunft", f.Herkunft,
                "@SGIgnorieren", f.SGIgnorieren,
                "@Strasse", f.Adresse.Strasse,
                "@Hausnummer", f.Adresse.Hausnummer,
                "@Landeskennzeichen", f.Adresse.Landeskennzeichen,
                "@Postleitzahl", f.Adresse.Postleitzahl,
                "@Ort", f.Adresse.Ort,
                "@MAID", f.KBID,
                "@Person", DBNull.Value);
            Util.UpdateTabellen(Connection, trans, "Kunden", f.Id, f.Nummer!);
            // f.Person is set before UpdatePersonenDetails runs, so the company's own person is
            // skipped there, as in SaveFirma.
            f.Person = Util.NewId(Connection, trans, "Person", "ID");
            const string pers = "INSERT INTO Person (ID,Kunden,PersonArt,Name,Updatedatum,Username) VALUES (@PID,NULL,NULL,@Name,GETDATE(),user_name())";
            Connection.ExecuteNonQueryEx(pers, trans, "@PID", f.Person, "@Name", f.Name);
            Util.UpdateTabellen(Connection, trans, "Person", f.Person, "1");
            const string upd = "UPDATE Kunden SET Person=@PID WHERE ID=@KID";
            Connection.ExecuteNonQueryEx(upd, trans, "@PID", f.Person, "@KID", f.Id);
            SaveFirmendetails(f);
            UpdatePersonenDetails(f);
            // Unlike SaveFirma, this passes the newly created company Person Id directly, not a
            // value from RabattvereinPerson.
            SaveRabattvereine(f, f.Person);
        }

        /// <summary>
        /// ID 0 marks an unsaved record, which is inserted. Any other ID updates the row with that
        /// ID.
        /// </summary>
        public void UpdateEinnahmen(Einnahmen e, decimal pid)
        {
            if (e.ID == 0)
            {
                Create(e, pid);
            }
            else
            {
                Save(e, pid);
            }
        }

        private void Create(Einnahmen e, decimal pid)
        {
            const string sql = @"INSERT INTO Einnahmen
                             (Person, EI_EinkBrutto_pm, EI_AnzahlGehalt, EI_SozEink_pa, EI_Gehaltsfortzahlung,
                              EI_EinkBrutto_pa, EI_Berechnungsgrundlage, EI_EinkNetto_pm, EI_EinkzuVerJahr_pa, Updatedatum)
                             VALUES
                             (@PID, @BruttoMonatlich, @AnzahlGehaelter, @SozVerspflichtigesEinkommen, @Gehaltsfortzahlung,
                              @BruttoJaehrlich, @Berechnungsgrundlage, @NettoMonatlich, @ZuVersteuerndesEinkommen, GETDATE()); SELECT SCOPE_IDENTITY();";

            // The new identity comes back from SCOPE_IDENTITY in the same batch. It is written
            // into e.ID, so a later call for the same object updates instead of inserting again.
            e.ID = Convert.ToInt32(Connection.ExecuteEx(sql, trans,
                "@PID", pid,
                "@BruttoMonatlich", e.BruttoMonatlich,
                "@AnzahlGehaelter", e.AnzahlGehaelter,
                "@SozVerspflichtigesEinkommen", e.SozVerspflichtigesEinkommen,
                "@Gehaltsfortzahlung", e.Gehaltsfortzahlung,
                "@BruttoJaehrlich", e.BruttoJaehrlich,
                "@Berechnungsgrundlage", e.Berechnungsgrundlage,
                "@NettoMonatlich", e.NettoMonatlich,
                "@ZuVersteuerndesEinkommen", e.ZuVersteuerndesEinkommen
            ));
        }

        private void Save(Einnahmen e, decimal pid)
        {
            // Person is rewritten as well, so the record is reassigned to `pid` on every save. An
            // ID matching no row changes nothing and raises no error.
            const string sql = @"UPDATE Einnahmen SET
                             Person = @PID, EI_EinkBrutto_pm = @BruttoMonatlich, EI_AnzahlGehalt = @AnzahlGehaelter,
                             EI_SozEink_pa = @SozVerspflichtigesEinkommen, EI_Gehaltsfortzahlung = @Gehaltsfortzahlung,
                             EI_EinkBrutto_pa = @BruttoJaehrlich, EI_Berechnungsgrundlage = @Berechnungsgrundlage,
                             EI_EinkNetto_pm = @NettoMonatlich, EI_EinkzuVerJahr_pa = @ZuVersteuerndesEinkommen, Updatedatum = GETDATE()
                             WHERE ID = @EID";

            Connection.ExecuteNonQuery(sql, trans,
                "@PID", pid,
                "@BruttoMonatlich", e.BruttoMonatlich,
                "@AnzahlGehaelter", e.AnzahlGehaelter,
                "@SozVerspflichtigesEinkommen", e.SozVerspflichtigesEinkommen,
                "@Gehaltsfortzahlung", e.Gehaltsfortzahlung,
                "@BruttoJaehrlich", e.BruttoJaehrlich,
                "@Berechnungsgrundlage", e.Berechnungsgrundlage,
                "@NettoMonatlich", e.NettoMonatlich,
                "@ZuVersteuerndesEinkommen", e.ZuVersteuerndesEinkommen,
                "@EID", e.ID
            );
        }

        /// <summary>
        /// For a new person, Create runs first and sets p.Id. Save then runs for new and existing
        /// persons alike. Risiken and Zusammenarbeit come last, since both need a valid p.Id.
        /// </summary>
        public void UpdatePerson(PersonenDto p, KundenDto k)
        {
            if (p.Id == 0)
            {
                Create(p, k);
            }

            Save(p, k);
            UpdateRisiken(p);
            UpdateZusammenarbeit(p);
        }

        /// <summary>
        /// A null Risiken is ignored. A new Risiken object (Id 0) with no entries is ignored too,
        /// so no empty record is created. Otherwise the asynchronous service call is waited on
        /// synchronously within `trans`. Person.Risiken is then set to the Risiken Id as it stands
        /// after that call.
        /// </summary>
        private void UpdateRisiken(PersonenDto p)
        {
            var risiken = p.Risiken;
            if (risiken == null) { return; }
            if (risiken.Id == 0)
            {
                if (!HatRisikoangaben(risiken))
                {
                    return; // angelegt wurde nur das Grundobjekt, nichts eingegeben
                }
            }

            risikenService.Update(trans, risiken, 0).ConfigureAwait(false).GetAwaiter().GetResult();
            const string setRiskid = "UPDATE Person SET Risiken=@RID WHERE ID=@PID";
            Connection.ExecuteNonQueryEx(setRiskid, trans, "@RID", risiken.Id, "@PID", p.Id);
        }

        /// <summary>
        /// Returns true as soon as any field differs from its "nothing entered" state. That state
        /// is null, blank text, the Kein/Keinen/Keiner enum values, Ausbildung -1,
        /// BeruflicheGefahren 0, or a false flag. Example: only Raucher set to true returns true,
        /// so the record is saved.
        /// </summary>
        private static bool HatRisikoangaben(Risiken r)
        {
            return r.Groesse != null ||
                   r.Gewicht != null ||
                   !string.IsNullOrWhiteSpace(r.ErlernterBeruf) ||
                   r.Abschluss != Risiken.Schulabschluss.Kein ||
                   (int)r.Ausbildung != -1 ||
                   r.AbgeschAusbildung != Risiken.AbgeschlosseneAusbildung.Keinen ||
                   r.Hobby != null ||
                   r.BeruflicheGefahren != 0 ||
                   r.SonstGefahren != Risiken.SonstigeGefahren.Keiner ||
                   r.Fragen ||
                   r.Raucher ||
                   r.Motorradfahrer ||
                   r.GGF != null ||
                   r.Aufsichtfuehrend != null ||
                   r.LeitendTaetig != null ||
                   r.Kirche != null ||
                   !string.IsNullOrWhiteSpace(r.Konfession);
        }

        /// <summary>
        /// Allocates the Person Id through Util.NewId and inserts the base columns, with Kunden set
        /// to k.Id. That customer Id must therefore already be assigned. Geschlecht is stored as a
        /// one-character string made by casting the enum's value to char.
        /// </summary>
        private void Create(PersonenDto p, KundenDto k)
        {
            p.Id = Util.NewId(Connection, trans, "Person", "ID");
            const string sql = @"INSERT INTO Person (Id, PersonArt, Vorname, Name, Geburtsname, Geburtsort, Geburtsdatum, Geschlecht, Titel, Anredepronomen, Familienstand, Gueterstand, Sterbedatum, Sozialversicherungsnummer, Kunden, Updatedatum, Username)
                        VALUES (@PID, @PersonArt, @Vorname, @Name, @Geburtsname, @Geburtsort, @Geburtsdatum, @Geschlecht, @Titel, @Anrede, @Familienstand, @Gueterstand, @Sterbedatum, @Sozialversicherungsnummer, @KID, GETDATE(), user_name())";
            Connection.ExecuteNonQueryEx(sql, trans,
                "@PID", p.Id,
                "@PersonArt", p.Art,
                "@Vorname", p.Vorname,
                "@Name", p.Name,
                "@Geburtsname", p.Geburtsname,
                "@Geburtsort", p.Geburtsort,
                "@Geburtsdatum", p.Geburtsdatum,
                "@Geschlecht", ((char)p.Geschlecht).ToString(),
                "@Titel", p.Titel,
                "@Anrede", p.Anredepronomen,
                "@Familienstand", p.Familienstand,
                "@Gueterstand", p.Gueterstand,
                "@Sterbedatum", p.Sterbedatum,
                "@Sozialversicherungsnummer", p.Sozialversicherungsnummer,
                "@KID", k.Id);
            Util.UpdateTabellen(Connection, trans, "Person", p.Id, "1");
        }
    }
}
