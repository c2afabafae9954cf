sealed class Binding
{
    private string _name;
    private string _operand;
    private BindingKind _type;

    public Binding(string name, Token data)
    {
        _name = name;

        if (data.GetKind() == Token.TokenKind.Identifier)
        {
            _operand = data.GetText();
            _type = BindingKind.LABEL;
        }
        else
        {
            // Any non-identifier token is read as a number and stored as '#' plus at least four
            // uppercase hex digits, e.g. 255 becomes #00FF.
            _operand = "#" + data.ToNumber().ToString("X4");
            _type = BindingKind.ADDRESS;
        }
    }

    public enum BindingKind
    {
        LABEL, ADDRESS
    }

    public string Key()
    {
        return _name;
    }

    public string Value()
    {
        return _operand;
    }

    public BindingKind Kind()
    {
        return _type;
    }
}
