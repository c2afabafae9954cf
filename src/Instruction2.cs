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
	/// <summary>
	/// Renders the array as its label followed by reserved space, its text or its values. A word
	/// array reserves two bytes per element.
	/// </summary>
	public List<string> Describe(StringPool pool) {
		List<string> lines = new List<string>();
		lines.Add('_' + name.GetValue() + ':');
		if(returnValue == Instruction2.OperandSize.Length) {
			lines.Add(' ' + ResourceStrings.GetString(-1851400302) + ' ' + (type == Instruction2.OperandKind.Byte ? ret : 2 * ret));
		}
		else if(returnValue == Instruction2.OperandSize.Text) {
			lines.Add(TextFormat.EncodeText(retArg));
		}
		else {
			// Strings stand for the label of their pooled text and identifiers for their label.
			List<string> values = new List<string>();
			foreach(Token arg in args) {
				if(arg.GetKind() == Token.TokenKind.Char)
					values.Add(arg.ToCharCode().ToString());
				else if(arg.GetKind() == Token.TokenKind.String)
					values.Add(ResourceStrings.GetString(-1851400595) + pool.Intern(arg.GetText()));
				else if(arg.GetKind() == Token.TokenKind.Identifier)
					values.Add('_' + arg.GetText());
				else
					values.Add(arg.ToNumber().ToString());
			}
			lines.Add(' ' + ResourceStrings.GetString(type == Instruction2.OperandKind.Byte ? -1851400216 : -1851400219) + ' ' + string.Join(ResourceStrings.GetString(-1851400604), values));
		}
		return lines;
	}
	public enum OperandKind {
		Byte,
		Word
	}
	/// <summary>
	/// What the declaration gives: a size, a string or a list of values.
	/// </summary>
	public enum OperandSize {
		Length,
		Text,
		Values
	}
}
