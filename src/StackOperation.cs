/*
 * Evaluates one operator of a constant expression at compile time. An instance carries the
 * operator's token, its opcode, a precedence for ordering, the number of operands it takes, and
 * the node that owns the expression. Execute pops that many ItemNodes from the shared value stack,
 * checks their kinds through checkOperands, and pushes one result; MemberAccess also links the
 * owner to the member it finds. IsSupportedOpcode is a static test of which opcodes this class
 * handles.
 */
using System;
using System.Collections.Generic;
using System.Linq;

sealed class StackOperation : PostfixNode
{
   /// <summary>
   /// Folds one operator at compile time. It pops the operator's operands from the value stack,
   /// checks their kinds, and pushes the constant result. Numeric operands (IsNumber) and text
   /// operands are the kinds used here; any other kind raises InvalidOperand.
   /// </summary>
   private OpcodeTable.OpCode op;
   /// <summary>
   /// Only stored and returned through GetPrecedence; this class does not compare it.
   /// </summary>
   private int precedence;
   /// <summary>
   /// 1 for unary, 2 for binary and 3 for the conditional; it decides how many operands Execute
   /// pops and, for Minus and Plus, which form is computed.
   /// </summary>
   private int paramCount;
   /// <summary>
   /// Used only by MemberAccess: it is compared with the accessed group and added as a child of the
   /// resolved member.
   /// </summary>
   private Node owner;

   public StackOperation(SourceToken token, int precedence, int paramCount, Node owner)
      : base(token)
   {
      this.op = token.GetOpCode();
      this.precedence = precedence;
      this.paramCount = paramCount;
      this.owner = owner;
   }

   public int GetPrecedence()
   {
      return precedence;
   }

   /// <summary>
   /// Returns true only for opcodes in the list below, matched by value through OpcodeHolder. Every
   /// opcode with a case in Execute is listed; Question is listed but has no case of its own.
   /// </summary>
   public static bool IsSupportedOpcode(OpcodeTable.OpCode op)
   {
      // Besides binary operators, the list holds the unary and ternary ones: Not, Complement,
      // Question and Conditional.
      OpcodeTable.OpCode[] operators = new OpcodeTable.OpCode[] { OpcodeTable.OpCode.And, OpcodeTable.OpCode.LogicalAnd, OpcodeTable.OpCode.Multiply, OpcodeTable.OpCode.Xor, OpcodeTable.OpCode.Conditional, OpcodeTable.OpCode.MemberAccess, 
      OpcodeTable.OpCode.Equal, OpcodeTable.OpCode.Not, OpcodeTable.OpCode.NotEqual, OpcodeTable.OpCode.Greater, OpcodeTable.OpCode.GreaterOrEqual, OpcodeTable.OpCode.ShiftRight, 
      OpcodeTable.OpCode.Less, OpcodeTable.OpCode.LessOrEqual, OpcodeTable.OpCode.ShiftLeft, OpcodeTable.OpCode.Minus, OpcodeTable.OpCode.Modulo, OpcodeTable.OpCode.Plus, 
      OpcodeTable.OpCode.Question, OpcodeTable.OpCode.Divide, OpcodeTable.OpCode.Complement, OpcodeTable.OpCode.Or, OpcodeTable.OpCode.LogicalOr};
      OpcodeHolder holder = new OpcodeHolder();
      holder.Opcode = op;
      return operators.Any(holder.Matches);
   }

   public void Execute(Stack<ItemNode> values)
   {
      ItemNode left, right, elseBranch;
      // The count is checked before any pop, so a short stack raises MissingOperand with the
      // operator's text and is left as it was.
      if (values.Count < this.paramCount)
      {
         ScriptException.ThrowAtSource(this.token, ScriptException.ErrorCode.MissingOperand, new string[] { this.token.GetText() });
      }
      // Operands were pushed left to right, so they come off in reverse. For c ? a : b the stack
      // holds c, a, b, and b is popped first into elseBranch. Slots beyond paramCount stay null.
      elseBranch = this.paramCount == 3 ? values.Pop() : null;
      right = this.paramCount >= 2 ? values.Pop() : null;
      left = this.paramCount >= 1 ? values.Pop() : null;

      switch(op)
      {
         // Bitwise results are pushed without ByteValue.ValidateRange, unlike the arithmetic
         // cases.
         case OpcodeTable.OpCode.And:
            this.checkOperands(new bool[] { left.IsNumber(), right.IsNumber() });
            values.Push(new ItemNode(left.GetNumber().GetValue() & right.GetNumber().GetValue()));
            break;
         // Both operands are already evaluated, so there is no short-circuit, and the result is
         // normalised to 0 or 1: 5 && 2 gives 1, and 5 && 0 gives 0.
         case OpcodeTable.OpCode.LogicalAnd:
            this.checkOperands(new bool[] { left.IsNumber(), right.IsNumber() });
            values.Push(new ItemNode(left.GetNumber().GetValue() == 0 || right.GetNumber().GetValue() == 0 ? 0 : 1));
            break;
         case OpcodeTable.OpCode.Multiply:
            this.checkOperands(new bool[] { left.IsNumber(), right.IsNumber() });
            // The product goes through ByteValue.ValidateRange with this token, which receives the
            // raw result before it is pushed.
            values.Push(new ItemNode(ByteValue.ValidateRange(left.GetNumber().GetValue() * right.GetNumber().GetValue(), this.token)));
            break;
         case OpcodeTable.OpCode.Xor:
            this.checkOperands(new bool[] { left.IsNumber(), right.IsNumber() });
            values.Push(new ItemNode(left.GetNumber().GetValue() ^ right.GetNumber().GetValue()));
            break;
         case OpcodeTable.OpCode.Conditional:
            // The second flag reads as (both branches are numbers) or (either branch is text),
            // because && binds tighter than ||; a single text branch is enough to pass.
            this.checkOperands(new bool[] { left.IsNumber(), right.IsNumber() && elseBranch.IsNumber() || right.IsText() || elseBranch.IsText() });
            // A zero condition selects elseBranch, the branch after the colon, and the chosen node
            // is pushed unchanged: 0 ? 4 : 9 gives 9.
            values.Push(left.GetNumber().GetValue() == 0 ? elseBranch : right);
            break;
         case OpcodeTable.OpCode.MemberAccess:
            // The left operand must be block content and the member name on the right must be
            // skipped, so only the right operand's token is used.
            this.checkOperands(new bool[] { left.IsBlockContent(), right.IsSkipped() });
            // The cast throws InvalidCastException if the block content is not a GroupNode.
            GroupNode group = (GroupNode)left.GetContent();
            // The third argument is true when the group is not the owner's own group.
            // That group is the owner itself if it is a GroupNode, otherwise its binder; any
            // other type fails the SourceUnit cast.
            Node sym = group.CreateNode(right.GetToken(), false, !ReferenceEquals(group, owner is GroupNode ? owner : ((SourceUnit)owner).GetBinder()), null);
            // Only a PatternNode is accepted as a member; any other node raises InvalidOperand.
            this.checkOperands(new bool[] { sym is PatternNode });
            values.Push(new ItemNode(sym));
            // The push happens first; afterwards the owner is added as a child of the member node.
            sym.AddChild(owner);
            break;
         case OpcodeTable.OpCode.Equal:
            // The kind of the left operand picks the numeric or the text comparison, and the right
            // operand must then match it or InvalidOperand follows.
            if (left.IsNumber())
            {
               checkOperands(new bool[] { left.IsNumber(), right.IsNumber() });
               values.Push(new ItemNode(left.GetNumber().GetValue() == right.GetNumber().GetValue() ? 1 : 0));
            }
            else
            {
               checkOperands(new bool[] { left.IsText(), right.IsText() });
               // Text equality uses string ==, an ordinal comparison of characters.
               values.Push(new ItemNode(left.GetText() == right.GetText() ? 1 : 0));
            }
            break;
         case OpcodeTable.OpCode.Not:
            this.checkOperands(new bool[] { left.IsNumber() });
            // Nonzero becomes 0 and zero becomes 1: !7 gives 0, and !0 gives 1.
            values.Push(new ItemNode(left.GetNumber().GetValue() != 0 ? 0 : 1));
            break;
         case OpcodeTable.OpCode.NotEqual:
            if (left.IsNumber())
            {
               checkOperands(new bool[] { left.IsNumber(), right.IsNumber() });
               values.Push(new ItemNode(left.GetNumber().GetValue() == right.GetNumber().GetValue() ? 0 : 1));
            }
            else
            {
               checkOperands(new bool[] { left.IsText(), right.IsText() });
               values.Push(new ItemNode(left.GetText() != right.GetText() ? 1 : 0));
            }
            break;
         case OpcodeTable.OpCode.Greater:
            if (left.IsNumber())
            {
               checkOperands(new bool[] { left.IsNumber(), right.IsNumber() });
               values.Push(new ItemNode(left.GetNumber().GetValue() > right.GetNumber().GetValue() ? 1 : 0));
            }
            else
            {
               checkOperands(new bool[] { left.IsText(), right.IsText() });
               // String.CompareTo with a string argument compares by the current culture, unlike
               // the ordinal test used for Equal and NotEqual.
               values.Push(new ItemNode(left.GetText().CompareTo(right.GetText()) > 0 ? 1 : 0));
            }
            break;
         case OpcodeTable.OpCode.GreaterOrEqual:
            if (left.IsNumber())
            {
               checkOperands(new bool[] { left.IsNumber(), right.IsNumber() });
               // Written as not-less: 3 >= 3 tests 3 < 3, which is false, so 1 is pushed.
               values.Push(new ItemNode(left.GetNumber().GetValue() < right.GetNumber().GetValue() ? 0 : 1));
            }
            else
            {
               checkOperands(new bool[] { left.IsText(), right.IsText() });
               values.Push(new ItemNode(left.GetText().CompareTo(right.GetText()) < 0 ? 0 : 1));
            }
            break;
         case OpcodeTable.OpCode.ShiftRight:
            this.checkOperands(new bool[] { left.IsNumber(), right.IsNumber() });
            // The shifted value is range-checked like the other arithmetic results.
            values.Push(new ItemNode(ByteValue.ValidateRange(left.GetNumber().GetValue() >> right.GetNumber().GetValue(), this.token)));
            break;
         case OpcodeTable.OpCode.Less:
            if (left.IsNumber())
            {
               checkOperands(new bool[] { left.IsNumber(), right.IsNumber() });
               values.Push(new ItemNode(left.GetNumber().GetValue() < right.GetNumber().GetValue() ? 1 : 0));
            }
            else
            {
               checkOperands(new bool[] { left.IsText(), right.IsText() });
               values.Push(new ItemNode(left.GetText().CompareTo(right.GetText()) < 0 ? 1 : 0));
            }
            break;
         case OpcodeTable.OpCode.LessOrEqual:
            if (left.IsNumber())
            {
               checkOperands(new bool[] { left.IsNumber(), right.IsNumber() });
               // Written as not-greater: 2 <= 5 tests 2 > 5, which is false, so 1 is pushed.
               values.Push(new ItemNode(left.GetNumber().GetValue() > right.GetNumber().GetValue() ? 0 : 1));
            }
            else
            {
               checkOperands(new bool[] { left.IsText(), right.IsText() });
               values.Push(new ItemNode(left.GetText().CompareTo(right.GetText()) > 0 ? 0 : 1));
            }
            break;
         case OpcodeTable.OpCode.ShiftLeft:
            this.checkOperands(new bool[] { left.IsNumber(), right.IsNumber() });
            values.Push(new ItemNode(ByteValue.ValidateRange(left.GetNumber().GetValue() << right.GetNumber().GetValue(), this.token)));
            break;
         case OpcodeTable.OpCode.Minus:
            bool[] minusConstRequired = new bool[] { left.IsNumber() };
            // With one operand this is negation and right is null. That is why right is checked
            // separately, and only in the binary branch; putting it in this array would
            // dereference null.
            this.checkOperands(minusConstRequired);
            if (this.paramCount == 1)
            {
               values.Push(new ItemNode(ByteValue.ValidateRange(-left.GetNumber().GetValue(), this.token)));
            }
            else
            {
               minusConstRequired = new bool[] { right.IsNumber() };
               this.checkOperands(minusConstRequired);
               values.Push(new ItemNode(ByteValue.ValidateRange(left.GetNumber().GetValue() - right.GetNumber().GetValue(), this.token)));
            }
            break;
         case OpcodeTable.OpCode.Modulo:
            this.checkOperands(new bool[] { left.IsNumber(), right.IsNumber() });
            // A zero divisor raises DivisionByZero before the remainder is taken, so % never sees
            // 0.
            if (right.GetNumber().GetValue() == 0)
            {
               ScriptException.ThrowAtSource(this.token, ScriptException.ErrorCode.DivisionByZero, new string[0]);
            }
            // The remainder is pushed without ByteValue.ValidateRange.
            values.Push(new ItemNode(left.GetNumber().GetValue() % right.GetNumber().GetValue()));
            break;
         case OpcodeTable.OpCode.Plus:
            // A numeric left operand means unary plus or numeric addition. Otherwise both operands
            // must be text and are concatenated; unary plus on text is an invalid operand.
            if (left.IsNumber())
            {
               checkOperands(new bool[] { left.IsNumber() });
               if (this.paramCount == 1)
               {
                  values.Push(new ItemNode(left.GetNumber().GetValue()));
               }
               else
               {
                  checkOperands(new bool[] { right.IsNumber() });
                  values.Push(new ItemNode(ByteValue.ValidateRange(left.GetNumber().GetValue() + right.GetNumber().GetValue(), this.token)));
               }
            }
            else
            {
               // paramCount == 2 is evaluated before right.IsText(), so for unary plus the &&
               // stops before touching the null right operand, and the false flag raises
               // InvalidOperand.
               checkOperands(new bool[] { left.IsText(), this.paramCount == 2 && right.IsText() });
               // Concatenation: "ab" + "cd" gives "abcd".
               values.Push(new ItemNode(left.GetText() + right.GetText()));
            }
            break;
         case OpcodeTable.OpCode.Divide:
            this.checkOperands(new bool[] { left.IsNumber(), right.IsNumber() });
            if (right.GetNumber().GetValue() == 0)
            {
               ScriptException.ThrowAtSource(this.token, ScriptException.ErrorCode.DivisionByZero, new string[0]);
            }
            // A zero divisor is caught above; the quotient is pushed without a range check.
            values.Push(new ItemNode(left.GetNumber().GetValue() / right.GetNumber().GetValue()));
            break;
         case OpcodeTable.OpCode.Complement:
            this.checkOperands(new bool[] { left.IsNumber() });
            // The complement is range-checked: ~0 is -1 before ByteValue.ValidateRange sees it.
            values.Push(new ItemNode(ByteValue.ValidateRange(~left.GetNumber().GetValue(), this.token)));
            break;
         case OpcodeTable.OpCode.Or:
            this.checkOperands(new bool[] { left.IsNumber(), right.IsNumber() });
            values.Push(new ItemNode(left.GetNumber().GetValue() | right.GetNumber().GetValue()));
            break;
         case OpcodeTable.OpCode.LogicalOr:
            this.checkOperands(new bool[] { left.IsNumber(), right.IsNumber() });
            // Normalised like LogicalAnd: 0 || 3 gives 1, and 0 || 0 gives 0.
            values.Push(new ItemNode(left.GetNumber().GetValue() == 0 && right.GetNumber().GetValue() == 0 ? 0 : 1));
            break;
            
         default:
            break;
      }
   }

   /// <summary>
   /// Every flag is computed by the caller before this runs, so a flag expression must not itself
   /// dereference an operand that may be null; any false flag raises InvalidOperand naming the
   /// operator.
   /// </summary>
   private void checkOperands(bool[] flags)
   {
      if (flags.Any(delegate(bool c) { return c == false; }))
         ScriptException.ThrowAtSource(this.token, ScriptException.ErrorCode.InvalidOperand, new string[] { this.token.GetText() });
   }

   /// <summary>
   /// Carries the opcode into the instance method used as the Any predicate in IsSupportedOpcode.
   /// </summary>
   private sealed class OpcodeHolder
   {
      public OpcodeTable.OpCode Opcode;

      public bool Matches(OpcodeTable.OpCode op)
      {
         return op == this.Opcode;
      }
   }
}
