/// <summary>
/// Stores a path key with an operand built from a token. Identifier tokens keep their text and
/// become a LABEL. Any other token becomes an ADDRESS, written as "#" and four uppercase hex
/// digits, so 255 gives "#00FF".
/// </summary>
sealed class Binding
{
    private string _path;
    private string _operand;
    private BindingKind _kind;

    public Binding(string path, Token data)
    {
        _path = path;

        if (data.GetKind() == Token.TokenKind.Identifier)
        {
            _operand = data.GetText();
            _kind = BindingKind.LABEL;
        }
        else
        {
            _operand = "#" + data.ToNumber().ToString("X4");
            _kind = BindingKind.ADDRESS;
        }
    }

    public enum BindingKind
    {
        LABEL, ADDRESS
    }

    public string Key()
    {
        return _path;
    }

    public string Value()
    {
        return _operand;
    }

    public BindingKind Kind()
    {
        return _kind;
    }
}
