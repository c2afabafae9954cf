using System.Collections.Generic;

sealed class ArrayDeclaration
{
	private DeclaredSymbol name;
	private ArrayDeclaration.ElementKind elementKind;
	private ArrayDeclaration.ContentKind content;
	private int length;
	private string text;
	private List<Token> values;
	/// <summary>
	/// The three constructors differ only in the last argument. Each sets just one of length, text
	/// or values and leaves the other two at 0 or null.
	/// </summary>
	public ArrayDeclaration(DeclaredSymbol name, ArrayDeclaration.ElementKind elementKind, ArrayDeclaration.ContentKind content, int length) {
      this.name = name;
      this.elementKind = elementKind;
      this.content = content;
      this.length = length;
    }
	public ArrayDeclaration(DeclaredSymbol name, ArrayDeclaration.ElementKind elementKind, ArrayDeclaration.ContentKind content, string text) {
      this.name = name;
      this.elementKind = elementKind;
      this.content = content;
      this.text = text;
    }
	public ArrayDeclaration(DeclaredSymbol name, ArrayDeclaration.ElementKind elementKind, ArrayDeclaration.ContentKind content, List<Token> values) {
      this.name = name;
      this.elementKind = elementKind;
      this.content = content;
      this.values = values;
    }
	/// <summary>
	/// Renders the array as its label followed by reserved space, its text or its values. A word
	/// array reserves two bytes per element.
	/// </summary>
	public List<string> Describe(StringPool pool) {
		List<string> lines = new List<string>();
		lines.Add('_' + name.GetName() + ':');
		if(content == ArrayDeclaration.ContentKind.Length) {
			lines.Add(' ' + ResourceStrings.GetString(-1851400302) + ' ' + (elementKind == ArrayDeclaration.ElementKind.Byte ? length : 2 * length));
		}
		else if(content == ArrayDeclaration.ContentKind.Text) {
			lines.Add(TextFormat.EncodeText(text));
		}
		else {
			// Strings stand for the label of their pooled text and identifiers for their label.
			List<string> rendered = new List<string>();
			foreach(Token token in this.values) {
				if(token.GetKind() == Token.TokenKind.Char)
					rendered.Add(token.ToCharCode().ToString());
				else if(token.GetKind() == Token.TokenKind.String)
					rendered.Add(ResourceStrings.GetString(-1851400595) + pool.Intern(token.GetText()));
				else if(token.GetKind() == Token.TokenKind.Identifier)
					rendered.Add('_' + token.GetText());
				else
					rendered.Add(token.ToNumber().ToString());
			}
			lines.Add(' ' + ResourceStrings.GetString(elementKind == ArrayDeclaration.ElementKind.Byte ? -1851400216 : -1851400219) + ' ' + string.Join(ResourceStrings.GetString(-1851400604), rendered));
		}
		return lines;
	}
	public enum ElementKind {
		Byte,
		Word
	}
	/// <summary>
	/// What the declaration gives: a size, a string or a list of values.
	/// </summary>
	public enum ContentKind {
		Length,
		Text,
		Values
	}
}
