/*
 * Collects ArrayDeclaration entries. The + operator copies the left list into a new instance and
 * appends, and Describe joins each entry's description lines in insertion order.
 */
using System.Collections.Generic;

sealed class ArrayDeclarations
{
	private List<ArrayDeclaration> arrays = new List<ArrayDeclaration>();
	public ArrayDeclarations() {
	}
	public static ArrayDeclarations operator +(ArrayDeclarations lhs, ArrayDeclaration rhs) {
		ArrayDeclarations result = new ArrayDeclarations();
		result.arrays.AddRange(lhs.arrays);
		result.arrays.Add(rhs);
		return result;
	}
	/// <summary>
	/// Lists every array in declaration order.
	/// </summary>
	public List<string> Describe(StringPool pool) {
		List<string> lines = new List<string>();
		foreach(ArrayDeclaration array in arrays) {
			lines.AddRange(array.Describe(pool));
		}
		return lines;
	}
}
