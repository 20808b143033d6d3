/*
 * Stub implementation of IPerformanceService whose GetKunden ignores its argument and always
 * returns an empty customer list.
 */
using Alnolin.Agenta.Performance;
using Alnolin.Shared;
using Microsoft.Extensions.Options;

namespace Alnolin.Agenta.DB;

public class FakePerformanceService : IPerformanceService
{
    public async Task<List<KundenDto>> GetKunden(decimal mitarbeiter)
    {
        return await Task.FromResult(new List<KundenDto>());
    }
}
