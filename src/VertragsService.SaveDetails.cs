/*
 * Writes the line-specific detail fields of one contract inside the service's current transaction.
 * Update reads the first DTO in dtos and tests its runtime type against each detail DTO type in
 * turn. It hands the DTO to the matching Save method. A DTO that matches no type either returns
 * quietly, when OhneDetails says so, or throws. Several Save methods first run static checks that
 * throw ValidationException before their own SQL runs. Each then sends one parameterised UPDATE
 * keyed on the contract id, and some then rebuild child rows keyed on the detail row id. All
 * statements share the Connection and Transaction members.
 */
using BJ.DB;
using Alnolin.Agenta.Vertrag;
using System;

namespace Alnolin.Agenta.DB
{
    public partial class VertragsService : DataService<Vertrag.VertragsDto>, IVertragsService
    {
        private partial class DetailsCreator
        {
            /// <summary>
            /// Picks the Save method by runtime type and stops at the first match, so at most one
            /// Save method runs per call.
            /// </summary>
            public void Update()
            {
                // Only the first element of dtos is read here; any further DTOs in the collection
                // are not looked at by this method.
                VertragsDto vertragsDto = dtos[0];
                // An 'is' test also matches derived types, so if one DTO type derives from
                // another, whichever check comes first takes it; keep that in mind before
                // reordering these checks.
                if (vertragsDto is BHDto bh)
                {
                    SaveBH(bh);
                    return;
                }

                if (vertragsDto is HRDto hr)
                {
                    SaveHR(hr);
                    return;
                }

                if (vertragsDto is BLVDto blv)
                {
                    SaveBLV(blv);
                    return;
                }

                if (vertragsDto is FRSDto frs)
                {
                    SaveFRS(frs);
                    return;
                }

                if (vertragsDto is VMDto vm)
                {
                    SaveVM(vm);
                    return;
                }

                if (vertragsDto is GVDto gv)
                {
                    SaveGV(gv);
                    return;
                }

                if (vertragsDto is GLDto gl)
                {
                    SaveGL(gl);
                    return;
                }

                if (vertragsDto is KFZDto kfz)
                {
                    SaveKFZ(kfz);
                    return;
                }

                if (vertragsDto is MADto ma)
                {
                    SaveMA(ma);
                    return;
                }

                if (vertragsDto is PHDto ph)
                {
                    SavePH(ph);
                    return;
                }

                if (vertragsDto is RSDto rs)
                {
                    SaveRS(rs);
                    return;
                }

                if (vertragsDto is TVDto tv)
                {
                    SaveTV(tv);
                    return;
                }

                if (vertragsDto is TRADto tra)
                {
                    SaveTRA(tra);
                    return;
                }

                if (vertragsDto is VHDto vh)
                {
                    SaveVH(vh);
                    return;
                }

                if (vertragsDto is VGVDto vgv)
                {
                    SaveVGV(vgv);
                    return;
                }

                if (vertragsDto is GUVDto guv)
                {
                    SaveGUV(guv);
                    return;
                }

                if (vertragsDto is PUVDto puv)
                {
                    SavePUV(puv);
                    return;
                }

                if (vertragsDto is GRVDto grv)
                {
                    SaveGRV(grv);
                    return;
                }

                if (vertragsDto is BeamtenversorgungDto beamtenversorgung)
                {
                    SaveBeamtenversorgung(beamtenversorgung);
                    return;
                }

                if (vertragsDto is VersorgungswerkDto versorgungswerk)
                {
                    SaveVersorgungswerk(versorgungswerk);
                    return;
                }

                if (vertragsDto is BVDto bv)
                {
                    SaveBV(bv);
                    return;
                }

                if (vertragsDto is FRVDto frv)
                {
                    SaveFRV(frv);
                    return;
                }

                if (vertragsDto is RVDto rv)
                {
                    SaveRV(rv);
                    return;
                }

                if (vertragsDto is KLVDto klv)
                {
                    SaveKLV(klv);
                    return;
                }

                if (vertragsDto is RLVDto rlv)
                {
                    SaveRLV(rlv);
                    return;
                }

                if (vertragsDto is EUVDto euv)
                {
                    SaveEUV(euv);
                    return;
                }

                if (vertragsDto is GFVDto gfv)
                {
                    SaveGFV(gfv);
                    return;
                }

                if (vertragsDto is SGDto sg)
                {
                    SaveSG(sg);
                    return;
                }

                if (vertragsDto is URDto ur)
                {
                    SaveUR(ur);
                    return;
                }

                if (vertragsDto is MODto mo)
                {
                    SaveMO(mo);
                    return;
                }

                if (vertragsDto is IPRDto ipr)
                {
                    SaveIPR(ipr);
                    return;
                }

                if (vertragsDto is GKVDto gkv)
                {
                    SaveGKV(gkv);
                    return;
                }

                if (vertragsDto is KVVDto kvv)
                {
                    SaveKVV(kvv);
                    return;
                }

                if (vertragsDto is KVZDto kvz)
                {
                    SaveKVZ(kvz);
                    return;
                }

                if (vertragsDto is KVBDto kvb)
                {
                    SaveKVB(kvb);
                    return;
                }

                if (vertragsDto is KPZDto kpz)
                {
                    SaveKPZ(kpz);
                    return;
                }

                if (vertragsDto is KVPDto kvp)
                {
                    SaveKVP(kvp);
                    return;
                }

                if (vertragsDto is KVADto kva)
                {
                    SaveKVA(kva);
                    return;
                }

                if (vertragsDto is FLVDto flv)
                {
                    SaveFLV(flv);
                    return;
                }

                if (vertragsDto is BSDDto bsd)
                {
                    SaveBSD(bsd);
                    return;
                }

                if (vertragsDto is BSVDto bsv)
                {
                    SaveBSV(bsv);
                    return;
                }

                if (vertragsDto is BETDto bet)
                {
                    SaveBET(bet);
                    return;
                }

                if (vertragsDto is DEPDto dep)
                {
                    SaveDEP(dep);
                    return;
                }

                if (vertragsDto is DVMDto dvm)
                {
                    SaveDVM(dvm);
                    return;
                }

                if (vertragsDto is FIZDto fiz)
                {
                    SaveFIZ(fiz);
                    return;
                }

                if (vertragsDto is FondsDto fonds)
                {
                    SaveFonds(fonds);
                    return;
                }

                // This is the last type check; a DTO that gets past it falls through to the
                // OhneDetails test and the exception below.
                if (vertragsDto is ZinsprodukteDto zinsprodukt)
                {
                    SaveZinsprodukt(zinsprodukt);
                    return;
                }

                // This is reached only when the DTO matches none of the types above. It throws
                // instead of silently skipping, so the surrounding transaction cannot finish with
                // the details unsaved. A line without details has none to save.
                if (OhneDetails(vertragsDto)) return;
                throw new ApplicationException("Speichern der " + Sparte + " nicht implementiert!");
            }

            /// <summary>
            /// Runs every check in order and stops at the first failure, so the user sees one
            /// ValidationException naming that field's label. The eight amounts go through
            /// ValidateCentbetrag, and Bedingungswerk may have at most 200 characters.
            /// </summary>
            private static void ValidateBH(BHDto v)
            {
                ValidateCentbetrag(v.Personenschaeden, "Personenschäden");
                ValidateCentbetrag(v.Sachschaeden, "Sachschäden");
                ValidateCentbetrag(v.Vermoegensschaeden, "Vermögensschäden");
                ValidateCentbetrag(v.Versicherungssumme, "Versicherungssumme");
                ValidateCentbetrag(v.Taetigkeitsschaeden, "Tätigkeitsschäden");
                ValidateCentbetrag(v.Selbstbehalt, "Selbstbehalt");
                ValidateCentbetrag(v.Jahresumsatz, "Jahresumsatz");
                ValidateCentbetrag(v.LohnGehaltssumme, "Lohn und Gehalt");
                ValidateTextLength(v.Bedingungswerk, 200, "Bedingungswerk");
            }

            private void SaveBH(BHDto v)
            {
                // Validation runs before the UPDATE, so a rejected value leaves the versBH row and
                // its Betriebsarten unchanged.
                ValidateBH(v);
                // Several parameter names differ from their column names, for example
                // VollzeitMitarbeiter takes @AnzVollzeitMitarbeiter and
                // ErweiterteProdukthaftpflicht takes @ErweiterteProduktionshaftpflicht. Rename
                // columns and parameters together.
                string sql = "UPDATE versBH SET Personenschaeden=@Personenschaeden, Auszubildende=@Auszubildende,Sachschaeden=@Sachschaeden,Vermoegensschaeden=@Vermoegensschaeden,Versicherungssumme=@Versicherungssumme,Taetigkeitsschaeden=@Taetigkeitsschaeden,Selbstbehalt=@Selbstbehalt,Maximierung=@Maximierung,Privathaftpflicht=@Privathaftpflicht,Tierhaftpflicht=@Tierhaftpflicht,Hundehaftpflicht=@Hundehaftpflicht,Pferdehaftpflicht=@Pferdehaftpflicht,Gewaesserschadenhaftpflicht=@Gewaesserschadenhaftpflicht,Aushilfen=@Aushilfen,Jahresumsatz=@Jahresumsatz,LohnGehaltssumme=@LohnGehaltssumme,VollzeitMitarbeiter=@AnzVollzeitMitarbeiter,TeilzeitMitarbieter=@AnzTeilzeitMitarbeiter,ErweiterteProdukthaftpflicht=@ErweiterteProduktionshaftpflicht,UpdateGarantie=@UpdateGarantie,BesondereEinschluesse=@BesondereEinschluesse,Bedingungswerk=@Bedingungswerk WHERE Vertraege=@VID";
                // Arguments come as alternating name/value pairs and are matched by name, so their
                // order need not follow the SQL; for example @Aushilfen gets v.AnzAushilfen and
                // @Auszubildende gets v.AnzAzubis.
                Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@Personenschaeden", v.Personenschaeden, "@Auszubildende", v.AnzAzubis, "@Sachschaeden", v.Sachschaeden, "@Vermoegensschaeden", v.Vermoegensschaeden, "@Versicherungssumme", v.Versicherungssumme, "@Taetigkeitsschaeden", v.Taetigkeitsschaeden, "@Selbstbehalt", v.Selbstbehalt, "@Maximierung", v.Maximierung, "@Privathaftpflicht", v.Privathaftpflicht, "@Tierhaftpflicht", v.Tierhaftpflicht, "@Hundehaftpflicht", v.Hundehaftpflicht, "@Pferdehaftpflicht", v.Pferdehaftpflicht, "@Gewaesserschadenhaftpflicht", v.Gewaesserschadenhaftpflicht, "@Aushilfen", v.AnzAushilfen, "@Jahresumsatz", v.Jahresumsatz, "@LohnGehaltssumme", v.LohnGehaltssumme, "@AnzVollzeitMitarbeiter", v.AnzVollzeitMitarbeiter, "@AnzTeilzeitMitarbeiter", v.AnzTeilzeitMitarbeiter, "@ErweiterteProduktionshaftpflicht", v.ErweiterteProduktionshaftpflicht, "@UpdateGarantie", v.UpdateGarantie, "@BesondereEinschluesse", v.BesondereEinschluesse, "@Bedingungswerk", v.Bedingungswerk);
                // Child rows are keyed on the detail row id BHID rather than the contract id v.Id
                // used in the WHERE clause above.
                RebuildBetriebsarten("versBH", v.BHID, v.Betriebsarten);
            }

            /// <summary>
            /// Same fail-at-first pattern as ValidateBH, but Bedingungswerk here is limited to 20
            /// characters, not 200.
            /// </summary>
            private static void ValidateHR(HRDto v)
            {
                ValidateTextLength(v.Bedingungswerk, 20, "Bedingungswerk");
                foreach ((decimal? amount, string label) in new (decimal?, string)[2]
                {
                (v.Versicherungssumme, "Versicherungssumme"),
                (v.VorschaedenHoehe, "Vorschäden Höhe")
                })
                {
                    // Whole amounts only. Truncate(1250.5) gives 1250, which differs, so it is
                    // rejected. 1250.00 truncates to 1250, which compares equal, so it passes. A
                    // null amount is skipped.
                    if (amount.HasValue && decimal.Truncate(amount.Value) != amount.Value)
                    {
                        throw new ValidationException(label, label + " darf keine Nachkommastellen enthalten.");
                    }
                }

                foreach ((decimal? amount, string label) in new (decimal?, string)[3]
                {
                (v.Wertsachen, "Wertsachen"),
                (v.Fahrrad, "DS Fahrraddiebstahl"),
                (v.Selbstbeteiligung, "Selbstbeteiligung")
                })
                {
                    // At most three decimals. Round(12.3456, 3) gives 12.346, which differs, so it
                    // is rejected. 12.345 rounds to itself and passes. Trailing zeros such as
                    // 12.3400 also pass because decimal equality ignores scale.
                    if (amount.HasValue && decimal.Round(amount.Value, 3) != amount.Value)
                    {
                        throw new ValidationException(label, label + " darf höchstens drei Nachkommastellen enthalten.");
                    }
                }
            }

            private void SaveHR(HRDto v)
            {
                // The checks throw before the UPDATE, so a bad amount leaves the versHR row
                // untouched.
                ValidateHR(v);
                string sql = "UPDATE versHR SET HR_Wohnflaeche=@Wohnflaeche, HR_Glas=@Glas, HR_Fahrrad=@Fahrrad, HR_Bauartklasse=@Bauartklasse, HR_KellerflaecheWohn=@Kellerwohnflaeche,HR_Kellerflaeche=@Kellerflaeche, HR_VersSumme=@Versicherungssumme, HR_Durchgehend_VV=@DurchgehendVersichert,HR_Vorschaeden_Anzahl=@VorschaedenAnzahl, HR_Vorschaeden_Hoehe=@VorschaedenHoehe, HR_Elementarsch=@Elementar,HR_ZuersZone=@ZuersZone, HR_Bedingungswerk=@Bedingungswerk, HR_SB_Abs=@Selbstbeteiligung,HR_VorvertragGekuendigtDurch=@VorvertragGekuendigtDurch, HR_Diebstahl=@Diebstahl, HR_Nutzung=@StaendigBewohnt, HR_Aussen=@Aussen, HR_Wertsachen=@Wertsachen, HR_Info=@Objektart WHERE HR_PoliceRef=@VID";
                // @VID comes last here, unlike the other Save methods. Binding is by name, so only
                // the pairing matters. The row is found by HR_PoliceRef rather than a Vertraege
                // column.
                Connection.ExecuteNonQueryEx(sql, Transaction, "@Wohnflaeche", v.Wohnflaeche, "@Glas", v.Glas, "@Fahrrad", v.Fahrrad, "@Bauartklasse", v.Bauartklasse, "@Kellerwohnflaeche", v.Kellerwohnflaeche, "@Kellerflaeche", v.Kellerflaeche, "@Versicherungssumme", v.Versicherungssumme, "@DurchgehendVersichert", v.DurchgehendVersichert, "@VorschaedenAnzahl", v.VorschaedenAnzahl, "@VorschaedenHoehe", v.VorschaedenHoehe, "@Wertsachen", v.Wertsachen, "@Elementar", v.Elementar, "@ZuersZone", v.ZuersZone, "@Bedingungswerk", v.Bedingungswerk, "@Selbstbeteiligung", v.Selbstbeteiligung, "@VorvertragGekuendigtDurch", v.VorvertragGekuendigtDurch, "@Diebstahl", v.Diebstahl, "@StaendigBewohnt", v.StaendigBewohnt, "@Aussen", v.Aussen, "@Objektart", v.Objektart, "@VID", v.Id);
            }

            /// <summary>
            /// Runs no validation before writing: the two amounts go to VersBLV as given, then the
            /// risk locations are rebuilt.
            /// </summary>
            private void SaveBLV(BLVDto v)
            {
                string sql = "Update VersBLV SET Versicherungssumme=@Versicherungssumme, Selbstbeteiligung=@Selbstbeteiligung WHERE Vertraege=@VID";
                Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@Versicherungssumme", v.Versicherungssumme, "@Selbstbeteiligung", v.Selbstbeteiligung);
                // Risk locations are keyed on BLVID, the detail row id, not on the contract id
                // v.Id.
                RebuildImmoAnlagen("versBLV", v.BLVID, v.Risikoorte);
            }

            /// <summary>
            /// Runs an insert-style statement that must return at least one row with an integer Id
            /// column, and returns that Id. Parameters use the same alternating name/value layout
            /// as ExecuteNonQueryEx.
            /// </summary>
            private int InsertDetail(string sql, params object[] parameters)
            {
                // Starts at index 1 and steps by 2, so only values are visited and names are never
                // touched. An odd-length array leaves its last name unpaired.
                for (int i = 1; i < parameters.Length; i += 2)
                {
                    if (parameters[i] == null)
                    {
                        // A null value is replaced in place so it goes to the database as SQL
                        // NULL. When the caller passes an array directly rather than loose
                        // arguments, that same array is modified.
                        parameters[i] = DBNull.Value;
                    }
                }

                // If the statement returns no rows, Rows[0] throws, so the SQL must produce a
                // result row carrying Id.
                return Connection.Fill(sql, Transaction, parameters).Rows[0].Get<int>("Id");
            }

            private static void ValidateFRS(FRSDto v)
            {
                // An unlimited sum and a concrete amount contradict each other. The flag only
                // forbids a value; a null amount with the flag off is also accepted.
                if (v.VersicherungssummeUnbegrenzt)
                {
                    if (v.Versicherungssumme.HasValue)
                    {
                        throw new ValidationException("Versicherungssumme", "Bei unbegrenzter Versicherungssumme muss der Betrag leer bleiben.");
                    }
                }

                // The single '&' evaluates both sides. A null amount gives GetValueOrDefault 0,
                // which is not below zero, so it passes; -1 is rejected. 0 is allowed.
                if (v.Versicherungssumme.GetValueOrDefault() < decimal.Zero & v.Versicherungssumme.HasValue)
                {
                    throw new ValidationException("Versicherungssumme", "Die Versicherungssumme darf nicht negativ sein.");
                }

                // Lifted comparison: a null count makes '< 0' false, so a missing count passes and
                // only a negative one is refused. The same holds for the Lkw and trailer checks
                // below.
                if (v.AnzahlPKW < 0)
                {
                    throw new ValidationException("AnzahlPKW", "Die Anzahl der Pkw darf nicht negativ sein.");
                }

                if (v.AnzahlLKW < 0)
                {
                    throw new ValidationException("AnzahlLKW", "Die Anzahl der Lkw darf nicht negativ sein.");
                }

                if (v.AnzahlAnhaenger < 0)
                {
                    throw new ValidationException("AnzahlAnhaenger", "Die Anzahl der Anhaenger darf nicht negativ sein.");
                }

                // The field name passed here is also the label of the ValidationException.
                ValidateTextLength(v.WeiterePrivatRS_GF, 200, "WeiterePrivatRS_GF");
            }

            /// <summary>
            /// For each count, null passes and any value outside its range fails. The upper bounds
            /// are the short and byte maxima, 32767 and 255.
            /// </summary>
            private static void ValidateRS(RSDto v)
            {
                foreach ((int? count, string label) in new (int?, string)[2]
                {
                (v.VerkPKW, "Anzahl PKW"),
                (v.VerkKrad, "Anzahl Krafträder")
                })
                {
                    // For example a count of 40000 exceeds short.MaxValue and is rejected, as is
                    // -1. A null count makes both comparisons false and passes.
                    if (count < 0 || count > short.MaxValue)
                    {
                        throw new ValidationException(label, label + " muss zwischen 0 und 32.767 liegen.");
                    }
                }

                // The Vorschäden count must lie between 0 and 255; a value of 256 is rejected, and
                // null passes.
                if (v.VorschaedenAnzahl < 0 || v.VorschaedenAnzahl > byte.MaxValue)
                {
                    throw new ValidationException("Vorschäden", "Vorschäden müssen zwischen 0 und 255 liegen.");
                }

                foreach ((decimal? amount, string label) in new (decimal?, string)[5]
                {
                (v.Objekt1Betrag, "Objekt 1"),
                (v.Objekt2Betrag, "Objekt 2"),
                (v.Objekt3Betrag, "Objekt 3"),
                (v.Objekt4Betrag, "Objekt 4"),
                (v.Objekt5Betrag, "Objekt 5")
                })
                {
                    // Each object amount first goes through ValidateCentbetrag and then the upper
                    // bound. A null amount makes the lifted '>' false, so only the
                    // ValidateCentbetrag call sees it.
                    ValidateCentbetrag(amount, label);
                    // The bound is inclusive: 99999999.99 passes, 100000000.00 is rejected.
                    if (amount > 99999999.99m)
                    {
                        throw new ValidationException(label, label + " darf höchstens 99.999.999,99 betragen.");
                    }
                }

                // Each of the five object descriptions may have at most 30 characters; a null
                // description passes.
                ValidateTextLength(v.Objekt1Bezeichnung, 30, "Objekt1Bezeichnung");
                ValidateTextLength(v.Objekt2Bezeichnung, 30, "Objekt2Bezeichnung");
                ValidateTextLength(v.Objekt3Bezeichnung, 30, "Objekt3Bezeichnung");
                ValidateTextLength(v.Objekt4Bezeichnung, 30, "Objekt4Bezeichnung");
                ValidateTextLength(v.Objekt5Bezeichnung, 30, "Objekt5Bezeichnung");
            }

            /// <summary>
            /// Shared length check for text fields. Length counts UTF-16 code units, so a character
            /// outside the Basic Multilingual Plane counts as two.
            /// </summary>
            private static void ValidateTextLength(string value, int maxLength, string field)
            {
                // A null value gives a null Length, and the lifted '>' is false, so null always
                // passes. With maxLength 200, a 201-character string throws and a 200-character
                // one passes.
                if (value?.Length > maxLength)
                {
                    // The message names only the limit; the field name travels separately as the
                    // exception's first argument.
                    throw new ValidationException(field, $"Die Angabe darf maximal {maxLength} Zeichen lang sein.");
                }
            }

            private void SaveFRS(FRSDto v)
            {
                // Checks the unlimited-sum flag, the sign of the amount and the vehicle counts
                // before anything is written to VersFRS.
                ValidateFRS(v);
                string sql = "Update VersFRS SET Versicherungssumme=@Versicherungssumme,MitarbeiterVollzeit =@AnzMitarbeiterVollzeit,MitarbeiterTeilzeit =@AnzMitarbeiterTeilzeit,Jahresumsatz=@Jahresumsatz,VS_Unbegrenzt=@VersicherungssummeUnbegrenzt,Selbstbehalt=@Selbstbehalt,Bedingungswerk=@Bedingungswerk,VersichertesRisiko=@VersichertesRisiko,WeiterePrivatRS_GF=@WeiterePrivatRS_GF,AnzahlPKW=@AnzahlPKW,AnzahlLKW=@AnzahlLKW,AnzahlAnhaenger=@AnzahlAnhaenger,Inkassodienstleistung=@Inkassodienstleistung,RechtsberatungTelefonisch=@RechtsberatungTelefonisch WHERE Vertraege=@VID";
                Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@Versicherungssumme", v.Versicherungssumme, "@AnzMitarbeiterVollzeit", v.AnzMitarbeiterVollzeit, "@AnzMitarbeiterTeilzeit", v.AnzMitarbeiterTeilzeit, "@Jahresumsatz", v.Jahresumsatz, "@VersicherungssummeUnbegrenzt", v.VersicherungssummeUnbegrenzt, "@Selbstbehalt", v.Selbstbehalt, "@Bedingungswerk", v.Bedingungswerk, "@VersichertesRisiko", v.VersichertesRisiko, "@WeiterePrivatRS_GF", v.WeiterePrivatRS_GF, "@AnzahlPKW", v.AnzahlPKW, "@AnzahlLKW", v.AnzahlLKW, "@AnzahlAnhaenger", v.AnzahlAnhaenger, "@Inkassodienstleistung", v.Inkassodienstleistung, "@RechtsberatungTelefonisch", v.RechtsberatungTelefonisch);
                // As with SaveBH, the Betriebsarten are rebuilt after the main row, keyed on
                // FRSID.
                RebuildBetriebsarten("versFRS", v.FRSID, v.Betriebsarten);
            }

            private void SaveVM(VMDto v)
            {
                // Both date fields go through ValidateVertragsdatum before the UPDATE, so an
                // invalid date leaves VersVM unchanged.
                ValidateVertragsdatum(v.Datenverwendung, "Datenverwendung");
                ValidateVertragsdatum(v.Kommunikation, "Kommunikation");
                // The row is located by VM_PoliceRef, the contract id, rather than a Vertraege
                // column.
                string sql = "UPDATE VersVM SET VM_Datenverwendung=@Datenverwendung, VM_Kommunikation=@Kommunikation WHERE VM_PoliceRef=@VID";
                Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@Datenverwendung", v.Datenverwendung, "@Kommunikation", v.Kommunikation);
            }

            private void SaveGV(GVDto v)
            {
                // GVDto is written to the table VersGI. No checks run first, so the amounts and
                // UnterversicherungsverzichtBis go to the database as given.
                string sql = "Update VersGI SET Betriebsart=@Betriebsart,VSGesamt=@VSGesamt,VSEinrichtung=@VSEinrichtung,VSWarenVorraete=@VSWarenVorraete,VSVorsorge=@VSVorsorge,VSElektronik=@VSElektronik,VSAutoinhalt=@VSAutoinhalt,VSWerbeanlagen=@VSWerbeanlagen,VSBetriebsschliessung=@VSBetriebsschliessung,VSBetriebsunterbrechung=@VSBetriebsunterbrechung,Bedingungswerk=@Bedingungswerk,UpdateGarantie=@UpdateGarantie,GoldeneRegel=@GoldeneRegel,VerzichtGrobeFahrlaessigkeit=@VerzichtGrobeFahrlaessigkeit,UnterversicherungsverzichtBis=@UnterversicherungsverzichtBis WHERE Vertraege=@VID";
                Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@Betriebsart", v.Betriebsart, "@VSGesamt", v.VSGesamt, "@VSEinrichtung", v.VSEinrichtung, "@VSWarenVorraete", v.VSWarenVorraete, "@VSVorsorge", v.VSVorsorge, "@VSElektronik", v.VSElektronik, "@VSAutoinhalt", v.VSAutoinhalt, "@VSWerbeanlagen", v.VSWerbeanlagen, "@VSBetriebsschliessung", v.VSBetriebsschliessung, "@VSBetriebsunterbrechung", v.VSBetriebsunterbrechung, "@Bedingungswerk", v.Bedingungswerk, "@UpdateGarantie", v.UpdateGarantie, "@GoldeneRegel", v.GoldeneRegel, "@VerzichtGrobeFahrlaessigkeit", v.VerzichtGrobeFahrlaessigkeit, "@UnterversicherungsverzichtBis", v.UnterversicherungsverzichtBis);
                // This line rebuilds both child collections: first the Betriebsarten, then the
                // risk locations. Both are keyed on GVID within the same transaction.
                RebuildBetriebsarten("versGI", v.GVID, v.Betriebsarten);
                RebuildImmoAnlagen("versGI", v.GVID, v.Risikoorte);
            }
        }
    }
}
