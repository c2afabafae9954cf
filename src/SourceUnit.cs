/*
 * Turns one declared unit of a script into lines of generated text. The constructor only stores
 * tokens. BindStatements builds the parameter list and checks that the signature is unique.
 * CollectDependencies resolves dependency expressions into a deduplicated list of other units.
 * RenderBody walks the body tokens through WriteBlock, WriteStatement and the per-statement
 * writers into the body writer. Ready units, built with inline lines, are emitted by
 * GetDeclarationLines from those lines; pending ones get a layout chosen by parameters and array
 * size, plus the rendered body from GetTrailingLines. The per-block tables in localTables feed
 * GetSize, GetDeclarationLines and GetChildren, while loopFrames tracks the loops that enclose the
 * statement being written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keyword = KeywordTable.Keyword;
using ErrorCode = ScriptException.ErrorCode;
using OperandKind = Operand.OperandKind;
using TokenKind = Markers.TokenKind;
using TokenFlag = SourceToken.TokenFlag;
using FrameKind = LoopFrame.FrameKind;
using DimensionFlag = ByteValue.DimensionFlag;

/// <summary>
/// A ScriptException raised while handling one parameter, one dependency or one block statement is
/// caught inside that loop. The bad item is skipped and processing goes on with the next one.
/// </summary>
internal sealed class SourceUnit : Node
{
    // state
    private ReadyState readyState;
    /// <summary>
    /// Return category. WriteReturn checks return values against it, and GetDeclarationLines uses
    /// it to choose between the Word variants and the others.
    /// </summary>
    private DeclKind category;
    /// <summary>
    /// A non-null value makes the unit Ready. GetDeclarationLines then writes these lines through
    /// JoinAndSplitLines instead of a generated body.
    /// </summary>
    private string[] inlineLines;
    /// <summary>
    /// Read only in the Ready header of GetDeclarationLines, where it takes precedence over
    /// isEnabled.
    /// </summary>
    private bool isPrimary;
    private bool isEnabled;
    /// <summary>
    /// One token list per dependency expression, parsed by CollectDependencies.
    /// </summary>
    private SourceToken[][] dependencyTokens;
    /// <summary>
    /// Group behind the leading Reference entry that BindStatements adds. It is also passed to
    /// ReadMemberUses for identifier-identifier declarations.
    /// </summary>
    private GroupNode binder;
    /// <summary>
    /// One token list per declared parameter. IsEmptyTemplate reads this rather than parameters, so
    /// it works before binding has finished.
    /// </summary>
    private SourceToken[][] parameterTokens;
    private SourceToken[] bodyTokens;
    /// <summary>
    /// Enclosing scope. It is the parent of the parameter table and of the outermost block table,
    /// and the signature is looked up in it.
    /// </summary>
    private Scope symbols;
    /// <summary>
    /// Null until BindStatements assigns it. IsEmptyRoot, MatchesSignature, FormatParameters and
    /// GetDeclarationLines all read it.
    /// </summary>
    private IndexedNode[] parameters;
    /// <summary>
    /// Null until CollectDependencies runs. Other units test for that null to reject a dependency
    /// that has not collected yet.
    /// </summary>
    private SourceUnit[] dependencies;
    private List<Scope> localTables = new List<Scope>();
    /// <summary>
    /// Filled by RenderBody and read only by GetTrailingLines.
    /// </summary>
    private IndentedWriter body = new IndentedWriter();
    /// <summary>
    /// The innermost loop being written is on top. Each loop writer pushes before reading its
    /// condition and body and pops afterwards, so break, continue and return inside the body see
    /// that loop's frame.
    /// </summary>
    private Stack<LoopFrame> loopFrames = new Stack<LoopFrame>();

    /// <summary>
    /// Expected call order is BindStatements, then CollectDependencies, after the units it
    /// references have collected. RenderBody comes next, then GetDeclarationLines and
    /// GetTrailingLines, since each reads what the earlier step sets.
    /// </summary>
    public SourceUnit(SourceToken source, bool optional, bool required, DeclKind category, SourceToken[][] parameterTokens,
        bool isPrimary, bool isEnabled, SourceToken[][] dependencyTokens, string[] inlineLines, SourceToken[] bodyTokens,
        Scope symbols, GroupNode binder)
        : base(source, optional, required, true)
    {
        // A unit is Ready exactly when inline lines were supplied. Null inline lines leave it
        // Pending, so it gets a generated body.
        readyState = inlineLines != null ? ReadyState.Ready : ReadyState.Pending;
        this.category = category;
        this.binder = binder;
        this.parameterTokens = parameterTokens;
        this.isPrimary = isPrimary;
        this.isEnabled = isEnabled;
        this.dependencyTokens = dependencyTokens;
        this.inlineLines = inlineLines;
        this.bodyTokens = bodyTokens;
        this.symbols = symbols;
    }

    // binding:

    public void BindStatements()
    {
        // Fresh table whose parent is symbols, used only to gather and check parameters. It is not
        // added to localTables, so it plays no part in GetSize.
        Scope table = new Scope(symbols);
        // Non-optional units get a leading Reference entry bound to binder, at index 0. Its name
        // uses the same resource string that WithoutSelf filters out, so signature and argument
        // matching never count it.
        if (!isOptional)
            table.Add(new IndexedNode(new SourceToken(null, 0, ResourceStrings.GetString(-1851399919), TokenFlag.Identifier), new Operand(OperandKind.Reference, binder), null, 0));

        // parameterTokens holds one token list per parameter, each made of a type token, a name
        // and optional bindings.
        foreach (SourceToken[] tokens in parameterTokens)
        {
            try
            {
                TokenReader reader = new TokenReader(tokens);
                SourceToken typeToken = reader.Current();
                // The type must be the byte keyword, the word keyword or an identifier. Anything
                // else raises ParameterTypeExpected, and the catch below skips that parameter.
                if (!typeToken.Is(new[] { Keyword.Byte }) && !typeToken.Is(new[] { Keyword.Word }) && !typeToken.Is(TokenFlag.Identifier))
                    ScriptException.ThrowAtSource(typeToken, ErrorCode.ParameterTypeExpected, new string[0]);

                // Only identifier types resolve to a group, through ResolveHandle. Byte and word
                // parameters carry a null group.
                GroupNode group = typeToken.Is(TokenFlag.Identifier) ? symbols.ResolveHandle(typeToken) : null;
                reader.Skip(1);
                SourceToken nameToken = reader.TakeMatching(symbols);
                // The duplicate check runs against names already in table, including the leading
                // entry when present. A clash raises DuplicateParameter and that parameter is not
                // added.
                if (table.FindEntry(nameToken.GetText(), null) != null)
                    ScriptException.ThrowAtSource(nameToken, ErrorCode.DuplicateParameter, new[] { nameToken.GetText() });

                // Non-null bindings mark an array parameter. For example, a word type with
                // bindings becomes WordArray, and an identifier type without bindings becomes
                // Reference.
                Expression[] bindings = reader.ReadBindings(symbols, this);
                bool isArray = bindings != null;
                OperandKind kind;
                if (typeToken.Is(new[] { Keyword.Byte }))
                    kind = isArray ? OperandKind.ByteArray : OperandKind.Byte;
                else if (typeToken.Is(new[] { Keyword.Word }))
                    kind = isArray ? OperandKind.WordArray : OperandKind.Word;
                else
                    kind = isArray ? OperandKind.ReferenceArray : OperandKind.Reference;

                // Each entry's index is twice the number of items already in table. If one item is
                // present, the new parameter gets index 2, and the one after it gets 4.
                table.Add(new IndexedNode(nameToken, new Operand(kind, group), bindings, table.GetItems().Length * 2));
                // A parameter typed by a group registers this unit as a child of that group.
                if (group != null)
                    group.AddChild(this);
            }
            catch (ScriptException)
            {
            }
        }

        // parameters is taken from the table, so the leading entry, when added, is part of it.
        parameters = table.GetParameters();
        // Except for the empty template, looking up this name and parameter list in symbols must
        // find this very unit. Finding any other unit, or none, raises DuplicateFunction.
        if (!IsEmptyTemplate() && symbols.FindEntry(name, parameters) != this)
            ScriptException.ThrowAtSource(source, ErrorCode.DuplicateFunction, new[] { name });
    }

    /// <summary>
    /// Another unit can only be a dependency after its own CollectDependencies has run, because the
    /// check below needs its dependencies to be non-null.
    /// </summary>
    public void CollectDependencies()
    {
        // Kept as a list in first-seen order. Exists checks each unit with == so nothing is listed
        // twice.
        List<SourceUnit> found = new List<SourceUnit>();
        foreach (SourceToken[] tokens in dependencyTokens)
        {
            try
            {
                ExpressionTree tree = new ExpressionTree(tokens, symbols, this, true);
                SourceUnit module = tree.GetRoot().AsSymbol();
                // The expression must be a plain symbol argument naming a Ready unit. Pending
                // units and other expressions raise InvalidDependency.
                if (!tree.GetRoot().IsSymbolArgument() || !module.IsReady())
                    ScriptException.ThrowAtSource(tree.GetSources().First(), ErrorCode.InvalidDependency, new string[0]);
                // Ready units flagged enabled (IsEnabled) are refused with InlineDependency, so
                // only Ready, non-enabled units remain.
                if (module.IsEnabled())
                    ScriptException.ThrowAtSource(tree.GetSources().First(), ErrorCode.InlineDependency, new string[0]);
                if (module.dependencies == null)
                    ScriptException.ThrowAtSource(tree.GetSources().First(), ErrorCode.UnresolvedDependency, new string[0]);

                // The named unit is added first, then its own dependency list, which makes the
                // result transitive. If B depends on C and this unit names B, found ends up as [B,
                // C].
                if (!found.Exists(unit => unit == module))
                    found.Add(module);

                foreach (SourceUnit target in module.dependencies)
                {
                    if (!found.Exists(unit => unit == target))
                        found.Add(target);
                }
            }
            catch (ScriptException)
            {
            }
        }

        dependencies = found.ToArray();
    }

    public void RenderBody()
    {
        // Parameters are passed as the locals of the outermost block, so the first table in
        // localTables holds them, followed by one table for each nested block.
        body.AppendLines(WriteBlock(bodyTokens, symbols, parameters));
    }

    // accessors:

    public DeclKind GetCategory()
    {
        return category;
    }

    public GroupNode GetBinder()
    {
        return binder;
    }

    public IndexedNode[] GetParameters()
    {
        return parameters;
    }

    public bool IsReady()
    {
        return readyState == ReadyState.Ready;
    }

    public bool IsEnabled()
    {
        // A Pending unit is never enabled, whatever the isEnabled flag says.
        return readyState == ReadyState.Ready && isEnabled;
    }

    public bool IsEmptyRoot()
    {
        // Reads parameters, so it needs BindStatements to have run first; the optional flag and
        // the Void category are required as well.
        return name == ResourceStrings.GetString(-1851421716) && isOptional && category == DeclKind.Void && !parameters.Any();
    }

    public bool IsEmptyTemplate()
    {
        // Reads parameterTokens rather than parameters, which lets BindStatements call it before
        // parameters is assigned.
        return name == ResourceStrings.GetString(-1851421799) && !isOptional && isRequired && category == DeclKind.Void && !parameterTokens.Any();
    }

    // matching:

    public bool MatchesSignature(string otherName, IndexedNode[] otherParameters)
    {
        if (name != otherName)
            return false;

        // The leading Reference entry is dropped on both sides, so a unit with it and one without
        // it can still match.
        IndexedNode[] own = WithoutSelf(parameters);
        IndexedNode[] other = WithoutSelf(otherParameters);
        if (own.Length != other.Length)
            return false;

        // Parameters are compared pairwise with IsEquivalentTo, and the first mismatch returns
        // false. With both lists empty, the names alone decide.
        foreach (Pair<IndexedNode, IndexedNode> pair in new PairList<IndexedNode, IndexedNode>(own, other).GetPairs())
        {
            if (!pair.GetFirst().IsEquivalentTo(pair.GetSecond()))
                return false;
        }

        return true;
    }

    public bool MatchesDefinitions(string otherName, ExpressionTree[] arguments)
    {
        if (name != otherName)
            return false;

        // Only this unit's list is filtered. The arguments are taken as given and compared one to
        // one with Matches.
        IndexedNode[] own = WithoutSelf(parameters);
        if (own.Length != arguments.Length)
            return false;

        foreach (Pair<IndexedNode, ExpressionTree> pair in new PairList<IndexedNode, ExpressionTree>(own, arguments).GetPairs())
        {
            if (!pair.GetFirst().Matches(pair.GetSecond()))
                return false;
        }

        return true;
    }

    public static DeclKind ParseCategory(string text)
    {
        // The dictionary is built fresh on each call. A null text makes TryGetValue throw
        // ArgumentNullException.
        Dictionary<string, DeclKind> categories = new Dictionary<string, DeclKind>();
        categories.Add(ResourceStrings.GetString(-1851421802), DeclKind.Void);
        categories.Add(ResourceStrings.GetString(-1851421821), DeclKind.Byte);
        categories.Add(ResourceStrings.GetString(-1851421761), DeclKind.Word);

        DeclKind result;
        categories.TryGetValue(text, out result);
        return result;
    }

    private static IndexedNode[] WithoutSelf(IndexedNode[] nodes)
    {
        // Removes every entry named with the resource string BindStatements uses for the leading
        // entry.
        return nodes.Where(node => node.GetName() != ResourceStrings.GetString(-1851399919)).ToArray();
    }

    // code generation:

    private string[] WriteBlock(SourceToken[] tokens, Scope outer, IndexedNode[] locals)
    {
        IndentedWriter writer = new IndentedWriter();
        TokenReader reader = new TokenReader(tokens);
        // The table's parent is the caller's scope. Names declared in this block are added here
        // and stay out of the outer table.
        Scope table = new Scope(outer);
        table.AddRange(locals);
        // Every block table is kept so GetSize, GetDeclarationLines and GetChildren see the locals
        // of all nested blocks.
        localTables.Add(table);

        // Each pass handles one item: a nested block, a declaration or a statement.
        while (!reader.AtEnd())
        {
            try
            {
                // A leading static keyword is consumed first and passed to the declaration
                // readers. Before an ordinary statement it raises ModifierNotAllowed. Before a
                // brace it is dropped without effect.
                bool isStatic = false;
                if (reader.Current().Is(new[] { Keyword.Static }))
                {
                    isStatic = true;
                    reader.Skip(1);
                }

                // Order matters. A brace opens a nested block seeded with this table's parameters.
                // Const only registers names and writes no lines. An identifier followed by
                // another identifier is treated as a declaration typed by a group, and only after
                // that does the statement path run.
                if (reader.Current().Is(new[] { TokenKind.OpenBrace }))
                    writer.AppendLines(WriteBlock(reader.ReadUntilKind(TokenKind.CloseBrace, false, true), table, table.GetParameters()));
                else if (reader.Current().Is(new[] { Keyword.Const }))
                    reader.RegisterTargets(table, isStatic, false, false, this);
                else if (reader.Current().Is(new[] { Keyword.Byte }))
                    writer.AppendLines(reader.ReadDeclaredMembers(table, isStatic, false, false, OperandKind.Byte, OperandKind.ByteArray, this));
                else if (reader.Current().Is(new[] { Keyword.Word }))
                    writer.AppendLines(reader.ReadDeclaredMembers(table, isStatic, false, false, OperandKind.Word, OperandKind.WordArray, this));
                else if (reader.Current().Is(TokenFlag.Identifier) && reader.PeekAhead(1).Is(TokenFlag.Identifier))
                    writer.AppendLines(reader.ReadMemberUses(table, isStatic, false, false, binder, this));
                else if (!isStatic)
                    writer.AppendLines(WriteStatement(reader, table));
                else
                    ScriptException.ThrowAtSource(reader.Current(), ErrorCode.ModifierNotAllowed, new string[0]);
            }
            catch (ScriptException)
            {
            }
        }

        return writer.GetLines();
    }

    private string[] WriteStatement(TokenReader reader, Scope table)
    {
        IndentedWriter writer = new IndentedWriter();
        // Leading keywords pick the writer. Any other token sequence up to a semicolon is written
        // as an expression statement.
        if (reader.Current().Is(new[] { Keyword.Asm }))
            writer.AppendLines(WriteAsm(reader));
        else if (reader.Current().Is(new[] { Keyword.If }))
            writer.AppendLines(WriteIf(reader, table));
        else if (reader.Current().Is(new[] { Keyword.Switch }))
            writer.AppendLines(WriteSwitch(reader, table));
        else if (reader.Current().Is(new[] { Keyword.While }))
            writer.AppendLines(WriteWhile(reader, table));
        else if (reader.Current().Is(new[] { Keyword.Do }))
            writer.AppendLines(WriteDoLoop(reader, table));
        else if (reader.Current().Is(new[] { Keyword.Until }))
            writer.AppendLines(WriteUntil(reader, table));
        else if (reader.Current().Is(new[] { Keyword.For }))
            writer.AppendLines(WriteFor(reader, table));
        else if (reader.Current().Is(new[] { Keyword.Continue }))
            writer.AppendLines(WriteContinue(reader));
        else if (reader.Current().Is(new[] { Keyword.Break }))
            writer.AppendLines(WriteBreak(reader));
        else if (reader.Current().Is(new[] { Keyword.Return }))
            writer.AppendLines(WriteReturn(reader, table));
        else
            writer.AppendLines(WriteExpression(reader, table));

        return writer.GetLines();
    }

    /// <summary>
    /// The asm keyword is skipped and the string tokens that follow are written between an opening
    /// pair and a closing line, each piece split into separate lines by JoinAndSplitLines.
    /// </summary>
    private static string[] WriteAsm(TokenReader reader)
    {
        IndentedWriter writer = new IndentedWriter();
        writer.AppendLines(new[] { FormatSourceComment(reader.Current()) });
        reader.Skip(1);
        string[] asmLines = reader.ReadStrings();
        writer.AppendRawLines(new[] { ResourceStrings.GetString(-1851401779), ResourceStrings.GetString(-1851401743) });
        writer.AppendRawLines(IndentedWriter.JoinAndSplitLines(asmLines));
        writer.AppendRawLines(new[] { ResourceStrings.GetString(-1851401751) });
        return writer.GetLines();
    }

    private string[] WriteIf(TokenReader reader, Scope table)
    {
        IndentedWriter writer = new IndentedWriter();
        writer.AppendLines(new[] { FormatSourceComment(reader.Current()) });
        // ReadCondition expects the reader on the if keyword. Both branches are written into
        // arrays before any output, so the else keyword can be detected right after the then body.
        ExpressionTree condition = ReadCondition(reader, table);
        string[] thenLines = WriteBody(reader, table);
        string[] elseLines = null;
        if (reader.Current().Is(new[] { Keyword.Else }))
        {
            reader.Skip(1);
            elseLines = WriteBody(reader, table);
        }

        // The header carries the condition's code text, followed by the then lines and a closing
        // line. The else section is added only when an else branch was read.
        writer.AppendRawLines(new[] { string.Format(ResourceStrings.GetString(-1851421771), condition.GetRoot().ToCodeText()), ResourceStrings.GetString(-1851401743) });
        writer.AppendRawLines(thenLines);
        writer.AppendRawLines(new[] { ResourceStrings.GetString(-1851401751) });
        if (elseLines != null)
        {
            writer.AppendRawLines(new[] { ResourceStrings.GetString(-1851402744), ResourceStrings.GetString(-1851401743) });
            writer.AppendRawLines(elseLines);
            writer.AppendRawLines(new[] { ResourceStrings.GetString(-1851401751) });
        }

        return writer.GetLines();
    }

    private string[] WriteSwitch(TokenReader reader, Scope table)
    {
        IndentedWriter writer = new IndentedWriter();
        writer.AppendLines(new[] { FormatSourceComment(reader.Current()) });
        // Both labels get unique names here. The end label is always placed at the bottom of the
        // case lines, even when no case exists.
        string defaultLabel = UniqueNameGenerator.CreateUniqueName(ResourceStrings.GetString(-1851421786));
        string endLabel = UniqueNameGenerator.CreateUniqueName(ResourceStrings.GetString(-1851422646));
        ExpressionTree selector = ReadCondition(reader, table);
        reader.ExpectKind(TokenKind.OpenBrace);
        // The whole braced case list is read at once, and it must start with case or default
        // unless it is empty.
        TokenReader cases = new TokenReader(reader.ReadUntilKind(TokenKind.CloseBrace, true, true));
        if (!cases.AtEnd() && !cases.Current().Is(new[] { Keyword.Case, Keyword.Default }))
            ScriptException.ThrowAtSource(cases.Current(), ErrorCode.CaseExpected, new string[0]);

        IndentedWriter caseWriter = new IndentedWriter();
        // Keys are the case constants, so equal values raise DuplicateCase. Each key maps to a
        // unique label placed where that case's statements begin.
        Dictionary<ByteValue, string> caseLabels = new Dictionary<ByteValue, string>();
        bool hasDefault = false;
        while (!cases.AtEnd())
        {
            if (cases.Current().Is(new[] { Keyword.Case }))
            {
                // A case after a default raises CaseAfterDefault, so default is always last in the
                // output.
                if (hasDefault)
                    ScriptException.ThrowAtSource(cases.Current(), ErrorCode.CaseAfterDefault, new string[0]);

                // The case value must fold to a number (IsNumber), otherwise ConstantExpected is
                // raised.
                Expression value = new Expression(cases.ReadUntilKind(TokenKind.Colon, false, false), table, this);
                if (!value.IsNumber())
                    ScriptException.ThrowAtSource(value.GetTokens().First(), ErrorCode.ConstantExpected, new string[0]);
                if (caseLabels.ContainsKey(value.GetNumber()))
                    ScriptException.ThrowAtSource(value.GetTokens().First(), ErrorCode.DuplicateCase, new string[0]);

                string caseLabel = UniqueNameGenerator.CreateUniqueName(ResourceStrings.GetString(-1851422599));
                caseLabels.Add(value.GetNumber(), caseLabel);
                caseWriter.AppendLines(new[] {
                    IndentedWriter.FormatLine(ResourceStrings.GetString(-1851422616), new object[] { value.GetNumber().GetValue() }),
                    string.Format(ResourceStrings.GetString(-1851422695), caseLabel) });
            }
            else if (cases.Current().Is(new[] { Keyword.Default }))
            {
                if (hasDefault)
                    ScriptException.ThrowAtSource(cases.Current(), ErrorCode.DuplicateDefault, new string[0]);

                hasDefault = true;
                cases.Skip(1);
                cases.ExpectKind(TokenKind.Colon);
                caseWriter.AppendLines(new[] {
                    IndentedWriter.FormatLine(ResourceStrings.GetString(-1851422698), new object[0]),
                    string.Format(ResourceStrings.GetString(-1851422695), defaultLabel) });
            }
            else if (cases.Current().Is(new[] { Keyword.Break }))
            {
                cases.Skip(1);
                cases.ExpectKind(TokenKind.Semicolon);
                caseWriter.AppendLines(new[] {
                    IndentedWriter.FormatLine(ResourceStrings.GetString(-1851422663), new object[0]),
                    string.Format(ResourceStrings.GetString(-1851422673), endLabel) });
            }
            else
            {
                // Any other token starts a case statement, and WriteBody consumes exactly one
                // statement or braced block.
                caseWriter.AppendLines(WriteBody(cases, table));
            }
        }

        // The selector and jump lines are written only when at least one case exists. The first
        // entry uses an empty prefix, and each later one gets the prefix string.
        if (caseLabels.Any())
        {
            writer.AppendRawLines(new[] { string.Format(ResourceStrings.GetString(-1851422497), selector.GetRoot().ToCodeText()) });
            foreach (KeyValuePair<ByteValue, string> entry in caseLabels)
            {
                writer.AppendRawLines(new[] {
                    string.Format(ResourceStrings.GetString(-1851422526),
                        entry.Equals(caseLabels.First()) ? string.Empty : ResourceStrings.GetString(-1851422565),
                        entry.Key.FormatUnsigned(DimensionFlag.Wide),
                        entry.Value) });
            }

            // If no value matches, control goes to the default label when a default exists, and to
            // the end label otherwise.
            writer.AppendRawLines(new[] { string.Format(ResourceStrings.GetString(-1851422569), hasDefault ? defaultLabel : endLabel) });
        }

        caseWriter.AppendLines(new[] {
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851422663), new object[0]),
            string.Format(ResourceStrings.GetString(-1851422695), endLabel) });
        // The jump table comes before the case lines, even though the cases were collected first.
        writer.AppendLines(caseWriter.GetLines());
        return writer.GetLines();
    }

    private string[] WriteWhile(TokenReader reader, Scope table)
    {
        IndentedWriter writer = new IndentedWriter();
        writer.AppendLines(new[] { FormatSourceComment(reader.Current()) });
        string startLabel = UniqueNameGenerator.CreateUniqueName(ResourceStrings.GetString(-1851422534));
        string endLabel = UniqueNameGenerator.CreateUniqueName(ResourceStrings.GetString(-1851422547));
        // The frame is pushed before the condition and body are read, so break and continue inside
        // the body see this loop's labels.
        loopFrames.Push(new LoopFrame(FrameKind.While, startLabel, endLabel));
        ExpressionTree condition = ReadCondition(reader, table);
        string[] loopBody = WriteBody(reader, table);
        loopFrames.Pop();

        writer.AppendRawLines(new[] { string.Format(ResourceStrings.GetString(-1851422381), condition.GetRoot().ToCodeText()), ResourceStrings.GetString(-1851401743) });
        writer.AppendRawLines(loopBody);
        // The start label is placed after the body, inside the closing line, so continue skips the
        // rest of the body rather than landing on the header. The end label follows the closing
        // line.
        writer.AppendLines(new[] {
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851422400), new object[0]),
            string.Format(ResourceStrings.GetString(-1851422695), startLabel),
            ResourceStrings.GetString(-1851401751),
            string.Empty,
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851422353), new object[0]),
            string.Format(ResourceStrings.GetString(-1851422695), endLabel) });
        return writer.GetLines();
    }

    private string[] WriteDoLoop(TokenReader reader, Scope table)
    {
        IndentedWriter writer = new IndentedWriter();
        writer.AppendLines(new[] { FormatSourceComment(reader.Current()) });
        string startLabel = UniqueNameGenerator.CreateUniqueName(ResourceStrings.GetString(-1851422447));
        string endLabel = UniqueNameGenerator.CreateUniqueName(ResourceStrings.GetString(-1851422464));
        loopFrames.Push(new LoopFrame(FrameKind.Do, startLabel, endLabel));
        // Skips the do keyword. The body is followed by the until keyword, which ReadCondition
        // then skips before reading the parenthesised condition, and a semicolon must come last.
        reader.Skip(1);
        string[] loopBody = WriteBody(reader, table);
        if (!reader.Current().Is(new[] { Keyword.Until }))
            ScriptException.ThrowAtSource(reader.Current(), ErrorCode.KeywordExpected, new[] { KeywordTable.GetKeyword(Keyword.Until) });

        ExpressionTree condition = ReadCondition(reader, table);
        reader.ExpectKind(TokenKind.Semicolon);
        loopFrames.Pop();

        writer.AppendRawLines(new[] { ResourceStrings.GetString(-1851402451), ResourceStrings.GetString(-1851401743) });
        writer.AppendRawLines(loopBody);
        // Unlike while and for, the condition line comes after the closing line, once the start
        // label has been placed.
        writer.AppendLines(new[] {
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851422400), new object[0]),
            string.Format(ResourceStrings.GetString(-1851422695), startLabel),
            ResourceStrings.GetString(-1851401751),
            string.Format(ResourceStrings.GetString(-1851422414), condition.GetRoot().ToCodeText()),
            string.Empty,
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851422353), new object[0]),
            string.Format(ResourceStrings.GetString(-1851422695), endLabel) });
        return writer.GetLines();
    }

    private string[] WriteUntil(TokenReader reader, Scope table)
    {
        IndentedWriter writer = new IndentedWriter();
        writer.AppendLines(new[] { FormatSourceComment(reader.Current()) });
        string startLabel = UniqueNameGenerator.CreateUniqueName(ResourceStrings.GetString(-1851422425));
        string endLabel = UniqueNameGenerator.CreateUniqueName(ResourceStrings.GetString(-1851422261));
        // Same layout as WriteWhile, with a different frame kind, label bases and header format.
        loopFrames.Push(new LoopFrame(FrameKind.Until, startLabel, endLabel));
        ExpressionTree condition = ReadCondition(reader, table);
        string[] loopBody = WriteBody(reader, table);
        loopFrames.Pop();

        writer.AppendRawLines(new[] { string.Format(ResourceStrings.GetString(-1851422214), condition.GetRoot().ToCodeText()), ResourceStrings.GetString(-1851401743) });
        writer.AppendRawLines(loopBody);
        writer.AppendLines(new[] {
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851422400), new object[0]),
            string.Format(ResourceStrings.GetString(-1851422695), startLabel),
            ResourceStrings.GetString(-1851401751),
            string.Empty,
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851422353), new object[0]),
            string.Format(ResourceStrings.GetString(-1851422695), endLabel) });
        return writer.GetLines();
    }

    private string[] WriteFor(TokenReader reader, Scope table)
    {
        SourceToken forToken = reader.Current();
        IndentedWriter writer = new IndentedWriter();
        writer.AppendLines(new[] { FormatSourceComment(forToken) });
        string startLabel = UniqueNameGenerator.CreateUniqueName(ResourceStrings.GetString(-1851422232));
        string endLabel = UniqueNameGenerator.CreateUniqueName(ResourceStrings.GetString(-1851422306));
        loopFrames.Push(new LoopFrame(FrameKind.For, startLabel, endLabel));
        reader.Skip(1);
        reader.ExpectKind(TokenKind.OpenParen);
        // The parenthesised header must split on semicolons into exactly three parts, otherwise
        // InvalidForStatement is raised at the for token.
        SourceToken[][] parts = new TokenReader(reader.ReadUntilKind(TokenKind.CloseParen, true, true)).ReadNested(TokenKind.Semicolon, true);
        if (parts.Length != 3)
            ScriptException.ThrowAtSource(forToken, ErrorCode.InvalidForStatement, new string[0]);

        // Initializers and steps are split on commas into separate trees. For example, with i = 0,
        // j = 1 in the first part, initializers holds two trees joined back with the list
        // separator.
        ExpressionTree[] initializers = Array.ConvertAll<SourceToken[], ExpressionTree>(new TokenReader(parts[0]).ReadNested(TokenKind.Comma, false), part => new ExpressionTree(part, table, this, true));
        // The condition part may be empty. A null root is then written as empty text in the
        // header.
        ExpressionTree condition = new ExpressionTree(parts[1], table, this, false);
        ExpressionTree[] steps = Array.ConvertAll<SourceToken[], ExpressionTree>(new TokenReader(parts[2]).ReadNested(TokenKind.Comma, false), part => new ExpressionTree(part, table, this, true));
        string[] loopBody = WriteBody(reader, table);
        loopFrames.Pop();

        writer.AppendRawLines(new[] {
            string.Format(ResourceStrings.GetString(-1851422321),
                string.Join(ResourceStrings.GetString(-1851400604), Array.ConvertAll<ExpressionTree, string>(initializers, initializer => initializer.GetRoot().ToCodeText())),
                condition.GetRoot() == null ? string.Empty : condition.GetRoot().ToCodeText(),
                string.Join(ResourceStrings.GetString(-1851400604), Array.ConvertAll<ExpressionTree, string>(steps, step => step.GetRoot().ToCodeText()))),
            ResourceStrings.GetString(-1851401743) });
        writer.AppendRawLines(loopBody);
        writer.AppendLines(new[] {
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851422400), new object[0]),
            string.Format(ResourceStrings.GetString(-1851422695), startLabel),
            ResourceStrings.GetString(-1851401751),
            string.Empty,
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851422353), new object[0]),
            string.Format(ResourceStrings.GetString(-1851422695), endLabel) });
        return writer.GetLines();
    }

    private string[] WriteContinue(TokenReader reader)
    {
        IndentedWriter writer = new IndentedWriter();
        writer.AppendLines(new[] { FormatSourceComment(reader.Current()) });
        if (loopFrames.Count == 0)
            ScriptException.ThrowAtSource(reader.Current(), ErrorCode.NotInLoop, new string[0]);

        reader.Skip(1);
        reader.ExpectKind(TokenKind.Semicolon);
        // continue jumps to the target given by the innermost frame's GetStartLabel; break uses its
        // GetEndLabel.
        writer.AppendRawLines(new[] { string.Format(ResourceStrings.GetString(-1851422673), loopFrames.Peek().GetStartLabel()) });
        return writer.GetLines();
    }

    /// <summary>
    /// The check for an enclosing loop happens before the keyword is consumed, so NotInLoop is
    /// reported at the break token.
    /// </summary>
    private string[] WriteBreak(TokenReader reader)
    {
        IndentedWriter writer = new IndentedWriter();
        writer.AppendLines(new[] { FormatSourceComment(reader.Current()) });
        if (loopFrames.Count == 0)
            ScriptException.ThrowAtSource(reader.Current(), ErrorCode.NotInLoop, new string[0]);

        reader.Skip(1);
        reader.ExpectKind(TokenKind.Semicolon);
        // A frame whose IsDefaultKind is true gets one extra line before the jump to its end
        // label.
        if (loopFrames.Peek().IsDefaultKind())
            writer.AppendRawLines(new[] { ResourceStrings.GetString(-1851422283) });

        writer.AppendRawLines(new[] { string.Format(ResourceStrings.GetString(-1851422673), loopFrames.Peek().GetEndLabel()) });
        return writer.GetLines();
    }

    private string[] WriteReturn(TokenReader reader, Scope table)
    {
        IndentedWriter writer = new IndentedWriter();
        writer.AppendLines(new[] { FormatSourceComment(reader.Current()) });
        // Only the innermost frame is checked. A return inside a default-kind frame gets the same
        // extra line that WriteBreak writes.
        if (loopFrames.Count > 0 && loopFrames.Peek().IsDefaultKind())
            writer.AppendRawLines(new[] { ResourceStrings.GetString(-1851422283) });

        // The value runs up to the semicolon and may be empty; a null root means no value was
        // given.
        ExpressionTree value = new ExpressionTree(reader.ReadUntilKind(TokenKind.Semicolon, false, true), table, this, false);
        switch (category)
        {
            // Void units reject a value with UnexpectedReturnValue. Byte and Word units require
            // one, reported at the token before the reader's position, and use different return
            // formats.
            case DeclKind.Void:
                if (value.GetRoot() != null)
                    ScriptException.ThrowAtSource(value.GetSources().First(), ErrorCode.UnexpectedReturnValue, new string[0]);
                writer.AppendRawLines(new[] { ResourceStrings.GetString(-1851416884) });
                break;
            case DeclKind.Byte:
                if (value.GetRoot() == null)
                    ScriptException.ThrowAtSource(reader.Previous(), ErrorCode.ReturnValueExpected, new string[0]);
                writer.AppendRawLines(new[] { string.Format(ResourceStrings.GetString(-1851423141), value.GetRoot().ToCodeText()) });
                break;
            case DeclKind.Word:
                if (value.GetRoot() == null)
                    ScriptException.ThrowAtSource(reader.Previous(), ErrorCode.ReturnValueExpected, new string[0]);
                writer.AppendRawLines(new[] { string.Format(ResourceStrings.GetString(-1851423156), value.GetRoot().ToCodeText()) });
                break;
        }

        return writer.GetLines();
    }

    private string[] WriteExpression(TokenReader reader, Scope table)
    {
        IndentedWriter writer = new IndentedWriter();
        // An empty statement, a lone semicolon, produces no lines at all.
        SourceToken[] tokens = reader.ReadUntilKind(TokenKind.Semicolon, true, true);
        if (Helpers.HasAny(tokens))
        {
            // The tokens are joined into one echo line, with two substrings both rewritten to the
            // same replacement, placed above the generated code line.
            string sourceText = string.Join(ResourceStrings.GetString(-1851423115), Array.ConvertAll<SourceToken, string>(tokens, token => token.GetText()));
            Pair<string, string>[] replacements = new Pair<string, string>[] {
                new Pair<string, string>(ResourceStrings.GetString(-1851423123), ResourceStrings.GetString(-1851423217)),
                new Pair<string, string>(ResourceStrings.GetString(-1851423169), ResourceStrings.GetString(-1851423217)) };
            writer.AppendLines(new[] {
                IndentedWriter.FormatLine(IndentedWriter.ApplyReplacements(sourceText, replacements), new object[0]),
                string.Format(ResourceStrings.GetString(-1851423015), new ExpressionTree(tokens, table, this, true).GetRoot().ToCodeText()) });
        }

        return writer.GetLines();
    }

    /// <summary>
    /// The reader must sit on the statement keyword, which is skipped, followed by an open
    /// parenthesis.
    /// </summary>
    private ExpressionTree ReadCondition(TokenReader reader, Scope table)
    {
        reader.Skip(1);
        reader.ExpectKind(TokenKind.OpenParen);
        return new ExpressionTree(reader.ReadUntilKind(TokenKind.CloseParen, true, false), table, this, false);
    }

    private string[] WriteBody(TokenReader reader, Scope table)
    {
        IndentedWriter writer = new IndentedWriter();
        // A braced body becomes a nested block with its own table in localTables; otherwise
        // exactly one statement is read.
        if (reader.Current().Is(new[] { TokenKind.OpenBrace }))
            writer.AppendLines(WriteBlock(reader.ReadUntilKind(TokenKind.CloseBrace, false, true), table, table.GetParameters()));
        else
            writer.AppendLines(WriteStatement(reader, table));

        return writer.GetLines();
    }

    private string FormatParameters()
    {
        // Uses the same list separator as the other joined lists in this class.
        return string.Join(ResourceStrings.GetString(-1851400604), Array.ConvertAll<IndexedNode, string>(parameters, parameter => parameter.ToDisplayString()));
    }

    private static string FormatSourceComment(SourceToken token)
    {
        // Opens every statement writer except WriteExpression, giving the token text, its file
        // path, line and column.
        return IndentedWriter.FormatLine(ResourceStrings.GetString(-1851423018), new object[] {
            token.GetText(),
            token.GetSource().GetFile().GetPath(),
            token.GetSource().GetLine(),
            token.GetColumn() });
    }

    // node overrides:

    public override int GetSize()
    {
        // Only ArrayValue entries count toward the size. The total is zero until RenderBody has
        // filled localTables, and GetDeclarationLines picks its layout from it.
        return localTables.Sum(table => table.GetItems().Where(node => node is ArrayValue).Sum(node => node.GetSize()));
    }

    /// <summary>
    /// Ready units emit a header, the inline lines and the dependency keys. Pending units choose
    /// one of three layouts from parameters and GetSize. With no parameters and size zero they get
    /// the short layout. With parameters and size zero they get the parameter layout. Any nonzero
    /// size gives the layout that also formats the size, whether or not parameters exist.
    /// </summary>
    public override string[] GetDeclarationLines()
    {
        string parameterKinds = string.Join(ResourceStrings.GetString(-1851400604), Array.ConvertAll<IndexedNode, string>(parameters, parameter => parameter.GetKindLabel()));
        IndentedWriter lines = new IndentedWriter();
        lines.AppendLines(IndentedWriter.FormatBanner(false, ResourceStrings.GetString(-1851423079), new object[] { name, FormatParameters() }));

        if (readyState == ReadyState.Ready)
        {
            // isPrimary wins over isEnabled in the first slot, and neither flag gives empty text.
            lines.AppendLines(new[] {
                string.Format(ResourceStrings.GetString(-1851423103),
                    isPrimary ? ResourceStrings.GetString(-1851422884) : isEnabled ? ResourceStrings.GetString(-1851423070) : string.Empty,
                    category == DeclKind.Word ? ResourceStrings.GetString(-1851401847) : ResourceStrings.GetString(-1851401828),
                    key,
                    parameterKinds),
                ResourceStrings.GetString(-1851401743) });
            lines.AppendRawLines(IndentedWriter.JoinAndSplitLines(inlineLines));
            // Relies on dependencies being set by CollectDependencies. With none, the plain
            // closing line is written instead of the list of keys.
            lines.AppendRawLines(new[] {
                !dependencies.Any()
                    ? ResourceStrings.GetString(-1851401751)
                    : string.Format(ResourceStrings.GetString(-1851422900), string.Join(ResourceStrings.GetString(-1851400604), Array.ConvertAll<SourceUnit, string>(dependencies, unit => unit.key))) });
            lines.AppendLines(new[] {
                string.Format(ResourceStrings.GetString(-1851422864), key),
                ResourceStrings.GetString(-1851401743),
                string.Format(ResourceStrings.GetString(-1851422961), key),
                string.Format(ResourceStrings.GetString(-1851422900), key) });
        }
        else
        {
            if (!parameters.Any() && GetSize() == 0)
            {
                if (category == DeclKind.Word)
                {
                    lines.AppendLines(new[] {
                        string.Format(ResourceStrings.GetString(-1851422916), key),
                        ResourceStrings.GetString(-1851401743),
                        string.Format(ResourceStrings.GetString(-1851422765), key),
                        ResourceStrings.GetString(-1851401751) });
                }
                else
                {
                    lines.AppendLines(new[] {
                        string.Format(ResourceStrings.GetString(-1851422780), key),
                        ResourceStrings.GetString(-1851401743),
                        string.Format(ResourceStrings.GetString(-1851422765), key),
                        ResourceStrings.GetString(-1851401751) });
                }

                lines.AppendLines(new[] {
                    string.Format(ResourceStrings.GetString(-1851422864), key),
                    ResourceStrings.GetString(-1851401743),
                    string.Format(ResourceStrings.GetString(-1851422821), key),
                    ResourceStrings.GetString(-1851401751) });
            }
            else if (parameters.Any() && GetSize() == 0)
            {
                if (category == DeclKind.Word)
                {
                    // The Word variants include two lines that the matching Byte and Void variants
                    // do not.
                    lines.AppendLines(new[] {
                        string.Format(ResourceStrings.GetString(-1851422845), key, parameterKinds),
                        ResourceStrings.GetString(-1851401743),
                        ResourceStrings.GetString(-1851422802),
                        ResourceStrings.GetString(-1851423716),
                        ResourceStrings.GetString(-1851423527),
                        string.Format(ResourceStrings.GetString(-1851423557), key),
                        ResourceStrings.GetString(-1851423402),
                        ResourceStrings.GetString(-1851423459),
                        ResourceStrings.GetString(-1851423475),
                        ResourceStrings.GetString(-1851423253),
                        ResourceStrings.GetString(-1851423312),
                        ResourceStrings.GetString(-1851417422) });
                }
                else
                {
                    lines.AppendLines(new[] {
                        string.Format(ResourceStrings.GetString(-1851423316), key, parameterKinds),
                        ResourceStrings.GetString(-1851401743),
                        ResourceStrings.GetString(-1851422802),
                        ResourceStrings.GetString(-1851423716),
                        ResourceStrings.GetString(-1851423527),
                        string.Format(ResourceStrings.GetString(-1851423557), key),
                        ResourceStrings.GetString(-1851423459),
                        ResourceStrings.GetString(-1851423475),
                        ResourceStrings.GetString(-1851423312),
                        ResourceStrings.GetString(-1851417422) });
                }

                lines.AppendLines(new[] {
                    string.Format(ResourceStrings.GetString(-1851422864), key),
                    ResourceStrings.GetString(-1851401743),
                    string.Format(ResourceStrings.GetString(-1851422961), key),
                    string.Format(ResourceStrings.GetString(-1851422900), key) });
            }
            else
            {
                if (category == DeclKind.Word)
                {
                    lines.AppendLines(new[] {
                        string.Format(ResourceStrings.GetString(-1851422845), key, parameterKinds),
                        ResourceStrings.GetString(-1851401743),
                        ResourceStrings.GetString(-1851422802),
                        ResourceStrings.GetString(-1851423716),
                        ResourceStrings.GetString(-1851423527),
                        string.Format(ResourceStrings.GetString(-1851424177), GetSize()),
                        ResourceStrings.GetString(-1851424238),
                        ResourceStrings.GetString(-1851424249),
                        string.Format(ResourceStrings.GetString(-1851423557), key),
                        ResourceStrings.GetString(-1851423402),
                        ResourceStrings.GetString(-1851424041),
                        ResourceStrings.GetString(-1851424030),
                        ResourceStrings.GetString(-1851423459),
                        ResourceStrings.GetString(-1851423475),
                        ResourceStrings.GetString(-1851423253),
                        ResourceStrings.GetString(-1851423312),
                        ResourceStrings.GetString(-1851417422) });
                }
                else
                {
                    lines.AppendLines(new[] {
                        string.Format(ResourceStrings.GetString(-1851423316), key, parameterKinds),
                        ResourceStrings.GetString(-1851401743),
                        ResourceStrings.GetString(-1851422802),
                        ResourceStrings.GetString(-1851423716),
                        ResourceStrings.GetString(-1851423527),
                        string.Format(ResourceStrings.GetString(-1851424177), GetSize()),
                        ResourceStrings.GetString(-1851424238),
                        ResourceStrings.GetString(-1851424249),
                        string.Format(ResourceStrings.GetString(-1851423557), key),
                        ResourceStrings.GetString(-1851424041),
                        ResourceStrings.GetString(-1851424030),
                        ResourceStrings.GetString(-1851423459),
                        ResourceStrings.GetString(-1851423475),
                        ResourceStrings.GetString(-1851423312),
                        ResourceStrings.GetString(-1851417422) });
                }

                lines.AppendLines(new[] {
                    string.Format(ResourceStrings.GetString(-1851422864), key),
                    ResourceStrings.GetString(-1851401743),
                    string.Format(ResourceStrings.GetString(-1851422961), key),
                    string.Format(ResourceStrings.GetString(-1851422900), key) });
            }

            // Every ArrayValue from every block table is appended after the layout, matching the
            // entries that GetSize sums.
            localTables.ForEach(table => lines.AppendNodeLines(table.GetItems().Where(node => node is ArrayValue).ToArray()));
        }

        return lines.GetLines();
    }

    public override string[] GetTrailingLines()
    {
        // Ready units are written completely by GetDeclarationLines.
        if (readyState == ReadyState.Ready)
            return null;

        // Banner, a line formatted with key, then the lines RenderBody produced.
        IndentedWriter lines = new IndentedWriter();
        lines.AppendLines(IndentedWriter.FormatBanner(false, ResourceStrings.GetString(-1851423921), new object[] { name, FormatParameters() }));
        lines.AppendLines(new[] { string.Format(ResourceStrings.GetString(-1851423894), key) });
        lines.AppendLines(body.GetLines());

        string lastLine = Helpers.HasAny(lines.GetLines()) ? lines.GetLines().Last() : string.Empty;
        // A final line is appended unless the output already ends with the line a void return
        // writes, or with a line starting with either prefix. When it is appended, it ends with
        // that same return line.
        if (lastLine != ResourceStrings.GetString(-1851416884) && !lastLine.StartsWith(ResourceStrings.GetString(-1851423974)) && !lastLine.StartsWith(ResourceStrings.GetString(-1851423992)))
        {
            lines.AppendLines(new[] {
                IndentedWriter.FormatLine(ResourceStrings.GetString(-1851423938), new object[0]),
                ResourceStrings.GetString(-1851416884) });
        }

        return lines.GetLines();
    }

    /// <summary>
    /// Units where HasEffect is true expose every item of every block table; others expose only
    /// themselves.
    /// </summary>
    public override Node[] GetChildren()
    {
        List<Node> nodes = new List<Node>();
        if (HasEffect())
            localTables.ForEach(table => nodes.AddRange(table.GetItems()));
        else
            nodes.Add(this);

        return nodes.ToArray();
    }

    /// <summary>
    /// Ready units carry inline lines; pending ones get a generated body.
    /// </summary>
    public enum ReadyState
    {
        /// <summary>
        /// Pending is the only state that uses body, localTables and GetTrailingLines output.
        /// </summary>
        Pending,
        Ready
    }

    /// <summary>
    /// Void is the zero value that ParseCategory gives for unknown text.
    /// </summary>
    public enum DeclKind
    {
        Void,
        Byte,
        Word
    }
}
