/*
 * Describes a declared array or scalar value and turns it into size figures and declaration text.
 * The constructor checks the initializer against the operand and fixes the element counts in
 * lengths. Those counts come from the explicit dimensions, else the item count, else the text
 * length. GetTotalSize multiplies the operand width by those counts. GetSize and GetReservedSize
 * split that total according to the inherited optional flag. GetDeclarationLines formats any value
 * and suffix, then emits a header and body pair chosen by the operand kind.
 */
using System;
using System.Linq;

internal sealed class ArrayValue : Node
{
    private Operand operand;
    private Expression initializer;
    private Expression[] items;
    private Expression text;
    /// <summary>
    /// Element count per dimension; null means a single element, which GetTotalSize counts as one.
    /// </summary>
    private int[] lengths;
    private ByteValue location;

    public ArrayValue(
        SourceToken token, bool optional, bool required, bool hidden,
        Operand operand, Expression initializer, Expression[] dimensions, Expression[] items, Expression text,
        ByteValue location)
        : base(token, optional, required, hidden)
    {
        // A byte operand may carry only a byte value as its initializer; otherwise the error
        // is reported at the initializer's first token.
        if (initializer != null && operand.IsByte() && !initializer.IsByte())
        {
            ScriptException.ThrowAtSource(initializer.GetTokens().First(), ScriptException.ErrorCode.LiteralInitializer, new string[0]);
        }
        this.operand = operand;
        this.initializer = initializer;
        this.items = items;
        this.text = text;
        if (dimensions != null)
        {
            // Each dimension must reduce to a constant number. When no dimensions,
            // items or text are given, lengths stays null.
            this.lengths = Array.ConvertAll(dimensions, dimension => dimension.GetNumber().GetValue());
        }
        else if (items != null)
        {
            // Example: five items give lengths { 5 }.
            this.lengths = new[] { items.Length };
        }
        else if (text != null)
        {
            // The text gets one slot beyond its characters, so "abc" gives lengths { 4 }.
            this.lengths = new[] { text.GetText().Length + 1 };
        }
        this.location = location;
    }

    public Operand GetOperand()
    {
        return this.operand;
    }

    public int[] GetLengths()
    {
        return this.lengths;
    }

    public ByteValue GetLocation()
    {
        return this.location;
    }

    /// <summary>
    /// Nonzero only for optional nodes, so it is the complement of GetSize: each node's total
    /// counts in exactly one of the two.
    /// </summary>
    private int GetReservedSize()
    {
        if (!this.isOptional)
        {
            return 0;
        }
        return this.GetTotalSize();
    }

    private int GetTotalSize()
    {
        int width = this.operand.GetWidth();
        // Example: width 2 with lengths { 2, 3 } gives 2 * 6 = 12; with lengths null the count is
        // 1 and the result is just the width.
        int count = this.lengths != null ? this.lengths.Aggregate((a, b) => a * b) : 1;
        return width * count;
    }

    /// <summary>
    /// Only non-optional nodes report their size here; optional ones report zero and expose it
    /// through GetReservedSize instead.
    /// </summary>
    public override int GetSize()
    {
        if (!this.isOptional)
        {
            return this.GetTotalSize();
        }
        return 0;
    }

    public override string[] GetDeclarationLines()
    {
        var writer = new IndentedWriter();
        // One formatted piece per dimension, concatenated in order; null when no lengths were
        // fixed.
        string suffix = this.lengths != null
            ? string.Join(string.Empty, Array.ConvertAll(this.lengths, FormatLength))
            : null;
        string value = null;
        if (this.initializer != null)
        {
            // Byte operands embed the initializer directly; all others refer to it indirectly.
            value = this.initializer.FormatPart(this.operand.IsByte() ? ByteValue.DimensionFlag.Direct : ByteValue.DimensionFlag.Indirect);
        }
        else if (this.items != null)
        {
            // Each item is formatted by FormatItem, the results are joined with a separator, and
            // the join is wrapped in an outer format.
            value = string.Format(
                ResourceStrings.GetString(-1851409713),
                string.Join(ResourceStrings.GetString(-1851400604), Array.ConvertAll(this.items, this.FormatItem)));
        }
        else if (this.text != null)
        {
            value = this.text.FormatPart(ByteValue.DimensionFlag.Indirect);
        }
        // The value is computed first, but non-optional nodes emit no declaration and return null
        // rather than an empty array.
        if (!this.isOptional)
        {
            return null;
        }
        // Past the check above the node is optional, so GetReservedSize in every case below equals
        // GetTotalSize; an operand kind not listed falls through and yields the writer's lines
        // with nothing appended.
        switch (this.operand.GetKind())
        {
            case Operand.OperandKind.Byte:
                AppendDeclaration(writer,
                    IndentedWriter.FormatLine(ResourceStrings.GetString(-1851400014), new object[] { this.name }),
                    value == null
                        ? string.Format(ResourceStrings.GetString(-1851409665), this.key)
                        : string.Format(ResourceStrings.GetString(-1851409681), this.key, value));
                break;
            case Operand.OperandKind.Word:
                AppendDeclaration(writer,
                    IndentedWriter.FormatLine(ResourceStrings.GetString(-1851400030), new object[] { this.name }),
                    value == null
                        ? string.Format(ResourceStrings.GetString(-1851409775), this.key)
                        : string.Format(ResourceStrings.GetString(-1851409791), this.key, value));
                break;
            case Operand.OperandKind.Reference:
                {
                    // Reference kinds put the referenced item's name before this node's name in
                    // the header.
                    string header = IndentedWriter.FormatLine(ResourceStrings.GetString(-1851399844), new object[] { this.operand.GetReference().GetName(), this.name });
                    // A reserved size of zero, for example from a zero dimension, selects the body
                    // that takes only the key.
                    int reserved = this.GetReservedSize();
                    AppendDeclaration(writer, header,
                        reserved == 0
                            ? string.Format(ResourceStrings.GetString(-1851422695), this.key)
                            : string.Format(ResourceStrings.GetString(-1851409749), this.key, reserved));
                    break;
                }
            case Operand.OperandKind.ByteArray:
                AppendDeclaration(writer,
                    IndentedWriter.FormatLine(ResourceStrings.GetString(-1851399858), new object[] { this.name, suffix }),
                    value == null
                        ? string.Format(ResourceStrings.GetString(-1851409749), this.key, this.GetReservedSize())
                        : string.Format(ResourceStrings.GetString(-1851409584), this.key, value));
                break;
            case Operand.OperandKind.WordArray:
                AppendDeclaration(writer,
                    IndentedWriter.FormatLine(ResourceStrings.GetString(-1851399821), new object[] { this.name, suffix }),
                    value == null
                        ? string.Format(ResourceStrings.GetString(-1851409540), this.key, this.GetReservedSize() / 2)
                        : string.Format(ResourceStrings.GetString(-1851409639), this.key, value));
                break;
            case Operand.OperandKind.ReferenceArray:
                {
                    string header = IndentedWriter.FormatLine(ResourceStrings.GetString(-1851399838), new object[] { this.operand.GetReference().GetName(), this.name, suffix });
                    int reserved = this.GetReservedSize();
                    AppendDeclaration(writer, header,
                        reserved == 0
                            ? string.Format(ResourceStrings.GetString(-1851422695), this.key)
                            : string.Format(ResourceStrings.GetString(-1851409749), this.key, reserved));
                    break;
                }
        }
        return writer.GetLines();
    }

    public override string[] GetTrailingLines()
    {
        return null;
    }

    /// <summary>
    /// A node without effect returns itself as its only child; one with effect returns an empty
    /// array.
    /// </summary>
    public override Node[] GetChildren()
    {
        if (!this.HasEffect())
        {
            return new Node[] { this };
        }
        return new Node[0];
    }

    private static void AppendDeclaration(IndentedWriter writer, string header, string body)
    {
        // Every declaration is exactly two lines appended in order: the header, then the body.
        writer.AppendLines(new[] { header, body });
    }

    private static string FormatLength(int length)
    {
        // Each length is formatted on its own, so lengths { 2, 3 } produce two pieces that the
        // caller concatenates.
        return string.Format(ResourceStrings.GetString(-1851399922), length);
    }

    private string FormatItem(Expression item)
    {
        // Items of a byte array are formatted directly, all others indirectly.
        return item.FormatPart(this.operand.IsByteArray() ? ByteValue.DimensionFlag.Direct : ByteValue.DimensionFlag.Indirect);
    }
}
