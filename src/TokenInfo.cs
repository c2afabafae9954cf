/// <summary>
/// Holds a text and two integers, returned unchanged by the getters.
/// </summary>
sealed class TokenInfo
{
	private string str;
	private int single;
	private int end;
	public TokenInfo(string str, int single, int end) {
      this.str = str;
      this.single = single;
      this.end = end;
    }
	public string GetText() {
		return this.str;
	}
	public int GetStart() {
		return this.single;
	}
	public int GetEnd() {
		return this.end;
	}
}
