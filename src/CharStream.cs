/*
 * Wraps a line as AssemblerChar objects. CharAt past the end returns a '\0' character, so
 * lookahead needs no bounds check.
 */
using System.Collections.Generic;

sealed class CharStream
{
	private List<AssemblerChar> chars = new List<AssemblerChar>();
	public CharStream(string line) {
		foreach(char c in line.ToCharArray()) {
			chars.Add(new AssemblerChar(c));
		}
	}
	public int Length() {
		return chars.Count;
	}
	public AssemblerChar CharAt(int idx) {
		return idx >= chars.Count ? new AssemblerChar('\0') : chars[idx];
	}
}
