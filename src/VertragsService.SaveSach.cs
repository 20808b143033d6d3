/*
 * Validates contract detail DTOs and writes each one to its own table. Each SaveXX method first
 * calls a ValidateXX check where one exists, then runs a single parameterised UPDATE on the
 * Connection and Transaction it shares with the rest of DetailsCreator. A failed check throws
 * ValidationException, carrying a field label and a German message, before any SQL is sent. MA and
 * TV then pass their Risikoorte to RebuildImmoAnlagen, and VH passes its Betriebsarten to
 * RebuildBetriebsarten. Some validators also change the DTO in place (the Terrarien text, a null
 * VersUmfang), so the written values can differ from what the caller passed in.
 */
using BJ.DB;
using Alnolin.Agenta.Vertrag;

namespace Alnolin.Agenta.DB;

public partial class VertragsService : DataService<VertragsDto>, IVertragsService
{
	private partial class DetailsCreator
	{
		/// <summary>
		/// Checks three nullable counts against 0..32767, the range of a signed short. It then
		/// parses the Terrarien text as a short and passes two text fields to ValidateTextLength
		/// with limits of 30 and 40.
		/// </summary>
		private static void ValidateGL(GLDto v)
		{
			(int?, string)[] counts = new(int?, string)[3]
			{
				(v.WohnFlaeche, "Wohnfläche"),
				(v.Kochfelder, "Keramikkochfelder"),
				(v.VolAqua, "Aquarien")
			};
			// Each tuple pairs a value with the label used both as the ValidationException key and
			// in its message. The first failing entry, in array order, decides which field is
			// reported.
			for (int i = 0; i < counts.Length; i++)
			{
				(int? count, string label) = counts[i];
				// With int? operands, null < 0 and null > short.MaxValue are both false, so an
				// empty count passes and is written as null. A value of -1 or 32768 throws.
				if (count < 0 || count > short.MaxValue)
				{
					throw new ValidationException(label, label + " muss zwischen 0 und 32.767 liegen.");
				}
			}
			// A blank or whitespace-only Terrarien skips the check, and SaveGL later sends it as a
			// null parameter.
			if (!string.IsNullOrWhiteSpace(v.Terrarien))
			{
				// short.TryParse fails on non-digits and on anything above 32767, so "40000" or
				// "3,5" throws. A signed value such as "-2" parses, and the second test rejects
				// it.
				if (!short.TryParse(v.Terrarien, out var result) || result < 0)
				{
					throw new ValidationException("Terrarien", "Terrarien muss eine ganze Anzahl zwischen 0 und 32.767 sein.");
				}
				// Writes the canonical form back into the DTO, so " 007" is stored as "7". Any
				// caller holding the same DTO also sees the normalised text.
				v.Terrarien = result.ToString();
			}
			ValidateTextLength(v.WohnTyp, 30, "Objektart");
			ValidateTextLength(v.VorschaedenArt, 40, "Vorschäden Art");
		}

		/// <summary>
		/// Validation runs before the UPDATE, so an invalid DTO throws without touching the
		/// VersGlasV row whose HGV_PoliceRef equals v.Id.
		/// </summary>
		private void SaveGL(GLDto v)
		{
			ValidateGL(v);
			string sql = "Update VersGlasV SET HGV_WohnFlaeche=@WohnFlaeche,HGV_Kochfelder=@Kochfelder,HGV_VolAqua=@VolAqua,HGV_Terrarien=@Terrarien,HGV_WohnTyp=@WohnTyp,HGV_Vorschaeden_Art=@VorschaedenArt,HGV_Vorschaeden_Hoehe=@VorschaedenHohe,HGV_Versicherungssumme=@Versicherungssumme,HGV_VorvertragGekuendigtDurch=@VorvertragGekuendigtDurch WHERE HGV_PoliceRef=@VID";
			// After the transaction, parameters follow as name/value pairs. A blank Terrarien goes
			// to the database as null rather than as an empty or whitespace string.
			Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@WohnFlaeche", v.WohnFlaeche, "@Kochfelder", v.Kochfelder, "@VolAqua", v.VolAqua, "@Terrarien", string.IsNullOrWhiteSpace(v.Terrarien) ? null : v.Terrarien, "@WohnTyp", v.WohnTyp, "@VorschaedenArt", v.VorschaedenArt, "@VorschaedenHohe", v.VorschaedenHoehe, "@VorschaedenHoehe", v.VorschaedenHoehe, "@Versicherungssumme", v.Versicherungssumme, "@VorvertragGekuendigtDurch", v.VorvertragGekuendigtDurch);
		}

		/// <summary>
		/// For KFZ, only the two deductibles, TKSB and VKSB, are checked, each through
		/// ValidateCentbetrag with its German label.
		/// </summary>
		private static void ValidateKFZ(KFZDto v)
		{
			ValidateCentbetrag(v.TKSB, "Teilkasko Selbstbeteiligung");
			ValidateCentbetrag(v.VKSB, "Vollkasko Selbstbeteiligung");
		}

		private void SaveKFZ(KFZDto v)
		{
			// If ValidateKFZ throws, the VersKFZ row whose KFZ_PoliceRef equals v.Id stays
			// unchanged.
			ValidateKFZ(v);
			string sql = "Update VersKFZ SET KFZ_Kennz=@Kennz,KFZ_HSN=@HSN,KFZ_Typ=@Typ,KFZ_TSN=@TSN,KFZ_HP_Deckung=@HPDeckung,KFZ_HP_SF=@HPSF,KFZ_KASKO_SF=@KaskoSF,KFZ_VK_SB=@VKSB,KFZ_TK_SB=@TKSB,KFZ_Kennzeichenart=@Kennzeichenart,KFZ_Fahrzeugidentnummer=@Fahrzeugidentnummer,KFZ_Kaskoart=@Kaskoart,KFZ_SF_Sondereinstufung=@SFSondereinstufung WHERE KFZ_PoliceRef=@VID";
			// The name/value pairs appear in a different order from the SET clause and are tied to
			// it by their @ names. Renaming a placeholder in sql means changing the matching name
			// string here too.
			Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@Kennz", v.Kennz, "@HSN", v.HSN, "@Typ", v.Typ, "@TSN", v.TSN, "@HPDeckung", v.HPDeckung, "@HPSF", v.HPSF, "@KaskoSF", v.KaskoSF, "@VKSB", v.VKSB, "@TKSB", v.TKSB, "@Kaskoart", v.Kaskoart, "@Fahrzeugidentnummer", v.Fahrzeugidentnummer, "@SFSondereinstufung", v.SFSondereinstufung, "@Kennzeichenart", v.Kennzeichenart);
		}

		/// <summary>
		/// Updates the VersMA row whose Vertraege column equals v.Id, after ValidateMA has checked
		/// the insured sum and the deductible.
		/// </summary>
		private void SaveMA(MADto v)
		{
			ValidateMA(v);
			string sql = "Update VersMA SET Versicherungssumme=@Versicherungssumme,Selbstbehalt=@Selbstbehalt,MaschinenMobil=@MaschinenMobil,MaschinenStationaer=@MaschinenStationaer,Feuerversicherung=@Feuerversicherung WHERE Vertraege=@VID";
			Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@Versicherungssumme", v.Versicherungssumme, "@Selbstbehalt", v.Selbstbehalt, "@MaschinenStationaer", v.MaschinenStationaer, "@MaschinenMobil", v.MaschinenMobil, "@Feuerversicherung", v.Feuerversicherung);
			// Runs only after the UPDATE has returned. It is keyed by MAID rather than by the v.Id
			// used to filter the UPDATE.
			RebuildImmoAnlagen("versMA", v.MAID, v.Risikoorte);
		}

		/// <summary>
		/// Writes every HP column of the VersHP row whose HP_PoliceRef equals v.Id in one
		/// statement, with no validator call beforehand.
		/// </summary>
		private void SavePH(PHDto v)
		{
			string sql = "Update VersHP SET HP_Sparte=@HPSparte,HP_MitPartner=@MitPartner,HP_Anzahl=@Anzahl,HP_LageTank=@LageTank,HP_VolumenTank=@VolumenTank,HP_Bootsart=@Bootsart,HP_SegelFlaeche=@SegelFlaeche,HP_MotorLeistung=@MotorLeistung,HP_Motor_kwPS=@MotorkwPS,HP_Pauschal=@Pauschal,HP_DeckPers=@DeckPers,HP_DeckSach=@DeckSach,HP_DeckVerm=@DeckVerm,HP_DeckMiet=@DeckMiet,HP_Selbstbehalt=@Selbstbehalt,HP_Berechnungsvorgabe=@Berechnungsvorgabe,HP_Durchgehend_VV=@DurchgehendVV,HP_Vorschaeden_Anzahl=@VorschaedenAnzahl,HP_Vorschaeden_Hoehe=@VorschaedenHoehe,HP_Besond_Einschl=@BesondEinschl,HP_TH_Hunderasse=@THHunderasse,HP_TH_MischlingsRasse=@THMischlingsRasse,HP_TH_Kampfhund=@THKampfhund,HP_TH_Anzahl_Hunde=@THAnzahlHunde,HP_TH_Pferderasse=@THPferderasse,HP_TH_Anzahl_Pferde=@THAnzahlPferde,HP_TH_Reitverein=@THReitverein,HP_TH_Kutsche=@THKutsche,HP_TH_AuslandMonat=@THAuslandMonat,HP_TH_Lebensnummer=@THLebensnummer,HP_TH_Tiername=@THTiername,HP_Gew_Baujahr=@GewBaujahr,HP_HG_Jahresbruttomiete=@Jahresbruttomiete,HP_HG_ArtVermEinh=@ArtVermEinh,HP_HG_AnzVermEinh=@AnzVermEinh,HP_MaklerTrf=@MaklerTrf,HP_LastUpdate=@LastUpdate,HP_E_Nebenber=@ENebenber,HP_E_Nebenber_Verdienst=@ENebenberVerdienst,HP_E_Gewaess=@EGewaess,HP_E_Gewaess_Volumen=@EGewaessVolumen,HP_Tarifauswahl=@Tarifauswahl,HP_E_BeweglicheSachen=@EBeweglicheSachen,HP_E_Diensthaftpflicht=@EDiensthaftpflicht,HP_E_DiensthaftpflichtPartner=@EDiensthaftpflichtPartner,HP_VorvertragGekuendigtDurch=@VorvertragGekuendigtDurch,HP_AnzahlKinder=@AnzahlKinder,HP_BeEntladeschaeden=@BeEntladeschaeden WHERE HP_PoliceRef=@VID";
			// ArtVermEinh is sent through GetValueOrDefault, so a null becomes the default of its
			// underlying type instead of a database null. The other nullable fields are passed as
			// they are.
			Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@HPSparte", v.HPSparte, "@MitPartner", v.MitPartner, "@Anzahl", v.Anzahl, "@LageTank", v.LageTank, "@VolumenTank", v.VolumenTank, "@Bootsart", v.Bootsart, "@SegelFlaeche", v.SegelFlaeche, "@MotorLeistung", v.MotorLeistung, "@MotorkwPS", v.MotorkwPS, "@Pauschal", v.Pauschal, "@DeckPers", v.DeckPers, "@DeckSach", v.DeckSach, "@DeckVerm", v.DeckVerm, "@DeckMiet", v.DeckMiet, "@Selbstbehalt", v.Selbstbehalt, "@Berechnungsvorgabe", v.Berechnungsvorgabe, "@DurchgehendVV", v.DurchgehendVV, "@VorschaedenAnzahl", v.VorschaedenAnzahl, "@VorschaedenHoehe", v.VorschaedenHoehe, "@BesondEinschl", v.BesondEinschl, "@THHunderasse", v.THHunderasse, "@THMischlingsRasse", v.THMischlingsRasse, "@THKampfhund", v.THKampfhund, "@THAnzahlHunde", v.THAnzahlHunde, "@THPferderasse", v.THPferderasse, "@THAnzahlPferde", v.THAnzahlPferde, "@THReitverein", v.THReitverein, "@THKutsche", v.THKutsche, "@THAuslandMonat", v.THAuslandMonat, "@THLebensnummer", v.THLebensnummer, "@THTiername", v.THTiername, "@GewBaujahr", v.GewBaujahr, "@Jahresbruttomiete", v.Jahresbruttomiete, "@ArtVermEinh", v.ArtVermEinh.GetValueOrDefault(), "@AnzVermEinh", v.AnzVermEinh, "@MaklerTrf", v.MaklerTrf, "@LastUpdate", v.LastUpdate, "@ENebenber", v.ENebenber, "@ENebenberVerdienst", v.ENebenberVerdienst, "@EGewaess", v.EGewaess, "@EGewaessVolumen", v.EGewaessVolumen, "@Tarifauswahl", v.Tarifauswahl, "@EBeweglicheSachen", v.EBeweglicheSachen, "@EDiensthaftpflicht", v.EDiensthaftpflicht, "@EDiensthaftpflichtPartner", v.EDiensthaftpflichtPartner, "@VorvertragGekuendigtDurch", v.VorvertragGekuendigtDurch, "@AnzahlKinder", v.AnzahlKinder, "@BeEntladeschaeden", v.BeEntladeschaeden);
		}

		private void SaveRS(RSDto v)
		{
			// ValidateRS runs first. The UPDATE then sets every RS column, including the five
			// Objekt amount/label slots, on the VersRS row whose RS_PoliceRef equals v.Id.
			ValidateRS(v);
			string sql = "Update VersRS SET RS_NichtSelbst=@NichtSelbst,RS_Verkehr=@Verkehr,RS_Verk_PKW=@VerkPKW,RS_Verk_Krad=@VerkKrad,RS_PrivBeruf=@PrivBeruf,RS_PrivVerk=@PrivVerk,RS_PrivWohnGrund=@PrivWohnGrund,RS_WohnSelbst=@WohnSelbst,RS_WohnSelbstAnz=@WohnSelbstAnz,RS_WohnVerm=@WohnVerm,RS_WohnVermAnz=@WohnVermAnz,RS_SB_abs=@SBabs,RS_SB_quot=@SBquot,RS_VS_Kaution=@VSKaution,RS_VS_Deckung=@VSDeckung,RS_Berechnungsvorgabe=@Berechnungsvorgabe,RS_Durchgehend_VV=@DurchgehendVV,RS_Vorschaeden_Anzahl=@VorschaedenAnzahl,RS_Vorschaeden_Hoehe=@VorschaedenHoehe,RS_Art_WohnungGeb=@ArtWohnungGeb,RS_Art_Opfer=@ArtOpfer,RS_Erstberatung_ohne_SB=@ErstberatungOhneSB,RS_VS_Deck_unb=@VSDeckUnb,RS_Objekt1_Betrag=@Objekt1Betrag,RS_Objekt1_Bezeichnung=@Objekt1Bezeichnung,RS_Objekt2_Betrag=@Objekt2Betrag,RS_Objekt2_Bezeichnung=@Objekt2Bezeichnung,RS_Objekt3_Betrag=@Objekt3Betrag,RS_Objekt3_Bezeichnung=@Objekt3Bezeichnung,RS_Objekt4_Betrag=@Objekt4Betrag,RS_Objekt4_Bezeichnung=@Objekt4Bezeichnung,RS_Objekt5_Betrag=@Objekt5Betrag,RS_Objekt5_Bezeichnung=@Objekt5Bezeichnung,RS_Tarifauswahl=@Tarifauswahl,rs_Familienrechtsschutz=@Familienrechtsschutz,rs_Internetrechtsschutz=@Internetrechtsschutz,rs_Motorrechtsschutz=@Motorrechtsschutz,rs_VWGerichtsschutz=@VWGerichtsschutz,RS_Zielgruppe=@Zielgruppe,RS_VorvertragGekuendigtDurch=@VorvertragGekuendigtDurch,RS_WuG_Objektart=@WuGObjektart WHERE RS_PoliceRef=@VID";
			Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@NichtSelbst", v.NichtSelbst, "@Verkehr", v.Verkehr, "@VerkPKW", v.VerkPKW, "@VerkKrad", v.VerkKrad, "@PrivBeruf", v.PrivBeruf, "@PrivVerk", v.PrivVerk, "@PrivWohnGrund", v.PrivWohnGrund, "@WohnSelbst", v.WohnSelbst, "@WohnSelbstAnz", v.WohnSelbstAnz, "@WohnVerm", v.WohnVerm, "@WohnVermAnz", v.WohnVermAnz, "@SBabs", v.SBabs, "@SBquot", v.SBquot, "@VSKaution", v.VSKaution, "@VSDeckung", v.VSDeckung, "@Berechnungsvorgabe", v.Berechnungsvorgabe, "@DurchgehendVV", v.DurchgehendVV, "@VorschaedenAnzahl", v.VorschaedenAnzahl, "@VorschaedenHoehe", v.VorschaedenHoehe, "@ArtWohnungGeb", v.ArtWohnungGeb, "@ArtOpfer", v.ArtOpfer, "@ErstberatungOhneSB", v.ErstberatungOhneSB, "@VSDeckUnb", v.VSDeckUnb, "@Objekt1Betrag", v.Objekt1Betrag, "@Objekt1Bezeichnung", v.Objekt1Bezeichnung, "@Objekt2Betrag", v.Objekt2Betrag, "@Objekt2Bezeichnung", v.Objekt2Bezeichnung, "@Objekt3Betrag", v.Objekt3Betrag, "@Objekt3Bezeichnung", v.Objekt3Bezeichnung, "@Objekt4Betrag", v.Objekt4Betrag, "@Objekt4Bezeichnung", v.Objekt4Bezeichnung, "@Objekt5Betrag", v.Objekt5Betrag, "@Objekt5Bezeichnung", v.Objekt5Bezeichnung, "@Tarifauswahl", v.Tarifauswahl, "@Familienrechtsschutz", v.Familienrechtsschutz, "@Internetrechtsschutz", v.Internetrechtsschutz, "@Motorrechtsschutz", v.Motorrechtsschutz, "@VWGerichtsschutz", v.VWGerichtsschutz, "@Zielgruppe", v.Zielgruppe, "@VorvertragGekuendigtDurch", v.VorvertragGekuendigtDurch, "@WuGObjektart", v.WuGObjektart);
		}

		/// <summary>
		/// Only the insured sum and the deductible are checked for MA, both through
		/// ValidateCentbetrag under their German labels.
		/// </summary>
		private static void ValidateMA(MADto v)
		{
			ValidateCentbetrag(v.Versicherungssumme, "Versicherungssumme");
			ValidateCentbetrag(v.Selbstbehalt, "Selbstbeteiligung");
		}

		/// <summary>
		/// Ten amounts go through ValidateCentbetrag, including PhotovoltaikanlageLeistung, which
		/// gets the same amount check as the insured sums. Bedingungswerk gets a limit of 200.
		/// </summary>
		private static void ValidateTV(TVDto v)
		{
			ValidateCentbetrag(v.BuerotechnikVS, "VS Bürotechnik");
			ValidateCentbetrag(v.BuerotechnikSB, "SB Bürotechnik");
			ValidateCentbetrag(v.MedizintechnikVS, "VS Medizintechnik");
			ValidateCentbetrag(v.MedizintechnikSB, "SB Medizintechnik");
			ValidateCentbetrag(v.ElektronikVS, "VS Elektronik");
			ValidateCentbetrag(v.ElektronikSB, "SB Elektronik");
			ValidateCentbetrag(v.AussenversicherungWelt, "Außenversicherung Welt");
			ValidateCentbetrag(v.AussenversicherungEuropa, "Außenversicherung EU");
			ValidateCentbetrag(v.PhotovoltaikanlageLeistung, "Photovoltaik Leistung");
			ValidateCentbetrag(v.PhotovoltaikanlageVS, "Photovoltaik Versicherungssumme");
			ValidateTextLength(v.Bedingungswerk, 200, "Bedingungswerk");
		}

		private void SaveTV(TVDto v)
		{
			// Validation comes first, so a rejected TVDto leaves both the VersTV row and its
			// Risikoorte untouched.
			ValidateTV(v);
			string sql = "Update VersTV SET Buerotechnik_VS=@BuerotechnikVS,Buerotechnik_SB=@BuerotechnikSB,Medizientechnik_VS=@MedizientechnikVS,Medizientechnik_SB=@MedizientechnikSB,Elektronik_VS=@ElektronikVS,Elektronik_SB=@ElektronikSB,Aussenversicherung_Welt=@AussenversicherungWelt,Aussenversicherung_Europa=@AussenversicherungEuropa,UpdateGarantie=@UpdateGarantie,Bedingungswerk=@Bedingungswerk,Photovoltaikanlage_Baujahr=@PhotovoltaikanlageBaujahr,Photovoltaikanlage_Leistung=@PhotovoltaikanlageLeistung,Photovoltaikanlage_VS=@PhotovoltaikanlageVS WHERE Vertraege=@VID";
			// The DTO property MedizintechnikVS is bound to the placeholder @MedizientechnikVS,
			// whose spelling follows the Medizientechnik_VS column in sql. The placeholder in sql
			// and the name string here must be changed together.
			Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@BuerotechnikVS", v.BuerotechnikVS, "@BuerotechnikSB", v.BuerotechnikSB, "@MedizientechnikVS", v.MedizintechnikVS, "@MedizientechnikSB", v.MedizintechnikSB, "@ElektronikVS", v.ElektronikVS, "@ElektronikSB", v.ElektronikSB, "@AussenversicherungWelt", v.AussenversicherungWelt, "@AussenversicherungEuropa", v.AussenversicherungEuropa, "@UpdateGarantie", v.UpdateGarantie, "@Bedingungswerk", v.Bedingungswerk, "@PhotovoltaikanlageBaujahr", v.PhotovoltaikanlageBaujahr, "@PhotovoltaikanlageLeistung", v.PhotovoltaikanlageLeistung, "@PhotovoltaikanlageVS", v.PhotovoltaikanlageVS);
			// Keyed by TVID, not by the v.Id the UPDATE filters on, and runs only after the UPDATE
			// has returned.
			RebuildImmoAnlagen("versTV", v.TVID, v.Risikoorte);
		}

		/// <summary>
		/// Defaults VersUmfang, then checks that seven amounts are whole numbers and two values fit
		/// a signed short. Finally it passes AusAnschrift to ValidateTextLength with a limit of
		/// 350.
		/// </summary>
		private static void ValidateTRA(TRADto v)
		{
			// This runs before any check, so even a DTO that later fails validation comes back
			// with VersUmfang set to 0. A successful save writes 0 rather than null.
			v.VersUmfang ??= 0;
			(decimal?, string)[] wholeAmounts = new(decimal?, string)[7]
			{
				(v.WerkversUmsatz, "Werkvers_Umsatz"),
				(v.WerkversVSFahrzeuge, "Werkvers_VSFahrzeuge"),
				(v.WerkversVS, "Werkvers_VS"),
				(v.WarentransportUmsatz, "Warentransport_Umsatz"),
				(v.WarentransportVS, "Warentransport_VS"),
				(v.AusVS, "Aus_VS"),
				(v.ReisegepVS, "Reisegep_VS")
			};
			for (int i = 0; i < wholeAmounts.Length; i++)
			{
				(decimal? amount, string label) = wholeAmounts[i];
				// decimal.Truncate removes the fractional part, so 1200.00m equals its truncation
				// and passes, while 1200.50m throws. A null amount is skipped.
				if (amount.HasValue && decimal.Truncate(amount.Value) != amount.Value)
				{
					throw new ValidationException(label, label + " darf keine Nachkommastellen enthalten.");
				}
			}
			(int?, string)[] shortValues = new(int?, string)[2]
			{
				(v.WarentransportPolice, "Warentransport_Police"),
				(v.FrachtHaftungshoehe, "Fracht_Haftungshoehe")
			};
			for (int j = 0; j < shortValues.Length; j++)
			{
				(int? value, string label) = shortValues[j];
				// The full signed range is allowed here, so -5 passes, unlike the counts in
				// ValidateGL. A null value passes because lifted comparisons with null are false.
				if (value < short.MinValue || value > short.MaxValue)
				{
					throw new ValidationException(label, label + " muss zwischen -32.768 und 32.767 liegen.");
				}
			}
			ValidateTextLength(v.AusAnschrift, 350, "Aus_Anschrift");
		}

		private void SaveTRA(TRADto v)
		{
			// ValidateTRA may already have set VersUmfang to 0, and that value is what the UPDATE
			// on the VersTRA row with Vertraege = v.Id writes.
			ValidateTRA(v);
			string sql = "Update VersTRA SET VersUmfang=@VersUmfang,Werkvers_Umsatz=@WerkversUmsatz,Werkvers_VSFahrzeuge=@Werkvers_VSFahrzeuge,Werkvers_Fahrzeuge=@WerkversFahrzeuge,Werkvers_VS=@WerkversVS,Warentransport_Umsatz=@WarentransportUmsatz,Warentransport_VS=@WarentransportVS,Warentransport_Police=@WarentransportPolice,Fracht_Haftungshoehe=@FrachtHaftungshoehe,Fracht_Anzahl35=@FrachtAnzahl35,Fracht_Anzahl75=@FrachtAnzahl75,Fracht_Anzahl12=@FrachtAnzahl12,Fracht_AnzahlUe12=@FrachtAnzahlUe12,Aus_Anschrift=@AusAnschrift,Aus_VS=@AusVS,Reisegep_Personen=@ReisegepPersonen,Reisegep_VS=@ReisegepVS WHERE Vertraege=@VID";
			// WerkversVSFahrzeuge is bound under "@Werkvers_VSFahrzeuge", with an underscore,
			// matching the placeholder in sql. The other names drop the underscore.
			Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@VersUmfang", v.VersUmfang, "@WerkversUmsatz", v.WerkversUmsatz, "@Werkvers_VSFahrzeuge", v.WerkversVSFahrzeuge, "@WerkversFahrzeuge", v.WerkversFahrzeuge, "@WerkversVS", v.WerkversVS, "@WarentransportUmsatz", v.WarentransportUmsatz, "@WarentransportVS", v.WarentransportVS, "@WarentransportPolice", v.WarentransportPolice, "@FrachtHaftungshoehe", v.FrachtHaftungshoehe, "@FrachtAnzahl35", v.FrachtAnzahl35, "@FrachtAnzahl75", v.FrachtAnzahl75, "@FrachtAnzahl12", v.FrachtAnzahl12, "@FrachtAnzahlUe12", v.FrachtAnzahlUe12, "@AusAnschrift", v.AusAnschrift, "@AusVS", v.AusVS, "@ReisegepPersonen", v.ReisegepPersonen, "@ReisegepVS", v.ReisegepVS);
		}

		/// <summary>
		/// Applies three kinds of check: seven amounts through ValidateCentbetrag, three
		/// deductibles that must be whole numbers, and three caps within the signed short range.
		/// Two texts are then passed to ValidateTextLength with a limit of 200 each.
		/// </summary>
		private static void ValidateVH(VHDto v)
		{
			(decimal?, string)[] centAmounts = new(decimal?, string)[7]
			{
				(v.Jahresumsatz, "Jahresumsatz"),
				(v.Versicherungssumme, "Versicherungssumme Vermögensschaden"),
				(v.VersicherungssummeCyber, "Versicherungssumme Cyber"),
				(v.DnOVersicherungssumme, "Versicherungssumme D&O"),
				(v.DnOSelbstbehalt, "Selbstbeteiligung D&O"),
				(v.VertrauensschadenVersicherungssumme, "Versicherungssumme Vertrauensschaden"),
				(v.WarenkreditVersicherungssumme, "Versicherungssumme Warenkredit")
			};
			for (int i = 0; i < centAmounts.Length; i++)
			{
				(decimal? amount, string label) = centAmounts[i];
				// The D&O deductible sits in this group, so it gets the same check as the insured
				// sums rather than the whole-number rule applied to the other three deductibles.
				ValidateCentbetrag(amount, label);
			}
			(decimal?, string)[] deductibles = new(decimal?, string)[3]
			{
				(v.SelbstbehaltCyber, "Selbstbeteiligung Cyber"),
				(v.SelbstbehaltVermoegenschaden, "Selbstbeteiligung Vermögensschaden"),
				(v.SelbstbehaltVertrauensschaden, "Selbstbeteiligung Vertrauensschaden")
			};
			for (int j = 0; j < deductibles.Length; j++)
			{
				(decimal? deductible, string label) = deductibles[j];
				// For example, 250.5 throws "darf keine Nachkommastellen enthalten" under its
				// label, while 250 or a null deductible passes.
				if (deductible.HasValue && decimal.Truncate(deductible.Value) != deductible.Value)
				{
					throw new ValidationException(label, label + " darf keine Nachkommastellen enthalten.");
				}
			}
			(int?, string)[] caps = new(int?, string)[3]
			{
				(v.DnOMaximierung, "Maximierung D&O"),
				(v.VertrauensschadenMaximierung, "Maximierung Vertrauensschaden"),
				(v.MaximierungVermoegenschaden, "Maximierung Vermögensschaden")
			};
			for (int k = 0; k < caps.Length; k++)
			{
				(int? cap, string label) = caps[k];
				// Like the short checks in ValidateTRA, a null cap passes and any value from
				// -32768 to 32767 is accepted.
				if (cap < short.MinValue || cap > short.MaxValue)
				{
					throw new ValidationException(label, label + " muss zwischen -32.768 und 32.767 liegen.");
				}
			}
			ValidateTextLength(v.Bedingungswerk, 200, "Bedingungswerk");
			ValidateTextLength(v.BuergschaftArt, 200, "Art der Bürgschaft");
		}

		private void SaveVH(VHDto v)
		{
			// Throws before the UPDATE, so on failure neither the VersVH row nor its Betriebsarten
			// are touched.
			ValidateVH(v);
			string sql = "Update VersVH SET Versicherungssumme=@Versicherungssumme,Personen=@Personen,Jahresumsatz=@Jahresumsatz,Bedingungswerk=@Bedingungswerk,UpdateGarantie=@UpdateGarantie,VersicherungssummeCyber=@VersicherungssummeCyber,SelbstbehaltCyber=@SelbstbehaltCyber,DnO_Versicherungssumme=@DnOVersicherungssumme,DnO_Selbstbehalt=@DnOSelbstbehalt,DnO_Unternehmensdeckung=@DnOUnternehmensdeckung,DnO_PersoenlicheDnO=@DnOPersoenlicheDnO,DnO_SelbstbehaltsdeckungVorstand=@DnOSelbstbehaltsdeckungVorstand,DnO_Maximierung=@DnOMaximierung,Buergschaft_Art=@BuergschaftArt,VersUmfang=@VersUmfang,VertrauensschadenVersicherungssumme=@VertrauensschadenVersicherungssumme,VertrauensschadenMaximierung=@VertrauensschadenMaximierung,WarenkreditVersicherungssumme=@WarenkreditVersicherungssumme,SelbstbehaltVermoegenschaden=@SelbstbehaltVermoegenschaden,SelbstbehaltVertrauensschaden=@SelbstbehaltVertrauensschaden,MaximierungVermoegenschaden=@MaximierungVermoegenschaden WHERE Vertraege=@VID";
			Connection.ExecuteNonQueryEx(sql, Transaction, "@VID", v.Id, "@Versicherungssumme", v.Versicherungssumme, "@Personen", v.Personen, "@Jahresumsatz", v.Jahresumsatz, "@Bedingungswerk", v.Bedingungswerk, "@UpdateGarantie", v.UpdateGarantie, "@VersicherungssummeCyber", v.VersicherungssummeCyber, "@SelbstbehaltCyber", v.SelbstbehaltCyber, "@DnOVersicherungssumme", v.DnOVersicherungssumme, "@DnOSelbstbehalt", v.DnOSelbstbehalt, "@DnOUnternehmensdeckung", v.DnOUnternehmensdeckung, "@DnOPersoenlicheDnO", v.DnOPersoenlicheDnO, "@DnOSelbstbehaltsdeckungVorstand", v.DnOSelbstbehaltsdeckungVorstand, "@DnOMaximierung", v.DnOMaximierung, "@BuergschaftArt", v.BuergschaftArt, "@VersUmfang", v.VersUmfang, "@VertrauensschadenVersicherungssumme", v.VertrauensschadenVersicherungssumme, "@VertrauensschadenMaximierung", v.VertrauensschadenMaximierung, "@WarenkreditVersicherungssumme", v.WarenkreditVersicherungssumme, "@SelbstbehaltVermoegenschaden", v.SelbstbehaltVermoegenschaden, "@SelbstbehaltVertrauensschaden", v.SelbstbehaltVertrauensschaden, "@MaximierungVermoegenschaden", v.MaximierungVermoegenschaden);
			// Runs after the UPDATE on the VersVH row with Vertraege = v.Id. It is keyed by VHID
			// and tagged "versVH", the same pattern SaveMA and SaveTV follow with
			// RebuildImmoAnlagen.
			RebuildBetriebsarten("versVH", v.VHID, v.Betriebsarten);
		}
	}
}
