/*
 * Holds declared symbols in insertion order, finds one by name regardless of case, and reports
 * each one left undefined or unreferenced. Adding goes only through +, which returns a new
 * collection holding the old entries plus the symbol, so the caller must keep the result.
 */
using System;
using System.Collections.Generic;
using System.Text;

sealed class DeclaredSymbols
{
	private List<DeclaredSymbol> entries = new List<DeclaredSymbol>();
	public DeclaredSymbols() {
	}
	/// <summary>
	/// First match wins, so a duplicate name is never returned; null when none matches.
	/// </summary>
	public DeclaredSymbol FindByName(string name) {
		string lower = name.ToLower();
		foreach(DeclaredSymbol entry in entries) {
			if(entry.GetName().ToLower() == lower) {
				return entry;
			}
		}
		return null;
	}
	/// <summary>
	/// Checked only against entries already added; each entry whose IsDefined is false is
	/// reported.
	/// </summary>
	public void ValidateAll() {
		foreach(DeclaredSymbol entry in entries) {
			if(!entry.IsDefined()) {
				new FatalError(ResourceStrings.GetString(-1851398117) + entry.GetName() + ResourceStrings.GetString(-1851397998));
			}
		}
	}
	public void WarnAll() {
		foreach(DeclaredSymbol entry in entries) {
			if(!entry.IsReferenced()) {
				Driver.Print(ResourceStrings.GetString(-1851398009) + entry.GetName() + ResourceStrings.GetString(-1851397975));
			}
		}
	}
	public static DeclaredSymbols operator +(DeclaredSymbols lhs, DeclaredSymbol rhs) {
		DeclaredSymbols result = new DeclaredSymbols();
		result.entries.AddRange(lhs.entries);
		result.entries.Add(rhs);
		return result;
	}
}
