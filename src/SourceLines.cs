using System.Collections.Generic;

// Holds the lines of the given buffers, each with its original text and its trimmed text without comment.
internal sealed class SourceLines
{
    // All lines of the given buffers
    private List<SourceLine> lines = new List<SourceLine>();

    // Splits the given buffers into lines and stores each with its trimmed, comment-less text
    public SourceLines(List<string> buffers)
    {
        // Each '\n'-separated piece becomes one entry, so a trailing newline adds a final empty
        // entry.
        string text;
        bool   quoted;
        int    length, position;
        char   character;

        foreach (string buffer in buffers)
        {
            // Read line by line
            foreach (string line in buffer.Split('\n'))
            {
                text = line;

                // Remove a comment outside quotes
                quoted = false;

                // Every double quote toggles the quoted state, with no escape, so a ';' between
                // quotes stays part of the text.
                for (length = text.Length, position = 0; position < length; position++)
                {
                    character = text[position];

                    if (character == '"')
                    {
                        quoted = !quoted;
                    }
                    else if (character == ';' && !quoted)
                    {
                        text = text.Remove(position);

                        break;
                    }
                }

                // Only spaces and tabs are trimmed; a carriage return from CRLF text stays in the
                // content.
                text = text.Trim(' ', '\t');

                // Blank and comment-only lines keep their original text but get null content,
                // which the other methods skip.
                lines.Add(new SourceLine(line, text.Length == 0 ? null : text));
            }
        }
    }

    // Exposes number of stored lines
    public int EntryCount() => lines.Count;

    // Counts the lines with content
    public int ValueCount()
    {
        int count = 0;

        foreach (SourceLine line in lines)
        {
            if (line.Content != null)
            {
                ++count;
            }
        }

        return count;
    }

    // Checks that the next line can be processed
    public bool IsNextValid()
    {
        // Requires at least one stored line; false for a blank line, a line with the given prefix
        // or one containing NUL.
        string content = lines[0].Content;

        return content != null && !content.StartsWith(ResourceStrings.GetString(-1851401569)) && content.IndexOf('\0') == -1;
    }

    // Removes and exposes the original text of the first line
    public string TakeNextText()
    {
        string text = lines[0].OriginalLine;
        lines.RemoveAt(0);

        return text;
    }

    // Removes and exposes the original lines up to the given number of lines with content
    public List<string> TakeBlock(int count)
    {
        List<string> block = new List<string>();

        int index = 0,
            taken = 0;

        // Blank lines before each counted line go into the block; blank lines after the last one
        // stay. E.g. [blank, A, blank, B, blank] with count 2 takes four entries. Count 0 takes
        // nothing.
        while (taken < count)
        {
            while (lines[index].Content == null)
            {
                block.Add(lines[index++].OriginalLine);
            }

            block.Add(lines[index++].OriginalLine);
            ++taken;
        }

        lines.RemoveRange(0, index);

        return block;
    }

    // Checks the lines with content against the given patterns and collects the values bound to placeholders
    public bool MatchPattern(string[] patterns, ref Dictionary<string, string> values)
    {
        int index = 0;

        foreach (string pattern in patterns)
        {
            // Each pattern is matched against the next content line; no lines are removed here.
            for (; lines[index].Content == null; index++) {}

            // A pattern without placeholder characters must equal the content exactly, case
            // included.
            if (pattern.IndexOfAny(ResourceStrings.GetString(-1851398764).ToCharArray()) == -1)
            {
                if (pattern != lines[index++].Content)
                {
                    return false;
                }
            }
            else
            {
                // Parse both the pattern and the line
                AssemblerLine expected = new AssemblerLine(pattern),
                            actual   = new AssemblerLine(lines[index++].Content);

                // Different token counts never match
                int count = expected.Count();

                if (actual.Count() != count)
                {
                    return false;
                }

                for (int position = 0; position < count; position++)
                {
                    // An R placeholder accepts only one character from the set, compared in lower
                    // case; a repeated placeholder must bind the same text each time.
                    if (expected.TokenAt(position)[0] == 'R')
                    {
                        if (actual.TokenAt(position).Length != 1 || ResourceStrings.GetString(-1851398781).IndexOf(char.ToLower(actual.TokenAt(position)[0])) == -1)
                        {
                            return false;
                        }

                        // Bindings added before a later mismatch stay in values when false is
                        // returned.
                        if (!values.ContainsKey(expected.TokenAt(position)))
                        {
                            values.Add(expected.TokenAt(position), actual.TokenAt(position));
                        }
                        else if (values[expected.TokenAt(position)] != actual.TokenAt(position))
                        {
                            return false;
                        }
                    }
                    else if (expected.TokenAt(position)[0] == 'N')
                    {
                        // An N placeholder accepts a token starting with a digit or a double
                        // quote.
                        if (!char.IsDigit(actual.TokenAt(position)[0]) && actual.TokenAt(position)[0] != '"')
                        {
                            return false;
                        }

                        if (!values.ContainsKey(expected.TokenAt(position)))
                        {
                            values.Add(expected.TokenAt(position), actual.TokenAt(position));
                        }
                        else if (values[expected.TokenAt(position)] != actual.TokenAt(position))
                        {
                            return false;
                        }
                    }
                    else if (actual.TokenAt(position) != expected.TokenAt(position))
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    // Original and parsed text of one line
    private struct SourceLine
    {
        public string OriginalLine, // Line as given
                      Content;      // Trimmed line without comment, or null when empty

        public SourceLine(string originalLine, string content)
        {
            OriginalLine = originalLine;
            Content      = content;
        }
    }
}
