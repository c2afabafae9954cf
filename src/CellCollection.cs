using System.Collections.Generic;

sealed class CellCollection
{
    private List<TokenInfo> _contents = new List<TokenInfo>();

    public TokenInfo FindLine(int file, int line)
    {
        foreach (TokenInfo entry in _contents)
            if ((entry.GetFile() == file) && (entry.GetLine() == line))
            {
                return entry;
            }

        return null;
    }

    /// <summary>
    /// Returns a new collection holding lhs's cells plus rhs and leaves lhs unchanged, so callers
    /// must reassign.
    /// </summary>
    public static CellCollection operator+(CellCollection lhs, TokenInfo rhs)
    {
        CellCollection result = new CellCollection();

        result._contents.AddRange(lhs._contents);
        result._contents.Add(rhs);

        return result;
    }
}
