using System;
using System.Collections.Generic;

internal sealed partial class Compiler
{
    /// <summary>
    /// Reduces a three-operand selection taken from the expression stack and pushes its result back.
    /// </summary>
    private List<string> ReduceStack(Instruction i_operator, bool i_discard_result, Stack<Instruction> i_operands, ref int io_open_conditionals, Token i_error_token)
    {
        List<string> l_result = new List<string>();

        // Operand text equal to this marker only opens a level in io_open_conditionals and emits nothing.
        // Any other text closes a level and reduces three operands.
        if (i_operator.FirstOperand().GetText() == ResourceStrings.GetString(-1851401577))
        {
            // No lines are emitted on this path, and the returned list is empty.
            ++io_open_conditionals;
        }
        else
        {
            // io_open_conditionals is shared with the caller through ref. Going below zero means more
            // reductions than opening markers.
            --io_open_conditionals;
            if (io_open_conditionals < 0)
            {
                new FatalError(FatalError.ErrorCode.UnexpectedToken, i_operator.FirstOperand());
            }

            // A selection needs three operands: condition, second value, third value.
            if (i_operands.Count < 3)
            {
                new FatalError(FatalError.ErrorCode.IncompleteConditional, i_operator.FirstOperand());
            }

            // The operands come off in reverse push order: l_condition was pushed first, and
            // l_then_value and l_else_value are the two branch values. Swapping these pops would
            // exchange the condition and the branches.
            Instruction l_else_value = i_operands.Pop();
            Instruction l_then_value = i_operands.Pop();
            Instruction l_condition = i_operands.Pop();

            // Only a used result is reduced. A discarded one is reported as ExpressionWithoutEffect.
            if (i_discard_result)
            {
                new FatalError(FatalError.ErrorCode.ExpressionWithoutEffect, i_error_token);
            }
            else
            {
                // The condition must be Number, Variable, Call or Computed. Character, Text and
                // Address conditions are reported as InvalidOperand.
                if (new ValueSet<Instruction.NodeKind>(new Instruction.NodeKind[]
                {
                    Instruction.NodeKind.Number, Instruction.NodeKind.Variable, Instruction.NodeKind.Call, Instruction.NodeKind.Computed
                }).Contains(l_condition.GetKind()))
                {
                    // For an already evaluated condition, the lead line depends on how many branch
                    // values are also already evaluated: one line for both, another for just one,
                    // none for neither.
                    if (l_condition.GetKind() == Instruction.NodeKind.Computed)
                    {
                        if (l_then_value.GetKind() == Instruction.NodeKind.Computed && l_else_value.GetKind() == Instruction.NodeKind.Computed)
                            l_result.Add(ResourceStrings.GetString(-1851394667));
                        else if (l_then_value.GetKind() == Instruction.NodeKind.Computed || l_else_value.GetKind() == Instruction.NodeKind.Computed)
                            l_result.Add(ResourceStrings.GetString(-1851395520));
                    }

                    // The condition's width selects the destination it is loaded to and the line
                    // that follows it.
                    if (l_condition.GetWidth() == Instruction.Cardinality.Byte)
                    {
                        l_result.AddRange(EmitTerminal(l_condition, Instruction.Mode.Value, ByteRegister, string.Empty));
                        l_result.Add(ResourceStrings.GetString(-1851395582));
                    }
                    else
                    {
                        l_result.AddRange(EmitTerminal(l_condition, Instruction.Mode.Value, WordRegister, string.Empty));
                        l_result.Add(ResourceStrings.GetString(-1851395552));
                    }

                    string l_else_label = MakeUniqueName(ResourceStrings.GetString(-1851395329));
                    // The second label is the first with one substring replaced, so the pair
                    // shares the unique part from MakeUniqueName. If that substring were missing
                    // from l_else_label, both labels would be equal.
                    string l_end_label = l_else_label.Replace(ResourceStrings.GetString(-1851395353), ResourceStrings.GetString(-1851402371));
                    // The result width is whichever branch width has the larger enum value. Both
                    // branches are then loaded to the same destination, so the value on the stack
                    // at l_end_label has one width whichever path was taken.
                    Instruction.Cardinality l_result_width = l_then_value.GetWidth() > l_else_value.GetWidth() ? l_then_value.GetWidth() : l_else_value.GetWidth();
                    string l_result_register = l_result_width == Instruction.Cardinality.Byte ? ByteRegister : WordRegister;
                    // Layout: second operand, line naming l_end_label, l_else_label definition,
                    // third operand, l_end_label definition. So the third operand's code follows
                    // only the l_else_label definition.
                    l_result.Add(ResourceStrings.GetString(-1851395437) + l_else_label + ResourceStrings.GetString(-1851395443));
                    // When the third operand is already evaluated, its line is placed on the
                    // second operand's path, the path that does not consume it. The check after
                    // the third operand does the same for the second operand on the third operand's
                    // path.
                    if (l_else_value.GetKind() == Instruction.NodeKind.Computed)
                        l_result.Add(ResourceStrings.GetString(-1851395418));
                    l_result.AddRange(EmitTerminal(l_then_value, Instruction.Mode.Value, l_result_register, string.Empty));
                    l_result.Add(ResourceStrings.GetString(-1851402525) + l_end_label);
                    l_result.Add(string.Concat(ResourceStrings.GetString(-1851400595), l_else_label, ':'));
                    l_result.AddRange(EmitTerminal(l_else_value, Instruction.Mode.Value, l_result_register, string.Empty));
                    if (l_then_value.GetKind() == Instruction.NodeKind.Computed)
                        l_result.Add(ResourceStrings.GetString(-1851395201));
                    l_result.Add(string.Concat(ResourceStrings.GetString(-1851400595), l_end_label, ':'));

                    // push result
                    l_result.Add(ResourceStrings.GetString(-1851405280) + (l_result_width == Instruction.Cardinality.Byte ? ResourceStrings.GetString(-1851400446) : ResourceStrings.GetString(-1851400437)) + ResourceStrings.GetString(-1851395311));
                    // The result goes back on the expression stack as an evaluated Computed node in
                    // Value mode of the chosen width, so an enclosing reduction treats it like any
                    // Computed operand.
                    i_operands.Push(new Instruction(Instruction.NodeKind.Computed, Instruction.Mode.Value, l_result_width));
                }
                else
                {
                    new FatalError(FatalError.ErrorCode.InvalidOperand, l_condition.FirstOperand());
                }
            }
        }

        return l_result;
    }

    /// <summary>
    /// Emits the lines that bring a terminal, a call or an already evaluated value to the requested place.
    /// </summary>
    private List<string> EmitTerminal(Instruction i_expr, Instruction.Mode i_mode, string i_register, string i_held_registers)
    {
        List<string> l_result = new List<string>();
        string l_label;
        int l_number;
        int l_char;
        string l_text;

        #region terminal
        if (i_expr.GetKind() == Instruction.NodeKind.Variable && i_expr.GetWidth() == Instruction.Cardinality.Byte)
        {
            // Source names become assembler symbols with a leading underscore: count becomes
            // _count.
            l_label = "_" + i_expr.FirstOperand().GetText();
            if (i_register == ByteRegister)
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851407104) + l_label + ResourceStrings.GetString(-1851406995) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851406974) + l_label + ")" }).ToList();
            }
            else if (i_register == SecondByteRegister)
            {
                // For this destination, the sequence also depends on whether i_held_registers
                // names the ByteRegister destination. The Computed branches below apply the same kind of
                // test to other names.
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395273) + l_label + ResourceStrings.GetString(-1851406995) }).ToList();
                else if (i_held_registers.IndexOf(ByteRegister) != -1)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395293) + l_label, ResourceStrings.GetString(-1851395106) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851406974) + l_label + ")", ResourceStrings.GetString(-1851395122) }).ToList();
            }
            else if (i_register == WordRegister)
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395293) + l_label }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851407655) + l_label + ")", ResourceStrings.GetString(-1851395079) }).ToList();
            }
            else if (i_register == SecondWordRegister)
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395084) + l_label }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395097) + l_label + ")", ResourceStrings.GetString(-1851395183) }).ToList();
            }
        }
        else if (i_expr.GetKind() == Instruction.NodeKind.Variable && i_expr.GetWidth() == Instruction.Cardinality.Word)
        {
            l_label = "_" + i_expr.FirstOperand().GetText();
            if (i_register == ByteRegister)
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851407104) + l_label + ResourceStrings.GetString(-1851406995) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851406974) + l_label + ")" }).ToList();
            }
            else if (i_register == SecondByteRegister)
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395273) + l_label + ResourceStrings.GetString(-1851406995) }).ToList();
                else if (i_held_registers.IndexOf(ByteRegister) != -1)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395293) + l_label, ResourceStrings.GetString(-1851395106) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851406974) + l_label + ")", ResourceStrings.GetString(-1851395122) }).ToList();
            }
            else if (i_register == WordRegister)
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395293) + l_label }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851407655) + l_label + ")" }).ToList();
            }
            else if (i_register == SecondWordRegister)
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395188) + l_label }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395097) + l_label + ")" }).ToList();
            }
        }
        else if (i_expr.GetKind() == Instruction.NodeKind.Number && i_expr.GetWidth() == Instruction.Cardinality.Byte)
        {
            l_number = i_expr.FirstOperand().ToNumber();
            if (i_register == ByteRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851407104) + l_number }).ToList();
            else if (i_register == SecondByteRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395273) + l_number }).ToList();
            else if (i_register == WordRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395293) + l_number }).ToList();
            else if (i_register == SecondWordRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395084) + l_number }).ToList();
        }
        else if (i_expr.GetKind() == Instruction.NodeKind.Number && i_expr.GetWidth() == Instruction.Cardinality.Word)
        {
            l_number = i_expr.FirstOperand().ToNumber();
            // Unlike the byte number above, the first two destinations get the same suffix used for variables
            // in Address mode.
            if (i_register == ByteRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851407104) + l_number + ResourceStrings.GetString(-1851406995) }).ToList();
            else if (i_register == SecondByteRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395273) + l_number + ResourceStrings.GetString(-1851406995) }).ToList();
            else if (i_register == WordRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395293) + l_number }).ToList();
            else if (i_register == SecondWordRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395084) + l_number }).ToList();
        }
        else if (i_expr.GetKind() == Instruction.NodeKind.Character)
        {
            // Characters ignore width and mode and depend only on the destination.
            l_char = i_expr.FirstOperand().ToCharCode();
            if (i_register == ByteRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851407104) + TextFormat.FormatChar(l_char) }).ToList();
            else if (i_register == SecondByteRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395273) + TextFormat.FormatChar(l_char) }).ToList();
            else if (i_register == WordRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395293) + TextFormat.FormatChar(l_char) }).ToList();
            else if (i_register == SecondWordRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395084) + TextFormat.FormatChar(l_char) }).ToList();
        }
        else if (i_expr.GetKind() == Instruction.NodeKind.Text)
        {
            l_text = i_expr.FirstOperand().GetText();
            // The literal goes through stringPool.Intern, and only the value Intern returns
            // appears in the line. Width and mode are ignored.
            if (i_register == ByteRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395144) + stringPool.Intern(l_text) + ResourceStrings.GetString(-1851406995) }).ToList();
            else if (i_register == SecondByteRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395158) + stringPool.Intern(l_text) + ResourceStrings.GetString(-1851406995) }).ToList();
            else if (i_register == WordRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395164) + stringPool.Intern(l_text) }).ToList();
            else if (i_register == SecondWordRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396011) + stringPool.Intern(l_text) }).ToList();
        }
        else if (i_expr.GetKind() == Instruction.NodeKind.Address)
        {
            // Labels use the same underscore prefix as variables and ignore mode.
            l_label = "_" + i_expr.FirstOperand().GetText();
            if (i_register == ByteRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851407104) + l_label + ResourceStrings.GetString(-1851406995) }).ToList();
            else if (i_register == SecondByteRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395273) + l_label + ResourceStrings.GetString(-1851406995) }).ToList();
            else if (i_register == WordRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395293) + l_label }).ToList();
            else if (i_register == SecondWordRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395084) + l_label }).ToList();
        }
        #endregion

        #region call
        else if (i_expr.GetKind() == Instruction.NodeKind.Call && i_expr.GetWidth() == Instruction.Cardinality.Byte)
        {
            // Calls go through EmitNodeLines, and each destination supplies the lines appended
            // after the call. The first destination needs none for Byte width.
            if (i_register == ByteRegister)
                l_result = EmitNodeLines(i_expr, ByteRegister, i_held_registers, new ValueSet<string>(new string[0]));
            else if (i_register == SecondByteRegister)
                l_result = EmitNodeLines(i_expr, SecondByteRegister, i_held_registers, new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395122) }));
            else if (i_register == WordRegister)
                l_result = EmitNodeLines(i_expr, WordRegister, i_held_registers, new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396026), ResourceStrings.GetString(-1851395079) }));
            else if (i_register == SecondWordRegister)
                l_result = EmitNodeLines(i_expr, SecondWordRegister, i_held_registers, new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395983), ResourceStrings.GetString(-1851395183) }));
        }
        else if (i_expr.GetKind() == Instruction.NodeKind.Call && i_expr.GetWidth() == Instruction.Cardinality.Word)
        {
            // For Word width it is the third destination that needs no extra lines.
            if (i_register == ByteRegister)
                l_result = EmitNodeLines(i_expr, ByteRegister, i_held_registers, new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395988) }));
            else if (i_register == SecondByteRegister)
                l_result = EmitNodeLines(i_expr, SecondByteRegister, i_held_registers, new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396065) }));
            else if (i_register == WordRegister)
                l_result = EmitNodeLines(i_expr, WordRegister, i_held_registers, new ValueSet<string>(new string[0]));
            else if (i_register == SecondWordRegister)
                l_result = EmitNodeLines(i_expr, SecondWordRegister, i_held_registers, new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396086), ResourceStrings.GetString(-1851396091) }));
        }
        #endregion

        #region evaluated
        else if (i_expr.GetKind() == Instruction.NodeKind.Computed && i_expr.GetQualifier() == Instruction.Mode.Address && i_expr.GetWidth() == Instruction.Cardinality.Byte)
        {
            // The qualifier separates plain evaluated values, Address, from those pushed by
            // ReduceStack, Value.
            if (i_register == ByteRegister)
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851396061) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851395874) }).ToList();
            }
            else if (i_register == SecondByteRegister)
            {
                // Here the test is for WordRegister in i_held_registers, not the ByteRegister
                // tested for variables above.
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851395890) }).ToList();
                else if (i_held_registers.IndexOf(WordRegister) != -1)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851395874), ResourceStrings.GetString(-1851395122) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395847), ResourceStrings.GetString(-1851395106) }).ToList();
            }
            else if (i_register == WordRegister)
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395847) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395847), ResourceStrings.GetString(-1851395852), ResourceStrings.GetString(-1851395079) }).ToList();
            }
            else if (i_register == SecondWordRegister)
            {
                // This branch tests i_held_registers for ByteRegister, unlike the WordRegister test
                // above.
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395868) }).ToList();
                else if (i_held_registers.IndexOf(ByteRegister) != -1)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395847), ResourceStrings.GetString(-1851395945), ResourceStrings.GetString(-1851395183) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851395874), ResourceStrings.GetString(-1851395983), ResourceStrings.GetString(-1851395183) }).ToList();
            }
        }
        else if (i_expr.GetKind() == Instruction.NodeKind.Computed && i_expr.GetQualifier() == Instruction.Mode.Address && i_expr.GetWidth() == Instruction.Cardinality.Word)
        {
            if (i_register == ByteRegister)
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851396061) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851395874) }).ToList();
            }
            else if (i_register == SecondByteRegister)
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851395890) }).ToList();
                else if (i_held_registers.IndexOf(WordRegister) != -1)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851395874), ResourceStrings.GetString(-1851395122) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395847), ResourceStrings.GetString(-1851395106) }).ToList();
            }
            else if (i_register == WordRegister)
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395847) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395847), ResourceStrings.GetString(-1851395961), ResourceStrings.GetString(-1851395913), ResourceStrings.GetString(-1851395934), ResourceStrings.GetString(-1851395758) }).ToList();
            }
            else if (i_register == SecondWordRegister)
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395868) }).ToList();
                else if (i_held_registers.IndexOf(WordRegister) != -1)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395773), ResourceStrings.GetString(-1851395945), ResourceStrings.GetString(-1851395913), ResourceStrings.GetString(-1851395106), ResourceStrings.GetString(-1851395847) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395847), ResourceStrings.GetString(-1851395945), ResourceStrings.GetString(-1851395913), ResourceStrings.GetString(-1851395106) }).ToList();
            }
        }
        else if (i_expr.GetKind() == Instruction.NodeKind.Computed && i_expr.GetQualifier() == Instruction.Mode.Value && i_expr.GetWidth() == Instruction.Cardinality.Byte)
        {
            if (i_register == ByteRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395726) }).ToList();
            else if (i_register == SecondByteRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395868) }).ToList();
            else if (i_register == WordRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395847), ResourceStrings.GetString(-1851395731), ResourceStrings.GetString(-1851395079) }).ToList();
            else if (i_register == SecondWordRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395868), ResourceStrings.GetString(-1851395816), ResourceStrings.GetString(-1851395183) }).ToList();
        }
        else if (i_expr.GetKind() == Instruction.NodeKind.Computed && i_expr.GetQualifier() == Instruction.Mode.Value && i_expr.GetWidth() == Instruction.Cardinality.Word)
        {
            if (i_register == ByteRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851396061) }).ToList();
            else if (i_register == SecondByteRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851395890) }).ToList();
            else if (i_register == WordRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395847) }).ToList();
            else if (i_register == SecondWordRegister)
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395868) }).ToList();
        }
        #endregion

        // An empty result means no branch matched: an unhandled kind and width pair, or an
        // i_register other than the four destinations compared above.
        if (l_result.Count == 0)
        {
            new FatalError(FatalError.ErrorCode.InvalidOperand, i_expr.FirstOperand());
        }

        // A result made of exactly this one line is replaced by another single line. Multi-line
        // results are left as they are.
        if (l_result.Count == 1 && l_result[0] == ResourceStrings.GetString(-1851395829))
        {
            l_result[0] = ResourceStrings.GetString(-1851395834);
        }

        // Every result except a call gets the node's Describe text appended to its last line. This
        // needs at least one line, which the empty-result check above is there to ensure.
        if (i_expr.GetKind() != Instruction.NodeKind.Call)
            l_result[l_result.Count - 1] += ResourceStrings.GetString(-1851395790) + i_expr.Describe();

        return l_result;
    }

    /// <summary>
    /// Emits the lines of a routine call: saving registers, passing the arguments, calling, cleaning up the stack
    /// and appending the given extra lines.
    /// </summary>
    private List<string> EmitNodeLines(Instruction i_expr, string i_register, string i_held_registers, ValueSet<string> i_extra_lines)
    {
        List<string> l_result = new List<string>();

        // Each register listed in i_held_registers is saved before the call unless it is the
        // destination named by i_register, because the call's result must overwrite the
        // destination. The second group is also skipped for the SecondByteRegister destination.
        if (i_held_registers.IndexOf('A') != -1 && i_register != ByteRegister)
            l_result.Add(ResourceStrings.GetString(-1851395796));
        if (i_held_registers.IndexOfAny(SecondWordRegister.ToCharArray()) != -1 && i_register != SecondByteRegister && i_register != SecondWordRegister)
            l_result.Add(ResourceStrings.GetString(-1851395618));
        if (i_held_registers.IndexOfAny(WordRegister.ToCharArray()) != -1 && i_register != WordRegister)
            l_result.Add(ResourceStrings.GetString(-1851395640));

        // The suffix goes on the last save line. When every listed register is the destination,
        // or none is one of the saved registers, there is no save line and no suffix.
        if (l_result.Count > 0)
            l_result[l_result.Count - 1] += ResourceStrings.GetString(-1851395590);

        // The callee is looked up by the first operand's text, and its parameter list is copied so
        // it can be indexed per argument.
        Definition l_function = functions.FindFunction(i_expr.FirstOperand().GetText());
        List<Definition.Width> l_parameter_widths = l_function.CopyParameterWidths();
        List<TokenStream> l_arguments = i_expr.RestOperands();
        // Every argument needs a matching parameter entry, because the loop below indexes both
        // lists with the same i.
        if (l_parameter_widths.Count != l_arguments.Count)
        {
            new FatalError(FatalError.ErrorCode.WrongArgumentCount, i_expr.FirstOperand());
        }

        // Limited-parameter routines take at most the first argument. The routine's body is emitted
        // between two lines naming it.
        if (l_function.HasLimitedParameters())
        {
            if (l_arguments.Count > 0)
            {
                l_result.Add(ResourceStrings.GetString(-1851395611) + i_expr.FirstOperand().GetText() + ResourceStrings.GetString(-1851395701) + l_arguments[0].ReadRemainingText(string.Empty));
                l_result.AddRange(EmitChildren(l_arguments[0], (Instruction.Cardinality)l_parameter_widths[0], true));
            }
            l_result.Add(ResourceStrings.GetString(-1851395672) + l_function.GetName());
            l_result.AddRange(l_function.CopyBody());
            l_result.Add(ResourceStrings.GetString(-1851396522) + l_function.GetName());
        }
        else if (l_function.HasSingleParameter())
        {
            // Single-parameter routines read l_arguments[0] unconditionally, so they need at least
            // one argument.
            l_result.Add(ResourceStrings.GetString(-1851395611) + i_expr.FirstOperand().GetText() + ResourceStrings.GetString(-1851396496) + l_arguments[0].ReadRemainingText(string.Empty));
            l_result.AddRange(EmitChildren(l_arguments[0], (Instruction.Cardinality)l_parameter_widths[0], true));
            l_result.Add(ResourceStrings.GetString(-1851396597) + l_function.GetName() + ResourceStrings.GetString(-1851396602));
        }
        else
        {
            for (int i = 0; i < l_arguments.Count; ++i)
            {
                // An argument with no tokens has nothing to evaluate.
                if (l_arguments[i].Count() == 0)
                {
                    new FatalError(FatalError.ErrorCode.UnexpectedEnd, i_expr.FirstOperand());
                }

                // Each parameter entry is read as the width its argument must be produced in.
                Instruction.Cardinality l_argument_width = (Instruction.Cardinality)l_parameter_widths[i];
                // A line naming the routine and the 1-based argument number, for example 2 for the
                // second, precedes each argument's code.
                l_result.Add(ResourceStrings.GetString(-1851395611) + i_expr.FirstOperand().GetText() + ResourceStrings.GetString(-1851396572) + (i + 1) + ResourceStrings.GetString(-1851396416) + l_arguments[i].ReadRemainingText(string.Empty));
                // An argument is evaluated only when it is the first one, or when its text or its
                // required width differs from the previous argument. Otherwise the code for the
                // previous argument is not repeated, and the push below uses the value it left
                // behind.
                if (i == 0 || !(l_arguments[i].MatchesText(l_arguments[i - 1])) || l_parameter_widths[i] != l_parameter_widths[i - 1])
                    l_result.AddRange(EmitChildren(l_arguments[i], l_argument_width, true));
                // Arguments are pushed left to right, Byte width with one line and other widths
                // with another.
                l_result.Add((l_argument_width == Instruction.Cardinality.Byte ? ResourceStrings.GetString(-1851395796) : ResourceStrings.GetString(-1851395640)) + ResourceStrings.GetString(-1851396353) + (i + 1));
            }

            // call the operation routine
            l_result.Add(ResourceStrings.GetString(-1851396597) + l_function.GetName() + ResourceStrings.GetString(-1851396602));
            // Cleanup after the call depends on GetReturnWidth. With a Byte width, up to 3 arguments are
            // removed line by line. Otherwise up to 4 are, and the long sequence gains a line
            // before and after.
            if (l_function.GetReturnWidth() == Definition.Width.Byte)
            {
                if (l_arguments.Count <= 3)
                {
                    // Two lines per argument, and only the last line gets the suffix. For example,
                    // 3 arguments give 6 lines.
                    for (int i = 1; i <= l_arguments.Count * 2; ++i)
                        l_result.Add(ResourceStrings.GetString(-1851396450) + (i == l_arguments.Count * 2 ? ResourceStrings.GetString(-1851396471) : string.Empty));
                }
                else
                {
                    // Above the threshold, the count is loaded as 2 per argument, so 5 arguments
                    // load 10, followed by a fixed two-line sequence.
                    l_result.AddRange(new ValueSet<string>(new string[3]
                    {
                        ResourceStrings.GetString(-1851395293) + (2 * l_arguments.Count),
                        ResourceStrings.GetString(-1851396443),
                        ResourceStrings.GetString(-1851396267)
                    }).ToList());
                }
            }
            else
            {
                // A Word return width allows one more argument before the fixed sequence is used.
                if (l_arguments.Count <= 4)
                {
                    for (int i = 1; i <= l_arguments.Count * 2; ++i)
                        l_result.Add(ResourceStrings.GetString(-1851396450) + (i == l_arguments.Count * 2 ? ResourceStrings.GetString(-1851396471) : string.Empty));
                }
                else
                {
                    // 2 * count is loaded here as in the Byte return width branch, with the extra
                    // lines before and after.
                    l_result.AddRange(new ValueSet<string>(new string[5]
                    {
                        ResourceStrings.GetString(-1851395758),
                        ResourceStrings.GetString(-1851395293) + (2 * l_arguments.Count),
                        ResourceStrings.GetString(-1851396443),
                        ResourceStrings.GetString(-1851396327),
                        ResourceStrings.GetString(-1851396342)
                    }).ToList());
                }
            }
        }

        // Extra lines follow the call and stack cleanup and come before the restores, so they
        // still see the call's result before saved registers return.
        l_result.AddRange(i_extra_lines.ToList());

        if (i_held_registers.Length > 0)
        {
            // Restores run in the reverse of the save order before the call, with the same
            // exclusions, so each restore pairs with its own save.
            if (i_held_registers.IndexOfAny(WordRegister.ToCharArray()) != -1 && i_register != WordRegister)
                l_result.Add(ResourceStrings.GetString(-1851395847));
            if (i_held_registers.IndexOfAny(SecondWordRegister.ToCharArray()) != -1 && i_register != SecondByteRegister && i_register != SecondWordRegister)
                l_result.Add(ResourceStrings.GetString(-1851395868));
            if (i_held_registers.IndexOf('A') != -1 && i_register != ByteRegister)
                l_result.Add(ResourceStrings.GetString(-1851395726));
            // The suffix goes on whatever line is last. When none of the restores applied, that is
            // an extra line or a cleanup line.
            l_result[l_result.Count - 1] += ResourceStrings.GetString(-1851396130);
        }

        return l_result;
    }
}
