using System.Collections.Generic;

// Renders strings as data lines of limited length.
internal sealed class TextFormat
{
    private TextFormat() {}

    // Renders given quoted string, with a terminating NULL, as data lines
    public static string EncodeText(string text)
    {
        List<string> chunks = new List<string>();

        // The text must carry a quote at each end; the added NUL always gives at least one chunk,
        // so the result is never null.
        foreach (int character in StripQuotes(text) + '\0') // each character with the terminator
        {
            string item = FormatChar(character);

            // A new chunk starts when none exists or the next item would pass MaxLineLength; an
            // over-long item still gets a chunk of its own.
            if
            (
                chunks.Count == 0 || chunks[chunks.Count - 1].Length + item.Length > Driver.GetCompiler().MaxLineLength
            )
            {
                chunks.Add(item);

                continue;
            }

            chunks[chunks.Count - 1] = chunks[chunks.Count - 1] + ResourceStrings.GetString(-1851400604) + item;
        }

        string result = null;

        foreach (string chunk in chunks)
        {
            if (result == null)
            {
                result = ResourceStrings.GetString(-1851400689) + chunk;
            }
            else
            {
                result = result + ResourceStrings.GetString(-1851399282) + chunk;
            }
        }

        return result;
    }

    // Removes beginning and ending quotation character from the given string
    public static string StripQuotes(string text) => text.Substring(1, text.Length - 2);

    // Replaces control characters with their formatted codes
    public static string EscapeChars(string text)
    {
        string result = string.Empty;

        foreach (char character in text)
        {
            // Only characters below the space are replaced; all others are kept.
            result += character >= ' '
                    ? character.ToString()
                    : ResourceStrings.GetString(-1851399239) +
                      ((int)character).ToString(ResourceStrings.GetString(-1851396194));
        }

        return result;
    }

    // Renders a character either as formatted code or as quoted character
    public static string FormatChar(int character)
    {
        // Control characters, the quote and codes above 127 are written as numbers, since a quote
        // cannot sit inside a quoted item.
        if (character < 32 || character > 127 || character == 0x22)
        {
            return '#' + character.ToString(ResourceStrings.GetString(-1851396194));
        }

        return '"' + new string((char)character, 1) + '"';
    }
}
