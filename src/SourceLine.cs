using System;
using System.Collections.Generic;
using System.Linq;

[System.Reflection.DefaultMember("Item")]
internal sealed class SourceLine
{
    List<PathEntry> tokens = new List<PathEntry>();

    /// <summary>
    /// Tabs become single spaces first, so every recorded token column counts a tab as one
    /// character.
    /// </summary>
    public SourceLine(String arg)
    {
        String s = arg.Replace('\t', ' ');
        int position;
        int col_position = 0;
        while (true)
        {
            while (col_position < s.Length)
            {
                if (s[col_position] != ' ')
                    break;
                col_position += 1;
            }
            position = col_position;
            if (col_position >= s.Length)
                break;

            String value = String.Empty;

            // A semicolon takes the rest of the line as one token.
            if (s[col_position] == ';')
            {
                while (col_position < s.Length)
                    value = value + s[col_position++];
            }
            else if ((s[col_position] >= 'A' && s[col_position] <= 'Z') ||
                (s[col_position] >= 'a' && s[col_position] <= 'z') ||
                s[col_position] == '_')
            {
                while (col_position < s.Length &&
                    ((s[col_position] >= 'A' && s[col_position] <= 'Z') ||
                    (s[col_position] >= 'a' && s[col_position] <= 'z') ||
                    (s[col_position] >= '0' && s[col_position] <= '9') ||
                    s[col_position] == '_'))
                {
                    value = value + s[col_position++];
                }
                // One trailing colon stays in the identifier token, so "loop:" is a single token.
                if (col_position < s.Length && s[col_position] == ':')
                {
                    value = value + s[col_position++];
                }
                // Reserved words and known extensions are lowercased. Other identifiers keep their
                // case.
                if (ReservedNames.IsReservedWord(value) || ExtensionTable.IsKnownExtension(value))
                    value = value.ToLowerInvariant();
            }
            else if (s[col_position] >= '0' && s[col_position] <= '9')
            {
                while (col_position < s.Length && s[col_position] >= '0' && s[col_position] <= '9')
                    value = value + s[col_position++];
            }
            else if (s[col_position] == '#')
            {
                // Hex-prefixed literals are uppercased, so "#ff" becomes "#FF". A lone '#' yields
                // the token "#".
                char prefix = s[col_position++];
                value = prefix.ToString();
                while (col_position < s.Length &&
                    ((s[col_position] >= '0' && s[col_position] <= '9') ||
                    (s[col_position] >= 'A' && s[col_position] <= 'F') ||
                    (s[col_position] >= 'a' && s[col_position] <= 'f')))
                {
                    value = value + s[col_position++];
                }
                value = value.ToUpperInvariant();
            }
            else if (s[col_position] == '%')
            {
                // Only 0 and 1 are taken, so "%102" splits into the tokens "%10" and "2".
                char prefix = s[col_position++];
                value = prefix.ToString();
                while (col_position < s.Length &&
                    (s[col_position] == '0' || s[col_position] == '1'))
                {
                    value = value + s[col_position++];
                }
            }
            else if (s[col_position] == '"')
            {
                char prefix = s[col_position++];
                value = prefix.ToString();
                while (col_position < s.Length && s[col_position] != '"')
                    value = value + s[col_position++];

                // An unterminated string gets a closing quote appended, so a string token always
                // ends in a quote and can be longer than its source span.
                if (col_position < s.Length)
                    value = value + s[col_position++];
                else
                    value = value + '"';
            }
            else value = s[col_position++].ToString();
            
            tokens.Add(new PathEntry(value, position));
        }
    }

    public PathEntry TokenAt(int pos) 
    {
        // An index past the end returns null instead of throwing. A negative index still throws
        // from List.
        if (pos >= this.tokens.Count)
        {
            return null;
        }
        return this.tokens[pos];
    }

    public int TokenCount() 
    {
        return this.tokens.Count;
    }
}
