using System.Collections.Generic;

sealed class InstructionList
{
	private List<Instruction2> functions = new List<Instruction2>();
	public InstructionList() {
	}
	/// <summary>
	/// Builds a new list from lhs plus rhs, so lhs is never changed and sums can be chained.
	/// </summary>
	public static InstructionList operator +(InstructionList lhs, Instruction2 rhs) {
		InstructionList lib = new InstructionList();
		lib.functions.AddRange(lhs.functions);
		lib.functions.Add(rhs);
		return lib;
	}
	/// <summary>
	/// Lists every array in declaration order.
	/// </summary>
	public List<string> Describe(StringPool pool) {
		List<string> lines = new List<string>();
		foreach(Instruction2 function in functions) {
			lines.AddRange(function.Describe(pool));
		}
		return lines;
	}
}
