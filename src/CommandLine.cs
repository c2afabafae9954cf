using System.Collections.Generic;

public static class CommandLine
{
    static string[] m_asmargs;
    static bool m_verbose = false;
    static List<string> m_lines = new List<string>();
    public static bool IsInitialized()
    {
        return m_verbose;
    }
    public static string[] GetArguments()
    {
        return m_asmargs;
    }
    public static string[] GetPending()
    {
        return m_lines.ToArray();
    }
    public static void AddPending(string line)
    {
        m_lines.Add(line);
    }
    /// <summary>
    /// The flag and arguments are set before the driver runs, so code it calls sees them. Collected
    /// lines are never cleared.
    /// </summary>
    public static string[] Initialize(string[] asmargs, string[] lines)
    {
        m_verbose = true;
        m_asmargs = asmargs;
        Driver.RunArgs(lines);
        return m_lines.ToArray();

    }
}
