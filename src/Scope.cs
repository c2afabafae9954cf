/*
 * Holds the symbols of one lexical level in insertion order, with a link to an enclosing Scope.
 * Lookups search this level first and then climb the parent chain, so inner names shadow outer
 * ones. FindEntry reports a miss as null, while Resolve and ResolveHandle raise a ScriptException.
 */
using System.Collections.Generic;
using System.Linq;

sealed class Scope
{
   private Scope parent;
   private List<Node> symbols = new List<Node>();
   public Scope(Scope parent)
   {
      this.parent = parent;
   }

   public Node[] GetItems()
   {
      return symbols.ToArray();
   }

   public IndexedNode[] GetParameters()
   {
      // Keeps only IndexedNode entries, in the order they were added.
      return this.symbols.Where(delegate(Node s) { return s is IndexedNode; }).Cast<IndexedNode>().ToArray();
   }

   public int GetTotalSize()
   {
      // Sums this level only; symbols in parent scopes are not counted, and an empty scope gives
      // 0.
      return this.symbols.Select(delegate(Node s) { return s.GetSize(); }).Sum();
   }

   public void Add(Node s)
   {
      this.symbols.Add(s);
   }

   public void AddRange(Node[] symbols)
   {
      this.symbols.AddRange(symbols);
   }

   /// <summary>
   /// The first match in insertion order wins. When parameters are given, a SourceUnit matches only
   /// by signature, and one with null parameters is skipped. Returns null when no scope in the
   /// chain matches, unlike Resolve.
   /// </summary>
   public Node FindEntry(string name, IndexedNode[] parameters)
   {
      foreach (Node s in symbols)
      {
         // Without parameters, SourceUnits are matched by name like any other node.
         if (s is SourceUnit && parameters != null)
         {
            SourceUnit unit = (SourceUnit)s;
            if (unit.GetParameters() == null || !unit.MatchesSignature(name, parameters))
            {
               continue;
            }
            return s;
         }
         if (s.GetName() == name)
         {
            return s;
         }
      }

      if (this.parent != null)
      {
         return this.parent.FindEntry(name, parameters);
      }
      return null;
   }

   public GroupNode ResolveHandle(SourceToken source)
   {
      SourceHolder holder = new SourceHolder();
      holder.Source = source;
      // List.Find returns the first node in this level whose name equals the token text, or null.
      Node symbol = this.symbols.Find(holder.Matches);
      if (symbol != null)
      {
         // The cast throws InvalidCastException if the name belongs to a node that is not a
         // GroupNode.
         return (GroupNode)symbol;
      }
      symbol = (this.parent == null ? null : parent.ResolveHandle(holder.Source));
      if (symbol == null)
      {
         ScriptException.ThrowAtSource(holder.Source, ScriptException.ErrorCode.UndefinedGroup, new string[] { holder.Source.GetText() });
      }
      return (GroupNode)symbol;
   }

   public Node Resolve(SourceToken source, bool searchParent, bool checkHidden, ExpressionTree[] arguments)
   {
      Node value = null;
      foreach (Node s in symbols)
      {
         // With arguments, a SourceUnit is chosen only through MatchesDefinitions and is never
         // matched by name alone.
         if (s is SourceUnit && arguments != null)
         {
            if (!((SourceUnit)s).MatchesDefinitions(source.GetText(), arguments))
            {
               continue;
            }
            value = s;
            break;
         }
         if (s.GetName() == source.GetText())
         {
            value = s;
            break;
         }
      }

      if (value != null)
      {
         // Optional symbols pass even when hidden; the check runs at whichever level found the
         // symbol, because checkHidden is passed up the chain.
         if (checkHidden && !value.IsOptional() && value.IsHidden())
         {
            ScriptException.ThrowAtSource(source, ScriptException.ErrorCode.SymbolNotAccessible, new string[] { value.GetName() });
         }
         return value;
      }
      // With searchParent false, a miss in this level raises UndefinedSymbol at once.
      if (searchParent)
      {
         value = (this.parent == null ? null : parent.Resolve(source, searchParent, checkHidden, arguments));
      }
      if (value == null)
      {
         ScriptException.ThrowAtSource(source, ScriptException.ErrorCode.UndefinedSymbol, new string[] { source.GetText() });
      }
      return value;
   }

   private sealed class SourceHolder
   {
      public SourceToken Source;

      public bool Matches(Node s)
      {
         return s.GetName() == this.Source.GetText();
      }
   }
}
