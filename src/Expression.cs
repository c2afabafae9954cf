/*
 * Parses a token sequence into a single constant value. ToPostfix reorders the tokens into postfix
 * form with the shunting-yard method. Evaluate then runs that sequence over a stack: ItemNode
 * operands are pushed, and each StackOperation works on the stack. The one operand left decides
 * whether the expression is a byte, a word or text. Identifier operands are resolved against the
 * Scope during construction, and the owning node is recorded on each referenced node. A
 * PatternNode reference contributes the value of its own Expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Named node that carries an Expression, reports a size of zero and returns no declaration or
/// trailing lines.
/// </summary>
internal sealed class PatternNode : Node
{
    private Expression pattern;

    public PatternNode(SourceToken token, bool optional, bool required, bool hidden, Expression pattern)
        : base(token, optional, required, hidden)
    {
        this.pattern = pattern;
    }

    public Expression GetPattern()
    {
        return pattern;
    }

    public override int GetSize()
    {
        return 0;
    }

    public override string[] GetDeclarationLines()
    {
        return null;
    }

    public override string[] GetTrailingLines()
    {
        return null;
    }

    /// <summary>
    /// Returning itself marks the node as a leaf for Program's Collector, which lists any node that
    /// is its own child. A pattern with an effect returns no children, so it is never listed.
    /// </summary>
    public override Node[] GetChildren()
    {
        if (!HasEffect())
            return new Node[] { this };
        return new Node[0];
    }
}

/// <summary>
/// Base for every entry in the postfix sequence: operands (ItemNode), operators (StackOperation)
/// and the bare markers that ToPostfix pushes for opening parentheses.
/// </summary>
internal class PostfixNode
{
    /// <summary>
    /// Null for ItemNodes built directly from a number, text or node rather than from a source
    /// token.
    /// </summary>
    protected SourceToken token;

    public PostfixNode(SourceToken token)
    {
        this.token = token;
    }

    public SourceToken GetToken()
    {
        return token;
    }

    /// <summary>
    /// Only the parenthesis markers pushed in ToPostfix answer true. ToPostfix uses this to stop
    /// popping at the matching opening parenthesis.
    /// </summary>
    public bool IsOpening()
    {
        return token.Is(Markers.TokenKind.OpenParen);
    }
}

internal sealed class Expression
{
    private enum ExpressionState
    {
        Byte,
        Word,
        Text
    }

    /// <summary>
    /// Set only by Evaluate. It is Byte or Word when value holds the result and Text when text
    /// holds it.
    /// </summary>
    private ExpressionState state;
    private SourceToken[] tokens;
    private Node owner;
    private ByteValue value;
    private string text;

    /// <summary>
    /// Evaluation happens in the constructor, so a finished Expression already holds its result.
    /// The owner is passed on to every ItemNode and StackOperation.
    /// </summary>
    public Expression(SourceToken[] tokens, Scope symbols, Node owner)
    {
        this.tokens = tokens;
        this.owner = owner;
        Evaluate(symbols);
    }

    public SourceToken[] GetTokens()
    {
        return tokens;
    }

    public ByteValue GetNumber()
    {
        return value;
    }

    public string GetText()
    {
        return text;
    }

    public bool IsByte()
    {
        return state == ExpressionState.Byte;
    }

    public bool IsNumber()
    {
        return state == ExpressionState.Byte || state == ExpressionState.Word;
    }

    public bool IsText()
    {
        return state == ExpressionState.Text;
    }

    /// <summary>
    /// A number is formatted unsigned for the requested dimension. Otherwise the text is inserted
    /// into a format string taken from the resources.
    /// </summary>
    public string FormatPart(ByteValue.DimensionFlag flag)
    {
        if (value != null)
            return value.FormatUnsigned(flag);
        return string.Format(ResourceStrings.GetString(-1851417030), text);
    }

    /// <summary>
    /// For the tokens 2 + 3 the postfix sequence is 2 3 +. The two operands are pushed, then the
    /// operation runs against the stack, which must end up holding exactly one operand.
    /// </summary>
    private void Evaluate(Scope symbols)
    {
        var operands = new Stack<ItemNode>();
        foreach (PostfixNode node in ToPostfix(symbols))
        {
            if (node is ItemNode)
                operands.Push((ItemNode)node);
            else
                ((StackOperation)node).Execute(operands);
        }
        // Both zero operands (for example, only "()") and several operands (for example, two
        // values with no operator between them) are reported as InvalidExpression.
        if (operands.Count != 1)
            ScriptException.ThrowAtSource(tokens.First(), ScriptException.ErrorCode.InvalidExpression);

        ItemNode result = operands.Pop();
        if (result.IsNumber())
        {
            value = result.GetNumber();
            // IsByteRange chooses between Byte and Word, so IsNumber holds for both while IsByte
            // holds only for the byte range.
            state = value.IsByteRange() ? ExpressionState.Byte : ExpressionState.Word;
            return;
        }
        if (result.IsText())
        {
            text = result.GetText();
            state = ExpressionState.Text;
            return;
        }
        // An operand that is neither number nor text, such as a reference to a group or a skipped
        // member name, can't be the final result.
        ScriptException.ThrowAtSource(tokens.First(), ScriptException.ErrorCode.InvalidExpression);
    }

    /// <summary>
    /// Operands go straight to output. Operators wait on a stack until an operator of lower
    /// precedence, a closing parenthesis or the end of input flushes them. If * ranks above +, then
    /// 1 + 2 * 3 becomes 1 2 3 * +.
    /// </summary>
    private PostfixNode[] ToPostfix(Scope symbols)
    {
        var output = new List<PostfixNode>();
        var operators = new Stack<PostfixNode>();
        TokenReader reader = new TokenReader(tokens);
        while (!reader.AtEnd())
        {
            if (reader.Current().Is(Markers.TokenKind.OpenParen))
            {
                operators.Push(new PostfixNode(reader.Current()));
                reader.Skip(1);
            }
            else if (reader.Current().Is(Markers.TokenKind.CloseParen))
            {
                // Everything above the matching opening marker goes to output, and then the marker
                // itself is dropped, so parentheses never reach the postfix sequence.
                while (operators.Any() && !operators.Peek().IsOpening())
                    output.Add(operators.Pop());
                if (operators.Any())
                    operators.Pop();
                else
                    ScriptException.ThrowAtSource(reader.Current(), ScriptException.ErrorCode.UnbalancedParentheses);
                reader.Skip(1);
            }
            else if (reader.Current().Is(SourceToken.TokenFlag.Operator))
            {
                // Operators outside the set that StackOperation supports are reported as
                // UnknownOperator, together with their text.
                if (StackOperation.IsSupportedOpcode(reader.Current().GetOpCode()))
                {
                    // The precedence and argument count depend on the preceding token as well as the
                    // operator.
                    StackOperation operation = new StackOperation(reader.Current(),
                        OpcodeTable.GetPrecedence(reader.Current().GetOpCode(), reader.Previous()),
                        OpcodeTable.GetArgumentCount(reader.Current().GetOpCode(), true, reader.Previous()),
                        owner);
                    // Stacked operators with an equal or higher precedence are output first, so
                    // equal precedences bind left to right.
                    while (operators.Any() && !operators.Peek().IsOpening() && ((StackOperation)operators.Peek()).GetPrecedence() >= operation.GetPrecedence())
                        output.Add(operators.Pop());
                    // The new operator stays stacked until a later operator, a closing parenthesis
                    // or the end of input flushes it. For example, a - b - c yields a b - c -.
                    operators.Push(operation);
                }
                else
                {
                    ScriptException.ThrowAtSource(reader.Current(), ScriptException.ErrorCode.UnknownOperator, reader.Current().GetText());
                }
                reader.Skip(1);
            }
            else if (reader.Current().IsValue())
            {
                // An identifier right after MemberAccess is marked skipped and not resolved against the
                // table.
                output.Add(new ItemNode(reader.Current(), symbols,
                    reader.Previous() != null && reader.Previous().Is(OpcodeTable.OpCode.MemberAccess), owner));
                reader.Skip(1);
            }
            else
            {
                // Any token that is not a parenthesis, an operator or a value is reported as
                // UnexpectedToken.
                ScriptException.ThrowAtSource(reader.Current(), ScriptException.ErrorCode.UnexpectedToken);
            }
        }
        // An opening marker still on the stack here had no closing parenthesis, as in "(1 + 2".
        while (operators.Any())
        {
            PostfixNode node = operators.Pop();
            if (node.IsOpening())
                ScriptException.ThrowAtSource(node.GetToken(), ScriptException.ErrorCode.UnbalancedParentheses);
            output.Add(node);
        }
        return output.ToArray();
    }
}

/// <summary>
/// One operand: a number, text, a resolved reference, or a name skipped after MemberAccess.
/// </summary>
internal sealed class ItemNode : PostfixNode
{
    private enum ItemKind
    {
        Number,
        Text,
        Reference,
        Skipped
    }

    /// <summary>
    /// Selects which of value, text or reference is meaningful for this operand; the other fields
    /// are left unset.
    /// </summary>
    private ItemKind kind;
    private ByteValue value;
    private string text;
    private Node reference;

    /// <summary>
    /// A token whose flag matches none of the cases leaves value, text and reference unset.
    /// </summary>
    public ItemNode(SourceToken token, Scope symbols, bool skipped, Node owner)
        : base(token)
    {
        switch (token.GetFlag())
        {
            case SourceToken.TokenFlag.Number:
                kind = ItemKind.Number;
                value = token.ToByteValue();
                return;
            case SourceToken.TokenFlag.String:
                kind = ItemKind.Text;
                text = token.GetStringValue();
                return;
            case SourceToken.TokenFlag.Identifier:
                if (skipped)
                {
                    kind = ItemKind.Skipped;
                    return;
                }
                kind = ItemKind.Reference;
                // The reference is resolved while the expression is parsed. Adding owner as a
                // child of the referenced node records the owner on that node.
                reference = symbols.Resolve(token, true, false, null);
                reference.AddChild(owner);
                return;
            default:
                return;
        }
    }

    /// <summary>
    /// These three constructors build operands with no source token, so GetToken returns null for
    /// them.
    /// </summary>
    public ItemNode(int number)
        : base(null)
    {
        kind = ItemKind.Number;
        value = new ByteValue(number);
    }

    public ItemNode(string text)
        : base(null)
    {
        kind = ItemKind.Text;
        this.text = text;
    }

    public ItemNode(Node reference)
        : base(null)
    {
        kind = ItemKind.Reference;
        this.reference = reference;
    }

    public Node GetContent()
    {
        return reference;
    }

    public bool IsSkipped()
    {
        return kind == ItemKind.Skipped;
    }

    /// <summary>
    /// A reference to a GroupNode counts as block content; such a reference is neither a number nor
    /// text.
    /// </summary>
    public bool IsBlockContent()
    {
        return kind == ItemKind.Reference && reference is GroupNode;
    }

    /// <summary>
    /// A reference counts as a number only through a PatternNode whose own Expression is numeric.
    /// That Expression was evaluated when it was built.
    /// </summary>
    public bool IsNumber()
    {
        return kind == ItemKind.Number
            || kind == ItemKind.Reference && reference is PatternNode && ((PatternNode)reference).GetPattern().IsNumber();
    }

    public bool IsText()
    {
        return kind == ItemKind.Text
            || kind == ItemKind.Reference && reference is PatternNode && ((PatternNode)reference).GetPattern().IsText();
    }

    /// <summary>
    /// Returns null rather than failing for anything that isn't numeric. Evaluate checks IsNumber
    /// before calling this.
    /// </summary>
    public ByteValue GetNumber()
    {
        switch (kind)
        {
            case ItemKind.Number:
                return value;
            case ItemKind.Reference:
                if (!(reference is PatternNode) || !((PatternNode)reference).GetPattern().IsNumber())
                    return null;
                return ((PatternNode)reference).GetPattern().GetNumber();
            default:
                return null;
        }
    }

    /// <summary>
    /// Mirrors GetNumber for text: returns null unless the operand is literal text or a PatternNode
    /// reference whose Expression is text.
    /// </summary>
    public string GetText()
    {
        switch (kind)
        {
            case ItemKind.Text:
                return text;
            case ItemKind.Reference:
                if (!(reference is PatternNode) || !((PatternNode)reference).GetPattern().IsText())
                    return null;
                return ((PatternNode)reference).GetPattern().GetText();
            default:
                return null;
        }
    }
}
