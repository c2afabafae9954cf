/*
 * Compiles one binary operator node into lines of target code and pushes a node standing for its
 * result back onto the operand stack. CompileBinary pops the right and then the left operand,
 * looks the operator text up in a table built once from BinaryOperatorTextIds, and switches on the
 * index it finds. Most arms first try to fold two constants into a Number. If that fails they
 * check the operand kinds and then emit code through shared helpers that choose byte or word
 * registers and instruction texts from ResourceStrings ids. Every handled case pushes exactly one
 * entry: a folded value, a symbolic Address, a Computed result, or null for a discarded assignment
 * or a branch comparison. A stack whose size is unchanged at the end is reported as
 * InvalidOperand.
 */
using System.Collections.Generic;
using Cardinality = Instruction.Cardinality;
using ErrorCode = FatalError.ErrorCode;
using Mode = Instruction.Mode;
using NodeKind = Instruction.NodeKind;

internal sealed partial class Compiler
{
    // Resource ids of the operator texts; the position in this table is the operator index.
    private static readonly int[] BinaryOperatorTextIds =
    {
        -1851401569, -1851401497, -1851404567, -1851400503, -1851400511, -1851404575, -1851404648, -1851404649,
        -1851404657, -1851404666, -1851404610, -1851404619, -1851404628, -1851401585, -1851404453, -1851404461,
        -1851404469, -1851404478, -1851401771, -1851404423, -1851404432, -1851404433, -1851404442, -1851404515,
        -1851404524, -1851404542, -1851404488, -1851404489, -1851404498
    };

    /// <summary>
    /// Operand kinds accepted by multiplication, division, remainder, shifts and the bitwise and
    /// logical operators. Character, Address and Text are rejected there.
    /// </summary>
    private static readonly NodeKind[] MathKinds =
    {
        NodeKind.Variable, NodeKind.Number, NodeKind.Call, NodeKind.Computed
    };

    /// <summary>
    /// Holds every node kind this file handles. Only addition and subtraction check against it, so
    /// they are the only non-assignment operators whose emitted code may take a Text operand.
    /// </summary>
    private static readonly NodeKind[] ValueKinds =
    {
        NodeKind.Variable, NodeKind.Number, NodeKind.Character, NodeKind.Call, NodeKind.Address, NodeKind.Text, NodeKind.Computed
    };

    /// <summary>
    /// Used by the four ordering operators. It is ValueKinds without Address and Text, so a
    /// Character can be ordered against a variable but a label cannot.
    /// </summary>
    private static readonly NodeKind[] ComparableKinds =
    {
        NodeKind.Variable, NodeKind.Number, NodeKind.Character, NodeKind.Call, NodeKind.Computed
    };

    /// <summary>
    /// Used by equal and not equal. It is ComparableKinds plus Address, so a label can be tested
    /// for equality; Text is still left out, so comparing with a string literal pushes nothing.
    /// </summary>
    private static readonly NodeKind[] EqualityKinds =
    {
        NodeKind.Variable, NodeKind.Number, NodeKind.Character, NodeKind.Call, NodeKind.Computed, NodeKind.Address
    };

    /// <summary>
    /// The right-operand kinds that a byte store through a computed address writes as a literal
    /// operand on a single line, with no register load. This happens only when the assignment's
    /// value is discarded.
    /// </summary>
    private static readonly NodeKind[] ImmediateKinds =
    {
        NodeKind.Number, NodeKind.Character, NodeKind.Text, NodeKind.Address
    };

    /// <summary>
    /// Filled by BinaryOperators on first use and null before that. It maps each operator text to
    /// its position in BinaryOperatorTextIds, which is also the case label in CompileBinary.
    /// </summary>
    private static Dictionary<string, int> binaryOperators;

    /// <summary>
    /// Each of the four register names is read from ResourceStrings on every access rather than
    /// stored. In most byte/byte and word/word paths the left value goes into the first register
    /// and the right into the Second one. Division, remainder and the swapped comparisons reverse
    /// this.
    /// </summary>
    private static string ByteRegister
    {
        get { return ResourceStrings.GetString(-1851402812); }
    }

    private static string SecondByteRegister
    {
        get { return ResourceStrings.GetString(-1851404507); }
    }

    private static string WordRegister
    {
        get { return ResourceStrings.GetString(-1851402803); }
    }

    private static string SecondWordRegister
    {
        get { return ResourceStrings.GetString(-1851405245); }
    }

    /// <summary>
    /// Here op carries the operator token. topLevel with valueUsed decides whether the result is
    /// discarded, and topLevel with asBranch turns a comparison into a branch test whose condition
    /// text comes back in branchCondition. errorToken is where ExpressionWithoutEffect is reported.
    /// The returned list is empty when the operands were folded into a constant.
    /// </summary>
    private List<string> CompileBinary(Instruction op, bool topLevel, bool valueUsed, Stack<Instruction> operands, bool asBranch, out string branchCondition, Token errorToken)
    {
        // Stays null on every path except a comparison emitted as a branch. A folded constant
        // comparison leaves it null even when a branch was asked for.
        branchCondition = null;
        // Both operands must already be on the stack. The right operand was pushed last, so it
        // comes off first.
        if (operands.Count < 2)
        {
            new FatalError(ErrorCode.MissingOperand, op.FirstOperand());
        }
        Instruction right = operands.Pop();
        Instruction left = operands.Pop();
        List<string> lines = new List<string>();
        // This is the stack size after both pops. Each handled case pushes exactly one entry, so
        // an equal count at the end means no arm accepted the operands.
        int depth = operands.Count;

        // A statement-level expression whose value is discarded. Non-assignment operators report
        // ExpressionWithoutEffect, while assignments still emit code and push null instead of a
        // result.
        bool resultUnused = topLevel && !valueUsed;
        // Branch form applies only at statement level. A comparison nested inside a larger
        // expression always yields a Byte 0/1 result, even when asBranch is set.
        bool branch = topLevel && asBranch;
        // A null or unknown text matches no case, so nothing is pushed and the method ends with
        // InvalidOperand.
        string text = op.FirstOperand().GetText();
        int index;
        // The table maps each text to 0 through 28, the same numbers as the case labels below. A
        // text the table lacks leaves the stack untouched.
        if (text != null && BinaryOperators().TryGetValue(text, out index))
        {
            int value;
            Cardinality width;
            string name;
            // The non-assignment arms keep one order: reject a discarded result, fold constants,
            // check operand kinds, emit code. A failed kind check breaks without pushing, and the
            // depth test after the switch turns that into InvalidOperand.
            switch (index)
            {
                case 0: // multiplication
                    // The discarded-result test comes before folding, so a statement that is just
                    // two constants multiplied is still reported rather than folded away.
                    if (resultUnused)
                    {
                        new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        break;
                    }
                    // Only two Number nodes fold. A Character operand fails the MathKinds check
                    // below and ends in InvalidOperand.
                    if (left.GetKind() == NodeKind.Number && right.GetKind() == NodeKind.Number)
                    {
                        // Folding example: 300 * 300 is 90000. If GetOperandKind gives a width
                        // other than Byte, the mask 0xFFFF leaves 24464; a Byte width would keep
                        // only the low eight bits.
                        value = left.FirstOperand().ToNumber() * right.FirstOperand().ToNumber();
                        width = GetOperandKind(value);
                        value &= WidthMask(width);
                        PushValue(operands, value.ToString(), NodeKind.Number, width);
                        break;
                    }
                    if (!IsKind(left, MathKinds) || !IsKind(right, MathKinds))
                        break;
                    // The result takes the larger of the two widths by Cardinality order. The
                    // instruction text itself is picked separately by EmitByWidth from the four
                    // byte/word pairings.
                    width = left.GetWidth() > right.GetWidth() ? left.GetWidth() : right.GetWidth();
                    // The byte/word and word/byte pairings pass the same instruction id. They
                    // differ only in which register each operand is loaded into.
                    EmitByWidth(lines, left, right, -1851404323, -1851404395, -1851404395, -1851405190);
                    // Every computed result is followed by a description line: a width-dependent
                    // prefix, the left description, the operator symbol, the right description and
                    // a closing "]".
                    lines.Add(DescribeResult(ArithmeticPrefix(width), left, -1851405070, right));
                    PushResult(operands, width);
                    break;

                case 1: // division
                    if (resultUnused)
                    {
                        new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        break;
                    }
                    if (left.GetKind() == NodeKind.Number && right.GetKind() == NodeKind.Number)
                    {
                        // The quotient is pushed unmasked; only its width comes from
                        // GetOperandKind. Integer division truncates toward zero, so -7 / 2 gives
                        // -3, and a zero divisor is reported at the divisor.
                        if (right.FirstOperand().ToNumber() == 0)
                            new FatalError(ErrorCode.DivisionByZero, right.FirstOperand());
                        value = left.FirstOperand().ToNumber() / right.FirstOperand().ToNumber();
                        PushValue(operands, value.ToString(), NodeKind.Number, GetOperandKind(value));
                        break;
                    }
                    if (!IsKind(left, MathKinds) || !IsKind(right, MathKinds))
                        break;
                    // The quotient keeps the dividend's width. A byte divided by a word is Byte,
                    // and a word divided by a byte is Word.
                    width = left.GetWidth();
                    // A byte dividend goes into ByteRegister, with the divisor in the second byte
                    // register or in WordRegister by its width. Any word dividend takes the last
                    // branch whatever the divisor's width: dividend in SecondWordRegister, divisor
                    // in WordRegister.
                    if (IsByte(left) && IsByte(right))
                    {
                        LoadOperands(lines, left, Mode.Value, ByteRegister, right, SecondByteRegister);
                        lines.Add(Resource(-1851405074));
                    }
                    else if (IsByte(left) && IsWord(right))
                    {
                        LoadOperands(lines, left, Mode.Value, ByteRegister, right, WordRegister);
                        lines.Add(Resource(-1851404975));
                    }
                    else
                    {
                        // Unlike most word paths, the left operand goes into SecondWordRegister
                        // here and the right into WordRegister.
                        LoadOperands(lines, left, Mode.Value, SecondWordRegister, right, WordRegister);
                        lines.Add(Resource(-1851404995));
                    }
                    lines.Add(DescribeResult(ArithmeticPrefix(width), left, -1851404921, right));
                    PushResult(operands, width);
                    break;

                case 2: // remainder
                    if (resultUnused)
                    {
                        new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        break;
                    }
                    if (left.GetKind() == NodeKind.Number && right.GetKind() == NodeKind.Number)
                    {
                        // The C# remainder takes the sign of the dividend, so -7 % 3 gives -1, and
                        // a zero divisor is reported at the divisor. The value is pushed unmasked.
                        if (right.FirstOperand().ToNumber() == 0)
                            new FatalError(ErrorCode.DivisionByZero, right.FirstOperand());
                        value = left.FirstOperand().ToNumber() % right.FirstOperand().ToNumber();
                        PushValue(operands, value.ToString(), NodeKind.Number, GetOperandKind(value));
                        break;
                    }
                    if (!IsKind(left, MathKinds) || !IsKind(right, MathKinds))
                        break;
                    // The remainder takes the narrower of the two widths, unlike multiplication
                    // and division. For example, a word modulo a byte gives a Byte result.
                    width = left.GetWidth() < right.GetWidth() ? left.GetWidth() : right.GetWidth();
                    // Each of the four width pairings has its own instruction id. Both
                    // word-dividend cases load the dividend into SecondWordRegister and the
                    // divisor into WordRegister.
                    if (IsByte(left) && IsByte(right))
                    {
                        LoadOperands(lines, left, Mode.Value, ByteRegister, right, SecondByteRegister);
                        lines.Add(Resource(-1851404877));
                    }
                    else if (IsByte(left) && IsWord(right))
                    {
                        LoadOperands(lines, left, Mode.Value, ByteRegister, right, WordRegister);
                        lines.Add(Resource(-1851405715));
                    }
                    else if (IsWord(left) && IsByte(right))
                    {
                        LoadOperands(lines, left, Mode.Value, SecondWordRegister, right, WordRegister);
                        lines.Add(Resource(-1851405630));
                    }
                    else if (IsWord(left) && IsWord(right))
                    {
                        LoadOperands(lines, left, Mode.Value, SecondWordRegister, right, WordRegister);
                        lines.Add(Resource(-1851405485));
                    }
                    lines.Add(DescribeResult(ArithmeticPrefix(width), left, -1851405525, right));
                    PushResult(operands, width);
                    break;

                case 3: // addition
                    if (resultUnused)
                    {
                        new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        break;
                    }
                    // IsConstant also accepts Character, so a character code plus a number folds.
                    // A character whose code is 10 plus the Number 5 gives the Number 15, masked
                    // by the width GetOperandKind chooses.
                    if (IsConstant(left) && IsConstant(right))
                    {
                        value = ConstantValue(left) + ConstantValue(right);
                        width = GetOperandKind(value);
                        value &= WidthMask(width);
                        PushValue(operands, value.ToString(), NodeKind.Number, width);
                        break;
                    }
                    // A Text or Address plus a Number stays symbolic as a Word Address whose
                    // text is the label followed by "+n". For example, "buf" and 3 give "buf+3".
                    if ((left.GetKind() == NodeKind.Text || left.GetKind() == NodeKind.Address) && right.GetKind() == NodeKind.Number)
                    {
                        // The number is appended exactly as ToNumber returns it, so "buf" and -3
                        // give "buf+-3".
                        PushValue(operands, SymbolText(left) + "+" + right.FirstOperand().ToNumber(), NodeKind.Address, Cardinality.Word);
                        break;
                    }
                    // This is the mirrored form with the number on the left. The label is still
                    // written first, so 3 and "buf" also give "buf+3". Two labels, or a label and
                    // a Character, are not folded and fall through to emitted code.
                    if (left.GetKind() == NodeKind.Number && (right.GetKind() == NodeKind.Text || right.GetKind() == NodeKind.Address))
                    {
                        PushValue(operands, SymbolText(right) + "+" + left.FirstOperand().ToNumber(), NodeKind.Address, Cardinality.Word);
                        break;
                    }
                    // ValueKinds admits Text and Address, so a label combined with a
                    // non-constant is computed in emitted code.
                    if (!IsKind(left, ValueKinds) || !IsKind(right, ValueKinds))
                        break;
                    // EmitBinaryArithmetic has just two instruction forms: both operands byte, or
                    // any pairing with a word, where both are loaded into word registers.
                    EmitBinaryArithmetic(lines, operands, left, right, -1851405529, -1851405359, -1851405375);
                    break;

                case 4: // subtraction
                    if (resultUnused)
                    {
                        new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        break;
                    }
                    // Folding example: 3 - 5 is -2. Under a Word mask this becomes 65534, and
                    // under a Byte mask 254.
                    if (IsConstant(left) && IsConstant(right))
                    {
                        value = ConstantValue(left) - ConstantValue(right);
                        width = GetOperandKind(value);
                        value &= WidthMask(width);
                        PushValue(operands, value.ToString(), NodeKind.Number, width);
                        break;
                    }
                    // Subtraction has no symbolic label form, so a label minus a number is
                    // computed in emitted code rather than turned into "label-n".
                    if (!IsKind(left, ValueKinds) || !IsKind(right, ValueKinds))
                        break;
                    EmitBinaryArithmetic(lines, operands, left, right, -1851405315, -1851405335, -1851405412);
                    break;

                case 5: // shift left
                    if (resultUnused)
                    {
                        new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        break;
                    }
                    if (left.GetKind() == NodeKind.Number && right.GetKind() == NodeKind.Number)
                    {
                        // A C# int shift uses only the low five bits of the count, so 1 << 33
                        // folds to 2, the same as 1 << 1.
                        value = left.FirstOperand().ToNumber() << right.FirstOperand().ToNumber();
                        width = GetOperandKind(value);
                        value &= WidthMask(width);
                        PushValue(operands, value.ToString(), NodeKind.Number, width);
                        break;
                    }
                    if (!IsKind(left, MathKinds) || !IsKind(right, MathKinds))
                        break;
                    EmitByWidth(lines, left, right, -1851405432, -1851406256, -1851406317, -1851406292);
                    // A shift result keeps the left operand's width whatever the width of the
                    // shift count.
                    lines.Add(DescribeResult(ArithmeticPrefix(left.GetWidth()), left, -1851406096, right));
                    PushResult(operands, left.GetWidth());
                    break;

                case 6: // shift right
                    if (resultUnused)
                    {
                        new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        break;
                    }
                    if (left.GetKind() == NodeKind.Number && right.GetKind() == NodeKind.Number)
                    {
                        // The C# right shift of a negative int keeps the sign, so -8 >> 1 is -4
                        // before the width mask is applied.
                        value = left.FirstOperand().ToNumber() >> right.FirstOperand().ToNumber();
                        width = GetOperandKind(value);
                        value &= WidthMask(width);
                        PushValue(operands, value.ToString(), NodeKind.Number, width);
                        break;
                    }
                    if (!IsKind(left, MathKinds) || !IsKind(right, MathKinds))
                        break;
                    EmitByWidth(lines, left, right, -1851406109, -1851406165, -1851405962, -1851406073);
                    lines.Add(DescribeResult(ArithmeticPrefix(left.GetWidth()), left, -1851405877, right));
                    PushResult(operands, left.GetWidth());
                    break;

                case 7: // less than
                    if (resultUnused)
                    {
                        new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        break;
                    }
                    if (IsConstant(left) && IsConstant(right))
                    {
                        // A folded comparison is always a Byte Number, 1 for true and 0 for false.
                        // A Character side takes part through its character code.
                        PushValue(operands, (ConstantValue(left) < ConstantValue(right) ? 1 : 0).ToString(), NodeKind.Number, Cardinality.Byte);
                        break;
                    }
                    // ComparableKinds excludes Address and Text, so ordering against a label
                    // pushes nothing.
                    if (!IsKind(left, ComparableKinds) || !IsKind(right, ComparableKinds))
                        break;
                    // Less than and greater than pass the same instruction and condition ids and
                    // differ only in swapped, so a > b is emitted as b < a with the registers
                    // exchanged. Less than or equal and greater than or equal pair up the same
                    // way, with the former swapped.
                    branchCondition = EmitComparison(lines, operands, left, right, false, branch, -1851405882, -1851405851, -1851400473, -1851406772);
                    break;

                case 8: // less than or equal
                    if (resultUnused)
                    {
                        new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        break;
                    }
                    if (IsConstant(left) && IsConstant(right))
                    {
                        PushValue(operands, (ConstantValue(left) <= ConstantValue(right) ? 1 : 0).ToString(), NodeKind.Number, Cardinality.Byte);
                        break;
                    }
                    if (!IsKind(left, ComparableKinds) || !IsKind(right, ComparableKinds))
                        break;
                    branchCondition = EmitComparison(lines, operands, left, right, true, branch, -1851406728, -1851406746, -1851400472, -1851406848);
                    break;

                case 9: // greater than
                    if (resultUnused)
                    {
                        new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        break;
                    }
                    if (IsConstant(left) && IsConstant(right))
                    {
                        PushValue(operands, (ConstantValue(left) > ConstantValue(right) ? 1 : 0).ToString(), NodeKind.Number, Cardinality.Byte);
                        break;
                    }
                    if (!IsKind(left, ComparableKinds) || !IsKind(right, ComparableKinds))
                        break;
                    branchCondition = EmitComparison(lines, operands, left, right, true, branch, -1851405882, -1851405851, -1851400473, -1851406797);
                    break;

                case 10: // greater than or equal
                    if (resultUnused)
                    {
                        new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        break;
                    }
                    if (IsConstant(left) && IsConstant(right))
                    {
                        PushValue(operands, (ConstantValue(left) >= ConstantValue(right) ? 1 : 0).ToString(), NodeKind.Number, Cardinality.Byte);
                        break;
                    }
                    if (!IsKind(left, ComparableKinds) || !IsKind(right, ComparableKinds))
                        break;
                    branchCondition = EmitComparison(lines, operands, left, right, false, branch, -1851406728, -1851406746, -1851400472, -1851406801);
                    break;

                case 11: // equal
                    if (resultUnused)
                    {
                        new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        break;
                    }
                    if (IsConstant(left) && IsConstant(right))
                    {
                        PushValue(operands, (ConstantValue(left) == ConstantValue(right) ? 1 : 0).ToString(), NodeKind.Number, Cardinality.Byte);
                        break;
                    }
                    if (!IsKind(left, EqualityKinds) || !IsKind(right, EqualityKinds))
                        break;
                    // Equality is symmetric, so it is never swapped. Because EqualityKinds admits
                    // Address, a variable can be compared with a label here.
                    branchCondition = EmitComparison(lines, operands, left, right, false, branch, -1851406630, -1851406600, -1851400464, -1851406702);
                    break;

                case 12: // not equal
                    if (resultUnused)
                    {
                        new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        break;
                    }
                    if (IsConstant(left) && IsConstant(right))
                    {
                        PushValue(operands, (ConstantValue(left) != ConstantValue(right) ? 1 : 0).ToString(), NodeKind.Number, Cardinality.Byte);
                        break;
                    }
                    if (!IsKind(left, EqualityKinds) || !IsKind(right, EqualityKinds))
                        break;
                    branchCondition = EmitComparison(lines, operands, left, right, false, branch, -1851406707, -1851406680, -1851400455, -1851406525);
                    break;

                case 13: // bitwise and
                    if (resultUnused)
                    {
                        new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        break;
                    }
                    // The bitwise folds are not masked, so -1 & 255 gives 255 but -1 | 0 stays -1.
                    // GetOperandKind still picks the width.
                    if (left.GetKind() == NodeKind.Number && right.GetKind() == NodeKind.Number)
                    {
                        value = left.FirstOperand().ToNumber() & right.FirstOperand().ToNumber();
                        PushValue(operands, value.ToString(), NodeKind.Number, GetOperandKind(value));
                        break;
                    }
                    if (!IsKind(left, MathKinds) || !IsKind(right, MathKinds))
                        break;
                    EmitBinaryArithmetic(lines, operands, left, right, -1851406466, -1851406486, -1851406588);
                    break;

                case 14: // bitwise exclusive or
                    if (resultUnused)
                    {
                        new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        break;
                    }
                    if (left.GetKind() == NodeKind.Number && right.GetKind() == NodeKind.Number)
                    {
                        value = left.FirstOperand().ToNumber() ^ right.FirstOperand().ToNumber();
                        PushValue(operands, value.ToString(), NodeKind.Number, GetOperandKind(value));
                        break;
                    }
                    if (!IsKind(left, MathKinds) || !IsKind(right, MathKinds))
                        break;
                    EmitBinaryArithmetic(lines, operands, left, right, -1851406544, -1851406548, -1851406338);
                    break;

                case 15: // bitwise or
                    if (resultUnused)
                    {
                        new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        break;
                    }
                    if (left.GetKind() == NodeKind.Number && right.GetKind() == NodeKind.Number)
                    {
                        value = left.FirstOperand().ToNumber() | right.FirstOperand().ToNumber();
                        PushValue(operands, value.ToString(), NodeKind.Number, GetOperandKind(value));
                        break;
                    }
                    if (!IsKind(left, MathKinds) || !IsKind(right, MathKinds))
                        break;
                    EmitBinaryArithmetic(lines, operands, left, right, -1851406358, -1851406361, -1851406588);
                    break;

                case 16: // logical and
                    if (resultUnused)
                    {
                        new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        break;
                    }
                    if (left.GetKind() == NodeKind.Number && right.GetKind() == NodeKind.Number)
                    {
                        // Any nonzero value counts as true. 5 and 2 fold to 1, and a zero on
                        // either side folds to 0; the result is always Byte.
                        value = left.FirstOperand().ToNumber() == 0 || right.FirstOperand().ToNumber() == 0 ? 0 : 1;
                        PushValue(operands, value.ToString(), NodeKind.Number, Cardinality.Byte);
                        break;
                    }
                    if (!IsKind(left, MathKinds) || !IsKind(right, MathKinds))
                        break;
                    // Both mixed-width pairings share one instruction id. The word/byte case uses
                    // the seven-argument LoadOperands, loading the right operand into ByteRegister
                    // while naming SecondByteRegister as the register it holds.
                    if (IsByte(left) && IsByte(right))
                    {
                        LoadOperands(lines, left, Mode.Value, ByteRegister, right, SecondByteRegister);
                        lines.Add(Resource(-1851406413));
                    }
                    else if (IsByte(left) && IsWord(right))
                    {
                        LoadOperands(lines, left, Mode.Value, ByteRegister, right, WordRegister);
                        lines.Add(Resource(-1851407294));
                    }
                    else if (IsWord(left) && IsByte(right))
                    {
                        LoadOperands(lines, left, Mode.Value, WordRegister, right, ByteRegister, SecondByteRegister);
                        lines.Add(Resource(-1851407294));
                    }
                    else
                    {
                        LoadOperands(lines, left, Mode.Value, WordRegister, right, SecondWordRegister);
                        lines.Add(Resource(-1851407343));
                    }
                    // The logical operators always describe and push a Byte result, using the same
                    // prefix id as byte comparisons and byte assignments.
                    lines.Add(DescribeResult(Resource(-1851405899), left, -1851406588, right));
                    PushResult(operands, Cardinality.Byte);
                    break;

                case 17: // logical or
                    if (resultUnused)
                    {
                        new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        break;
                    }
                    if (left.GetKind() == NodeKind.Number && right.GetKind() == NodeKind.Number)
                    {
                        value = left.FirstOperand().ToNumber() == 0 && right.FirstOperand().ToNumber() == 0 ? 0 : 1;
                        PushValue(operands, value.ToString(), NodeKind.Number, Cardinality.Byte);
                        break;
                    }
                    if (!IsKind(left, MathKinds) || !IsKind(right, MathKinds))
                        break;
                    // Logical or reuses EmitByWidth, passing one shared id for both mixed-width
                    // pairings.
                    EmitByWidth(lines, left, right, -1851407143, -1851407163, -1851407163, -1851407132);
                    lines.Add(DescribeResult(Resource(-1851405899), left, -1851406588, right));
                    PushResult(operands, Cardinality.Byte);
                    break;

                case 18: // assignment
                    // Assignment has no up-front discarded-result check and no kind check on the
                    // right operand. For a Variable target, the right value is loaded by
                    // EmitTerminal into the register that matches the target's width.
                    if (left.GetKind() == NodeKind.Variable)
                    {
                        name = VariableLabel(left);
                        if (IsByte(left))
                        {
                            lines.AddRange(EmitTerminal(right, Mode.Value, ByteRegister, string.Empty));
                            // The store line is an opening text, the variable label and a closing
                            // text chosen by width. The closing ids match the ones StoreToVariable
                            // uses for byte and word targets.
                            lines.Add(string.Concat(Resource(-1851407177), name, Resource(-1851407188)));
                            // When the result is discarded, FinishAssignment pushes null. That
                            // satisfies the depth check without adding a description line.
                            FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851407014, right, Cardinality.Byte);
                        }
                        else
                        {
                            lines.AddRange(EmitTerminal(right, Mode.Value, WordRegister, string.Empty));
                            lines.Add(string.Concat(Resource(-1851407177), name, Resource(-1851403566)));
                            FinishAssignment(lines, operands, resultUnused, -1851407018, left, -1851407014, right, Cardinality.Word);
                        }
                        break;
                    }
                    // Any other target must be a Computed node in Address mode. Anything else
                    // pushes nothing and ends in InvalidOperand.
                    if (!IsStoredAddress(left))
                        break;
                    if (IsByte(left))
                    {
                        // The literal path needs both an immediate kind and a discarded result. A
                        // used result, or a Variable or Computed right operand, goes through
                        // LoadOperands instead.
                        if (IsKind(right, ImmediateKinds) && resultUnused)
                        {
                            Token token = right.FirstOperand();
                            string operand;
                            if (right.GetKind() == NodeKind.Number)
                            {
                                value = token.ToNumber();
                                // Number, Text and Address operands get the suffix id
                                // -1851406995, while a character code is written bare.
                                operand = value.ToString() + Resource(-1851406995);
                            }
                            else if (right.GetKind() == NodeKind.Character)
                            {
                                // A character is written as its numeric code with no suffix. For
                                // example, a code of 10 becomes the operand text "10".
                                value = token.ToCharCode();
                                operand = value.ToString();
                            }
                            else if (right.GetKind() == NodeKind.Text)
                            {
                                // A Text node is resolved through the string pool; an Address keeps
                                // its own text with just a "_" prefix.
                                operand = string.Concat(Resource(-1851400595), stringPool.Intern(token.GetText()), Resource(-1851406995));
                            }
                            else
                            {
                                operand = "_" + token.GetText() + Resource(-1851406995);
                            }
                            lines.Add(Resource(-1851407074) + operand);
                        }
                        else
                        {
                            // The target address is loaded in Address mode into WordRegister and
                            // the value into ByteRegister.
                            LoadOperands(lines, left, Mode.Address, WordRegister, right, ByteRegister);
                            lines.Add(Resource(-1851407068));
                        }
                        FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851407014, right, Cardinality.Byte);
                        break;
                    }
                    // A word store through an address always goes through registers, even for an
                    // immediate right operand: address in WordRegister, value in
                    // SecondWordRegister.
                    LoadOperands(lines, left, Mode.Address, WordRegister, right, SecondWordRegister);
                    lines.Add(Resource(-1851406892));
                    FinishAssignment(lines, operands, resultUnused, -1851406869, left, -1851407014, right, Cardinality.Word);
                    break;

                case 19:
                    // Cases 19 to 28 follow the assignment layout. A Variable target is updated by
                    // label, a stored address is loaded in Address mode into WordRegister, and
                    // any other target pushes nothing.
                    if (left.GetKind() == NodeKind.Variable)
                    {
                        // Each compound arm for a Variable target calls StoreToVariable, which
                        // emits the right value into a register and then one line naming the
                        // variable twice, so that line both reads and writes it.
                        name = VariableLabel(left);
                        if (IsByte(left) && IsByte(right))
                        {
                            StoreToVariable(lines, right, SecondByteRegister, name, -1851406974, -1851406915, -1851407188);
                            FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851407748, right, Cardinality.Byte);
                        }
                        else if (IsByte(left) && IsWord(right))
                        {
                            // A byte target with a word right operand loads the operand into
                            // WordRegister. A word target with a byte right operand uses
                            // ByteRegister. Equal widths use the Second register of that width.
                            StoreToVariable(lines, right, WordRegister, name, -1851406974, -1851407761, -1851407188);
                            FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851407748, right, Cardinality.Byte);
                        }
                        else if (IsWord(left) && IsByte(right))
                        {
                            StoreToVariable(lines, right, ByteRegister, name, -1851407655, -1851407669, -1851403566);
                            FinishAssignment(lines, operands, resultUnused, -1851407018, left, -1851407748, right, Cardinality.Word);
                        }
                        else
                        {
                            StoreToVariable(lines, right, SecondWordRegister, name, -1851407655, -1851407731, -1851403566);
                            FinishAssignment(lines, operands, resultUnused, -1851407018, left, -1851407748, right, Cardinality.Word);
                        }
                        break;
                    }
                    if (!IsStoredAddress(left))
                        break;
                    if (IsByte(left) && IsByte(right))
                    {
                        // Here the target address is loaded in Address mode into WordRegister and
                        // the right value into the Second register of its own width. One
                        // instruction id is chosen for each width pairing.
                        LoadOperands(lines, left, Mode.Address, WordRegister, right, SecondByteRegister);
                        lines.Add(Resource(-1851407494));
                        FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851407748, right, Cardinality.Byte);
                    }
                    else if (IsByte(left) && IsWord(right))
                    {
                        LoadOperands(lines, left, Mode.Address, WordRegister, right, SecondWordRegister);
                        lines.Add(Resource(-1851407565));
                        FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851407748, right, Cardinality.Byte);
                    }
                    else if (IsWord(left) && IsByte(right))
                    {
                        LoadOperands(lines, left, Mode.Address, WordRegister, right, SecondByteRegister);
                        lines.Add(Resource(-1851407463));
                        // A word target written through an address uses description prefix
                        // -1851408355. Word Variable targets in this arm use -1851407018.
                        FinishAssignment(lines, operands, resultUnused, -1851408355, left, -1851407748, right, Cardinality.Word);
                    }
                    else
                    {
                        LoadOperands(lines, left, Mode.Address, WordRegister, right, SecondWordRegister);
                        lines.Add(Resource(-1851408332));
                        FinishAssignment(lines, operands, resultUnused, -1851408355, left, -1851407748, right, Cardinality.Word);
                    }
                    break;

                case 20:
                    if (left.GetKind() == NodeKind.Variable)
                    {
                        name = VariableLabel(left);
                        if (IsByte(left) && IsByte(right))
                        {
                            StoreToVariable(lines, right, SecondByteRegister, name, -1851406974, -1851408221, -1851407188);
                            FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851408015, right, Cardinality.Byte);
                        }
                        else if (IsByte(left) && IsWord(right))
                        {
                            // This arm has three branches. A word target ignores the right
                            // operand's width, so word/byte and word/word both load into
                            // SecondWordRegister with the same instruction id.
                            StoreToVariable(lines, right, SecondWordRegister, name, -1851407655, -1851408020, -1851407188);
                            FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851408015, right, Cardinality.Byte);
                        }
                        else
                        {
                            StoreToVariable(lines, right, SecondWordRegister, name, -1851407655, -1851408086, -1851407876);
                            FinishAssignment(lines, operands, resultUnused, -1851408355, left, -1851408015, right, Cardinality.Word);
                        }
                        break;
                    }
                    if (!IsStoredAddress(left))
                        break;
                    if (IsByte(left) && IsByte(right))
                    {
                        LoadOperands(lines, left, Mode.Address, WordRegister, right, SecondByteRegister);
                        lines.Add(Resource(-1851407895));
                        FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851408015, right, Cardinality.Byte);
                    }
                    else if (IsByte(left) && IsWord(right))
                    {
                        LoadOperands(lines, left, Mode.Address, WordRegister, right, SecondWordRegister);
                        lines.Add(Resource(-1851407958));
                        FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851408015, right, Cardinality.Byte);
                    }
                    else
                    {
                        LoadOperands(lines, left, Mode.Address, WordRegister, right, SecondWordRegister);
                        lines.Add(Resource(-1851392500));
                        FinishAssignment(lines, operands, resultUnused, -1851408355, left, -1851408015, right, Cardinality.Word);
                    }
                    break;

                case 21:
                    if (left.GetKind() == NodeKind.Variable)
                    {
                        name = VariableLabel(left);
                        if (IsByte(left) && IsByte(right))
                        {
                            StoreToVariable(lines, right, SecondByteRegister, name, -1851406974, -1851392369, -1851407188);
                            FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851392350, right, Cardinality.Byte);
                        }
                        else if (IsByte(left) && IsWord(right))
                        {
                            StoreToVariable(lines, right, SecondWordRegister, name, -1851407655, -1851392163, -1851407188);
                            FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851392350, right, Cardinality.Byte);
                        }
                        else
                        {
                            // As in the previous arm, any word target is handled by this one
                            // branch whatever the right operand's width.
                            StoreToVariable(lines, right, SecondWordRegister, name, -1851407655, -1851392225, -1851403566);
                            FinishAssignment(lines, operands, resultUnused, -1851407018, left, -1851392350, right, Cardinality.Word);
                        }
                        break;
                    }
                    if (!IsStoredAddress(left))
                        break;
                    if (IsByte(left) && IsByte(right))
                    {
                        LoadOperands(lines, left, Mode.Address, WordRegister, right, SecondByteRegister);
                        lines.Add(Resource(-1851392209));
                        FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851392350, right, Cardinality.Byte);
                    }
                    else if (IsByte(left) && IsWord(right))
                    {
                        LoadOperands(lines, left, Mode.Address, WordRegister, right, SecondWordRegister);
                        lines.Add(Resource(-1851392003));
                        FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851392350, right, Cardinality.Byte);
                    }
                    else
                    {
                        LoadOperands(lines, left, Mode.Address, WordRegister, right, SecondWordRegister);
                        lines.Add(Resource(-1851392949));
                        FinishAssignment(lines, operands, resultUnused, -1851408355, left, -1851392350, right, Cardinality.Word);
                    }
                    break;

                case 22:
                    CompileCompoundAssignment(lines, operands, left, right, resultUnused, -1851392810, -1851392780, -1851392775,
                        ByteRegister, -1851392867, -1851392838, -1851392838);
                    break;

                case 23:
                    CompileCompoundAssignment(lines, operands, left, right, resultUnused, -1851392739, -1851392707, -1851392766,
                        SecondByteRegister, -1851392551, -1851392519, -1851392519);
                    break;

                case 24:
                    if (left.GetKind() == NodeKind.Variable)
                    {
                        name = VariableLabel(left);
                        if (IsByte(left) && IsByte(right))
                        {
                            StoreToVariable(lines, right, SecondByteRegister, name, -1851406974, -1851393449, -1851407188);
                            FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851393520, right, Cardinality.Byte);
                        }
                        else if (IsByte(left) && IsWord(right))
                        {
                            StoreToVariable(lines, right, WordRegister, name, -1851406974, -1851393534, -1851407188);
                            FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851393520, right, Cardinality.Byte);
                        }
                        else if (IsWord(left) && IsByte(right))
                        {
                            StoreToVariable(lines, right, ByteRegister, name, -1851407655, -1851393338, -1851403566);
                            FinishAssignment(lines, operands, resultUnused, -1851407018, left, -1851393520, right, Cardinality.Word);
                        }
                        else
                        {
                            StoreToVariable(lines, right, SecondWordRegister, name, -1851407655, -1851393393, -1851403566);
                            FinishAssignment(lines, operands, resultUnused, -1851407018, left, -1851393520, right, Cardinality.Word);
                        }
                        break;
                    }
                    if (!IsStoredAddress(left))
                        break;
                    if (IsByte(left) && IsByte(right))
                    {
                        LoadOperands(lines, left, Mode.Address, WordRegister, right, SecondByteRegister);
                        lines.Add(Resource(-1851393196));
                        FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851393520, right, Cardinality.Byte);
                    }
                    else if (IsByte(left) && IsWord(right))
                    {
                        LoadOperands(lines, left, Mode.Address, WordRegister, right, SecondWordRegister);
                        lines.Add(Resource(-1851393273));
                        FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851393520, right, Cardinality.Byte);
                    }
                    else if (IsWord(left) && IsByte(right))
                    {
                        // A word target with a byte right operand uses the seven-argument
                        // LoadOperands. The right value goes into ByteRegister while
                        // SecondByteRegister is named as the register it holds.
                        LoadOperands(lines, left, Mode.Address, WordRegister, right, ByteRegister, SecondByteRegister);
                        lines.Add(Resource(-1851393035));
                        FinishAssignment(lines, operands, resultUnused, -1851408355, left, -1851393520, right, Cardinality.Word);
                    }
                    else
                    {
                        LoadOperands(lines, left, Mode.Address, WordRegister, right, SecondWordRegister);
                        lines.Add(Resource(-1851393976));
                        FinishAssignment(lines, operands, resultUnused, -1851408355, left, -1851393520, right, Cardinality.Word);
                    }
                    break;

                case 25:
                    if (left.GetKind() == NodeKind.Variable)
                    {
                        name = VariableLabel(left);
                        if (IsByte(left) && IsByte(right))
                        {
                            StoreToVariable(lines, right, SecondByteRegister, name, -1851406974, -1851394010, -1851407188);
                            FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851393817, right, Cardinality.Byte);
                        }
                        else if (IsByte(left) && IsWord(right))
                        {
                            StoreToVariable(lines, right, WordRegister, name, -1851406974, -1851393903, -1851407188);
                            FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851393817, right, Cardinality.Byte);
                        }
                        else if (IsWord(left) && IsByte(right))
                        {
                            StoreToVariable(lines, right, ByteRegister, name, -1851407655, -1851393707, -1851403566);
                            FinishAssignment(lines, operands, resultUnused, -1851407018, left, -1851393817, right, Cardinality.Word);
                        }
                        else
                        {
                            StoreToVariable(lines, right, SecondWordRegister, name, -1851407655, -1851393762, -1851403566);
                            FinishAssignment(lines, operands, resultUnused, -1851407018, left, -1851393817, right, Cardinality.Word);
                        }
                        break;
                    }
                    if (!IsStoredAddress(left))
                        break;
                    if (IsByte(left) && IsByte(right))
                    {
                        LoadOperands(lines, left, Mode.Address, WordRegister, right, SecondByteRegister);
                        lines.Add(Resource(-1851393573));
                        FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851393817, right, Cardinality.Byte);
                    }
                    else if (IsByte(left) && IsWord(right))
                    {
                        LoadOperands(lines, left, Mode.Address, WordRegister, right, SecondWordRegister);
                        lines.Add(Resource(-1851393642));
                        FinishAssignment(lines, operands, resultUnused, -1851405899, left, -1851393817, right, Cardinality.Byte);
                    }
                    else if (IsWord(left) && IsByte(right))
                    {
                        LoadOperands(lines, left, Mode.Address, WordRegister, right, ByteRegister, SecondByteRegister);
                        lines.Add(Resource(-1851394492));
                        FinishAssignment(lines, operands, resultUnused, -1851408355, left, -1851393817, right, Cardinality.Word);
                    }
                    else
                    {
                        LoadOperands(lines, left, Mode.Address, WordRegister, right, SecondWordRegister);
                        lines.Add(Resource(-1851394337));
                        FinishAssignment(lines, operands, resultUnused, -1851408355, left, -1851393817, right, Cardinality.Word);
                    }
                    break;

                case 26:
                    CompileCompoundAssignment(lines, operands, left, right, resultUnused, -1851394379, -1851394214, -1851392766,
                        SecondByteRegister, -1851394195, -1851394100, -1851394291);
                    break;

                case 27:
                    CompileCompoundAssignment(lines, operands, left, right, resultUnused, -1851394115, -1851394142, -1851392766,
                        SecondByteRegister, -1851394955, -1851394860, -1851395051);
                    break;

                case 28:
                    CompileCompoundAssignment(lines, operands, left, right, resultUnused, -1851394939, -1851394901, -1851392766,
                        SecondByteRegister, -1851394696, -1851394598, -1851394791);
                    break;
            }
        }

        // This also runs after the ExpressionWithoutEffect and MissingOperand reports, since those
        // paths push nothing either.
        if (depth == operands.Count)
        {
            new FatalError(ErrorCode.InvalidOperand, op.FirstOperand());
        }
        // When an operand is a variable, the list holds loads and the operation, followed by a
        // description line for each used result. Folded and symbolic results leave it empty.
        return lines;
    }

    /// <summary>
    /// The table is built on first call and then reused. Dictionary.Add throws ArgumentException on
    /// a repeated key, so every id must resolve to a distinct text.
    /// </summary>
    private static Dictionary<string, int> BinaryOperators()
    {
        if (binaryOperators == null)
        {
            Dictionary<string, int> table = new Dictionary<string, int>(BinaryOperatorTextIds.Length);
            for (int i = 0; i < BinaryOperatorTextIds.Length; i++)
            {
                table.Add(ResourceStrings.GetString(BinaryOperatorTextIds[i]), i);
            }
            binaryOperators = table;
        }
        return binaryOperators;
    }

    private static string Resource(int id)
    {
        return ResourceStrings.GetString(id);
    }

    /// <summary>
    /// Membership test of the node's kind against one of the kind arrays. A ValueSet is built from
    /// the array on each call.
    /// </summary>
    private static bool IsKind(Instruction node, NodeKind[] kinds)
    {
        return new ValueSet<NodeKind>(kinds).Contains(node.GetKind());
    }

    /// <summary>
    /// Only Number and Character fold. Address and Text stay symbolic or go to emitted code.
    /// </summary>
    private static bool IsConstant(Instruction node)
    {
        return node.GetKind() == NodeKind.Number || node.GetKind() == NodeKind.Character;
    }

    /// <summary>
    /// A Number gives its parsed value and any other node its character code, so callers must check
    /// IsConstant first.
    /// </summary>
    private static int ConstantValue(Instruction node)
    {
        return node.GetKind() == NodeKind.Number ? node.FirstOperand().ToNumber() : node.FirstOperand().ToCharCode();
    }

    /// <summary>
    /// Byte and Word are tested separately. A width that is neither satisfies neither test.
    /// </summary>
    private static bool IsByte(Instruction node)
    {
        return node.GetWidth() == Cardinality.Byte;
    }

    private static bool IsWord(Instruction node)
    {
        return node.GetWidth() == Cardinality.Word;
    }

    /// <summary>
    /// Only a Computed node in Address mode counts as an assignable address.
    /// </summary>
    private static bool IsStoredAddress(Instruction node)
    {
        return node.GetKind() == NodeKind.Computed && node.GetQualifier() == Mode.Address;
    }

    /// <summary>
    /// Any width other than Byte gets the 16-bit mask: 0x1234 masked for Byte gives 0x34, and for
    /// any other width stays 0x1234.
    /// </summary>
    private static int WidthMask(Cardinality width)
    {
        return width == Cardinality.Byte ? 0xFF : 0xFFFF;
    }

    /// <summary>
    /// Wraps the text in a single Token and pushes a node in Value mode. Folded numbers and
    /// symbolic "label+n" addresses both arrive this way.
    /// </summary>
    private static void PushValue(Stack<Instruction> operands, string text, NodeKind kind, Cardinality width)
    {
        operands.Push(new Instruction(new ValueSet<Token>(new Token[] { new Token(text) }).ToList(), kind, Mode.Value, width));
    }

    /// <summary>
    /// A Computed result carries no token, only its kind, Value mode and width. Later operators see
    /// it as a value produced by emitted code.
    /// </summary>
    private static void PushResult(Stack<Instruction> operands, Cardinality width)
    {
        operands.Push(new Instruction(NodeKind.Computed, Mode.Value, width));
    }

    /// <summary>
    /// The prefix joins three resource texts, and only the middle one depends on whether the width
    /// is Byte.
    /// </summary>
    private static string ArithmeticPrefix(Cardinality width)
    {
        return string.Concat(Resource(-1851405280), width == Cardinality.Byte ? Resource(-1851400446) : Resource(-1851400437), Resource(-1851405092));
    }

    private static string DescribeResult(string prefix, Instruction left, int symbolId, Instruction right)
    {
        // The description text is the prefix, both operand descriptions around the operator
        // symbol, and a literal "]".
        return prefix + left.Describe() + Resource(symbolId) + right.Describe() + "]";
    }

    /// <summary>
    /// For example, a string literal interned under some label L gives "_L", while an Address node
    /// gives its token text as it stands.
    /// </summary>
    private string SymbolText(Instruction node)
    {
        // A Text node becomes "_" plus its string-pool label; other nodes use their token text
        // unchanged.
        return node.GetKind() == NodeKind.Text ? "_" + stringPool.Intern(node.FirstOperand().GetText()) : node.FirstOperand().GetText();
    }

    private string VariableLabel(Instruction node)
    {
        // The label comes from variableTable, and the emitted name carries a "_" prefix.
        return "_" + variableTable.FindVariable(node.FirstOperand().GetText()).GetName();
    }

    /// <summary>
    /// This overload passes the right register twice, so the register named as held by the right
    /// operand is the one it was loaded into.
    /// </summary>
    private void LoadOperands(List<string> lines, Instruction left, Mode leftMode, string leftRegister, Instruction right, string rightRegister)
    {
        LoadOperands(lines, left, leftMode, leftRegister, right, rightRegister, rightRegister);
    }

    // A computed right operand is loaded first, so the left one must keep its register intact.
    private void LoadOperands(List<string> lines, Instruction left, Mode leftMode, string leftRegister, Instruction right, string rightRegister, string heldByRight)
    {
        // The fourth argument of EmitTerminal is the empty string for whichever operand is loaded
        // first. For the second operand it is leftRegister when left went first, or heldByRight
        // when right did.
        if (right.GetKind() != NodeKind.Computed)
        {
            lines.AddRange(EmitTerminal(left, leftMode, leftRegister, string.Empty));
            lines.AddRange(EmitTerminal(right, Mode.Value, rightRegister, leftRegister));
        }
        else
        {
            lines.AddRange(EmitTerminal(right, Mode.Value, rightRegister, string.Empty));
            lines.AddRange(EmitTerminal(left, leftMode, leftRegister, heldByRight));
        }
    }

    /// <summary>
    /// Loads the operands by their width pairing and adds the matching instruction id. The
    /// byte/word and word/byte pairings put the byte operand into ByteRegister.
    /// </summary>
    private void EmitByWidth(List<string> lines, Instruction left, Instruction right, int byteByteId, int byteWordId, int wordByteId, int wordWordId)
    {
        if (IsByte(left) && IsByte(right))
        {
            LoadOperands(lines, left, Mode.Value, ByteRegister, right, SecondByteRegister);
            lines.Add(Resource(byteByteId));
        }
        else if (IsByte(left) && IsWord(right))
        {
            LoadOperands(lines, left, Mode.Value, ByteRegister, right, WordRegister);
            lines.Add(Resource(byteWordId));
        }
        else if (IsWord(left) && IsByte(right))
        {
            LoadOperands(lines, left, Mode.Value, WordRegister, right, ByteRegister);
            lines.Add(Resource(wordByteId));
        }
        else
        {
            LoadOperands(lines, left, Mode.Value, WordRegister, right, SecondWordRegister);
            lines.Add(Resource(wordWordId));
        }
    }

    private void EmitBinaryArithmetic(List<string> lines, Stack<Instruction> operands, Instruction left, Instruction right, int byteOpId, int wordOpId, int symbolId)
    {
        // The result takes the wider of the two widths, so a byte combined with a word is pushed
        // as Word, and any word operand uses the word instruction form.
        Cardinality width = left.GetWidth() > right.GetWidth() ? left.GetWidth() : right.GetWidth();
        if (IsByte(left) && IsByte(right))
        {
            LoadOperands(lines, left, Mode.Value, ByteRegister, right, SecondByteRegister);
            lines.Add(Resource(byteOpId));
        }
        else
        {
            LoadOperands(lines, left, Mode.Value, WordRegister, right, SecondWordRegister);
            lines.Add(Resource(wordOpId));
        }
        lines.Add(DescribeResult(ArithmeticPrefix(width), left, symbolId, right));
        PushResult(operands, width);
    }

    /// <summary>
    /// This either emits a comparison that leaves a Byte result or, in branch form, a compare whose
    /// outcome the caller tests with the returned condition text. swapped exchanges the two
    /// register roles so one instruction text serves both orderings.
    /// </summary>
    private string EmitComparison(List<string> lines, Stack<Instruction> operands, Instruction left, Instruction right, bool swapped, bool branch, int byteOpId, int wordOpId, int conditionId, int symbolId)
    {
        if (IsByte(left) && IsByte(right))
        {
            // With swapped set, a <= b loads a into SecondByteRegister and b into ByteRegister, so
            // the instruction sees it as b >= a.
            LoadOperands(lines, left, Mode.Value, swapped ? SecondByteRegister : ByteRegister, right, swapped ? ByteRegister : SecondByteRegister);
            // In branch form the compare instruction is the same for every operator, differing
            // only by width. The operator affects only the condition text returned.
            lines.Add(Resource(branch ? -1851405848 : byteOpId));
        }
        else
        {
            LoadOperands(lines, left, Mode.Value, swapped ? SecondWordRegister : WordRegister, right, swapped ? WordRegister : SecondWordRegister);
            lines.Add(Resource(branch ? -1851405949 : wordOpId));
        }
        if (branch)
        {
            // The null entry keeps the stack depth consistent for the caller's check while
            // standing for no value.
            operands.Push(null);
            return Resource(conditionId);
        }
        lines.Add(DescribeResult(Resource(-1851405899), left, symbolId, right));
        PushResult(operands, Cardinality.Byte);
        return null;
    }

    /// <summary>
    /// openId, operationId and closeId frame the variable label twice, so one emitted line reads
    /// the variable, combines it with the register and stores the result back.
    /// </summary>
    private void StoreToVariable(List<string> lines, Instruction right, string register, string name, int openId, int operationId, int closeId)
    {
        lines.AddRange(EmitTerminal(right, Mode.Value, register, string.Empty));
        lines.Add(string.Concat(Resource(openId), name, Resource(operationId), name, Resource(closeId)));
    }

    /// <summary>
    /// A discarded result pushes null and adds no description. A used one adds the description line
    /// and pushes a Computed node of the target's width.
    /// </summary>
    private static void FinishAssignment(List<string> lines, Stack<Instruction> operands, bool resultUnused, int prefixId, Instruction left, int symbolId, Instruction right, Cardinality width)
    {
        if (resultUnused)
        {
            operands.Push(null);
            return;
        }
        lines.Add(DescribeResult(Resource(prefixId), left, symbolId, right));
        PushResult(operands, width);
    }

    /// <summary>
    /// Shared by the compound arms whose code depends only on the target's width. A target that is
    /// neither a Variable nor a stored address returns without pushing, which ends in
    /// InvalidOperand.
    /// </summary>
    private void CompileCompoundAssignment(List<string> lines, Stack<Instruction> operands, Instruction left, Instruction right, bool resultUnused,
        int byteStoreId, int wordStoreId, int symbolId, string byteOperandRegister, int byteOpId, int wordOpId, int wordUnusedOpId)
    {
        if (left.GetKind() == NodeKind.Variable)
        {
            string name = VariableLabel(left);
            if (IsByte(left))
            {
                StoreToVariable(lines, right, SecondByteRegister, name, -1851406974, byteStoreId, -1851407188);
                FinishAssignment(lines, operands, resultUnused, -1851405899, left, symbolId, right, Cardinality.Byte);
            }
            else
            {
                StoreToVariable(lines, right, SecondWordRegister, name, -1851407655, wordStoreId, -1851403566);
                FinishAssignment(lines, operands, resultUnused, -1851407018, left, symbolId, right, Cardinality.Word);
            }
            return;
        }
        if (!IsStoredAddress(left))
            return;
        if (IsByte(left))
        {
            LoadOperands(lines, left, Mode.Address, WordRegister, right, byteOperandRegister);
            lines.Add(Resource(byteOpId));
            FinishAssignment(lines, operands, resultUnused, -1851405899, left, symbolId, right, Cardinality.Byte);
            return;
        }
        LoadOperands(lines, left, Mode.Address, WordRegister, right, SecondWordRegister);
        // The word instruction id depends on whether the result is used. Arms that pass the same
        // id twice make this choice have no effect.
        lines.Add(Resource(resultUnused ? wordUnusedOpId : wordOpId));
        FinishAssignment(lines, operands, resultUnused, -1851408355, left, symbolId, right, Cardinality.Word);
    }
}
