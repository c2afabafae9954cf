/*
 * Evaluates one operator of a parsed expression against a stack of operand bindings. Execute pops
 * as many operands as the node's count, checks them through CheckArgTypes, and pushes exactly one
 * result. That result is a folded constant when every needed operand is constant; otherwise it is
 * a binding built from a formatted resource template of the operands' code text plus a conversion
 * kind. That kind comes from GetMaxType, GetMinType, an operand's own conversion, or a fixed kind,
 * depending on the operator. The caller pushes operands left to right before calling Execute, and
 * did_change reports whether the operator is in the assignment set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

internal sealed class OpcodeExecutor : SourceNode
{
    /// <summary>
    /// Operator kind read from the token. It selects the branch in Execute and decides the value of
    /// did_change.
    /// </summary>
    private OpcodeTable.OpCode type;
    /// <summary>
    /// Stored as given and only read back through GetPrecedence. Execute never looks at it.
    /// </summary>
    private int precedence;
    /// <summary>
    /// Operand count. It decides how many pops happen and picks the unary or binary form for And,
    /// Multiply, Minus and Plus.
    /// </summary>
    private int num_args;
    private bool is_postfix;
    /// <summary>
    /// Owning unit. MemberAccess compares its binder with the left operand's symbol and attaches
    /// the unit as a child of the node it creates.
    /// </summary>
    private SourceUnit unit;

    /// <summary>
    /// The operator kind comes from the token. count decides how many operands Execute pops, up to
    /// three. postfix is read only by Increment and Decrement, where it picks one of two templates.
    /// </summary>
    public OpcodeExecutor(SourceToken token, int level, int count, bool postfix, SourceUnit owner)
        : base(token)
    {
        type = token.GetOpCode();
        precedence = level;
        num_args = count;
        is_postfix = postfix;
        unit = owner;
    }

    /// <summary>
    /// Operators that write to their target, including plain Assign, Increment and Decrement.
    /// Membership in this list is the only thing that makes did_change true.
    /// </summary>
    static OpcodeTable.OpCode[] assignment_operators = {
            OpcodeTable.OpCode.AndAssign,
            OpcodeTable.OpCode.MultiplyAssign,
            OpcodeTable.OpCode.XorAssign,
            OpcodeTable.OpCode.Assign,
            OpcodeTable.OpCode.ShiftRightAssign,
            OpcodeTable.OpCode.ShiftLeftAssign,
            OpcodeTable.OpCode.MinusAssign,
            OpcodeTable.OpCode.Decrement,
            OpcodeTable.OpCode.ModuloAssign,
            OpcodeTable.OpCode.PlusAssign,
            OpcodeTable.OpCode.Increment,
            OpcodeTable.OpCode.DivideAssign,
            OpcodeTable.OpCode.OrAssign };

    /// <summary>
    /// Returns the level passed to the constructor, unchanged.
    /// </summary>
    public int GetPrecedence()
    {
        return precedence;
    }

    /// <summary>
    /// Precondition: the stack holds at least num_args bindings. On success it holds num_args fewer
    /// plus the one pushed result. did_change is overwritten, not combined with its earlier value.
    /// </summary>
    public void Execute(Stack<ArgumentBinding> stack, ref bool did_change)
    {
        // The count is checked before any pop, so a short stack is reported with this operator's
        // own text before any operand is removed.
        if (stack.Count < num_args)
            ScriptException.ThrowAtSource(source, ScriptException.ErrorCode.MissingOperand, new string[] { source.GetText() });

        // Pops run from the last operand back to the first. For "a - b" the stack holds a with b
        // on top, so b becomes second_operand and a becomes first_operand. Slots beyond num_args
        // stay null, which is why each branch reads only the operands its count supplies.
        ArgumentBinding third_operand = num_args == 3 ? stack.Pop() : null;
        ArgumentBinding second_operand = num_args >= 2 ? stack.Pop() : null;
        ArgumentBinding first_operand = num_args >= 1 ? stack.Pop() : null;
        Node node;

        switch (type)
        {
            case OpcodeTable.OpCode.And:
                // Unary & accepts assignable, nullable, fixed-length or symbol operands. It always
                // yields a Word binding built from the operand's rendered parts rather than its
                // code text.
                if (num_args == 1)
                {
                    CheckArgTypes(new bool[] { first_operand.IsAssignable() || first_operand.IsNullable() || first_operand.IsFixedLength() || first_operand.IsSymbolArgument() });
                    // A symbol operand that reports IsEnabled is rejected with InvalidAddressOf,
                    // even though it has just passed the type check.
                    if (first_operand.IsSymbolArgument() && first_operand.AsSymbol().IsEnabled())
                        ScriptException.ThrowAtSource(first_operand.GetSource(), ScriptException.ErrorCode.InvalidAddressOf, new string[0]);
                    stack.Push(new ArgumentBinding(
                        String.Format(ResourceStrings.GetString(-1851421678), first_operand.BuildParts().Render()),
                        ArgumentBinding.ConversionKind.Word));
                }
                else
                {
                    CheckArgTypes(new bool[] { first_operand.IsNumeric(), second_operand.IsNumeric() });
                    // Folds of &, ^ and | push the raw result without ByteValue.ValidateRange,
                    // unlike +, -, *, the shifts and ~. A non-constant result takes the wider kind
                    // through GetMaxType.
                    if (first_operand.IsConstant() && second_operand.IsConstant())
                        stack.Push(new ArgumentBinding(first_operand.GetConstant().GetValue() & second_operand.GetConstant().GetValue()));
                    else
                        stack.Push(new ArgumentBinding(
                            String.Format(ResourceStrings.GetString(-1851421534),
                                first_operand.ToCodeText(), second_operand.ToCodeText()),
                            GetMaxType(first_operand, second_operand)));
                }
                break;

            case OpcodeTable.OpCode.LogicalAnd:
                CheckArgTypes(new bool[] { first_operand.IsNumeric(), second_operand.IsNumeric() });
                // Folding treats any nonzero value as true: 5 && 3 gives 1 and 5 && 0 gives 0. A
                // non-constant result is always Byte, whatever the operands' kinds.
                if (first_operand.IsConstant() && second_operand.IsConstant())
                {
                    if (first_operand.GetConstant().GetValue() == 0 || second_operand.GetConstant().GetValue() == 0)
                        stack.Push(new ArgumentBinding(0));
                    else
                        stack.Push(new ArgumentBinding(1));
                }
                else
                    stack.Push(new ArgumentBinding(
                        String.Format(ResourceStrings.GetString(-1851421360),
                            first_operand.ToCodeText(), second_operand.ToCodeText()),
                        ArgumentBinding.ConversionKind.Byte));
                break;

            case OpcodeTable.OpCode.AndAssign:
                // Compound assignments require the target to pass IsAssignable. The result takes
                // the target's own conversion kind, never the wider of the two.
                CheckArgTypes(new bool[] { first_operand.IsAssignable(), second_operand.IsNumeric() });
                stack.Push(new ArgumentBinding(
                    String.Format(ResourceStrings.GetString(-1851421371),
                        first_operand.ToCodeText(), second_operand.ToCodeText()),
                    first_operand.GetConversion()));
                break;

            case OpcodeTable.OpCode.Multiply:
                // Unary * always yields ByteExpression. WordIndirection is the separate operator that
                // yields WordExpression.
                if (num_args == 1)
                {
                    CheckArgTypes(new bool[] { first_operand.IsNumeric() });
                    stack.Push(new ArgumentBinding(
                        String.Format(ResourceStrings.GetString(-1851421334), first_operand.ToCodeText()),
                        ArgumentBinding.ConversionKind.ByteExpression));
                }
                else
                {
                    CheckArgTypes(new bool[] { first_operand.IsNumeric(), second_operand.IsNumeric() });
                    // Constant products pass through ByteValue.ValidateRange with this node's
                    // source, so a result such as 16 * 16 = 256 is judged there before it is
                    // pushed.
                    if (first_operand.IsConstant() && second_operand.IsConstant())
                        stack.Push(new ArgumentBinding(
                            ByteValue.ValidateRange(first_operand.GetConstant().GetValue() * second_operand.GetConstant().GetValue(), source)));
                    else
                        stack.Push(new ArgumentBinding(
                            String.Format(ResourceStrings.GetString(-1851421339),
                                first_operand.ToCodeText(), second_operand.ToCodeText()),
                            GetMaxType(first_operand, second_operand)));
                }
                break;

            case OpcodeTable.OpCode.WordIndirection:
                CheckArgTypes(new bool[] { first_operand.IsNumeric() });
                stack.Push(new ArgumentBinding(
                    String.Format(ResourceStrings.GetString(-1851421429), first_operand.ToCodeText()),
                    ArgumentBinding.ConversionKind.WordExpression));
                break;

            case OpcodeTable.OpCode.MultiplyAssign:
                CheckArgTypes(new bool[] { first_operand.IsAssignable(), second_operand.IsNumeric() });
                stack.Push(new ArgumentBinding(
                    String.Format(ResourceStrings.GetString(-1851421435),
                        first_operand.ToCodeText(), second_operand.ToCodeText()),
                    first_operand.GetConversion()));
                break;

            case OpcodeTable.OpCode.SizeOf:
                // sizeof always folds. The array access's GetCount becomes a constant binding and
                // is never a code template.
                CheckArgTypes(new bool[] { first_operand.IsArrayAccess() });
                stack.Push(new ArgumentBinding(first_operand.GetCount()));
                break;

            case OpcodeTable.OpCode.Xor:
                CheckArgTypes(new bool[] { first_operand.IsNumeric(), second_operand.IsNumeric() });
                // Constant operands fold at once, for example 6 ^ 3 gives 5.
                if (first_operand.IsConstant() && second_operand.IsConstant())
                    stack.Push(new ArgumentBinding(first_operand.GetConstant().GetValue() ^ second_operand.GetConstant().GetValue()));
                else
                    stack.Push(new ArgumentBinding(
                        String.Format(ResourceStrings.GetString(-1851421398),
                            first_operand.ToCodeText(), second_operand.ToCodeText()),
                        GetMaxType(first_operand, second_operand)));
                break;

            case OpcodeTable.OpCode.XorAssign:
                CheckArgTypes(new bool[] { first_operand.IsAssignable(), second_operand.IsNumeric() });
                stack.Push(new ArgumentBinding(
                    String.Format(ResourceStrings.GetString(-1851421224),
                        first_operand.ToCodeText(), second_operand.ToCodeText()),
                    first_operand.GetConversion()));
                break;

            case OpcodeTable.OpCode.Conditional:
                // The condition must pass IsNumeric. The two branches must both pass IsNumeric or
                // both pass IsTextConversion, and a mix is rejected. The result takes the second
                // operand's conversion, so the third operand's kind is never considered.
                CheckArgTypes(new bool[] { first_operand.IsNumeric(),
                    second_operand.IsNumeric() && third_operand.IsNumeric() || second_operand.IsTextConversion() && third_operand.IsTextConversion() });
                stack.Push(new ArgumentBinding(
                    String.Format(ResourceStrings.GetString(-1851421235),
                        first_operand.ToCodeText(), second_operand.ToCodeText(), third_operand.ToCodeText()),
                    second_operand.GetConversion()));
                break;

            case OpcodeTable.OpCode.MemberAccess:
                // Before resolution, the left side must be a group or nullable, and the
                // right side must report IsSkipped.
                CheckArgTypes(new bool[] { first_operand.IsGroup() || first_operand.IsNullable(), second_operand.IsSkipped() });
                // The third argument is true when the left operand's local symbol is a different
                // object from the unit's binder. The comparison is by reference, not by equality.
                node = first_operand.GetLocalSymbol().CreateNode(second_operand.GetSource(), first_operand.IsGroup(),
                    !ReferenceEquals(first_operand.GetLocalSymbol(), unit.GetBinder()), second_operand.GetExtraArguments());
                // The node kind is checked only after CreateNode returns. Anything other than a
                // pattern node, an array value or a source unit is an invalid operand.
                CheckArgTypes(new bool[] { node is PatternNode || node is ArrayValue || node is SourceUnit });
                stack.Push(new ArgumentBinding(node, second_operand.GetLeadArguments(), second_operand.GetExtraArguments(),
                    first_operand, second_operand.GetSource()));
                // The unit becomes a child of the created node only after the result binding has
                // been pushed.
                node.AddChild(unit);
                break;

            case OpcodeTable.OpCode.Assign:
                // Plain assignment also accepts a text right side, while every compound assignment
                // requires IsNumeric there.
                CheckArgTypes(new bool[] { first_operand.IsAssignable(), second_operand.IsNumeric() || second_operand.IsTextConversion() });
                stack.Push(new ArgumentBinding(
                    String.Format(ResourceStrings.GetString(-1851421195),
                        first_operand.ToCodeText(), second_operand.ToCodeText()),
                    first_operand.GetConversion()));
                break;

            case OpcodeTable.OpCode.Equal:
                // IsNumeric on the left operand selects the numeric form. Otherwise both sides
                // must be text and are compared now with String.CompareTo, which is
                // culture-sensitive, so a text comparison always folds to a constant 0 or 1.
                if (first_operand.IsNumeric())
                {
                    CheckArgTypes(new bool[] { first_operand.IsNumeric(), second_operand.IsNumeric() });
                    if (first_operand.IsConstant() && second_operand.IsConstant())
                    {
                        if (first_operand.GetConstant().GetValue() == second_operand.GetConstant().GetValue())
                            stack.Push(new ArgumentBinding(1));
                        else
                            stack.Push(new ArgumentBinding(0));
                    }
                    else
                        stack.Push(new ArgumentBinding(
                            String.Format(ResourceStrings.GetString(-1851421285),
                                first_operand.ToCodeText(), second_operand.ToCodeText()),
                            ArgumentBinding.ConversionKind.Byte));
                }
                else
                {
                    CheckArgTypes(new bool[] { first_operand.IsTextConversion(), second_operand.IsTextConversion() });
                    if (first_operand.GetText().CompareTo(second_operand.GetText()) != 0)
                        stack.Push(new ArgumentBinding(0));
                    else
                        stack.Push(new ArgumentBinding(1));
                }
                break;

            case OpcodeTable.OpCode.Not:
                CheckArgTypes(new bool[] { first_operand.IsNumeric() });
                // Folding gives 1 only for 0: !0 is 1 and !7 is 0. Unlike the comparisons, a
                // non-constant result keeps the operand's own conversion instead of Byte.
                if (first_operand.IsConstant())
                {
                    if (first_operand.GetConstant().GetValue() != 0)
                        stack.Push(new ArgumentBinding(0));
                    else
                        stack.Push(new ArgumentBinding(1));
                }
                else
                    stack.Push(new ArgumentBinding(
                        String.Format(ResourceStrings.GetString(-1851421304), first_operand.ToCodeText()),
                        first_operand.GetConversion()));
                break;

            case OpcodeTable.OpCode.NotEqual:
                // Mirrors Equal with 0 and 1 swapped, in both the numeric branch and the text
                // branch.
                if (first_operand.IsNumeric())
                {
                    CheckArgTypes(new bool[] { first_operand.IsNumeric(), second_operand.IsNumeric() });
                    if (first_operand.IsConstant() && second_operand.IsConstant())
                    {
                        if (first_operand.GetConstant().GetValue() == second_operand.GetConstant().GetValue())
                            stack.Push(new ArgumentBinding(0));
                        else
                            stack.Push(new ArgumentBinding(1));
                    }
                    else
                        stack.Push(new ArgumentBinding(
                            String.Format(ResourceStrings.GetString(-1851421253),
                                first_operand.ToCodeText(), second_operand.ToCodeText()),
                            ArgumentBinding.ConversionKind.Byte));
                }
                else
                {
                    CheckArgTypes(new bool[] { first_operand.IsTextConversion(), second_operand.IsTextConversion() });
                    if (first_operand.GetText().CompareTo(second_operand.GetText()) == 0)
                        stack.Push(new ArgumentBinding(0));
                    else
                        stack.Push(new ArgumentBinding(1));
                }
                break;

            case OpcodeTable.OpCode.Greater:
                // Only the left operand picks the branch, so a numeric left side with a text right
                // side fails the two-part check that follows.
                if (first_operand.IsNumeric())
                {
                    CheckArgTypes(new bool[] { first_operand.IsNumeric(), second_operand.IsNumeric() });
                    if (first_operand.IsConstant() && second_operand.IsConstant())
                    {
                        if (first_operand.GetConstant().GetValue() > second_operand.GetConstant().GetValue())
                            stack.Push(new ArgumentBinding(1));
                        else
                            stack.Push(new ArgumentBinding(0));
                    }
                    else
                        stack.Push(new ArgumentBinding(
                            String.Format(ResourceStrings.GetString(-1851421272),
                                first_operand.ToCodeText(), second_operand.ToCodeText()),
                            ArgumentBinding.ConversionKind.Byte));
                }
                else
                {
                    CheckArgTypes(new bool[] { first_operand.IsTextConversion(), second_operand.IsTextConversion() });
                    // In the text branch, a positive CompareTo means the left text sorts after the
                    // right one, and that gives 1.
                    if (first_operand.GetText().CompareTo(second_operand.GetText()) > 0)
                        stack.Push(new ArgumentBinding(1));
                    else
                        stack.Push(new ArgumentBinding(0));
                }
                break;

            case OpcodeTable.OpCode.GreaterOrEqual:
                // Folded as the negation of less-than. 3 >= 3 tests 3 < 3, which is false, so the
                // result is 1. The text branch follows the same rule, using CompareTo < 0.
                if (first_operand.IsNumeric())
                {
                    CheckArgTypes(new bool[] { first_operand.IsNumeric(), second_operand.IsNumeric() });
                    if (first_operand.IsConstant() && second_operand.IsConstant())
                    {
                        if (first_operand.GetConstant().GetValue() < second_operand.GetConstant().GetValue())
                            stack.Push(new ArgumentBinding(0));
                        else
                            stack.Push(new ArgumentBinding(1));
                    }
                    else
                        stack.Push(new ArgumentBinding(
                            String.Format(ResourceStrings.GetString(-1851422114),
                                first_operand.ToCodeText(), second_operand.ToCodeText()),
                            ArgumentBinding.ConversionKind.Byte));
                }
                else
                {
                    CheckArgTypes(new bool[] { first_operand.IsTextConversion(), second_operand.IsTextConversion() });
                    if (first_operand.GetText().CompareTo(second_operand.GetText()) < 0)
                        stack.Push(new ArgumentBinding(0));
                    else
                        stack.Push(new ArgumentBinding(1));
                }
                break;

            case OpcodeTable.OpCode.ShiftRight:
                CheckArgTypes(new bool[] { first_operand.IsNumeric(), second_operand.IsNumeric() });
                // Constant shifts are range-checked like products. A non-constant shift keeps the
                // left operand's conversion, so the shift count never widens the result.
                if (first_operand.IsConstant() && second_operand.IsConstant())
                    stack.Push(new ArgumentBinding(
                        ByteValue.ValidateRange(first_operand.GetConstant().GetValue() >> second_operand.GetConstant().GetValue(), source)));
                else
                    stack.Push(new ArgumentBinding(
                        String.Format(ResourceStrings.GetString(-1851422141),
                            first_operand.ToCodeText(), second_operand.ToCodeText()),
                        first_operand.GetConversion()));
                break;

            case OpcodeTable.OpCode.ShiftRightAssign:
                CheckArgTypes(new bool[] { first_operand.IsAssignable(), second_operand.IsNumeric() });
                stack.Push(new ArgumentBinding(
                    String.Format(ResourceStrings.GetString(-1851422096),
                        first_operand.ToCodeText(), second_operand.ToCodeText()),
                    first_operand.GetConversion()));
                break;

            case OpcodeTable.OpCode.Less:
                if (first_operand.IsNumeric())
                {
                    CheckArgTypes(new bool[] { first_operand.IsNumeric(), second_operand.IsNumeric() });
                    // Constant operands fold directly, for example 2 < 3 gives 1. A non-constant
                    // comparison is typed Byte.
                    if (first_operand.IsConstant() && second_operand.IsConstant())
                    {
                        if (first_operand.GetConstant().GetValue() < second_operand.GetConstant().GetValue())
                            stack.Push(new ArgumentBinding(1));
                        else
                            stack.Push(new ArgumentBinding(0));
                    }
                    else
                        stack.Push(new ArgumentBinding(
                            String.Format(ResourceStrings.GetString(-1851422108),
                                first_operand.ToCodeText(), second_operand.ToCodeText()),
                            ArgumentBinding.ConversionKind.Byte));
                }
                else
                {
                    CheckArgTypes(new bool[] { first_operand.IsTextConversion(), second_operand.IsTextConversion() });
                    if (first_operand.GetText().CompareTo(second_operand.GetText()) < 0)
                        stack.Push(new ArgumentBinding(1));
                    else
                        stack.Push(new ArgumentBinding(0));
                }
                break;

            case OpcodeTable.OpCode.LessOrEqual:
                // Folded as the negation of greater-than. 4 <= 3 tests 4 > 3, which is true, so
                // the result is 0.
                if (first_operand.IsNumeric())
                {
                    CheckArgTypes(new bool[] { first_operand.IsNumeric(), second_operand.IsNumeric() });
                    if (first_operand.IsConstant() && second_operand.IsConstant())
                    {
                        if (first_operand.GetConstant().GetValue() > second_operand.GetConstant().GetValue())
                            stack.Push(new ArgumentBinding(0));
                        else
                            stack.Push(new ArgumentBinding(1));
                    }
                    else
                        stack.Push(new ArgumentBinding(
                            String.Format(ResourceStrings.GetString(-1851422198),
                                first_operand.ToCodeText(), second_operand.ToCodeText()),
                            ArgumentBinding.ConversionKind.Byte));
                }
                else
                {
                    CheckArgTypes(new bool[] { first_operand.IsTextConversion(), second_operand.IsTextConversion() });
                    if (first_operand.GetText().CompareTo(second_operand.GetText()) > 0)
                        stack.Push(new ArgumentBinding(0));
                    else
                        stack.Push(new ArgumentBinding(1));
                }
                break;

            case OpcodeTable.OpCode.ShiftLeft:
                CheckArgTypes(new bool[] { first_operand.IsNumeric(), second_operand.IsNumeric() });
                // For example, 1 << 8 = 256 reaches ValidateRange before it is pushed.
                if (first_operand.IsConstant() && second_operand.IsConstant())
                    stack.Push(new ArgumentBinding(
                        ByteValue.ValidateRange(first_operand.GetConstant().GetValue() << second_operand.GetConstant().GetValue(), source)));
                else
                    stack.Push(new ArgumentBinding(
                        String.Format(ResourceStrings.GetString(-1851422145),
                            first_operand.ToCodeText(), second_operand.ToCodeText()),
                        first_operand.GetConversion()));
                break;

            case OpcodeTable.OpCode.ShiftLeftAssign:
                CheckArgTypes(new bool[] { first_operand.IsAssignable(), second_operand.IsNumeric() });
                stack.Push(new ArgumentBinding(
                    String.Format(ResourceStrings.GetString(-1851422164),
                        first_operand.ToCodeText(), second_operand.ToCodeText()),
                    first_operand.GetConversion()));
                break;

            case OpcodeTable.OpCode.Minus:
                if (num_args == 1)
                {
                    CheckArgTypes(new bool[] { first_operand.IsNumeric() });
                    // Unary minus on a constant folds and range-checks the negated value, so 5
                    // becomes -5 before ValidateRange sees it. A non-constant operand keeps its
                    // own conversion.
                    if (first_operand.IsConstant())
                        stack.Push(new ArgumentBinding(ByteValue.ValidateRange(-first_operand.GetConstant().GetValue(), source)));
                    else
                        stack.Push(new ArgumentBinding(
                            String.Format(ResourceStrings.GetString(-1851422000), first_operand.ToCodeText()),
                            first_operand.GetConversion()));
                }
                else
                {
                    CheckArgTypes(new bool[] { first_operand.IsNumeric(), second_operand.IsNumeric() });
                    // The difference is range-checked. 2 - 5 = -3 is handed to ValidateRange, and
                    // the non-constant form widens through GetMaxType.
                    if (first_operand.IsConstant() && second_operand.IsConstant())
                        stack.Push(new ArgumentBinding(
                            ByteValue.ValidateRange(first_operand.GetConstant().GetValue() - second_operand.GetConstant().GetValue(), source)));
                    else
                        stack.Push(new ArgumentBinding(
                            String.Format(ResourceStrings.GetString(-1851422013),
                                first_operand.ToCodeText(), second_operand.ToCodeText()),
                            GetMaxType(first_operand, second_operand)));
                }
                break;

            case OpcodeTable.OpCode.MinusAssign:
                CheckArgTypes(new bool[] { first_operand.IsAssignable(), second_operand.IsNumeric() });
                stack.Push(new ArgumentBinding(
                    String.Format(ResourceStrings.GetString(-1851421967),
                        first_operand.ToCodeText(), second_operand.ToCodeText()),
                    first_operand.GetConversion()));
                break;

            case OpcodeTable.OpCode.Decrement:
                // is_postfix picks one of two templates. The result keeps the target's conversion
                // either way.
                CheckArgTypes(new bool[] { first_operand.IsAssignable() });
                stack.Push(new ArgumentBinding(
                    String.Format(is_postfix ? ResourceStrings.GetString(-1851422064) : ResourceStrings.GetString(-1851421978),
                        first_operand.ToCodeText()),
                    first_operand.GetConversion()));
                break;

            case OpcodeTable.OpCode.Modulo:
                CheckArgTypes(new bool[] { first_operand.IsNumeric(), second_operand.IsNumeric() });
                if (first_operand.IsConstant() && second_operand.IsConstant())
                {
                    // A zero divisor is reported before the % is evaluated, so the fold never runs
                    // with it.
                    if (second_operand.GetConstant().GetValue() == 0)
                        ScriptException.ThrowAtSource(source, ScriptException.ErrorCode.DivisionByZero, new string[0]);
                    stack.Push(new ArgumentBinding(first_operand.GetConstant().GetValue() % second_operand.GetConstant().GetValue()));
                }
                else
                {
                    // On this path, only a divisor that is itself a constant zero is reported.
                    if (second_operand.IsConstant() && second_operand.GetConstant().GetValue() == 0)
                        ScriptException.ThrowAtSource(source, ScriptException.ErrorCode.DivisionByZero, new string[0]);
                    // The remainder takes the narrower kind through GetMinType, unlike the other
                    // binary arithmetic, which widens.
                    stack.Push(new ArgumentBinding(
                        String.Format(ResourceStrings.GetString(-1851422078),
                            first_operand.ToCodeText(), second_operand.ToCodeText()),
                        GetMinType(first_operand, second_operand)));
                }
                break;

            case OpcodeTable.OpCode.ModuloAssign:
                CheckArgTypes(new bool[] { first_operand.IsAssignable(), second_operand.IsNumeric() });
                stack.Push(new ArgumentBinding(
                    String.Format(ResourceStrings.GetString(-1851422032),
                        first_operand.ToCodeText(), second_operand.ToCodeText()),
                    first_operand.GetConversion()));
                break;

            case OpcodeTable.OpCode.Plus:
                // With a left operand that does not pass IsNumeric, + concatenates two string
                // literals at compile time into a new literal; unary + on it is an invalid operand.
                if (first_operand.IsNumeric())
                {
                    if (num_args == 1)
                    {
                        CheckArgTypes(new bool[] { first_operand.IsNumeric() });
                        // Unary + on a constant repackages its value. On a non-constant, the very
                        // same binding is pushed back unchanged.
                        if (first_operand.IsConstant())
                            stack.Push(new ArgumentBinding(first_operand.GetConstant().GetValue()));
                        else
                            stack.Push(first_operand);
                    }
                    else
                    {
                        CheckArgTypes(new bool[] { first_operand.IsNumeric(), second_operand.IsNumeric() });
                        // For example, 200 + 100 = 300 goes through ValidateRange. A non-constant
                        // sum takes the wider kind through GetMaxType.
                        if (first_operand.IsConstant() && second_operand.IsConstant())
                            stack.Push(new ArgumentBinding(
                                ByteValue.ValidateRange(first_operand.GetConstant().GetValue() + second_operand.GetConstant().GetValue(), source)));
                        else
                            stack.Push(new ArgumentBinding(
                                String.Format(ResourceStrings.GetString(-1851422043),
                                    first_operand.ToCodeText(), second_operand.ToCodeText()),
                                GetMaxType(first_operand, second_operand)));
                    }
                }
                else
                {
                    // The num_args == 2 test short-circuits, so a missing second operand is never
                    // dereferenced inside the check array, which is built before the check runs.
                    CheckArgTypes(new bool[] { first_operand.IsStringLiteral(), num_args == 2 && second_operand.IsStringLiteral() });
                    // The two texts are joined into one string binding at this point, with no
                    // template and no conversion kind.
                    stack.Push(new ArgumentBinding(first_operand.GetText() + second_operand.GetText()));
                }
                break;

            case OpcodeTable.OpCode.PlusAssign:
                CheckArgTypes(new bool[] { first_operand.IsAssignable(), second_operand.IsNumeric() });
                stack.Push(new ArgumentBinding(
                    String.Format(ResourceStrings.GetString(-1851421877),
                        first_operand.ToCodeText(), second_operand.ToCodeText()),
                    first_operand.GetConversion()));
                break;

            case OpcodeTable.OpCode.Increment:
                CheckArgTypes(new bool[] { first_operand.IsAssignable() });
                // Same shape as Decrement, with its own pair of prefix and postfix templates.
                stack.Push(new ArgumentBinding(
                    String.Format(is_postfix ? ResourceStrings.GetString(-1851421846) : ResourceStrings.GetString(-1851421832),
                        first_operand.ToCodeText()),
                    first_operand.GetConversion()));
                break;

            case OpcodeTable.OpCode.Divide:
                CheckArgTypes(new bool[] { first_operand.IsNumeric(), second_operand.IsNumeric() });
                if (first_operand.IsConstant() && second_operand.IsConstant())
                {
                    if (second_operand.GetConstant().GetValue() == 0)
                        ScriptException.ThrowAtSource(source, ScriptException.ErrorCode.DivisionByZero, new string[0]);
                    // Folded quotients are pushed without ValidateRange, unlike sums and products.
                    stack.Push(new ArgumentBinding(first_operand.GetConstant().GetValue() / second_operand.GetConstant().GetValue()));
                }
                else
                {
                    if (second_operand.IsConstant() && second_operand.GetConstant().GetValue() == 0)
                        ScriptException.ThrowAtSource(source, ScriptException.ErrorCode.DivisionByZero, new string[0]);
                    // A non-constant quotient keeps the dividend's conversion, not the wider of
                    // the two kinds.
                    stack.Push(new ArgumentBinding(
                        String.Format(ResourceStrings.GetString(-1851421852),
                            first_operand.ToCodeText(), second_operand.ToCodeText()),
                        first_operand.GetConversion()));
                }
                break;

            case OpcodeTable.OpCode.DivideAssign:
                CheckArgTypes(new bool[] { first_operand.IsAssignable(), second_operand.IsNumeric() });
                stack.Push(new ArgumentBinding(
                    String.Format(ResourceStrings.GetString(-1851421942),
                        first_operand.ToCodeText(), second_operand.ToCodeText()),
                    first_operand.GetConversion()));
                break;

            case OpcodeTable.OpCode.Complement:
                CheckArgTypes(new bool[] { first_operand.IsNumeric() });
                // A constant complement is range-checked, so ~0 gives -1 before ValidateRange. A
                // non-constant complement is always Word.
                if (first_operand.IsConstant())
                    stack.Push(new ArgumentBinding(ByteValue.ValidateRange(~first_operand.GetConstant().GetValue(), source)));
                else
                    stack.Push(new ArgumentBinding(
                        String.Format(ResourceStrings.GetString(-1851421889), first_operand.ToCodeText()),
                        ArgumentBinding.ConversionKind.Word));
                break;

            case OpcodeTable.OpCode.Or:
                CheckArgTypes(new bool[] { first_operand.IsNumeric(), second_operand.IsNumeric() });
                // For example, 4 | 1 folds to 5 and is pushed without a range check.
                if (first_operand.IsConstant() && second_operand.IsConstant())
                    stack.Push(new ArgumentBinding(first_operand.GetConstant().GetValue() | second_operand.GetConstant().GetValue()));
                else
                    stack.Push(new ArgumentBinding(
                        String.Format(ResourceStrings.GetString(-1851421910),
                            first_operand.ToCodeText(), second_operand.ToCodeText()),
                        GetMaxType(first_operand, second_operand)));
                break;

            case OpcodeTable.OpCode.OrAssign:
                CheckArgTypes(new bool[] { first_operand.IsAssignable(), second_operand.IsNumeric() });
                stack.Push(new ArgumentBinding(
                    String.Format(ResourceStrings.GetString(-1851421736),
                        first_operand.ToCodeText(), second_operand.ToCodeText()),
                    first_operand.GetConversion()));
                break;

            case OpcodeTable.OpCode.LogicalOr:
                CheckArgTypes(new bool[] { first_operand.IsNumeric(), second_operand.IsNumeric() });
                // Folds to 0 only when both values are zero: 0 || 0 gives 0 and 0 || 4 gives 1. A
                // non-constant result is Byte.
                if (first_operand.IsConstant() && second_operand.IsConstant())
                {
                    if (first_operand.GetConstant().GetValue() == 0 && second_operand.GetConstant().GetValue() == 0)
                        stack.Push(new ArgumentBinding(0));
                    else
                        stack.Push(new ArgumentBinding(1));
                }
                else
                    stack.Push(new ArgumentBinding(
                        String.Format(ResourceStrings.GetString(-1851421747),
                            first_operand.ToCodeText(), second_operand.ToCodeText()),
                        ArgumentBinding.ConversionKind.Byte));
                break;
        }
        // Assigned on every call: true for members of assignment_operators and false for every
        // other operator.
        did_change = assignment_operators.Any(t => t == type);
    }

    /// <summary>
    /// The array is built before this call, so every check expression has already run. Any false
    /// entry reports InvalidOperand with the operator's text, without saying which operand failed.
    /// </summary>
    private void CheckArgTypes(bool[] checks)
    {
        if (checks.Any(ok => !ok))
            ScriptException.ThrowAtSource(source, ScriptException.ErrorCode.InvalidOperand, new string[] { source.GetText() });
    }

    /// <summary>
    /// Picks the conversion with the lower enum value. On a tie it returns the second operand's
    /// kind, which is the same kind.
    /// </summary>
    private static ArgumentBinding.ConversionKind GetMinType(ArgumentBinding first, ArgumentBinding second)
    {
        return first.GetConversion() < second.GetConversion() ? first.GetConversion() : second.GetConversion();
    }

    /// <summary>
    /// Picks the conversion with the higher enum value, so a mix takes whichever kind is declared
    /// later in ConversionKind.
    /// </summary>
    private static ArgumentBinding.ConversionKind GetMaxType(ArgumentBinding first, ArgumentBinding second)
    {
        return first.GetConversion() > second.GetConversion() ? first.GetConversion() : second.GetConversion();
    }
}
