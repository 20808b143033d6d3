namespace Alnolin.Agenta.Performance;

/// <summary>A person in an employee's performance view with its events, grouped by kind.</summary>
public class KundenDto
{
    public enum Ereignis
    {
        Wiedervorlage = 0,
        OpenNachArbeit = 1,
        AuslaufendeLV = 2,
    }

    public decimal KundenID { get; set; }
    public object? Kundennummer { get; set; }
    public decimal PersonID { get; set; }
    public object? Vollername { get; set; }
    public Dictionary<Ereignis, List<EreignisDto>> Ereignise { get; set; } = [];

    /// <summary>An event: what it is about (ID), when it is due, and what to do.</summary>
    public class EreignisDto
    {
        public decimal ID { get; set; }
        public DateTime Termin { get; set; }
        public object? Beschreibung { get; set; }
    }

    /// <summary>An open follow-up task on a contract.</summary>
    public class ServiceauftragsDto : EreignisDto { }

    /// <summary>A life insurance that ends within twelve months.</summary>
    public class AuslaufendeLVDto : EreignisDto { }

    public class WvlVertraegeDto : EreignisDto { }

    public class WvlBeratungDto : EreignisDto { }

    public class WvlGespraechsprotokollDto : EreignisDto { }

    public class WvlJahresgespraechDto : EreignisDto { }

    public class WvlSelbstgelegtDto : EreignisDto { }
}
