/*
 * Turns a run of tokens into one ArgumentBinding tree. Non-empty input goes to build, which has
 * toPostfix reorder the tokens with an operator stack so that parentheses and precedence hold.
 * build then walks the postfix list with an operand stack: bindings are pushed, and each
 * OpcodeExecutor consumes operands from it and may set hasEffect. Empty input leaves root null.
 */
using System.Collections.Generic;
using System.Linq;

sealed class ExpressionTree
{
   private SourceToken[] sources;
   /// <summary>
   /// Set only through the ref argument of Execute during build.
   /// </summary>
   private bool hasEffect;
   private SourceUnit unit;
   private ArgumentBinding root;

   public ExpressionTree(SourceToken[] sources, Scope symbols, SourceUnit unit, bool requireEffect)
   {
      this.sources = sources;
      this.unit = unit;
      if (Helpers.HasAny<SourceToken>(sources))
      {
         build(symbols, requireEffect);
         return;
      }
      // With no tokens nothing is parsed, so GetRoot returns null and callers must allow for that.
      root = null;
   }

   private void build(Scope symbols, bool requireEffect)
   {
      Stack<ArgumentBinding> operands = new Stack<ArgumentBinding>();
      // Markers never reach this list, so each node that is not a binding is an OpcodeExecutor.
      foreach (SourceNode node in toPostfix(symbols))
      {
         if (node is ArgumentBinding)
         {
            operands.Push((ArgumentBinding)node);
         }
         else
         {
            ((OpcodeExecutor)node).Execute(operands, ref hasEffect);
         }
      }
      // A well-formed expression reduces to exactly one operand; any other count, such as two
      // adjacent values a b leaving 2, is InvalidExpression at the first token.
      if (operands.Count != 1)
      {
         ScriptException.ThrowAtSource(sources.First(), ScriptException.ErrorCode.InvalidExpression, new string[0]);
      }
      root = operands.Pop();
      // A bare symbol is accepted even without an effect; any other effect-free expression is
      // rejected when requireEffect is set.
      if (requireEffect && !hasEffect && !root.IsSymbolArgument())
      {
         ScriptException.ThrowAtSource(sources.First(), ScriptException.ErrorCode.ExpressionHasNoEffect, new string[0]);
      }
   }

   public ArgumentBinding GetRoot()
   {
      return root;
   }

   public SourceToken[] GetSources()
   {
      return sources;
   }

   /// <summary>
   /// Shunting-yard ordering: a * (b + c) gives a b c + *, because + sits above the open marker
   /// until the close paren moves it out, and * leaves at the end.
   /// </summary>
   private SourceNode[] toPostfix(Scope symbols)
   {
      List<SourceNode> output = new List<SourceNode>();
      Stack<SourceNode> operators = new Stack<SourceNode>();
      TokenReader reader = new TokenReader(sources);

      while (!reader.AtEnd())
      {
         if (reader.Current().Is(new Markers.TokenKind[] { Markers.TokenKind.OpenParen }))
         {
            operators.Push(new SourceNode(reader.Current()));
            reader.Skip(1);
         }
         else if (reader.Current().Is(new Markers.TokenKind[] { Markers.TokenKind.CloseParen }))
         {
            while (operators.Any() && !operators.Peek().IsOpenMarker())
            {
               output.Add(operators.Pop());
            }
            // A close paren with no marker left raises UnbalancedParentheses at itself; a marker
            // that is found is discarded.
            if (operators.Any())
            {
               operators.Pop();
            }
            else
            {
               ScriptException.ThrowAtSource(reader.Current(), ScriptException.ErrorCode.UnbalancedParentheses, new string[0]);
            }
            reader.Skip(1);
         }
         else if (reader.Current().Is(SourceToken.TokenFlag.Operator))
         {
            // Precedence, argument count and the EndsOperand flag all depend on the preceding
            // token as well as on the opcode.
            OpcodeExecutor executor = new OpcodeExecutor(reader.Current(),
               OpcodeTable.GetPrecedence(reader.Current().GetOpCode(), reader.Previous()),
               OpcodeTable.GetArgumentCount(reader.Current().GetOpCode(), false, reader.Previous()),
               OpcodeTable.EndsOperand(reader.Previous()),
               unit);
            // Operators with an equal or higher GetPrecedence leave first, so equal ranks group left
            // to right: a - b - c becomes a b - c -.
            while (operators.Any() && !operators.Peek().IsOpenMarker() && ((OpcodeExecutor)operators.Peek()).GetPrecedence() >= executor.GetPrecedence())
            {
               output.Add(operators.Pop());
            }
            operators.Push(executor);
            reader.Skip(1);
         }
         else if (reader.Current().IsValue())
         {
            SourceToken name = reader.Current();
            // Previous is null at the first token, hence the null test before checking for a
            // member access.
            bool afterDot = reader.Previous() != null && reader.Previous().Is(OpcodeTable.OpCode.MemberAccess);
            reader.Skip(1);
            if (reader.Current().Is(new Markers.TokenKind[] { Markers.TokenKind.SquareOpen }))
            {
               output.Add(new ArgumentBinding(name, symbols, unit, afterDot, reader.ReadBlocks(false), null));
            }
            else if (reader.Current().Is(new Markers.TokenKind[] { Markers.TokenKind.OpenParen }))
            {
               output.Add(new ArgumentBinding(name, symbols, unit, afterDot, null, reader.ReadGroups()));
            }
            else
            {
               output.Add(new ArgumentBinding(name, symbols, unit, afterDot, null, null));
            }
         }
         else
         {
            ScriptException.ThrowAtSource(reader.Current(), ScriptException.ErrorCode.UnexpectedToken, new string[0]);
         }
      }

      while (operators.Any())
      {
         SourceNode node = operators.Pop();
         // A marker still on the stack at the end is an open parenthesis with no close, and it is
         // reported at its own token.
         if (node.IsOpenMarker())
         {
            ScriptException.ThrowAtSource(node.GetSource(), ScriptException.ErrorCode.UnbalancedParentheses, new string[0]);
         }
         output.Add(node);
      }
      return output.ToArray();
   }
}
