/*
 * Exercises the front end directly and through reflection: the tokenizer's texts, flags, columns
 * and line-end mark, the loading of groups with inherited members, and the refusal of a unary
 * operator on a text operand. Reflection reaches the non-public LoadFile method and the reporter's
 * private error list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

// Rules of the front end that the program's jobs rest on.
public class FrontEndTests
{
    [Fact]
    public void Tokenizer_GivesFlagsKindsAndColumns()
    {
        SourceToken[] tokens = new TokenReader(new Source(null, "l base { c x1; } 7 70000 #", 4)).Tokens();

        Assert.Equal(new[] { "l", "base", "{", "c", "x1", ";", "}", "7", "70000", "#" }, tokens.Select(t => t.GetText()));
        // The two numbers differ: 7 is expected as a Number but 70000 as Invalid.
        Assert.Equal(new[]
        {
            SourceToken.TokenFlag.Keyword, SourceToken.TokenFlag.Identifier, SourceToken.TokenFlag.Symbol, SourceToken.TokenFlag.Keyword,
            SourceToken.TokenFlag.Identifier, SourceToken.TokenFlag.Symbol, SourceToken.TokenFlag.Symbol, SourceToken.TokenFlag.Number,
            SourceToken.TokenFlag.Invalid, SourceToken.TokenFlag.Symbol
        }, tokens.Select(t => t.GetFlag()));
        // Columns are 1-based positions in the code: "base" starts at 3 after "l" and a blank, and
        // "#" at 26 after the five digits that start at 20.
        Assert.Equal(new[] { 1, 3, 8, 10, 12, 14, 16, 18, 20, 26 }, tokens.Select(t => t.GetColumn()));
        Assert.True(tokens[2].Is(Markers.TokenKind.OpenBrace) && tokens[6].Is(Markers.TokenKind.CloseBrace) && tokens[5].Is(Markers.TokenKind.Semicolon));
        Assert.True(tokens[0].Is(KeywordTable.Keyword.Define) && tokens[3].Is(KeywordTable.Keyword.Byte));
        // Only the last token, index 9, carries the line-end mark.
        Assert.Equal(new[] { 9 }, Enumerable.Range(0, tokens.Length).Where(i => tokens[i].IsLineEnd()));
        Assert.All(tokens, t => Assert.Equal(4, t.GetSource().GetLine()));
    }

    [Fact]
    public void Groups_TakeTheirParentsMembers()
    {
        string path = Run.Source("groups.txt", "l base { c x; sp y; }\nl derived : base { c z; }\nl other { }\n");
        Scope symbols = new Scope(null);

        typeof(Program).GetMethod("LoadFile", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, new object[] { new SourceFile(path, new string[0]), new string[0], symbols, new SourceFileRegistry() });

        Node[] groups = symbols.GetItems();
        Assert.Equal(new[] { "base", "derived", "other" }, groups.Select(g => g.GetName()));
        Assert.All(groups, g => Assert.IsType<GroupNode>(g));
        // Sizes are summed from members: base gives 3 for x and y, derived gives base's 3 plus 1
        // for z, and the empty other gives 0.
        Assert.Equal(new[] { 3, 4, 0 }, groups.Select(g => g.GetSize()));
    }

    [Fact]
    public void UnaryPlusOnText_IsAnInvalidOperand()
    {
        // An error is reported before it is thrown, and a report equal to the last one ends the
        // process, so the reports are cleared around each error.
        List<ScriptException> errors = (List<ScriptException>)typeof(ErrorReporter).GetField("errors", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        SourceFile file = new SourceFile(Run.Source("plus.txt", string.Empty), new string[0]);
        SourceToken plus = new SourceToken(new Source(file, string.Empty, 1), 1, ResourceStrings.GetString(-1851400503), SourceToken.TokenFlag.Operator);
        bool changed = false;

        errors.Clear();
        // The same operator token is applied to a one-item stack holding a text item, first by
        // StackOperation and then by OpcodeExecutor; each must throw.
        Assert.Throws<ScriptException>(() => new StackOperation(plus, 0, 1, null).Execute(new Stack<ItemNode>(new[] { new ItemNode("t") })));
        errors.Clear();
        Assert.Throws<ScriptException>(() => new OpcodeExecutor(plus, 0, 1, false, null).Execute(new Stack<ArgumentBinding>(new[] { new ArgumentBinding("t") }), ref changed));
        errors.Clear();
    }
}
