/*
 * Tests single rules of the middle compiler and the assembler inside the test process: number
 * reading, tokenizing, folding, postfix order, column layout, position encoding and assembler
 * ranges. Non-public Compiler members are reached through Call, and cases that must end in a
 * FatalError are checked by AssertFatal, which accepts any exception whose stack passes through
 * FatalError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Xunit;

// Rules of the middle compiler and the assembler that the Driver's jobs rest on.
public class MiddleTests
{
    private static string S(int id) => ResourceStrings.GetString(id);

    private static Token Op(string text) => new Token(text, 1, 1, 1, Token.TokenKind.Operator);

    private static Token Number(string text) => new Token(text, 1, 1, 1, Token.TokenKind.Byte);

    /// <summary>
    /// Static or instance lookup follows whether target is null, and the overload is chosen by the
    /// runtime types of args, so no argument may be null.
    /// </summary>
    private static object Call(object target, string method, params object[] args)
    {
        BindingFlags flags = BindingFlags.NonPublic | (target == null ? BindingFlags.Static : BindingFlags.Instance);
        return typeof(Compiler).GetMethod(method, flags, null, args.Select(arg => arg.GetType()).ToArray(), null).Invoke(target, args);
    }

    // A FatalError ends the process. No source is loaded in this process, so it fails on the
    // lookup of the token's file instead.
    private static void AssertFatal(Action action)
    {
        Exception error = Assert.ThrowsAny<Exception>(action);
        // Reflection wraps what the method threw in TargetInvocationException, so the inner
        // exception is the one whose stack is inspected.
        Exception thrown = error is TargetInvocationException ? error.InnerException : error;
        Assert.Contains(new StackTrace(thrown).GetFrames(), frame => frame.GetMethod().DeclaringType == typeof(FatalError));
    }

    [Fact]
    public void ToNumber_ReadsItsPrefixes()
    {
        // Both $ and # read hex, so "1f" in either case gives 1*16+15 = 31; a text that is not a
        // number, such as "1g", gives int.MaxValue.
        Assert.Equal(31, new Token("$1f").ToNumber());
        Assert.Equal(31, new Token("#1F").ToNumber());
        Assert.Equal(-12, new Token("-12").ToNumber());
        Assert.Equal(65535, new Token("65535").ToNumber());
        Assert.Equal(int.MaxValue, new Token("1g").ToNumber());
    }

    [Fact]
    public void Tokenizer_GivesKindsValuesAndColumns()
    {
        TokenStream stream = new TokenStream("255 256 #ff #100  x9 (", 3, 7);

        // The kind follows the value, not the spelling: 255 and #ff are Byte, 256 and #100 Word.
        Token.TokenKind[] kinds =
        {
            Token.TokenKind.Byte, Token.TokenKind.Word, Token.TokenKind.Byte, Token.TokenKind.Word,
            Token.TokenKind.Identifier, Token.TokenKind.Symbol
        };
        int[] columns = { 1, 5, 9, 13, 19, 22 };
        Assert.Equal(kinds.Length, stream.Count());
        for (int i = 0; i < kinds.Length; i++)
        {
            Assert.Equal(kinds[i], stream.TokenAt(i).GetKind());
            Assert.Equal(columns[i], stream.TokenAt(i).GetColumn());
            Assert.Equal(3, stream.TokenAt(i).GetFile());
            Assert.Equal(7, stream.TokenAt(i).GetLine());
        }
        Assert.Equal(255, stream.TokenAt(2).ToNumber());
        Assert.Equal(256, stream.TokenAt(3).ToNumber());
    }

    [Fact]
    public void Trivia_AndParameterKinds_AreSortedByTokenKind()
    {
        Token comment = new Token("c", 1, 1, 3, Token.TokenKind.Comment);
        Token name = new Token("x", 1, 1, 1, Token.TokenKind.Identifier);
        TokenStream source = new TokenStream(new List<Token> { name, comment });

        // The comment token is dropped and the identifier kept as the same instance.
        TokenStream kept = (TokenStream)Call(null, "RemoveTrivia", source);

        Assert.Equal(1, kept.Count());
        Assert.Same(name, kept.TokenAt(0));

        // ExportScript filters parameters through one default kind, and only a type keyword may pass.
        Token type = new Token("t", 1, 1, 2, Token.TokenKind.Keyword);
        Assert.Equal(new List<Token> { type },
            TokenStream.ExtractSingleTokens(new List<TokenStream> { new TokenStream(new List<Token> { type }) }, false, type, new Token.TokenKind[1]));
        // The refusal is a FatalError.
        AssertFatal(() =>
            TokenStream.ExtractSingleTokens(new List<TokenStream> { new TokenStream(new List<Token> { name }) }, false, type, new Token.TokenKind[1]));
    }

    [Fact]
    public void EncodePosition_WritesThePositionThatFatalErrorReads()
    {
        string text = new Token("x", 2, 15, 7, Token.TokenKind.Identifier).EncodePosition();

        // FatalError reads 10 digits of file, 10 of line and the rest as the column.
        Assert.Equal('\0', text[0]);
        Assert.Equal(2, int.Parse(text.Substring(1, 10)));
        Assert.Equal(15, int.Parse(text.Substring(11, 10)));
        Assert.Equal(7, int.Parse(text.Substring(21)));
    }

    [Fact]
    public void AlignColumns_PadsLabelsAndLinesUpComments()
    {
        // Labels are padded to the widest label plus a blank, 7 here for "_long: ", and a line
        // without a label gets 7 blanks; operands are padded to the widest, 2 for "yy", so every
        // ';' sits at column 11.
        List<string> lines = ColumnAligner.AlignColumns(new List<string> { "_long: x ;c", "_a: yy ;d", "z" });

        Assert.Equal(new List<string> { "_long: x  ;c", "_a:    yy ;d", "       z" }, lines);
    }

    [Fact]
    public void AssemblerLine_ReadsNumbersWithinTheAssemblerRanges()
    {
        // %101 is binary 5; 4660 is hex 1234, written low byte first as 34 then 12; the byte range
        // ends at 255 and the word range at 65535.
        Assert.Equal(5, new AssemblerLine("%101").ToWord(false));
        Assert.Equal(new List<byte> { 0x34, 0x12 }, new AssemblerLine("4660").ToWordBytes(false));
        Assert.True(new AssemblerLine("255").IsByteValue());
        Assert.False(new AssemblerLine("256").IsByteValue());
        Assert.True(new AssemblerLine("65535").IsWordValue());
        Assert.False(new AssemblerLine("65536").IsWordValue());
    }

    [Fact]
    public void Assemble_WithoutBytes_ReturnsAnEmptyRangeAndKeepsTheLocation()
    {
        Assembler assembler = new Assembler();

        List<byte> bytes = assembler.Assemble(new List<string> { string.Empty, "   \0" + "0000000001" + "0000000002" + "3" });

        Assert.Empty(bytes);
        // With nothing emitted the offsets keep their start values, so min is above max.
        Assert.Equal(int.MaxValue, assembler.GetMinOffset());
        Assert.Equal(int.MinValue, assembler.GetMaxOffset());
        Assert.Equal("0000000001" + "0000000002" + "3", assembler.GetSourceLocation());
    }

    [Fact]
    public void UnaryOperatorsInARow_FollowTheirOperand()
    {
        // Constant folding: minus minus 5 is 5.
        string minus = S(-1851400511);
        Assert.Equal("5", new TokenStream(new List<Token> { Op(minus), Op(minus), Number("5") }).FoldConstants().TokenAt(0).GetText());

        // Expression code: the operand comes first, then the inner operator, then the outer one.
        List<Instruction> instructions = new List<Instruction>
        {
            new Instruction(new List<Token> { Op("n") }, Instruction.NodeKind.UnaryOperator, Instruction.Mode.Value, Instruction.Cardinality.Byte),
            new Instruction(new List<Token> { Op("c") }, Instruction.NodeKind.UnaryOperator, Instruction.Mode.Value, Instruction.Cardinality.Byte),
            new Instruction(new List<Token> { Number("5") }, Instruction.NodeKind.Number, Instruction.Mode.Value, Instruction.Cardinality.Byte)
        };
        // The prefix chain n c 5 comes back as 5 c n.
        List<Instruction> postfix = (List<Instruction>)Call(null, "ToPostfix", instructions);
        Assert.Equal(new[] { "5", "c", "n" }, postfix.Select(instruction => instruction.FirstOperand().GetText()));
    }

    [Fact]
    public void RemainderByZero_IsAFatalError()
    {
        // The right operand is 0, so folding must stop in FatalError rather than produce a value.
        AssertFatal(() => new TokenStream(new List<Token> { Number("5"), Op(S(-1851404567)), Number("0") }).FoldConstants());
    }

    [Fact]
    public void Macro_WhoseBodyNamesItselfInOtherCase_IsAFatalError()
    {
        TokenStream statement = new TokenStream(new List<Token>
        {
            new Token(S(-1851401759), 1, 1, 1, Token.TokenKind.Keyword), new Token("Twice", 1, 1, 2, Token.TokenKind.Identifier),
            Op(S(-1851401771)), new Token("twice", 1, 1, 4, Token.TokenKind.Identifier), Op(S(-1851400645))
        });

        // The macro is named Twice and its body names twice; they differ only in case, and
        // EmitNode must still refuse it.
        AssertFatal(() => Call(new Compiler(), "EmitNode", statement));
    }

    [Fact]
    public void Call_WhoseOnlyRegisterIsTheDestination_SavesNothing()
    {
        Compiler compiler = new Compiler();
        FieldInfo functions = typeof(Compiler).GetField("functions", BindingFlags.NonPublic | BindingFlags.Instance);
        // The sum is written back into the private field so that EmitNodeLines knows f, a
        // byte-width function with no parameters.
        functions.SetValue(compiler, (FunctionTable)functions.GetValue(compiler)
            + new Definition("f", Definition.Width.Byte, new List<Definition.Width>(), new List<string>(), false, false, new List<Token>()));

        // "A" is the one register to save, and it is also the destination, so only the call is left.
        List<string> lines = (List<string>)Call(compiler, "EmitNodeLines",
            new Instruction(new List<Token> { new Token("f") }), S(-1851402812), "A", new ValueSet<string>());

        Assert.Equal(new List<string> { S(-1851396597) + "f" + S(-1851396602) + S(-1851396130) }, lines);
    }

    [Fact]
    public void AssemblerLine_SignAfterAClosingBracket_IsBinary()
    {
        // With a line position, an assembler error fails on the lookup of the file instead of
        // ending the process, as no source is loaded in this process.
        Driver.GetAssembler().Assemble(new List<string> { "   \0" + "0000000001" + "0000000002" + "3" });
        List<string> tokens = new List<string> { S(-1851400661), "1", S(-1851400669), S(-1851400511), "1" };

        // ParsePostFormat is static and non-public; with the second argument false it must return
        // 0 for these five tokens.
        Assert.Equal(0, typeof(AssemblerLine).GetMethod("ParsePostFormat", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { tokens, false }));
    }
}
