/*
 * Numbers the document types from 1 to 17 and has no zero member, so a default Dokumenttyp holds 0
 * and matches no member name.
 */
namespace Alnolin.DMS.Shared;

/// <summary>Type of a document in the document management.</summary>
public enum Dokumenttyp
{
    /// <summary>
    /// ZusammenarbeitDokumentarten builds its display names from these member names with
    /// underscores turned into spaces, so renaming a member changes its shown name.
    /// </summary>
    Dachvertrag_Sachversicherung = 1,
    Dachvertrag_Lebensversicherung = 2,
    Dachvertrag_Krankenversicherung = 3,
    Fondsvollmacht = 4,
    Bausparvollmacht = 5,
    Rahmenvollmacht_Finanzierung = 6,
    Beratungsprotokoll = 7,
    Datenschutz = 8,
    VerbraucherinformationGrundbesitz = 9,
    VerbraucherinformationFondsnachranging = 10,
    Maklervertrag = 11,
    Vermittlervertrag_KrankenZahnKostEH = 12,
    VerbraucherinformationKFZ = 13,
    Widerrufsbelehrung = 14,
    Ablehnungsbescheinigung = 15,
    BeratungsprotokollBav = 16,
    Verbraucherinformation_BAV = 17,
}
