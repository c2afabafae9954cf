/*
 * Splits a line of text into one CharInfo per character, in order, so callers can reach each
 * character by index.
 */
using System.Collections.Generic;

sealed class TextLine
{
    List<CharInfo> m_chars;

    public TextLine(string line)
    {
        char[] charlist;

        charlist = line.ToCharArray();
        m_chars = new List<CharInfo>();
        foreach (char ch in charlist)
        {
            m_chars.Add(new CharInfo(ch));
        }
    }
    public int GetCount()
    {
        return m_chars.Count;
    }
    /// <summary>
    /// The index must be from 0 to GetCount() - 1, or the list lookup throws.
    /// </summary>
    public CharInfo GetGlyph(int index)
    {
        return m_chars[index];
    }
}
