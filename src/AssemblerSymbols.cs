using System.Collections.Generic;

sealed class AssemblerSymbols
{
	private List<Symbol> symbols = new List<Symbol>();
	public AssemblerSymbols() {
	}
	/// <summary>
	/// Copies lhs and appends rhs. lhs is left unchanged, and the same symbol may appear twice.
	/// </summary>
	public static AssemblerSymbols operator +(AssemblerSymbols lhs, Symbol rhs) {
		AssemblerSymbols list = new AssemblerSymbols();
		list.symbols.AddRange(lhs.symbols);
		list.symbols.Add(rhs);
		return list;
	}
	/// <summary>
	/// The first symbol with the given name, or null. Names are compared exactly; the assembler
	/// has already lowercased them.
	/// </summary>
	public Symbol Find(string name) {
		foreach(Symbol symbol in symbols) {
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
		symbols[symbols.IndexOf(Find(name))] = symbol;
	}
}
