/*
 * Tokenizes one assembler source line and answers questions about its operands. The constructor
 * splits the text into tokens, while Normalized, Slice, TokensFrom and the + operator build new
 * lines and leave the source line unchanged. The Is* predicates classify an operand in one of two
 * ways: by matching tokens against resource-string name lists, or by evaluating it as an
 * expression and checking a range. The matching Get* and To* methods then turn the operand into
 * bit strings or bytes, so a predicate is expected to pass before its getter is called.
 * Expressions go through ParsePostFormat, which converts infix tokens to postfix and evaluates
 * them, reading symbols and the current offset from Driver.GetAssembler().
 */
using System;
using System.Collections.Generic;
using System.Text;

sealed class AssemblerLine
{
	/// <summary>
	/// Token strings in source order. Only Parse and the methods that build a new line write them.
	/// </summary>
	private List<string> tokens = new List<string>();
	/// <summary>
	/// Lets the builders start from an empty line and fill it without running Parse.
	/// </summary>
	private AssemblerLine() {
	}
	public AssemblerLine(string line) {
		Parse(line);
	}
	/// <summary>
	/// Drops tokens that start with one resource prefix and keeps tokens that start with another
	/// prefix unchanged. Every other token is lowercased, so later name comparisons see lowercase
	/// text while the prefixed tokens keep their case.
	/// </summary>
	public AssemblerLine Normalized() {
		AssemblerLine ret = new AssemblerLine();
		foreach(string strToken in tokens)
			if(!strToken.StartsWith(ResourceStrings.GetString(-1851400645)))
				ret.tokens.Add(strToken.StartsWith(ResourceStrings.GetString(-1851400653)) ? strToken : strToken.ToLower());
		return ret;
	}
	/// <summary>
	/// Exact, case-sensitive match that returns the first position, or -1 when the token is absent.
	/// </summary>
	public int IndexOfToken(string tok) {
		for(int i = 0, l = tokens.Count; i < l; ++i) {
			if(tokens[i] == tok)
				return i;
		}
		return -1;
	}
	/// <summary>
	/// End is inclusive, so TokensFrom(Count()) yields an empty line and TokensFrom(0) a full copy.
	/// </summary>
	public AssemblerLine TokensFrom(int start) {
		return Slice(start, tokens.Count - 1);
	}
	/// <summary>
	/// Copies tokens start through end inclusive; for tokens a, b, c, Slice(1, 1) gives just b.
	/// </summary>
	public AssemblerLine Slice(int start, int end) {
		AssemblerLine ret = new AssemblerLine();
		for(int i = start; i <= end; ++i) {
			ret.tokens.Add(tokens[i]);
		}
		return ret;
	}
	public int Count() {
		return tokens.Count;
	}
	public List<string> ToList() {
		// Returns a copy, so changes to the returned list do not reach this line.
		return new List<string>(tokens);
	}
	/// <summary>
	/// Concatenates with no separator, so tokens foo, +, 1 give foo+1; the blanks Parse skipped are
	/// not restored.
	/// </summary>
	public string Join() {
		string output = string.Empty;
		foreach(string strToken in tokens) {
			output += strToken;
		}
		return output;
	}
	public bool IsSingleName() {
		// True only for exactly one token that starts with a letter or '_' and is not a reserved
		// word.
		return tokens.Count == 1 && IsSymbolName(tokens[0]);
	}
	public bool IsBracketedByte() {
		// The first and last tokens must be the group delimiters. Everything between them is
		// evaluated without reporting and must fit -128..255, so a byte written either signed or
		// unsigned passes.
		return tokens[0] == ResourceStrings.GetString(-1851400661) && tokens[tokens.Count - 1] == ResourceStrings.GetString(-1851400669) && CheckBounds(ParsePostFormat(this.Slice(1, tokens.Count - 2).ToList(), false), -128, 255);
	}
	/// <summary>
	/// Every value that passes IsBracketedByte also passes here.
	/// </summary>
	public bool IsBracketedWord() {
		// Same inner evaluation as IsBracketedByte, with the word range -32768..65535.
		return tokens[0] == ResourceStrings.GetString(-1851400661) && tokens[tokens.Count - 1] == ResourceStrings.GetString(-1851400669) && CheckBounds(ParsePostFormat(this.Slice(1, tokens.Count - 2).ToList(), false), -32768, 65535);
	}
	public bool IsBracketedIndex() {
		// Exactly three tokens: opener, one of the two index names, closer.
		if(tokens.Count == 3 && tokens[0] == ResourceStrings.GetString(-1851400661) && tokens[2] == ResourceStrings.GetString(-1851400669)) {
			return new ValueSet<string>(new string[]{ResourceStrings.GetString(-1851400485), ResourceStrings.GetString(-1851400494)}).Contains(tokens[1]);
		}
		return false;
	}
	public bool IsBracketedDisplacement() {
		// Five tokens: opener, index name, sign, one value token, closer.
		if(tokens.Count == 5 && tokens[0] == ResourceStrings.GetString(-1851400661) && tokens[4] == ResourceStrings.GetString(-1851400669)) {
			if(new ValueSet<string>(new string[]{ResourceStrings.GetString(-1851400485), ResourceStrings.GetString(-1851400494)}).Contains(tokens[1])) {
				string[] signs = new string[]{ResourceStrings.GetString(-1851400503), ResourceStrings.GetString(-1851400511)};
				if(new ValueSet<string>(signs).Contains(tokens[2])) {
					// Slice(2, Count-2) takes the sign and the value together, so the value is
					// read with its sign and must fit the signed range -128..127.
					return CheckBounds(ParsePostFormat(this.Slice(2, tokens.Count - 2).ToList(), false), -128, 127);
				}
			}
		}
		return false;
	}
	/// <summary>
	/// The list order is the encoding: GetConditionBits returns a name's position here as three
	/// bits.
	/// </summary>
	public bool IsCondition() {
		if(tokens.Count == 1) {
			return new ValueSet<string>(new string[]{ResourceStrings.GetString(-1851400455), ResourceStrings.GetString(-1851400464), ResourceStrings.GetString(-1851400472), ResourceStrings.GetString(-1851400473), ResourceStrings.GetString(-1851400545), ResourceStrings.GetString(-1851400554), ResourceStrings.GetString(-1851400563), ResourceStrings.GetString(-1851400571)}).Contains(tokens[0]);
		}
		return false;
	}
	/// <summary>
	/// These are the first four names of the IsCondition list; GetRelativeJumpConditionBits encodes
	/// their position in two bits.
	/// </summary>
	public bool IsRelativeJumpCondition() {
		if(tokens.Count == 1) {
			return new ValueSet<string>(new string[]{ResourceStrings.GetString(-1851400455), ResourceStrings.GetString(-1851400464), ResourceStrings.GetString(-1851400472), ResourceStrings.GetString(-1851400473)}).Contains(tokens[0]);
		}
		return false;
	}
	public bool IsValue3Bit() {
		// Range 0..7, the values GetValue3Bits encodes in three bits.
		return CheckBounds(ParsePostFormat(tokens, false), 0, 7);
	}
	public bool IsByteValue() {
		// The range -128..255 admits a byte written signed or unsigned; ToByte maps the negative
		// half onto 128..255.
		return CheckBounds(ParsePostFormat(tokens, false), -128, 255);
	}
	public bool IsValue0To2() {
		// Range 0..2 matches the three entries GetValue0To2Bits indexes.
		return CheckBounds(ParsePostFormat(tokens, false), 0, 2);
	}
	/// <summary>
	/// Accepts only 0, 8, 16, ... 56, which GetMultipleOfEightBits divides by 8.
	/// </summary>
	public bool IsMultipleOfEight() {
		// Evaluated without reporting, so an unrecognised token gives int.MaxValue and fails the
		// range test. For example, 56 passes, while 12 fails because 12 % 8 is 4.
		int val = ParsePostFormat(tokens, false);
		return val >= 0 && val <= 7*8 && val%8 == 0;
	}
	public bool IsWordValue() {
		return CheckBounds(ParsePostFormat(tokens, false), -32768, 65535);
	}
	/// <summary>
	/// The three register-8 sets differ only at positions 4 and 5, and each has a matching
	/// Get*Bits list.
	/// </summary>
	public bool IsRegister8A() {
		if(tokens.Count == 1) {
			return new ValueSet<string>(new string[]{ResourceStrings.GetString(-1851400515), ResourceStrings.GetString(-1851400473), ResourceStrings.GetString(-1851400523), ResourceStrings.GetString(-1851400531), ResourceStrings.GetString(-1851400539), ResourceStrings.GetString(-1851400355), ResourceStrings.GetString(-1851400363)}).Contains(tokens[0]);
		}
		return false;
	}
	public bool IsRegister8B() {
		if(tokens.Count == 1) {
			return new ValueSet<string>(new string[]{ResourceStrings.GetString(-1851400515), ResourceStrings.GetString(-1851400473), ResourceStrings.GetString(-1851400523), ResourceStrings.GetString(-1851400531), ResourceStrings.GetString(-1851400371), ResourceStrings.GetString(-1851400325), ResourceStrings.GetString(-1851400363)}).Contains(tokens[0]);
		}
		return false;
	}
	public bool IsRegister8C() {
		if(tokens.Count == 1) {
			return new ValueSet<string>(new string[]{ResourceStrings.GetString(-1851400515), ResourceStrings.GetString(-1851400473), ResourceStrings.GetString(-1851400523), ResourceStrings.GetString(-1851400531), ResourceStrings.GetString(-1851400335), ResourceStrings.GetString(-1851400337), ResourceStrings.GetString(-1851400363)}).Contains(tokens[0]);
		}
		return false;
	}
	public bool IsIndexName() {
		// One of the two index names on its own; GetIndexPrefix then picks the prefix byte.
		if(tokens.Count == 1) {
			return new ValueSet<string>(new string[]{ResourceStrings.GetString(-1851400485), ResourceStrings.GetString(-1851400494)}).Contains(tokens[0]);
		}
		return false;
	}
	public bool IsRegisterPairA() {
		// The A and B pair sets differ only in their fourth name.
		if(tokens.Count == 1) {
			return new ValueSet<string>(new string[]{ResourceStrings.GetString(-1851400347), ResourceStrings.GetString(-1851400420), ResourceStrings.GetString(-1851400437), ResourceStrings.GetString(-1851400446)}).Contains(tokens[0]);
		}
		return false;
	}
	public bool IsRegisterPairB() {
		if(tokens.Count == 1) {
			return new ValueSet<string>(new string[]{ResourceStrings.GetString(-1851400347), ResourceStrings.GetString(-1851400420), ResourceStrings.GetString(-1851400437), ResourceStrings.GetString(-1851400391)}).Contains(tokens[0]);
		}
		return false;
	}
	/// <summary>
	/// The C and D sets each contain one of the two index names, so such a token can pass this
	/// check and IsIndexName.
	/// </summary>
	public bool IsRegisterPairC() {
		if(tokens.Count == 1) {
			return new ValueSet<string>(new string[]{ResourceStrings.GetString(-1851400347), ResourceStrings.GetString(-1851400420), ResourceStrings.GetString(-1851400485), ResourceStrings.GetString(-1851400391)}).Contains(tokens[0]);
		}
		return false;
	}
	public bool IsRegisterPairD() {
		// The D set swaps the C set's index name for the other index name.
		if(tokens.Count == 1) {
			return new ValueSet<string>(new string[]{ResourceStrings.GetString(-1851400347), ResourceStrings.GetString(-1851400420), ResourceStrings.GetString(-1851400494), ResourceStrings.GetString(-1851400391)}).Contains(tokens[0]);
		}
		return false;
	}
	public bool IsQuotedString() {
		// Parse closes an unterminated string, so a quoted token both begins and ends with the
		// double-quote character 0x22.
		return tokens.Count == 1 && tokens[0][0] == 0x22;
	}
	public byte GetBracketedIndexPrefix() {
		// Reads tokens[1] because the opener sits at position 0. The first index name gives 0xDD
		// and any other token gives 0xFD.
		return (byte)(tokens[1] == ResourceStrings.GetString(-1851400485) ? 0xDD : 0xFD);
	}
	public byte GetIndexPrefix() {
		// Makes the same choice for the bare form, reading tokens[0].
		return (byte)(tokens[0] == ResourceStrings.GetString(-1851400485) ? 0xDD : 0xFD);
	}
	/// <summary>
	/// Check IsCondition first. A token that is not in the list gives index -1, which encodes as 111.
	/// </summary>
	public string GetConditionBits() {
		return GetBits(new ValueSet<string>(new string[]{ResourceStrings.GetString(-1851400455), ResourceStrings.GetString(-1851400464), ResourceStrings.GetString(-1851400472), ResourceStrings.GetString(-1851400473), ResourceStrings.GetString(-1851400545), ResourceStrings.GetString(-1851400554), ResourceStrings.GetString(-1851400563), ResourceStrings.GetString(-1851400571)}).ToList().IndexOf(tokens[0]), 3);
	}
	public string GetRelativeJumpConditionBits() {
		// Two-bit form over the first four condition names, so the name at index 2 encodes as 10.
		return GetBits(new ValueSet<string>(new string[]{ResourceStrings.GetString(-1851400455), ResourceStrings.GetString(-1851400464), ResourceStrings.GetString(-1851400472), ResourceStrings.GetString(-1851400473)}).ToList().IndexOf(tokens[0]), 2);
	}
	public string GetRegister8Bits() {
		// The empty entry holds position 6, so the six names before it encode as 000 to 101 and
		// the last name encodes as 111.
		return GetBits(new ValueSet<string>(new string[]{ResourceStrings.GetString(-1851400515), ResourceStrings.GetString(-1851400473), ResourceStrings.GetString(-1851400523), ResourceStrings.GetString(-1851400531), ResourceStrings.GetString(-1851400539), ResourceStrings.GetString(-1851400355), string.Empty, ResourceStrings.GetString(-1851400363)}).ToList().IndexOf(tokens[0]), 3);
	}
	public string GetRegister8BBits() {
		// Same layout as GetRegister8Bits, with the B set's fifth and sixth names.
		return GetBits(new ValueSet<string>(new string[]{ResourceStrings.GetString(-1851400515), ResourceStrings.GetString(-1851400473), ResourceStrings.GetString(-1851400523), ResourceStrings.GetString(-1851400531), ResourceStrings.GetString(-1851400371), ResourceStrings.GetString(-1851400325), string.Empty, ResourceStrings.GetString(-1851400363)}).ToList().IndexOf(tokens[0]), 3);
	}
	public string GetRegister8CBits() {
		// Same layout again, with the C set's fifth and sixth names.
		return GetBits(new ValueSet<string>(new string[]{ResourceStrings.GetString(-1851400515), ResourceStrings.GetString(-1851400473), ResourceStrings.GetString(-1851400523), ResourceStrings.GetString(-1851400531), ResourceStrings.GetString(-1851400335), ResourceStrings.GetString(-1851400337), string.Empty, ResourceStrings.GetString(-1851400363)}).ToList().IndexOf(tokens[0]), 3);
	}
	/// <summary>
	/// Name i maps to bit field i. Repeated field ids mean several names share one field.
	/// </summary>
	public string GetRegisterPairBits() {
		// Seven field ids, one for each pair name in the list below. The third, fourth and fifth
		// ids are equal, so those three names share one field, and the last two names share
		// another.
		List<string> bitFields = new ValueSet<string>(new string[]{ResourceStrings.GetString(-1851400400), ResourceStrings.GetString(-1851400401), ResourceStrings.GetString(-1851400410), ResourceStrings.GetString(-1851400410), ResourceStrings.GetString(-1851400410), ResourceStrings.GetString(-1851400227), ResourceStrings.GetString(-1851400227)}).ToList();
		// An unlisted token gives index -1, and the List indexer throws on -1, so one of the
		// IsRegisterPair checks should pass first.
		return bitFields[new ValueSet<string>(new string[]{ResourceStrings.GetString(-1851400347), ResourceStrings.GetString(-1851400420), ResourceStrings.GetString(-1851400437), ResourceStrings.GetString(-1851400485), ResourceStrings.GetString(-1851400494), ResourceStrings.GetString(-1851400446), ResourceStrings.GetString(-1851400391)}).ToList().IndexOf(tokens[0])];
	}
	public string GetValue3Bits() {
		// Reads only tokens[0] through GetNumberValue, so the operand must be a single number
		// literal; 5 gives 101.
		return GetBits(GetNumberValue(tokens[0]), 3);
	}
	public string GetValue0To2Bits() {
		// The literal indexes the three-entry field list directly, so 0, 1 and 2 select entries 0
		// to 2.
		return new ValueSet<string>(new string[]{ResourceStrings.GetString(-1851400400), ResourceStrings.GetString(-1851400410), ResourceStrings.GetString(-1851400227)}).ToList()[GetNumberValue(tokens[0])];
	}
	public string GetMultipleOfEightBits() {
		// 24 / 8 = 3 encodes as 011, and 56 gives 111.
		return GetBits(GetNumberValue(tokens[0])/8, 3);
	}
	public byte ToByte(bool report) {
		int val = ParsePostFormat(tokens, report);
		// Negative values wrap as two's complement: -1 gives 255 and -128 gives 128, while 0..255
		// pass through unchanged.
		return (byte)(val < 0 ? 256 + val : val);
	}
	public ushort ToWord(bool report) {
		int val = ParsePostFormat(tokens, report);
		// Wraps negatives into 0..65535, so -2 becomes 65534.
		return (ushort)(val < 0 ? val + 65536 : val);
	}
	public List<byte> ToWordBytes(bool report) {
		int val = ParsePostFormat(tokens, report);
		if(val < 0)
			val = 65536 + val;
		// Little-endian, low byte first: 0x1234 gives 0x34 then 0x12, and -1 gives 0xFF, 0xFF.
		return new ValueSet<byte>(new byte[]{(byte)(val & 0xFF), (byte)((val & 0xFF00) >> 8)}).ToList();
	}
	public byte GetBracketedByte(bool report) {
		// Evaluates only the tokens between the first and last, leaving out the delimiters.
		int val = ParsePostFormat(this.Slice(1, tokens.Count - 2).ToList(), report);
		return (byte)(val < 0 ? 256 + val : val);
	}
	public List<byte> GetBracketedWordBytes(bool report) {
		int val = ParsePostFormat(this.Slice(1, tokens.Count - 2).ToList(), report);
		if(val < 0)
			val = 65536 + val;
		// Same little-endian split as ToWordBytes, applied to the inner expression.
		return new ValueSet<byte>(new byte[]{(byte)(val & 0xFF), (byte)((val & 0xFF00) >> 8)}).ToList();
	}
	public byte GetDisplacementByte(bool report) {
		// The slice includes the sign token at position 2. The plain cast keeps the low eight
		// bits, so -3 becomes 253 under C#'s default unchecked conversion.
		return (byte)ParsePostFormat(this.Slice(2, tokens.Count - 2).ToList(), report);
	}
	public string TokenAt(int idx) {
		// An index past the end gives an empty string instead of throwing, so callers can probe
		// for optional operands.
		return idx < tokens.Count ? tokens[idx] : string.Empty;
	}
	public static AssemblerLine operator +(AssemblerLine lhs, string rhs) {
		// Returns a new line with one extra token; lhs is left unchanged.
		AssemblerLine ret = new AssemblerLine();
		ret.tokens = new List<string>(lhs.tokens);
		ret.tokens.Add(rhs);
		return ret;
	}

	/// <summary>
	/// Splits the text by the first character of each token: blanks are skipped, ';' takes the rest
	/// of the line, and a letter or '_' starts a name. A digit starts a decimal run, '#' and '%'
	/// start hex and binary runs, '"' starts a string, and any other character is a token by
	/// itself. For example, foo+#1F gives foo, +, #1F, and 12ab gives 12 then ab.
	/// </summary>
	private void Parse(string line) {
		CharStream chars = new CharStream(line);
		int idx = 0;
		while(idx < chars.Length()) {
			while(idx < chars.Length() && chars.CharAt(idx).IsBlank()) {
				++idx;
			}
			if(idx < chars.Length()) {
				string token = string.Empty;
				// A ';' swallows everything to the end of the line as one token, including any
				// later ';'.
				if(chars.CharAt(idx).GetChar() == ';') {
					while(idx < chars.Length()) {
						token += chars.CharAt(idx++).GetChar();
					}
				}
				else if(chars.CharAt(idx).IsAlpha()) {
					token = chars.CharAt(idx++).GetCharAsString();
					// Continues while CharInfo classes the character as an identifier character.
					while(idx < chars.Length() && chars.CharAt(idx).IsAlphaNumeric()) {
						token += chars.CharAt(idx).GetChar();
						++idx;
					}
				}
				else if(chars.CharAt(idx).IsNumeric()) {
					token = chars.CharAt(idx++).GetCharAsString();
					while(idx < chars.Length() && chars.CharAt(idx).IsNumeric()) {
						token += chars.CharAt(idx).GetChar();
						++idx;
					}
				}
				else if(chars.CharAt(idx).GetChar() == '#') {
					// A lone '#' or '%' with no digits after it becomes a one-character token,
					// which IsNumberLiteral rejects.
					token = chars.CharAt(idx++).GetCharAsString();
					while(idx < chars.Length() && chars.CharAt(idx).IsHex()) {
						token += chars.CharAt(idx).GetChar();
						++idx;
					}
				}
				else if(chars.CharAt(idx).GetChar() == '%') {
					token = chars.CharAt(idx++).GetCharAsString();
					while(idx < chars.Length() && chars.CharAt(idx).IsBinary()) {
						token += chars.CharAt(idx).GetChar();
						++idx;
					}
				}
				else if(chars.CharAt(idx).GetChar() == '\"') {
					token = chars.CharAt(idx++).GetChar().ToString();
					// Takes everything up to the next double quote verbatim, blanks and ';'
					// included.
					while(idx < chars.Length() && chars.CharAt(idx).GetChar() != '\"') {
						token += chars.CharAt(idx).GetChar();
						++idx;
					}
					// At end of line CharAt returns '\0', so an unterminated string reaches the
					// else branch and gets a closing quote.
					if(chars.CharAt(idx).GetChar() == '\"') {
						token += chars.CharAt(idx++).GetChar();
					}
					else {
						token += '\"';
					}
				}
				else {
					// Any other character, such as an operator or delimiter, becomes a token of
					// its own.
					token = chars.CharAt(idx++).GetCharAsString();
				}
				tokens.Add(token);
			}
		}
	}
	private static string GetBits(int source, int bits) {
		string ret = string.Empty;
		// Writes the low bits of source, most significant first. GetBits(5, 3) tests masks 4, 2, 1
		// and gives 101, and GetBits(-1, 3) gives 111.
		for(int i = 1, mask = 1 << (bits - 1); i <= bits; ++i, mask >>= 1) {
			ret += (source & mask) == 0 ? '0' : '1';
		}
		return ret;
	}
	private static bool IsSymbolName(string token) {
		// Must start with a letter or '_', so digits and punctuation never begin a name.
		if(new AssemblerChar(token[0]).IsAlpha()) {
			string[] reservedWords = new string[]{
				ResourceStrings.GetString(-1851400363), ResourceStrings.GetString(-1851400515), ResourceStrings.GetString(-1851400473), ResourceStrings.GetString(-1851400523),
				ResourceStrings.GetString(-1851400531), ResourceStrings.GetString(-1851400539), ResourceStrings.GetString(-1851400355), ResourceStrings.GetString(-1851400371),
				ResourceStrings.GetString(-1851400325), ResourceStrings.GetString(-1851400335), ResourceStrings.GetString(-1851400337), ResourceStrings.GetString(-1851400446),
				ResourceStrings.GetString(-1851400347), ResourceStrings.GetString(-1851400420), ResourceStrings.GetString(-1851400437), ResourceStrings.GetString(-1851400485),
				ResourceStrings.GetString(-1851400494), ResourceStrings.GetString(-1851400391), ResourceStrings.GetString(-1851400236), ResourceStrings.GetString(-1851400244),
				ResourceStrings.GetString(-1851400455), ResourceStrings.GetString(-1851400464), ResourceStrings.GetString(-1851400472), ResourceStrings.GetString(-1851400473),
				ResourceStrings.GetString(-1851400545), ResourceStrings.GetString(-1851400554), ResourceStrings.GetString(-1851400563), ResourceStrings.GetString(-1851400571),
				ResourceStrings.GetString(-1851400252), ResourceStrings.GetString(-1851400206), ResourceStrings.GetString(-1851400216), ResourceStrings.GetString(-1851400219),
				ResourceStrings.GetString(-1851400302), ResourceStrings.GetString(-1851400305), ResourceStrings.GetString(-1851400316), ResourceStrings.GetString(-1851400270),
				ResourceStrings.GetString(-1851400280), ResourceStrings.GetString(-1851400282), ResourceStrings.GetString(-1851401124), ResourceStrings.GetString(-1851401143),
				ResourceStrings.GetString(-1851401145), ResourceStrings.GetString(-1851401090), ResourceStrings.GetString(-1851401100), ResourceStrings.GetString(-1851401119),
				ResourceStrings.GetString(-1851401185), ResourceStrings.GetString(-1851401196), ResourceStrings.GetString(-1851401214), ResourceStrings.GetString(-1851401160),
				ResourceStrings.GetString(-1851401162), ResourceStrings.GetString(-1851401171), ResourceStrings.GetString(-1851400998), ResourceStrings.GetString(-1851401007),
				ResourceStrings.GetString(-1851401016), ResourceStrings.GetString(-1851401018), ResourceStrings.GetString(-1851400973), ResourceStrings.GetString(-1851400982),
				ResourceStrings.GetString(-1851400991), ResourceStrings.GetString(-1851401057), ResourceStrings.GetString(-1851401067), ResourceStrings.GetString(-1851401086),
				ResourceStrings.GetString(-1851401032), ResourceStrings.GetString(-1851401035), ResourceStrings.GetString(-1851401044), ResourceStrings.GetString(-1851400869),
				ResourceStrings.GetString(-1851400878), ResourceStrings.GetString(-1851400888), ResourceStrings.GetString(-1851400891), ResourceStrings.GetString(-1851400845),
				ResourceStrings.GetString(-1851400856), ResourceStrings.GetString(-1851400858), ResourceStrings.GetString(-1851400932), ResourceStrings.GetString(-1851400949),
				ResourceStrings.GetString(-1851400960), ResourceStrings.GetString(-1851400899), ResourceStrings.GetString(-1851400917), ResourceStrings.GetString(-1851400928),
				ResourceStrings.GetString(-1851400739), ResourceStrings.GetString(-1851400757), ResourceStrings.GetString(-1851400768), ResourceStrings.GetString(-1851400706),
				ResourceStrings.GetString(-1851400716), ResourceStrings.GetString(-1851400735), ResourceStrings.GetString(-1851400802), ResourceStrings.GetString(-1851400811),
				ResourceStrings.GetString(-1851400829), ResourceStrings.GetString(-1851400775), ResourceStrings.GetString(-1851400778), ResourceStrings.GetString(-1851400788),
				ResourceStrings.GetString(-1851401637), ResourceStrings.GetString(-1851401647), ResourceStrings.GetString(-1851401649), ResourceStrings.GetString(-1851401660),
				ResourceStrings.GetString(-1851401614), ResourceStrings.GetString(-1851401624), ResourceStrings.GetString(-1851401626), ResourceStrings.GetString(-1851401700),
				ResourceStrings.GetString(-1851401718), ResourceStrings.GetString(-1851401728), ResourceStrings.GetString(-1851401666), ResourceStrings.GetString(-1851401676),
				ResourceStrings.GetString(-1851401694)};
			// Lowercased before the lookup, so reserved words match in any case.
			return !new ValueSet<string>(reservedWords).Contains(token.ToLower());
		}
		return false;
	}
	private static bool IsNumberLiteral(string token) {
		int val;
		// Accepts '%' followed by at least one binary digit, '#' followed by at least one hex
		// digit, or anything int.TryParse reads as decimal.
		if(token[0] == '%') {
			if(token.Length < 2) {
				return false;
			}
			foreach(char c in token.Substring(1).ToCharArray()) {
				if(!new AssemblerChar(c).IsBinary()) {
					return false;
				}
			}
		}
		else if(token[0] == '#') {
			if(token.Length < 2) {
				return false;
			}
			foreach(char c in token.Substring(1).ToCharArray()) {
				if(!new AssemblerChar(c).IsHex()) {
					return false;
				}
			}
		}
		else if(!int.TryParse(token, out val)) {
			return false;
		}
		return true;
	}
	/// <summary>
	/// The first digit's weight is 2^(n-1) for n binary digits, or 16^(n-1) for n hex digits. For
	/// example, %101 has weight 4, giving 4+1 = 5. Each hex digit counts as its index in the
	/// resource digit string. Callers check IsNumberLiteral first, or int.Parse may throw.
	/// </summary>
	private static int GetNumberValue(string token) {
		int val;
		if(token[0] == '%') {
			val = 0;
			int weight = 1 << (token.Length-2);
			foreach(char c in token.Substring(1).ToCharArray()) {
				if(c == '1') {
					val += weight;
				}
				weight >>= 1;
			}
		}
		else if(token[0] == '#') {
			val = 0;
			int weight = 1 << ((token.Length-2)*4);
			foreach(char c in token.Substring(1).ToLower().ToCharArray()) {
				val += ResourceStrings.GetString(-1851401512).IndexOf(c) * weight;
				weight >>= 4;
			}
		}
		else {
			val = int.Parse(token);
		}
		return val;
	}
	private static bool CheckBounds(int val, int low, int high) {
		return low <= val && val <= high;
	}
	/// <summary>
	/// Evaluates the tokens as an expression in two passes. A shunting-yard pass moves operands to
	/// output and routes operators through opStack into postfix order, and a second pass then
	/// reuses opStack as a value stack. With report false, an unrecognised token returns
	/// int.MaxValue at once; with report true, problems are raised as FatalError diagnostics at the
	/// assembler's current source location.
	/// </summary>
	private static int ParsePostFormat(List<string> tokens, bool report) {
		List<string> output = new List<string>();
		Stack<string> opStack = new Stack<string>();
		
		// Tells a prefix sign from a binary one: a sign is prefix at the start, right after the
		// group opener, or right after another operator.
		string lastToken = null;
		foreach(string token in tokens) {
			if(token == ResourceStrings.GetString(-1851400661)) {
				// The opener waits on opStack, and its precedence of 0 stops the popping loops
				// from moving past it.
				opStack.Push(token);
			}
			else if(token == ResourceStrings.GetString(-1851400669)) {
				// Moves operators to output until the matching opener, which is then discarded; a
				// closer with no opener is ignored.
				while(opStack.Count > 0 && opStack.Peek() != ResourceStrings.GetString(-1851400661)) {
					output.Add(opStack.Pop());
				}
				if(opStack.Count > 0) {
					opStack.Pop();
				}
			}
			else if(GetPrecedence(token) != 0) {
				if((token == ResourceStrings.GetString(-1851400503) || token == ResourceStrings.GetString(-1851400511)) && (lastToken == null || lastToken == ResourceStrings.GetString(-1851400661) || GetPrecedence(lastToken) != 0)) {
					// A prefix sign is pushed with a space appended, giving an operator string
					// distinct from the binary sign. It is pushed without popping anything, so it
					// applies to the operand that follows.
					opStack.Push(token + ' ');
				}
				else {
					// Popping operators of equal or higher precedence first makes operators on one
					// level left-associative. With subtraction, 8, 3, 2 evaluate as (8 minus 3)
					// minus 2 = 3; with addition and multiplication, 2, 3, 4 become the postfix 2
					// 3 4 * + and give 14.
					while(opStack.Count > 0 && GetPrecedence(opStack.Peek()) >= GetPrecedence(token)) {
						output.Add(opStack.Pop());
					}
					opStack.Push(token);
				}
			}
			else if(IsSymbolName(token)) {
				// Looks the name up in the assembler's current symbol table. An undefined name is
				// reported only when report is true; otherwise a fixed resource string is emitted
				// in its place and the pass continues.
				Symbol symbol = Driver.GetAssembler().GetSymbols().Find(token);
				if(symbol == null) {
					if(report) {
						new FatalError(FatalError.DiagnosticCode.UndefinedSymbol, Driver.GetAssembler().GetSourceLocation());
					}
				}
				output.Add(symbol == null ? ResourceStrings.GetString(-1851401535) : symbol.GetValue().ToString());
			}
			else if(token == ResourceStrings.GetString(-1851401479)) {
				// One reserved token evaluates to the assembler's current offset at the time of
				// the call.
				output.Add(Driver.GetAssembler().GetOffset().ToString());
			}
			else if(IsNumberLiteral(token)) {
				// Literals are stored as decimal strings, so every operand in output has one
				// format for int.Parse.
				output.Add(GetNumberValue(token).ToString());
			}
			else if(token.StartsWith(ResourceStrings.GetString(-1851400653)) && token.Length == 3) {
				// A three-character token that starts with the case-kept prefix yields the
				// character code of its middle character.
				output.Add(((int)token[1]).ToString());
			}
			else {
				if(!report) {
					// int.MaxValue lies outside every range the Is* checks use, so a trial
					// evaluation simply fails.
					return int.MaxValue;
				}
				new FatalError(FatalError.DiagnosticCode.SyntaxError, Driver.GetAssembler().GetSourceLocation());
			}
			lastToken = token;
		}
		while(opStack.Count > 0) {
			// Operators still on opStack go to output in pop order.
			output.Add(opStack.Pop());
		}
		
		// In this pass operands are pushed, and each operator pops its operands and pushes its
		// result back as a string.
		foreach(string token in output) {
			if(GetPrecedence(token) != 0) {
				// Reports a syntax error when a unary operator finds no operand or a binary
				// operator finds fewer than two.
				if((token == ResourceStrings.GetString(-1851401487) || token == ResourceStrings.GetString(-1851401496)) && opStack.Count < 1 || token != ResourceStrings.GetString(-1851401487) && token != ResourceStrings.GetString(-1851401496) && opStack.Count < 2) {
					new FatalError(FatalError.DiagnosticCode.SyntaxError, Driver.GetAssembler().GetSourceLocation());
				}
				// Unary operators pop one operand into left and leave right at 0. Binary operators
				// pop the right operand first, so 7-2 gives left 7 and right 2.
				int right = (token == ResourceStrings.GetString(-1851401487) || token == ResourceStrings.GetString(-1851401496)) ? 0 : int.Parse(opStack.Pop());
				// Division and remainder by zero are reported before the left operand is popped.
				if((token == ResourceStrings.GetString(-1851401497) || token == ResourceStrings.GetString(-1851401577)) && right == 0) {
					new FatalError(FatalError.DiagnosticCode.DivisionByZero, Driver.GetAssembler().GetSourceLocation());
				}
				int left = int.Parse(opStack.Pop());
				int ret = 0;
				if(token == ResourceStrings.GetString(-1851401487)) {
					ret = left;
				}
				else if(token == ResourceStrings.GetString(-1851401496)) {
					ret = -left;
				}
				else if(token == ResourceStrings.GetString(-1851401569)) {
					ret = left * right;
				}
				else if(token == ResourceStrings.GetString(-1851401497)) {
					ret = left / right;
				}
				else if(token == ResourceStrings.GetString(-1851401577)) {
					ret = left % right;
				}
				else if(token == ResourceStrings.GetString(-1851400503)) {
					ret = left + right;
				}
				else if(token == ResourceStrings.GetString(-1851400511)) {
					ret = left - right;
				}
				else if(token == ResourceStrings.GetString(-1851401585)) {
					ret = left & right;
				}
				else if(token == ResourceStrings.GetString(-1851401593)) {
					ret = left ^ right;
				}
				else if(token == ResourceStrings.GetString(-1851401537)) {
					ret = left | right;
				}
				
				// Every intermediate result must fit -32768..65535; for example, 300 times 300 =
				// 90000 is reported as overflow.
				if(!CheckBounds(ret, -32768, 65535)) {
					new FatalError(FatalError.DiagnosticCode.Overflow, Driver.GetAssembler().GetSourceLocation());
				}
				opStack.Push(ret.ToString());
			}
			else {
				opStack.Push(token);
			}
		}
		
		// A well-formed expression leaves exactly one value; two adjacent operands leave two and
		// are reported.
		if(opStack.Count != 1) {
			new FatalError(FatalError.DiagnosticCode.SyntaxError, Driver.GetAssembler().GetSourceLocation());
		}
		return int.Parse(opStack.Pop());
	}
	/// <summary>
	/// Higher values bind tighter: prefix signs 6; multiply, divide and remainder 5; add and
	/// subtract 4; and 3; xor 2; or 1. Anything else gets 0.
	/// </summary>
	private static int GetPrecedence(string token) {
		if(token == ResourceStrings.GetString(-1851401487) || token == ResourceStrings.GetString(-1851401496)) {
			return 6;
		}
		if(token == ResourceStrings.GetString(-1851401569) || token == ResourceStrings.GetString(-1851401497) || token == ResourceStrings.GetString(-1851401577)) {
			return 5;
		}
		if(token == ResourceStrings.GetString(-1851400503) || token == ResourceStrings.GetString(-1851400511)) {
			return 4;
		}
		if(token == ResourceStrings.GetString(-1851401585)) {
			return 3;
		}
		if(token == ResourceStrings.GetString(-1851401593)) {
			return 2;
		}
		if(token == ResourceStrings.GetString(-1851401537)) {
			return 1;
		}
		return 0;
	}
}
