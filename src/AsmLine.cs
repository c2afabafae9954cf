/*
 * Splits one source line into tokens, each paired with the column where it starts, and exposes
 * them by index. The constructor scans from left to right and skips spaces. It then picks a token
 * kind from the first character: a comment that runs to the end of the line, an identifier with an
 * optional trailing colon, a decimal digit run, a '#' hex run, a '%' binary run, a quoted string,
 * or any other single character.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class AsmLine
{
    List<AsmToken> tokens = new List<AsmToken>();

    public AsmLine(String line)
    {
        // Each tab becomes exactly one space, so the string length and every recorded start column
        // still match the original line.
        String text = line.Replace('\t', ' ');
        int start;
        int col_position = 0;
        while (true)
        {
            while (col_position < text.Length)
            {
                if (text[col_position] != ' ')
                    break;
                col_position += 1;
            }
            start = col_position;
            if (col_position >= text.Length)
                break;

            String value = String.Empty;

            // A semicolon takes the rest of the line, so a comment token is always the last token.
            if (text[col_position] == ';')
            {
                while (col_position < text.Length)
                    value = value + text[col_position++];
            }
            else if ((text[col_position] >= 'A' && text[col_position] <= 'Z') ||
                (text[col_position] >= 'a' && text[col_position] <= 'z') ||
                text[col_position] == '_')
            {
                while (col_position < text.Length &&
                    ((text[col_position] >= 'A' && text[col_position] <= 'Z') ||
                    (text[col_position] >= 'a' && text[col_position] <= 'z') ||
                    (text[col_position] >= '0' && text[col_position] <= '9') ||
                    text[col_position] == '_'))
                {
                    value = value + text[col_position++];
                }
                // The colon is kept as part of the identifier's text, so "loop:" is one token, not
                // two.
                if (col_position < text.Length && text[col_position] == ':')
                {
                    value = value + text[col_position++];
                }
                // Reserved words and known extensions are stored in lower case. All other
                // identifiers keep their case.
                if (ReservedNames.IsReservedWord(value) || ExtensionTable.IsKnownExtension(value))
                    value = value.ToLowerInvariant();
            }
            else if (text[col_position] >= '0' && text[col_position] <= '9')
            {
                // The digit run stops at the first non-digit. For example, "12ab" yields "12", and
                // the next pass reads "ab" as an identifier.
                while (col_position < text.Length && text[col_position] >= '0' && text[col_position] <= '9')
                    value = value + text[col_position++];
            }
            else if (text[col_position] == '#')
            {
                char prefix = text[col_position++];
                value = prefix.ToString();
                while (col_position < text.Length &&
                    ((text[col_position] >= '0' && text[col_position] <= '9') ||
                    (text[col_position] >= 'A' && text[col_position] <= 'F') ||
                    (text[col_position] >= 'a' && text[col_position] <= 'f')))
                {
                    value = value + text[col_position++];
                }
                // The prefix is uppercased together with the digits, so "#ff" becomes "#FF". A '#'
                // with no hex digits after it stays a one-character token.
                value = value.ToUpperInvariant();
            }
            else if (text[col_position] == '%')
            {
                char prefix = text[col_position++];
                value = prefix.ToString();
                while (col_position < text.Length &&
                    (text[col_position] == '0' || text[col_position] == '1'))
                {
                    value = value + text[col_position++];
                }
            }
            else if (text[col_position] == '"')
            {
                char prefix = text[col_position++];
                value = prefix.ToString();
                while (col_position < text.Length && text[col_position] != '"')
                    value = value + text[col_position++];

                // A string with no closing quote still gets one, so a string token always ends
                // with '"'.
                if (col_position < text.Length)
                    value = value + text[col_position++];
                else
                    value = value + '"';
            }
            else value = text[col_position++].ToString();
            
            tokens.Add(new AsmToken(value, start));
        }
    }

    public AsmToken TokenAt(int pos) 
    {
        // An index past the end yields null instead of throwing.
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
