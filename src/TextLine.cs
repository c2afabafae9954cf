using System.Collections.Generic;

sealed class TextLine
{
    List<CharInfo> m_tokens;

    /// <summary>
    /// Holds one CharInfo per character, in string order.
    /// </summary>
    public TextLine(string asmline)
    {
        char[] charlist;

        charlist = asmline.ToCharArray();
        m_tokens = new List<CharInfo>();
        foreach (char ch in charlist)
        {
            m_tokens.Add(new CharInfo(ch));
        }
    }
    public int GetCount()
    {
        return m_tokens.Count;
    }
    /// <summary>
    /// The index must be below GetCount().
    /// </summary>
    public CharInfo GetGlyph(int index)
    {
        return m_tokens[index];
    }
}
