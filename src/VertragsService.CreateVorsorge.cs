/*
 * Writes the detail rows for six kinds of provision contracts inside a database transaction:
 * accident cover, statutory pension entitlement, civil-servant pension, professional pension fund,
 * and two life-insurance variants. Every Create method sends its SQL through the same Connection
 * and Transaction held by DetailsCreator, so the rows are saved or rolled back together with
 * whatever else that transaction holds. VersUV and VersLV rows get their own generated key and
 * point back to the contract through a PoliceRef column set from v.Id. RentAnspruch,
 * Beamtenversorgung and Versorgungswerk rows are inserted under v.Id itself. The two LV creators
 * check their input first, then insert, then save risks and any further data; small switch helpers
 * turn enum values into the text codes those columns store.
 */
using System.Collections.Generic;
using BJ.DB;
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;

namespace Alnolin.Agenta.DB;

public partial class VertragsService : DataService<VertragsDto>, IVertragsService
{
	private partial class DetailsCreator
	{
		/// <summary>
		/// Maps the nullable KLV funding type to its stored text. Both null and Nojv give null, and
		/// so does any enum value not listed. For example, Private becomes "Privaterente" and
		/// Ruerup becomes "Rürup".
		/// </summary>
		private static string? GetFoerderungsartValue(KLVDto.Foerderungsarten? x) => x switch
		{
			KLVDto.Foerderungsarten.Ruerup => "Rürup",
			KLVDto.Foerderungsarten.Riester => "Riester",
			KLVDto.Foerderungsarten.VWL => "VWL",
			KLVDto.Foerderungsarten.BAV => "BAV",
			KLVDto.Foerderungsarten.Private => "Privaterente",
			null or KLVDto.Foerderungsarten.Nojv => null,
			_ => null,
		};

		/// <summary>
		/// Same mapping for the non-nullable FRV/RV enum. CreateFRV uses it for LV_Foerderungsart.
		/// Any member other than the five listed yields null, so that column receives no text code.
		/// </summary>
		private static string? GetFoerderungsartValue(FrvRvDto.Foerderungsarten x) => x switch
		{
			FrvRvDto.Foerderungsarten.Ruerup => "Rürup",
			FrvRvDto.Foerderungsarten.Riester => "Riester",
			FrvRvDto.Foerderungsarten.VWL => "VWL",
			FrvRvDto.Foerderungsarten.BAV => "BAV",
			FrvRvDto.Foerderungsarten.Private => "Privaterente",
			_ => null,
		};

		private void CreatePUV(PUVDto v) => BJ.DB.IDbConnectionExtension.ExecuteNonQueryEx(Connection,
			"INSERT INTO VersUV  (UV_KTG,UV_RueckGew,UV_BasisInv,UV_Progression,UV_Todesfall,UV_Uebergang,UV_KosmOp,UV_SofortLst,UV_Bergung,UV_Kur,UV_KHTG,UV_KTG_Karenz,UV_Genesung,UV_Rente,UV_Berechnungsvorgabe,UV_Erhebliche_Gebrechen,UV_Rooming_Leistung,UV_Haushaltshilfegeld,UV_BeguenstigtID,UV_LastUpdate,UV_Insekt,UV_Kraft,UV_Gefahrengruppe,UV_VerspersonID,UV_Dynamik,UV_Beruf,UV_VorvertragGekuendigtDurch,UV_PoliceRef)" +
				"VALUES (@UV_KTG,@UV_RueckGew,@UV_BasisInv,@UV_Progression,@UV_Todesfall,@UV_Uebergang,@UV_KosmOp,@UV_SofortLst,@UV_Bergung,@UV_Kur,@UV_KHTG,@UV_KTG_Karenz,@UV_Genesung,@UV_Rente,@UV_Berechnungsvorgabe,@UV_Erhebliche_Gebrechen,@UV_Rooming_Leistung,@UV_Haushaltshilfegeld,@UV_BeguenstigtID,@UV_LastUpdate,@UV_Insekt,@UV_Kraft,@UV_Gefahrengruppe,@UV_VerspersonID,@UV_Dynamik,@UV_Beruf,@UV_VorvertragGekuendigtDurch,@VID)"
			, Transaction,
			new object[]
			{
					"@VID", v.Id,
					"@UV_Genesung", v.Genesung,
					"@UV_RueckGew", v.RueckGew,
					"@UV_BasisInv", v.BasisInv,
					"@UV_Progression", v.Progression,
					"@UV_Todesfall", v.Todesfall,
					"@UV_Uebergang", v.Uebergang,
					"@UV_KosmOp", v.KosmOp,
					"@UV_SofortLst", v.SofortLst,
					"@UV_Bergung", v.Bergung,
					"@UV_Kur", v.Kur,
					"@UV_KHTG", v.KHTG,
					"@UV_KTG", v.KTG,
					"@UV_KTG_Karenz", v.KTGKarenz,
					"@UV_Rente", v.Rente,
					"@UV_Berechnungsvorgabe", v.Berechnungsvorgabe,
					"@UV_Erhebliche_Gebrechen", v.ErheblicheGebrechen,
					"@UV_Rooming_Leistung", v.RoomingLeistung,
					"@UV_Haushaltshilfegeld", v.Haushaltshilfegeld,
					"@UV_BeguenstigtID", v.BeguenstigtID,
					"@UV_LastUpdate", v.LastUpdate,
					"@UV_Insekt", v.Insekt,
					"@UV_Kraft", v.Kraft,
					"@UV_Gefahrengruppe", v.Gefahrengruppe,
					"@UV_VerspersonID", v.VerspersonID,
					"@UV_Dynamik", v.Dynamik??0,
					"@UV_Beruf", v.Beruf,
					"@UV_VorvertragGekuendigtDurch", v.VorvertragGekuendigtDurch
			});

		/// <summary>
		/// Same IDENTITY_INSERT ON/OFF pairing as Beamtenversorgung: the row keeps the contract's ID, under
		/// which GetGrv and SaveGRV find it.
		/// </summary>
		private void CreateGRV(GRVDto v) => BJ.DB.IDbConnectionExtension.ExecuteNonQueryEx(Connection,
			"SET IDENTITY_INSERT RentAnspruch ON; " +
			"INSERT INTO RentAnspruch (ID, RA_DatumVon, RA_DatumBis, RA_Rente, RA_PersonArt, RA_LastUpdate, Person, RA_EUBUWartezeit, RA_Steigerung, RA_Rentenart, RA_Entgeltpunkte, RA_EinzahlungBis, RA_Bemerkung, DatumVon, Volle_Erwerbsminderungsrente, Halbe_Erwerbsminderungsrente, Renten_Kuenftig, Renten_Erreicht, Rentenwert, Rentenanpasssungssatz1, Rentenanpasssungsbetrag1, Rentenanpasssungssatz2, Rentenanpasssungsbetrag2, Entgeltpunkte, Kleine_Witwenrente, Grosse_Witwenrente, EMBUWartezeiterfuellt, EinzahlungenBis, Halbwaisenrente, Vollwaisenrente) " +
			"VALUES(@ID, @RA_DatumVon, @DatumBis, @Rente, @PersonArt, @LastUpdate, @Person, @EUBUWartezeit, @Steigerung, @Rentenart, @RAEntgeltpunkte, @EinzahlungBis, @Bemerkung, @DatumVon, @VolleErwerbsminderungsrente, @HalbeErwerbsminderungsrente, @RentenKuenftig, @RentenErreicht, @Rentenwert, @Rentenanpasssungssatz1, @Rentenanpasssungsbetrag1, @Rentenanpasssungssatz2, @Rentenanpassungsbetrag2, @Entgeltpunkte, @KleineWitwenrente, @GrosseWitwenrente, @EMBUWartezeiterfuellt, @EinzahlungenBis, @Halbwaisenrente, @Vollwaisenrente); " +
			"SET IDENTITY_INSERT RentAnspruch OFF",
			Transaction,
			new object[]
			{
				"@ID", v.Id,
				"@RA_DatumVon", v.RADatumVon,
				"@DatumBis", v.DatumBis,
				"@Rente", v.Rente,
				"@PersonArt", v.PersonArt,
				"@LastUpdate", v.LastUpdate,
				"@Person", v.VNID,
				"@EUBUWartezeit", v.EUBUWartezeit,
				"@Steigerung", v.Steigerung,
				"@Rentenart", v.Rentenart,
				"@RAEntgeltpunkte", v.RAEntgeltpunkte,
				"@EinzahlungBis", v.EinzahlungBis,
				"@Bemerkung", v.RABemerkung,
				"@DatumVon", v.DatumVon,
				"@VolleErwerbsminderungsrente", v.VolleErwerbsminderungsrente,
				"@HalbeErwerbsminderungsrente", v.HalbeErwerbsminderungsrente,
				"@RentenKuenftig", v.RentenKuenftig,
				"@RentenErreicht", v.RentenErreicht,
				"@Rentenwert", v.Rentenwert,
				"@Rentenanpasssungssatz1", v.Rentenanpasssungssatz1,
				"@Rentenanpasssungsbetrag1", v.Rentenanpasssungsbetrag1,
				"@Rentenanpasssungssatz2", v.Rentenanpasssungssatz2,
				"@Rentenanpassungsbetrag2", v.Rentenanpasssungsbetrag2,
				"@Entgeltpunkte", v.Entgeltpunkte,
				"@KleineWitwenrente", v.KleineWitwenrente,
				"@GrosseWitwenrente", v.GrosseWitwenrente,
				"@EMBUWartezeiterfuellt", v.EMBUWartezeiterfuellt,
				"@EinzahlungenBis", v.EinzahlungenBis,
				"@Halbwaisenrente", v.Halbwaisenrente,
				"@Vollwaisenrente", v.Vollwaisenrente
			});

		/// <summary>
		/// Writes the row under the caller's v.Id. IDENTITY_INSERT is switched on only for this
		/// single statement and off again in the same batch, because SQL Server allows it on only
		/// one table per session at a time. If it were left on, the same switch for RentAnspruch or
		/// Versorgungswerk later in the same transaction would fail.
		/// </summary>
		private void CreateBeamtenversorgung(BeamtenversorgungDto v) => BJ.DB.IDbConnectionExtension.ExecuteNonQueryEx(Connection,
			"SET IDENTITY_INSERT Beamtenversorgung ON; " +
			"INSERT INTO Beamtenversorgung (ID, Person," +
			"Laufbahn,Besoldungsalter,Altersgrenze,Besoldungsordnung,Besoldungsgruppe,Dienstaltersstufe," +
			"Familienzuschlag,RuhegehaltsZulage,Ueberleitungszulage,NichtRuheZulagen,RuhegehaltMonatlich," +
			"RuhegehaltMonatlichSoll,JahreVollzeit,JahreTeilzeit,JahreTeilzeitSatz,JahreVollzeitSoll," +
			"JahreTeilzeitSoll,JahreTeilzeitSatzSoll,Bezugsanspruch,PO_Bemerkung) " +
			"VALUES (@ID,@Person," +
			"@Laufbahn,@Besoldungsalter,@Altersgrenze,@Besoldungsordnung,@Besoldungsgruppe,@Dienstaltersstufe," +
			"@Familienzuschlag,@RuhegehaltsZulage,@Ueberleitungszulage,@NichtRuheZulagen,@RuhegehaltMonatlich," +
			"@RuhegehaltMonatlichSoll,@JahreVollzeit,@JahreTeilzeit,@JahreTeilzeitSatz,@JahreVollzeitSoll," +
			"@JahreTeilzeitSoll,@JahreTeilzeitSatzSoll,@Bezugsanspruch,@POBemerkung); " +
			"SET IDENTITY_INSERT Beamtenversorgung OFF",
			Transaction,
			new object[]
			{
				"@ID", v.Id,
				"@Person", v.Person,
				"@Laufbahn", v.Laufbahn,
				"@Besoldungsalter", v.Besoldungsalter,
				"@Altersgrenze", v.Altersgrenze,
				"@Besoldungsordnung", v.Besoldungsordnung,
				"@Besoldungsgruppe", v.Besoldungsgruppe,
				"@Dienstaltersstufe", v.Dienstaltersstufe,
				"@Familienzuschlag", v.Familienzuschlag,
				"@RuhegehaltsZulage", v.RuhegehaltsZulage,
				"@Ueberleitungszulage", v.Ueberleitungszulage,
				"@NichtRuheZulagen", v.NichtRuheZulagen,
				"@RuhegehaltMonatlich", v.RuhegehaltMonatlich,
				"@RuhegehaltMonatlichSoll", v.RuhegehaltMonatlichSoll,
				"@JahreVollzeit", v.JahreVollzeit,
				"@JahreTeilzeit", v.JahreTeilzeit,
				"@JahreTeilzeitSatz", v.JahreTeilzeitSatz,
				"@JahreVollzeitSoll", v.JahreVollzeitSoll,
				"@JahreTeilzeitSoll", v.JahreTeilzeitSoll,
				"@JahreTeilzeitSatzSoll", v.JahreTeilzeitSatzSoll,
				"@Bezugsanspruch", v.Bezugsanspruch,
				"@POBemerkung", v.POBemerkung
			});

		/// <summary>
		/// Follows the same explicit-ID pattern as Beamtenversorgung. Two values do not come from
		/// the DTO: Updatedatum is set by the server through GETDATE(), and Username comes from the
		/// creator's own Username. A caller therefore cannot supply either of them.
		/// </summary>
		private void CreateVersorgungswerk(VersorgungswerkDto v) => BJ.DB.IDbConnectionExtension.ExecuteNonQueryEx(Connection,
			"SET IDENTITY_INSERT Versorgungswerk ON; " +
			"INSERT INTO Versorgungswerk (ID, Nummer, Person, Versorgungswerke, Art, Monatsrente, AbDatum, BisDatum, Beitrag, Arbeitnehmerbeitrag, Arbeitgeberbeitrag, AnteilNachgelagertSteuer, Volle_Erwerbsminderungsrente, Halbe_Erwerbsminderungsrente, Kleine_Witwenrente, Grosse_Witwenrente, Halbwaisenrente, Vollwaisenrente, Bemerkung, PO_Bemerkung, Memo, Username, Updatedatum) " +
			"VALUES (@ID, @Nummer, @Person, @Versorgungswerke, @Art, @Monatsrente, @AbDatum, @BisDatum, @Beitrag, @Arbeitnehmerbeitrag, @Arbeitgeberbeitrag, @AnteilNachgelagertSteuer, @VolleErwerbsminderungsrente, @HalbeErwerbsminderungsrente, @KleineWitwenrente, @GrosseWitwenrente, @Halbwaisenrente, @Vollwaisenrente, @Bemerkung, @POBemerkung, @Memo, @Username, GETDATE()); " +
			"SET IDENTITY_INSERT Versorgungswerk OFF",
			Transaction,
			new object[]
			{
				"@ID", v.Id,
				"@Nummer", v.Nummer,
				"@Person", v.Person,
				"@Versorgungswerke", v.Versorgungswerke,
				"@Art", v.Art,
				"@Monatsrente", v.Monatsrente,
				"@AbDatum", v.AbDatum,
				"@BisDatum", v.BisDatum,
				"@Beitrag", v.Beitrag,
				"@Arbeitnehmerbeitrag", v.Arbeitnehmerbeitrag,
				"@Arbeitgeberbeitrag", v.Arbeitgeberbeitrag,
				"@AnteilNachgelagertSteuer", v.AnteilNachgelagertSteuer,
				"@VolleErwerbsminderungsrente", v.VolleErwerbsminderungsrente,
				"@HalbeErwerbsminderungsrente", v.HalbeErwerbsminderungsrente,
				"@KleineWitwenrente", v.KleineWitwenrente,
				"@GrosseWitwenrente", v.GrosseWitwenrente,
				"@Halbwaisenrente", v.Halbwaisenrente,
				"@Vollwaisenrente", v.Vollwaisenrente,
				"@Bemerkung", v.Bemerkung,
				"@POBemerkung", v.POBemerkung,
				"@Memo", v.Memo,
				"@Username", Username
			});

		/// <summary>
		/// Stores a BV contract as a VersLV row linked by LV_PoliceRef, followed by its risk
		/// entries.
		/// </summary>
		private void CreateBV(BVDto v)
		{
			// The checks run before any SQL is sent for this contract. They cover the premium
			// dynamics value and the core fields (gross premium, premium end, surplus and BUZ
			// benefit).
			ValidateBeitragsdynamik(v.Dynamik);
			// Validates the core life-insurance fields (BruttoBeitrag, BeitragBis, Ueberschuss,
			// BUZLst) before the insert.
			ValidateLVGrunddaten(v.BruttoBeitrag, v.BeitragBis, v.Ueberschuss, v.BUZLst);
			// Replaces a null risk list on the DTO itself with an empty one, so SaveRisk below
			// always receives a list. As a result, the caller's object is changed.
			v.VPRisiken ??= new();
			// Uses the same VersLV table as CreateFRV but fills only the BV columns. The insured
			// person is written to LV_VersPerson from VPID.
			BJ.DB.IDbConnectionExtension.ExecuteNonQueryEx(Connection,
				"INSERT INTO VersLV (LV_Tarifart,LV_BeitragBis, LV_BruttoBeitrag, LV_Dynamik, LV_Ueberschuss, LV_Rentensteigerung," +
				"LV_BUZ_Lst, LV_BUZ_Rente, LV_BUZ_Beruf, LV_BUZ_Gruppe, LV_BUZ_Risiko, LV_PoliceRef, LV_VersPerson)" +
				"VALUES (@LV_Tarifart, @LV_BeitragBis, @LV_BruttoBeitrag, @LV_Dynamik, @LV_Ueberschuss, @LV_Rentensteigerung, @LV_BUZ_Lst, @LV_BUZ_Rente, @LV_BUZ_Beruf, @LV_BUZ_Gruppe, @LV_BUZ_Risiko, @VID, @LV_VersPerson)",
				Transaction,
				new object[]
				{
					"@VID", v.Id,
					"@LV_Tarifart", v.Tarifart,
					"@LV_BeitragBis", v.BeitragBis,
					"@LV_BruttoBeitrag", v.BruttoBeitrag,
					"@LV_Dynamik", v.Dynamik,
					"@LV_Ueberschuss", v.Ueberschuss,
					"@LV_Rentensteigerung", v.Rentensteigerung,
					"@LV_BUZ_Lst", v.BUZLst,
					"@LV_BUZ_Rente", v.BUZRente,
					"@LV_BUZ_Beruf", v.BUZBeruf,
					"@LV_BUZ_Gruppe", v.BUZGruppe,
					"@LV_BUZ_Risiko", v.BUZRisiko,
					"@LV_VersPerson", v.VPID,
				});
			// Runs after the VersLV insert, inside the same transaction, keyed by the insured
			// person VPID and the contract id. For FRV the person comes from VP instead.
			SaveRisk(v.VPRisiken, v.VPID, v.Id);
		}

		/// <summary>
		/// Turns the Riester entitlement into the upper-case code stored in LV_RiesterBerecht. For
		/// example, SelbstPartner becomes "SELBST_PARTNER"; any other value gives null.
		/// </summary>
		private static string? GetRiesterBerechtValue(FrvRvDto.FoerderungRiester.Foerderungsberechtigungen x) => x switch
		{
			FrvRvDto.FoerderungRiester.Foerderungsberechtigungen.Selbst => "SELBST",
			FrvRvDto.FoerderungRiester.Foerderungsberechtigungen.SelbstPartner => "SELBST_PARTNER",
			FrvRvDto.FoerderungRiester.Foerderungsberechtigungen.UeberEhepartner => "UEBER_EHEPARTNER",
			_ => null,
		};

		/// <summary>
		/// Stores an FRV contract as a VersLV row and then writes its risks, fund additions and BAV
		/// data, in that order, all on the same transaction.
		/// </summary>
		private void CreateFRV(FRVDto v)
		{
			// Receives the whole DTO, unlike the field-wise checks in CreateBV, and runs before
			// anything is written.
			ValidateFrvRv(v);
			// Several columns depend on other fields. LV_BUZ holds BUZAktiv, while every LV_BUZ_*
			// detail is read through v.BUZ?, so a missing BUZ object leaves all of them null.
			// LV_RiesterBerecht is filled only when Foerderungsart is Riester and Riester data
			// exists. LV_Beitragsbestimmung needs Riester as well, and a null Riester also gives
			// null there. For example, a BAV contract that still carries Riester data gets null in
			// both Riester columns, and LV_Foerderungsart "BAV".
			BJ.DB.IDbConnectionExtension.ExecuteNonQueryEx(Connection,
				"INSERT INTO VersLV (LV_BeguenstigtLeben,LV_BeguenstigtTod,LV_VersPerson," +
				"LV_Foerderungsart,LV_BeitragBis,LV_RenteBegin,LV_BeginnZahlung,LV_Dynamik," +
				"LV_Anlagekonzept,LV_Rendite,LV_TodAnsparphase,LV_TodRentenbezug,LV_Rentengarantiezeit," +
				"LV_Rentensteigerung,LV_RentenDynamik,LV_Rentenbezugsmodell,LV_GarRente,LV_VersSumme," +
				"LV_GesRente,LV_AblaufLst,LV_RueckKauf,LV_RueckKaufDatum,LV_BUZ,LV_Witwenrente," +
				"LV_Verwendungszweck,LV_BUZ_Berechnungsvorgabe,LV_BUZ_Ueberschuss, LV_BUZ_Rentensteigerung, LV_BUZ_Beitragsanteil, LV_BUZ_BF_Vers, LV_BUZ_BF_Lst, LV_BUZ_Risiko, LV_BUZ_Beruf, LV_BUZ_Gruppe, " +
				"LV_RiesterBerecht, LV_Beitragsbestimmung,LV_BUZ_DynHV, LV_BUZ_Rente, LV_PoliceRef)" +
				"VALUES (@LV_BeguenstigtLeben, @LV_BeguenstigtTod, @VP, @LV_Foerderungsart, @LV_BeitragBis, @LV_RenteBegin, @LV_BeginnZahlung, @LV_Dynamik, @LV_Anlagekonzept, @LV_Rendite, @LV_TodAnsparphase, @LV_TodRentenbezug, @LV_Rentengarantiezeit, @LV_Rentensteigerung, @LV_RentenDynamik, @LV_Rentenbezugsmodell, @LV_GarRente, @LV_VersSumme, @LV_GesRente, @LV_AblaufLst, @LV_RueckKauf, @LV_RueckKaufDatum, @LV_BUZ, @LV_Witwenrente, @LV_Verwendungszweck, @LV_BUZ_Berechnungsvorgabe, @LV_BUZ_Ueberschuss, @LV_BUZ_Rentensteigerung, @LV_BUZ_Beitragsanteil, @LV_BUZ_BF_Vers, @LV_BUZ_BF_Lst, @LV_BUZ_Risiko, @LV_BUZ_Beruf, @LV_BUZ_Gruppe, @LV_RiesterBerecht, @LV_Beitragsbestimmung, @LV_BUZ_DynHV, @LV_BUZ_Rente, @VID)",
				Transaction,
				new object[]
				{
					"@VID", v.Id,
					"@LV_BeguenstigtLeben", v.BeguenstigtLeben,
					"@LV_BeguenstigtTod", v.BeguenstigtTod,
					"@VP", v.VP,
					"@LV_Rentensteigerung", v.Rentensteigerung,
					"@LV_BeitragBis", v.BeitragBis,
					"@LV_RenteBegin", v.RenteBegin,
					"@LV_BeginnZahlung", v.BeginnZahlung,
					"@LV_Dynamik", v.Dynamik,
					"@LV_Anlagekonzept", v.Anlagekonzept,
					"@LV_Rendite", v.Rendite,
					"@LV_TodAnsparphase", v.TodAnsparphase,
					"@LV_TodRentenbezug", v.TodRentenbezug,
					"@LV_Rentengarantiezeit", v.Rentengarantiezeit,
					"@LV_RentenDynamik", v.RentenDynamik,
					"@LV_Rentenbezugsmodell", v.Rentenbezugsmodell,
					"@LV_GarRente", v.GarRente,
					"@LV_VersSumme", v.VersSumme,
					"@LV_GesRente", v.GesRente,
					"@LV_AblaufLst", v.AblaufLst,
					"@LV_RueckKauf", v.RueckKauf,
					"@LV_RueckKaufDatum", v.RueckKaufDatum,
					"@LV_BUZ", v.BUZAktiv,
					"@LV_Witwenrente", v.Witwenrente,
					"@LV_Verwendungszweck", v.Verwendungszweck,
					"@LV_BUZ_Berechnungsvorgabe", v.BUZ?.Berechnungsvorgabe,
					"@LV_BUZ_Ueberschuss", v.BUZ?.Ueberschuss,
					"@LV_BUZ_Rentensteigerung", v.BUZ?.Rentensteigerung,
					"@LV_BUZ_Beitragsanteil", v.BUZ?.Beitragsanteil,
					"@LV_BUZ_BF_Vers", v.BUZ?.Risikozeit,
					"@LV_BUZ_Risiko", v.BUZ?.Risikozuschlag,
					"@LV_BUZ_Beruf", v.BUZ?.Beruf,
					"@LV_BUZ_Gruppe", v.BUZ?.Gruppe,
					"@LV_BUZ_BF_Lst", v.BUZ?.Leistungszeit,
					"@LV_BUZ_DynHv", v.BUZ?.DynHv,
					"@LV_BUZ_Rente", v.BUZ?.Rente,
					"@LV_RiesterBerecht", v.Foerderungsart == FrvRvDto.Foerderungsarten.Riester && v.Riester is not null ? GetRiesterBerechtValue( v.Riester.Foerderungsberechtigt):null,
					"@LV_Foerderungsart", GetFoerderungsartValue(v.Foerderungsart),
					"@LV_Beitragsbestimmung", v.Foerderungsart == FrvRvDto.Foerderungsarten.Riester?v.Riester?.Beitragsbestimmung:null
				});

			// Risks are stored against the insured person v.VP and the contract id.
			SaveRisk(v.VPRisiken, v.VP, v.Id);
			// Builds one list with the free funds first and the guarantee funds after them.
			// Spreading enumerates both collections, so neither may be null.
			List<FLVZusaetze> fonds = [.. v.FreieFonds, .. v.Wertsicherungsfonds];
			// Writes the combined fund list for this contract id on the same transaction as the
			// VersLV row.
			UpdateFLVZusaetze(Transaction, v.Id, fonds);
			// Gets the full DTO and runs last, after the contract row, risks and funds have been
			// written in this transaction.
			UpdateBAV(Transaction, v);
		}
	}

}
