using System.Collections.Generic;

sealed class LineTable
{
    private List<LineInfo> _contents = new List<LineInfo>();

    public LineInfo FindLine(int file, int line)
    {
        foreach (LineInfo entry in _contents)
            if ((entry.GetFile() == file) && (entry.GetLine() == line))
            {
                return entry;
            }

        return null;
    }

    /// <summary>
    /// Returns a new collection holding lhs's lines plus rhs and leaves lhs unchanged, so callers
    /// must reassign.
    /// </summary>
    public static LineTable operator+(LineTable lhs, LineInfo rhs)
    {
        LineTable result = new LineTable();

        result._contents.AddRange(lhs._contents);
        result._contents.Add(rhs);

        return result;
    }
}
