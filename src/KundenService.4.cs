using BJ.DB;
using Alnolin.Agenta.Kunde;
using Alnolin.Agenta.Maklerstamm;
using Alnolin.Agenta.Shared;
using Alnolin.Fib4.Shared;
using Alnolin.Shared;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Alnolin.Agenta.DB
{
    public partial class KundenService : DataService<Alnolin.Agenta.Kunde.KundenDto>, IKundenService
    {
    }
}
