// Wraps a character and classifies it.
internal sealed class CharInfo
{
    // Wrapped character
    private char value;

    // Constructs new instance
    public CharInfo(char character)
    {
        value = character;
    }

    // Space or tab?
    public bool IsBlank() => value == ' ' || value == '\t';

    // Operator character?
    public bool IsOperatorChar() => ResourceStrings.GetString(-1851400189).IndexOf(value) != -1;

    // Latin letter?
    public bool IsLetter() => (value >= 'A' && value <= 'Z') || (value >= 'a' && value <= 'z');

    // Letter, digit or underscore?
    public bool IsIdentifierChar() => IsLetter() || IsDigit() || value == '_';

    // Decimal digit?
    public bool IsDigit() => value >= '0' && value <= '9';

    // Case-insensitive hexadecimal digit?
    public bool IsHexDigit() => IsDigit() || (value >= 'A' && value <= 'F') || (value >= 'a' && value <= 'f');

    // Converts to the wrapped character
    public static implicit operator char(CharInfo info) => info.value;

    // Converts to a string holding the wrapped character
    public static implicit operator string(CharInfo info) => info.value.ToString();
}
