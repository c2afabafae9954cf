using System.Collections.Generic;

// Pool of distinct strings, each referred to by a generated label and rendered as data.
internal sealed class StringPool
{
    // Distinct strings in order of first use
    private List<string> strings = new List<string>();

    // Empty default constructor
    public StringPool() {}

    // Adds the given string when new and exposes its label
    public string Intern(string text)
    {
        // Equal strings share one entry and label; entries are never removed, so a label's index
        // stays fixed.
        if (strings.IndexOf(text) == -1)
        {
            strings.Add(text);
        }

        return ResourceStrings.GetString(-1851399248) + strings.IndexOf(text).ToString(ResourceStrings.GetString(-1851402168));
    }

    // Renders all pooled strings as labelled data
    public List<string> BuildTable()
    {
        List<string> lines = new List<string>();

        if (strings.Count > 0)
        {
            lines.Add(ResourceStrings.GetString(-1851399262));

            foreach (string text in strings)
            {
                // Intern finds each text already pooled, so it adds nothing and the list is not
                // changed during the loop.
                lines.Add(ResourceStrings.GetString(-1851400595) + Intern(text) + ResourceStrings.GetString(-1851400586) + TextFormat.EncodeText(text));
            }
        }

        return lines;
    }
}
