using System;
using System.Collections.Generic;
using System.Linq;

sealed partial class StackOperation : OperandNode
{
   /// <summary>
   /// Folds one operator at compile time. It pops the operator's operands from the value stack,
   /// checks their kinds, and pushes the constant result. Numeric operands (IsFormatted) and text
   /// operands are the kinds used here; any other kind raises InvalidOperand.
   /// </summary>
   private OpcodeTable.OpCode op;
   private int stack;
   private int paramCount;
   private Node compilerSymbol;

   public StackOperation(SourceToken nextSem, int stack, int paramCount, Node compilerSymbol)
      : base(nextSem)
   {
      this.op = nextSem.GetOpCode();
      this.stack = stack;
      this.paramCount = paramCount;
      this.compilerSymbol = compilerSymbol;
   }

   public int GetPosition()
   {
      return stack;
   }

   public static bool IsSupportedOpcode(OpcodeTable.OpCode op)
   {
      // Besides binary operators, the list holds the unary and ternary ones: EXCLAMATION, TILDE,
      // QUESTION and COLON.
      OpcodeTable.OpCode[] binops = new OpcodeTable.OpCode[] { OpcodeTable.OpCode.And, OpcodeTable.OpCode.LogicalAnd, OpcodeTable.OpCode.Multiply, OpcodeTable.OpCode.Xor, OpcodeTable.OpCode.Conditional, OpcodeTable.OpCode.MemberAccess, 
      OpcodeTable.OpCode.Equal, OpcodeTable.OpCode.Not, OpcodeTable.OpCode.NotEqual, OpcodeTable.OpCode.Greater, OpcodeTable.OpCode.GreaterOrEqual, OpcodeTable.OpCode.ShiftRight, 
      OpcodeTable.OpCode.Less, OpcodeTable.OpCode.LessOrEqual, OpcodeTable.OpCode.ShiftLeft, OpcodeTable.OpCode.Minus, OpcodeTable.OpCode.Modulo, OpcodeTable.OpCode.Plus, 
      OpcodeTable.OpCode.Question, OpcodeTable.OpCode.Divide, OpcodeTable.OpCode.Complement, OpcodeTable.OpCode.Or, OpcodeTable.OpCode.LogicalOr};
      OpcodeHolder holder = new OpcodeHolder();
      holder.Opcode = op;
      return binops.Any(holder.Matches);
   }

   public void Execute(Stack<ItemNode> instructions)
   {
      ItemNode param1, param2, param3;
      // This is checked before any pop, so a short stack gives a MissingOperand compile error at
      // the operator instead of an InvalidOperationException from Stack.Pop. ThrowAtSource never
      // returns.
      if (instructions.Count < this.paramCount)
      {
         ScriptException.ThrowAtSource(this.token, ScriptException.ErrorCode.MissingOperand, new string[] { this.token.GetText() });
      }
      // Operands were pushed left to right, so they come off in reverse. For c ? a : b the stack
      // holds c, a, b, and b is popped first into param3. Slots beyond paramCount stay null.
      param3 = this.paramCount == 3 ? instructions.Pop() : null;
      param2 = this.paramCount >= 2 ? instructions.Pop() : null;
      param1 = this.paramCount >= 1 ? instructions.Pop() : null;

      switch(op)
      {
         case OpcodeTable.OpCode.And:
            this.checkOperands(new bool[] { param1.IsFormatted(), param2.IsFormatted() });
            instructions.Push(new ItemNode(param1.GetFormatter().GetValue() & param2.GetFormatter().GetValue()));
            break;
         case OpcodeTable.OpCode.LogicalAnd:
            this.checkOperands(new bool[] { param1.IsFormatted(), param2.IsFormatted() });
            // Both operands are already constants, so nothing short-circuits. Any non-zero value
            // counts as true and the result is 0 or 1, e.g. 5 && 3 gives 1.
            instructions.Push(new ItemNode(param1.GetFormatter().GetValue() == 0 || param2.GetFormatter().GetValue() == 0 ? 0 : 1));
            break;
         case OpcodeTable.OpCode.Multiply:
            this.checkOperands(new bool[] { param1.IsFormatted(), param2.IsFormatted() });
            instructions.Push(new ItemNode(ByteValue.ValidateRange(param1.GetFormatter().GetValue() * param2.GetFormatter().GetValue(), this.token)));
            break;
         case OpcodeTable.OpCode.Xor:
            this.checkOperands(new bool[] { param1.IsFormatted(), param2.IsFormatted() });
            instructions.Push(new ItemNode(param1.GetFormatter().GetValue() ^ param2.GetFormatter().GetValue()));
            break;
         case OpcodeTable.OpCode.Conditional:
            // && binds tighter than ||, so the branches pass when both are numeric or when either
            // one is text. The condition itself must be numeric.
            this.checkOperands(new bool[] { param1.IsFormatted(), param2.IsFormatted() && param3.IsFormatted() || param2.IsText() || param3.IsText() });
            // A zero condition selects param3, the branch after the colon, and the chosen node is
            // pushed unchanged: 0 ? 4 : 9 gives 9.
            instructions.Push(param1.GetFormatter().GetValue() == 0 ? param3 : param2);
            break;
         case OpcodeTable.OpCode.MemberAccess:
            this.checkOperands(new bool[] { param1.IsBlockContent(), param2.IsSkipped() });
            GroupNode group = (GroupNode)param1.GetContent();
            // The third argument is true when the group is not the compiler symbol's own group.
            // That group is the symbol itself if it is a GroupNode, otherwise its binder; any
            // other type fails the SourceUnit cast.
            Node sym = group.CreateNode(param2.GetToken(), false, !ReferenceEquals(group, compilerSymbol is GroupNode ? (object)compilerSymbol : ((SourceUnit)compilerSymbol).GetBinder()), null);
            // Member access must yield a PatternNode; anything else raises InvalidOperand.
            this.checkOperands(new bool[] { sym is PatternNode });
            instructions.Push(new ItemNode(sym));
            sym.AddChild(compilerSymbol);
            break;
         case OpcodeTable.OpCode.Equal:
            // The left operand's kind picks numeric or text comparison. The right operand must be
            // the same kind, or InvalidOperand is raised. Text equality with == is ordinal.
            if (param1.IsFormatted())
            {
               checkOperands(new bool[] { param1.IsFormatted(), param2.IsFormatted() });
               instructions.Push(new ItemNode(param1.GetFormatter().GetValue() == param2.GetFormatter().GetValue() ? 1 : 0));
            }
            else
            {
               checkOperands(new bool[] { param1.IsText(), param2.IsText() });
               instructions.Push(new ItemNode(param1.GetText() == param2.GetText() ? 1 : 0));
            }
            break;
         case OpcodeTable.OpCode.Not:
            this.checkOperands(new bool[] { param1.IsFormatted() });
            instructions.Push(new ItemNode(param1.GetFormatter().GetValue() != 0 ? 0 : 1));
            break;
         case OpcodeTable.OpCode.NotEqual:
            if (param1.IsFormatted())
            {
               checkOperands(new bool[] { param1.IsFormatted(), param2.IsFormatted() });
               instructions.Push(new ItemNode(param1.GetFormatter().GetValue() == param2.GetFormatter().GetValue() ? 0 : 1));
            }
            else
            {
               checkOperands(new bool[] { param1.IsText(), param2.IsText() });
               instructions.Push(new ItemNode(param1.GetText() != param2.GetText() ? 1 : 0));
            }
            break;
         case OpcodeTable.OpCode.Greater:
            if (param1.IsFormatted())
            {
               checkOperands(new bool[] { param1.IsFormatted(), param2.IsFormatted() });
               instructions.Push(new ItemNode(param1.GetFormatter().GetValue() > param2.GetFormatter().GetValue() ? 1 : 0));
            }
            else
            {
               checkOperands(new bool[] { param1.IsText(), param2.IsText() });
               // String.CompareTo is culture-sensitive, so text ordering follows the current
               // culture.
               instructions.Push(new ItemNode(param1.GetText().CompareTo(param2.GetText()) > 0 ? 1 : 0));
            }
            break;
         case OpcodeTable.OpCode.GreaterOrEqual:
            if (param1.IsFormatted())
            {
               checkOperands(new bool[] { param1.IsFormatted(), param2.IsFormatted() });
               // This is written as "not less than", so equal values give 1.
               instructions.Push(new ItemNode(param1.GetFormatter().GetValue() < param2.GetFormatter().GetValue() ? 0 : 1));
            }
            else
            {
               checkOperands(new bool[] { param1.IsText(), param2.IsText() });
               instructions.Push(new ItemNode(param1.GetText().CompareTo(param2.GetText()) < 0 ? 0 : 1));
            }
            break;
         case OpcodeTable.OpCode.ShiftRight:
            this.checkOperands(new bool[] { param1.IsFormatted(), param2.IsFormatted() });
            // Shift results go through ValidateRange with the operator token, like +, - and *.
            instructions.Push(new ItemNode(ByteValue.ValidateRange(param1.GetFormatter().GetValue() >> param2.GetFormatter().GetValue(), this.token)));
            break;
         case OpcodeTable.OpCode.Less:
            if (param1.IsFormatted())
            {
               checkOperands(new bool[] { param1.IsFormatted(), param2.IsFormatted() });
               instructions.Push(new ItemNode(param1.GetFormatter().GetValue() < param2.GetFormatter().GetValue() ? 1 : 0));
            }
            else
            {
               checkOperands(new bool[] { param1.IsText(), param2.IsText() });
               instructions.Push(new ItemNode(param1.GetText().CompareTo(param2.GetText()) < 0 ? 1 : 0));
            }
            break;
         case OpcodeTable.OpCode.LessOrEqual:
            if (param1.IsFormatted())
            {
               checkOperands(new bool[] { param1.IsFormatted(), param2.IsFormatted() });
               instructions.Push(new ItemNode(param1.GetFormatter().GetValue() > param2.GetFormatter().GetValue() ? 0 : 1));
            }
            else
            {
               checkOperands(new bool[] { param1.IsText(), param2.IsText() });
               instructions.Push(new ItemNode(param1.GetText().CompareTo(param2.GetText()) > 0 ? 0 : 1));
            }
            break;
         case OpcodeTable.OpCode.ShiftLeft:
            this.checkOperands(new bool[] { param1.IsFormatted(), param2.IsFormatted() });
            instructions.Push(new ItemNode(ByteValue.ValidateRange(param1.GetFormatter().GetValue() << param2.GetFormatter().GetValue(), this.token)));
            break;
         case OpcodeTable.OpCode.Minus:
            bool[] minusConstRequired = new bool[] { param1.IsFormatted() };
            // With one operand this is negation and param2 is null. That is why param2 is checked
            // separately, and only in the binary branch; putting it in this array would
            // dereference null.
            this.checkOperands(minusConstRequired);
            if (this.paramCount == 1)
            {
               instructions.Push(new ItemNode(ByteValue.ValidateRange(-param1.GetFormatter().GetValue(), this.token)));
            }
            else
            {
               minusConstRequired = new bool[] { param2.IsFormatted() };
               this.checkOperands(minusConstRequired);
               instructions.Push(new ItemNode(ByteValue.ValidateRange(param1.GetFormatter().GetValue() - param2.GetFormatter().GetValue(), this.token)));
            }
            break;
         case OpcodeTable.OpCode.Modulo:
            this.checkOperands(new bool[] { param1.IsFormatted(), param2.IsFormatted() });
            // Zero is checked first, so a zero divisor becomes a DivisionByZero compile error
            // instead of a DivideByZeroException. Integer % keeps the dividend's sign: -7 % 2
            // gives -1.
            if (param2.GetFormatter().GetValue() == 0)
            {
               ScriptException.ThrowAtSource(this.token, ScriptException.ErrorCode.DivisionByZero, new string[0]);
            }
            instructions.Push(new ItemNode(param1.GetFormatter().GetValue() % param2.GetFormatter().GetValue()));
            break;
         case OpcodeTable.OpCode.Plus:
            // A numeric left operand means unary plus or numeric addition. Otherwise both operands
            // must be text and are concatenated; unary plus on text is an invalid operand.
            if (param1.IsFormatted())
            {
               checkOperands(new bool[] { param1.IsFormatted() });
               if (this.paramCount == 1)
               {
                  instructions.Push(new ItemNode(param1.GetFormatter().GetValue()));
               }
               else
               {
                  checkOperands(new bool[] { param2.IsFormatted() });
                  instructions.Push(new ItemNode(ByteValue.ValidateRange(param1.GetFormatter().GetValue() + param2.GetFormatter().GetValue(), this.token)));
               }
            }
            else
            {
               checkOperands(new bool[] { param1.IsText(), this.paramCount == 2 && param2.IsText() });
               instructions.Push(new ItemNode(param1.GetText() + param2.GetText()));
            }
            break;
         case OpcodeTable.OpCode.Divide:
            this.checkOperands(new bool[] { param1.IsFormatted(), param2.IsFormatted() });
            // This is the same zero check as for %. Integer division truncates toward zero, so -7
            // / 2 gives -3.
            if (param2.GetFormatter().GetValue() == 0)
            {
               ScriptException.ThrowAtSource(this.token, ScriptException.ErrorCode.DivisionByZero, new string[0]);
            }
            instructions.Push(new ItemNode(param1.GetFormatter().GetValue() / param2.GetFormatter().GetValue()));
            break;
         case OpcodeTable.OpCode.Complement:
            this.checkOperands(new bool[] { param1.IsFormatted() });
            // The complement of a non-negative value is negative, e.g. ~5 gives -6, so the result
            // is range-checked.
            instructions.Push(new ItemNode(ByteValue.ValidateRange(~param1.GetFormatter().GetValue(), this.token)));
            break;
         case OpcodeTable.OpCode.Or:
            this.checkOperands(new bool[] { param1.IsFormatted(), param2.IsFormatted() });
            instructions.Push(new ItemNode(param1.GetFormatter().GetValue() | param2.GetFormatter().GetValue()));
            break;
         case OpcodeTable.OpCode.LogicalOr:
            this.checkOperands(new bool[] { param1.IsFormatted(), param2.IsFormatted() });
            instructions.Push(new ItemNode(param1.GetFormatter().GetValue() == 0 && param2.GetFormatter().GetValue() == 0 ? 0 : 1));
            break;
            
         default:
            break;
      }
   }

   private void checkOperands(bool[] constRequired)
   {
      // The caller evaluates every flag before this runs, so an entry must not touch an operand
      // that may be null. Any false flag raises InvalidOperand naming the operator.
      if (constRequired.Any(delegate(bool c) { return c == false; }))
         ScriptException.ThrowAtSource(this.token, ScriptException.ErrorCode.InvalidOperand, new string[] { this.token.GetText() });
   }

   private sealed partial class OpcodeHolder
   {
      public OpcodeTable.OpCode Opcode;

      public bool Matches(OpcodeTable.OpCode op)
      {
         return op == this.Opcode;
      }
   }
}
