sealed class Symbol
{
	private string name;
	private int value;
	/// <summary>
	/// Pairs a name with its integer value.
	/// </summary>
	public Symbol(string name, int value) {
      this.name = name;
      this.value = value;
    }
	public string GetName() {
		return this.name;
	}
	public int GetValue() {
		return this.value;
	}
}
