/*
 * Base class for FRVDto. It holds shared fields, several nested enums, and two support classes
 * that attach through the Riester and BAV properties.
 */
using Alnolin.Agenta.Shared;

namespace Alnolin.Agenta.Vertrag;

public class FrvRvDto : VertragsDto
{
    /// <summary>
    /// BAV is first and so takes value 0, and bAV is an alias for the same value, so parsing either
    /// name yields 0. Which of the two names ToString returns for 0 is not guaranteed.
    /// </summary>
    public enum Foerderungsarten
    {
        BAV,
        Private,
        Riester,
        Ruerup,
        VWL,
        bAV = BAV,
    }

    /// <summary>
    /// Rentendynamiken, LeistungenSparphase and LeistungenRente declare no members, so every value
    /// they hold is unnamed.
    /// </summary>
    public enum Rentendynamiken
    {
    }

    public enum LeistungenSparphase
    {
    }

    public enum LeistungenRente
    {
    }

    public class FoerderungRiester
    {
        public enum Foerderungsberechtigungen
        {
            Selbst,
            SelbstPartner,
            UeberEhepartner,
        }

        /// <summary>
        /// Beitragsbestimmung is a byte?, so it accepts only null or 0 to 255.
        /// </summary>
        public byte? Beitragsbestimmung { get; set; }
        /// <summary>
        /// Non-nullable, so it defaults to Selbst, the member with value 0.
        /// </summary>
        public Foerderungsberechtigungen Foerderungsberechtigt { get; set; }
    }

    public class FoerderungBAV
    {
        /// <summary>
        /// Values start at 1, so the default 0 has no name. The property that uses this enum is
        /// nullable, so null serves as the unset state.
        /// </summary>
        public enum Durchfuehrungswege
        {
            Pensionskasse_363 = 1,
            Direktversicherung_40b = 2,
            Unterstuetzungskasse = 3,
            Pensionsfonds_363 = 4,
            Direktzusage = 5,
            Direktversicherung_363 = 6,
        }

        public enum Tarifoptionen
        {
        }

        public decimal? Anspruch_AR { get; set; }
        public decimal? Anspruch_BU { get; set; }
        public decimal? Anspruch_HR { get; set; }
        public decimal? Anspruch_Kapital { get; set; }
        public Durchfuehrungswege? Durchfuehrungsweg { get; set; }
        public string? Finanzierungdurch { get; set; }
        public bool? GespaltenesBezugsrecht { get; set; }
        public string? PauschSteuerzahlt { get; set; }
        public bool? Pauschsteuer { get; set; }
        public Tarifoptionen? Tarifoption { get; set; }
    }

    /// <summary>
    /// Null until a FoerderungBAV block is attached. Riester below behaves the same way.
    /// </summary>
    public FoerderungBAV? BAV { get; set; }
    public BUZ? BUZ { get; set; }
    /// <summary>
    /// A plain bool that defaults to false. It is set separately from whether BUZ is null.
    /// </summary>
    public bool BUZAktiv { get; set; }
    public decimal? BeguenstigtTod { get; set; }
    public DateTime? BeitragBis { get; set; }
    public DateTime? RenteBegin { get; set; }
    public FoerderungRiester? Riester { get; set; }
    public DateTime? RueckKaufDatum { get; set; }
    public decimal? VP { get; set; }
}
