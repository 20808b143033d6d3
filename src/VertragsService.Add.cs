/*
 * Creates a contract with its dependent rows inside one database transaction, then reloads it, and
 * looks up household persons for a batch of customer IDs. Add gets the client from the current
 * user's roles and draws new keys. It then inserts the contract row, its bookkeeping and initial
 * status, and finally the details and related contracts, committing only when every step
 * succeeded. InsertKlvRecord adds the life-insurance detail row through the connection and
 * transaction held by DetailsCreator. GetHaushaltspersonen fetches the persons for all customers
 * in one query and groups them by the customer they were requested for.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using BJ.DB;
using Alnolin.Agenta.Shared;
using Alnolin.Agenta.Vertrag;
using Alnolin.Fib4.Shared;
using Alnolin.Shared;

namespace Alnolin.Agenta.DB
{
	public partial class VertragsService : DataService<VertragsDto>, IVertragsService
	{
		/// <summary>
		/// Mutates the passed object (Id, Antragsnummer, clamped dates) and returns the contract as
		/// read back by GetSingle, not the object itself; on failure it throws rather than
		/// returning null.
		/// </summary>
		public async Task<VertragsDto?> Add(VertragsDto v)
		{
			// Only the first role of type Mandant counts; a user without one gets null here and is
			// rejected before any database work starts.
			decimal? MandantID = usvc.Current.Rollen.FirstOrDefault(r => r.T == Rolle.Typen.Mandant)?.M;
			if (false == MandantID.HasValue)
				throw new Exception("Um einen Vertrag anzulegen, muss der Mandant des angemeldeten Benutzers verfügbar sein. Das war hier nicht der Fall!");

			// Key generation below runs on this transaction too, so a later failure rolls back the
			// drawn keys together with the inserts.
			IDbTransaction t = Connection.BeginTransaction();

			try
			{
				(v.Id, v.Antragsnummer) = Util.NewKeys(Connection, t, "Vertraege", "Antragsnummer", "ID");


				// Dates earlier than 1754-01-01 are raised to it, so an unset value such as
				// DateTime.MinValue is stored as 1754-01-01.
				DateTime minDate = new DateTime(1754, 1, 1);

				if (v.Antragsdatum < minDate)
					v.Antragsdatum = minDate;

				if (v.Beginndatum < minDate)
					v.Beginndatum = minDate;

				if (v.EndeDatum < minDate)
					v.EndeDatum = minDate;



				// PolicenummerCleared is derived on the server by dbo.ClearChars5 from the same
				// policy number. SPAbDatum and Updatedatum take the server time, and the Person
				// column is filled from @VN.
				string sql = @"INSERT INTO Vertraege (
              ID, Antragsnummer, Mandanten, Mitarbeiter, Kunden, Gesellschaften,
              Produkte, Antragsdatum, Beginndatum, Person, Policenummer, PolicenummerCleared, Mitarbeiter2,
              Zahlweise, Beitrag, Provisionsbeitrag, GemeinsamVermittelt, VollmachtKorrespondenz,
              Einheiten, Endedatum, Wertungssumme, Wiedervorlage, Umstellung,
              Agenturnummer, Tarif, Vollmacht, Vermittlerprozente, SPAbDatum, Vorvertrag, Updatedatum, Username, GewerbeVertrag, Bemerkung)
              VALUES (
              @ID, @Antragsnummer, @Mandanten, @MAID, @Kunden, @Gesellschaften,
              @Produkte, @Antragsdatum, @Beginndatum, @VN, @Policenummer, dbo.ClearChars5(@Policenummer), @Mitarbeiter2,
              @Zahlweise, @Beitrag, @Provisionsbeitrag, @GemeinsamVermittelt, @VollmachtKorrespondenz,
              @Einheiten, @Endedatum, @Wertungssumme, @Wiedervorlage, @Umstellung,
              @Agenturnummer, @Tarif, @Vollmacht, @Vermittlerprozente, GETDATE(), @Vorvertrag, GETDATE(), @Username, @Gewerbe, @Bemerkung)";

				// Parameters are passed as name/value pairs. Zahlweise is sent as its character,
				// Gewerbe as the string "1" or "0", and Vorvertrag as the id of the first related
				// contract of that degree, or null if there is none.
				Connection.ExecuteNonQueryEx(sql, t, "@ID", v.Id, "@Antragsnummer", v.Antragsnummer,
				  "@Mandanten", MandantID,
				  "@MAID", v.AV1ID, "@Kunden", v.VertraegeKID,
				  "@Gesellschaften", v.GesellschaftsId, "@Produkte", v.ProduktID,
				  "@Antragsdatum", v.Antragsdatum, "@Beginndatum", v.Beginndatum,
				  "@Person", v.VNID,
				  "@Policenummer", v.Policenummer,
				  "@Mitarbeiter2", v.AV2ID,
				  "@Zahlweise", (char)v.Zahlweise, "@Beitrag", v.Beitrag,
				  "@Provisionsbeitrag", v.Provisionsbeitrag,
				  "@GemeinsamVermittelt", v.GemeinsamVermittelt,
				  "@VollmachtKorrespondenz", v.VollmachtKorrespondenz,
				  "@Einheiten", v.Einheiten,
				  "@Endedatum", v.EndeDatum,
				  "@Wertungssumme", v.Wertungssumme,
				  "@Wiedervorlage", v.Wiedervorlage,
				  "@Umstellung", v.Umstellung,
				  "@Agenturnummer", v.Agenturnummer,
				  "@Tarif", v.Tarif,
				  "@Vollmacht", v.Vollmacht,
				  "@Vermittlerprozente", v.Vermittlerprozente,
				  "@SPAbDatum", v.SPAbDatum,
				  "@Vorvertrag", v.VerwandtMit.FirstOrDefault(vm => vm.VerwGrad == VerwandtDto.eVerwGrad.Vorvertrag)?.VertragsID,
				  "@VN", v.VNID,
				  "@Username", usvc.Current.Username,
				  "@Gewerbe", v.Gewerbe ? "1" : "0", "@Bemerkung", v.Bemerkung
					);

				// Runs only after the contract row exists and uses its new Id and Antragsnummer
				// within the same transaction.
				Util.UpdateTabellen(Connection, t, "Vertraege", v.Id, v.Antragsnummer);

				// The initial status is dated now. The @Datum parameter fills Gueltigbis with
				// Doomsday, so the status stays open-ended, and the status is stored as the enum
				// name.
				sql = "INSERT INTO Vertragsstatus (Vertraege, Datum, Gueltigbis, Status, Updatedatum, Username) VALUES                     (@Vertraege, GETDATE(), @Datum, @Status, GETDATE(), @Username)";
				Connection.ExecuteNonQueryEx(sql, t, "@Vertraege", v.Id, "@Datum", BJ.Chronos.DateTools.Doomsday,
				  "@Status", v.Vertragsstatus.ToString(), "@Username", usvc.Current.Username);

				// Details and related contracts are written last, after the contract row exists,
				// because they point back to it through v.Id.
				DetailsCreator.Create(v, Connection, t, risikenService, this);
				await UpdateVerwandt(v, t);

				// Reached only if every insert above completed; any exception skips the commit and
				// goes to the rollback.
				t.Commit();
			}
			catch (Exception ex)
			{
				// The exception is logged to the console, the transaction is rolled back and the
				// original exception is rethrown with its stack intact.
				Console.WriteLine($"{ex.GetType().Name}: {ex.Message}");
				t.Rollback();
				throw;
			}

			// Reload happens after commit, outside the transaction.
			return await GetSingle(v.Id);
		}

		private partial class DetailsCreator
		{
			/// <summary>
			/// LV_PoliceRef is filled with the contract Id, so this must run after the contract row
			/// is inserted. Riester fields are null when v.Riester is null. The BUZ detail columns
			/// are written only when BUZ is true and are null when it is false or null.
			/// </summary>
			private void InsertKlvRecord(KLVDto v)
			{
				Connection.ExecuteNonQueryEx(@"
            INSERT INTO VersLV (
                LV_BeguenstigtLeben, LV_Ueberschuss, LV_BeguenstigtTod, LV_VersPerson, LV_Foerderungsart, 
                LV_BeitragBis, LV_RenteBegin, LV_BeginnZahlung, LV_Dynamik, LV_VersSumme, LV_GesRente, 
                LV_AblaufLst, LV_RueckKauf, LV_RueckKaufDatum, LV_BUZ, LV_Verwendungszweck, LV_BruttoBeitrag, 
                LV_TFSumme, LV_UZV_Summe, LV_UZV, LV_RiesterBerecht, LV_Beitragsbestimmung, LV_RiesterAPhase, 
                LV_RiesterBeginnZahlg, LV_BUZ_Rente, LV_BUZ_Bfrei, LV_BUZ_Risiko, LV_BUZ_Beitragsanteil, LV_BUZ_Vers, LV_BUZ_Lst, LV_PoliceRef)
            VALUES (
                @LV_BeguenstigtLeben, @LV_Ueberschuss, @LV_BeguenstigtTod, @LV_VersPerson, @LV_Foerderungsart, 
                @LV_BeitragBis, @LV_RenteBegin, @LV_BeginnZahlung, @LV_Dynamik, @LV_VersSumme, @LV_GesRente, 
                @LV_AblaufLst, @LV_RueckKauf, @LV_RueckKaufDatum, @LV_BUZ, @LV_Verwendungszweck, @LV_BruttoBeitrag, 
                @LV_TFSumme, @LV_UZV_Summe, @LV_UZV, @LV_RiesterBerecht, @LV_Beitragsbestimmung, @LV_RiesterAPhase, 
                @LV_RiesterBeginnZahlg, @LV_BUZ_Rente, @LV_BUZ_Bfrei, @LV_BUZ_Risiko, @LV_BUZ_Beitragsanteil, @LV_BUZ_Vers, @LV_BUZ_Lst, @VID)",
					Transaction,
					// @LV_BeguenstigtLeben, @LV_Ueberschuss, @LV_BeguenstigtTod, @LV_VersPerson, @LV_Foerderungsart
					"@LV_BeguenstigtLeben", v.BeguenstigtLeben, "@LV_Ueberschuss", v.Ueberschuss, "@LV_BeguenstigtTod", v.BeguenstigtTod, "@LV_VersPerson", v.VersPerson, "@LV_Foerderungsart", GetFoerderungsartValue(v.Foerderungsart),
					// @LV_BeitragBis, @LV_RenteBegin, @LV_BeginnZahlung, @LV_Dynamik, @LV_VersSumme, @LV_GesRente
					"@LV_BeitragBis", v.BeitragBis, "@LV_RenteBegin", v.RenteBegin, "@LV_BeginnZahlung", v.BeginnZahlung, "@LV_Dynamik", v.Dynamik, "@LV_VersSumme", v.VersSumme, "@LV_GesRente", v.GesRente,
					// @LV_AblaufLst, @LV_RueckKauf, @LV_RueckKaufDatum, @LV_BUZ, @LV_Verwendungszweck, @LV_BruttoBeitrag
					"@LV_AblaufLst", v.AblaufLst, "@LV_RueckKauf", v.RueckKauf, "@LV_RueckKaufDatum", v.RueckKaufDatum, "@LV_BUZ", v.BUZ, "@LV_Verwendungszweck", v.Verwendungszweck, "@LV_BruttoBeitrag", v.BruttoBeitrag,
					// @LV_TFSumme, @LV_UZV_Summe, @LV_UZV, @LV_RiesterBerecht, @LV_Beitragsbestimmung, @LV_RiesterAPhase
					"@LV_TFSumme", v.TFSumme, "@LV_UZV_Summe", v.UZVSumme, "@LV_UZV", v.UZV, "@LV_RiesterBerecht", v.Riester?.Foerderungsberechtigt, "@LV_Beitragsbestimmung", v.Riester?.Beitragsbestimmung, "@LV_RiesterAPhase", v.Riester?.Aufbauphase,
					// @LV_RiesterBeginnZahlg, @LV_BUZ_Rente, @LV_BUZ_Bfrei, @LV_BUZ_Risiko, @LV_BUZ_Beitragsanteil, @LV_BUZ_Vers, @LV_BUZ_Lst, @VID
					"@LV_RiesterBeginnZahlg", v.Riester?.BeginnZahlung, "@LV_BUZ_Rente", v.BUZ == true ? v.BUZ_Rente : null, "@LV_BUZ_Bfrei", v.BUZ == true ? v.BUZ_Befreiung : null, "@LV_BUZ_Risiko", v.BUZ == true ? v.BUZ_Risikozuschlag : null, "@LV_BUZ_Beitragsanteil", v.BUZ == true ? v.BUZ_Beitragsanteil : null, "@LV_BUZ_Vers", v.BUZ == true ? v.BUZ_Risikozeit : null, "@LV_BUZ_Lst", v.BUZ == true ? v.BUZ_Leistungszeit : null, "@VID", v.Id
				);
			}
		}

		/// <summary>
		/// Every distinct requested id gets an entry, even if no person is found. An empty input
		/// returns an empty dictionary without a query, and the passed connection is used instead
		/// of Connection.
		/// </summary>
		public async Task<Dictionary<decimal, List<PersonenLookupDto>>> GetHaushaltspersonen(IEnumerable<decimal> kundenIds, DbConnection connection, bool inklArbeitgeber)
		{
			var result = kundenIds.Distinct().ToDictionary(kid => kid, _ => new List<PersonenLookupDto>());

			if (result.Count == 0)
				return result;

			// Ids are formatted with the invariant culture, so 1234.5 becomes "(1234.5)" rather
			// than "(1234,5)". For ids 12 and 34 the list reads "(12),(34)".
			var kundenValues = string.Join(",", result.Keys.Select(kid => $"({kid.ToString(System.Globalization.CultureInfo.InvariantCulture)})"));

			// CROSS APPLY calls the function once per requested customer. AnfrageKID records which
			// requested customer a row belongs to, while h.KID is the person's own customer.
			// @InklAg is 1 or 0.
			var sql = $@"SELECT DISTINCT kunde.KID AS AnfrageKID, h.Id, h.Vorname, h.[Name], h.PersonArt, p.Geburtsdatum AS Geburtsdatum, h.KNr, p.Geschlecht, h.KID FROM (VALUES {kundenValues}) AS kunde(KID) CROSS APPLY dbo.Fib4Data_Haushaltspersonen(kunde.KID, @InklAg) AS h JOIN Person AS p ON p.ID=h.Id";

			var dt = await connection.FillAsync(sql, "@InklAg", inklArbeitgeber ? 1 : 0);
			foreach (DataRow row in dt.Rows)
			{
				PersonenLookupDto person = new PersonenLookupDto
				{
					ID = (decimal)row["Id"],
					KundenId = row.Get<decimal>("KID"),
					KundenNummer = row.Get<string>("KNr"),
					Vorname = row["Vorname"]!.ToString()!,
					Name = row["Name"]!.ToString()!,
				};

				// Geburtsdatum is only assigned when the column is not null, leaving the default
				// otherwise.
				if (row.Get<DateTime?>("Geburtsdatum").HasValue)
					person.Geburtsdatum = row.Get<DateTime>("Geburtsdatum");

				// A DBNull or empty value keeps Unbekannt. Otherwise the enum value equal to the
				// first character's code is used, so "W" and "Weiblich" give the same result.
				object? geschlecht = row["Geschlecht"];
				person.Geschlecht = Geschlecht.Unbekannt;
				if (false == DBNull.Value.Equals(geschlecht) && geschlecht!.ToString().Length > 0)
					person.Geschlecht = (Geschlecht)geschlecht.ToString()![0];

				// AnfrageKID always comes from the VALUES list, so the key exists. Converting to
				// decimal makes it match the dictionary's key type.
				result[Convert.ToDecimal(row["AnfrageKID"])].Add(person);
			}

			return result;
		}
	}
}
