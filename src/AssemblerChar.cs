sealed class AssemblerChar
{
	/// <summary>
	/// Holds one source character for the tokenizer and the digit checks.
	/// </summary>
	private char c;
	public AssemblerChar(char c) {
		this.c = c;
	}
	public bool IsBlank() {
		return new CharInfo(c).IsBlank();
	}
	/// <summary>
	/// Generated labels start with '_', so a name may start with it.
	/// </summary>
	public bool IsAlpha() {
		return new CharInfo(c).IsLetter() || c == '_';
	}
	public bool IsAlphaNumeric() {
		return new CharInfo(c).IsIdentifierChar();
	}
	public bool IsNumeric() {
		return new CharInfo(c).IsDigit();
	}
	public bool IsHex() {
		return new CharInfo(c).IsHexDigit();
	}
	public bool IsBinary() {
		return c == '0' || c == '1';
	}
	public char GetChar() {
		return c;
	}
	public string GetCharAsString() {
		return c.ToString();
	}
}
