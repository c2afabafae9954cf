/*
 * Compiles one expression's tokens into output lines. It orders them into postfix form and walks
 * the result with an operand stack. Each operator pops its operands from that stack, adds the
 * lines it needs, and pushes one result. That result is a Computed value, a folded Number, or null
 * when the value is thrown away. Format then checks that exactly one operand remains and that
 * every conditional has closed. It loads that result into a register, or accepts it only if it is
 * a call. The static unaryOperators table is shared by all instances and is built on first use.
 */
using System.Collections.Generic;
using Cardinality = Instruction.Cardinality;
using ErrorCode = FatalError.ErrorCode;
using Mode = Instruction.Mode;
using NodeKind = Instruction.NodeKind;

internal sealed partial class Compiler
{
    /// <summary>
    /// Unary operators this compiler handles; unaryOperators maps their source text to these
    /// values.
    /// </summary>
    private enum UnaryOperator
    {
        Increment,
        Decrement,
        LogicalNot,
        Negate,
        ByteIndirection,
        WordIndirection,
        AddressOf,
        Complement
    }

    /// <summary>
    /// Lookup from operator text to unary operator, filled lazily by CompileUnary.
    /// </summary>
    private static Dictionary<string, UnaryOperator> unaryOperators;

    /// <summary>
    /// Returns the output lines for the expression. The condition stays null unless CompileBinary
    /// sets it or the asCondition tail below does. resultWidth picks the register only when the
    /// value is loaded for use rather than as a condition.
    /// </summary>
    private List<string> Format(TokenStream tokens, Cardinality resultWidth, bool loadResult, bool asCondition, out string condition)
    {
        // The current token is saved before any instruction is built, so errors about the whole
        // expression point at its first token.
        Token start = tokens.Current();
        List<string> lines = new List<string>();
        condition = null;
        // An empty token stream produces no lines and leaves the condition null.
        if (tokens.Count() > 0)
        {
            // ReduceStack raises and lowers this counter by ref as conditional parts open and
            // close. A nonzero value at the end means the expression is malformed.
            int openConditionals = 0;
            Stack<Instruction> operands = new Stack<Instruction>();
            // Postfix order means every operand an operator needs is already on the stack when the
            // operator is reached.
            List<Instruction> instructions = ToPostfix(BuildInstructions(tokens));
            for (int i = 0; i < instructions.Count; i++)
            {
                Instruction instruction = instructions[i];
                // Only the final instruction knows whether the expression's value is used, so
                // isLast decides discard or load.
                bool isLast = i == instructions.Count - 1;
                if (instruction.GetKind() == NodeKind.UnaryOperator)
                {
                    // A unary operator discards its value only when it is last and no load was
                    // asked for. For example, a statement made of just x++ with loadResult false
                    // updates x and keeps no value.
                    lines.AddRange(CompileUnary(instruction, isLast && !loadResult, operands, start));
                }
                else if (instruction.GetKind() == NodeKind.BinaryOperator)
                {
                    // Binary operators get isLast and loadResult separately, because they may
                    // produce the condition instead of a loaded value.
                    lines.AddRange(CompileBinary(instruction, isLast, loadResult, operands, asCondition, out condition, start));
                }
                else if (instruction.GetKind() == NodeKind.Conditional)
                {
                    lines.AddRange(ReduceStack(instruction, isLast && !loadResult, operands, ref openConditionals, start));
                }
                else
                {
                    // Anything that is not an operator, such as a number, variable, call or
                    // computed value, waits on the stack for a later operator.
                    operands.Push(instruction);
                }
            }
            // Two operands with no operator between them, such as "a b", leave two entries on the
            // stack and are rejected here.
            if (operands.Count != 1 || openConditionals != 0)
            {
                new FatalError(ErrorCode.InvalidExpression, start);
            }
            // A null result means the last operator already consumed its value, so there is
            // nothing left to load.
            Instruction result = operands.Pop();
            if (result != null)
            {
                // A lone value that is neither loaded nor a call does nothing, so a statement made
                // of just x is an error. A call is still emitted even when its value is unused.
                if (loadResult || result.GetKind() == NodeKind.Call)
                {
                    // When the value is loaded for use, the caller's width applies. For a
                    // condition or a bare call, the result's own width picks between the byte and
                    // word registers.
                    Cardinality width = loadResult && !asCondition ? resultWidth : result.GetWidth();
                    lines.AddRange(EmitTerminal(result, Mode.Value, width == Cardinality.Byte ? ByteRegister : WordRegister, string.Empty));
                    // No binary operator supplied a condition, so one test line is added for the
                    // loaded register and a fixed condition string is returned.
                    if (asCondition && condition == null)
                    {
                        lines.Add(width == Cardinality.Byte ? ResourceStrings.GetString(-1851402782) : ResourceStrings.GetString(-1851402756));
                        // This suffix joins the test line just added rather than forming a new
                        // line.
                        lines[lines.Count - 1] += ResourceStrings.GetString(-1851402849);
                        condition = ResourceStrings.GetString(-1851400455);
                    }
                }
                else
                {
                    new FatalError(ErrorCode.ExpressionWithoutEffect, start);
                }
            }
        }
        return lines;
    }

    /// <summary>
    /// Pops one operand and adds lines for the operator. On success it pushes exactly one
    /// replacement, which is null when the value is discarded. errorToken is the expression's start
    /// and is used for ExpressionWithoutEffect, while operand errors point at the operator token.
    /// </summary>
    private List<string> CompileUnary(Instruction operatorNode, bool discardResult, Stack<Instruction> operands, Token errorToken)
    {
        // An operator with nothing on the stack, such as a lone ++, is reported at the operator
        // itself.
        if (operands.Count < 1)
        {
            new FatalError(ErrorCode.MissingOperand, operatorNode.FirstOperand());
        }
        Instruction operand = operands.Pop();
        List<string> lines = new List<string>();
        // Depth is taken after the pop. If the stack is still this size at the end, no case
        // accepted the operand.
        int depth = operands.Count;
        string symbol = operatorNode.FirstOperand().GetText();
        // A null operator text skips all cases, so it ends in the InvalidOperand check below.
        if (symbol != null)
        {
            // The table is built once and then reused by every later call and instance. Its
            // capacity of 8 matches the eight entries added.
            if (unaryOperators == null)
            {
                Dictionary<string, UnaryOperator> table = new Dictionary<string, UnaryOperator>(8);
                table.Add(ResourceStrings.GetString(-1851402829), UnaryOperator.Increment);
                table.Add(ResourceStrings.GetString(-1851402838), UnaryOperator.Decrement);
                table.Add(ResourceStrings.GetString(-1851401593), UnaryOperator.LogicalNot);
                table.Add(ResourceStrings.GetString(-1851400511), UnaryOperator.Negate);
                table.Add(ResourceStrings.GetString(-1851401569), UnaryOperator.ByteIndirection);
                table.Add(ResourceStrings.GetString(-1851402847), UnaryOperator.WordIndirection);
                table.Add(ResourceStrings.GetString(-1851401585), UnaryOperator.AddressOf);
                table.Add(ResourceStrings.GetString(-1851403688), UnaryOperator.Complement);
                unaryOperators = table;
            }
            UnaryOperator unary;
            // Text not found in the table pushes nothing and ends in InvalidOperand.
            if (unaryOperators.TryGetValue(symbol, out unary))
            {
                switch (unary)
                {
                    case UnaryOperator.Increment:
                        // Only a variable or a computed address, such as one made by an
                        // indirection, can be incremented. Any other operand, such as a number,
                        // pushes nothing and is rejected below.
                        if (operand.GetKind() == NodeKind.Variable || (operand.GetKind() == NodeKind.Computed && operand.GetQualifier() == Mode.Address))
                        {
                            // Increment handles three target shapes: a byte reached through its
                            // address in the word register, a word variable updated through its
                            // label, and a word at a computed address.
                            if (operand.GetWidth() == Cardinality.Byte)
                            {
                                // The byte target's address, not its value, goes into the word
                                // register so the update can write through it.
                                lines.AddRange(EmitTerminal(operand, Mode.Address, WordRegister, string.Empty));
                                if (discardResult)
                                {
                                    lines.Add(ResourceStrings.GetString(-1851403696));
                                    // The null placeholder still fills the operator's stack slot,
                                    // so the depth check passes. Format then sees that nothing
                                    // remains to load.
                                    operands.Push(null);
                                }
                                else
                                {
                                    // Fixity picks between two strings, so the value read back is
                                    // the one from before or after the change.
                                    lines.Add(operatorNode.GetFixity() == Instruction.Fixity.Prefix ? ResourceStrings.GetString(-1851403711) : ResourceStrings.GetString(-1851403672));
                                    // The annotation line ends with the operand's description and
                                    // a closing bracket. Every kept result below follows this same
                                    // pattern.
                                    lines.Add(string.Concat(ResourceStrings.GetString(-1851403753), operand.Describe(), "]"));
                                    operands.Push(new Instruction(NodeKind.Computed, Mode.Value, Cardinality.Byte));
                                }
                            }
                            else if (operand.GetKind() == NodeKind.Variable)
                            {
                                // The word variable's value is loaded first, and the update is
                                // then applied through its label.
                                lines.AddRange(EmitTerminal(operand, Mode.Value, WordRegister, string.Empty));
                                // Word variables are addressed by their label: "_" followed by
                                // the name of the field found under the variable's name.
                                string label = string.Concat("_", variableTable.FindVariable(operand.FirstOperand().GetText()).GetName());
                                if (discardResult)
                                {
                                    lines.Add(string.Concat(ResourceStrings.GetString(-1851403732), label, ResourceStrings.GetString(-1851403566)));
                                    operands.Push(null);
                                }
                                else
                                {
                                    lines.Add(string.Concat(ResourceStrings.GetString(-1851403732), label, operatorNode.GetFixity() == Instruction.Fixity.Prefix ? ResourceStrings.GetString(-1851403566) : ResourceStrings.GetString(-1851403569)));
                                    lines.Add(string.Concat(ResourceStrings.GetString(-1851403523), operand.Describe(), "]"));
                                    operands.Push(new Instruction(NodeKind.Computed, Mode.Value, Cardinality.Word));
                                }
                            }
                            else
                            {
                                // A word at a computed address is updated through the address held
                                // in the word register.
                                lines.AddRange(EmitTerminal(operand, Mode.Address, WordRegister, string.Empty));
                                // With the result discarded, the word forms emit the same
                                // instruction the kept path uses for Prefix, because the fixity
                                // only matters when the value is read.
                                if (discardResult)
                                {
                                    lines.Add(ResourceStrings.GetString(-1851403638));
                                    operands.Push(null);
                                }
                                else
                                {
                                    lines.Add(operatorNode.GetFixity() == Instruction.Fixity.Prefix ? ResourceStrings.GetString(-1851403638) : ResourceStrings.GetString(-1851403441));
                                    lines.Add(string.Concat(ResourceStrings.GetString(-1851403515), operand.Describe(), "]"));
                                    operands.Push(new Instruction(NodeKind.Computed, Mode.Value, Cardinality.Word));
                                }
                            }
                        }
                        break;
                    // Decrement follows the same three shapes, placeholder and fixity rules as
                    // Increment, each with its own strings.
                    case UnaryOperator.Decrement:
                        if (operand.GetKind() == NodeKind.Variable || (operand.GetKind() == NodeKind.Computed && operand.GetQualifier() == Mode.Address))
                        {
                            if (operand.GetWidth() == Cardinality.Byte)
                            {
                                lines.AddRange(EmitTerminal(operand, Mode.Address, WordRegister, string.Empty));
                                if (discardResult)
                                {
                                    lines.Add(ResourceStrings.GetString(-1851403310));
                                    operands.Push(null);
                                }
                                else
                                {
                                    lines.Add(operatorNode.GetFixity() == Instruction.Fixity.Prefix ? ResourceStrings.GetString(-1851403325) : ResourceStrings.GetString(-1851403286));
                                    lines.Add(string.Concat(ResourceStrings.GetString(-1851403375), operand.Describe(), "]"));
                                    operands.Push(new Instruction(NodeKind.Computed, Mode.Value, Cardinality.Byte));
                                }
                            }
                            else if (operand.GetKind() == NodeKind.Variable)
                            {
                                lines.AddRange(EmitTerminal(operand, Mode.Value, WordRegister, string.Empty));
                                string label = string.Concat("_", variableTable.FindVariable(operand.FirstOperand().GetText()).GetName());
                                if (discardResult)
                                {
                                    // As with increment, a discarded word-variable decrement
                                    // reuses the suffix of the prefix form.
                                    lines.Add(string.Concat(ResourceStrings.GetString(-1851403346), label, ResourceStrings.GetString(-1851403566)));
                                    operands.Push(null);
                                }
                                else
                                {
                                    lines.Add(string.Concat(ResourceStrings.GetString(-1851403346), label, operatorNode.GetFixity() == Instruction.Fixity.Prefix ? ResourceStrings.GetString(-1851403566) : ResourceStrings.GetString(-1851404196)));
                                    lines.Add(string.Concat(ResourceStrings.GetString(-1851404222), operand.Describe(), "]"));
                                    operands.Push(new Instruction(NodeKind.Computed, Mode.Value, Cardinality.Word));
                                }
                            }
                            else
                            {
                                lines.AddRange(EmitTerminal(operand, Mode.Address, WordRegister, string.Empty));
                                if (discardResult)
                                {
                                    lines.Add(ResourceStrings.GetString(-1851404257));
                                    operands.Push(null);
                                }
                                else
                                {
                                    lines.Add(operatorNode.GetFixity() == Instruction.Fixity.Prefix ? ResourceStrings.GetString(-1851404257) : ResourceStrings.GetString(-1851404068));
                                    lines.Add(string.Concat(ResourceStrings.GetString(-1851404150), operand.Describe(), "]"));
                                    operands.Push(new Instruction(NodeKind.Computed, Mode.Value, Cardinality.Word));
                                }
                            }
                        }
                        break;
                    case UnaryOperator.LogicalNot:
                        // A constant is folded with no lines emitted. Zero maps to one fixed token
                        // and any other number to another, and the result is a byte-wide Number.
                        if (operand.GetKind() == NodeKind.Number)
                        {
                            Token value = new Token(operand.FirstOperand().ToNumber() == 0 ? ResourceStrings.GetString(-1851404121) : ResourceStrings.GetString(-1851401535));
                            operands.Push(new Instruction(new ValueSet<Token>(new[] { value }).ToList(), NodeKind.Number, Mode.Value, Cardinality.Byte));
                        }
                        else if (new ValueSet<NodeKind>(new[] { NodeKind.Variable, NodeKind.Call, NodeKind.Computed }).Contains(operand.GetKind()))
                        {
                            // Negating a value that is then thrown away has no effect, so it is an
                            // error rather than code.
                            if (discardResult)
                            {
                                new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                            }
                            else
                            {
                                // The operand is loaded into the register that matches its width,
                                // and then one width-specific line follows.
                                if (operand.GetWidth() == Cardinality.Byte)
                                {
                                    lines.AddRange(EmitTerminal(operand, Mode.Value, ByteRegister, string.Empty));
                                    lines.Add(ResourceStrings.GetString(-1851403937));
                                }
                                else
                                {
                                    lines.AddRange(EmitTerminal(operand, Mode.Value, WordRegister, string.Empty));
                                    lines.Add(ResourceStrings.GetString(-1851403915));
                                }
                                // The description is appended to that last line instead of being
                                // added as a separate line.
                                lines[lines.Count - 1] = string.Concat(lines[lines.Count - 1], ResourceStrings.GetString(-1851404028), operand.Describe(), "]");
                                // The logical result is always byte-wide, even when the operand is
                                // a word.
                                operands.Push(new Instruction(NodeKind.Computed, Mode.Value, Cardinality.Byte));
                            }
                        }
                        break;
                    case UnaryOperator.Negate:
                        if (operand.GetKind() == NodeKind.Number)
                        {
                            // Folding a constant means operand 5 becomes -5. GetOperandKind then
                            // picks the width from the negated value.
                            int negated = -operand.FirstOperand().ToNumber();
                            Token value = new Token(negated.ToString());
                            operands.Push(new Instruction(new ValueSet<Token>(new[] { value }).ToList(), NodeKind.Number, Mode.Value, GetOperandKind(negated)));
                        }
                        else if (new ValueSet<NodeKind>(new[] { NodeKind.Variable, NodeKind.Call, NodeKind.Computed }).Contains(operand.GetKind()))
                        {
                            if (discardResult)
                            {
                                new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                            }
                            else
                            {
                                if (operand.GetWidth() == Cardinality.Byte)
                                {
                                    lines.AddRange(EmitTerminal(operand, Mode.Value, ByteRegister, string.Empty));
                                    lines.Add(ResourceStrings.GetString(-1851403815));
                                }
                                else
                                {
                                    lines.AddRange(EmitTerminal(operand, Mode.Value, WordRegister, string.Empty));
                                    lines.Add(ResourceStrings.GetString(-1851403825));
                                }
                                lines[lines.Count - 1] = string.Concat(lines[lines.Count - 1], ResourceStrings.GetString(-1851403879), operand.Describe(), "]");
                                // Negation keeps the operand's width, unlike logical not.
                                operands.Push(new Instruction(NodeKind.Computed, Mode.Value, operand.GetWidth()));
                            }
                        }
                        break;
                    // The operand's value is used as an address, so any operand kind is allowed
                    // here and no constant folding happens.
                    case UnaryOperator.ByteIndirection:
                        if (discardResult)
                        {
                            new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        }
                        else
                        {
                            lines.AddRange(EmitTerminal(operand, Mode.Value, WordRegister, string.Empty));
                            lines.Add(string.Concat(ResourceStrings.GetString(-1851403842), operand.Describe(), "]"));
                            // The result is marked Address with Byte width, which is the shape
                            // Increment and Decrement accept as a target.
                            operands.Push(new Instruction(NodeKind.Computed, Mode.Address, Cardinality.Byte));
                        }
                        break;
                    case UnaryOperator.WordIndirection:
                        if (discardResult)
                        {
                            new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        }
                        else
                        {
                            lines.AddRange(EmitTerminal(operand, Mode.Value, WordRegister, string.Empty));
                            lines.Add(string.Concat(ResourceStrings.GetString(-1851404716), operand.Describe(), "]"));
                            // This is the same as byte indirection, except the target is marked
                            // word-wide.
                            operands.Push(new Instruction(NodeKind.Computed, Mode.Address, Cardinality.Word));
                        }
                        break;
                    // Address-of loads the operand in Address mode and pushes a plain word value.
                    // A further ++ on that result is therefore rejected.
                    case UnaryOperator.AddressOf:
                        if (discardResult)
                        {
                            new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                        }
                        else
                        {
                            lines.AddRange(EmitTerminal(operand, Mode.Address, WordRegister, string.Empty));
                            lines.Add(string.Concat(ResourceStrings.GetString(-1851404703), operand.Describe(), "]"));
                            operands.Push(new Instruction(NodeKind.Computed, Mode.Value, Cardinality.Word));
                        }
                        break;
                    case UnaryOperator.Complement:
                        if (operand.GetKind() == NodeKind.Number)
                        {
                            // Folding keeps 16 bits. For example, 0 gives ~0 = -1, and -1 & 65535
                            // = 65535. Likewise 1 gives 65534.
                            Token value = new Token((~operand.FirstOperand().ToNumber() & 65535).ToString());
                            operands.Push(new Instruction(new ValueSet<Token>(new[] { value }).ToList(), NodeKind.Number, Mode.Value, Cardinality.Word));
                        }
                        else if (new ValueSet<NodeKind>(new[] { NodeKind.Variable, NodeKind.Call, NodeKind.Computed }).Contains(operand.GetKind()))
                        {
                            if (discardResult)
                            {
                                new FatalError(ErrorCode.ExpressionWithoutEffect, errorToken);
                            }
                            else
                            {
                                // A non-constant operand is always loaded into the word register,
                                // and the result is a word whatever the operand's width.
                                lines.AddRange(EmitTerminal(operand, Mode.Value, WordRegister, string.Empty));
                                lines.Add(string.Concat(ResourceStrings.GetString(-1851404737), operand.Describe(), "]"));
                                operands.Push(new Instruction(NodeKind.Computed, Mode.Value, Cardinality.Word));
                            }
                        }
                        break;
                }
            }
        }
        // No case pushed a result, for example ++5 or an unknown symbol, so the operand is
        // reported as invalid at the operator token.
        if (depth == operands.Count)
        {
            new FatalError(ErrorCode.InvalidOperand, operatorNode.FirstOperand());
        }
        return lines;
    }
}
