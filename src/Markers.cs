using System;

/// <summary>
/// The punctuation marks the parsers look for. A kind's value indexes the texts array.
/// </summary>
internal static class Markers
{
    public enum TokenKind
    {
        None = -1,
        OpenParen,
        CloseParen,
        SquareOpen,
        SquareClose,
        OpenBrace,
        CloseBrace,
        Comma,
        Semicolon,
        Colon,
        Assign
    }

    private static string[] texts = new string[] { "(", ")", "[", "]", "{", "}", ",", ";", ":", "=" };

    public static string GetText(TokenKind kind)
    {
        return Markers.texts[(int)kind];
    }

    /// <summary>
    /// Unknown text casts -1 to None.
    /// </summary>
    public static TokenKind FindKind(string text)
    {
        return (TokenKind)Array.IndexOf<string>(Markers.texts, text);
    }

    /// <summary>
    /// The partner of a bracket: an opener gives its closer and a closer its opener. Any other
    /// kind has none.
    /// </summary>
    public static TokenKind GetPair(TokenKind kind)
    {
        switch (kind)
        {
            case TokenKind.OpenParen:
                return TokenKind.CloseParen;
            case TokenKind.CloseParen:
                return TokenKind.OpenParen;
            case TokenKind.SquareOpen:
                return TokenKind.SquareClose;
            case TokenKind.SquareClose:
                return TokenKind.SquareOpen;
            case TokenKind.OpenBrace:
                return TokenKind.CloseBrace;
            case TokenKind.CloseBrace:
                return TokenKind.OpenBrace;
            default:
                return TokenKind.None;
        }
    }
}
