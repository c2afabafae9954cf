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
	/// <summary>
	/// The first symbol with the given name, or null. Names are compared exactly; the assembler
	/// has already lowercased them.
	/// </summary>
	public Symbol Find(string name) {
		foreach(Symbol symbol in parameters) {
			if(symbol.GetName() == name) {
				return symbol;
			}
		}
		return null;
	}
	/// <summary>
	/// Replaces the first symbol with the given name in place.
	/// </summary>
	public void Set(string name, Symbol symbol) {
		parameters[parameters.IndexOf(Find(name))] = symbol;
	}
}
