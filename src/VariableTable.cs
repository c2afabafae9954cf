/*
 * Collects symbol entries and renders them as #define lines. Lookup is by name, ignoring case, and
 * ValidateAll prints a warning for each entry not marked used. The + operator returns a new table
 * with the entry appended and leaves the left operand unchanged. Describe sorts the entries in
 * place.
 */
using System.Collections.Generic;

sealed class VariableTable
{
    private List<SymbolEntry> entries = new List<SymbolEntry>();

    /// <summary>
    /// A linear search with ToLower on both sides, where the first match wins. Returns null when no
    /// name matches.
    /// </summary>
    public SymbolEntry FindVariable(string name)
    {
        string lowered = name.ToLower();

        foreach (SymbolEntry entry in entries) {
            if (entry.GetName().ToLower() == lowered)
                return entry;
        }

        return null;
    }

    public void ValidateAll()
    {
        foreach (SymbolEntry entry in entries) {
            if (!entry.GetIsUsed())
                Driver.Print("Σελ. " + entry.GetName() + ": απουσιάζει η ανάθεση τιμής στην μεταβλητή!");
        }
    }

    /// <summary>
    /// Returns an empty list when there are no entries. Otherwise it adds a header, then one line
    /// per entry sorted by name. A byte entry takes a number or a character code. Other entries
    /// take a number, a character code, "[" plus the pooled index of a string, or "_" plus the
    /// token text.
    /// </summary>
    public List<string> Describe(StringPool pool)
    {
        List<string> result = new List<string>();

        if (entries.Count > 0) {
            result.Add(";Μεταβλητές:");

            entries.Sort(Compare);
            string value;

            foreach (SymbolEntry entry in entries) {
                if (entry.GetKind() == SymbolEntry.SymbolKind.Byte) {
                    value = "ebJ.bytevars!";

                    if (entry.GetToken().GetKind() == Token.TokenKind.Byte)
                        value += entry.GetToken().ToNumber();
                    else
                        value += entry.GetToken().ToCharCode();
                } else {
                    value = "ebJ.wordvars!";

                    if (entry.GetToken().GetKind() == Token.TokenKind.Byte || entry.GetToken().GetKind() == Token.TokenKind.Word)
                        value += entry.GetToken().ToNumber();
                    else if (entry.GetToken().GetKind() == Token.TokenKind.Char)
                        value += entry.GetToken().ToCharCode();
                    else if (entry.GetToken().GetKind() == Token.TokenKind.String)
                        value += "[" + pool.Intern(entry.GetToken().GetText());
                    else value += "_" + entry.GetToken().GetText();
                }

                result.Add("#define " + entry.GetName() + "     " + value);
            }
        }

        return result;
    }

    /// <summary>
    /// Duplicates are not checked, so FindVariable returns the earlier of two equal names.
    /// </summary>
    public static VariableTable operator +(VariableTable collection, SymbolEntry entry)
    {
        VariableTable combined = new VariableTable();
        combined.entries.AddRange(collection.entries);
        combined.entries.Add(entry);
        return combined;
    }

    int Compare(SymbolEntry first, SymbolEntry second) { return first.GetName().CompareTo(second.GetName()); }
}
