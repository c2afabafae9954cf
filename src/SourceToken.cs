using System.Linq;

/// <summary>
/// One token of a source line: its text, its kind flag and its 1-based start in the line's code.
/// </summary>
internal sealed class SourceToken
{
    public enum TokenFlag
    {
        Number,
        String,
        Identifier,
        Operator,
        Symbol,
        Comment,
        Keyword,
        Invalid,
        End
    }

    private Source source;
    private int start;
    private string text;
    private TokenFlag flag;
    private bool lineEnd;

    public SourceToken(Source source, int start, string text, TokenFlag flag)
    {
        this.source = source;
        this.start = start;
        this.text = text;
        this.flag = flag;
    }

    public string GetText()
    {
        return this.text;
    }

    public TokenFlag GetFlag()
    {
        return this.flag;
    }

    /// <summary>
    /// None for any text that is not one of the punctuation marks.
    /// </summary>
    public Markers.TokenKind GetKind()
    {
        return Markers.FindKind(this.text);
    }

    /// <summary>
    /// None for any text that is not an operator.
    /// </summary>
    public OpcodeTable.OpCode GetOpCode()
    {
        return OpcodeTable.FindMnemonic(this.text);
    }

    /// <summary>
    /// An unknown word casts -1 to Keyword, like KeywordTable.ParseKeyword.
    /// </summary>
    public KeywordTable.Keyword GetKeyword()
    {
        return KeywordTable.ParseKeyword(this.text);
    }

    public ByteValue ToByteValue()
    {
        return new ByteValue(this.text);
    }

    /// <summary>
    /// The text of a String token without its quotes; escapes were already decoded when it was
    /// read.
    /// </summary>
    public string GetStringValue()
    {
        return TextFormat.StripQuotes(this.text);
    }

    public Source GetSource()
    {
        return this.source;
    }

    public int GetColumn()
    {
        return this.start;
    }

    public bool IsLineEnd()
    {
        return this.lineEnd;
    }

    public void SetLineEnd(bool value)
    {
        this.lineEnd = value;
    }

    /// <summary>
    /// Numbers, strings and names are values, so a value token ends an operand.
    /// </summary>
    public bool IsValue()
    {
        return this.flag == TokenFlag.Number || this.flag == TokenFlag.String || this.flag == TokenFlag.Identifier;
    }

    public bool Is(string text)
    {
        return this.text == text;
    }

    public bool Is(TokenFlag flag)
    {
        return this.flag == flag;
    }

    public bool Is(OpcodeTable.OpCode opCode)
    {
        return this.GetOpCode() == opCode;
    }

    public bool Is(params Markers.TokenKind[] kinds)
    {
        return kinds.Contains(this.GetKind());
    }

    public bool Is(params KeywordTable.Keyword[] keywords)
    {
        return keywords.Contains(this.GetKeyword());
    }
}
