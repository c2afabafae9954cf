using System.Collections.Generic;

sealed class ArrayDeclarations
{
	private List<ArrayDeclaration> arrays = new List<ArrayDeclaration>();
	public ArrayDeclarations() {
	}
	/// <summary>
	/// Builds a new list from lhs plus rhs, so lhs is never changed and sums can be chained.
	/// </summary>
	public static ArrayDeclarations operator +(ArrayDeclarations lhs, ArrayDeclaration rhs) {
		ArrayDeclarations lib = new ArrayDeclarations();
		lib.arrays.AddRange(lhs.arrays);
		lib.arrays.Add(rhs);
		return lib;
	}
	/// <summary>
	/// Lists every array in declaration order.
	/// </summary>
	public List<string> Describe(StringPool pool) {
		List<string> lines = new List<string>();
		foreach(ArrayDeclaration function in arrays) {
			lines.AddRange(function.Describe(pool));
		}
		return lines;
	}
}
