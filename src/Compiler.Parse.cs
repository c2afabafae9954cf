/*
 * Turns a token stream into a flat list of Instruction objects and then reorders that list into
 * postfix order. Helper methods classify operators, rank their precedence, build unique names and
 * locate include files. BuildInstructions walks the stream once, looks names up in variableTable
 * and functions, marks each match as used or visited, and passes unknown identifiers to
 * DeclareSymbol. ToPostfix consumes BuildInstructions' output through an operator stack ordered by
 * GetPrecedence. MakeUniqueName keeps usedNames across calls, and Macro is a small record of a
 * named body with a used flag.
 */
using System.Collections.Generic;

internal sealed partial class Compiler
{
    // Convert a TokenStream to a List of Instructions
    private List<Instruction> BuildInstructions(TokenStream stream)
    {
        var result = new List<Instruction>();

        // Each case moves the stream forward, so the loop ends once Current returns null after the
        // last token.
        while (stream.Current() != null)
        {
            Token token = stream.Current();

            switch (token.GetKind())
            {
                case Token.TokenKind.Operator:
                    // The fixity is Postfix only when the token is one of the two texts that
                    // ClassifyOperand always treats as unary, and the previous instruction is a
                    // Variable or a group-closing symbol. Every other operator, including those
                    // two texts at the start of the list, is Prefix.
                    result.Add(new Instruction(
                               new List<Token> { token },
                               ClassifyOperand(stream),
                               (ResourceStrings.GetString(-1851402829) == token.GetText() || ResourceStrings.GetString(-1851402838) == token.GetText()) && 0 < result.Count && (result[result.Count - 1].GetKind() == Instruction.NodeKind.Variable || result[result.Count - 1].FirstOperand().GetText() == ResourceStrings.GetString(-1851400669)) ? Instruction.Fixity.Postfix : Instruction.Fixity.Prefix));

                    // A prefix unary operator other than those two texts needs something to act
                    // on. It reports MissingOperand when the stream ends, when the next token is a
                    // group-closing text, or when the next token is an operator that is not one of
                    // two texts allowed to follow it.
                    if (Instruction.NodeKind.UnaryOperator == result[result.Count - 1].GetKind() && !(ResourceStrings.GetString(-1851402829) == token.GetText() || ResourceStrings.GetString(-1851402838) == token.GetText()) && (stream.Lookahead() == null || (Token.TokenKind.Operator == stream.Lookahead().GetKind() && ResourceStrings.GetString(-1851401569) != stream.Lookahead().GetText() && ResourceStrings.GetString(-1851402847) != stream.Lookahead().GetText()) || ResourceStrings.GetString(-1851400669) == stream.Lookahead().GetText()))
                        new FatalError(FatalError.ErrorCode.MissingOperand, token);

                    stream.Advance(1);
                    break;

                case Token.TokenKind.Byte:
                    // Byte and Word tokens both become Number instructions and differ only in
                    // cardinality.
                    result.Add(new Instruction(
                               new List<Token> { token },
                               Instruction.NodeKind.Number,
                               Instruction.Mode.Value,
                               Instruction.Cardinality.Byte));

                    stream.Advance(1);
                    break;

                case Token.TokenKind.Word:
                    result.Add(new Instruction(
                               new List<Token> { token },
                               Instruction.NodeKind.Number,
                               Instruction.Mode.Value,
                               Instruction.Cardinality.Word));

                    stream.Advance(1);
                    break;

                case Token.TokenKind.Char:
                    // A character literal is stored with one-byte cardinality, the same as a Byte
                    // number.
                    result.Add(new Instruction(
                               new List<Token> { token },
                               Instruction.NodeKind.Character,
                               Instruction.Mode.Value,
                               Instruction.Cardinality.Byte));

                    stream.Advance(1);
                    break;

                case Token.TokenKind.String:
                    // A string literal becomes a Text instruction with Word cardinality, not Byte.
                    result.Add(new Instruction(
                               new List<Token> { token },
                               Instruction.NodeKind.Text,
                               Instruction.Mode.Value,
                               Instruction.Cardinality.Word));

                    stream.Advance(1);
                    break;

                case Token.TokenKind.Symbol:
                    // Only the two group texts that ToPostfix recognises are accepted here. There
                    // is no Advance call in this case, so moving past the symbol depends on
                    // ExpectAnyText.
                    result.Add(new Instruction(
                               new List<Token> { stream.ExpectAnyText(new[] { ResourceStrings.GetString(-1851400661), ResourceStrings.GetString(-1851400669) }) }));

                    break;

                case Token.TokenKind.Identifier:
                    // Names are looked up as variables first, then as functions, and anything else
                    // is declared as a new symbol. A name found in both tables is therefore
                    // treated as a variable.
                    if (null != variableTable.FindVariable(token.GetText()))
                    {
                        SymbolEntry entry = variableTable.FindVariable(token.GetText());

                        // The entry's kind is cast straight to Cardinality, so the two enums must
                        // keep matching numeric values.
                        result.Add(new Instruction(
                                   new List<Token> { token },
                                   Instruction.NodeKind.Variable,
                                   Instruction.Mode.Variable,
                                   (Instruction.Cardinality)entry.GetKind()));

                        stream.Advance(1);

                        // The entry is marked used only after the instruction is added and the
                        // stream has moved past the name.
                        entry.SetIsUsed(true);
                    }
                    else if (null != functions.FindFunction(token.GetText()))
                    {
                        Definition definition = functions.FindFunction(token.GetText());

                        var list = new List<Token> { token };

                        // A call has to be followed by the group-opening text. ReadGroup then
                        // collects the tokens up to the matching closing text.
                        stream.Advance(1);
                        stream.ExpectText(ResourceStrings.GetString(-1851400661));

                        TokenStream group = stream.ReadGroup(ResourceStrings.GetString(-1851400669));

                        // The argument tokens are stored unparsed in the same token list, after
                        // the function name, so FirstOperand still returns the name.
                        while (group.Current() != null)
                        {
                            list.Add(group.Current());

                            group.Advance(1);
                        }

                        // A definition whose return width is Byte yields a one-byte result; any other width
                        // yields two bytes.
                        result.Add(new Instruction(
                                   list,
                                   Instruction.NodeKind.Call,
                                   Instruction.Mode.Value,
                                   Definition.Width.Byte == definition.GetReturnWidth() ? Instruction.Cardinality.Byte : Instruction.Cardinality.Word));

                        // Marking the definition visited records that at least one call site
                        // refers to it.
                        definition.SetVisited(true);
                    }
                    else
                    {
                        // An unknown identifier is declared on first sight and treated as a
                        // word-sized address value.
                        DeclareSymbol(token);

                        result.Add(new Instruction(
                                   new List<Token> { token },
                                   Instruction.NodeKind.Address,
                                   Instruction.Mode.Value,
                                   Instruction.Cardinality.Word));

                        stream.Advance(1);
                    }

                    break;

                default:
                    new FatalError(FatalError.ErrorCode.UnexpectedToken, token);
                    break;
            }
        }

        return result;
    }

    // Check if an integer can be encoded as an 8-bit value
    private static Instruction.Cardinality GetOperandKind(int value)
    {
        // Values from -128 to 255 fit in one byte, whether signed or unsigned. -128 and 255 give
        // Byte, while -129 and 256 give Word.
        return value < -128 || value > 255
               ? Instruction.Cardinality.Word
               : Instruction.Cardinality.Byte;
    }

    /// <summary>
    /// The result depends on the current token and, for three operator texts, on the previous
    /// token.
    /// </summary>
    private static Instruction.NodeKind ClassifyOperand(TokenStream stream)
    {
        string text = stream.Current().GetText();

        // Find out what type of operator this token is
        if (ResourceStrings.GetString(-1851401577) == text || ResourceStrings.GetString(-1851401545) == text)
            return Instruction.NodeKind.Conditional;

        // Five texts are never binary. Three others are binary only when a previous token exists
        // that is neither an operator nor a group-opening text, as in a value followed by the
        // operator. At the start of input or after another operator they fall through to unary.
        if (ResourceStrings.GetString(-1851402829) != text && ResourceStrings.GetString(-1851402838) != text && ResourceStrings.GetString(-1851401593) != text && ResourceStrings.GetString(-1851402847) != text && ResourceStrings.GetString(-1851403688) != text && (ResourceStrings.GetString(-1851400511) != text && ResourceStrings.GetString(-1851401569) != text && ResourceStrings.GetString(-1851401585) != text || null != stream.Previous() && Token.TokenKind.Operator != stream.Previous().GetKind() && ResourceStrings.GetString(-1851400661) != stream.Previous().GetText()))
            return Instruction.NodeKind.BinaryOperator;       // This is an infix operator

        return Instruction.NodeKind.UnaryOperator;       // This is a unary operator
    }

    /// <summary>
    /// This is the classic operator-stack reordering: operands go straight to the output, and
    /// operators wait on the stack until one of lower precedence or a group close arrives.
    /// </summary>
    private static List<Instruction> ToPostfix(List<Instruction> instructions)
    {
        // Reordering of Operators
        var output = new List<Instruction>();
        var operators = new Stack<Instruction>();

        foreach (Instruction instruction in instructions)
        {
            if (instruction.FirstOperand().GetText() == ResourceStrings.GetString(-1851400661))
                operators.Push(instruction);
            else if (instruction.FirstOperand().GetText() == ResourceStrings.GetString(-1851400669))
            {
                // A closing text pops operators to the output until it reaches the matching
                // opener.
                while (0 < operators.Count && ResourceStrings.GetString(-1851400661) != operators.Peek().FirstOperand().GetText())
                    output.Add(operators.Pop());

                if (0 == operators.Count)
                    new FatalError(FatalError.ErrorCode.UnbalancedParentheses, instruction.FirstOperand());

                // The opener itself is discarded, so group symbols never reach the output.
                operators.Pop();
            }
            else
            {
                // Only unary, binary and conditional operators are stacked. Numbers, variables,
                // calls and addresses are written out in order.
                if (new List<Instruction.NodeKind>
                {
                    Instruction.NodeKind.UnaryOperator,
                    Instruction.NodeKind.BinaryOperator,
                    Instruction.NodeKind.Conditional
                }
                .Contains(instruction.GetKind()))
                {
                    // Equal precedence pops the stacked operator first, so it groups left, for
                    // every level above 1. Only level 1 and unary operators group right.
                    while (0 < operators.Count && ResourceStrings.GetString(-1851400661) != operators.Peek().FirstOperand().GetText() && (GetPrecedence(operators.Peek()) > GetPrecedence(instruction) || (GetPrecedence(operators.Peek()) == GetPrecedence(instruction) && GetPrecedence(operators.Peek()) > 1 && Instruction.NodeKind.UnaryOperator != instruction.GetKind())))
                        output.Add(operators.Pop());

                    operators.Push(instruction);
                }
                else output.Add(instruction);
            }
        }

        // After the input is used up, any opener still on the stack has no closing text, which is
        // reported as unbalanced.
        while (0 < operators.Count)
        {
            if (ResourceStrings.GetString(-1851400661) == operators.Peek().FirstOperand().GetText())
                new FatalError(FatalError.ErrorCode.UnbalancedParentheses, operators.Pop().FirstOperand());

            output.Add(operators.Pop());
        }

        return output;
    }

    // Operator Level
    private static int GetPrecedence(Instruction instruction)
    {
        string text = instruction.FirstOperand().GetText();

        // Every unary operator ranks highest, at 13, whatever its text.
        if (Instruction.NodeKind.UnaryOperator == instruction.GetKind()) return 13;

        if (ResourceStrings.GetString(-1851401569) == text || ResourceStrings.GetString(-1851401497) == text || ResourceStrings.GetString(-1851404567) == text) return 12;

        if (ResourceStrings.GetString(-1851400503) == text || ResourceStrings.GetString(-1851400511) == text) return 11;

        if (ResourceStrings.GetString(-1851404575) == text || ResourceStrings.GetString(-1851404648) == text) return 10;

        if (ResourceStrings.GetString(-1851404649) == text || ResourceStrings.GetString(-1851404657) == text || ResourceStrings.GetString(-1851404666) == text || ResourceStrings.GetString(-1851404610) == text) return 9;

        if (ResourceStrings.GetString(-1851404619) == text || ResourceStrings.GetString(-1851404628) == text) return 8;

        if (ResourceStrings.GetString(-1851401585) == text) return 7;

        if (ResourceStrings.GetString(-1851404453) == text) return 6;

        if (ResourceStrings.GetString(-1851404461) == text) return 5;

        if (ResourceStrings.GetString(-1851404469) == text) return 4;

        if (ResourceStrings.GetString(-1851404478) == text) return 3;

        // The two conditional texts rank at 2, just above the default level of 1 that applies to
        // any binary text not listed.
        if (ResourceStrings.GetString(-1851401577) == text || ResourceStrings.GetString(-1851401545) == text) return 2;

        return 1;
    }

    // Appends a counter to a name so that repeated names stay distinct
    private string MakeUniqueName(string name)
    {
        // Lowercasing makes the count ignore case, so "Foo" and "foo" share a counter.
        string lowered = name.ToLower();
        int count = 0;

        // The counter equals the number of earlier calls with the same lowered name, assuming
        // usedNames keeps duplicates. For example, the first "Foo" gets suffix 0 and a later "foo"
        // gets 1.
        foreach (string existing in usedNames)
        {
            if (existing == lowered)
                count += 1;
        }

        usedNames.Add(lowered);

        // The suffix is added to the name as given, so the original casing is kept.
        return name + '_' + count.ToString(ResourceStrings.GetString(-1851402168));
    }

    private static string ResolveIncludePath(Token token, string searchPaths)
    {
        // Each directory in the semicolon-separated list is tried in order, and the first one
        // holding the file wins.
        string fileName = TextFormat.StripQuotes(token.GetText());

        foreach (string directory in searchPaths.Split(';'))
        {
            // An empty segment, for example from a trailing semicolon, combines to the bare file
            // name, which is checked relative to the current directory.
            string candidate = System.IO.Path.Combine(directory, fileName);

            if (System.IO.File.Exists(candidate))
            {
                return GetFullPathSafe(candidate);
            }
        }

        new FatalError(FatalError.ErrorCode.FileNotFound, token);
        // The empty string is returned when no directory holds the file.
        return System.String.Empty;
    }

    private static string GetFullPathSafe(string path)
    {
        try
        {
            // GetFullPath can throw for malformed paths. The catch falls back to the combined path
            // unchanged instead of failing.
            return System.IO.Path.GetFullPath(path);
        }
        catch
        {
            return path;
        }
    }
}

/// <summary>
/// Holds a macro's name, parameter count and body lines, plus a used flag. Only that flag is
/// changed after construction, through SetUsed.
/// </summary>
internal sealed class Macro
{
    private string name;
    private readonly int parameterCount;
    /// <summary>
    /// GetBody returns this list itself, so changes made by callers show up in the macro.
    /// </summary>
    private List<string> body;
    private bool used;
    public Macro(string name, int parameterCount, List<string> body)
    {
        this.name = name;
        this.parameterCount = parameterCount;
        this.body = body;
        // A macro always starts unused.
        this.used = false;
    }
    public string GetName()
    {
        return this.name;
    }
    public int GetParameterCount()
    {
        return this.parameterCount;
    }
    public List<string> GetBody()
    {
        return this.body;
    }
    public bool IsUsed()
    {
        return this.used;
    }
    public void SetUsed(bool value)
    {
        this.used = value;
    }
}
