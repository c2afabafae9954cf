using System.Collections.Generic;

sealed class CellCollection
{
    private List<TokenInfo> _contents = new List<TokenInfo>();

    public TokenInfo FindCell(int l, int r)
    {
        foreach (TokenInfo e in _contents)
            if ((e.GetStart() == l) && (e.GetEnd() == r))
            {
                return e;
            }

        return null;
    }

    /// <summary>
    /// Returns a new collection holding lhs's cells plus rhs and leaves lhs unchanged, so callers
    /// must reassign.
    /// </summary>
    public static CellCollection operator+(CellCollection lhs, TokenInfo rhs)
    {
        CellCollection o = new CellCollection();

        o._contents.AddRange(lhs._contents);
        o._contents.Add(rhs);

        return o;
    }
}
