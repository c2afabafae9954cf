/*
 * Re-tokenizes each line, lower-casing identifiers and labels and upper-casing '#' hex numbers,
 * then rebuilds the line so that labels fill a column as wide as the widest label and instructions
 * start one space after that column. A second tokenization of each rebuilt line finds the
 * rightmost trailing comment. A final pass pads every other trailing comment out to that column.
 * Whether a token counts as an instruction name depends on ReservedNames.IsReservedWord.
 */
using System.Collections.Generic;

// Aligns labels, instructions and trailing comments of assembly lines into columns.
internal static class ColumnAligner
{
    // Renders the given lines with aligned columns
    public static List<string> AlignColumns(List<string> lines)
    {
        // Every line is parsed up front because the label width must be known before any line is
        // rendered.
        List<TokenLine> parsed = new List<TokenLine>();

        foreach (string line in lines)
        {
            parsed.Add(new TokenLine(line));
        }

        // Width of the widest label
        int labelWidth = 0;

        foreach (TokenLine line in parsed)
        {
            // The width includes the label's ':'. With labels "loop:" and "start:" it becomes 6,
            // so instructions start at column 7.
            if (line.Count() > 0 && line.TokenAt(0).IsLabel() && line.TokenAt(0).Text().Length > labelWidth)
            {
                labelWidth = line.TokenAt(0).Text().Length;
            }
        }

        // Largest starting column of a trailing comment among the rendered lines; it stays 0 when
        // no line has one.
        int commentColumn = 0;

        List<string> result = new List<string>();

        foreach (TokenLine line in parsed)
        {
            string text = string.Empty;

            // Blank and whitespace-only lines have no tokens and come out as empty strings.
            if (line.Count() > 0)
            {
                if (line.TokenAt(0).IsLabel())
                {
                    // A label takes the padded column and the next token is appended after one
                    // space, so what follows a label lands at column labelWidth + 1, the same
                    // column as unlabelled instructions.
                    text = line.TokenAt(0).Text().PadRight(labelWidth);
                }
                else if (line.TokenAt(0).IsWord())
                {
                    // An instruction name without a label is padded to 4 characters, so operands
                    // after short names line up; longer names push their operands further right.
                    text = new string(' ', labelWidth + 1) + line.TokenAt(0).Text().PadRight(4);
                }
                else
                {
                    text = new string(' ', labelWidth + 1) + line.TokenAt(0).Text();
                }

                Token previous = line.TokenAt(0);

                for (int index = 1; index < line.Count(); index++)
                {
                    // Comments, labels and instruction names are always separated from the text
                    // before them by one space.
                    if (line.TokenAt(index).IsComment() || line.TokenAt(index).IsLabel() || line.TokenAt(index).IsWord())
                    {
                        text = text + ' ' + line.TokenAt(index).Text();
                    }
                    else
                    {
                        // Other tokens get a space only after a label or instruction name, so
                        // operand pieces are joined tightly: tokens "1", ",", "2" become "1,2",
                        // while an instruction name followed by "1" keeps one space between them.
                        text += previous.IsLabel() || previous.IsWord()
                                ? ' ' + line.TokenAt(index).Text()
                                : line.TokenAt(index).Text();
                    }

                    previous = line.TokenAt(index);
                }
            }

            // An empty char array makes TrimEnd remove trailing whitespace, such as the padding of
            // a label with nothing after it.
            result.Add(text.TrimEnd(new char[0]));

            // The untrimmed text is re-tokenized. Trimming only removes trailing spaces, so the
            // comment column found here is the same in the stored line.
            TokenLine rendered = new TokenLine(text);

            // Count() > 1 excludes lines that are only a comment, so full-line comments keep their
            // position and do not set the column.
            if (rendered.Count() > 1 && rendered.TokenAt(rendered.Count() - 1).IsComment() && rendered.TokenAt(rendered.Count() - 1).Column() > commentColumn)
            {
                commentColumn = rendered.TokenAt(rendered.Count() - 1).Column();
            }
        }

        // Move trailing comments to a common column
        for (int index = 0; index < result.Count; index++)
        {
            TokenLine rendered = new TokenLine(result[index]);

            if (rendered.Count() > 1 && rendered.TokenAt(rendered.Count() - 1).IsComment())
            {
                // Spaces are inserted just before the comment: a comment at column 20 with
                // commentColumn 28 gets 8 spaces. The count is never negative because
                // commentColumn is the maximum over all lines.
                result[index] = result[index].Insert(rendered.TokenAt(rendered.Count() - 1).Column(), new string(' ', commentColumn - rendered.TokenAt(rendered.Count() - 1).Column()));
            }
        }

        return result;
    }

    // Tokens of one assembly line
    private sealed class TokenLine
    {
        /// <summary>
        /// Tokens in order of appearance, filled only by the constructor.
        /// </summary>
        private List<Token> tokens = new List<Token>();

        public TokenLine(string line)
        {
            // Each tab counts as one column, so stored columns are positions in the tab-free text
            // rather than tab stops.
            string text = line.Replace('\t', ' ');

            int start,
                position = 0;

            // Each outer pass skips spaces and reads at most one token; when only spaces remain,
            // no token is added and the loop ends.
            while (position < text.Length)
            {
                // Skip spaces
                while (position < text.Length && text[position] == ' ')
                {
                    ++position;
                }

                // Column of the token's first character, used later for comment alignment.
                start = position;

                if (position < text.Length)
                {
                    string word = string.Empty;

                    // Comment
                    if (text[position] == ';')
                    {
                        // A ';' that is not inside a string token takes everything up to the end
                        // of the line, including any later quotes.
                        while (position < text.Length)
                        {
                            word += text[position++];
                        }
                    }
                    else
                    {
                        // Identifier, optionally followed by ':'
                        if ((text[position] >= 'A' && text[position] <= 'Z') || (text[position] >= 'a' && text[position] <= 'z') || text[position] == '_')
                        {
                            while (position < text.Length && ((text[position] >= 'A' && text[position] <= 'Z') ||
                                                              (text[position] >= 'a' && text[position] <= 'z') ||
                                                              (text[position] >= '0' && text[position] <= '9') ||
                                                              text[position] == '_'))
                            {
                                word += text[position++];
                            }

                            // Only a ':' directly after the identifier makes the token a label;
                            // "loop :" gives an identifier and a separate ':' token.
                            if (position < text.Length && text[position] == ':')
                            {
                                word += text[position++];
                            }

                            // Lower-casing makes IsWord look-ups and label text independent of
                            // case, so the output shows these names in lower case.
                            word = word.ToLower();
                        }
                        // Decimal number
                        else if (text[position] >= '0' && text[position] <= '9')
                        {
                            // Only digits are consumed, so "12ab" becomes the two tokens "12" and
                            // "ab".
                            while (position < text.Length && text[position] >= '0' && text[position] <= '9')
                            {
                                word += text[position++];
                            }
                        }
                        // Hexadecimal number
                        else if (text[position] == '#')
                        {
                            word = text[position++].ToString();

                            while (position < text.Length &&
                                    ((text[position] >= '0' && text[position] <= '9') ||
                                    (text[position] >= 'A' && text[position] <= 'F') ||
                                    (text[position] >= 'a' && text[position] <= 'f')))
                            {
                                word += text[position++];
                            }

                            // Hex numbers are upper-cased, so "#ff" becomes "#FF"; a '#' with no
                            // digits after it stays a one-character token.
                            word = word.ToUpper();
                        }
                        // Binary number
                        else if (text[position] == '%')
                        {
                            word = text[position++].ToString();

                            // Only 0 and 1 are taken, so "%102" gives the tokens "%10" and "2".
                            while (position < text.Length && (text[position] == '0' || text[position] == '1'))
                            {
                                word += text[position++];
                            }
                        }
                        // Quoted string, closed when unterminated
                        else if (text[position] == '"')
                        {
                            word = text[position++].ToString();

                            while (position < text.Length && text[position] != '"')
                            {
                                word += text[position++];
                            }

                            if (position < text.Length)
                            {
                                word += text[position++];
                            }
                            else
                            {
                                // A string with no closing quote gets one added, so the rebuilt
                                // line is one character longer than the input.
                                word += '"';
                            }
                        }
                        // Something else
                        else
                        {
                            // Any other character, such as ',' or '(', becomes a token of its own.
                            word = text[position++].ToString();
                        }
                    }

                    tokens.Add(new Token(word, start));
                }
            }
        }

        // Number of tokens
        public int Count() => tokens.Count;

        // Token at the given position
        public Token TokenAt(int index) => tokens[index];
    }

    // Text of a token with its starting column
    private sealed partial class Token
    {
        // Textual data
        private string text;

        // Starting column offset
        private int    column;

        // Constructs new token
        public Token(string word, int start)
        {
            // Text is stored as normalized by the tokenizer, with its case changes and any added
            // closing quote.
            text   = word;
            column = start;
        }

        // Exposes textual data
        public string Text() => text;

        // Exposes starting column offset
        public int Column() => column;

        // A comment takes the rest of the line
        public bool IsComment() => text.StartsWith(";");

        // A label ends in ':'
        public bool IsLabel() => !IsComment() && text.EndsWith(":");

        // A word is a reserved instruction name
        public bool IsWord() => ReservedNames.IsReservedWord(text);
    }
}
