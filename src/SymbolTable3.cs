using System.Collections.Generic;
using System.Reflection;

[DefaultMember("Item")]
sealed class SymbolTable3
{
	private List<Symbol> parameters = new List<Symbol>();
	public SymbolTable3() {
	}
	/// <summary>
	/// Copies lhs and appends rhs. lhs is left unchanged, and the same symbol may appear twice.
	/// </summary>
	public static SymbolTable3 operator +(SymbolTable3 lhs, Symbol rhs) {
		SymbolTable3 list = new SymbolTable3();
		list.parameters.AddRange(lhs.parameters);
		list.parameters.Add(rhs);
		return list;
	}
}
