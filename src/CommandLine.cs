using System.Collections.Generic;

public static class CommandLine
{
    static string[] m_sourceLines;
    static bool m_initialized = false;
    static List<string> m_pending = new List<string>();
    public static bool IsInitialized()
    {
        return m_initialized;
    }
    public static string[] GetSourceLines()
    {
        return m_sourceLines;
    }
    public static string[] GetPending()
    {
        return m_pending.ToArray();
    }
    public static void AddPending(string line)
    {
        m_pending.Add(line);
    }
    /// <summary>
    /// The flag and source lines are set before the driver runs, so code it calls sees them.
    /// Collected lines are never cleared.
    /// </summary>
    public static string[] Initialize(string[] sourceLines, string[] args)
    {
        m_initialized = true;
        m_sourceLines = sourceLines;
        Driver.RunArgs(args);
        return m_pending.ToArray();

    }
}
