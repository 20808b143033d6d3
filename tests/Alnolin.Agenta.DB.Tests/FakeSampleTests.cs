/*
 * Checks that the fake company, product, risk and property services answer without a database, by
 * comparing each call's result with fixed values from their sample data.
 */
using Alnolin.Agenta.Shared;
using Xunit;

namespace Alnolin.Agenta.DB.Tests;

/// <summary>The Fake services answer without a database, with their sample data.</summary>
public class FakeSampleTests
{
    [Fact]
    public async Task Companies_products_risks_and_properties_fakes_answer_with_samples()
    {
        Assert.Equal(GesellschaftsDto.Fake.Name, (await new FakeGesellschaftenService().GetSingle(5)).Name);
        Assert.Equal(2, (await new FakeProdukteService().Get(1, "PH")).Count());
        Assert.Equal(["Sachversicherungen", "Bankprodukte"], await new FakeProdukteService().GetSpartengruppen());
        Assert.Equal(3, (await new FakeRisikenService().Get(1)).Count);
        var immo = new ImmobilienDto();
        Assert.Equal(1, (await new FakeImmobilienService().Create(immo)).Id);
        // The expected 7m matches the second argument passed to DeleteEigentuemer.
        Assert.Equal(7m, await new FakeImmobilienService().DeleteEigentuemer(1, 7));
    }
}
