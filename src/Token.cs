/*
 * Holds a token's text, its kind, and its file, line and column. It turns the text into a number
 * or a character code, builds a token placed just after this one, and writes the position in the
 * coded form that FatalError reads back.
 */
using System;

sealed partial class Token
{
    string m_text;
    int m_file;
    int m_line;
    int m_index;
    TokenKind m_kind;

    /// <summary>
    /// File, line and column stay 0 here, and the kind is Marker.
    /// </summary>
    public Token(string string_val)
    {
        m_text = string_val;
        m_kind = TokenKind.Marker;
    }

    public Token(string string_val, TokenKind type)
    {
        m_text = string_val;
        m_kind = type;
    }

    public Token(string string_val, int token_file, int line_num, int token_ind, TokenKind type)
    {
        m_text = string_val;
        m_file = token_file;
        m_line = line_num;
        m_index = token_ind;
        m_kind = type;
    }

    public string GetText()
    {
        return m_text;
    }

    public int GetFile()
    {
        return m_file;
    }
 
    public int GetLine()
    {
        return m_line;
    }

    public int GetColumn()
    {
        return m_index;
    }

    public TokenKind GetKind()
    {
        return m_kind;
    }

    /// <summary>
    /// "$" or "#" selects hex with any letter case and "-" selects negative decimal, so "$1F" and
    /// "#1F" give 1*16+15 = 31. Any character outside the digit set returns int.MaxValue.
    /// </summary>
    public int ToNumber()
    {
        string num_set;
        string num_string;
        int sign = 1;
        if (m_text.StartsWith("$") || m_text.StartsWith("#"))
        {
            num_set = "0123456789ABCDEF";

            num_string = m_text.Substring(1).ToUpper();
        }
        else
        {
            num_set = "0123456789";
            if (m_text.StartsWith("-"))
            {
                sign = -1;
                num_string = m_text.Substring(1);
            }
            else
            {
                num_string = m_text;
            }

        }
        // The place value of the leading digit is the base raised to the power (length - 1). For
        // "$1F" the loop runs once, giving 16. Each later digit divides it by the base. An empty
        // digit string skips the loop and gives 0.
        int exponent = 1;
        for (int loop = 1; loop <= (num_string.Length - 1); loop++)
        {
            exponent *= num_set.Length;
        }

        int result = 0;
        foreach (char ch in num_string.ToCharArray())
        {
            // A lower-case decimal or hex digit is already upper-cased, so only a character that
            // is not a digit at all gives -1 here.
            int num_digit_val = num_set.IndexOf(ch);
            if (num_digit_val == -1)
            {
                return int.MaxValue;
            }
            result += (num_digit_val * exponent);
            exponent /= num_set.Length;
        }
        return result* sign;
    }
    public int ToCharCode()
    {
        // Returns -1 unless the text, after StripQuotes, is exactly one character long. Otherwise
        // it returns that character's code.
        string s = TextFormat.StripQuotes(m_text);
        if (s.Length != 1)
        {
            return -1;
        }
        return s[0];
    }
    public Token Advance()
    {
        // The new token has null text and the kind Symbol. Its column is this token's column plus
        // the length of its text, so a token at column 4 with text "abc" gives column 7.
        return new Token(null, m_file, m_line, m_index + m_text.Length, TokenKind.Symbol);
    }
    public string EncodePosition()
    {
        // Writes a NUL, then the file and line as ten decimal digits each and the column, the form
        // FatalError reads back: 2, 15, 7 gives "0000000002" + "0000000015" + "7".
        return '\0' + m_file.ToString("D10") + m_line.ToString("D10") + m_index;
    }

    // Kinds of tokens that the tokenizer gives
    public enum TokenKind
    {
        Keyword,
        Comment,
        Operator,
        Identifier,
        Byte,
        Word,
        HexNumber,
        Char,
        String,
        Symbol,
        Marker
    }
}
