sealed partial class CharInfo2
{
	/// <summary>
	/// Holds one source character for the tokenizer and the digit checks.
	/// </summary>
	private char c;
	public CharInfo2(char c) {
		this.c = c;
	}
}
