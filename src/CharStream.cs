using System.Collections.Generic;
using System.Reflection;

[DefaultMember("Item")]
sealed class CharStream
{
	private List<CharInfo2> expressionTokens = new List<CharInfo2>();
	public CharStream(string expr) {
		foreach(char c in expr.ToCharArray()) {
			expressionTokens.Add(new CharInfo2(c));
		}
	}
	public int Length() {
		return expressionTokens.Count;
	}
	public CharInfo2 CharAt(int idx) {
		// Reading past the end yields '\0' instead of throwing, so look-ahead needs no bounds
		// check.
		return idx >= expressionTokens.Count ? new CharInfo2('\0') : expressionTokens[idx];
	}
}
