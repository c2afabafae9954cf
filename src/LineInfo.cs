/// <summary>
/// Holds one source line's text with its file and line numbers, all set once by the constructor.
/// </summary>
sealed class LineInfo
{
	private string text;
	private int file;
	private int line;
	public LineInfo(string text, int file, int line) {
      this.text = text;
      this.file = file;
      this.line = line;
    }
	public string GetText() {
		return this.text;
	}
	public int GetFile() {
		return this.file;
	}
	public int GetLine() {
		return this.line;
	}
}
