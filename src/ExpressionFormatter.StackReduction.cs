using System;
using System.Collections.Generic;

internal sealed partial class ExpressionFormatter
{
    /// <summary>
    /// Reduces a three-operand selection taken from the expression stack and pushes its result back.
    /// </summary>
    private List<string> ReduceStack(Instruction i_expr, bool i_jump_flag_true, Stack<Instruction> i_stack_expr, ref int io_stack_num, Token i_eval_order)
    {
        List<string> l_result = new List<string>();

        // Operand text equal to this marker only opens a level in io_stack_num and emits nothing.
        // Any other text closes a level and reduces three operands.
        if (i_expr.FirstOperand().GetText() == ResourceStrings.GetString(-1851401577))
        {
            // No lines are emitted on this path, and the returned list is empty.
            ++io_stack_num;
        }
        else
        {
            // io_stack_num is shared with the caller through ref. Going below zero means more
            // reductions than opening markers.
            --io_stack_num;
            if (io_stack_num < 0)
            {
                new FatalError(FatalError.ErrorCode.UnexpectedToken, i_expr.FirstOperand());
            }

            // A selection needs three operands: condition, second value, third value.
            if (i_stack_expr.Count < 3)
            {
                new FatalError(FatalError.ErrorCode.IncompleteConditional, i_expr.FirstOperand());
            }

            // The operands come off in reverse push order: l_expr1 was pushed first and is the
            // condition, l_expr2 and l_expr3 are the two branch values. Swapping these pops would
            // exchange the condition and the branches.
            Instruction l_expr3 = i_stack_expr.Pop();
            Instruction l_expr2 = i_stack_expr.Pop();
            Instruction l_expr1 = i_stack_expr.Pop();

            // Only the false-jump form is reduced. The true form is reported as ExpressionWithoutEffect.
            if (i_jump_flag_true)
            {
                new FatalError(FatalError.ErrorCode.ExpressionWithoutEffect, i_eval_order);
            }
            else
            {
                // The condition must be Number, Variable, Call or Computed. Character, Text and Address conditions
                // are reported as InvalidOperand.
                if (new ValueSet<Instruction.NodeKind>(new Instruction.NodeKind[]
                {
                    Instruction.NodeKind.Number, Instruction.NodeKind.Variable, Instruction.NodeKind.Call, Instruction.NodeKind.Computed
                }).Contains(l_expr1.GetKind()))
                {
                    // For an already evaluated condition, the lead line depends on how many branch
                    // values are also already evaluated: one line for both, another for just one,
                    // none for neither.
                    if (l_expr1.GetKind() == Instruction.NodeKind.Computed)
                    {
                        if (l_expr2.GetKind() == Instruction.NodeKind.Computed && l_expr3.GetKind() == Instruction.NodeKind.Computed)
                            l_result.Add(ResourceStrings.GetString(-1851394667));
                        else if (l_expr2.GetKind() == Instruction.NodeKind.Computed || l_expr3.GetKind() == Instruction.NodeKind.Computed)
                            l_result.Add(ResourceStrings.GetString(-1851395520));
                    }

                    // The condition's width selects the destination it is loaded to and the line
                    // that follows it.
                    if (l_expr1.GetWidth() == Instruction.Cardinality.Byte)
                    {
                        l_result.AddRange(EmitTerminal(l_expr1, Instruction.Mode.Value, ResourceStrings.GetString(-1851402812), string.Empty));
                        l_result.Add(ResourceStrings.GetString(-1851395582));
                    }
                    else
                    {
                        l_result.AddRange(EmitTerminal(l_expr1, Instruction.Mode.Value, ResourceStrings.GetString(-1851402803), string.Empty));
                        l_result.Add(ResourceStrings.GetString(-1851395552));
                    }

                    string l_label3 = MakeUniqueName(ResourceStrings.GetString(-1851395329));
                    // The second label is the first with one substring replaced, so the pair
                    // shares the unique part from MakeUniqueName. If that substring were missing
                    // from l_label3, both labels would be equal.
                    string l_label4 = l_label3.Replace(ResourceStrings.GetString(-1851395353), ResourceStrings.GetString(-1851402371));
                    // The result width is whichever branch width has the larger enum value. Both
                    // branches are then loaded to the same destination, so the value on the stack
                    // at l_label4 has one width whichever path was taken.
                    Instruction.Cardinality l_res_type = l_expr2.GetWidth() > l_expr3.GetWidth() ? l_expr2.GetWidth() : l_expr3.GetWidth();
                    string l_res_type_str = l_res_type == Instruction.Cardinality.Byte ? ResourceStrings.GetString(-1851402812) : ResourceStrings.GetString(-1851402803);
                    // Layout: second operand, line naming l_label4, l_label3 definition, third
                    // operand, l_label4 definition. So the third operand's code follows only the
                    // l_label3 definition.
                    l_result.Add(ResourceStrings.GetString(-1851395437) + l_label3 + ResourceStrings.GetString(-1851395443));
                    // When the third operand is already evaluated, its line is placed on the
                    // second operand's path, the path that does not consume it. Line 79 does the
                    // same for the second operand on the third operand's path.
                    if (l_expr3.GetKind() == Instruction.NodeKind.Computed)
                        l_result.Add(ResourceStrings.GetString(-1851395418));
                    l_result.AddRange(EmitTerminal(l_expr2, Instruction.Mode.Value, l_res_type_str, string.Empty));
                    l_result.Add(ResourceStrings.GetString(-1851402525) + l_label4);
                    l_result.Add(string.Concat(ResourceStrings.GetString(-1851400595), l_label3, ':'));
                    l_result.AddRange(EmitTerminal(l_expr3, Instruction.Mode.Value, l_res_type_str, string.Empty));
                    if (l_expr2.GetKind() == Instruction.NodeKind.Computed)
                        l_result.Add(ResourceStrings.GetString(-1851395201));
                    l_result.Add(string.Concat(ResourceStrings.GetString(-1851400595), l_label4, ':'));

                    // push result
                    l_result.Add(ResourceStrings.GetString(-1851405280) + (l_res_type == Instruction.Cardinality.Byte ? ResourceStrings.GetString(-1851400446) : ResourceStrings.GetString(-1851400437)) + ResourceStrings.GetString(-1851395311));
                    // The result goes back on the expression stack as an evaluated Computed node in Value mode of the
                    // chosen width, so an enclosing reduction treats it like any Computed operand.
                    i_stack_expr.Push(new Instruction(Instruction.NodeKind.Computed, Instruction.Mode.Value, l_res_type));
                }
                else
                {
                    new FatalError(FatalError.ErrorCode.InvalidOperand, l_expr1.FirstOperand());
                }
            }
        }

        return l_result;
    }

    /// <summary>
    /// Emits the lines that bring a terminal, a call or an already evaluated value to the requested place.
    /// </summary>
    private List<string> EmitTerminal(Instruction i_expr, Instruction.Mode i_mode, string i_eval_order, string i_eval_order_extra)
    {
        List<string> l_result = new List<string>();
        string l_var;
        int l_number;
        int l_char;
        string l_text;

        #region terminal
        if (i_expr.GetKind() == Instruction.NodeKind.Variable && i_expr.GetWidth() == Instruction.Cardinality.Byte)
        {
            // Source names become assembler symbols with a leading underscore: count becomes
            // _count.
            l_var = "_" + i_expr.FirstOperand().GetText();
            if (i_eval_order == ResourceStrings.GetString(-1851402812))
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851407104) + l_var + ResourceStrings.GetString(-1851406995) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851406974) + l_var + ")" }).ToList();
            }
            else if (i_eval_order == ResourceStrings.GetString(-1851404507))
            {
                // For this destination, the sequence also depends on whether i_eval_order_extra
                // names the -1851402812 destination. The Computed branches below apply the same kind of
                // test to other names.
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395273) + l_var + ResourceStrings.GetString(-1851406995) }).ToList();
                else if (i_eval_order_extra.IndexOf(ResourceStrings.GetString(-1851402812)) != -1)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395293) + l_var, ResourceStrings.GetString(-1851395106) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851406974) + l_var + ")", ResourceStrings.GetString(-1851395122) }).ToList();
            }
            else if (i_eval_order == ResourceStrings.GetString(-1851402803))
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395293) + l_var }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851407655) + l_var + ")", ResourceStrings.GetString(-1851395079) }).ToList();
            }
            else if (i_eval_order == ResourceStrings.GetString(-1851405245))
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395084) + l_var }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395097) + l_var + ")", ResourceStrings.GetString(-1851395183) }).ToList();
            }
        }
        else if (i_expr.GetKind() == Instruction.NodeKind.Variable && i_expr.GetWidth() == Instruction.Cardinality.Word)
        {
            l_var = "_" + i_expr.FirstOperand().GetText();
            if (i_eval_order == ResourceStrings.GetString(-1851402812))
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851407104) + l_var + ResourceStrings.GetString(-1851406995) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851406974) + l_var + ")" }).ToList();
            }
            else if (i_eval_order == ResourceStrings.GetString(-1851404507))
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395273) + l_var + ResourceStrings.GetString(-1851406995) }).ToList();
                else if (i_eval_order_extra.IndexOf(ResourceStrings.GetString(-1851402812)) != -1)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395293) + l_var, ResourceStrings.GetString(-1851395106) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851406974) + l_var + ")", ResourceStrings.GetString(-1851395122) }).ToList();
            }
            else if (i_eval_order == ResourceStrings.GetString(-1851402803))
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395293) + l_var }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851407655) + l_var + ")" }).ToList();
            }
            else if (i_eval_order == ResourceStrings.GetString(-1851405245))
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395188) + l_var }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395097) + l_var + ")" }).ToList();
            }
        }
        else if (i_expr.GetKind() == Instruction.NodeKind.Number && i_expr.GetWidth() == Instruction.Cardinality.Byte)
        {
            l_number = i_expr.FirstOperand().ToNumber();
            if (i_eval_order == ResourceStrings.GetString(-1851402812))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851407104) + l_number }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851404507))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395273) + l_number }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851402803))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395293) + l_number }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851405245))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395084) + l_number }).ToList();
        }
        else if (i_expr.GetKind() == Instruction.NodeKind.Number && i_expr.GetWidth() == Instruction.Cardinality.Word)
        {
            l_number = i_expr.FirstOperand().ToNumber();
            // Unlike the byte number above, the first two destinations get the same suffix used for variables
            // in Address mode.
            if (i_eval_order == ResourceStrings.GetString(-1851402812))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851407104) + l_number + ResourceStrings.GetString(-1851406995) }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851404507))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395273) + l_number + ResourceStrings.GetString(-1851406995) }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851402803))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395293) + l_number }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851405245))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395084) + l_number }).ToList();
        }
        else if (i_expr.GetKind() == Instruction.NodeKind.Character)
        {
            // Characters ignore width and mode and depend only on the destination.
            l_char = i_expr.FirstOperand().ToCharCode();
            if (i_eval_order == ResourceStrings.GetString(-1851402812))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851407104) + TextFormat.FormatChar(l_char) }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851404507))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395273) + TextFormat.FormatChar(l_char) }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851402803))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395293) + TextFormat.FormatChar(l_char) }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851405245))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395084) + TextFormat.FormatChar(l_char) }).ToList();
        }
        else if (i_expr.GetKind() == Instruction.NodeKind.Text)
        {
            l_text = i_expr.FirstOperand().GetText();
            // The literal goes through stringPool.Intern, and only the value Intern returns
            // appears in the line. Width and mode are ignored.
            if (i_eval_order == ResourceStrings.GetString(-1851402812))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395144) + stringPool.Intern(l_text) + ResourceStrings.GetString(-1851406995) }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851404507))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395158) + stringPool.Intern(l_text) + ResourceStrings.GetString(-1851406995) }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851402803))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395164) + stringPool.Intern(l_text) }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851405245))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396011) + stringPool.Intern(l_text) }).ToList();
        }
        else if (i_expr.GetKind() == Instruction.NodeKind.Address)
        {
            // Labels use the same underscore prefix as variables and ignore mode.
            l_var = "_" + i_expr.FirstOperand().GetText();
            if (i_eval_order == ResourceStrings.GetString(-1851402812))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851407104) + l_var + ResourceStrings.GetString(-1851406995) }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851404507))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395273) + l_var + ResourceStrings.GetString(-1851406995) }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851402803))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395293) + l_var }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851405245))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395084) + l_var }).ToList();
        }
        #endregion

        #region call
        else if (i_expr.GetKind() == Instruction.NodeKind.Call && i_expr.GetWidth() == Instruction.Cardinality.Byte)
        {
            // Calls go through EmitNodeLines, and each destination supplies the lines appended
            // after the call. The first destination needs none for Byte width.
            if (i_eval_order == ResourceStrings.GetString(-1851402812))
                l_result = EmitNodeLines(i_expr, ResourceStrings.GetString(-1851402812), i_eval_order_extra, new ValueSet<string>(new string[0]));
            else if (i_eval_order == ResourceStrings.GetString(-1851404507))
                l_result = EmitNodeLines(i_expr, ResourceStrings.GetString(-1851404507), i_eval_order_extra, new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395122) }));
            else if (i_eval_order == ResourceStrings.GetString(-1851402803))
                l_result = EmitNodeLines(i_expr, ResourceStrings.GetString(-1851402803), i_eval_order_extra, new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396026), ResourceStrings.GetString(-1851395079) }));
            else if (i_eval_order == ResourceStrings.GetString(-1851405245))
                l_result = EmitNodeLines(i_expr, ResourceStrings.GetString(-1851405245), i_eval_order_extra, new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395983), ResourceStrings.GetString(-1851395183) }));
        }
        else if (i_expr.GetKind() == Instruction.NodeKind.Call && i_expr.GetWidth() == Instruction.Cardinality.Word)
        {
            // For Word width it is the third destination that needs no extra lines.
            if (i_eval_order == ResourceStrings.GetString(-1851402812))
                l_result = EmitNodeLines(i_expr, ResourceStrings.GetString(-1851402812), i_eval_order_extra, new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395988) }));
            else if (i_eval_order == ResourceStrings.GetString(-1851404507))
                l_result = EmitNodeLines(i_expr, ResourceStrings.GetString(-1851404507), i_eval_order_extra, new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396065) }));
            else if (i_eval_order == ResourceStrings.GetString(-1851402803))
                l_result = EmitNodeLines(i_expr, ResourceStrings.GetString(-1851402803), i_eval_order_extra, new ValueSet<string>(new string[0]));
            else if (i_eval_order == ResourceStrings.GetString(-1851405245))
                l_result = EmitNodeLines(i_expr, ResourceStrings.GetString(-1851405245), i_eval_order_extra, new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396086), ResourceStrings.GetString(-1851396091) }));
        }
        #endregion

        #region evaluated
        else if (i_expr.GetKind() == Instruction.NodeKind.Computed && i_expr.GetQualifier() == Instruction.Mode.Address && i_expr.GetWidth() == Instruction.Cardinality.Byte)
        {
            // The qualifier separates plain evaluated values, Address, from those pushed by
            // ReduceStack, Value.
            if (i_eval_order == ResourceStrings.GetString(-1851402812))
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851396061) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851395874) }).ToList();
            }
            else if (i_eval_order == ResourceStrings.GetString(-1851404507))
            {
                // Here the test is for -1851402803 in i_eval_order_extra, not the name used for
                // variables at 121.
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851395890) }).ToList();
                else if (i_eval_order_extra.IndexOf(ResourceStrings.GetString(-1851402803)) != -1)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851395874), ResourceStrings.GetString(-1851395122) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395847), ResourceStrings.GetString(-1851395106) }).ToList();
            }
            else if (i_eval_order == ResourceStrings.GetString(-1851402803))
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395847) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395847), ResourceStrings.GetString(-1851395852), ResourceStrings.GetString(-1851395079) }).ToList();
            }
            else if (i_eval_order == ResourceStrings.GetString(-1851405245))
            {
                // This branch tests i_eval_order_extra for -1851402812, unlike the -1851402803 branch
                // above.
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395868) }).ToList();
                else if (i_eval_order_extra.IndexOf(ResourceStrings.GetString(-1851402812)) != -1)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395847), ResourceStrings.GetString(-1851395945), ResourceStrings.GetString(-1851395183) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851395874), ResourceStrings.GetString(-1851395983), ResourceStrings.GetString(-1851395183) }).ToList();
            }
        }
        else if (i_expr.GetKind() == Instruction.NodeKind.Computed && i_expr.GetQualifier() == Instruction.Mode.Address && i_expr.GetWidth() == Instruction.Cardinality.Word)
        {
            if (i_eval_order == ResourceStrings.GetString(-1851402812))
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851396061) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851395874) }).ToList();
            }
            else if (i_eval_order == ResourceStrings.GetString(-1851404507))
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851395890) }).ToList();
                else if (i_eval_order_extra.IndexOf(ResourceStrings.GetString(-1851402803)) != -1)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851395874), ResourceStrings.GetString(-1851395122) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395847), ResourceStrings.GetString(-1851395106) }).ToList();
            }
            else if (i_eval_order == ResourceStrings.GetString(-1851402803))
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395847) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395847), ResourceStrings.GetString(-1851395961), ResourceStrings.GetString(-1851395913), ResourceStrings.GetString(-1851395934), ResourceStrings.GetString(-1851395758) }).ToList();
            }
            else if (i_eval_order == ResourceStrings.GetString(-1851405245))
            {
                if (i_mode == Instruction.Mode.Address)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395868) }).ToList();
                else if (i_eval_order_extra.IndexOf(ResourceStrings.GetString(-1851402803)) != -1)
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395773), ResourceStrings.GetString(-1851395945), ResourceStrings.GetString(-1851395913), ResourceStrings.GetString(-1851395106), ResourceStrings.GetString(-1851395847) }).ToList();
                else
                    l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395847), ResourceStrings.GetString(-1851395945), ResourceStrings.GetString(-1851395913), ResourceStrings.GetString(-1851395106) }).ToList();
            }
        }
        else if (i_expr.GetKind() == Instruction.NodeKind.Computed && i_expr.GetQualifier() == Instruction.Mode.Value && i_expr.GetWidth() == Instruction.Cardinality.Byte)
        {
            if (i_eval_order == ResourceStrings.GetString(-1851402812))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395726) }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851404507))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395868) }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851402803))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395847), ResourceStrings.GetString(-1851395731), ResourceStrings.GetString(-1851395079) }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851405245))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395868), ResourceStrings.GetString(-1851395816), ResourceStrings.GetString(-1851395183) }).ToList();
        }
        else if (i_expr.GetKind() == Instruction.NodeKind.Computed && i_expr.GetQualifier() == Instruction.Mode.Value && i_expr.GetWidth() == Instruction.Cardinality.Word)
        {
            if (i_eval_order == ResourceStrings.GetString(-1851402812))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851396061) }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851404507))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851396048), ResourceStrings.GetString(-1851395890) }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851402803))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395847) }).ToList();
            else if (i_eval_order == ResourceStrings.GetString(-1851405245))
                l_result = new ValueSet<string>(new string[] { ResourceStrings.GetString(-1851395868) }).ToList();
        }
        #endregion

        // An empty result means no branch matched: an unhandled kind and width pair, or an
        // i_eval_order other than the four destinations compared below.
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
        // needs at least one line, which the check at 359 is there to ensure.
        if (i_expr.GetKind() != Instruction.NodeKind.Call)
            l_result[l_result.Count - 1] += ResourceStrings.GetString(-1851395790) + i_expr.Describe();

        return l_result;
    }

    /// <summary>
    /// Emits the lines of a routine call: saving registers, passing the arguments, calling, cleaning up the stack
    /// and appending the given extra lines.
    /// </summary>
    private List<string> EmitNodeLines(Instruction i_expr, string i_eval_order, string i_op_params, ValueSet<string> i_extra_lines)
    {
        List<string> l_result = new List<string>();

        // Each register listed in i_op_params is saved before the call unless it is the
        // destination named by i_eval_order, because the call's result must overwrite the
        // destination. The second group is also skipped for the -1851404507 destination.
        if (i_op_params.IndexOf('A') != -1 && i_eval_order != ResourceStrings.GetString(-1851402812))
            l_result.Add(ResourceStrings.GetString(-1851395796));
        if (i_op_params.IndexOfAny(ResourceStrings.GetString(-1851405245).ToCharArray()) != -1 && i_eval_order != ResourceStrings.GetString(-1851404507) && i_eval_order != ResourceStrings.GetString(-1851405245))
            l_result.Add(ResourceStrings.GetString(-1851395618));
        if (i_op_params.IndexOfAny(ResourceStrings.GetString(-1851402803).ToCharArray()) != -1 && i_eval_order != ResourceStrings.GetString(-1851402803))
            l_result.Add(ResourceStrings.GetString(-1851395640));

        // The suffix goes on the last save line. When every listed register is the destination,
        // or none is one of the saved registers, there is no save line and no suffix.
        if (l_result.Count > 0)
            l_result[l_result.Count - 1] += ResourceStrings.GetString(-1851395590);

        // The callee is looked up by the first operand's text, and its parameter list is copied so
        // it can be indexed per argument.
        Definition l_pf = functions.FindEntry(i_expr.FirstOperand().GetText());
        List<Definition.Symbol> l_f_ref_expr_stacks = l_pf.CopyItems();
        List<TokenStream> l_stack_expr = i_expr.RestOperands();
        // Every argument needs a matching parameter entry, because the loop below indexes both
        // lists with the same i.
        if (l_f_ref_expr_stacks.Count != l_stack_expr.Count)
        {
            new FatalError(FatalError.ErrorCode.WrongArgumentCount, i_expr.FirstOperand());
        }

        // Optional-flag routines take at most the first argument. The routine's tags are emitted
        // between two lines naming its title.
        if (l_pf.IsOptionalFlag())
        {
            if (l_stack_expr.Count > 0)
            {
                l_result.Add(ResourceStrings.GetString(-1851395611) + i_expr.FirstOperand().GetText() + ResourceStrings.GetString(-1851395701) + l_stack_expr[0].ReadRemainingText(string.Empty));
                l_result.AddRange(EmitChildren(l_stack_expr[0], (Instruction.Cardinality)l_f_ref_expr_stacks[0], true));
            }
            l_result.Add(ResourceStrings.GetString(-1851395672) + l_pf.GetTitle());
            l_result.AddRange(l_pf.CopyTags());
            l_result.Add(ResourceStrings.GetString(-1851396522) + l_pf.GetTitle());
        }
        else if (l_pf.IsRequiredFlag())
        {
            // Required-flag routines read l_stack_expr[0] unconditionally, so they need at least
            // one argument.
            l_result.Add(ResourceStrings.GetString(-1851395611) + i_expr.FirstOperand().GetText() + ResourceStrings.GetString(-1851396496) + l_stack_expr[0].ReadRemainingText(string.Empty));
            l_result.AddRange(EmitChildren(l_stack_expr[0], (Instruction.Cardinality)l_f_ref_expr_stacks[0], true));
            l_result.Add(ResourceStrings.GetString(-1851396597) + l_pf.GetTitle() + ResourceStrings.GetString(-1851396602));
        }
        else
        {
            for (int i = 0; i < l_stack_expr.Count; ++i)
            {
                // An argument with no tokens has nothing to evaluate.
                if (l_stack_expr[i].Count() == 0)
                {
                    new FatalError(FatalError.ErrorCode.UnexpectedEnd, i_expr.FirstOperand());
                }

                // Each parameter entry is read as the width its argument must be produced in.
                Instruction.Cardinality l_ref_expr = (Instruction.Cardinality)l_f_ref_expr_stacks[i];
                // A line naming the routine and the 1-based argument number, for example 2 for the
                // second, precedes each argument's code.
                l_result.Add(ResourceStrings.GetString(-1851395611) + i_expr.FirstOperand().GetText() + ResourceStrings.GetString(-1851396572) + (i + 1) + ResourceStrings.GetString(-1851396416) + l_stack_expr[i].ReadRemainingText(string.Empty));
                // An argument is evaluated only when it is the first one, or when its text or its
                // required width differs from the previous argument. Otherwise the code for the
                // previous argument is not repeated, and the push at 431 uses the value it left
                // behind.
                if (i == 0 || !(l_stack_expr[i].MatchesText(l_stack_expr[i - 1])) || l_f_ref_expr_stacks[i] != l_f_ref_expr_stacks[i - 1])
                    l_result.AddRange(EmitChildren(l_stack_expr[i], l_ref_expr, true));
                // Arguments are pushed left to right, Byte width with one line and other widths
                // with another.
                l_result.Add((l_ref_expr == Instruction.Cardinality.Byte ? ResourceStrings.GetString(-1851395796) : ResourceStrings.GetString(-1851395640)) + ResourceStrings.GetString(-1851396353) + (i + 1));
            }

            // call the operation routine
            l_result.Add(ResourceStrings.GetString(-1851396597) + l_pf.GetTitle() + ResourceStrings.GetString(-1851396602));
            // Cleanup after the call depends on GetRoot. With root 0, up to 3 arguments are
            // removed line by line. Otherwise up to 4 are, and the long sequence gains a line
            // before and after.
            if (l_pf.GetRoot() == 0)
            {
                if (l_stack_expr.Count <= 3)
                {
                    // Two lines per argument, and only the last line gets the suffix. For example,
                    // 3 arguments give 6 lines.
                    for (int i = 1; i <= l_stack_expr.Count * 2; ++i)
                        l_result.Add(ResourceStrings.GetString(-1851396450) + (i == l_stack_expr.Count * 2 ? ResourceStrings.GetString(-1851396471) : string.Empty));
                }
                else
                {
                    // Above the threshold, the count is loaded as 2 per argument, so 5 arguments
                    // load 10, followed by a fixed two-line sequence.
                    l_result.AddRange(new ValueSet<string>(new string[3]
                    {
                        ResourceStrings.GetString(-1851395293) + (2 * l_stack_expr.Count),
                        ResourceStrings.GetString(-1851396443),
                        ResourceStrings.GetString(-1851396267)
                    }).ToList());
                }
            }
            else
            {
                // Non-zero root allows one more argument before the fixed sequence is used.
                if (l_stack_expr.Count <= 4)
                {
                    for (int i = 1; i <= l_stack_expr.Count * 2; ++i)
                        l_result.Add(ResourceStrings.GetString(-1851396450) + (i == l_stack_expr.Count * 2 ? ResourceStrings.GetString(-1851396471) : string.Empty));
                }
                else
                {
                    // 2 * count is loaded here as at 445, with the extra lines before and after.
                    l_result.AddRange(new ValueSet<string>(new string[5]
                    {
                        ResourceStrings.GetString(-1851395758),
                        ResourceStrings.GetString(-1851395293) + (2 * l_stack_expr.Count),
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

        if (i_op_params.Length > 0)
        {
            // Restores run in the reverse of the save order at 383 to 388, with the same
            // exclusions, so each restore pairs with its own save.
            if (i_op_params.IndexOfAny(ResourceStrings.GetString(-1851402803).ToCharArray()) != -1 && i_eval_order != ResourceStrings.GetString(-1851402803))
                l_result.Add(ResourceStrings.GetString(-1851395847));
            if (i_op_params.IndexOfAny(ResourceStrings.GetString(-1851405245).ToCharArray()) != -1 && i_eval_order != ResourceStrings.GetString(-1851404507) && i_eval_order != ResourceStrings.GetString(-1851405245))
                l_result.Add(ResourceStrings.GetString(-1851395868));
            if (i_op_params.IndexOf('A') != -1 && i_eval_order != ResourceStrings.GetString(-1851402812))
                l_result.Add(ResourceStrings.GetString(-1851395726));
            // The suffix goes on whatever line is last. When none of the restores applied, that is
            // an extra line or a cleanup line.
            l_result[l_result.Count - 1] += ResourceStrings.GetString(-1851396130);
        }

        return l_result;
    }
}
