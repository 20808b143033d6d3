/*
 * Saves a contract. Id 0 goes through Add; any other Id is updated inside one transaction on the
 * class's Connection. That transaction reads the old Einheiten, Beitrag, Wertungssumme and status,
 * overwrites the Vertraege row, and runs the status procedure when any of those values differ. It
 * then writes details and related contracts. Any exception rolls everything back and is rethrown;
 * on success the contract is reloaded through GetSingle.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Alnolin.Agenta.Shared;
using Alnolin.Fib4.Shared;
using BJ.DB;
using Alnolin.Agenta;
using Alnolin.Agenta.Vertrag;
using Alnolin.Agenta.Vertragssuche;
using Alnolin.Shared;

namespace Alnolin.Agenta.DB;

public partial class VertragsService : DataService<VertragsDto>, IVertragsService
{
    public enum VerwandtArt { Von, Mit }

    public async Task<VertragsDto> Update(VertragsDto v)
    {
        // Runs before the Id check, so both the insert and the update path receive normalized
        // data.
        NormalizeVertragsdaten(v);
        // Id 0 marks a contract not yet stored: it is inserted through Add.
        if (v.Id == 0) return (await Add(v))!;
        // PolicenummerCleared is computed by dbo.ClearChars5 from the same parameter, so it stays
        // in step with Policenummer. Updatedatum takes the server clock.
        const string q = @"UPDATE Vertraege SET
        Antragsnummer=@Antragsnummer, Policenummer=@Policenummer, PolicenummerCleared=dbo.ClearChars5(@Policenummer), Beginndatum=@Beginndatum,
        Person=@VNID, Mitarbeiter=@AV1ID, Mitarbeiter2=@AV2ID, Produkte=@Produkte, Mandanten=@Mandanten,
        Gesellschaften=@Gesellschaften, Zahlweise=@Zahlweise, Beitrag=@Beitrag, Antragsdatum=@Antragsdatum,
        Provisionsbeitrag=@Provisionsbeitrag, GemeinsamVermittelt=@GemeinsamVermittelt, VollmachtKorrespondenz=@VollmachtKorrespondenz,
        Einheiten=@Einheiten, EndeDatum=@EndeDatum, Wertungssumme=@Wertungssumme, Wiedervorlage=@Wiedervorlage,
        Umstellung=@Umstellung, Agenturnummer=@Agenturnummer, Tarif=@Tarif, Vollmacht=@Vollmacht,
        Vermittlerprozente=@Vermittlerprozente, SPAbDatum=@SPAbDatum, Vorvertrag=@Vorvertrag, Updatedatum=GETDATE(), Username=@Username, GewerbeVertrag=@Gewerbe, Bemerkung=@Bemerkung WHERE ID=@VID";
        // Every command below passes t, so they all commit or roll back together.
        IDbTransaction t = Connection.BeginTransaction();
        try
        {
            // This read runs before the UPDATE, so it supplies the old amounts for the comparison
            // below.
            const string q2 = @"SELECT Einheiten, Beitrag, Wertungssumme, Vertragsstatus FROM Fib4Data_Vertrag WHERE ID=@VID";
            DataTable alteWerte = Connection.Fill(q2, t, "@VID", v.Id);
            // A missing row throws here; the catch rolls back and rethrows before any write has
            // happened.
            if (alteWerte.Rows.Count < 1)
                throw new Exception("Vertrag ist verschwunden ;)");

            DataRow dr = alteWerte.Rows[0];
            var einheiten = dr.Get<decimal>("Einheiten");
            var beitrag = dr.Get<decimal>("Beitrag");
            var wertungssumme = dr.Get<decimal>("Wertungssumme");
            VertragsstatusDto.Vertragsstatus vstat = VertragsstatusDto.ToVertragsstatus(dr["Vertragsstatus"].ToString());

            // Zahlweise is stored as its char value and Gewerbe as "1" or "0". Vorvertrag takes
            // the first VerwandtMit entry with grade Vorvertrag, or null if there is none. The
            // username comes from usvc.Current.
            Connection.ExecuteNonQueryEx(q, t, new object[]{ "@Antragsnummer", v.Antragsnummer,
                "@Policenummer", v.Policenummer, "@Beginndatum", v.Beginndatum,
                "@VNID", v.VNID, "@AV1ID", v.AV1ID, "@AV2ID", v.AV2ID, "@Produkte", v.ProduktID, "@Mandanten", v.MandantID, "@Gesellschaften", v.GesellschaftsId,
                "@Zahlweise", (char)v.Zahlweise, "@Beitrag", v.Beitrag, "@Antragsdatum", v.Antragsdatum,
                "@Provisionsbeitrag", v.Provisionsbeitrag, "@GemeinsamVermittelt", v.GemeinsamVermittelt, "@VollmachtKorrespondenz", v.VollmachtKorrespondenz,
                "@Einheiten", v.Einheiten, "@EndeDatum", v.EndeDatum, "@Wertungssumme", v.Wertungssumme, "@Wiedervorlage", v.Wiedervorlage,
                "@Umstellung", v.Umstellung, "@Agenturnummer", v.Agenturnummer, "@Tarif", v.Tarif, "@Vollmacht", v.Vollmacht,
                "@Vermittlerprozente", v.Vermittlerprozente, "@SPAbDatum", v.SPAbDatum, "@Vorvertrag", v.VerwandtMit.FirstOrDefault(vm => vm.VerwGrad == VerwandtDto.eVerwGrad.Vorvertrag)?.VertragsID, 
                "@Username", usvc.Current.Username, "@VID", v.Id, "@Gewerbe", v.Gewerbe ? "1" : "0", "@Bemerkung", v.Bemerkung
            });

            const string q3 =
                "EXEC NeuerStatusMitDetails @VID, @NeuerStatus, GETDATE(), '', @AlteEinheiten, @AlterBeitrag, @AlteWertungssumme, @Username";
            // Any single difference triggers the procedure. For example, if Beitrag changes from
            // 100 to 120 with the status unchanged, it still runs, receiving the current status
            // and @AlterBeitrag 100.
            if (v.Einheiten != einheiten || v.Beitrag != beitrag || v.Wertungssumme != wertungssumme || v.Vertragsstatus != vstat)
            {
                Connection.ExecuteNonQuery(q3, t, "@VID", v.Id,
                    "@NeuerStatus", VertragsstatusDto.ToDbString(v.Vertragsstatus),
                    "@AlteEinheiten", einheiten, "@AlterBeitrag", beitrag, "@AlteWertungssumme", wertungssumme, "@Username", usvc.Current.Username);
            }
                
            // Details and relations are written after the main row and in the same transaction.
            // Commit is reached only if both succeed.
            DetailsCreator.Update(v, Connection, t, risikenService,this);
            await UpdateVerwandt(v, t);
            t.Commit();
        }
        catch (Exception e)
        {
            // Logs only the type and message. The bare throw keeps the original stack trace.
            Console.WriteLine(e.GetType().Name + ": " + e.Message);
            t.Rollback();
            throw;
        }
        // Runs after the commit and returns what GetSingle reads, not the caller's object v.
        return await GetSingle(v.Id);
    }
}
