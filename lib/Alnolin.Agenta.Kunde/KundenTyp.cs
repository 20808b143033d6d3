namespace Alnolin.Agenta.Kunde;

/// <summary>Kunden.Typ: 1 a household, 2 a company.</summary>
public enum KundenTyp
{
    Haushalt = 1,
    Firma = 2,
}
