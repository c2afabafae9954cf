/*
 * Parses the command-line arguments into an input path, a level, a selection mode, an output
 * format and include paths. Each argument is parsed on its own, and a ScriptException from one
 * argument is swallowed so the rest are still read. Arguments with the option prefix are tokenized
 * as name, assignment and value; any other argument is the input path. Afterwards only a missing
 * input path is fatal, and every other unset option gets a default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class ProgramOptions
{
    /// <summary>
    /// Unset is member 0, so a new instance starts Unset without an initializer.
    /// </summary>
    public enum SelectionMode
    {
        Unset,
        All,
        Indexed,
        None
    }

    public enum OutputFormat
    {
        /// <summary>
        /// Unset is -1 because the default value 0 is Listing; the field initializer below depends
        /// on this.
        /// </summary>
        Unset = -1,
        Listing,
        Execute,
        Assemble
    }

    private string inputPath;
    private ByteValue level;
    private SelectionMode selectionMode;
    private string[] includePaths;
    private OutputFormat outputFormat = OutputFormat.Unset;

    public ProgramOptions(string[] args)
    {
        foreach (string arg in args)
        {
            try
            {
                ParseArgument(arg);
            }
            catch (ScriptException) { }
        }
        // This check lies outside the per-argument try, so a missing input path is not swallowed
        // by it.
        if (inputPath == null)
            ScriptException.ThrowCode(ScriptException.ErrorCode.MissingInputFile);
        // Defaults: level 0, Assemble output and All selection.
        if (level == null)
            level = new ByteValue(0);
        if (outputFormat == OutputFormat.Unset)
            outputFormat = OutputFormat.Assemble;
        if (selectionMode == SelectionMode.Unset)
            selectionMode = SelectionMode.All;
        // A fixed include path always comes first, then the user's entries. This holds even when
        // no include path option was given.
        includePaths = new string[] { ResourceStrings.GetString(-1851398722) }.Concat(includePaths ?? new string[0]).ToArray();
    }

    private void ParseArgument(string arg)
    {
        if (arg.StartsWith(ResourceStrings.GetString(-1851401497)))
        {
            // Substring(1) drops the first character before tokenizing.
            TokenReader reader = new TokenReader(new Source(null, arg.Substring(1), 0));
            if (reader.Current().Is(ResourceStrings.GetString(-1851418354)))
            {
                // A non-null level means an earlier argument already set it, so this one is a
                // duplicate.
                if (level != null)
                    ScriptException.ThrowCode(ScriptException.ErrorCode.DuplicateOption, arg);
                // The option must be exactly name, assignment and a number token. Anything after
                // the number fails the AtEnd check below.
                if (!reader.PeekAhead(1).Is(Markers.TokenKind.Assign) || !reader.PeekAhead(2).Is(SourceToken.TokenFlag.Number))
                    ScriptException.ThrowCode(ScriptException.ErrorCode.InvalidOption, arg);
                reader.Skip(2);
                level = reader.Current().ToByteValue();
                reader.Skip(1);
                if (!reader.AtEnd())
                {
                    ScriptException.ThrowCode(ScriptException.ErrorCode.InvalidOption, arg);
                    return;
                }
            }
            else if (reader.Current().Is(ResourceStrings.GetString(-1851418364)))
            {
                var formats = new Dictionary<string, OutputFormat>();
                formats.Add(ResourceStrings.GetString(-1851418318), OutputFormat.Listing);
                formats.Add(ResourceStrings.GetString(-1851418322), OutputFormat.Execute);
                formats.Add(ResourceStrings.GetString(-1851418146), OutputFormat.Assemble);
                if (outputFormat != OutputFormat.Unset)
                    ScriptException.ThrowCode(ScriptException.ErrorCode.DuplicateOption, arg);
                if (!reader.PeekAhead(1).Is(Markers.TokenKind.Assign) || !reader.PeekAhead(2).Is(SourceToken.TokenFlag.Identifier))
                    ScriptException.ThrowCode(ScriptException.ErrorCode.InvalidOption, arg);
                reader.Skip(2);
                // The identifier is upper-cased with the invariant culture before lookup, so the
                // letter case used in the argument doesn't change the result.
                if (!formats.TryGetValue(reader.Current().GetText().ToUpperInvariant(), out outputFormat))
                    ScriptException.ThrowCode(ScriptException.ErrorCode.InvalidOption, arg);
                reader.Skip(1);
                if (!reader.AtEnd())
                {
                    ScriptException.ThrowCode(ScriptException.ErrorCode.InvalidOption, arg);
                    return;
                }
            }
            else if (reader.Current().Is(ResourceStrings.GetString(-1851418167)))
            {
                var modes = new Dictionary<string, SelectionMode>();
                modes.Add(ResourceStrings.GetString(-1851418169), SelectionMode.All);
                modes.Add(ResourceStrings.GetString(-1851418269), SelectionMode.Indexed);
                modes.Add(ResourceStrings.GetString(-1851418115), SelectionMode.None);
                // Unset is the only state that accepts this option, so giving it twice raises
                // DuplicateOption.
                if (selectionMode != SelectionMode.Unset)
                    ScriptException.ThrowCode(ScriptException.ErrorCode.DuplicateOption, arg);
                if (!reader.PeekAhead(1).Is(Markers.TokenKind.Assign) || !reader.PeekAhead(2).Is(SourceToken.TokenFlag.Identifier))
                    ScriptException.ThrowCode(ScriptException.ErrorCode.InvalidOption, arg);
                reader.Skip(2);
                if (!modes.TryGetValue(reader.Current().GetText().ToUpperInvariant(), out selectionMode))
                    ScriptException.ThrowCode(ScriptException.ErrorCode.InvalidOption, arg);
                reader.Skip(1);
                if (!reader.AtEnd())
                {
                    ScriptException.ThrowCode(ScriptException.ErrorCode.InvalidOption, arg);
                    return;
                }
            }
            else if (reader.Current().Is(ResourceStrings.GetString(-1851418135)))
            {
                if (includePaths != null)
                    ScriptException.ThrowCode(ScriptException.ErrorCode.DuplicateOption, arg);
                reader.Skip(1);
                if (!reader.Current().Is(Markers.TokenKind.Assign))
                    ScriptException.ThrowCode(ScriptException.ErrorCode.InvalidOption, arg);
                reader.Skip(1);
                // The value is taken as raw remaining text rather than as tokens, so path
                // characters are kept as written.
                string value = reader.ReadRemainingText();
                if (string.IsNullOrWhiteSpace(value))
                    ScriptException.ThrowCode(ScriptException.ErrorCode.InvalidOption, arg);
                // Entries are split on ';', trimmed, and blank ones dropped: " a ; ;b" gives a and
                // b. A value of only separators leaves an empty array, which still counts as set.
                includePaths = Array.ConvertAll(value.Split(';'), p => p.Trim()).Where(p => !string.IsNullOrWhiteSpace(p)).ToArray();
                return;
            }
            else
            {
                ScriptException.ThrowCode(ScriptException.ErrorCode.InvalidOption, arg);
                return;
            }
        }
        else
        {
            // A second argument without the prefix raises MultipleInputFiles, and the first path
            // is kept.
            if (inputPath != null)
                ScriptException.ThrowCode(ScriptException.ErrorCode.MultipleInputFiles, arg);
            inputPath = arg;
        }
    }

    public string InputPath()
    {
        return inputPath;
    }

    public ByteValue GetLevel()
    {
        return level;
    }

    public OutputFormat GetOutputFormat()
    {
        return outputFormat;
    }

    public SelectionMode GetSelectionMode()
    {
        return selectionMode;
    }

    /// <summary>
    /// Never null after construction; it always starts with the fixed include path.
    /// </summary>
    public string[] GetIncludePaths()
    {
        return includePaths;
    }
}
