using System.Collections.Generic;
using System.Linq;

internal static class Helpers
{
    public static bool HasAny<T>(IEnumerable<T> items)
    {
        return items.Any();
    }

    /// <summary>
    /// Tabs become single spaces, so a tab counts as one column, and trailing blanks are dropped.
    /// Leading blanks stay, so token columns match the file.
    /// </summary>
    public static string TrimAndTab(this string text)
    {
        return text.Replace('\t', ' ').TrimEnd();
    }
}
