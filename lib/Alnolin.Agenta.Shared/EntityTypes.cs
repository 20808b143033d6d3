namespace Alnolin.Agenta.Shared;

/// <summary>The kinds of records; SearchService keys its (unused) result fields by it.</summary>
public enum EntityTypes
{
}
