sealed partial class Symbol
{
	private string strValue;
	private int iValue;
	/// <summary>
	/// The name is kept in strValue, next to its integer value.
	/// </summary>
	public Symbol(string name, int iValue) {
      this.strValue = name;
      this.iValue = iValue;
    }
	public string GetName() {
		return this.strValue;
	}
	public int GetValue() {
		return this.iValue;
	}
}
