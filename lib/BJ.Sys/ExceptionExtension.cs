namespace BJ.Sys;

public static class ExceptionExtension
{
    /// <summary>Type and message of the exception and of up to depth inner exceptions, one per line.</summary>
    public static string Info(this Exception exception, int depth)
    {
        var lines = new List<string>();
        for (Exception? e = exception; e != null && lines.Count <= depth; e = e.InnerException)
            lines.Add($"{e.GetType().Name}: {e.Message}");
        return string.Join(Environment.NewLine, lines);
    }
}
