/*
 * Validates contract-type detail DTOs and writes each one back to its own table inside the current
 * transaction. Each Save method runs one parameterized UPDATE whose parameter names come from
 * nameof of the DTO properties, so the SQL text and the property names must stay in step.
 * Connection, Transaction, Username and RisikenService are members of the enclosing DetailsCreator
 * and are shared by all these methods. SaveVGV and SaveBV run their validators first, so a
 * ValidationException stops them before any SQL runs. SaveVGV then rebuilds its Betriebsarten, and
 * SaveBV then stores its risk set through SaveRisk.
 */
using BJ.DB;
using Alnolin.Agenta;
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;
using Alnolin.Shared;

#nullable enable
#pragma warning disable CA1862, CA1851

namespace Alnolin.Agenta.DB;

public partial class VertragsService : DataService<VertragsDto>, IVertragsService
{
	partial class DetailsCreator
	{
		/// <summary>
		/// Checks the VGV fields in a fixed order and throws a ValidationException at the first
		/// failure, naming the field by the label given here. Null values pass every check, so a
		/// partly filled DTO is accepted.
		/// </summary>
		static void ValidateVGV(VGVDto v)
		{
			ValidateCentbetrag(v.Versicherungssumme, nameof (v.Versicherungssumme));
			// The area qmGesamt goes through the same rule as money amounts, reported under the
			// label "Wohnen": not negative and at most two decimals. For example, 120.5 passes and
			// 120.555 fails.
			ValidateCentbetrag(v.qmGesamt, "Wohnen");
			ValidateCentbetrag(v.SchwimmbadNutzflaeche, "Schwimmbad");

			// Rounding to three places changes the value only if more decimals are present.
			// 150.1234 rounds to 150.123 and is rejected, while 150.125 is unchanged and passes.
			if (v.Selbstbeteiligung is { } selbstbeteiligung && decimal.Round(selbstbeteiligung, 3) != selbstbeteiligung)
			{
				throw new ValidationException(nameof (v.Selbstbeteiligung), "Selbstbeteiligung darf höchstens drei Nachkommastellen enthalten.");
			}

			// Each nullable int is paired with the label used in its error message, so one loop
			// covers all eight fields.
			foreach ((int? wert, string feld) in new[]
			{
				(v.Baujahr, "Baujahr"),
				(v.JahrDichtigkeit, "Dichtigkeit"),
				(v.Garagen, "Anzahl Garagen"),
				(v.Carports, "Anzahl Carports"),
				(v.Nutzung, nameof (v.Nutzung)),
				(v.Bauart, "Bauartklasse"),
				(v.Dachform, nameof (v.Dachform)),
				(v.Bauaustattung, "Bauausstattung")
			})
			{
				// Relational patterns never match null, so a missing value passes. 1990 passes,
				// while 40000 or -40000 falls outside the 16-bit range and throws.
				if (wert is < short.MinValue or > short.MaxValue)
				{
					throw new ValidationException(feld, feld + " muss zwischen -32.768 und 32.767 liegen.");
				}
			}

			// Passes a length limit of 30 for the object type text to ValidateTextLength.
			ValidateTextLength(v.GebObjArt, 30, "Art des Objektes");
		}

		/// <summary>
		/// Validation runs before the UPDATE, so an invalid DTO leaves the row untouched. The row
		/// is found by WGV_PoliceRef matching the contract id.
		/// </summary>
		void SaveVGV(VGVDto v)
		{
			ValidateVGV(v);
			// Every @name in this statement must have a matching name in the argument list below.
			// Because those names are built with nameof, renaming a DTO property also renames its
			// parameter, and the SQL must then be changed too.
			const string q =
				"Update VersWGV SET " +
				"WGV_Nutzung=@Nutzung, WGV_Objekt=@Objekt,WGV_VS_1914=@VS1914,WGV_Neubauwert=@Neubauwert,WGV_Bauart=@Bauart," +
				"WGV_ObjWert=@ObjWert,WGV_GV_Feuer=@GVFeuer,WGV_GV_Sturm=@GVSturm,WGV_GV_LWasser=@GVLWasser,WGV_GV_Elementar=@GVElementar," +
				"WGV_GebBewohn=@GebBewohn,WGV_Berechnungsvorgabe=@Berechnungsvorgabe,WGV_Durchgehend_VV=@DurchgehendVV," +
				"WGV_Vorschaeden_Anzahl=@VorschaedenAnzahl,WGV_Vorschaeden_Hoehe=@VorschaedenHoehe,WGV_Baujahr=@Baujahr,WGV_qmWohnfl_Keller=@qmWohnflKeller," +
				"WGV_qm_Gesamt=@qmGesamt,WGV_GebObjArt=@GebObjArt,WGV_Selbstbeteiligung=@Selbstbeteiligung,WGV_Schwimmbad=@Schwimmbad,WGV_Fussbodenheizung=@Fussbodenheizung," +
				"WGV_Dachform=@Dachform,WGV_Wiederaufforstung=@Wiederaufforstung,WGV_Mutwillige=@Mutwillige,WGV_Ableitungsrohre=@Ableitungsrohre,WGV_Waschmaschinen=@Waschmaschinen," +
				"WGV_Rauchmelder=@Rauchmelder,WGV_Angebracht=@Angebracht,WGV_SchwimmbadNutzflaeche=@SchwimmbadNutzflaeche,WGV_Carports=@Carports," +
				"WGV_Garagen=@Garagen,WGV_Sonnenkollektoren=@Sonnenkollektoren,WGV_SonnenkollektorenWert=@SonnenkollektorenWert,WGV_Bauaustattung=@Bauaustattung," +
				"WGV_Einliegerwohnung=@Einliegerwohnung,WGV_Keller=@Keller,WGV_Feuerrohbau=@Feuerrohbau,WGV_GeschossAnzahl=@GeschossAnzahl,WGV_Maengel=@Maengel," +
				"WGV_Denkmalschutz=@Denkmalschutz,WGV_Leitungswasserschaeden=@Leitungswasserschaeden,WGV_VS_Ermittlung=@VSErmittlung,WGV_NG_QM=@NGQM,WGV_NG_Betrag=@NGBetrag," +
				"WGV_LWSchaeden=@LWSchaeden,WGV_JahrDichtigkeit=@JahrDichtigkeit,WGV_VorvertragGekuendigtDurch=@VorvertragGekuendigtDurch,WGV_Versicherungssumme=@Versicherungssumme " +
				"WHERE WGV_PoliceRef=@VID";
			// Arguments after the transaction come as alternating parameter names and values. @VID
			// is the only name here that is not derived from a property.
			Connection.ExecuteNonQueryEx(q, Transaction,
				"@VID", v.Id,
				"@" + nameof (v.Nutzung), v.Nutzung,
				"@" + nameof (v.Objekt), v.Objekt,
				"@" + nameof (v.VS1914), v.VS1914,
				"@" + nameof (v.Neubauwert), v.Neubauwert,
				"@" + nameof (v.Bauart), v.Bauart,
				"@" + nameof (v.ObjWert), v.ObjWert,
				"@" + nameof (v.GVFeuer), v.GVFeuer,
				"@" + nameof (v.GVSturm), v.GVSturm,
				"@" + nameof (v.GVLWasser), v.GVLWasser,
				"@" + nameof (v.GVElementar), v.GVElementar,
				"@" + nameof (v.GebBewohn), v.GebBewohn,
				"@" + nameof (v.Berechnungsvorgabe), v.Berechnungsvorgabe,
				"@" + nameof (v.DurchgehendVV), v.DurchgehendVV,
				"@" + nameof (v.VorschaedenAnzahl), v.VorschaedenAnzahl,
				"@" + nameof (v.VorschaedenHoehe), v.VorschaedenHoehe,
				"@" + nameof (v.Baujahr), v.Baujahr,
				"@" + nameof (v.qmWohnflKeller), v.qmWohnflKeller,
				"@" + nameof (v.qmGesamt), v.qmGesamt,
				"@" + nameof (v.GebObjArt), v.GebObjArt,
				"@" + nameof (v.Selbstbeteiligung), v.Selbstbeteiligung,
				"@" + nameof (v.Schwimmbad), v.Schwimmbad,
				"@" + nameof (v.Fussbodenheizung), v.Fussbodenheizung,
				"@" + nameof (v.Dachform), v.Dachform,
				"@" + nameof (v.Wiederaufforstung), v.Wiederaufforstung,
				"@" + nameof (v.Mutwillige), v.Mutwillige,
				"@" + nameof (v.Ableitungsrohre), v.Ableitungsrohre,
				"@" + nameof (v.Waschmaschinen), v.Waschmaschinen,
				"@" + nameof (v.Rauchmelder), v.Rauchmelder,
				"@" + nameof (v.Angebracht), v.Angebracht,
				"@" + nameof (v.SchwimmbadNutzflaeche), v.SchwimmbadNutzflaeche,
				"@" + nameof (v.Carports), v.Carports,
				"@" + nameof (v.Garagen), v.Garagen,
				"@" + nameof (v.Sonnenkollektoren), v.Sonnenkollektoren,
				"@" + nameof (v.SonnenkollektorenWert), v.SonnenkollektorenWert,
				"@" + nameof (v.Bauaustattung), v.Bauaustattung,
				"@" + nameof (v.Einliegerwohnung), v.Einliegerwohnung,
				"@" + nameof (v.Keller), v.Keller,
				"@" + nameof (v.Feuerrohbau), v.Feuerrohbau,
				"@" + nameof (v.GeschossAnzahl), v.GeschossAnzahl,
				"@" + nameof (v.Maengel), v.Maengel,
				"@" + nameof (v.Denkmalschutz), v.Denkmalschutz,
				"@" + nameof (v.Leitungswasserschaeden), v.Leitungswasserschaeden,
				"@" + nameof (v.VSErmittlung), v.VSErmittlung,
				"@" + nameof (v.NGQM), v.NGQM,
				"@" + nameof (v.NGBetrag), v.NGBetrag,
				"@" + nameof (v.LWSchaeden), v.LWSchaeden,
				"@" + nameof (v.JahrDichtigkeit), v.JahrDichtigkeit,
				"@" + nameof (v.VorvertragGekuendigtDurch), v.VorvertragGekuendigtDurch,
				"@" + nameof (v.Versicherungssumme), v.Versicherungssumme);
			// Uses VGVID rather than the contract Id used by the UPDATE, together with the table
			// name "versWGV". This runs only after the UPDATE has succeeded.
			RebuildBetriebsarten("versWGV", v.VGVID, v.Betriebsarten);
		}

		/// <summary>
		/// Writes the GUV row without any validation step. The row is keyed by the Vertraege column
		/// matching the contract id, not by a PoliceRef column.
		/// </summary>
		void SaveGUV(GUVDto v)
		{
			const string q =
				"Update VersGUV SET GUV_RueckGew=@RueckGew,GUV_BasisInv=@BasisInv,GUV_VollInv=@VollInv,GUV_Progression=@Progression," +
				"GUV_Todesfall=@Todesfall,GUV_Uebergang=@Uebergang,GUV_KosmOp=@KosmOp,GUV_SofortLst=@SofortLst,GUV_Bergung=@Bergung," +
				"GUV_Kur=@Kur,GUV_KHTG=@KHTG,GUV_Genesung=@Genesung,GUV_KTG=@KTG,GUV_KTG_Karenz=@KTGKarenz,GUV_Rente=@Rente," +
				"GUV_Erhebliche_Gebrechen=@ErheblicheGebrechen,GUV_Rooming_Leistung=@RoomingLeistung,GUV_Haushaltshilfegeld=@Haushaltshilfegeld," +
				"GUV_BeguenstigtID=@BeguenstigtID,GUV_VerspersonID=@VerspersonID," +
				"GUV_Insekt=@Insekt,GUV_Kraft=@Kraft,GUV_Gefahrengruppe=@Gefahrengruppe,GUV_Dynamik=@Dynamik,GUV_Beruf=@Beruf," +
				"GUV_VorvertragGekuendigtDurch=@VorvertragGekuendigtDurch " +
				"WHERE Vertraege=@VID";
			// Person references BeguenstigtID and VerspersonID are written as plain values taken
			// from the DTO.
			Connection.ExecuteNonQueryEx(q, Transaction,
				"@VID", v.Id,
				"@" + nameof (v.RueckGew), v.RueckGew,
				"@" + nameof (v.BasisInv), v.BasisInv,
				"@" + nameof (v.VollInv), v.VollInv,
				"@" + nameof (v.Progression), v.Progression,
				"@" + nameof (v.Todesfall), v.Todesfall,
				"@" + nameof (v.Uebergang), v.Uebergang,
				"@" + nameof (v.KosmOp), v.KosmOp,
				"@" + nameof (v.SofortLst), v.SofortLst,
				"@" + nameof (v.Bergung), v.Bergung,
				"@" + nameof (v.Kur), v.Kur,
				"@" + nameof (v.KHTG), v.KHTG,
				"@" + nameof (v.Genesung), v.Genesung,
				"@" + nameof (v.KTG), v.KTG,
				"@" + nameof (v.KTGKarenz), v.KTGKarenz,
				"@" + nameof (v.Rente), v.Rente,
				"@" + nameof (v.ErheblicheGebrechen), v.ErheblicheGebrechen,
				"@" + nameof (v.RoomingLeistung), v.RoomingLeistung,
				"@" + nameof (v.Haushaltshilfegeld), v.Haushaltshilfegeld,
				"@" + nameof (v.BeguenstigtID), v.BeguenstigtID,
				"@VersPersonID", v.VerspersonID,
				"@" + nameof (v.Insekt), v.Insekt,
				"@" + nameof (v.Kraft), v.Kraft,
				"@" + nameof (v.Gefahrengruppe), v.Gefahrengruppe,
				"@" + nameof (v.Dynamik), v.Dynamik,
				"@" + nameof (v.Beruf), v.Beruf,
				"@" + nameof (v.VorvertragGekuendigtDurch), v.VorvertragGekuendigtDurch

			);
		}

		/// <summary>
		/// Writes the UV row keyed by UV_PoliceRef. LastUpdate is taken from the DTO, not set by
		/// the server, and no validation runs first.
		/// </summary>
		void SavePUV(PUVDto v)
		{
			const string q =
				"Update VersUV SET UV_KTG=@KTG,UV_RueckGew=@RueckGew,UV_BasisInv=@BasisInv,UV_Progression=@Progression,UV_Todesfall=@Todesfall,UV_Uebergang=@Uebergang,UV_KosmOp=@KosmOp,UV_SofortLst=@SofortLst,UV_Bergung=@Bergung," +
				"UV_Kur=@Kur,UV_KHTG=@KHTG,UV_KTG_Karenz=@KTGKarenz,UV_Genesung=@Genesung,UV_Rente=@Rente,UV_Berechnungsvorgabe=@Berechnungsvorgabe," +
				"UV_Erhebliche_Gebrechen=@ErheblicheGebrechen,UV_Rooming_Leistung=@RoomingLeistung,UV_Haushaltshilfegeld=@Haushaltshilfegeld,UV_BeguenstigtID=@BeguenstigtID,UV_LastUpdate=@LastUpdate," +
				"UV_Insekt=@Insekt,UV_Kraft=@Kraft,UV_Gefahrengruppe=@Gefahrengruppe,UV_VerspersonID=@VerspersonID,UV_Dynamik=@Dynamik,UV_Beruf=@Beruf,UV_VorvertragGekuendigtDurch=@VorvertragGekuendigtDurch " +
				"WHERE UV_PoliceRef=@VID";
			// The argument list does not follow the order of the SET clause; Genesung, for
			// example, comes first here. Each value is tied to its column by parameter name.
			Connection.ExecuteNonQueryEx(q, Transaction,
				"@VID", v.Id,
				"@" + nameof (v.Genesung), v.Genesung,
				"@" + nameof (v.RueckGew), v.RueckGew,
				"@" + nameof (v.BasisInv), v.BasisInv,
				"@" + nameof (v.Progression), v.Progression,
				"@" + nameof (v.Todesfall), v.Todesfall,
				"@" + nameof (v.Uebergang), v.Uebergang,
				"@" + nameof (v.KosmOp), v.KosmOp,
				"@" + nameof (v.SofortLst), v.SofortLst,
				"@" + nameof (v.Bergung), v.Bergung,
				"@" + nameof (v.Kur), v.Kur,
				"@" + nameof (v.KHTG), v.KHTG,
				"@" + nameof (v.KTG), v.KTG,
				"@" + nameof (v.KTGKarenz), v.KTGKarenz,
				"@" + nameof (v.Rente), v.Rente,
				"@" + nameof (v.Berechnungsvorgabe), v.Berechnungsvorgabe,
				"@" + nameof (v.ErheblicheGebrechen), v.ErheblicheGebrechen,
				"@" + nameof (v.RoomingLeistung), v.RoomingLeistung,
				"@" + nameof (v.Haushaltshilfegeld), v.Haushaltshilfegeld,
				"@" + nameof (v.BeguenstigtID), v.BeguenstigtID,
				"@" + nameof (v.LastUpdate), v.LastUpdate,
				"@" + nameof (v.Insekt), v.Insekt,
				"@" + nameof (v.Kraft), v.Kraft,
				"@" + nameof (v.Gefahrengruppe), v.Gefahrengruppe,
				"@" + nameof (v.VerspersonID), v.VerspersonID,
				"@" + nameof (v.Dynamik), v.Dynamik,
				"@" + nameof (v.Beruf), v.Beruf,
				"@" + nameof (v.VorvertragGekuendigtDurch), v.VorvertragGekuendigtDurch
			);
		}

		/// <summary>
		/// Updatedatum is set by the server through GETDATE(), while LastUpdate comes from the DTO.
		/// Username comes from the service, not from the DTO.
		/// </summary>
		void SaveGRV(GRVDto v)
		{
			// The Person column receives the DTO's VNID, bound under the fixed name @Person rather
			// than a nameof-derived name.
			const string q =
				"Update RentAnspruch SET RA_DatumVon=@RADatumVon,RA_DatumBis=@DatumBis,RA_Rente=@Rente,RA_PersonArt=@PersonArt,RA_LastUpdate=@LastUpdate,Person=@Person,RA_EUBUWartezeit=@EUBUWartezeit," +
				"RA_Steigerung=@Steigerung,RA_Rentenart=@Rentenart,RA_Entgeltpunkte=@RAEntgeltpunkte,RA_EinzahlungBis=@EinzahlungBis,RA_Bemerkung=@RABemerkung,Username=@Username,Updatedatum=GETDATE(),DatumVon=@DatumVon," +
				"Volle_Erwerbsminderungsrente=@VolleErwerbsminderungsrente,Halbe_Erwerbsminderungsrente=@HalbeErwerbsminderungsrente,Renten_Kuenftig=@RentenKuenftig,Renten_Erreicht=@RentenErreicht,Rentenwert=@Rentenwert,Rentenanpasssungssatz1=@Rentenanpasssungssatz1," +
				"Rentenanpasssungsbetrag1=@Rentenanpasssungsbetrag1,Rentenanpasssungssatz2=@Rentenanpasssungssatz2,Rentenanpasssungsbetrag2=@Rentenanpasssungsbetrag2,Entgeltpunkte=@Entgeltpunkte,Kleine_Witwenrente=@KleineWitwenrente,Grosse_Witwenrente=@GrosseWitwenrente," +
				"EMBUWartezeiterfuellt=@EMBUWartezeiterfuellt,EinzahlungenBis=@EinzahlungenBis,Halbwaisenrente=@Halbwaisenrente,Vollwaisenrente=@Vollwaisenrente " +
				"WHERE ID=@ID";
			// This row is keyed by its own ID, the contract id, unlike the policy-reference keys used
			// for the other contract types.
			Connection.ExecuteNonQueryEx(q, Transaction,
				"@ID", v.Id,
				"@" + nameof (v.RADatumVon), v.RADatumVon,
				"@" + nameof (v.DatumBis), v.DatumBis,
				"@" + nameof (v.Rente), v.Rente,
				"@" + nameof (v.PersonArt), v.PersonArt,
				"@" + nameof (v.LastUpdate), v.LastUpdate,
				"@Person", v.VNID,
				"@" + nameof (v.EUBUWartezeit), v.EUBUWartezeit,
				"@" + nameof (v.Steigerung), v.Steigerung,
				"@" + nameof (v.Rentenart), v.Rentenart,
				"@" + nameof (v.RAEntgeltpunkte), v.RAEntgeltpunkte,
				"@" + nameof (v.EinzahlungBis), v.EinzahlungBis,
				"@" + nameof (v.RABemerkung), v.RABemerkung,
				"@" + nameof (Username), Username,
				"@" + nameof (v.DatumVon), v.DatumVon,
				"@" + nameof (v.VolleErwerbsminderungsrente), v.VolleErwerbsminderungsrente,
				"@" + nameof (v.HalbeErwerbsminderungsrente), v.HalbeErwerbsminderungsrente,
				"@" + nameof (v.RentenKuenftig), v.RentenKuenftig,
				"@" + nameof (v.RentenErreicht), v.RentenErreicht,
				"@" + nameof (v.Rentenwert), v.Rentenwert,
				"@" + nameof (v.Rentenanpasssungssatz1), v.Rentenanpasssungssatz1,
				"@" + nameof (v.Rentenanpasssungsbetrag1), v.Rentenanpasssungsbetrag1,
				"@" + nameof (v.Rentenanpasssungssatz2), v.Rentenanpasssungssatz2,
				"@" + nameof (v.Rentenanpasssungsbetrag2), v.Rentenanpasssungsbetrag2,
				"@" + nameof (v.Entgeltpunkte), v.Entgeltpunkte,
				"@" + nameof (v.KleineWitwenrente), v.KleineWitwenrente,
				"@" + nameof (v.GrosseWitwenrente), v.GrosseWitwenrente,
				"@" + nameof (v.EMBUWartezeiterfuellt), v.EMBUWartezeiterfuellt,
				"@" + nameof (v.EinzahlungenBis), v.EinzahlungenBis,
				"@" + nameof (v.Halbwaisenrente), v.Halbwaisenrente,
				"@" + nameof (v.Vollwaisenrente), v.Vollwaisenrente
			);
		}

		/// <summary>
		/// Writes the civil-servant pension row by ID. Unlike SaveVersorgungswerk and SaveGRV, it
		/// does not set Username or Updatedatum.
		/// </summary>
		void SaveBeamtenversorgung(BeamtenversorgungDto v)
		{
			const string q =
				"Update Beamtenversorgung " +
				"SET Person=@Person,Laufbahn=@Laufbahn,Besoldungsalter=@Besoldungsalter,Altersgrenze=@Altersgrenze,Besoldungsordnung=@Besoldungsordnung,Besoldungsgruppe=@Besoldungsgruppe," +
				"Dienstaltersstufe=@Dienstaltersstufe,Familienzuschlag=@Familienzuschlag,RuhegehaltsZulage=@RuhegehaltsZulage,Ueberleitungszulage=@Ueberleitungszulage,NichtRuheZulagen=@NichtRuheZulagen,RuhegehaltMonatlich=@RuhegehaltMonatlich," +
				"RuhegehaltMonatlichSoll=@RuhegehaltMonatlichSoll,JahreVollzeit=@JahreVollzeit,JahreTeilzeit=@JahreTeilzeit,JahreTeilzeitSatz=@JahreTeilzeitSatz,JahreVollzeitSoll=@JahreVollzeitSoll,JahreTeilzeitSoll=@JahreTeilzeitSoll," +
				"JahreTeilzeitSatzSoll=@JahreTeilzeitSatzSoll,Bezugsanspruch=@Bezugsanspruch,PO_Bemerkung=@POBemerkung WHERE ID=@ID";
			// Each column is bound from the DTO property of the same name, plus @ID from the
			// contract id.
			Connection.ExecuteNonQueryEx(q, Transaction,
				"@ID", v.Id,
				"@" + nameof (v.Person), v.Person,
				"@" + nameof (v.Laufbahn), v.Laufbahn,
				"@" + nameof (v.Besoldungsalter), v.Besoldungsalter,
				"@" + nameof (v.Altersgrenze), v.Altersgrenze,
				"@" + nameof (v.Besoldungsordnung), v.Besoldungsordnung,
				"@" + nameof (v.Besoldungsgruppe), v.Besoldungsgruppe,
				"@" + nameof (v.Dienstaltersstufe), v.Dienstaltersstufe,
				"@" + nameof (v.Familienzuschlag), v.Familienzuschlag,
				"@" + nameof (v.RuhegehaltsZulage), v.RuhegehaltsZulage,
				"@" + nameof (v.Ueberleitungszulage), v.Ueberleitungszulage,
				"@" + nameof (v.NichtRuheZulagen), v.NichtRuheZulagen,
				"@" + nameof (v.RuhegehaltMonatlich), v.RuhegehaltMonatlich,
				"@" + nameof (v.RuhegehaltMonatlichSoll), v.RuhegehaltMonatlichSoll,
				"@" + nameof (v.JahreVollzeit), v.JahreVollzeit,
				"@" + nameof (v.JahreTeilzeit), v.JahreTeilzeit,
				"@" + nameof (v.JahreTeilzeitSatz), v.JahreTeilzeitSatz,
				"@" + nameof (v.JahreVollzeitSoll), v.JahreVollzeitSoll,
				"@" + nameof (v.JahreTeilzeitSoll), v.JahreTeilzeitSoll,
				"@" + nameof (v.JahreTeilzeitSatzSoll), v.JahreTeilzeitSatzSoll,
				"@" + nameof (v.Bezugsanspruch), v.Bezugsanspruch,
				"@" + nameof (v.POBemerkung), v.POBemerkung
			);
		}

		/// <summary>
		/// Writes the professional pension fund row by ID and stamps it with the service's Username
		/// and the server time.
		/// </summary>
		void SaveVersorgungswerk(VersorgungswerkDto v)
		{
			const string q =
				"Update Versorgungswerk " +
				"SET Nummer=@Nummer,Person=@Person,Versorgungswerke=@Versorgungswerke,Art=@Art,Monatsrente=@Monatsrente,AbDatum=@AbDatum,BisDatum=@BisDatum," +
				"Beitrag=@Beitrag,Arbeitnehmerbeitrag=@Arbeitnehmerbeitrag,Arbeitgeberbeitrag=@Arbeitgeberbeitrag,AnteilNachgelagertSteuer=@AnteilNachgelagertSteuer,Volle_Erwerbsminderungsrente=@VolleErwerbsminderungsrente,Halbe_Erwerbsminderungsrente=@HalbeErwerbsminderungsrente," +
				"Kleine_Witwenrente=@KleineWitwenrente,Grosse_Witwenrente=@GrosseWitwenrente,Halbwaisenrente=@Halbwaisenrente,Vollwaisenrente=@Vollwaisenrente,Bemerkung=@Bemerkung,PO_Bemerkung=@POBemerkung," +
				"Memo=@Memo,Username=@Username,Updatedatum=GETDATE() WHERE ID=@ID";
			// The final Username argument is the service member, not a DTO field, and its
			// parameter name is built the same way with nameof.
			Connection.ExecuteNonQueryEx(q, Transaction,
				"@ID", v.Id,
				"@" + nameof (v.Nummer), v.Nummer,
				"@" + nameof (v.Person), v.Person,
				"@" + nameof (v.Versorgungswerke), v.Versorgungswerke,
				"@" + nameof (v.Art), v.Art,
				"@" + nameof (v.Monatsrente), v.Monatsrente,
				"@" + nameof (v.AbDatum), v.AbDatum,
				"@" + nameof (v.BisDatum), v.BisDatum,
				"@" + nameof (v.Beitrag), v.Beitrag,
				"@" + nameof (v.Arbeitnehmerbeitrag), v.Arbeitnehmerbeitrag,
				"@" + nameof (v.Arbeitgeberbeitrag), v.Arbeitgeberbeitrag,
				"@" + nameof (v.AnteilNachgelagertSteuer), v.AnteilNachgelagertSteuer,
				"@" + nameof (v.VolleErwerbsminderungsrente), v.VolleErwerbsminderungsrente,
				"@" + nameof (v.HalbeErwerbsminderungsrente), v.HalbeErwerbsminderungsrente,
				"@" + nameof (v.KleineWitwenrente), v.KleineWitwenrente,
				"@" + nameof (v.GrosseWitwenrente), v.GrosseWitwenrente,
				"@" + nameof (v.Halbwaisenrente), v.Halbwaisenrente,
				"@" + nameof (v.Vollwaisenrente), v.Vollwaisenrente,
				"@" + nameof (v.Bemerkung), v.Bemerkung,
				"@" + nameof (v.POBemerkung), v.POBemerkung,
				"@" + nameof (v.Memo), v.Memo,
				"@" + nameof (Username), Username);
		}

		/// <summary>
		/// Both validators run before the UPDATE, so a bad Dynamik or bad base data throws before
		/// anything is written.
		/// </summary>
		void SaveBV(BVDto v)
		{
			ValidateBeitragsdynamik(v.Dynamik);
			// The gross premium, premium end date, surplus and BUZ benefit are handed to
			// ValidateLVGrunddaten as one group.
			ValidateLVGrunddaten(v.BruttoBeitrag, v.BeitragBis, v.Ueberschuss, v.BUZLst);

			const string q =
				"Update VersLV SET " +
				"LV_Tarifart=@Tarifart,LV_BeitragBis=@BeitragBis, LV_BruttoBeitrag=@BruttoBeitrag, LV_Dynamik=@Dynamik, LV_Ueberschuss=@Ueberschuss, LV_Rentensteigerung=@Rentensteigerung, LV_VersPerson=@VPID," +
				"LV_BUZ_Lst=@BUZLst, LV_BUZ_Rente=@BUZRente, LV_BUZ_Beruf=@BUZBeruf, LV_BUZ_Gruppe=@BUZGruppe, LV_BUZ_Risiko=@BUZRisiko " +
				"WHERE LV_PoliceRef=@VID";

			// VPID is written to LV_VersPerson, and the row is found by LV_PoliceRef matching the
			// contract id.
			Connection.ExecuteNonQueryEx(q, Transaction,
				"@VID", v.Id,
				"@" + nameof (v.Tarifart), v.Tarifart,
				"@" + nameof (v.BeitragBis), v.BeitragBis,
				"@" + nameof (v.BruttoBeitrag), v.BruttoBeitrag,
				"@" + nameof (v.Dynamik), v.Dynamik,
				"@" + nameof (v.Ueberschuss), v.Ueberschuss,
				"@" + nameof (v.Rentensteigerung), v.Rentensteigerung,
				"@" + nameof (v.BUZLst), v.BUZLst,
				"@" + nameof (v.BUZRente), v.BUZRente,
				"@" + nameof (v.BUZBeruf), v.BUZBeruf,
				"@" + nameof (v.BUZGruppe), v.BUZGruppe,
				"@" + nameof (v.BUZRisiko), v.BUZRisiko,
				"@" + nameof (v.VPID), v.VPID);
			// VPID is passed so that the person overwrite in SaveRisk runs for this insured person.
			SaveRisk(v.VPRisiken, v.VPID, v.Id);
		}

		/// <summary>
		/// A null risk set saves nothing. VID defaults to 0 when the caller has no contract id to
		/// pass, as for the second insured life.
		/// </summary>
		void SaveRisk(Alnolin.Agenta.Shared.Risiken r, decimal? PID, decimal VID = 0)
		{
			if (r is null) return;
			// The update runs as a thread-pool task, and the caller blocks until it finishes.
			// GetResult rethrows a failure as its own exception rather than wrapping it in an
			// AggregateException.
			System.Threading.Tasks.Task.Run(() => RisikenService.Update(Transaction, r, VID)).GetAwaiter().GetResult();

			// The overwrite needs both conditions: Fragen must be true and a person id must be
			// given. It uses the saved risk set's Id, not the contract id.
			if (r is { Fragen: true } && PID is { } pid)
			{
				RisikenService.PersonRisikenUerberschreiben(Transaction, r.Id, pid);
			}
		}

		/// <summary>
		/// Truncation drops the fraction, so the values match only for whole numbers. 3.5 becomes 3
		/// and is rejected, while 3.0 and -2 pass, since the sign is not checked. Null passes.
		/// </summary>
		static void ValidateBeitragsdynamik(decimal? dynamik)
		{
			if (dynamik is { } d && decimal.Truncate(d) != d)
			{
				throw new ValidationException("Beitragsdynamik", "Beitragsdynamik muss in ganzen Prozentwerten angegeben werden.");
			}
		}

		/// <summary>
		/// Runs the FrvRv rules in the order listed below; the first rule that fails ends the check
		/// with its exception.
		/// </summary>
		static void ValidateFrvRv(FrvRvDto v)
		{
			ValidateBeitragsdynamik(v.Dynamik);

			// Two nulls compare as equal, so the null test keeps a contract with no insured person
			// from failing this rule. With VP 17 and BeguenstigtTod 17, it throws.
			if (v.BeguenstigtTod == v.VP && v.VP is not null)
			{
				throw new ValidationException(nameof (v.BeguenstigtTod), "Die VP darf nicht im Todesfall begünstigt sein");
			}

			// Each contract date is passed to ValidateVertragsdatum with the German label used in
			// its message.
			ValidateVertragsdatum(v.BeitragBis, "Beitrag bis");
			ValidateVertragsdatum(v.RenteBegin, "Rente ab");
			ValidateVertragsdatum(v.RueckKaufDatum, "Wertungsdatum");
			// When BUZ is absent, the null-conditional access hands null to the validator.
			ValidateVertragsdatum(v.BUZ?.Risikozeit, "Risiko bis");
			ValidateVertragsdatum(v.BUZ?.Leistungszeit, "Leistung bis");

			// A null BUZ or a null Rente makes the lifted comparison false, so only a value below
			// zero throws. nameof yields just "Rente" as the field name.
			if (v.BUZ?.Rente < 0)
			{
				throw new ValidationException(nameof (v.BUZ.Rente), nameof (v.BUZ.Rente) + " muss größer oder gleich 0 sein.");
			}

			ValidateCentbetrag(v.BUZ?.Beitragsanteil, "BU-Beitragsanteil");

			// nameof on a member access gives only the last name, so the field is reported as
			// "Anspruch_AR". The same applies to the three checks below.
			ValidateBavZusage(v.BAV?.Anspruch_AR, nameof (v.BAV.Anspruch_AR));

			ValidateBavZusage(v.BAV?.Anspruch_HR, nameof (v.BAV.Anspruch_HR));

			ValidateBavZusage(v.BAV?.Anspruch_BU, nameof (v.BAV.Anspruch_BU));

			ValidateBavZusage(v.BAV?.Anspruch_Kapital, nameof (v.BAV.Anspruch_Kapital));
		}

		/// <summary>
		/// Applies an upper bound first and then the cent rule. 100,000,000 fails the bound,
		/// 1234.567 passes the bound but fails the decimal check, and -1 is rejected by
		/// ValidateCentbetrag.
		/// </summary>
		static void ValidateBavZusage(decimal? betrag, string feld)
		{
			if (betrag > 99_999_999.99m)
			{
				throw new ValidationException(feld, feld + " darf höchstens 99.999.999,99 Euro betragen.");
			}

			ValidateCentbetrag(betrag, feld);
		}

		/// <summary>
		/// Null compared with 0 is false, so null passes. The sign is checked before the decimals,
		/// so -0.005 is reported as negative rather than as having too many decimals.
		/// </summary>
		static void ValidateCentbetrag(decimal? betrag, string feld)
		{
			if (betrag < 0)
			{
				throw new ValidationException(feld, feld + " muss größer oder gleich 0 sein.");
			}

			ValidateZweiNachkommastellen(betrag, feld);
		}

		/// <summary>
		/// Equality is compared by value, so trailing zeros pass: 12.340 rounds to 12.34, which is
		/// equal. 12.345 becomes a different value and is rejected.
		/// </summary>
		static void ValidateZweiNachkommastellen(decimal? zahl, string feld)
		{
			if (zahl is { } d && decimal.Round(d, 2) != d)
			{
				throw new ValidationException(feld, feld + " darf höchstens zwei Nachkommastellen enthalten.");
			}
		}
	}
}
