using BJ.DB;
using Alnolin.Agenta.Vertrag;
using System;

namespace Alnolin.Agenta.DB
{
    public partial class VertragsService : DataService<Vertrag.VertragsDto>, IVertragsService
    {
        private partial class DetailsCreator
        {
            public void Update()
            {
                // Only the first DTO in dtos is looked at, and the switch relies on its runtime
                // type.
                VertragsDto vertragsDto = dtos[0];
                // The checks run in order and the first matching pattern wins, followed by a
                // return. A DTO type that derives from another type in this list must therefore be
                // tested before its base type, or it would be saved by the base type's routine.
                if (vertragsDto is BHDto v)
                {
                    SaveBH(v);
                    return;
                }

                if (vertragsDto is HRDto v2)
                {
                    SaveHR(v2);
                    return;
                }

                if (vertragsDto is BLVDto v3)
                {
                    SaveBLV(v3);
                    return;
                }

                if (vertragsDto is FRSDto v4)
                {
                    SaveFRS(v4);
                    return;
                }

                if (vertragsDto is VMDto v5)
                {
                    SaveVM(v5);
                    return;
                }

                if (vertragsDto is GVDto v6)
                {
                    SaveGV(v6);
                    return;
                }

                if (vertragsDto is GLDto v7)
                {
                    SaveGL(v7);
                    return;
                }

                if (vertragsDto is KFZDto v8)
                {
                    SaveKFZ(v8);
                    return;
                }

                if (vertragsDto is MADto v9)
                {
                    SaveMA(v9);
                    return;
                }

                if (vertragsDto is PHDto v10)
                {
                    SavePH(v10);
                    return;
                }

                if (vertragsDto is RSDto v11)
                {
                    SaveRS(v11);
                    return;
                }

                if (vertragsDto is TVDto v12)
                {
                    SaveTV(v12);
                    return;
                }

                if (vertragsDto is TRADto v13)
                {
                    SaveTRA(v13);
                    return;
                }

                if (vertragsDto is VHDto v14)
                {
                    SaveVH(v14);
                    return;
                }

                if (vertragsDto is VGVDto v15)
                {
                    SaveVGV(v15);
                    return;
                }

                if (vertragsDto is GUVDto v16)
                {
                    SaveGUV(v16);
                    return;
                }

                if (vertragsDto is PUVDto v17)
                {
                    SavePUV(v17);
                    return;
                }

                if (vertragsDto is GRVDto v18)
                {
                    SaveGRV(v18);
                    return;
                }

                if (vertragsDto is BeamtenversorgungDto v19)
                {
                    SaveBeamtenversorgung(v19);
                    return;
                }

                if (vertragsDto is VersorgungswerkDto v20)
                {
                    SaveVersorgungswerk(v20);
                    return;
                }

                if (vertragsDto is BVDto v21)
                {
                    SaveBV(v21);
                    return;
                }

                if (vertragsDto is FRVDto v22)
                {
                    SaveFRV(v22);
                    return;
                }

                if (vertragsDto is RVDto v23)
                {
                    SaveRV(v23);
                    return;
                }

                if (vertragsDto is KLVDto v24)
                {
                    SaveKLV(v24);
                    return;
                }

                if (vertragsDto is RLVDto v25)
                {
                    SaveRLV(v25);
                    return;
                }

                if (vertragsDto is EUVDto v26)
                {
                    SaveEUV(v26);
                    return;
                }

                if (vertragsDto is GFVDto v27)
                {
                    SaveGFV(v27);
                    return;
                }

                if (vertragsDto is SGDto v28)
                {
                    SaveSG(v28);
                    return;
                }

                if (vertragsDto is URDto v29)
                {
                    SaveUR(v29);
                    return;
                }

                if (vertragsDto is MODto v30)
                {
                    SaveMO(v30);
                    return;
                }

                if (vertragsDto is IPRDto v31)
                {
                    SaveIPR(v31);
                    return;
                }

                if (vertragsDto is GKVDto v32)
                {
                    SaveGKV(v32);
                    return;
                }

                if (vertragsDto is KVVDto v33)
                {
                    SaveKVV(v33);
                    return;
                }

                if (vertragsDto is KVZDto v34)
                {
                    SaveKVZ(v34);
                    return;
                }

                if (vertragsDto is KVBDto v35)
                {
                    SaveKVB(v35);
                    return;
                }

                if (vertragsDto is KPZDto v36)
                {
                    SaveKPZ(v36);
                    return;
                }

                if (vertragsDto is KVPDto v37)
                {
                    SaveKVP(v37);
                    return;
                }

                if (vertragsDto is KVADto v38)
                {
                    SaveKVA(v38);
                    return;
                }

                if (vertragsDto is FLVDto v39)
                {
                    SaveFLV(v39);
                    return;
                }

                if (vertragsDto is BSDDto v40)
                {
                    SaveBSD(v40);
                    return;
                }

                if (vertragsDto is BSVDto v41)
                {
                    SaveBSV(v41);
                    return;
                }

                if (vertragsDto is BETDto v42)
                {
                    SaveBET(v42);
                    return;
                }

                if (vertragsDto is DEPDto v43)
                {
                    SaveDEP(v43);
                    return;
                }

                if (vertragsDto is DVMDto v44)
                {
                    SaveDVM(v44);
                    return;
                }

                if (vertragsDto is FIZDto v45)
                {
                    SaveFIZ(v45);
                    return;
                }

                if (vertragsDto is FondsDto v46)
                {
                    SaveFonds(v46);
                    return;
                }

                if (vertragsDto is ZinsprodukteDto v47)
                {
                    SaveZinsprodukt(v47);
                    return;
                }

                // This is reached only when the DTO matches none of the types above. It throws
                // instead of silently skipping, so the surrounding transaction cannot finish with
                // the details unsaved. A line without details has none to save.
                if (OhneDetails(vertragsDto)) return;
                throw new ApplicationException("Speichern der " + Sparte + " nicht implementiert!");
            }

            private static void ValidateBH(BHDto v)
            {
                // Every amount column goes through the same cent check, so each field reports its
                // own label when it fails.
                ValidateCentbetrag(v.Personenschaeden, "Personenschäden");
                ValidateCentbetrag(v.Sachschaeden, "Sachschäden");
                ValidateCentbetrag(v.Vermoegensschaeden, "Vermögensschäden");
                ValidateCentbetrag(v.Versicherungssumme, "Versicherungssumme");
                ValidateCentbetrag(v.Taetigkeitsschaeden, "Tätigkeitsschäden");
                ValidateCentbetrag(v.Selbstbehalt, "Selbstbehalt");
                ValidateCentbetrag(v.Jahresumsatz, "Jahresumsatz");
                ValidateCentbetrag(v.LohnGehaltssumme, "Lohn und Gehalt");
                // Text columns are capped at their length limit here, which is 200 characters for
                // Bedingungswerk.
                ValidateTextLength(v.Bedingungswerk, 200, "Bedingungswerk");
            }

            private void SaveBH(BHDto v)
            {
                // Validation runs before the UPDATE, so input that fails throws before anything is
                // written in this transaction.
                ValidateBH(v);
                string sql = "UPDATE versBH SET Personenschaeden=@Personenschaeden, Auszubildende=@Auszubildende,Sachschaeden=@Sachschaeden,Vermoegensschaeden=@Vermoegensschaeden,Versicherungssumme=@Versicherungssumme,Taetigkeitsschaeden=@Taetigkeitsschaeden,Selbstbehalt=@Selbstbehalt,Maximierung=@Maximierung,Privathaftpflicht=@Privathaftpflicht,Tierhaftpflicht=@Tierhaftpflicht,Hundehaftpflicht=@Hundehaftpflicht,Pferdehaftpflicht=@Pferdehaftpflicht,Gewaesserschadenhaftpflicht=@Gewaesserschadenhaftpflicht,Aushilfen=@Aushilfen,Jahresumsatz=@Jahresumsatz,LohnGehaltssumme=@LohnGehaltssumme,VollzeitMitarbeiter=@AnzVollzeitMitarbeiter,TeilzeitMitarbieter=@AnzTeilzeitMitarbeiter,ErweiterteProdukthaftpflicht=@ErweiterteProduktionshaftpflicht,UpdateGarantie=@UpdateGarantie,BesondereEinschluesse=@BesondereEinschluesse,Bedingungswerk=@Bedingungswerk WHERE Vertraege=@VID";
                Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@Personenschaeden", v.Personenschaeden, "@Auszubildende", v.AnzAzubis, "@Sachschaeden", v.Sachschaeden, "@Vermoegensschaeden", v.Vermoegensschaeden, "@Versicherungssumme", v.Versicherungssumme, "@Taetigkeitsschaeden", v.Taetigkeitsschaeden, "@Selbstbehalt", v.Selbstbehalt, "@Maximierung", v.Maximierung, "@Privathaftpflicht", v.Privathaftpflicht, "@Tierhaftpflicht", v.Tierhaftpflicht, "@Hundehaftpflicht", v.Hundehaftpflicht, "@Pferdehaftpflicht", v.Pferdehaftpflicht, "@Gewaesserschadenhaftpflicht", v.Gewaesserschadenhaftpflicht, "@Aushilfen", v.AnzAushilfen, "@Jahresumsatz", v.Jahresumsatz, "@LohnGehaltssumme", v.LohnGehaltssumme, "@AnzVollzeitMitarbeiter", v.AnzVollzeitMitarbeiter, "@AnzTeilzeitMitarbeiter", v.AnzTeilzeitMitarbeiter, "@ErweiterteProduktionshaftpflicht", v.ErweiterteProduktionshaftpflicht, "@UpdateGarantie", v.UpdateGarantie, "@BesondereEinschluesse", v.BesondereEinschluesse, "@Bedingungswerk", v.Bedingungswerk);
                // The business types are rebuilt after the main row is written. This step is keyed
                // by BHID, while the UPDATE above is keyed by the contract Id.
                RebuildBetriebsarten("versBH", v.BHID, v.Betriebsarten);
            }

            private static void ValidateHR(HRDto v)
            {
                // Bedingungswerk for this type is limited to 20 characters, a tighter limit than
                // the 200 used for BH.
                ValidateTextLength(v.Bedingungswerk, 20, "Bedingungswerk");
                // Both amounts must be whole numbers, and null is skipped. For example, 1500
                // passes while 1500.5 fails because Truncate gives 1500.
                foreach ((decimal? amount, string label) in new (decimal?, string)[2]
                {
                (v.Versicherungssumme, "Versicherungssumme"),
                (v.VorschaedenHoehe, "Vorschäden Höhe")
                })
                {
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
                    // These amounts allow at most three decimal places, checked by comparing
                    // against the value rounded to three places. For example, 12.345 passes while
                    // 12.3456 fails because it rounds to 12.346.
                    if (amount.HasValue && decimal.Round(amount.Value, 3) != amount.Value)
                    {
                        throw new ValidationException(label, label + " darf höchstens drei Nachkommastellen enthalten.");
                    }
                }
            }

            private void SaveHR(HRDto v)
            {
                // The amount rules in ValidateHR are checked before the UPDATE, so a failure
                // leaves the row untouched.
                ValidateHR(v);
                string sql = "UPDATE versHR SET HR_Wohnflaeche=@Wohnflaeche, HR_Glas=@Glas, HR_Fahrrad=@Fahrrad, HR_Bauartklasse=@Bauartklasse, HR_KellerflaecheWohn=@Kellerwohnflaeche,HR_Kellerflaeche=@Kellerflaeche, HR_VersSumme=@Versicherungssumme, HR_Durchgehend_VV=@DurchgehendVersichert,HR_Vorschaeden_Anzahl=@VorschaedenAnzahl, HR_Vorschaeden_Hoehe=@VorschaedenHoehe, HR_Elementarsch=@Elementar,HR_ZuersZone=@ZuersZone, HR_Bedingungswerk=@Bedingungswerk, HR_SB_Abs=@Selbstbeteiligung,HR_VorvertragGekuendigtDurch=@VorvertragGekuendigtDurch, HR_Diebstahl=@Diebstahl, HR_Nutzung=@StaendigBewohnt, HR_Aussen=@Aussen, HR_Wertsachen=@Wertsachen, HR_Info=@Objektart WHERE HR_PoliceRef=@VID";
                Connection.ExecuteNonQueryEx(sql, Transaction, "@Wohnflaeche", v.Wohnflaeche, "@Glas", v.Glas, "@Fahrrad", v.Fahrrad, "@Bauartklasse", v.Bauartklasse, "@Kellerwohnflaeche", v.Kellerwohnflaeche, "@Kellerflaeche", v.Kellerflaeche, "@Versicherungssumme", v.Versicherungssumme, "@DurchgehendVersichert", v.DurchgehendVersichert, "@VorschaedenAnzahl", v.VorschaedenAnzahl, "@VorschaedenHoehe", v.VorschaedenHoehe, "@Wertsachen", v.Wertsachen, "@Elementar", v.Elementar, "@ZuersZone", v.ZuersZone, "@Bedingungswerk", v.Bedingungswerk, "@Selbstbeteiligung", v.Selbstbeteiligung, "@VorvertragGekuendigtDurch", v.VorvertragGekuendigtDurch, "@Diebstahl", v.Diebstahl, "@StaendigBewohnt", v.StaendigBewohnt, "@Aussen", v.Aussen, "@Objektart", v.Objektart, "@VID", v.Id);
            }

            private void SaveBLV(BLVDto v)
            {
                string sql = "Update VersBLV SET Versicherungssumme=@Versicherungssumme, Selbstbeteiligung=@Selbstbeteiligung WHERE Vertraege=@VID";
                Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@Versicherungssumme", v.Versicherungssumme, "@Selbstbeteiligung", v.Selbstbeteiligung);
                // The risk locations are rebuilt under BLVID after the main UPDATE. No validation
                // runs for this type, so the values go to the database as given.
                RebuildImmoAnlagen("versBLV", v.BLVID, v.Risikoorte);
            }

            /// <summary>
            /// The parameters are read as name/value pairs, so the values sit at the odd indexes 1,
            /// 3, 5 and so on. Nulls there are replaced by DBNull.Value in the caller's own array
            /// before it is passed on, and the names at the even indexes are left alone.
            /// </summary>
            private int InsertDetail(string sql, params object[] parameters)
            {
                for (int i = 1; i < parameters.Length; i += 2)
                {
                    if (parameters[i] == null)
                    {
                        parameters[i] = DBNull.Value;
                    }
                }

                // The statement must return a result set whose first row has an "Id" column. If it
                // returns no rows, indexing Rows[0] throws instead of returning a default.
                return Connection.Fill(sql, Transaction, parameters).Rows[0].Get<int>("Id");
            }

            private static void ValidateFRS(FRSDto v)
            {
                decimal? versicherungssumme;
                // When the sum is flagged as unlimited, the amount must stay null. A value such as
                // 0 is refused too, so the flag and the amount can never both be set.
                if (v.VersicherungssummeUnbegrenzt)
                {
                    versicherungssumme = v.Versicherungssumme;
                    if (versicherungssumme.HasValue)
                    {
                        throw new ValidationException("Versicherungssumme", "Bei unbegrenzter Versicherungssumme muss der Betrag leer bleiben.");
                    }
                }

                versicherungssumme = v.Versicherungssumme;
                // The non-short-circuit '&' still works here because GetValueOrDefault never
                // throws. A null sum reads as 0 and fails HasValue, so it passes. Only a real
                // negative value such as -1 is refused.
                if (versicherungssumme.GetValueOrDefault() < decimal.Zero & versicherungssumme.HasValue)
                {
                    throw new ValidationException("Versicherungssumme", "Die Versicherungssumme darf nicht negativ sein.");
                }

                int? num = v.AnzahlPKW;
                // Lifted comparison: a null count makes 'num < 0' false, so a missing count passes
                // and only a negative one is refused. The same holds for the Lkw and trailer
                // checks below.
                if (num < 0)
                {
                    throw new ValidationException("AnzahlPKW", "Die Anzahl der Pkw darf nicht negativ sein.");
                }

                num = v.AnzahlLKW;
                if (num < 0)
                {
                    throw new ValidationException("AnzahlLKW", "Die Anzahl der Lkw darf nicht negativ sein.");
                }

                num = v.AnzahlAnhaenger;
                if (num < 0)
                {
                    throw new ValidationException("AnzahlAnhaenger", "Die Anzahl der Anhaenger darf nicht negativ sein.");
                }

                // The free-text field is limited to 200 characters. Amounts other than the sum,
                // such as Jahresumsatz and Selbstbehalt, are not checked here.
                ValidateTextLength(v.WeiterePrivatRS_GF, 200, "WeiterePrivatRS_GF");
            }

            private static void ValidateRS(RSDto v)
            {
                // The upper bound is short.MaxValue (32,767), which matches the range named in the
                // message. A null count compares false on both sides and passes.
                foreach ((int? count, string label) in new (int?, string)[2]
                {
                (v.VerkPKW, "Anzahl PKW"),
                (v.VerkKrad, "Anzahl Krafträder")
                })
                {
                    if (count < 0 || count > short.MaxValue)
                    {
                        throw new ValidationException(label, label + " muss zwischen 0 und 32.767 liegen.");
                    }
                }

                int? num = v.VorschaedenAnzahl;
                // The bound is byte.MaxValue, so the number of prior claims must lie between 0 and
                // 255. Null passes.
                if (num < 0 || num > byte.MaxValue)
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
                    // The cent check runs first and the upper limit second, so a value with too
                    // many decimals is reported before one that is too large.
                    ValidateCentbetrag(amount, label);
                    // The upper limit is 99,999,999.99. That value itself is allowed, and
                    // 100,000,000.00 is refused. Null compares false and passes.
                    if (amount > 99999999.99m)
                    {
                        throw new ValidationException(label, label + " darf höchstens 99.999.999,99 betragen.");
                    }
                }

                ValidateTextLength(v.Objekt1Bezeichnung, 30, "Objekt1Bezeichnung");
                ValidateTextLength(v.Objekt2Bezeichnung, 30, "Objekt2Bezeichnung");
                ValidateTextLength(v.Objekt3Bezeichnung, 30, "Objekt3Bezeichnung");
                ValidateTextLength(v.Objekt4Bezeichnung, 30, "Objekt4Bezeichnung");
                ValidateTextLength(v.Objekt5Bezeichnung, 30, "Objekt5Bezeichnung");
            }

            private static void ValidateTextLength(string value, int maxLength, string field)
            {
                // A null text has no length, so the lifted comparison is false and null is
                // accepted. Only a text longer than maxLength throws. With maxLength 30, for
                // example, 30 characters pass and 31 fail.
                if (value?.Length > maxLength)
                {
                    throw new ValidationException(field, $"Die Angabe darf maximal {maxLength} Zeichen lang sein.");
                }
            }

            private void SaveFRS(FRSDto v)
            {
                // The FRS rules run first, so an unlimited sum that still carries an amount is
                // refused before the UPDATE.
                ValidateFRS(v);
                string sql = "Update VersFRS SET Versicherungssumme=@Versicherungssumme,MitarbeiterVollzeit =@AnzMitarbeiterVollzeit,MitarbeiterTeilzeit =@AnzMitarbeiterTeilzeit,Jahresumsatz=@Jahresumsatz,VS_Unbegrenzt=@VersicherungssummeUnbegrenzt,Selbstbehalt=@Selbstbehalt,Bedingungswerk=@Bedingungswerk,VersichertesRisiko=@VersichertesRisiko,WeiterePrivatRS_GF=@WeiterePrivatRS_GF,AnzahlPKW=@AnzahlPKW,AnzahlLKW=@AnzahlLKW,AnzahlAnhaenger=@AnzahlAnhaenger,Inkassodienstleistung=@Inkassodienstleistung,RechtsberatungTelefonisch=@RechtsberatungTelefonisch WHERE Vertraege=@VID";
                Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@Versicherungssumme", v.Versicherungssumme, "@AnzMitarbeiterVollzeit", v.AnzMitarbeiterVollzeit, "@AnzMitarbeiterTeilzeit", v.AnzMitarbeiterTeilzeit, "@Jahresumsatz", v.Jahresumsatz, "@VersicherungssummeUnbegrenzt", v.VersicherungssummeUnbegrenzt, "@Selbstbehalt", v.Selbstbehalt, "@Bedingungswerk", v.Bedingungswerk, "@VersichertesRisiko", v.VersichertesRisiko, "@WeiterePrivatRS_GF", v.WeiterePrivatRS_GF, "@AnzahlPKW", v.AnzahlPKW, "@AnzahlLKW", v.AnzahlLKW, "@AnzahlAnhaenger", v.AnzahlAnhaenger, "@Inkassodienstleistung", v.Inkassodienstleistung, "@RechtsberatungTelefonisch", v.RechtsberatungTelefonisch);
                // The business types are rebuilt under FRSID after the main row is written.
                RebuildBetriebsarten("versFRS", v.FRSID, v.Betriebsarten);
            }

            private void SaveVM(VMDto v)
            {
                // Both dates are checked before the UPDATE, so a date that fails
                // ValidateVertragsdatum stops the save without writing anything.
                ValidateVertragsdatum(v.Datenverwendung, "Datenverwendung");
                ValidateVertragsdatum(v.Kommunikation, "Kommunikation");
                string sql = "UPDATE VersVM SET VM_Datenverwendung=@Datenverwendung, VM_Kommunikation=@Kommunikation WHERE VM_PoliceRef=@VID";
                Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@Datenverwendung", v.Datenverwendung, "@Kommunikation", v.Kommunikation);
            }

            private void SaveGV(GVDto v)
            {
                // This type is written to the VersGI table, not to a table named after GV.
                string sql = "Update VersGI SET Betriebsart=@Betriebsart,VSGesamt=@VSGesamt,VSEinrichtung=@VSEinrichtung,VSWarenVorraete=@VSWarenVorraete,VSVorsorge=@VSVorsorge,VSElektronik=@VSElektronik,VSAutoinhalt=@VSAutoinhalt,VSWerbeanlagen=@VSWerbeanlagen,VSBetriebsschliessung=@VSBetriebsschliessung,VSBetriebsunterbrechung=@VSBetriebsunterbrechung,Bedingungswerk=@Bedingungswerk,UpdateGarantie=@UpdateGarantie,GoldeneRegel=@GoldeneRegel,VerzichtGrobeFahrlaessigkeit=@VerzichtGrobeFahrlaessigkeit,UnterversicherungsverzichtBis=@UnterversicherungsverzichtBis WHERE Vertraege=@VID";
                Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@Betriebsart", v.Betriebsart, "@VSGesamt", v.VSGesamt, "@VSEinrichtung", v.VSEinrichtung, "@VSWarenVorraete", v.VSWarenVorraete, "@VSVorsorge", v.VSVorsorge, "@VSElektronik", v.VSElektronik, "@VSAutoinhalt", v.VSAutoinhalt, "@VSWerbeanlagen", v.VSWerbeanlagen, "@VSBetriebsschliessung", v.VSBetriebsschliessung, "@VSBetriebsunterbrechung", v.VSBetriebsunterbrechung, "@Bedingungswerk", v.Bedingungswerk, "@UpdateGarantie", v.UpdateGarantie, "@GoldeneRegel", v.GoldeneRegel, "@VerzichtGrobeFahrlaessigkeit", v.VerzichtGrobeFahrlaessigkeit, "@UnterversicherungsverzichtBis", v.UnterversicherungsverzichtBis);
                // Both child lists are rebuilt under GVID, business types first and then risk
                // locations, after the main row is updated.
                RebuildBetriebsarten("versGI", v.GVID, v.Betriebsarten);
                RebuildImmoAnlagen("versGI", v.GVID, v.Risikoorte);
            }
        }
    }
}
