/*
 * Writes the detail rows for one contract whose id is already set on its DTO, inside the
 * connection and transaction the caller passes in. The static Create entry point wraps that DTO in
 * a fresh DetailsCreator, and the instance Create picks one Create method per contract type from
 * the DTO's runtime type. Most of these methods validate first and then run a single INSERT that
 * carries the contract id as its foreign key. Where the detail table has its own identity column,
 * the new key is read back onto the DTO and used to rebuild child lists such as business types or
 * risk locations. A DTO type with no case must pass OhneDetails, or an ApplicationException stops
 * the write.
 */
using System;
using BJ.DB;
using Dapper;
using Alnolin.Agenta;
using Alnolin.Agenta.Vertrag;
using Alnolin.Shared;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using System.Collections.Frozen;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;

namespace Alnolin.Agenta.DB;

public partial class VertragsService : DataService<VertragsDto>, IVertragsService
{
    private partial class DetailsCreator
    {
        /// <summary>
        /// Builds a one-off DetailsCreator for a single DTO and runs it at once, so no state is
        /// carried from one contract to the next. Everything it writes joins the caller's
        /// transaction t, so committing or rolling back stays the caller's job.
        /// </summary>
        public static void Create(VertragsDto v, IDbConnection connection, IDbTransaction t, IRisikenService rs, VertragsService VertragsService)
        {
            // The DTO goes in as a one-element collection, and Create reads only its first entry.
            new DetailsCreator() { dtos = [v], Connection = connection, Transaction = t, RisikenService = rs, VertragsService = VertragsService }.Create();
        }

        /// <summary>
        /// Sends the first DTO to the Create method for its exact detail type. Every case ends in
        /// break, so exactly one detail writer runs per call.
        /// </summary>
        public void Create()
        {
            // Type patterns are tried from top to bottom and the first match wins. The compiler
            // rejects a case that an earlier case already covers, so a derived DTO type has to be
            // listed before any base type that also appears here.
            switch (dtos[0])
            {
                case BHDto bhDto: CreateBH(bhDto); break;
                case HRDto hrDto: CreateHR(hrDto); break;
                case BLVDto blvDto: CreateBLV(blvDto); break;
                case FRSDto frsDto: CreateFRS(frsDto); break;
                case VMDto vmDto: CreateVM(vmDto); break;
                case GVDto gvDto: CreateGV(gvDto); break;
                case GLDto glDto: CreateGL(glDto); break;
                case KFZDto kfzDto: CreateKFZ(kfzDto); break;
                case MADto maDto: CreateMA(maDto); break;
                case PHDto phDto: CreatePH(phDto); break;
                case RSDto rsDto: CreateRS(rsDto); break;
                case TVDto tvDto: CreateTV(tvDto); break;
                case TRADto traDto: CreateTRA(traDto); break;
                case VHDto vhDto: CreateVH(vhDto); break;
                case VGVDto vgvDto: CreateVGV(vgvDto); break;
                case GUVDto guvDto: CreateGUV(guvDto); break;
                case PUVDto puvDto: CreatePUV(puvDto); break;
                case GRVDto grvDto: CreateGRV(grvDto); break;
                case BeamtenversorgungDto bVersDto: CreateBeamtenversorgung(bVersDto); break;
                case VersorgungswerkDto verswerkDto: CreateVersorgungswerk(verswerkDto); break;
                case BVDto bvDto: CreateBV(bvDto); break;
                case FRVDto frvDto: CreateFRV(frvDto); break;
                case RVDto rvDto: CreateRV(rvDto); break;
                case KLVDto klvDto: CreateKLV(klvDto); break;
                case RLVDto rlvDto: CreateRLV(rlvDto); break;
                case EUVDto euvDto: CreateEUV(euvDto); break;
                case GFVDto gfvDto: CreateGFV(gfvDto); break;
                case SGDto sgDto: CreateSG(sgDto); break;
                case URDto urDto: CreateUR(urDto); break;
                case MODto moDto: CreateMO(moDto); break;
                case IPRDto iprDto: CreateIPR(iprDto); break;
                case GKVDto gkvDto: CreateGKV(gkvDto); break;
                case KVVDto kvvDto: CreateKVV(kvvDto); break;
                case KVZDto kvzDto: CreateKVZ(kvzDto); break;
                case KVBDto kvbDto: CreateKVB(kvbDto); break;
                case KPZDto kpzDto: CreateKPZ(kpzDto); break;
                case KVPDto kvpDto: CreateKVP(kvpDto); break;
                case KVADto kvaDto: CreateKVA(kvaDto); break;
                case FLVDto flvDto: CreateFLV(flvDto); break;
                case BSDDto bsdDto: CreateBSD(bsdDto); break;
                case BSVDto bsvDto: CreateBSV(bsvDto); break;
                case BETDto betDto: CreateBET(betDto); break;
                case DEPDto depDto: CreateDEP(depDto); break;
                case DVMDto dvmDto: CreateDVM(dvmDto); break;
                case FIZDto fizDto: CreateFIZ(fizDto); break;
                case FondsDto fondsDto: CreateFonds(fondsDto); break;
                case ZinsprodukteDto zinsDto: CreateZinsprodukt(zinsDto); break;
                // A type that matches no case is skipped only when OhneDetails accepts it.
                // Otherwise the contract write fails with an exception naming the Sparte, which
                // leaves the surrounding transaction for the caller to roll back.
                default: if (OhneDetails(dtos[0])) break; throw new ApplicationException("Erstellen der " + Sparte + " nicht implementiert!");
            }
        }

        /// <summary>
        /// Validates the FIZ data and then overwrites the existing Verbindlichkeit row for the
        /// contract. Unlike the Create methods, it does not insert anything.
        /// </summary>
        private void SaveFIZ(FIZDto v)
        {
            ValidateFIZ(v);
            // As an UPDATE keyed on VK_VPRef, this statement changes nothing if no row for the
            // contract exists yet.
            var sql = "Update Verbindlichkeit SET VK_Auszahlung=@Auszahlung,VK_KreditSumme=@KreditSumme,VK_Nominal=@Nominal,VK_ZinsFest=@ZinsFest,VK_TilgSatz=@TilgSatz,VK_TilgBeginn=@TilgBeginn,VK_TilgPauseVon=@TilgPauseVon,VK_TilgPauseBis=@TilgPauseBis,VK_Auszahlungssumme=@Auszahlungssumme,VK_Zinssatz=@Zinssatz,VK_ZinsFestZeit=@ZinsFestZeit,VK_Zum=@Zum,VK_TilgVerrechnung=@TilgVerrechnung,VK_Restschuld=@Restschuld,VK_DisagioTyp=@DisagioTyp,VK_Verwendung=@Verwendung,VK_KostenKontoSonstige=@KostenKontoSonstige,VK_KostenKonto=@KostenKonto,VK_Disagio=@Disagio,VK_Raten_pa=@RatenPa WHERE VK_VPRef=@VID";
            // Parameters are passed as alternating name and value arguments, followed by the
            // transaction, so the statement runs inside the caller's unit of work.
            Connection.ExecuteNonQueryEx(sql, Transaction,
                "@VID", v.Id, "@Auszahlung", v.Auszahlung, "@KreditSumme", v.KreditSumme, "@Nominal", v.Nominal, "@ZinsFest",
                v.ZinsFest,
                "@TilgSatz", v.TilgSatz, "@TilgBeginn", v.TilgBeginn, "@TilgPauseVon", v.TilgPauseVon, "@TilgPauseBis",
                v.TilgPauseBis,
                "@Auszahlungssumme", v.Auszahlungssumme, "@Zinssatz", v.Zinssatz, "@ZinsFestZeit", v.ZinsFestZeit, "@Zum",
                v.Zum,
                "@TilgVerrechnung", v.TilgVerrechnung, "@Restschuld", v.Restschuld, "@DisagioTyp", v.DisagioTyp, "@Verwendung",
                v.Verwendung, "@KostenKontoSonstige", v.KostenKontoSonstige, "@KostenKonto", v.KostenKonto, "@Disagio",
                v.Disagio, "@RatenPa", v.RatenPa);
        }

        /// <summary>
        /// Validates the business liability data, inserts its detail row, and keeps the generated
        /// key for the child rows written after it.
        /// </summary>
        private void CreateBH(BHDto v)
        {
            ValidateBH(v);
            // The trailing SELECT returns SCOPE_IDENTITY as an int. That is the identity created
            // by this INSERT in the current scope, so identities created by triggers on the table
            // do not replace it.
            var sql = "INSERT INTO versBH (Personenschaeden, Auszubildende,Sachschaeden,Vermoegensschaeden,Versicherungssumme,Taetigkeitsschaeden,Selbstbehalt,Maximierung,Privathaftpflicht,Tierhaftpflicht,Hundehaftpflicht,Pferdehaftpflicht,Gewaesserschadenhaftpflicht,Jahresumsatz,LohnGehaltssumme,VollzeitMitarbeiter,TeilzeitMitarbieter,ErweiterteProdukthaftpflicht,UpdateGarantie,BesondereEinschluesse,Aushilfen,Bedingungswerk,Vertraege) VALUES (@Personenschaeden, @Auszubildende, @Sachschaeden, @Vermoegensschaeden, @Versicherungssumme, @Taetigkeitsschaeden, @Selbstbehalt, @Maximierung, @Privathaftpflicht, @Tierhaftpflicht, @Hundehaftpflicht, @Pferdehaftpflicht, @Gewaesserschadenhaftpflicht, @Jahresumsatz, @LohnGehaltssumme, @VollzeitMitarbeiter, @TeilzeitMitarbieter, @ErweiterteProdukthaftpflicht, @UpdateGarantie, @BesondereEinschluesse, @Aushilfen, @Bedingungswerk, @VID); SELECT CAST(SCOPE_IDENTITY() AS int) AS Id";
            // InsertDetail's result becomes BHID. It must be set before the next call, which links
            // the business types to this id.
            v.BHID = InsertDetail(sql, "@VID", v.Id, "@Personenschaeden", v.Personenschaeden, "@Auszubildende", v.AnzAzubis, "@Sachschaeden", v.Sachschaeden, "@Vermoegensschaeden", v.Vermoegensschaeden, "@Versicherungssumme", v.Versicherungssumme, "@Taetigkeitsschaeden", v.Taetigkeitsschaeden, "@Selbstbehalt", v.Selbstbehalt, "@Maximierung", v.Maximierung, "@Privathaftpflicht", v.Privathaftpflicht, "@Tierhaftpflicht", v.Tierhaftpflicht, "@Hundehaftpflicht", v.Hundehaftpflicht, "@Pferdehaftpflicht", v.Pferdehaftpflicht, "@Gewaesserschadenhaftpflicht", v.Gewaesserschadenhaftpflicht, "@Jahresumsatz", v.Jahresumsatz, "@LohnGehaltssumme", v.LohnGehaltssumme, "@VollzeitMitarbeiter", v.AnzVollzeitMitarbeiter, "@TeilzeitMitarbieter", v.AnzTeilzeitMitarbeiter, "@ErweiterteProdukthaftpflicht", v.ErweiterteProduktionshaftpflicht, "@UpdateGarantie", v.UpdateGarantie, "@BesondereEinschluesse", v.BesondereEinschluesse, "@Aushilfen", v.AnzAushilfen, "@Bedingungswerk", v.Bedingungswerk);
            // The business types hang off the new BHID, as they do when the contract is saved.
            RebuildBetriebsarten("versBH", v.BHID, v.Betriebsarten);
        }

        /// <summary>
        /// Writes the household contents details in one INSERT with no key read back, because no
        /// child lists follow.
        /// </summary>
        private void CreateHR(HRDto v)
        {
            ValidateHR(v);
            // HR_PoliceRef takes the contract id, HR_Info is filled from Objektart, and HR_Nutzung
            // is filled from StaendigBewohnt.
            var sql = "INSERT INTO versHR (HR_Wohnflaeche, HR_Glas,HR_Fahrrad, HR_Bauartklasse, HR_KellerflaecheWohn,HR_Kellerflaeche, HR_VersSumme, HR_Durchgehend_VV,HR_Vorschaeden_Anzahl, HR_Vorschaeden_Hoehe, HR_Wertsachen, HR_Elementarsch,HR_ZuersZone, HR_Bedingungswerk, HR_SB_Abs,HR_VorvertragGekuendigtDurch, HR_Diebstahl, HR_Aussen, HR_Nutzung, HR_Info, HR_PoliceRef)VALUES (@HR_Wohnflaeche, @HR_Glas, @HR_Fahrrad, @HR_Bauartklasse, @HR_KellerflaecheWohn, @HR_Kellerflaeche, @HR_VersSumme, @HR_Durchgehend_VV, @HR_Vorschaeden_Anzahl, @HR_Vorschaeden_Hoehe, @HR_Wertsachen, @HR_Elementarsch, @HR_ZuersZone, @HR_Bedingungswerk, @HR_SB_Abs, @HR_VorvertragGekuendigtDurch, @HR_Diebstahl, @HR_Aussen, @HR_Nutzung, @Objektart, @VID)";
            // A missing ZuersZone is stored as -1 rather than NULL. A missing Diebstahl is stored
            // as its type's default value.
            Connection.ExecuteNonQueryEx(sql, Transaction, "@HR_Wohnflaeche", v.Wohnflaeche, "@HR_Glas", v.Glas, "@HR_Fahrrad", v.Fahrrad, "@HR_Bauartklasse", v.Bauartklasse, "@HR_KellerflaecheWohn", v.Kellerwohnflaeche, "@HR_Kellerflaeche", v.Kellerflaeche, "@HR_VersSumme", v.Versicherungssumme, "@HR_Durchgehend_VV", v.DurchgehendVersichert, "@HR_Vorschaeden_Anzahl", v.VorschaedenAnzahl, "@HR_Vorschaeden_Hoehe", v.VorschaedenHoehe, "@HR_Wertsachen", v.Wertsachen, "@HR_Elementarsch", v.Elementar, "@HR_ZuersZone", v.ZuersZone.GetValueOrDefault(-1), "@HR_Bedingungswerk", v.Bedingungswerk, "@HR_SB_Abs", v.Selbstbeteiligung, "@HR_VorvertragGekuendigtDurch", v.VorvertragGekuendigtDurch, "@HR_Diebstahl", v.Diebstahl.GetValueOrDefault(), "@HR_Nutzung", v.StaendigBewohnt, "@HR_Aussen", v.Aussen, "@Objektart", v.Objektart, "@VID", v.Id);
        }

        /// <summary>
        /// Runs no validation before inserting. It stores only the sum insured and the deductible,
        /// then attaches the risk locations to the new id.
        /// </summary>
        private void CreateBLV(BLVDto v)
        {
            var sql = "INSERT INTO VersBLV (Versicherungssumme, Selbstbeteiligung, Vertraege)VALUES (@Versicherungssumme,@Selbstbeteiligung,@VID); SELECT CAST(SCOPE_IDENTITY() AS int) AS Id";
            // BLVID receives the identity returned by the trailing SELECT.
            v.BLVID = InsertDetail(sql, "@VID", v.Id, "@Versicherungssumme", v.Versicherungssumme, "@Selbstbeteiligung", v.Selbstbeteiligung);
            // The risk locations are written against versBLV and the BLVID just assigned, so this
            // call has to follow the insert.
            RebuildImmoAnlagen("versBLV", v.BLVID, v.Risikoorte);
        }

        /// <summary>
        /// Validates the FRS data and then inserts the detail row, whose first column Vertraege
        /// holds the contract id.
        /// </summary>
        private void CreateFRS(FRSDto v)
        {
            ValidateFRS(v);
            var sql = "INSERT INTO versFRS (Vertraege,Versicherungssumme,MitarbeiterVollzeit,MitarbeiterTeilzeit,Jahresumsatz,VS_Unbegrenzt,Selbstbehalt,Bedingungswerk,VersichertesRisiko,WeiterePrivatRS_GF,AnzahlPKW,AnzahlLKW,AnzahlAnhaenger,Inkassodienstleistung,RechtsberatungTelefonisch) VALUES (@VID,@Versicherungssumme,@AnzMitarbeiterVollzeit,@AnzMitarbeiterTeilzeit,@Jahresumsatz,@VersicherungssummeUnbegrenzt,@Selbstbehalt,@Bedingungswerk,@VersichertesRisiko,@WeiterePrivatRS_GF,@AnzahlPKW,@AnzahlLKW,@AnzahlAnhaenger,@Inkassodienstleistung,@RechtsberatungTelefonisch); SELECT CAST(SCOPE_IDENTITY() AS int) AS Id";
            // The key returned into FRSID is what the business type rows below are linked to.
            v.FRSID = InsertDetail(sql, "@VID", v.Id, "@Versicherungssumme", v.Versicherungssumme, "@AnzMitarbeiterVollzeit", v.AnzMitarbeiterVollzeit, "@AnzMitarbeiterTeilzeit", v.AnzMitarbeiterTeilzeit, "@Jahresumsatz", v.Jahresumsatz, "@VersicherungssummeUnbegrenzt", v.VersicherungssummeUnbegrenzt, "@Selbstbehalt", v.Selbstbehalt, "@Bedingungswerk", v.Bedingungswerk, "@VersichertesRisiko", v.VersichertesRisiko, "@WeiterePrivatRS_GF", v.WeiterePrivatRS_GF, "@AnzahlPKW", v.AnzahlPKW, "@AnzahlLKW", v.AnzahlLKW, "@AnzahlAnhaenger", v.AnzahlAnhaenger, "@Inkassodienstleistung", v.Inkassodienstleistung, "@RechtsberatungTelefonisch", v.RechtsberatungTelefonisch);
            RebuildBetriebsarten("versFRS", v.FRSID, v.Betriebsarten);
        }

        /// <summary>
        /// Checks both date fields before anything is written, so a failed check leaves no partial
        /// VersVM row.
        /// </summary>
        private void CreateVM(VMDto v)
        {
            // The second argument is passed along with the value to ValidateVertragsdatum, so each
            // date field is checked under its own name.
            ValidateVertragsdatum(v.Datenverwendung, "Datenverwendung");
            ValidateVertragsdatum(v.Kommunikation, "Kommunikation");
            var sql = "INSERT INTO VersVM (VM_Datenverwendung, VM_Kommunikation, VM_PoliceRef) VALUES(@VM_Datenverwendung,@VM_Kommunikation,@VID)";
            // Plain insert with no identity read back, since nothing else in this method refers to
            // the row.
            Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@VM_Datenverwendung", v.Datenverwendung, "@VM_Kommunikation", v.Kommunikation);
        }

        /// <summary>
        /// Writes the commercial property details into VersGI without a validation step, then
        /// rebuilds two child lists under the new key.
        /// </summary>
        private void CreateGV(GVDto v)
        {
            var sql = "INSERT INTO VersGI (Betriebsart, VSGesamt,VSEinrichtung, VSWarenVorraete, VSVorsorge,VSElektronik, VSAutoinhalt, VSWerbeanlagen,VSBetriebsschliessung, VSBetriebsunterbrechung,Bedingungswerk, UpdateGarantie, GoldeneRegel,VerzichtGrobeFahrlaessigkeit, UnterversicherungsverzichtBis, Vertraege)VALUES (@Betriebsart, @VSGesamt, @VSEinrichtung, @VSWarenVorraete, @VSVorsorge, @VSElektronik, @VSAutoinhalt, @VSWerbeanlagen, @VSBetriebsschliessung, @VSBetriebsunterbrechung, @Bedingungswerk, @UpdateGarantie, @GoldeneRegel, @VerzichtGrobeFahrlaessigkeit, @UnterversicherungsverzichtBis, @VID); SELECT CAST(SCOPE_IDENTITY() AS int) AS Id";
            // Here Betriebsart is stored as a single column value, while the Betriebsarten list is
            // written separately just below.
            v.GVID = InsertDetail(sql, "@VID", v.Id, "@Betriebsart", v.Betriebsart, "@VSGesamt", v.VSGesamt, "@VSEinrichtung", v.VSEinrichtung, "@VSWarenVorraete", v.VSWarenVorraete, "@VSVorsorge", v.VSVorsorge, "@VSElektronik", v.VSElektronik, "@VSAutoinhalt", v.VSAutoinhalt, "@VSWerbeanlagen", v.VSWerbeanlagen, "@VSBetriebsschliessung", v.VSBetriebsschliessung, "@VSBetriebsunterbrechung", v.VSBetriebsunterbrechung, "@Bedingungswerk", v.Bedingungswerk, "@UpdateGarantie", v.UpdateGarantie, "@GoldeneRegel", v.GoldeneRegel, "@VerzichtGrobeFahrlaessigkeit", v.VerzichtGrobeFahrlaessigkeit, "@UnterversicherungsverzichtBis", v.UnterversicherungsverzichtBis);
            // Both rebuilds use the table name versGI and the GVID assigned above. Calling either
            // one before the insert would link the child rows to an unset key.
            RebuildBetriebsarten("versGI", v.GVID, v.Betriebsarten);
            // The risk locations go through the same helper that BLV and MA use, told apart only
            // by the table name passed in.
            RebuildImmoAnlagen("versGI", v.GVID, v.Risikoorte);
        }

        /// <summary>
        /// Validates and inserts the glass insurance details into VersGlasV in one statement, with
        /// no key read back.
        /// </summary>
        private void CreateGL(GLDto v)
        {
            ValidateGL(v);
            var sql = "INSERT INTO VersGlasV (HGV_WohnFlaeche, HGV_Kochfelder, HGV_VolAqua,HGV_Terrarien, HGV_WohnTyp, HGV_Vorschaeden_Art,HGV_Vorschaeden_Hoehe, HGV_Versicherungssumme,HGV_VorvertragGekuendigtDurch, HGV_PoliceRef)VALUES(@WohnFlaeche,@Kochfelder,@VolAqua,@Terrarien,@WohnTyp,@VorschaedenArt,@VorschaedenHoehe,@Versicherungssumme,@VorvertragGekuendigtDurch,@VID)";
            // An empty or whitespace-only Terrarien value is stored as NULL instead of as an empty
            // string.
            Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@WohnFlaeche", v.WohnFlaeche, "@Kochfelder", v.Kochfelder, "@VolAqua", v.VolAqua, "@Terrarien", string.IsNullOrWhiteSpace(v.Terrarien) ? null : v.Terrarien, "@WohnTyp", v.WohnTyp, "@VorschaedenArt", v.VorschaedenArt, "@VorschaedenHohe", v.VorschaedenHoehe, "@VorschaedenHoehe", v.VorschaedenHoehe, "@Versicherungssumme", v.Versicherungssumme, "@VorvertragGekuendigtDurch", v.VorvertragGekuendigtDurch);
        }

        /// <summary>
        /// Validates the vehicle data and inserts one VersKFZ row that links back through
        /// KFZ_PoliceRef.
        /// </summary>
        private void CreateKFZ(KFZDto v)
        {
            ValidateKFZ(v);
            var sql = "INSERT INTO VersKFZ (KFZ_Kennz,KFZ_HSN,KFZ_Typ,KFZ_TSN,KFZ_HP_Deckung,KFZ_HP_SF,KFZ_KASKO_SF,KFZ_VK_SB,KFZ_TK_SB,KFZ_Kennzeichenart,KFZ_Fahrzeugidentnummer,KFZ_Kaskoart,KFZ_SF_Sondereinstufung, KFZ_PoliceRef)VALUES (@KFZ_Kennz,@KFZ_HSN,@KFZ_Typ,@KFZ_TSN,@KFZ_HP_Deckung,@KFZ_HP_SF,@KFZ_KASKO_SF,@KFZ_VK_SB,@KFZ_TK_SB,@KFZ_Kennzeichenart,@KFZ_Fahrzeugidentnummer,@KFZ_Kaskoart,@KFZ_SF_Sondereinstufung, @VID)";
            // The name and value pairs are listed in a different order from the columns in the SQL
            // text.
            Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@KFZ_Kennz", v.Kennz, "@KFZ_HSN", v.HSN, "@KFZ_Typ", v.Typ, "@KFZ_TSN", v.TSN, "@KFZ_HP_Deckung", v.HPDeckung, "@KFZ_HP_SF", v.HPSF, "@KFZ_Kasko_SF", v.KaskoSF, "@KFZ_VK_SB", v.VKSB, "@KFZ_TK_SB", v.TKSB, "@KFZ_Kaskoart", v.Kaskoart, "@KFZ_Fahrzeugidentnummer", v.Fahrzeugidentnummer, "@KFZ_SF_Sondereinstufung", v.SFSondereinstufung, "@KFZ_Kennzeichenart", v.Kennzeichenart);
        }

        /// <summary>
        /// Validates the machinery data, inserts it, and then attaches the risk locations to the
        /// new row.
        /// </summary>
        private void CreateMA(MADto v)
        {
            ValidateMA(v);
            var sql = "INSERT INTO VersMA (Versicherungssumme, Selbstbehalt, MaschinenMobil, MaschinenStationaer, Feuerversicherung, Vertraege) VALUES (@Versicherungssumme, @Selbstbehalt, @MaschinenMobil, @MaschinenStationaer, @Feuerversicherung, @VID); SELECT CAST(SCOPE_IDENTITY() AS int) AS Id";
            // MAID receives the identity selected after the INSERT.
            v.MAID = InsertDetail(sql, "@VID", v.Id, "@Versicherungssumme", v.Versicherungssumme, "@Selbstbehalt", v.Selbstbehalt, "@MaschinenStationaer", v.MaschinenStationaer, "@MaschinenMobil", v.MaschinenMobil, "@Feuerversicherung", v.Feuerversicherung);
            // Has to run after MAID is set, because the risk locations are keyed by that id under
            // the table name versMA.
            RebuildImmoAnlagen("versMA", v.MAID, v.Risikoorte);
        }
    }
}
