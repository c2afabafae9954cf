/*
 * Drives one run of the tool, from parsed options to output. The constructor loads the input file,
 * and recursively every file it imports, into one root Scope, where each define directive becomes
 * a compiled GroupNode. All groups then go through three passes in a fixed order, and exactly one
 * group must supply an entry item. An IndentedWriter then assembles a header comment, the nodes'
 * lines, an entry section and the raw lines. When no errors were reported, symbols are listed and
 * the text is either written as a listing or handed to CommandLine.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

internal sealed class Program
{
    public Program(ProgramOptions options)
    {
        // The registry is shared by every recursive LoadFile call, so each full path is read only
        // once.
        SourceFileRegistry registry = new SourceFileRegistry();
        Scope symbols = new Scope(null);
        // The same include paths serve the top-level file and every import.
        LoadFile(new SourceFile(options.InputPath(), options.GetIncludePaths()), options.GetIncludePaths(), symbols, registry);

        GroupNode[] groups = Array.ConvertAll(symbols.GetItems().Where(n => n is GroupNode).ToArray(), n => (GroupNode)n);
        // Each pass runs over all groups before the next pass begins. So FinalizeItems has
        // finished everywhere before any ReleaseItems call, and ReleaseItems before any CloseItems
        // call.
        Array.ForEach(groups, g => g.FinalizeItems());
        Array.ForEach(groups, g => g.ReleaseItems());
        Array.ForEach(groups, g => g.CloseItems());

        // Groups without a first item give null and are filtered out. Exactly one must remain; for
        // example, two groups with a first item raise MultipleEntryLabels.
        SourceUnit[] entryUnits = Array.ConvertAll(symbols.GetItems(), n => ((GroupNode)n).FindFirstItem());
        SourceUnit[] entryUnits_VALID = entryUnits.Where(u => u != null).ToArray();

        if (entryUnits_VALID.Length == 0) ScriptException.ThrowCode(ScriptException.ErrorCode.NotEntryLabel);
        if (entryUnits_VALID.Length > 1) ScriptException.ThrowCode(ScriptException.ErrorCode.MultipleEntryLabels);

        // Output order: the metadata header, each node's lines, a banner, the entry section naming
        // the entry unit's key, then each node's raw lines.
        IndentedWriter contents = new IndentedWriter();
        contents.AppendLines(CreateMetadataComment());
        contents.AppendNodeLines(symbols.GetItems());
        contents.AppendLines(IndentedWriter.FormatBanner(true, ResourceStrings.GetString(-1851417043)));
        contents.AppendLines(new string[] {
            String.Format(ResourceStrings.GetString(-1851416879), entryUnits_VALID.First().GetKey()),
            ResourceStrings.GetString(-1851416884)
        });
        contents.AppendNodeRawLines(symbols.GetItems());

        // Nothing is listed, written or run when ErrorReporter reports errors, even though the
        // text above has already been built.
        if (!ErrorReporter.HasErrors())
        {
            ListSymbols(options, symbols);
            // The input path with its extension replaced. It serves as the listing file and as the
            // first CommandLine parameter.
            String extFilePath = Path.ChangeExtension(options.InputPath(), ResourceStrings.GetString(-1851416834));
            if (options.GetOutputFormat() == ProgramOptions.OutputFormat.Listing)
            {
                try
                {
                    // The listing file gets GetIndentedLines, while CommandLine receives GetLines.
                    File.WriteAllLines(extFilePath, contents.GetIndentedLines());
                    Console.WriteLine(ResourceStrings.GetString(-1851416854), extFilePath);
                }
                catch
                {
                    // Any failure while writing is turned into UnableToWriteFile, naming the path.
                    ScriptException.ThrowCode(ScriptException.ErrorCode.UnableToWriteFile, extFilePath);
                }
            }
            else
            {
                var parameters = new List<String>(new String[] {
                    extFilePath,
                    String.Format(ResourceStrings.GetString(-1851416944), options.GetLevel().GetValue())
                });
                // Execute adds one extra parameter; Assemble passes only the path and the level.
                if (options.GetOutputFormat() == ProgramOptions.OutputFormat.Execute)
                    parameters.Add(ResourceStrings.GetString(-1851399649));
                var output = CommandLine.Initialize(contents.GetLines(), parameters.ToArray());
                // Output lines that start with a fixed resource prefix are left out before
                // printing.
                Array.ForEach(output.Where(l => !l.StartsWith(ResourceStrings.GetString(-1851418339))).ToArray(), Console.WriteLine);
            }
        }
    }

    /// <summary>
    /// The file is registered before it is read, so a file that imports itself, directly or through
    /// others, returns at the registry check instead of recursing endlessly.
    /// </summary>
    private static void LoadFile(SourceFile file, string[] includePaths, Scope symbols, SourceFileRegistry registry)
    {
        if (registry.Find(file.GetFullPath()) != null)
            return;
        registry.Add(file);
        TokenReader reader = new TokenReader(file.GetItems());
        reader.MergeDuplicates();
        // A ScriptException from one directive is caught so the loop goes on with the next one.
        // Only import and define directives are accepted at this level.
        while (!reader.AtEnd())
        {
            try
            {
                if (reader.Current().Is(KeywordTable.Keyword.Import))
                {
                    IncludeFile(reader, includePaths, symbols, registry);
                }
                else
                {
                    if (reader.Current().Is(KeywordTable.Keyword.Define))
                        ReadGroup(reader, symbols);
                    else
                        ScriptException.ThrowAtSource(reader.Current(), ScriptException.ErrorCode.UnexpectedDirective);
                }
            }
            catch (ScriptException) { }
        }
    }

    private static void IncludeFile(TokenReader reader, string[] includePaths, Scope symbols, SourceFileRegistry registry)
    {
        reader.Skip(1);
        // The import target is the text of the next span, resolved through the same include paths.
        // Its groups go into the same scope.
        LoadFile(new SourceFile(reader.ReadSpanText(), includePaths), includePaths, symbols, registry);
    }

    private static void ReadGroup(TokenReader reader, Scope symbols)
    {
        reader.Skip(1);
        // The expected form is the name, an optional colon with a parent handle, then a
        // brace-delimited body.
        SourceToken nameToken = reader.TakeMatching(symbols);
        GroupNode parent = null;
        if (reader.Current().Is(Markers.TokenKind.Colon))
        {
            reader.Skip(1);
            parent = symbols.ResolveHandle(reader.TakeMatching(null));
        }
        reader.ExpectKind(Markers.TokenKind.OpenBrace);
        SourceToken[] body = reader.ReadUntilKind(Markers.TokenKind.CloseBrace, true, true);
        GroupNode group = new GroupNode(nameToken, parent, body, symbols);
        // The group is added to the scope before Compile runs, so it is already present while its
        // body compiles.
        symbols.Add(group);
        group.Compile();
    }

    private static string[] CreateMetadataComment()
    {
        IndentedWriter writer = new IndentedWriter();
        FileVersionInfo version = ErrorReporter.GetVersionInfo();
        writer.AppendLines(new string[] {
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851416959), version.ProductName, version.FileMajorPart, version.FileMinorPart, version.FileBuildPart),
            IndentedWriter.FormatLine(version.Comments),
            IndentedWriter.FormatLine(version.LegalCopyright),
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851416751),
                DateTime.Now.ToString(ResourceStrings.GetString(-1851416761), CultureInfo.GetCultureInfo(ResourceStrings.GetString(-1851416705))))
        });
        writer.AppendLines(new string[] {
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851416725)),
            ResourceStrings.GetString(-1851416776),
            ResourceStrings.GetString(-1851401743),
            ResourceStrings.GetString(-1851416625),
            ResourceStrings.GetString(-1851401751)
        });
        writer.AppendLines(new string[] {
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851416695)),
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851417509)),
            ResourceStrings.GetString(-1851417499),
            ResourceStrings.GetString(-1851401743),
            ResourceStrings.GetString(-1851417547),
            ResourceStrings.GetString(-1851417446),
            ResourceStrings.GetString(-1851417422)
        });
        writer.AppendLines(new string[] {
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851417272)),
            ResourceStrings.GetString(-1851417230),
            ResourceStrings.GetString(-1851401743),
            ResourceStrings.GetString(-1851417327),
            ResourceStrings.GetString(-1851401751)
        });
        writer.AppendLines(new string[] {
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851417296)),
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851417306)),
            ResourceStrings.GetString(-1851417149),
            ResourceStrings.GetString(-1851401743),
            ResourceStrings.GetString(-1851417191),
            ResourceStrings.GetString(-1851417161)
        });
        writer.AppendLines(new string[] {
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851418019)),
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851418046)),
            ResourceStrings.GetString(-1851418004),
            ResourceStrings.GetString(-1851401743),
            ResourceStrings.GetString(-1851418054),
            ResourceStrings.GetString(-1851417911),
            ResourceStrings.GetString(-1851417876),
            ResourceStrings.GetString(-1851417161)
        });
        writer.AppendLines(new string[] {
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851417930)),
            ResourceStrings.GetString(-1851417946),
            ResourceStrings.GetString(-1851401743),
            ResourceStrings.GetString(-1851417733),
            ResourceStrings.GetString(-1851417161)
        });
        writer.AppendLines(new string[] {
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851417837)),
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851417810)),
            ResourceStrings.GetString(-1851417649),
            ResourceStrings.GetString(-1851401743),
            ResourceStrings.GetString(-1851417701),
            ResourceStrings.GetString(-1851401751)
        });
        writer.AppendLines(new string[] {
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851417687)),
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851417810)),
            ResourceStrings.GetString(-1851418556),
            ResourceStrings.GetString(-1851401743),
            ResourceStrings.GetString(-1851418608),
            ResourceStrings.GetString(-1851401751)
        });
        writer.AppendLines(new string[] {
            IndentedWriter.FormatLine(ResourceStrings.GetString(-1851418586)),
            ResourceStrings.GetString(-1851418432),
            ResourceStrings.GetString(-1851401743),
            ResourceStrings.GetString(-1851418470),
            ResourceStrings.GetString(-1851401751)
        });
        return writer.GetLines();
    }

    /// <summary>
    /// Collects the leaf nodes under every top-level item and keeps those that the selection mode
    /// allows. It prints one line per node with a kind label, name, file path, line and column.
    /// </summary>
    private static void ListSymbols(ProgramOptions options, Scope symbols)
    {
        Collector collector = new Collector();
        collector.items = new List<Node>();
        // items must be set before Collect runs, because Collect adds to the list directly.
        Array.ForEach(symbols.GetItems(), collector.Collect);

        // Stays null only for Unset. ProgramOptions replaces Unset with All, so one case always
        // assigns.
        Node[] selected = null;
        switch (options.GetSelectionMode())
        {
            case ProgramOptions.SelectionMode.All:
                selected = collector.items.ToArray();
                break;
            case ProgramOptions.SelectionMode.Indexed:
                // Indexed keeps only IndexedNode and ArrayValue nodes; the same test chooses the
                // kind label below.
                selected = collector.items.Where(n => n is IndexedNode || n is ArrayValue).ToArray();
                break;
            case ProgramOptions.SelectionMode.None:
                selected = new Node[0];
                break;
        }

        var lines = new List<String>();
        foreach (Node node in selected)
        {
            lines.Add(String.Format(ResourceStrings.GetString(-1851418446),
                node is IndexedNode || node is ArrayValue ? ResourceStrings.GetString(-1851418269) : ResourceStrings.GetString(-1851418250),
                node.GetName(),
                node.GetSource().GetSource().GetFile().GetPath(),
                node.GetSource().GetSource().GetLine(),
                node.GetSource().GetColumn()));
        }
        // Distinct drops identical lines, such as the same node reached through more than one
        // parent.
        Array.ForEach(lines.Distinct().ToArray(), Console.WriteLine);
    }

    /// <summary>
    /// Accumulator for ListSymbols. Its items list starts null and is set by the caller.
    /// </summary>
    private sealed class Collector
    {
        public List<Node> items;

        /// <summary>
        /// A node that is its own child has no effect and is listed; the children of any other
        /// node are collected in turn.
        /// </summary>
        public void Collect(Node node)
        {
            foreach (Node child in node.GetChildren())
            {
                if (child == node)
                    items.Add(child);
                else
                    Collect(child);
            }
        }
    }
}
