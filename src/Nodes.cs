/*
 * Models compiled script symbols as nodes and writes them out as indented text blocks. Node holds
 * a source token, a unique key, fixed flags, an output state, and lists of filter groups and child
 * nodes; whether a node has an effect is worked out recursively from these. GroupNode reads a
 * token span into its own nested scope and copies its parent's items and symbols. It then drives
 * its source units through statement binding, dependency collection or body rendering, and emits
 * declaration and trailing blocks. IndexedNode compares and matches an operand that has constant
 * indices. IndentedWriter gathers lines, inserts blank separators, indents between marker lines
 * and aligns some blocks.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// An operand with constant index values that are evaluated once, in the constructor. All three
/// base flags are false.
/// </summary>
sealed class IndexedNode : Node
{
    /// <summary>
    /// indices stays null when no index expressions are given.
    /// </summary>
    Operand operand; int[] indices; int position;
    public IndexedNode(SourceToken token, Operand operand, Expression[] indexExpressions, int position)
        : base(token, false, false, false)
    {
        this.operand = operand;

        // Each index expression must carry a number. For example, expressions holding 1 and 2 give
        // indices {1, 2}.
        if (indexExpressions != null)
            indices = indexExpressions.Select(GetIndexValue).ToArray();

        this.position = position;
    }

    public Operand GetMode() => operand;

    /// <summary>
    /// Returns the evaluated indices, or null when none were given.
    /// </summary>
    public int[] GetLengths() => indices;

    public int GetPosition() => position;

    /// <summary>
    /// True when both operands are direct values, or when this operand is a reference and the same as
    /// the other's. Otherwise it needs to be an array, the same operand and equal indices.
    /// </summary>
    public bool IsEquivalentTo(IndexedNode other)
    {
        // If both operands are direct values, the result is true. A reference operand that is the
        // same as the other's also gives true. Otherwise an array operand must be the same as the
        // other's, with equal indices in order. For example, {1, 2} against {1, 2} is true, but
        // {1, 2} against {1, 3} is false.
        if (!operand.IsDirectValue() || !other.operand.IsDirectValue()) {
            if (!operand.IsReference() || !operand.IsSameAs(other.operand)) {
                return operand.IsArray() && operand.IsSameAs(other.operand) && indices.SequenceEqual(other.indices);
            }
        }

        return true;
    }

    /// <summary>
    /// Checks the root binding of the tree against the operand kind. Byte needs a numeric binding,
    /// and Word accepts a numeric binding or a text conversion. Reference and array kinds need the
    /// binding's access info to hold the very same reference object, because ReferenceEquals is
    /// used rather than equality. The array kinds also need a fixed length, with lengths equal to
    /// the indices element by element. Any other kind never matches.
    /// </summary>
    public bool Matches(ExpressionTree tree)
    {
        ArgumentBinding binding = tree.GetRoot();

        switch (operand.GetKind()) {
            case Operand.OperandKind.Byte: return binding.IsNumeric();
            case Operand.OperandKind.Word: return binding.IsNumeric() || binding.IsTextConversion();
            case Operand.OperandKind.Reference: return binding.IsNullable() && ReferenceEquals(binding.GetAccessInfo().GetReference(), operand.GetReference());
            case Operand.OperandKind.ByteArray: case Operand.OperandKind.WordArray: case Operand.OperandKind.ReferenceArray: return binding.IsFixedLength() && ReferenceEquals(binding.GetAccessInfo().GetReference(), operand.GetReference()) && binding.GetLengths().SequenceEqual(indices);
            default: return false;
        }
    }

    public string ToDisplayString()
    {
        // The indices are joined as two-digit uppercase hex with no separator, so {10, 255} gives
        // "0AFF". With no indices, hex is null and the array formats print it as empty.
        string hex = indices != null ? string.Join(string.Empty, indices.Select(FormatByte)) : null;

        // Each kind has its own template filled with the node's name. The reference kinds also
        // print the operand reference's name, and an unknown kind gives null.
        switch (operand.GetKind()) {
            case Operand.OperandKind.Byte:
                return string.Format("b≡bz(byte){0}", name);
            case Operand.OperandKind.Word:
                return string.Format("b≡bw(byte){0}", name);
            case Operand.OperandKind.Reference:
                return string.Format("b≡bv(byte){0} ≡bv EQ({1})", operand.GetReference().GetName(), name);
            case Operand.OperandKind.ByteArray:
                return string.Format(string.Format("b≡by(byte){0} & {1}", name, hex));
            case Operand.OperandKind.WordArray:
                return string.Format(string.Format("b≡bx(byte){0} & {1}", name, hex));
            case Operand.OperandKind.ReferenceArray:
                return string.Format(string.Format("b≡bv(byte){0} ≡bv EQ&({1} ≡ {2})", operand.GetReference().GetName(), name, hex));
            default:
                return null;
        }
    }

    /// <summary>
    /// Byte maps to "EQ" and the other five listed kinds map to "NE". Any other kind gives null.
    /// </summary>
    public string GetKindLabel()
    {
        switch (operand.GetKind()) {
            case Operand.OperandKind.Byte:
                return "EQ";
            case Operand.OperandKind.Word: case Operand.OperandKind.Reference: case Operand.OperandKind.ByteArray: case Operand.OperandKind.WordArray: case Operand.OperandKind.ReferenceArray:
                return "NE";
            default:
                return null;
        }
    }

    /// <summary>
    /// The size is fixed at 2. An indexed node has no declaration or trailing lines of its own.
    /// </summary>
    public override int GetSize() => 2;
    public override string[] GetDeclarationLines() => null;
    public override string[] GetTrailingLines() => null;
    public override Node[] GetChildren()
    {
        // The node lists only itself, and only while it has no effect and its name is not "0". A
        // node named "0" always gives an empty array.
        return !HasEffect() && name != "0" ? new Node[] { this } : new Node[0];
    }

    static int GetIndexValue(Expression expression) => expression.GetNumber().GetValue();
    /// <summary>
    /// For example, 10 gives "0A". Values above 255 give more than two digits.
    /// </summary>
    static string FormatByte(int value) => $"{value:X2}";
}

/// <summary>
/// Base node. The name is the token's text, and the key comes from UniqueNameGenerator once, at
/// construction. The three flags never change afterwards; the state and both lists do.
/// </summary>
abstract class Node
{
    protected SourceToken source;
    protected string name;
    protected bool isOptional;
    protected bool isRequired;
    protected bool isHidden;
    /// <summary>
    /// Set by IndentedWriter when this node's declaration or trailing lines are emitted.
    /// </summary>
    protected NodeState state;
    protected string key;

    public Node(SourceToken token, bool optional, bool required, bool hidden)
    {
        source = token;
        name = token.GetText();
        isOptional = optional;
        isRequired = required;
        isHidden = hidden;
        key = UniqueNameGenerator.CreateUniqueName(name);
    }

    public SourceToken GetSource() => source;

    public string GetName() => name;

    public string GetKey() => key;

    public bool IsOptional() => isOptional;

    public bool IsRequired() => isRequired;

    public bool IsHidden() => isHidden;

    public NodeState GetState() => state;

    public void SetState(NodeState value) => state = value;

    /// <summary>
    /// True when any filter group other than this node itself has an effect.
    /// </summary>
    public bool HasActiveFilter() => filters.Exists(IsActiveFilter);

    public abstract string[] GetTrailingLines();

    public abstract int GetSize();

    public abstract string[] GetDeclarationLines();

    public abstract Node[] GetChildren();

    /// <summary>
    /// True in any of three cases: the node is a SourceUnit that is an empty root, it is a
    /// GroupNode whose FindFirstItem finds a unit, or any child other than itself has an effect.
    /// The check recurses through the children.
    /// </summary>
    public bool HasEffect() => (this as SourceUnit)?.IsEmptyRoot() == true || (this as GroupNode)?.FindFirstItem() != null || children.Exists(IsActiveChild);

    /// <summary>
    /// filters are the groups that inherited this node (see GroupNode.InheritParent). children are
    /// the nodes that use it, such as those added through NotifyItems.
    /// </summary>
    protected List<GroupNode> filters = new List<GroupNode>();
    protected List<Node> children = new List<Node>();

    public void AddFilter(GroupNode filter) { filters.Add(filter); }

    public void AddChild(Node child) { children.Add(child); }

    /// <summary>
    /// Both predicates skip the node itself, so a node that is its own filter or child does not
    /// count toward its own effect.
    /// </summary>
    bool IsActiveFilter(GroupNode filter) { return filter != this && filter.HasEffect(); }
    bool IsActiveChild(Node child) { return child != this && child.HasEffect(); }

    /// <summary>
    /// A new node holds 0, which is neither state.
    /// </summary>
    public enum NodeState { Declared = 1, Referenced }
}

/// <summary>
/// A named group with a scope nested in the outer symbols. When a parent is given, Compile copies
/// the parent's items and symbols into this group.
/// </summary>
sealed class GroupNode : Node
{
    Scope symbols; GroupNode parent; SourceToken[] tokens;
    /// <summary>
    /// Holds the source units added directly, plus those copied from the parent.
    /// </summary>
    List<SourceUnit> items = new List<SourceUnit>();

    public GroupNode(SourceToken token, GroupNode parent, SourceToken[] tokens, Scope outerSymbols)
        : base(token, false, false, false)
    {
        symbols = new Scope(outerSymbols);
        this.parent = parent;
        this.tokens = tokens;
    }

    public SourceUnit[] GetItems() => items.ToArray();

    public void AddItem(SourceUnit unit, SourceToken token)
    {
        // Throws DuplicateBinding at the token when any existing item already has this group as
        // its binder, whatever the new unit is.
        if (items.Any(IsBoundHere)) ScriptException.ThrowAtSource(token, ScriptException.ErrorCode.DuplicateBinding, new string[0]);
        items.Add(unit);
    }

    public void Compile()
    {
        // The inheritance runs before reading, so inherited symbols are in scope for this group's
        // own statements.
        if (parent != null) InheritParent();

        TokenReader reader = new TokenReader(tokens);

        while (!reader.AtEnd()) {
            // A ScriptException ends only the current statement, and the loop goes on reading from
            // where the reader stands.
            try {
                // The modifiers are reset for each statement.
                bool isStatic = false; bool isConst = false;

                // static and const may come in either order, but each at most once per statement.
                // A repeat throws DuplicateStatic or DuplicateConst.
                while (reader.Current().Is(KeywordTable.Keyword.Static) || reader.Current().Is(KeywordTable.Keyword.Const)) {
                    switch (reader.Current().GetKeyword()) {
                        case KeywordTable.Keyword.Static:
                            if (isStatic) ScriptException.ThrowAtSource(reader.Current(), ScriptException.ErrorCode.DuplicateStatic, new string[0]);
                            isStatic = true; break;
                        case KeywordTable.Keyword.Const:
                            if (isConst) ScriptException.ThrowAtSource(reader.Current(), ScriptException.ErrorCode.DuplicateConst, new string[0]);
                            isConst = true; break;
                    }

                    reader.Skip(1);
                }

                // A byte or word keyword followed by an identifier and an open parenthesis, or
                // void, starts a routine declaration. A bare byte or word declares members with
                // their scalar and array kinds. An identifier starts member uses, and anything
                // else is an UnexpectedToken.
                if (reader.Current().Is(KeywordTable.Keyword.Label))
                    reader.RegisterTargets(symbols, isStatic, isConst, true, this);
                else if ((reader.Current().Is(KeywordTable.Keyword.Byte) || reader.Current().Is(KeywordTable.Keyword.Word)) && reader.PeekAhead(1).Is(SourceToken.TokenFlag.Identifier) && reader.PeekAhead(2).Is(Markers.TokenKind.OpenParen) || reader.Current().Is(KeywordTable.Keyword.Void))
                    reader.ReadTypeDecl(symbols, isStatic, isConst, this);
                else if (reader.Current().Is(KeywordTable.Keyword.Byte))
                    reader.ReadDeclaredMembers(symbols, isStatic, isConst, true, Operand.OperandKind.Byte, Operand.OperandKind.ByteArray, this);
                else if (reader.Current().Is(KeywordTable.Keyword.Word))
                    reader.ReadDeclaredMembers(symbols, isStatic, isConst, true, Operand.OperandKind.Word, Operand.OperandKind.WordArray, this);
                else if (reader.Current().Is(SourceToken.TokenFlag.Identifier))
                    reader.ReadMemberUses(symbols, isStatic, isConst, true, this, this);
                else ScriptException.ThrowAtSource(reader.Current(), ScriptException.ErrorCode.UnexpectedToken, new string[0]);
            } catch (ScriptException) { }
        }
    }

    public void FinalizeItems()
    {
        items.ForEach(unit => unit.BindStatements());
        // The matching symbols are copied before the loop, so binding can change the scope without
        // disturbing the iteration.
        symbols.GetItems().Where(node => node is SourceUnit).ToArray().ToList().ForEach(node => ((SourceUnit)node).BindStatements());
    }

    public void ReleaseItems()
    {
        // At the time of the call, ready units collect their dependencies here, while CloseItems
        // renders the bodies of units that are not ready.
        items.Where(unit => unit.IsReady()).ToArray().ToList().ForEach(unit => unit.CollectDependencies());
        symbols.GetItems().Where(node => node is SourceUnit unit && unit.IsReady()).ToArray().ToList().ForEach(node => ((SourceUnit)node).CollectDependencies());
    }

    public void CloseItems()
    {
        items.Where(unit => !unit.IsReady()).ToArray().ToList().ForEach(unit => unit.RenderBody());
        symbols.GetItems().Where(node => node is SourceUnit unit && !unit.IsReady()).ToArray().ToList().ForEach(node => ((SourceUnit)node).RenderBody());
    }

    public Node CreateNode(SourceToken token, bool writable, bool required, ExpressionTree[] arguments)
    {
        // Resolution happens in this group's scope, which falls back to the outer symbols it was
        // built with.
        Node node = symbols.Resolve(token, false, writable, arguments);

        // A required lookup fails with SymbolNotAccessible, naming the token, when the resolved node is
        // not marked required.
        if (required && !node.IsRequired())
            ScriptException.ThrowAtSource(token, ScriptException.ErrorCode.SymbolNotAccessible, new string[] { token.GetText() });

        return node;
    }

    void InheritParent()
    {
        // Items and symbols are copied, not shared; later changes to the parent do not reach this
        // group.
        items.AddRange(parent.GetItems());

        foreach (Node node in parent.symbols.GetItems()) {
            symbols.Add(node);

            // The inherited symbols and the parent get this group as a filter, so their
            // HasActiveFilter becomes true once this group has an effect.
            node.AddFilter(this);
        }

        parent.AddFilter(this);
    }

    public void NotifyItems(Node node)
    {
        // Every item gains the node as a child, so each item has an effect whenever the node has
        // one.
        ItemNotifier notifier = new ItemNotifier();
        notifier.node = node;
        items.ForEach(notifier.Notify);
    }

    public override int GetSize()
    {
        // Only ArrayValue symbols count. For example, arrays of size 4 and 6 give 10, and a group
        // with no arrays gives 0.
        return symbols.GetItems().Where(node => node is ArrayValue).Sum(node => node.GetSize());
    }

    public SourceUnit FindFirstItem()
    {
        // Returns the first SourceUnit in scope that is an empty root, or null.
        // GroupNode.HasEffect depends on this result.
        return (SourceUnit)symbols.GetItems().FirstOrDefault(node => node is SourceUnit unit && unit.IsEmptyRoot());
    }

    public override string[] GetDeclarationLines()
    {
        IndentedWriter writer = new IndentedWriter();

        writer.AppendLines(IndentedWriter.FormatBanner(true, ";Εκχώρηση {0}:", new object[] { name }));

        // Lines are counted after the banner. If nothing follows it, the method returns null, so a
        // group with nothing to declare emits no banner.
        int start = writer.GetLines().Length;

        // Arrays come first and then source units, each only if it has an effect and is not yet
        // Declared. AppendNodeLines marks them Declared, so a second call skips them.
        writer.AppendNodeLines(symbols.GetItems().Where(node => node is ArrayValue && node.HasEffect() && node.GetState() != NodeState.Declared).ToArray());
        writer.AppendNodeLines(items.Concat(symbols.GetItems()).Where(node => node is SourceUnit && node.HasEffect() && node.GetState() != NodeState.Declared).ToArray());

        return writer.GetLines().Length != start ? writer.GetLines() : null;
    }

    public override string[] GetTrailingLines()
    {
        IndentedWriter writer = new IndentedWriter();

        writer.AppendLines(IndentedWriter.FormatBanner(true, ";Αναφορά {0}:", new object[] { name }));

        int start = writer.GetLines().Length;

        // Takes every item and symbol with an effect that is not yet Referenced.
        // AppendNodeRawLines marks each emitted one Referenced.
        writer.AppendNodeRawLines(items.Concat(symbols.GetItems()).Where(node => node.HasEffect() && node.GetState() != NodeState.Referenced).ToArray());

        return writer.GetLines().Length != start ? writer.GetLines() : null;
    }

    public override Node[] GetChildren()
    {
        ChildCollector collector = new ChildCollector();
        collector.results = new List<Node>();

        // While the group is active, it flattens the children of all its symbols; otherwise it
        // stands for itself.
        if (HasActiveFilter() || HasEffect() || FindFirstItem() != null) System.Array.ForEach(symbols.GetItems(), collector.Collect);
        else collector.results.Add(this);

        return collector.results.ToArray();
    }

    bool IsBoundHere(SourceUnit unit) { return unit.GetBinder() == this; }

    sealed class ItemNotifier
    {
        public Node node;

        // The node now uses the item, so the item has an effect when the node has one.
        public void Notify(SourceUnit unit) { unit.AddChild(node); }
    }

    sealed class ChildCollector
    {
        public List<Node> results;

        // Each symbol gives its own children: itself while it has no effect.
        public void Collect(Node node) { results.AddRange(node.GetChildren()); }
    }
}

sealed class IndentedWriter
{
    List<string> lines = new List<string>();

    /// <summary>
    /// Inserts one blank line before a block that has content when the last line is non-empty. No
    /// blank is added after the first marker string, so blocks are separated without a gap right
    /// after that marker.
    /// </summary>
    public void AppendLines(string[] block)
    {
        if (Helpers.HasAny(block) && lines.Any() && !string.IsNullOrEmpty(lines.Last()) && lines.Last() != ";έλος τους χώρους των σημάτων.") lines.Add(string.Empty);
        lines.AddRange(block);
    }

    public void AppendRawLines(string[] block)
    {
        lines.AddRange(block);
    }

    /// <summary>
    /// Nodes whose GetDeclarationLines returns null are skipped and keep their state.
    /// </summary>
    public void AppendNodeLines(Node[] nodes)
    {
        foreach (Node node in nodes) {
            string[] block = node.GetDeclarationLines();

            if (block != null) {
                AppendLines(block);
                node.SetState(Node.NodeState.Declared);
            }
        }
    }

    public void AppendNodeRawLines(Node[] nodes)
    {
        foreach (Node node in nodes) {
            string[] block = node.GetTrailingLines();

            if (block != null) {
                AppendLines(block);
                node.SetState(Node.NodeState.Referenced);
            }
        }
    }

    public string[] GetLines() => lines.ToArray();

    /// <summary>
    /// Each line matching the first marker is written at the current depth and then raises the
    /// depth by one level of two spaces. The closing marker lowers the depth first and is then
    /// written at the new depth. For example, opening at depth 0, the content gets two spaces and
    /// the closing marker none.
    /// </summary>
    public string[] GetIndentedLines()
    {
        List<string> result = new List<string>();

        int depth = 0; int index = 0;

        while (index < lines.Count) {
            string line = lines[index];

            if (line == ";έλος τους χώρους των σημάτων.") { result.Add(new string(' ', (depth++) * 2) + line); index++; }
            else if (line == ";Τέλος του χώρου της υποπρογρ.") { result.Add(new string(' ', (depth = depth - 1) * 2) + line); index++; }
            else if (line.StartsWith(";Χώρος της υποπρογρ. ") || line == ";Χώρος  του κύριου προγράμματος")
                result.AddRange(ReadAlignedBlock(ref index));
            else { result.Add(new string(' ', depth * 2) + line); index++; }
        }

        return result.ToArray();
    }

    /// <summary>
    /// Copies two header lines and then the body lines up to a line that starts with the closing
    /// marker. Before aligning, the first character is cut from each body line and one or two
    /// characters from its end, two when it ends in a quote. The code expects the closing line to
    /// follow the header.
    /// </summary>
    string[] ReadAlignedBlock(ref int index)
    {
        List<string> block = new List<string>();

        block.Add(lines[index++]);
        block.Add(lines[index++]);

        List<string> body = new List<string>();

        while (!lines[index].StartsWith(";Τέλος του χώρου της υποπρογρ.")) {
            body.Add(lines[index++].Substring(1, lines[index - 1].Length - (lines[index - 1].EndsWith("\"") ? 2 : 1) - 1));
        }

        block.AddRange(AsmBlockAligner.AlignColumns(body.ToArray()));

        // The closing marker line is added as is, without indentation.
        block.Add(lines[index++]);

        return block.ToArray();
    }

    /// <summary>
    /// Swaps the four placeholders in the template before filling in args, so the args themselves
    /// are never rewritten. It then prefixes a fixed first line and escapes control characters, but
    /// not quotes.
    /// </summary>
    public static string FormatLine(string template, params object[] args)
    {
        var replacements = new Pair<string, string>[] { new Pair<string, string>("Ιφ", "ebJ.ifax!"), new Pair<string, string>("ΕΑν", "ebJ.elifx!"), new Pair<string, string>("Προ", "ebJ.loopax!"), new Pair<string, string>("Έως", "ebJ.loopaxend!") };

        TemplateHolder holder = new TemplateHolder();

        holder.template = template;

        System.Array.ForEach(replacements, holder.Replace);

        return EscapeString(string.Format("    @ExecIF = 1\r\n{0}", string.Format(holder.template, args)), false);
    }

    public static string[] FormatBanner(bool framed, string format, params object[] args)
    {
        // The text starts with a carriage return when framed, or a newline when not, followed by
        // four spaces. For example, format "X" gives a text of length 6.
        string text = string.Format(framed ? "\r    {0}" : "\n    {0}", string.Format(format, args));

        // The border is as many asterisks as the text is long, and the spacer is two shorter. For
        // "X" that means 6 asterisks and 4 spaces. A framed banner has five lines; an unframed one
        // has three.
        string border = FormatLine("    ULABEL_{0}_my_{0}_name", new object[] { new string('*', text.Length) });
        string spacer = FormatLine("    BLABEL_{0}_my_{0}_name", new object[] { new string(' ', text.Length - 2) });
        string body = FormatLine(text, new object[0]);

        if (!framed)
            return new[] { border, body, border };

        return new[] { border, spacer, body, spacer, border };
    }

    public static string EscapeString(string text, bool escapeQuotes)
    {
        string result = string.Empty;

        // Each character below 32, and a quote when escapeQuotes is true, becomes the literal
        // "{1}" followed by its two-digit hex code. For example, a carriage return becomes
        // "{1}0D".
        foreach (char character in text) result += character < 32 || character == '"' && escapeQuotes != false ? $@"{{1}}{(int)character:X2}" : character.ToString();

        return result;
    }

    public static string ApplyReplacements(string text, Pair<string, string>[] replacements)
    {
        string previous;

        ReplacementState state = new ReplacementState();
        state.current = text;

        // Full passes repeat until one changes nothing. For example, the pair ("aa", "a") turns
        // "aaaa" into "aa", then "a", and the third pass stops.
        do {
            previous = state.current;

            System.Array.ForEach(replacements, state.Replace);
        } while (state.current != previous);

        return state.current;
    }

    public static string[] JoinAndSplitLines(string[] source)
    {
        // Each source line becomes a .db line, and any carriage return inside it starts a further
        // .db line. The results are joined with carriage returns and split only on newlines.
        return string.Join("\r", source.Select(ToDataLine).ToArray()).Split('\n');
    }

    static string ToDataLine(string text) { return string.Format("    .db \"{0}\"", text.Replace("\r", "\"\r    .db \"")); }

    /// <summary>
    /// These holders carry the string through the Array.ForEach delegate calls.
    /// </summary>
    sealed class TemplateHolder
    {
        public string template;

        public void Replace(Pair<string, string> replacement) { template = template.Replace(replacement.GetFirst(), replacement.GetSecond()); }
    }

    sealed class ReplacementState
    {
        public string current;

        public void Replace(Pair<string, string> replacement) { current = current.Replace(replacement.GetFirst(), replacement.GetSecond()); }
    }
}
