/// <summary>
/// One line of a source file, or of an option: its file (null for an option), its code and its
/// 1-based line number.
/// </summary>
internal sealed class Source
{
    private SourceFile file;
    private string code;
    private int line;

    public Source(SourceFile file, string code, int line)
    {
        this.file = file;
        this.code = code;
        this.line = line;
    }

    public string GetCode()
    {
        return this.code;
    }

    /// <summary>
    /// The tokens of this line; TokenReader does the tokenizing.
    /// </summary>
    public SourceToken[] GetStream()
    {
        return new TokenReader(this).Tokens();
    }

    public SourceFile GetFile()
    {
        return this.file;
    }

    public int GetLine()
    {
        return this.line;
    }
}
