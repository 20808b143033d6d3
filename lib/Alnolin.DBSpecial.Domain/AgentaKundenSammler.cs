using System.Data;
using Alnolin.Agenta.Kunde;
using Alnolin.Agenta.Shared;

namespace Alnolin.DBSpecial.Domain;

/// <summary>Builds customers from the tables the customer service has loaded.</summary>
public static class AgentaKundenSammler
{
    /// <summary>
    /// Builds the customer <paramref name="id"/> through <paramref name="details"/> (the service's
    /// detail loader, which builds each kind of customer with its persons and their details), and
    /// sets its main person from <paramref name="personen"/>: a household's first person of the
    /// kind Kunde (else its first person), a company's own person. The memberships, cooperation
    /// documents, trust-center flag and creator are left to the caller, which loads them itself.
    /// </summary>
    public static KundenDto DtoErstellen(decimal id, DataTable kunden, DataTable personen, DataTable konten, DataTable kommunikation,
        Func<decimal[], Task<List<KundenDto>>> details)
    {
        KundenDto k = details([id]).GetAwaiter().GetResult().Single();

        if (k is FirmenDto f)
            k.Person = new(f.Person, f.Name ?? "");
        else
        {
            DataRow? p = personen.Select($"Kunden={id} AND Art={(short)Personenarten.Kunde}", "ID").FirstOrDefault()
                ?? personen.Select($"Kunden={id}", "ID").FirstOrDefault();
            if (p != null)
                k.Person = new(Convert.ToDecimal(p["ID"]), p["Name"].ToString() ?? "");
        }

        k.Rabattvereinsmitgliedschaften = [];
        return k;
    }
}
