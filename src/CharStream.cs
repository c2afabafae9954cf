using System.Collections.Generic;

sealed class CharStream
{
	private List<AssemblerChar> expressionTokens = new List<AssemblerChar>();
	public CharStream(string expr) {
		foreach(char c in expr.ToCharArray()) {
			expressionTokens.Add(new AssemblerChar(c));
		}
	}
	public int Length() {
		return expressionTokens.Count;
	}
	public AssemblerChar CharAt(int idx) {
		// Reading past the end yields '\0' instead of throwing, so look-ahead needs no bounds
		// check.
		return idx >= expressionTokens.Count ? new AssemblerChar('\0') : expressionTokens[idx];
	}
}
