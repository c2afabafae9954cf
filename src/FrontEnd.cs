/*
 * Supplies the pieces a script front end needs before and around compilation: fixed word tables,
 * operator precedence and operand counts, numeric literal parsing, generated label names, source
 * loading and the process entry point. Main runs two passes in a fixed order. The first builds
 * ProgramOptions from the arguments and the second hands them to Program. After each pass the run
 * stops with exit code 1 if the shared static error list is non-empty. SourceFile resolves a name
 * against include directories and wraps every line in a Source tagged with its file and line
 * number, and SourceFileRegistry finds loaded files by uppercased full path. Two tables are
 * parallel to enums, so array positions and enum ordinals must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

/// <summary>
/// Holds one piece of assembly text with the column where it starts; the predicates look only at
/// its first and last characters or ask the reserved-word table.
/// </summary>
internal sealed class AsmToken
{
    private string text;
    private int column;

    public AsmToken(string text, int column)
    {
        this.text = text;
        this.column = column;
    }

    public string GetText()
    {
        return this.text;
    }

    public int GetColumn()
    {
        return this.column;
    }

    /// <summary>
    /// Only the first character is checked, so "#" on its own also counts as a hex literal.
    /// </summary>
    public bool IsHexLiteral()
    {
        return this.text.StartsWith("#");
    }

    public bool IsLabel()
    {
        // A name that ends in ':' is a label only when it is not also a hex literal.
        return !this.text.StartsWith("#") && this.text.EndsWith(":");
    }

    /// <summary>
    /// Delegates to ReservedNames, which lowercases the text first, so for lowercase table entries
    /// the check ignores case.
    /// </summary>
    public bool IsReserved()
    {
        return ReservedNames.IsReservedWord(this.text);
    }
}

/// <summary>
/// Builds names from one running counter shared by every caller in the process.
/// </summary>
internal static class UniqueNameGenerator
{
    private static int counter;

    /// <summary>
    /// The counter is read and advanced first, then written as four base-36 digits. Each digit is
    /// prepended as it is produced, so the most significant digit ends up on the left. For counter
    /// 37: 37 % 36 = 1 gives 'B', 37 / 36 = 1 gives 'B', and the remaining two digits are 'A', so
    /// prefix "loop" yields ".__loop_AABB". Only four digits are kept, so counter 1679616 (36 to
    /// the fourth) produces the same text as counter 0.
    /// </summary>
    public static string CreateUniqueName(string prefix)
    {
        string text = string.Empty;
        int remaining = UniqueNameGenerator.counter++;
        for (int i=1; i <= 4; i++)
        {
            text = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789"[remaining % 36] + text;
            remaining /= 36;
        }
        return string.Format(".__{0}_{1}", prefix, text);
    }
}

/// <summary>
/// Holds short operand words such as a, hl, ix and af', and maps between table positions and
/// Keyword values.
/// </summary>
internal static class KeywordTable
{
    /// <summary>
    /// Entry order is the contract with Keyword: position i is what GetKeyword returns for ordinal
    /// i and what ParseKeyword maps back to ordinal i.
    /// </summary>
    private static string[] keywords = new string[]
	{
		"a", "b", "c", "d", "e", "f", "h", "l",
		"af", "bc", "de", "hl", "if", "ix", "iy", "nc",
		"ixh", "ixl", "iyh", "iyl", "af'", "hl'", "sp"
	};

    /// <summary>
    /// Each entry is compared with the lowercased input, so "HL" and "hl" both match; every entry
    /// is already lowercase, so none is unreachable this way.
    /// </summary>
    public static bool ContainsKeyword(string keyword)
    {
        return Enumerable.Any<string>(KeywordTable.keywords, delegate(string item)
        {
            return item == keyword.ToLowerInvariant();
        });
    }

    /// <summary>
    /// Uses the enum value as an array index, so it relies on Keyword having one member per entry
    /// in the same order; a value outside 0 to 22 throws IndexOutOfRangeException.
    /// </summary>
    public static string GetKeyword(KeywordTable.Keyword keyword)
    {
        return KeywordTable.keywords[(int)keyword];
    }

    /// <summary>
    /// Unlike ContainsKeyword this match is case-sensitive. A word not in the table gives
    /// (Keyword)-1, which is no named member, and passing that on to GetKeyword throws.
    /// </summary>
    public static KeywordTable.Keyword ParseKeyword(string keyword)
    {
        return (KeywordTable.Keyword)Array.IndexOf<string>(KeywordTable.keywords, keyword);
    }

    /// <summary>
    /// One member per entry of keywords, in alphabetical order of the member names.
    /// </summary>
    public enum Keyword
    {
        Asm,
        Break,
        Byte,
        Case,
        Const,
        Continue,
        Default,
        Define,
        Do,
        Else,
        For,
        If,
        Import,
        Label,
        Register,
        Return,
        Stack,
        Static,
        Switch,
        Until,
        Void,
        While,
        Word
    }
}

/// <summary>
/// Records one open loop with a start label name and an end label name; the kind matters to callers
/// only through IsDefaultKind.
/// </summary>
internal sealed class LoopFrame
{
    private LoopFrame.FrameKind kind;
    private string startLabel;
    private string endLabel;

    public LoopFrame(LoopFrame.FrameKind kind,
	  string startLabel,
	  string endLabel)
    {
        this.kind = kind;
        this.startLabel = startLabel;
        this.endLabel = endLabel;
    }

    public string GetStartLabel()
    {
        return this.startLabel;
    }

    public string GetEndLabel()
    {
        return this.endLabel;
    }

    /// <summary>
    /// True only for FrameKind.Until, the zero member.
    /// </summary>
    public bool IsDefaultKind()
    {
        return this.kind == default(LoopFrame.FrameKind);
    }

    /// <summary>
    /// The loop a frame belongs to. The zero value is the one loop whose frame needs an extra line
    /// before break or return leaves it.
    /// </summary>
    public enum FrameKind
    {
        Until,
        While,
        Do,
        For
    }
}

/// <summary>
/// Fixed list of names fetched through ResourceStrings when the type is initialised; IsReservedWord
/// is its only reader.
/// </summary>
internal static class ReservedNames
{
    private static string[] names = new string[]
	{
		ResourceStrings.GetString(-1851400316),
		ResourceStrings.GetString(-1851400270),
		ResourceStrings.GetString(-1851400280),
		ResourceStrings.GetString(-1851400282),
		ResourceStrings.GetString(-1851401124),
		ResourceStrings.GetString(-1851401143),
		ResourceStrings.GetString(-1851401145),
		ResourceStrings.GetString(-1851401090),
		ResourceStrings.GetString(-1851401100),
		ResourceStrings.GetString(-1851401119),
		ResourceStrings.GetString(-1851401185),
		ResourceStrings.GetString(-1851401196),
		ResourceStrings.GetString(-1851401214),
		ResourceStrings.GetString(-1851401160),
		ResourceStrings.GetString(-1851400216),
		ResourceStrings.GetString(-1851400219),
		ResourceStrings.GetString(-1851400302),
		ResourceStrings.GetString(-1851400305),
		ResourceStrings.GetString(-1851401162),
		ResourceStrings.GetString(-1851401171),
		ResourceStrings.GetString(-1851400998),
		ResourceStrings.GetString(-1851400252),
		ResourceStrings.GetString(-1851401007),
		ResourceStrings.GetString(-1851401016),
		ResourceStrings.GetString(-1851401018),
		ResourceStrings.GetString(-1851400973),
		ResourceStrings.GetString(-1851400982),
		ResourceStrings.GetString(-1851400991),
		ResourceStrings.GetString(-1851401057),
		ResourceStrings.GetString(-1851401067),
		ResourceStrings.GetString(-1851401086),
		ResourceStrings.GetString(-1851401032),
		ResourceStrings.GetString(-1851401035),
		ResourceStrings.GetString(-1851401044),
		ResourceStrings.GetString(-1851400869),
		ResourceStrings.GetString(-1851400878),
		ResourceStrings.GetString(-1851400888),
		ResourceStrings.GetString(-1851400891),
		ResourceStrings.GetString(-1851400845),
		ResourceStrings.GetString(-1851400856),
		ResourceStrings.GetString(-1851400858),
		ResourceStrings.GetString(-1851400932),
		ResourceStrings.GetString(-1851400206),
		ResourceStrings.GetString(-1851400949),
		ResourceStrings.GetString(-1851400899),
		ResourceStrings.GetString(-1851400917),
		ResourceStrings.GetString(-1851400928),
		ResourceStrings.GetString(-1851400739),
		ResourceStrings.GetString(-1851400757),
		ResourceStrings.GetString(-1851400768),
		ResourceStrings.GetString(-1851400706),
		ResourceStrings.GetString(-1851400716),
		ResourceStrings.GetString(-1851400735),
		ResourceStrings.GetString(-1851400802),
		ResourceStrings.GetString(-1851400811),
		ResourceStrings.GetString(-1851400829),
		ResourceStrings.GetString(-1851400775),
		ResourceStrings.GetString(-1851400778),
		ResourceStrings.GetString(-1851400788),
		ResourceStrings.GetString(-1851401637),
		ResourceStrings.GetString(-1851401647),
		ResourceStrings.GetString(-1851401649),
		ResourceStrings.GetString(-1851401660),
		ResourceStrings.GetString(-1851401614),
		ResourceStrings.GetString(-1851401624),
		ResourceStrings.GetString(-1851401626),
		ResourceStrings.GetString(-1851401700),
		ResourceStrings.GetString(-1851401718),
		ResourceStrings.GetString(-1851402220),
		ResourceStrings.GetString(-1851401728),
		ResourceStrings.GetString(-1851401666),
		ResourceStrings.GetString(-1851401676),
		ResourceStrings.GetString(-1851401694)
	};

    /// <summary>
    /// The input is lowercased before an exact match, so the lookup ignores case only for entries
    /// that are lowercase themselves; a null name throws NullReferenceException.
    /// </summary>
    public static bool IsReservedWord(string name)
    {
        return Enumerable.Contains<string>(ReservedNames.names, name.ToLowerInvariant());
    }
}

/// <summary>
/// Wraps an integer literal value. The string constructor stores -1 for text that fails to parse,
/// the same marker IsValid tests for.
/// </summary>
internal sealed class ByteValue
{
    private int value;

    public ByteValue(int value)
    {
        this.value = value;
    }

    public ByteValue(string text)
    {
        this.value = ByteValue.Parse(text);
    }

    public int GetValue()
    {
        return this.value;
    }

    /// <summary>
    /// Accepts both signed (-128 to -1) and unsigned (0 to 255) byte readings, so 200 and -56 both
    /// pass while 256 and -129 do not.
    /// </summary>
    public bool IsByteRange()
    {
        return this.value >= -128 && this.value <= 255;
    }

    public string FormatUnsigned(ByteValue.DimensionFlag flag)
    {
        // Negative values wrap to two's complement: -1 prints "255" with the Direct flag and
        // "65535" with any other flag.
        return (this.value < 0 ? this.value + (flag == ByteValue.DimensionFlag.Direct ? 256 : 65536) : this.value).ToString();
    }

    /// <summary>
    /// Parse only yields 0 to 65535 or the -1 failure marker, so a true result means the text is a
    /// valid unsigned 16-bit number.
    /// </summary>
    public static bool IsValid(string text)
    {
        return ByteValue.Parse(text) != -1;
    }

    /// <summary>
    /// When the text starts with the prefix fetched from ResourceStrings, its first character is
    /// dropped and the rest is read as base 16; otherwise the whole text is read as base 10.
    /// Convert.ToUInt16 throws on bad digits, empty text or values above 65535. Any exception,
    /// including one from a null text, turns into -1.
    /// </summary>
    private static int Parse(string text)
    {
        int result;
        try
        {
            int radix = text.StartsWith(ResourceStrings.GetString(-1851400077)) ? 16 : 10;
            result = Convert.ToUInt16(radix == 16 ? text.Substring(1) : text, radix);
        }
        catch
        {
            result = -1;
        }
        return result;
    }

    /// <summary>
    /// Checks the span a 16-bit value may take when read as either signed or unsigned, -32768 to
    /// 65535. An out-of-range value is reported against the given token through ThrowAtSource; if
    /// control comes back from that call, 0 is returned in its place.
    /// </summary>
    public static int ValidateRange(int value, SourceToken token)
    {
        bool inRange = value >= -32768 && value <= 65535;
        if (!inRange)
        {
            ScriptException.ThrowAtSource(token, ScriptException.ErrorCode.ValueOutOfRange, new string[0]);
        }
        if (!inRange)
        {
            return 0;
        }
        return value;
    }

    /// <summary>
    /// Compares only the stored integer, so a ByteValue built from "10" equals one built from 10.
    /// obj must be a ByteValue, since it is cast without a check.
    /// </summary>
    public override bool Equals(object obj)
    {
        return this.value.Equals(((ByteValue)obj).value);
    }

    /// <summary>
    /// Hashes the same integer Equals compares, keeping equal values in the same hash bucket.
    /// </summary>
    public override int GetHashCode()
    {
        return this.value.GetHashCode();
    }

    /// <summary>
    /// Direct is the zero value, so only a direct (byte) value wraps at 256.
    /// </summary>
    public enum DimensionFlag
    {
        Direct,
        Indirect,
        Hex,
        Wide
    }
}

/// <summary>
/// Holds two values set once by the constructor; PairList builds its arrays from it.
/// </summary>
internal sealed class Pair<TFirst, TSecond>
{
    private TFirst first;
    private TSecond second;

    public Pair(TFirst first, TSecond second)
    {
        this.first = first;
        this.second = second;
    }

    public TFirst GetFirst()
    {
        return this.first;
    }

    public TSecond GetSecond()
    {
        return this.second;
    }
}

/// <summary>
/// Maps operator text to OpCode by array position. For each operator it gives a precedence and an
/// operand count, using the previous token to tell prefix use from infix use.
/// </summary>
internal static class OpcodeTable
{
    /// <summary>
    /// Position i holds the text for OpCode value i. Inserting or reordering an entry shifts every
    /// later operator unless OpCode is changed to match.
    /// </summary>
    private static string[] mnemonics = new string[]
	{
		ResourceStrings.GetString(-1851401585),
		ResourceStrings.GetString(-1851404469),
		ResourceStrings.GetString(-1851404488),
		ResourceStrings.GetString(-1851401569),
		ResourceStrings.GetString(-1851402847),
		ResourceStrings.GetString(-1851404423),
		ResourceStrings.GetString(-1851401537),
		ResourceStrings.GetString(-1851404453),
		ResourceStrings.GetString(-1851404489),
		ResourceStrings.GetString(-1851401545),
		ResourceStrings.GetString(-1851398722),
		ResourceStrings.GetString(-1851401771),
		ResourceStrings.GetString(-1851404619),
		ResourceStrings.GetString(-1851401593),
		ResourceStrings.GetString(-1851404628),
		ResourceStrings.GetString(-1851404666),
		ResourceStrings.GetString(-1851404610),
		ResourceStrings.GetString(-1851404648),
		ResourceStrings.GetString(-1851404542),
		ResourceStrings.GetString(-1851404649),
		ResourceStrings.GetString(-1851404657),
		ResourceStrings.GetString(-1851404575),
		ResourceStrings.GetString(-1851404524),
		ResourceStrings.GetString(-1851400511),
		ResourceStrings.GetString(-1851404515),
		ResourceStrings.GetString(-1851402838),
		ResourceStrings.GetString(-1851404567),
		ResourceStrings.GetString(-1851404433),
		ResourceStrings.GetString(-1851400503),
		ResourceStrings.GetString(-1851404442),
		ResourceStrings.GetString(-1851402829),
		ResourceStrings.GetString(-1851401577),
		ResourceStrings.GetString(-1851401497),
		ResourceStrings.GetString(-1851404432),
		ResourceStrings.GetString(-1851403688),
		ResourceStrings.GetString(-1851404461),
		ResourceStrings.GetString(-1851404498),
		ResourceStrings.GetString(-1851404478)
	};

    /// <summary>
    /// Array.IndexOf returns -1 on a miss, which is OpCode.None, so unknown text needs no separate
    /// check; the match is exact and case-sensitive.
    /// </summary>
    public static OpcodeTable.OpCode FindMnemonic(string mnemonic)
    {
        return (OpcodeTable.OpCode)Array.IndexOf<string>(OpcodeTable.mnemonics, mnemonic);
    }

    /// <summary>
    /// Higher numbers bind tighter. From 15 down: MemberAccess; postfix Increment and Decrement;
    /// prefix operators; Multiply, Divide and Modulo; Plus and Minus; shifts; relational; equality;
    /// And; Xor; Or; LogicalAnd; LogicalOr; Conditional and Question at 2; assignments at 1. None
    /// and anything unlisted get 0. Minus right after a value token gives 11; after any other
    /// token, or with a null previous token, it gives 13.
    /// </summary>
    public static int GetPrecedence(OpcodeTable.OpCode opCode, SourceToken previous)
    {
        switch (opCode)
        {
            case OpcodeTable.OpCode.And:
                // With no operand before it (see EndsOperand), & is read as a prefix operator at
                // level 13 instead of bitwise and at 7.
                if (!OpcodeTable.EndsOperand(previous))
                {
                    return 13;
                }
                return 7;
            case OpcodeTable.OpCode.LogicalAnd:
                return 4;
            case OpcodeTable.OpCode.AndAssign:
            case OpcodeTable.OpCode.DivideAssign:
            case OpcodeTable.OpCode.XorAssign:
            case OpcodeTable.OpCode.ModuloAssign:
            case OpcodeTable.OpCode.ShiftLeftAssign:
            case OpcodeTable.OpCode.ShiftRightAssign:
            case OpcodeTable.OpCode.PlusAssign:
            case OpcodeTable.OpCode.MultiplyAssign:
            case OpcodeTable.OpCode.MinusAssign:
            case OpcodeTable.OpCode.Assign:
            case OpcodeTable.OpCode.OrAssign:
                return 1;
            case OpcodeTable.OpCode.Multiply:
                // As with And, Multiply with no operand before it is taken as a prefix operator at
                // 13 rather than multiplicative at 12.
                if (!OpcodeTable.EndsOperand(previous))
                {
                    return 13;
                }
                return 12;
            case OpcodeTable.OpCode.Complement:
            case OpcodeTable.OpCode.Not:
            case OpcodeTable.OpCode.SizeOf:
            case OpcodeTable.OpCode.WordIndirection:
                return 13;
            case OpcodeTable.OpCode.Xor:
                return 6;
            // Conditional and Question share level 2 here, though only Conditional gets a nonzero
            // count from GetArgumentCount.
            case OpcodeTable.OpCode.Conditional:
            case OpcodeTable.OpCode.Question:
                return 2;
            case OpcodeTable.OpCode.MemberAccess:
                return 15;
            case OpcodeTable.OpCode.Equal:
            case OpcodeTable.OpCode.NotEqual:
                return 8;
            case OpcodeTable.OpCode.Less:
            case OpcodeTable.OpCode.LessOrEqual:
            case OpcodeTable.OpCode.Greater:
            case OpcodeTable.OpCode.GreaterOrEqual:
                return 9;
            case OpcodeTable.OpCode.ShiftLeft:
            case OpcodeTable.OpCode.ShiftRight:
                return 10;
            case OpcodeTable.OpCode.Plus:
            case OpcodeTable.OpCode.Minus:
                if (!OpcodeTable.EndsOperand(previous))
                {
                    return 13;
                }
                return 11;
            case OpcodeTable.OpCode.Increment:
            case OpcodeTable.OpCode.Decrement:
                // After an operand these are postfix at 14, binding tighter than any prefix
                // operator; otherwise they are prefix at 13.
                if (!OpcodeTable.EndsOperand(previous))
                {
                    return 13;
                }
                return 14;
            case OpcodeTable.OpCode.Divide:
            case OpcodeTable.OpCode.Modulo:
                return 12;
            case OpcodeTable.OpCode.Or:
                return 5;
            case OpcodeTable.OpCode.LogicalOr:
                return 3;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Returns the expected number of operands of the given operator in the given context.
    /// </summary>
    public static int GetArgumentCount(OpcodeTable.OpCode opCode, bool binary, SourceToken previous)
    {
        // The binary flag matters only for And and Multiply, where true forces two operands; Plus
        // and Minus decide from the previous token alone. Question is not listed, so like None it
        // falls to default and gets 0, while Conditional takes 3.
        switch (opCode)
        {
            case OpcodeTable.OpCode.And:
            case OpcodeTable.OpCode.Multiply:
                if (!binary)
                {
                    if (!OpcodeTable.EndsOperand(previous))
                    {
                        return 1;
                    }
                    return 2;
                }
                return 2;
            case OpcodeTable.OpCode.Plus:
            case OpcodeTable.OpCode.Minus:
                if (!OpcodeTable.EndsOperand(previous))
                {
                    return 1;
                }
                return 2;
            case OpcodeTable.OpCode.LogicalAnd:
            case OpcodeTable.OpCode.AndAssign:
            case OpcodeTable.OpCode.DivideAssign:
            case OpcodeTable.OpCode.Xor:
            case OpcodeTable.OpCode.XorAssign:
            case OpcodeTable.OpCode.MemberAccess:
            case OpcodeTable.OpCode.ModuloAssign:
            case OpcodeTable.OpCode.Equal:
            case OpcodeTable.OpCode.NotEqual:
            case OpcodeTable.OpCode.Less:
            case OpcodeTable.OpCode.LessOrEqual:
            case OpcodeTable.OpCode.ShiftLeft:
            case OpcodeTable.OpCode.ShiftLeftAssign:
            case OpcodeTable.OpCode.Greater:
            case OpcodeTable.OpCode.GreaterOrEqual:
            case OpcodeTable.OpCode.ShiftRight:
            case OpcodeTable.OpCode.ShiftRightAssign:
            case OpcodeTable.OpCode.PlusAssign:
            case OpcodeTable.OpCode.Divide:
            case OpcodeTable.OpCode.MultiplyAssign:
            case OpcodeTable.OpCode.MinusAssign:
            case OpcodeTable.OpCode.Modulo:
            case OpcodeTable.OpCode.Assign:
            case OpcodeTable.OpCode.Or:
            case OpcodeTable.OpCode.OrAssign:
            case OpcodeTable.OpCode.LogicalOr:
                return 2;
            case OpcodeTable.OpCode.Complement:
            case OpcodeTable.OpCode.Not:
            case OpcodeTable.OpCode.SizeOf:
            case OpcodeTable.OpCode.Increment:
            case OpcodeTable.OpCode.Decrement:
            case OpcodeTable.OpCode.WordIndirection:
                return 1;
            case OpcodeTable.OpCode.Conditional:
                return 3;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Any value token ends an operand; otherwise only a close parenthesis or a closing square
    /// bracket does. A null token does not, so an operator with nothing before it is treated as
    /// prefix by GetPrecedence and GetArgumentCount.
    /// </summary>
    public static bool EndsOperand(SourceToken token)
    {
        if (token != null)
        {
            if (!token.IsValue())
            {
                return token.Is(Markers.TokenKind.CloseParen, Markers.TokenKind.SquareClose);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// One value per entry of mnemonics, in the same order.
    /// </summary>
    public enum OpCode
    {
        None = -1,
        And,
        LogicalAnd,
        AndAssign,
        Multiply,
        WordIndirection,
        MultiplyAssign,
        SizeOf,
        Xor,
        XorAssign,
        Conditional,
        MemberAccess,
        Assign,
        Equal,
        Not,
        NotEqual,
        Greater,
        GreaterOrEqual,
        ShiftRight,
        ShiftRightAssign,
        Less,
        LessOrEqual,
        ShiftLeft,
        ShiftLeftAssign,
        Minus,
        MinusAssign,
        Decrement,
        Modulo,
        ModuloAssign,
        Plus,
        PlusAssign,
        Increment,
        Question,
        Divide,
        DivideAssign,
        Complement,
        Or,
        OrAssign,
        LogicalOr
    }
}

/// <summary>
/// Fixed array of pairs built by zipping two arrays element by element.
/// </summary>
internal sealed class PairList<TFirst, TSecond>
{
    private Pair<TFirst, TSecond>[] pairs;

    /// <summary>
    /// Enumerable.Zip stops at the shorter array, so extra elements of the longer one are dropped:
    /// three firsts and two seconds give two pairs.
    /// </summary>
    public PairList(TFirst[] firsts, TSecond[] seconds)
    {
        this.pairs = Enumerable.ToArray<Pair<TFirst, TSecond>>(Enumerable.Zip<TFirst, TSecond, Pair<TFirst, TSecond>>(firsts, seconds, delegate(TFirst first, TSecond second)
        {
            return new Pair<TFirst, TSecond>(first, second);
        }));
    }

    /// <summary>
    /// Returns the internal array itself, so a caller that changes its elements changes what
    /// ContainsFirst sees.
    /// </summary>
    public Pair<TFirst, TSecond>[] GetPairs()
    {
        return this.pairs;
    }

    /// <summary>
    /// Linear scan with object.Equals, which handles null on either side and otherwise defers to an
    /// overridden Equals such as ByteValue's; returns on the first match.
    /// </summary>
    public bool ContainsFirst(TFirst first)
    {
        foreach (Pair<TFirst, TSecond> pair in this.pairs)
        {
            if (object.Equals(pair.GetFirst(), first))
            {
                return true;
            }
        }
        return false;
    }
}

/// <summary>
/// Holds the process entry point and the shared error list that decides when a run stops.
/// </summary>
internal sealed class ErrorReporter
{
    /// <summary>
    /// Static and shared by every caller of ReportError; Main checks it after each pass.
    /// </summary>
    private static List<ScriptException> errors = new List<ScriptException>();

    private static void Main(string[] args)
    {
        // With no arguments, ShowUsage exits the process, so ProgramOptions is never built from an
        // empty array.
        if (!Helpers.HasAny<string>(args))
        {
            ErrorReporter.ShowUsage();
        }

        ProgramOptions options = null;
        // Enum.GetValues returns members sorted by value, so EvaluationParameters (0) runs before
        // Compilation (1) and options are assigned before Program receives them.
        ErrorReporter.Pass[] passes = (ErrorReporter.Pass[])Enum.GetValues(typeof(ErrorReporter.Pass));

        for (int i=0; i < passes.Length; i++)
        {
            ErrorReporter.Pass pass = passes[i];
            try
            {
                switch (pass)
                {
                    case ErrorReporter.Pass.EvaluationParameters:
                        options = new ProgramOptions(args);
                        break;
                    case ErrorReporter.Pass.Compilation:
                        new Program(options);
                        break;
                }
            }
            catch (ScriptException) 
            {
            }
            // A ScriptException only ends the current pass. The run stops here when the error list
            // is non-empty and otherwise moves on to the next pass.
            if (Helpers.HasAny<ScriptException>(ErrorReporter.errors))
            {
                ErrorReporter.PrintErrorsAndExit();
            }
        }
    }

    /// <summary>
    /// Reads the version resource of the file the executing assembly was loaded from; ShowUsage
    /// builds its banner from it.
    /// </summary>
    public static FileVersionInfo GetVersionInfo()
    {
        return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
    }

    /// <summary>
    /// Lets other code test for reported errors; unlike ReportError it never stops the run.
    /// </summary>
    public static bool HasErrors()
    {
        return Helpers.HasAny<ScriptException>(ErrorReporter.errors);
    }

    /// <summary>
    /// If the new error's message equals the most recent one, everything collected so far is
    /// printed and the process exits before the repeat is added. Two identical reports in a row
    /// therefore end the run with that message printed once. Only the last entry is compared, so a
    /// sequence A, B, A keeps all three.
    /// </summary>
    public static void ReportError(ScriptException error)
    {
        if (Helpers.HasAny<ScriptException>(ErrorReporter.errors) && error.Message == Enumerable.Last<ScriptException>(ErrorReporter.errors).Message)
        {
            ErrorReporter.PrintErrorsAndExit();
        }
        ErrorReporter.errors.Add(error);
    }

    /// <summary>
    /// Writes every collected message to standard error in the order reported, then exits with code
    /// 1, so it never returns.
    /// </summary>
    private static void PrintErrorsAndExit()
    {
        ErrorReporter.errors.ForEach(new Action<ScriptException>(ErrorReporter.PrintError));
        Environment.Exit(1);
    }

    private static void ShowUsage()
    {
        FileVersionInfo fileVersionInfo = ErrorReporter.GetVersionInfo();
        string[] strings = new string[]
		{
			string.Empty,
			string.Format("{0} {1}.{2}.{3}", new object[]
			{
				fileVersionInfo.ProductName,
				fileVersionInfo.FileMajorPart,
				fileVersionInfo.FileMinorPart,
				fileVersionInfo.FileBuildPart
			}),
			fileVersionInfo.Comments,
			fileVersionInfo.LegalCopyright,
			fileVersionInfo.CompanyName,
			string.Empty,
			ResourceStrings.GetString(-1851424744),
			ResourceStrings.GetString(-1851424757),
			ResourceStrings.GetString(-1851424562),
			ResourceStrings.GetString(-1851424612),
			ResourceStrings.GetString(-1851424625),
			ResourceStrings.GetString(-1851424443),
			ResourceStrings.GetString(-1851424506),
			ResourceStrings.GetString(-1851424271),
			ResourceStrings.GetString(-1851424330),
			ResourceStrings.GetString(-1851408818),
			ResourceStrings.GetString(-1851408890),
			ResourceStrings.GetString(-1851408645),
			ResourceStrings.GetString(-1851408749),
			ResourceStrings.GetString(-1851408564),
			ResourceStrings.GetString(-1851408633),
			ResourceStrings.GetString(-1851408390),
			ResourceStrings.GetString(-1851408458),
			ResourceStrings.GetString(-1851409288),
			ResourceStrings.GetString(-1851409304),
			ResourceStrings.GetString(-1851409355),
			ResourceStrings.GetString(-1851409169)
		};

        Array.ForEach<string>(strings, new Action<string>(ErrorReporter.PrintLine));
        Environment.Exit(1);
    }

    private static void PrintError(ScriptException error)
    {
        Console.Error.WriteLine(error.Message);
    }

    private static void PrintLine(string line)
    {
        Console.WriteLine(line);
    }

    /// <summary>
    /// Members run in value order; Main relies on EvaluationParameters coming first.
    /// </summary>
    private enum Pass : int
    {
        EvaluationParameters,
        Compilation
    }
}

/// <summary>
/// Lowercased exact match against dot-prefixed words, so ".DB" matches while "db" without its dot
/// does not.
/// </summary>
internal static class ExtensionTable
{
    private static string[] extensions = new string[]
	{
		".db",
		".ds",
		".dw",
		".ascii",
		".asciiz",
		".bin",
		".bankheader",
		".binary",
		".char",
		".skip",
		".defc",
		".def",
		".define",
		".include",
		".incbin",
		".summary"
	};

    public static bool IsKnownExtension(string extension)
    {
        return Enumerable.Contains<string>(ExtensionTable.extensions, extension.ToLowerInvariant());
    }
}

/// <summary>
/// Loads one file's lines, each wrapped in a Source that refers back to this file.
/// </summary>
internal sealed class SourceFile
{
    private string path;
    private string fullPath;
    private Source[] sources;

    /// <summary>
    /// A rooted name is used as given. Otherwise each include directory is tried in order, and the
    /// first combination that exists wins. With no hit the bare name is kept, resolved against the
    /// current directory. Any exception while resolving, such as invalid path characters or a null
    /// include array, is reported as InvalidFileName; after that the file is read at once.
    /// </summary>
    public SourceFile(string input, string[] include) 
    {
        try
        {
            if (Path.IsPathRooted(input))
            {
                this.path = input;
            }
            else
            {
                string path = null;
                foreach(string directory in include)
                {
                    path = Path.Combine(directory, input);
                    if (File.Exists(path))
                    {
                        this.path = path;
                        break;
                    }
                }
                if (this.path == null)
                {
                    this.path = input;
                }
            }
            // Uppercasing makes the stored full path a case-insensitive key.
            // SourceFileRegistry.Find compares against this value, so its argument must be
            // uppercased the same way.
            this.fullPath = Path.GetFullPath(this.path).ToUpperInvariant();
        }
        catch
        {
            ScriptException.ThrowCode(ScriptException.ErrorCode.InvalidFileName, input);
        }

        this.ReadSources();
    }

    public string GetPath()
    {
        return this.path;
    }

    public string GetFullPath()
    {
        return this.fullPath;
    }

    /// <summary>
    /// Concatenates the token streams of all lines in line order into a new array, rebuilt on every
    /// call.
    /// </summary>
    public SourceToken[] GetItems()
    {
        List<SourceToken> list = new List<SourceToken>();
        Array.ForEach<Source>(this.sources, delegate(Source source)
        {
            list.AddRange(source.GetStream());
        });

        return list.ToArray();
    }

    /// <summary>
    /// Any read failure, including a missing file, is reported as CannotOpenFile with the resolved
    /// path rather than the full path.
    /// </summary>
    private void ReadSources()
    {
        string[] lines = null;
        try
        {
            lines = File.ReadAllLines(this.path);
        }
        catch
        {
            ScriptException.ThrowCode(ScriptException.ErrorCode.CannotOpenFile, this.path);
        }
        List<Source> list = new List<Source>();
        int lineNumber = 1;
        Array.ForEach<string>(lines, delegate(string line)
        {
            // Line numbers start at 1, and each line carries its file, whose path is the one
            // resolved, not the uppercased full path.
            list.Add(new Source(this, line.TrimAndTab(), lineNumber++));
        });
        this.sources = list.ToArray();
    }
}

/// <summary>
/// Keeps loaded files in the order added, with no duplicate check on Add.
/// </summary>
internal sealed class SourceFileRegistry
{
    private List<SourceFile> files = new List<SourceFile>();

    public SourceFileRegistry()
    {
    }

    public void Add(SourceFile file)
    {
        this.files.Add(file);
    }

    /// <summary>
    /// Compares against the uppercased full path, so one file reached through different paths or
    /// letter case matches; returns null when nothing matches, and the first file added wins on
    /// duplicates.
    /// </summary>
    public SourceFile Find(string name)
    {
        return this.files.Find(delegate(SourceFile file)
        {
            return file.GetFullPath() == name;
        });
    }
}
