using System.Collections.Generic;

// Instruction with its operand tokens, kind and attributes.
internal sealed class Instruction
{
    // Operand tokens
    private List<Token> operands;

    // Kind of instruction
    private NodeKind kind;

    // Qualifier of the instruction
    private Mode qualifier;

    // Width of the instruction
    private Cardinality width;

    // Fixity of the instruction
    private Fixity fixity;

    // Constructs a new instruction from its operands
    public Instruction(List<Token> tokens)
    {
        // Kind, qualifier, width and fixity keep their enum default values.
        operands = tokens;
    }

    // Constructs a new instruction with kind and fixity
    public Instruction(List<Token> tokens, NodeKind nodeKind, Fixity nodeFixity)
    {
        operands = tokens;
        kind     = nodeKind;
        fixity   = nodeFixity;
    }

    // Constructs a new instruction with kind, qualifier and width
    public Instruction(List<Token> tokens, NodeKind nodeKind, Mode mode, Cardinality cardinality)
    {
        operands  = tokens;
        kind      = nodeKind;
        qualifier = mode;
        width     = cardinality;
    }

    // Constructs a new instruction without operands
    public Instruction(NodeKind nodeKind, Mode mode, Cardinality cardinality)
    {
        // Only FirstOperand handles missing operands; RestOperands, and Describe for operand
        // kinds, need a list.
        operands  = null;
        kind      = nodeKind;
        qualifier = mode;
        width     = cardinality;
    }

    // First operand
    public Token FirstOperand()
    {
        // Never returns null: without operands a fresh token is returned.
        if (operands == null)
        {
            return new Token(ResourceStrings.GetString(-1851397148));
        }

        return operands[0];
    }

    // Remaining operands split into groups
    public List<TokenStream> RestOperands()
    {
        // Works on a copy so the stored operands stay intact; needs at least one operand, or
        // RemoveAt throws.
        List<Token> rest = new List<Token>(operands);
        rest.RemoveAt(0);

        // The remaining tokens are split into groups at the separator token.
        return new TokenStream(rest).SplitGroups(ResourceStrings.GetString(-1851401553));
    }

    // Exposes kind of instruction
    public NodeKind GetKind() => kind;

    // Exposes qualifier
    public Mode GetQualifier() => qualifier;

    // Exposes width
    public Cardinality GetWidth() => width;

    // Exposes fixity
    public Fixity GetFixity() => fixity;

    // Renders a textual description of the instruction
    public string Describe()
    {
        string text;

        // The text kinds escape control characters; the other operand kinds show the first
        // operand's text as is.
        if (kind == NodeKind.Register)
        {
            text = ResourceStrings.GetString(-1851397226) + operands[0].GetText();
        }
        else if (kind == NodeKind.Address)
        {
            text = ResourceStrings.GetString(-1851397192) + operands[0].GetText();
        }
        else if (kind == NodeKind.Number)
        {
            text = ResourceStrings.GetString(-1851397215) + operands[0].GetText();
        }
        else if (kind == NodeKind.Call)
        {
            text = ResourceStrings.GetString(-1851398067) + operands[0].GetText();
        }
        else if (kind == NodeKind.Text)
        {
            text = ResourceStrings.GetString(-1851398019) + TextFormat.EscapeChars(operands[0].GetText());
        }
        else if (kind == NodeKind.Text)
        {
            text = ResourceStrings.GetString(-1851398117) + operands[0].GetText();
        }
        else if (kind == NodeKind.Size)
        {
            text = ResourceStrings.GetString(-1851398122) + operands[0].GetText();
        }
        else if (kind == NodeKind.Character)
        {
            text = ResourceStrings.GetString(-1851398081) + TextFormat.EscapeChars(operands[0].GetText());
        }
        else if (kind == NodeKind.Variable)
        {
            // Byte width selects one size word, every other width the other.
            text = (width == Cardinality.Byte ? ResourceStrings.GetString(-1851401828) : ResourceStrings.GetString(-1851401847)) +
                ResourceStrings.GetString(-1851398112) +
                operands[0].GetText();
        }
        else
        {
            // This branch reads no operand, so it also serves instructions built without operands.
            text = (width == Cardinality.Byte ? ResourceStrings.GetString(-1851401828) : ResourceStrings.GetString(-1851401847)) +
                ' ' +
                (qualifier == Mode.Value ? ResourceStrings.GetString(-1851397949) : ResourceStrings.GetString(-1851397929)) +
                ResourceStrings.GetString(-1851397891);
        }

        return text;
    }

    // Kinds of instruction
    public enum NodeKind
    {
        Number,
        Character,
        Text,
        Variable,
        Call,
        Address,
        Computed,
        UnaryOperator,
        BinaryOperator,
        Conditional,
        Register,
        Size
    }

    // Qualifiers: a value, or an address that is read or written through
    public enum Mode
    {
        Value,
        Address,
        Variable
    }

    // Widths; their values line up with SymbolEntry.SymbolKind and Definition.Width
    public enum Cardinality
    {
        Byte,
        Word
    }

    // Position of a unary operator relative to its operand
    public enum Fixity
    {
        Prefix,
        Postfix
    }
}
