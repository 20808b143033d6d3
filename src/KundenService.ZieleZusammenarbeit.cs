/*
 * Saves two parts of a person's details through `Connection` inside the shared transaction
 * `trans`: wealth goals keyed by goal kind, and collaboration documents keyed by document type.
 * UpdateZieleVermoegen makes the stored goal rows match the dictionary by deleting absent kinds
 * and upserting present ones. UpdateZusammenarbeit compares the submitted map with the stored rows
 * and checks only changed entries against the person's typed documents before inserting or
 * updating them. Stored entries missing from the submitted map are left in place. Async reads are
 * waited on synchronously.
 */
using BJ.DB;
using Alnolin.Agenta.Kunde;
using Alnolin.Agenta.Shared;
using Alnolin.DMS.Shared;
using Alnolin.Fib4.Shared;
using System.Data.Common;

namespace Alnolin.Agenta.DB
{
    public partial class KundenService : DataService<KundenDto>, IKundenService
    {
        public partial class DetailsCreator
        {
            public void UpdateZieleVermoegen(Dictionary<VermoegensZiel.ZielArt, VermoegensZiel> zv, decimal pid)
            {
                // Upserts one goal row: a count of zero for the person and kind selects INSERT,
                // any other count selects UPDATE.
                void UpdateZv(VermoegensZiel ziel, VermoegensZiel.ZielArt ZielArt)
                {
                    var cnt = (int)Connection.ExecuteEx("SELECT COUNT(*) FROM ZielVermoegen WHERE PersonID = @PID AND ZielArt = @ZielArt", trans, "@PID", pid, "@ZielArt", ZielArt);
                    var action = cnt == 0
                        ? $"INSERT INTO ZielVermoegen (PersonID, ZielArt, Anlagehorizont, ZielDatum, BeginnZahlung, FolgeZahlung, FolgeZahlungsDatum, FolgeRate, FolgeRatenBeginn, FolgeRatenDauer, KreditArt, KreditBetrag, KreditLaufzeit, LiquidierbarkeitFrist, AusschuettungsModus, Freitext)\r\n" +
                          $"              VALUES (@PID, @ZielArt, @Anlagehorizont, @ZielDatum, @BeginnZahlung, @FolgeZahlung, @FolgeZahlungsDatum, @FolgeRate, @FolgeRatenBeginn, @FolgeRatenDauer, @KreditArt, @KreditBetrag, @KreditLaufzeit, @LiquidierbarkeitFrist, @AusschuettungsModus, @Freitext)"
                        : "UPDATE ZielVermoegen SET Anlagehorizont=@Anlagehorizont, ZielDatum=@ZielDatum, BeginnZahlung=@BeginnZahlung, FolgeZahlung=@FolgeZahlung, FolgeZahlungsDatum=@FolgeZahlungsDatum, FolgeRate=@FolgeRate, FolgeRatenBeginn=@FolgeRatenBeginn, FolgeRatenDauer=@FolgeRatenDauer, KreditArt=@KreditArt, KreditBetrag=@KreditBetrag, KreditLaufzeit=@KreditLaufzeit, LiquidierbarkeitFrist=@LiquidierbarkeitFrist, AusschuettungsModus=@AusschuettungsModus, Freitext=@Freitext WHERE PersonID=@PID AND ZielArt=@ZielArt";
                    // One parameter set serves both statements; UPDATE uses @PID and @ZielArt only
                    // in its WHERE clause.
                    Connection.ExecuteNonQuery(action, trans,
                        "@PID", pid,
                        "@ZielArt", ZielArt,
                        "@Anlagehorizont", ziel.Anlagehorizont,
                        "@ZielDatum", ziel.ZielDatum,
                        "@BeginnZahlung", ziel.BeginnZahlung,
                        "@FolgeZahlung", ziel.FolgeZahlung,
                        "@FolgeZahlungsDatum", ziel.FolgeZahlungsDatum,
                        "@FolgeRate", ziel.FolgeRate,
                        "@FolgeRatenBeginn", ziel.FolgeRatenBeginn,
                        "@FolgeRatenDauer", ziel.FolgeRatenDauer,
                        "@KreditArt", ziel.KreditArt,
                        "@KreditBetrag", ziel.KreditBetrag,
                        "@KreditLaufzeit", ziel.KreditLaufzeit,
                        "@LiquidierbarkeitFrist", ziel.LiquidierbarkeitFrist,
                        "@AusschuettungsModus", ziel.AusschuettungsModus,
                        "@Freitext", ziel.Freitext
                    );
                }

                // Every enum value that is not a key gets a DELETE, even if no row exists. With
                // three kinds and one key, two DELETEs run. An empty dictionary removes all of the
                // person's goals.
                var toDelete = Enum.GetValues<VermoegensZiel.ZielArt>().Except(zv.Keys);
                foreach (var item in toDelete)
                {
                    Connection.ExecuteNonQueryEx("DELETE FROM ZielVermoegen WHERE PersonID=@PID AND ZielArt=@ZielArt", trans, "@PID", pid, "@ZielArt", item);
                }

                // Deletes run before upserts, so each supplied kind ends up with its row written.
                foreach (var item in zv)
                {
                    UpdateZv(item.Value, item.Key);
                }
            }

            private void UpdateZusammenarbeit(PersonenDto person)
            {
                // Persons that are not Fib4PersonenDto, or that have a null map, cause no reads or
                // writes.
                if (person is not Fib4PersonenDto f4p || f4p.Zusammenarbeit == null)
                    return;

                // The lookups below use oldData as a map from document type to stored document
                // identifier. The read has a 60 timeout and runs in the same transaction.
                var oldData = ReadZusammenarbeit(((DbConnection)Connection).FillAsync("SELECT Person, Dokumenttyp, Kennzeichen FROM Zusammenarbeit WHERE Person=@PID", (DbTransaction)trans, 60, "@PID", person.Id).ConfigureAwait(false).GetAwaiter().GetResult(), person.Id);
                List<TypedDoc>? available = null;

                foreach (var item in f4p.Zusammenarbeit)
                {
                    // Unchanged entries skip validation and writing, so a document that is no
                    // longer available but was stored earlier does not fail the save.
                    if (oldData.TryGetValue(item.Key, out var oldValue) && oldValue == item.Value)
                        continue;

                    // The throw can come after earlier entries were already written in `trans`.
                    // Rolling them back is up to the caller.
                    if (!ZusammenarbeitDokumentarten.Namen.ContainsKey(item.Key) || item.Value == Guid.Empty)
                        throw new ValidationException("Zusammenarbeit", "Bitte eine gültige Dokumentart und ein Dokument auswählen.");

                    // The person's documents load at most once, and only when some entry has
                    // changed.
                    available ??= LoadTypedDocs(Connection, person.Id, trans).ConfigureAwait(false).GetAwaiter().GetResult();
                    // The entry needs a document with the same Kennzeichen whose Typ fits the
                    // chosen document type.
                    if (!available.Any(d => d.Kennzeichen == item.Value && ZusammenarbeitDokumentarten.Matches((long)d.Typ, item.Key)))
                        throw new ValidationException("Zusammenarbeit", "Das ausgewählte Dokument ist für " + ZusammenarbeitDokumentarten.Namen[item.Key] + " bei dieser Person nicht verfügbar.");

                    var action = oldData.ContainsKey(item.Key)
                        ? "UPDATE Zusammenarbeit SET Kennzeichen=@GUID WHERE Person=@PID AND Dokumenttyp=@TYP"
                        : "INSERT INTO Zusammenarbeit (Person,Dokumenttyp,Kennzeichen) VALUES (@PID,@TYP,@GUID)";
                    Connection.ExecuteNonQueryEx(action, trans, "@PID", person.Id, "@TYP", item.Key, "@GUID", item.Value);
                }
            }
        }
    }
}
