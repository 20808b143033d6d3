namespace BJ.Chronos;

public static class DateTools
{
    /// <summary>The date that stands for an open end.</summary>
    public static readonly DateTime Doomsday = new(9999, 12, 31);
}
