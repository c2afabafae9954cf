using System.Collections.Generic;

sealed partial class Instruction2
{
	private OptionEntry name;
	private Instruction2.OperandKind type;
	private Instruction2.OperandSize returnValue;
	private int ret;
	private string retArg;
	private List<Token> args;
	/// <summary>
	/// The three constructors differ only in the last argument. Each sets just one of ret, retArg
	/// or args and leaves the other two at 0 or null.
	/// </summary>
	public Instruction2(OptionEntry name, Instruction2.OperandKind type, Instruction2.OperandSize returnValue, int ret) {
      this.name = name;
      this.type = type;
      this.returnValue = returnValue;
      this.ret = ret;
    }
	public Instruction2(OptionEntry name, Instruction2.OperandKind type, Instruction2.OperandSize returnValue, string retArg) {
      this.name = name;
      this.type = type;
      this.returnValue = returnValue;
      this.retArg = retArg;
    }
	public Instruction2(OptionEntry name, Instruction2.OperandKind type, Instruction2.OperandSize returnValue, List<Token> args) {
      this.name = name;
      this.type = type;
      this.returnValue = returnValue;
      this.args = args;
    }
}
