/*
 * Compiles a source file, together with every file it pulls in, into a list of assembly listing
 * lines. ExportScript stores the include search paths and writes header lines. ProcessFile then
 * reads each file once, records its lines in lineTable, tokenizes them into one stream, strips
 * comments and hands the stream to ExpandNodes, which calls EmitNode once per statement. EmitNode
 * dispatches on the text of a statement's first token: declaration forms fill the shared tables
 * (macros, variables, arrays, functions, bindings, declared symbols), while control-flow forms
 * emit labels and jumps around blocks compiled recursively through EmitBlock. After all sources
 * are read, ExportScript appends each table's output, runs validation and aligns the final lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

/*
 * This is the 'main' file of the parser. This file contains methods that are neccessary to generate the ASM.
 */

sealed partial class Compiler {
    /// <summary>
    /// Empty; all compiler state comes from the field initializers at the end of the class, so a
    /// new instance starts with empty tables.
    /// </summary>
    public Compiler() {
    }

    /// <summary>
    /// Builds the complete listing for the file at path. includePaths must be stored before
    /// ProcessFile runs, because include resolution in EmitNode reads that field. In this method
    /// startAddress is only formatted into a header line. The result goes through NormalizeLines,
    /// so any table output that holds embedded newlines ends up as separate lines.
    /// </summary>
    public List<string> ExportScript(string path, int startAddress, string includePaths) {
        this.includePaths = includePaths;
        var list = new List<string>();
        list.Add(ResourceStrings.GetString(-1851401986));
        // Each banner line gets the same resource prefix, giving one header line per banner entry.
        foreach (var bannerLine in Driver.BannerLines()) {
            list.Add(ResourceStrings.GetString(-1851402085) + bannerLine);
        }

        // Uses the current local date and time, so two runs over the same source differ in this
        // header line.
        list.Add(ResourceStrings.GetString(-1851402096) + DateTime.Now.ToLongDateString() + ResourceStrings.GetString(-1851400604) +
                 DateTime.Now.ToLongTimeString());
        list.Add(ResourceStrings.GetString(-1851402105) + startAddress.ToString(ResourceStrings.GetString(-1851402062)));
        list.Add(ResourceStrings.GetString(-1851402071));
        // The source listing must come before the tables: ProcessFile fills macroTable,
        // variableTable, arrays, functions, bindingTable and stringPool as a side effect, and the
        // emit calls below read those tables.
        list.AddRange(ProcessFile(path));
        // declaredSymbols is validated before the tables are emitted. The other tables are validated
        // only after the listing has been assembled, and warnings are issued last.
        declaredSymbols.ValidateAll();
        list.AddRange(functions.EmitListing());
        // String literals interned during parsing appear here, and the variable and array
        // descriptions that follow receive the same pool.
        list.AddRange(stringPool.BuildTable());
        list.AddRange(variableTable.Describe(stringPool));
        list.AddRange(arrays.Describe(stringPool));
        list.AddRange(bindingTable.BuildReport());
        list.Add(ResourceStrings.GetString(-1851401902));
        list.Add(ResourceStrings.GetString(-1851401857));
        macroTable.ValidateAll();
        variableTable.ValidateAll();
        declaredSymbols.WarnAll();
        return NormalizeLines(list);
    }

    /// <summary>
    /// The index of a full path in this registry is the fileIndex stored with that file's lines and
    /// tokens in ProcessFile.
    /// </summary>
    public NameTable GetFileRegistry() {
        return fileRegistry;
    }

    /// <summary>
    /// Holds one LineInfo per source line read, across every processed file, in reading order.
    /// </summary>
    public LineTable GetLineTable() {
        return lineTable;
    }

    /// <summary>
    /// Splits every entry at '\n', so an entry such as "a\nb" becomes the two lines "a" and "b". A
    /// part that starts with the resource prefix loses its first character. The flattened list is
    /// then handed to ColumnAligner.AlignColumns.
    /// </summary>
    static List<string> NormalizeLines(List<string> lines) {
        var list = new List<string>();
        foreach (var line in lines) {
            foreach (var part in line.Split('\n')) {
                list.Add((part.StartsWith(ResourceStrings.GetString(-1851401569)) ? part.Substring(1) : part));
            }
        }

        return ColumnAligner.AlignColumns(list);
    }

    /// <summary>
    /// Reads, tokenizes and compiles one file, returning its listing lines wrapped between a start
    /// marker and an end marker.
    /// </summary>
    List<string> ProcessFile(string path) {
        // The registry is keyed on the value returned by GetFullPathSafe rather than on path as
        // written.
        var fullPath = GetFullPathSafe(path);
        var tokens = new TokenStream();
        // A file that is already registered yields an empty list. A file included twice, or a
        // cycle of includes, therefore contributes its code only once, and the recursion stops.
        if (fileRegistry.IndexOfName(fullPath) != -1) {
            return new List<string>();
        }

        fileRegistry = fileRegistry + fullPath;
        // The index is looked up after the append, so it is the position the new path took.
        // lineNumber starts at 0 and is pre-incremented, so the first line is numbered 1.
        int fileIndex = fileRegistry.IndexOfName(fullPath), lineNumber = 0;
        // When CommandLine is initialized, ReadFileLines returns CommandLine.GetSourceLines() for
        // every call, whatever fullPath is.
        foreach (var line in ReadFileLines(fullPath)) {
            lineTable = lineTable + new LineInfo(line, fileIndex, ++lineNumber);
            // Each line is tokenized on its own, tagged with its file index and line number, and
            // then appended to one stream. Because of this a statement may span several lines.
            tokens = tokens + new TokenStream(line, fileIndex, lineNumber);
        }

        {
            List<string> output = new List<string>();
            // The markers carry the path as given by the caller, not the resolved full path.
            output.Add(ResourceStrings.GetString(-1851401886) + path);
            output.AddRange(ExpandNodes(RemoveTrivia(tokens)));
            output.Add(ResourceStrings.GetString(-1851401965) + path);
            return output;
        }
    }

    /// <summary>
    /// Reads the file as UTF-8. Any exception from the read is turned into a FatalError that names
    /// the path.
    /// </summary>
    static string[] ReadFileLines(string path) {
        try {
            return CommandLine.IsInitialized() ? CommandLine.GetSourceLines() : File.ReadAllLines(path, Encoding.UTF8);
        } catch {
            new FatalError(ResourceStrings.GetString(-1851401984) + path);
            return null;
        }
    }

    static TokenStream RemoveTrivia(TokenStream source) {
        var result = new TokenStream();
        var copy = new TokenStream(source);
        // Only comment tokens are dropped. The work is done on a copy so that the cursor of the
        // source stream is left where it was.
        while (copy.Current() != null) {
            if (copy.Current().GetKind() != Token.TokenKind.Comment) {
                result += copy.Current();
            }

            copy.Advance(1);
        }

        return result;
    }

    /// <summary>
    /// Each pass relies on EmitNode consuming at least one token. The loop ends only when the
    /// stream's cursor runs past its last token.
    /// </summary>
    List<string> ExpandNodes(TokenStream stream) {
        var list = new List<string>();
        while (stream.Current() != null) {
            list.AddRange(EmitNode(stream));
        }

        return list;
    }

    /// <summary>
    /// Compiles one statement that starts at the stream's cursor, choosing a branch by the exact
    /// text of the first token. Declaration branches update the class's tables and add few or no
    /// lines. Branches for an included file, literal text lines and control flow return listing
    /// lines. Each branch advances the stream past what it parsed.
    /// </summary>
    List<string> EmitNode(TokenStream stream) {
        var list = new List<string>();
        var token = stream.Current();
        // An exhausted stream produces no lines.
        if (token == null) {
            return list;
        }

        // Reads the group that follows, splits it into items, and requires each item to be exactly
        // one String token. Each string is resolved against includePaths and compiled recursively,
        // and that file's lines are spliced in at this point.
        if (token.GetText() == ResourceStrings.GetString(-1851401942)) {
            stream.Advance(1);
            var groups = stream.ReadGroup(ResourceStrings.GetString(-1851400645)).SplitGroups(ResourceStrings.GetString(-1851401553));
            const bool strict = true;
            Token.TokenKind[] kinds = {Token.TokenKind.String};
            foreach (
                var file in
                TokenStream.ExtractSingleTokens(groups, strict, token, kinds))
            {
                list.AddRange(ProcessFile(ResolveIncludePath(file, includePaths)));
            }
        } else if (token.GetText() == ResourceStrings.GetString(-1851401948)) {
            stream.Advance(1);
            foreach (var group in stream.ReadGroup(ResourceStrings.GetString(-1851400645)).SplitGroups(ResourceStrings.GetString(-1851401553))) {
                // ReadGroup takes the path part off the front of group. What remains in group is
                // the value part, which is folded at 145.
                var pathStream = group.ReadGroup(ResourceStrings.GetString(-1851401771)).FoldConstants();
                Token.TokenKind[] pathKinds = {Token.TokenKind.String};
                var path = ResolveIncludePath(pathStream.ExpectKind(pathKinds), includePaths);
                var valueStream = group.FoldConstants();
                Token.TokenKind[] valueKinds = {Token.TokenKind.Identifier, Token.TokenKind.Byte, Token.TokenKind.Word};
                var value = valueStream.ExpectKind(valueKinds);
                // An identifier value must be a fresh name: it may not clash with a macro,
                // variable or function, nor be an existing declared symbol.
                if (value.GetKind() == Token.TokenKind.Identifier) {
                    if (macroTable.FindMacro(value.GetText()) != null || variableTable.FindVariable(value.GetText()) != null || functions.FindFunction(value.GetText()) != null) {
                        new FatalError(FatalError.ErrorCode.NameInUse, value);
                    }

                    if (declaredSymbols.FindByName(value.GetText()) != null) {
                        new FatalError(FatalError.ErrorCode.VariableRedefined, value);
                    }

                    // Same constructor arguments that DeclareOrUpdateSymbol uses for a new entry,
                    // so the name is recorded as defined. RequireEnd is checked only for
                    // identifier values.
                    declaredSymbols = declaredSymbols + new DeclaredSymbol(value.GetText(), true, false);
                    group.RequireEnd();
                }

                bindingTable = bindingTable + new Binding(path, value);
            }
        } else if (token.GetText() == ResourceStrings.GetString(-1851401779)) {
            // The echo line is taken before the keyword is skipped. The Advance(1) that follows
            // shows that ReadRemainingText leaves the cursor on the keyword.
            list.Add(ResourceStrings.GetString(-1851401733) + stream.ReadRemainingText(ResourceStrings.GetString(-1851401743)));
            stream.Advance(1);
            var open = stream.ExpectText(ResourceStrings.GetString(-1851401743));
            var groups = stream.ReadGroup(ResourceStrings.GetString(-1851401751)).SplitGroups(ResourceStrings.GetString(-1851401553));
            const bool strict = true;
            Token.TokenKind[] kinds = {Token.TokenKind.String};
            foreach (
                var line in
                TokenStream.ExtractSingleTokens(groups, strict, open, kinds))
            {
                list.Add(TextFormat.StripQuotes(line.GetText()) + line.EncodePosition());
            }
        } else if (token.GetText() == ResourceStrings.GetString(-1851401759)) {
            stream.Advance(1);
            // Macros defined earlier in this same statement. They are expanded into each later
            // definition at 181, so a definition can use the ones listed before it.
            var macros = new List<Macro>();
            foreach (var definition in stream.ReadGroup(ResourceStrings.GetString(-1851400645)).SplitGroups(ResourceStrings.GetString(-1851401553))) {
                foreach (var macro in macros) {
                    definition.ExpandMacros(macro);
                }

                Token.TokenKind[] nameKinds = {Token.TokenKind.Identifier};
                var name = definition.ExpectKind(nameKinds);
                if (variableTable.FindVariable(name.GetText()) != null || functions.FindFunction(name.GetText()) != null || declaredSymbols.FindByName(name.GetText()) != null) {
                    new FatalError(FatalError.ErrorCode.NameInUse, name);
                }

                if (macroTable.FindMacro(name.GetText()) != null) {
                    new FatalError(FatalError.ErrorCode.MacroRedefined, name);
                }

                var parameters = new List<string>();
                // A parameter list is optional. Each parameter must be a single Identifier token,
                // and it is stored in lower case.
                if (definition.Current().GetText() == ResourceStrings.GetString(-1851400661)) {
                    var open = definition.Advance(1);
                    var groups = definition.ReadGroup(ResourceStrings.GetString(-1851400669)).SplitGroups(ResourceStrings.GetString(-1851401553));
                    const bool strict = true;
                    Token.TokenKind[] kinds = {Token.TokenKind.Identifier};
                    foreach (
                        var parameter in
                        TokenStream.ExtractSingleTokens(groups, strict, open, kinds))
                    {
                        parameters.Add(parameter.GetText().ToLower());
                    }
                }

                definition.ExpectText(ResourceStrings.GetString(-1851401771));
                // After the separator at 208 at least one body token is required, so an empty
                // macro body is rejected.
                definition.RequireTokenAvailable();
                var used = new bool[parameters.Count];
                var body = new List<string>();
                // Every remaining token of the definition becomes body text, lowercased at 213.
                // Parameter matching is therefore case-insensitive.
                while (definition.Current() != null) {
                    var text = definition.Current().GetText().ToLower();
                    // Only a direct self-reference is caught here: the macro's own name appearing
                    // in its body.
                    if (text == name.GetText().ToLower()) {
                        new FatalError(FatalError.ErrorCode.RecursiveMacro, definition.Current());
                    }

                    for (var j = 0; j < parameters.Count; j++) {
                        if (parameters[j] == text) {
                            // A parameter is replaced by its position. For example, with
                            // parameters (a, b) the body token b becomes "@1" and used[1] is set.
                            text = "@" + j;
                            used[j] = true;
                            break;
                        }
                    }

                    body.Add(text);
                    definition.Advance(1);
                }

                // Every declared parameter must occur somewhere in the body, otherwise
                // UnusedMacroParameter is raised against the macro name.
                foreach (var isUsed in used) {
                    if (!isUsed) {
                        new FatalError(FatalError.ErrorCode.UnusedMacroParameter, name);
                    }
                }

                var call = new Macro(name.GetText(), parameters.Count, body);
                macroTable = macroTable + call;
                macros.Add(call);
                // The new macro is expanded into the rest of the outer stream right away.
                // Statements after this one see the expansion, and statements before it do not.
                stream.ExpandMacros(call);
            }
        } else if (token.GetText() == ResourceStrings.GetString(-1851401828) || token.GetText() == ResourceStrings.GetString(-1851401847)) {
            var kind = token.GetText() == ResourceStrings.GetString(-1851401828) ? SymbolEntry.SymbolKind.Byte : SymbolEntry.SymbolKind.Word;
            stream.Advance(1);
            foreach (var declaration in stream.ReadGroup(ResourceStrings.GetString(-1851400645)).SplitGroups(ResourceStrings.GetString(-1851401553))) {
                Token.TokenKind[] nameKinds = {Token.TokenKind.Identifier};
                var name = declaration.ExpectKind(nameKinds);
                // A clash with any other kind of name gives NameInUse. Redeclaring an existing
                // variable gives ConstantRedefined instead.
                if (macroTable.FindMacro(name.GetText()) != null || functions.FindFunction(name.GetText()) != null || declaredSymbols.FindByName(name.GetText()) != null) {
                    new FatalError(FatalError.ErrorCode.NameInUse, name);
                }

                if (variableTable.FindVariable(name.GetText()) != null) {
                    new FatalError(FatalError.ErrorCode.ConstantRedefined, name);
                }

                Token value;
                // A declaration without an initializer gets a default Byte token built from a
                // resource string.
                if (declaration.Current() == null) {
                    value = new Token(ResourceStrings.GetString(-1851401535), Token.TokenKind.Byte);
                } else {
                    declaration.ExpectText(ResourceStrings.GetString(-1851401771));
                    declaration.FoldConstants();
                    // Byte variables accept only a folded Byte or Char value. Word variables
                    // additionally accept Word, String and Identifier values.
                    if (kind == SymbolEntry.SymbolKind.Byte) {
                        Token.TokenKind[] valueKinds = {Token.TokenKind.Byte, Token.TokenKind.Char};
                        value = declaration.ExpectKind(valueKinds);
                    } else {
                        Token.TokenKind[] valueKinds = {Token.TokenKind.Byte, Token.TokenKind.Word, Token.TokenKind.Char, Token.TokenKind.String, Token.TokenKind.Identifier};
                        value = declaration.ExpectKind(valueKinds);
                    }

                    if (value.GetKind() == Token.TokenKind.String) {
                        // Interning the string makes it appear in the table that ExportScript
                        // emits from stringPool.
                        stringPool.Intern(value.GetText());
                    } else if (value.GetKind() == Token.TokenKind.Identifier) {
                        // An identifier initializer is recorded as a reference, so it may name a
                        // symbol that is defined later in the source.
                        DeclareSymbol(value);
                        declaration.RequireEnd();
                    }
                }

                variableTable = variableTable + new SymbolEntry(name.GetText(), kind, value);
            }
        } else if (token.GetText() == ResourceStrings.GetString(-1851401850)) {
            stream.Advance(1);
            var kind = stream.ExpectAnyText(new[] {ResourceStrings.GetString(-1851401828), ResourceStrings.GetString(-1851401847)}).GetText() == ResourceStrings.GetString(-1851401828) ? ArrayDeclaration.ElementKind.Byte : ArrayDeclaration.ElementKind.Word;
            foreach (var declaration in stream.ReadGroup(ResourceStrings.GetString(-1851400645)).SplitGroups(ResourceStrings.GetString(-1851401553))) {
                Token.TokenKind[] nameKinds = {Token.TokenKind.Identifier};
                // DeclareOrUpdateSymbol lets a name that was referenced earlier through
                // DeclareSymbol become defined here. Defining it a second time gives
                // VariableRedefined.
                var entry = DeclareOrUpdateSymbol(declaration.ExpectKind(nameKinds));
                // Which of the two tokens follows the name selects the form: a bracketed size, or
                // an initializer after the separator.
                if (declaration.ExpectAnyText(new[] {ResourceStrings.GetString(-1851401806), ResourceStrings.GetString(-1851401771)}).GetText() == ResourceStrings.GetString(-1851401806)) {
                    var sizeStream = declaration.ReadGroup(ResourceStrings.GetString(-1851401814)).FoldConstants();
                    Token.TokenKind[] sizeKinds = {Token.TokenKind.Byte, Token.TokenKind.Word};
                    var size = sizeStream.ExpectKind(sizeKinds).ToNumber();
                    // The ZeroSize error is reported at the statement's keyword token, not at the
                    // array name.
                    if (size == 0) {
                        new FatalError(FatalError.ErrorCode.ZeroSize, token);
                    }

                    declaration.RequireEnd();
                    arrays = arrays + new ArrayDeclaration(entry, kind, ArrayDeclaration.ContentKind.Length, size);
                } else {
                    declaration.RequireTokenAvailable();
                    if (kind == ArrayDeclaration.ElementKind.Byte) {
                        // A byte array initialized from a string token is stored as Text content,
                        // using the folded string's text.
                        if (declaration.Current().GetKind() == Token.TokenKind.String) {
                            arrays = arrays + new ArrayDeclaration(entry, kind, ArrayDeclaration.ContentKind.Text, declaration.FoldConstants().Current().GetText());
                        } else {
                            var open = declaration.ExpectText(ResourceStrings.GetString(-1851401743));
                            var groups = declaration.ReadGroup(ResourceStrings.GetString(-1851401751)).SplitGroups(ResourceStrings.GetString(-1851401553));
                            const bool strict = true;
                            Token.TokenKind[] kinds = {Token.TokenKind.Byte, Token.TokenKind.Char};
                            arrays = arrays + new ArrayDeclaration(entry, kind, ArrayDeclaration.ContentKind.Values, TokenStream.ExtractSingleTokens(groups, strict, open, kinds));
                            declaration.RequireEnd();
                        }
                    } else {
                        // Word-array items may be Byte, Word, String or Identifier tokens.
                        // RequireEnd is checked before the items are processed. Strings are
                        // interned and identifiers recorded as references, as for word variables.
                        var open = declaration.ExpectText(ResourceStrings.GetString(-1851401743));
                        var groups = declaration.ReadGroup(ResourceStrings.GetString(-1851401751)).SplitGroups(ResourceStrings.GetString(-1851401553));
                        const bool strict = true;
                        Token.TokenKind[] kinds = {Token.TokenKind.Byte, Token.TokenKind.Word, Token.TokenKind.String, Token.TokenKind.Identifier};
                        var values = TokenStream.ExtractSingleTokens(groups, strict, open, kinds);
                        declaration.RequireEnd();
                        foreach (var value in values) {
                            if (value.GetKind() == Token.TokenKind.String) {
                                stringPool.Intern(value.GetText());
                            } else if (value.GetKind() == Token.TokenKind.Identifier) {
                                DeclareSymbol(value);
                            }
                        }

                        arrays = arrays + new ArrayDeclaration(entry, kind, ArrayDeclaration.ContentKind.Values, values);
                    }
                }
            }
        } else if (token.GetText() == ResourceStrings.GetString(-1851401822)) {
            stream.Advance(1);
            foreach (var declaration in stream.ReadGroup(ResourceStrings.GetString(-1851400645)).SplitGroups(ResourceStrings.GetString(-1851401553))) {
                Token.TokenKind[] nameKinds = {Token.TokenKind.Identifier};
                var entry = DeclareOrUpdateSymbol(declaration.ExpectKind(nameKinds));
                if (declaration.ExpectAnyText(new[] {ResourceStrings.GetString(-1851401806), ResourceStrings.GetString(-1851401771)}).GetText() == ResourceStrings.GetString(-1851401806)) {
                    var sizeStream = declaration.ReadGroup(ResourceStrings.GetString(-1851401814)).FoldConstants();
                    Token.TokenKind[] sizeKinds = {Token.TokenKind.Byte, Token.TokenKind.Word};
                    var size = sizeStream.ExpectKind(sizeKinds).ToNumber();
                    if (size == 0) {
                        new FatalError(FatalError.ErrorCode.ZeroSize, token);
                    }

                    // One element is added to the declared size. For example, a declared size of
                    // 10 is stored as a Length of 11.
                    arrays = arrays + new ArrayDeclaration(entry, ArrayDeclaration.ElementKind.Byte, ArrayDeclaration.ContentKind.Length, size + 1);
                    declaration.RequireEnd();
                } else {
                    arrays = arrays + new ArrayDeclaration(entry, ArrayDeclaration.ElementKind.Byte, ArrayDeclaration.ContentKind.Text, declaration.FoldConstants().Current().GetText());
                }
            }
        } else if (token.GetText() == ResourceStrings.GetString(-1851402659)) {
            stream.Advance(1);
            var limitedParameters = false;
            var singleParameter = false;
            // An optional modifier keyword comes before the return width. One keyword sets
            // limitedParameters, which allows at most one parameter (checked at 391). The other
            // sets singleParameter, which requires exactly one (checked at 395).
            if (stream.Current() != null && (stream.Current().GetText() == ResourceStrings.GetString(-1851402674) || stream.Current().GetText() == ResourceStrings.GetString(-1851402631))) {
                if (stream.Current().GetText() == ResourceStrings.GetString(-1851402674)) {
                    limitedParameters = true;
                } else {
                    singleParameter = true;
                }

                stream.Advance(1);
            }

            var returnToken = stream.ExpectAnyText(new[] {ResourceStrings.GetString(-1851401828), ResourceStrings.GetString(-1851401847)});
            var returnKind = returnToken.GetText() == ResourceStrings.GetString(-1851401828) ? Definition.Width.Byte : Definition.Width.Word;
            Token.TokenKind[] nameKinds = {Token.TokenKind.Identifier};
            var nameToken = stream.ExpectKind(nameKinds);
            var name = nameToken.GetText();
            if (macroTable.FindMacro(name) != null || variableTable.FindVariable(name) != null || declaredSymbols.FindByName(name) != null) {
                new FatalError(FatalError.ErrorCode.NameInUse, stream.Current());
            }

            if (functions.FindFunction(name) != null) {
                new FatalError(FatalError.ErrorCode.FunctionRedefined, stream.Current());
            }

            // The parameter list holds width keywords, not names. The keyword mapped to Byte adds
            // Definition.Width.Byte and the one mapped to Word adds Word; any other token gives
            // InvalidParameterType.
            var parameterOpen = stream.ExpectText(ResourceStrings.GetString(-1851400661));
            var parameterKinds = new List<Definition.Width>();
            var parameterGroups = stream.ReadGroup(ResourceStrings.GetString(-1851400669)).SplitGroups(ResourceStrings.GetString(-1851401553));
            const bool parameterStrict = false;
            Token.TokenKind[] parameterTokenKinds = new Token.TokenKind[1];
            foreach (
                var parameter in
                TokenStream.ExtractSingleTokens(parameterGroups, parameterStrict, parameterOpen, parameterTokenKinds))
            {
                if (parameter.GetText() == ResourceStrings.GetString(-1851401828)) {
                    parameterKinds.Add(Definition.Width.Byte);
                } else if (parameter.GetText() == ResourceStrings.GetString(-1851401847)) {
                    parameterKinds.Add(Definition.Width.Word);
                } else {
                    new FatalError(FatalError.ErrorCode.InvalidParameterType, parameter);
                }
            }

            if (limitedParameters && parameterKinds.Count > 1) {
                new FatalError(FatalError.ErrorCode.TooManyParameters, token);
            }

            if (singleParameter && parameterKinds.Count != 1) {
                new FatalError(FatalError.ErrorCode.WrongParameterCount, token);
            }

            // The body is a braced list of string tokens, emitted like literal lines: quotes
            // stripped and source position appended.
            var bodyOpen = stream.ExpectText(ResourceStrings.GetString(-1851401743));
            var body = new List<string>();
            var bodyGroups = stream.ReadGroup(ResourceStrings.GetString(-1851401751)).SplitGroups(ResourceStrings.GetString(-1851401553));
            const bool bodyStrict = true;
            Token.TokenKind[] bodyKinds = {Token.TokenKind.String};
            foreach (
                var line in
                TokenStream.ExtractSingleTokens(bodyGroups, bodyStrict, bodyOpen, bodyKinds))
            {
                body.Add(TextFormat.StripQuotes(line.GetText()) + line.EncodePosition());
            }

            var uses = new List<Token>();
            // An optional trailing clause: a keyword followed by a group of single Identifier
            // tokens, all collected into uses.
            if (stream.Current() != null && stream.Current().GetText() == ResourceStrings.GetString(-1851402646)) {
                var usesOpen = stream.Advance(1);
                var usesGroups = stream.ReadGroup(ResourceStrings.GetString(-1851400645)).SplitGroups(ResourceStrings.GetString(-1851401553));
                const bool usesStrict = true;
                Token.TokenKind[] usesKinds = {Token.TokenKind.Identifier};
                foreach (
                    var used in
                    TokenStream.ExtractSingleTokens(usesGroups, usesStrict, usesOpen, usesKinds))
                {
                    uses.Add(used);
                }
            }

            functions = functions + new Definition(name, returnKind, parameterKinds, body, limitedParameters, singleParameter, uses);
        } else if (token.GetText() == ResourceStrings.GetString(-1851402650)) {
            var skipLabel = MakeUniqueName(ResourceStrings.GetString(-1851402723));
            // endLabel is derived from skipLabel by replacing one resource substring with another,
            // which keeps the two labels paired.
            var endLabel = skipLabel.Replace(ResourceStrings.GetString(-1851402650), ResourceStrings.GetString(-1851402744));
            list.Add(ResourceStrings.GetString(-1851401733) + stream.ReadRemainingText(ResourceStrings.GetString(-1851400669)));
            stream.Advance(1);
            stream.ExpectText(ResourceStrings.GetString(-1851400661));
            string condition;
            list.AddRange(Format(stream.ReadGroup(ResourceStrings.GetString(-1851400669)), Instruction.Cardinality.Byte, true, true, out condition));
            // The jump to skipLabel uses the condition text with 'n' prepended and a resource
            // substring removed. The post-test loop at 481 uses the condition unchanged.
            list.Add(ResourceStrings.GetString(-1851402747) + ('n' + condition).Replace(ResourceStrings.GetString(-1851402701), string.Empty) + ResourceStrings.GetString(-1851402710) + skipLabel +
                     ResourceStrings.GetString(-1851402720));
            // RequireTokenAvailable guarantees that EmitBlock finds a current token.
            stream.RequireTokenAvailable();
            list.Add(ResourceStrings.GetString(-1851402503));
            list.AddRange(EmitBlock(stream));
            // The token tested here has the same text that 428 uses to derive endLabel.
            if (stream.Current() != null && stream.Current().GetText() == ResourceStrings.GetString(-1851402744)) {
                // The first block ends with one line that carries endLabel and also defines
                // skipLabel, so the second block starts at skipLabel.
                list.Add(ResourceStrings.GetString(-1851402525) + endLabel + ResourceStrings.GetString(-1851402593) + skipLabel + ':');
                stream.Advance(1);
                stream.RequireTokenAvailable();
                if (stream.Current() == null) {
                    new FatalError(FatalError.ErrorCode.UnexpectedEnd, stream.Previous().Advance());
                }

                list.Add(ResourceStrings.GetString(-1851402561));
                list.AddRange(EmitBlock(stream));
                // endLabel is defined after the second block. Without a second block only
                // skipLabel is defined, at 451.
                list.Add(ResourceStrings.GetString(-1851400595) + endLabel + ':');
            } else {
                list.Add(ResourceStrings.GetString(-1851400595) + skipLabel + ':');
            }
        } else if (token.GetText() == ResourceStrings.GetString(-1851402585)) {
            var startLabel = MakeUniqueName(ResourceStrings.GetString(-1851402413));
            var endLabel = startLabel.Replace(ResourceStrings.GetString(-1851402431), ResourceStrings.GetString(-1851402371));
            list.Add(ResourceStrings.GetString(-1851401733) + stream.ReadRemainingText(ResourceStrings.GetString(-1851400669)));
            stream.Advance(1);
            stream.ExpectText(ResourceStrings.GetString(-1851400661));
            list.Add(ResourceStrings.GetString(-1851400595) + startLabel + ':');
            string condition;
            list.AddRange(Format(stream.ReadGroup(ResourceStrings.GetString(-1851400669)), Instruction.Cardinality.Byte, true, true, out condition));
            list.Add(ResourceStrings.GetString(-1851402747) + ('n' + condition).Replace(ResourceStrings.GetString(-1851402701), string.Empty) + ResourceStrings.GetString(-1851402710) + endLabel +
                     ResourceStrings.GetString(-1851402720));
            stream.RequireTokenAvailable();
            list.Add(ResourceStrings.GetString(-1851402389));
            list.AddRange(EmitBlock(stream));
            list.Add(ResourceStrings.GetString(-1851402478) + startLabel + ResourceStrings.GetString(-1851402483) + endLabel + ':');
        } else if (token.GetText() == ResourceStrings.GetString(-1851402451)) {
            var loopLabel = MakeUniqueName(ResourceStrings.GetString(-1851402460));
            list.Add(ResourceStrings.GetString(-1851401733) + stream.ReadRemainingText(ResourceStrings.GetString(-1851402451)));
            stream.Advance(1);
            stream.RequireTokenAvailable();
            list.Add(ResourceStrings.GetString(-1851402283));
            list.Add(ResourceStrings.GetString(-1851400595) + loopLabel + ':');
            list.AddRange(EmitBlock(stream));
            list.Add(ResourceStrings.GetString(-1851401733) + stream.ReadRemainingText(ResourceStrings.GetString(-1851400645)));
            stream.ExpectText(ResourceStrings.GetString(-1851402585));
            stream.ExpectText(ResourceStrings.GetString(-1851400661));
            string condition;
            list.AddRange(Format(stream.ReadGroup(ResourceStrings.GetString(-1851400669)), Instruction.Cardinality.Byte, true, true, out condition));
            // Here the condition is used unchanged, and the jump targets loopLabel at the top of
            // the body.
            list.Add(ResourceStrings.GetString(-1851402747) + condition + ResourceStrings.GetString(-1851402710) + loopLabel + ResourceStrings.GetString(-1851402241));
            stream.ExpectText(ResourceStrings.GetString(-1851400645));
        } else if (token.GetText() == ResourceStrings.GetString(-1851402351)) {
            var startLabel = MakeUniqueName(ResourceStrings.GetString(-1851402353));
            var endLabel = startLabel.Replace(ResourceStrings.GetString(-1851402431), ResourceStrings.GetString(-1851402371));
            list.Add(ResourceStrings.GetString(-1851401733) + stream.ReadRemainingText(ResourceStrings.GetString(-1851400669)));
            stream.Advance(1);
            stream.ExpectText(ResourceStrings.GetString(-1851400661));
            list.Add(ResourceStrings.GetString(-1851402305));
            foreach (var group in stream.ReadGroup(ResourceStrings.GetString(-1851400645)).SplitGroups(ResourceStrings.GetString(-1851401553))) {
                // An empty item inside the initialization section (and, at 510, inside the
                // increment section) gives UnexpectedEnd against the statement keyword.
                if (group.Count() == 0) {
                    new FatalError(FatalError.ErrorCode.UnexpectedEnd, token);
                }

                list.AddRange(EmitChildren(group, Instruction.Cardinality.Byte, false));
            }

            list.Add(ResourceStrings.GetString(-1851400595) + startLabel + ':');
            var conditionStream = stream.ReadGroup(ResourceStrings.GetString(-1851400645));
            // With an empty condition section no exit jump is emitted, so the emitted code never
            // branches to endLabel from here.
            if (conditionStream.Count() > 0) {
                list.Add(ResourceStrings.GetString(-1851403173));
                string condition;
                list.AddRange(Format(conditionStream, Instruction.Cardinality.Byte, true, true, out condition));
                list.Add(ResourceStrings.GetString(-1851402747) + ('n' + condition).Replace(ResourceStrings.GetString(-1851402701), string.Empty) + ResourceStrings.GetString(-1851402710) +
                         endLabel + ResourceStrings.GetString(-1851402720));
            }

            // The increment lines are kept aside so that they can be appended at 520, after the
            // body's lines.
            var increments = new List<string>();
            foreach (var group in stream.ReadGroup(ResourceStrings.GetString(-1851400669)).SplitGroups(ResourceStrings.GetString(-1851401553))) {
                if (group.Count() == 0) {
                    new FatalError(FatalError.ErrorCode.UnexpectedEnd, token);
                }

                increments.AddRange(EmitChildren(group, Instruction.Cardinality.Byte, false));
            }

            list.Add(ResourceStrings.GetString(-1851403197));
            list.AddRange(EmitBlock(stream));
            list.Add(ResourceStrings.GetString(-1851403148));
            list.AddRange(increments);
            list.Add(ResourceStrings.GetString(-1851402478) + startLabel + ResourceStrings.GetString(-1851403239) + endLabel + ':');
        } else if (token.GetText() == ResourceStrings.GetString(-1851403205)) {
            var startLabel = MakeUniqueName(ResourceStrings.GetString(-1851403210));
            var endLabel = startLabel.Replace(ResourceStrings.GetString(-1851402431), ResourceStrings.GetString(-1851402371));
            list.Add(ResourceStrings.GetString(-1851401733) + stream.ReadRemainingText(ResourceStrings.GetString(-1851400669)));
            stream.Advance(1);
            stream.ExpectText(ResourceStrings.GetString(-1851400661));
            list.AddRange(EmitChildren(stream.ReadGroup(ResourceStrings.GetString(-1851400669)), Instruction.Cardinality.Byte, true));
            list.Add(ResourceStrings.GetString(-1851400595) + startLabel + ResourceStrings.GetString(-1851403045) + endLabel + ResourceStrings.GetString(-1851403065));
            stream.RequireTokenAvailable();
            list.Add(ResourceStrings.GetString(-1851403132));
            list.AddRange(EmitBlock(stream));
            list.Add(ResourceStrings.GetString(-1851403102) + startLabel + ResourceStrings.GetString(-1851402989) + endLabel + ResourceStrings.GetString(-1851401545));
        } else {
            // One of these two keywords must be followed by an Identifier and the terminator. The
            // target is recorded as a reference, so it may be defined later.
            if (token.GetText() == ResourceStrings.GetString(-1851402958) || token.GetText() == ResourceStrings.GetString(-1851402961)) {
                list.Add(ResourceStrings.GetString(-1851401733) + stream.ReadRemainingText(ResourceStrings.GetString(-1851400645)));
                stream.Advance(1);
                Token.TokenKind[] targetKinds = {Token.TokenKind.Identifier};
                var target = stream.ExpectKind(targetKinds);
                DeclareSymbol(target);
                stream.ExpectText(ResourceStrings.GetString(-1851400645));
                list.Add((token.GetText() == ResourceStrings.GetString(-1851402958) ? ResourceStrings.GetString(-1851401035) : ResourceStrings.GetString(-1851401124)) + ResourceStrings.GetString(-1851402789) +
                         target.GetText());
            } else if (token.GetText() == ResourceStrings.GetString(-1851402798)) {
                list.Add(ResourceStrings.GetString(-1851401733) + stream.ReadRemainingText(ResourceStrings.GetString(-1851400645)));
                stream.Advance(1);
                stream.ExpectText(ResourceStrings.GetString(-1851400645));
                list.Add(ResourceStrings.GetString(-1851400706));
            } else if (token.GetKind() == Token.TokenKind.Identifier && (stream.Lookahead() != null && stream.Lookahead().GetText() == ResourceStrings.GetString(-1851401545))) {
                list.Add(ResourceStrings.GetString(-1851401733) + stream.ReadRemainingText(ResourceStrings.GetString(-1851401545)));
                DeclareOrUpdateSymbol(token);
                stream.Advance(2);
                list.Add('_' + token.GetText() + ':');
            } else {
                list.Add(ResourceStrings.GetString(-1851401733) + stream.ReadRemainingText(ResourceStrings.GetString(-1851400645)));
                list.AddRange(EmitChildren(stream.ReadGroup(ResourceStrings.GetString(-1851400645)), Instruction.Cardinality.Byte, false));
            }

            // Lines produced in this final branch pass through TemplateExpander.ExpandLines. Lines
            // from the branches above are returned at 565 without expansion.
            if (!new ValueSet<string>(new[] {ResourceStrings.GetString(-1851401942), ResourceStrings.GetString(-1851401948), ResourceStrings.GetString(-1851401779), ResourceStrings.GetString(-1851401759), ResourceStrings.GetString(-1851401828),
                ResourceStrings.GetString(-1851401847), ResourceStrings.GetString(-1851401850), ResourceStrings.GetString(-1851401822), ResourceStrings.GetString(-1851402659)}).Contains(token.GetText())) {
                return TemplateExpander.ExpandLines(list);
            }
        }

        return list;
    }

    /// <summary>
    /// Records a use of a name. If the name is new it is added as referenced but not yet defined;
    /// if it exists it is marked referenced. A name owned by a macro, variable or function gives
    /// NameInUse. The entry is returned by looking it up again after the update.
    /// </summary>
    DeclaredSymbol DeclareSymbol(Token token) {
        if (macroTable.FindMacro(token.GetText()) != null || variableTable.FindVariable(token.GetText()) != null || functions.FindFunction(token.GetText()) != null) {
            new FatalError(FatalError.ErrorCode.NameInUse, token);
        }

        var existing = declaredSymbols.FindByName(token.GetText());
        if (existing == null) {
            declaredSymbols = declaredSymbols + new DeclaredSymbol(token.GetText(), false, true);
        } else {
            existing.SetReferenced(true);
        }

        return declaredSymbols.FindByName(token.GetText());
    }

    /// <summary>
    /// Records the definition of a name. An entry created earlier by DeclareSymbol is switched to
    /// defined, and its stored name is rewritten with the defining token's text. Defining the same
    /// name twice gives VariableRedefined.
    /// </summary>
    DeclaredSymbol DeclareOrUpdateSymbol(Token token) {
        if (macroTable.FindMacro(token.GetText()) != null || variableTable.FindVariable(token.GetText()) != null || functions.FindFunction(token.GetText()) != null) {
            new FatalError(FatalError.ErrorCode.NameInUse, token);
        }

        var existing = declaredSymbols.FindByName(token.GetText());
        if (existing != null) {
            if (existing.IsDefined()) {
                new FatalError(FatalError.ErrorCode.VariableRedefined, token);
            }

            existing.SetName(token.GetText());
            existing.SetDefined(true);
        } else {
            declaredSymbols = declaredSymbols + new DeclaredSymbol(token.GetText(), true, false);
        }

        return declaredSymbols.FindByName(token.GetText());
    }

    /// <summary>
    /// A body is either a brace-delimited group, compiled statement by statement, or exactly one
    /// statement. stream.Current() must not be null; callers ensure this with RequireTokenAvailable
    /// beforehand.
    /// </summary>
    List<string> EmitBlock(TokenStream stream) {
        var list = new List<string>();
        if (stream.Current().GetText() == ResourceStrings.GetString(-1851401743)) {
            stream.Advance(1);
            list.AddRange(ExpandNodes(stream.ReadGroup(ResourceStrings.GetString(-1851401751))));
        } else {
            list.AddRange(EmitNode(stream));
        }

        return list;
    }

    /// <summary>
    /// Format with its fourth argument set to false; the condition text it returns is discarded.
    /// </summary>
    List<string> EmitChildren(TokenStream stream, Instruction.Cardinality cardinality, bool isCondition) {
        return Format(stream, cardinality, isCondition, false, out _);
    }

    /// <summary>
    /// Every table below is grown with the + operator and reassigned, and all of them persist
    /// across the files handled by one Compiler instance.
    /// </summary>
    LineTable lineTable = new LineTable();
    NameTable fileRegistry = new NameTable();
    MacroTable macroTable = new MacroTable();
    VariableTable variableTable = new VariableTable();
    ArrayDeclarations arrays = new ArrayDeclarations();
    FunctionTable functions = new FunctionTable();
    DeclaredSymbols declaredSymbols = new DeclaredSymbols();
    /// <summary>
    /// Receives one Binding per item of the binding statement and is printed through BuildReport in
    /// ExportScript.
    /// </summary>
    HexDump bindingTable = new HexDump();
    readonly StringPool stringPool = new StringPool();
    List<string> usedNames = new List<string>();
    /// <summary>
    /// Set by ExportScript and passed to ResolveIncludePath for each included or bound path.
    /// </summary>
    string includePaths;
    public int MaxLineLength = 120;
}
