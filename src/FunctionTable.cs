/*
 * Holds definitions and, starting from those already marked visited, marks the definitions they
 * refer to. It then renders each visited definition, sorted by name, as a signature line, a
 * '_'-prefixed label and its body lines. A reference to an unknown definition or to one with
 * limited parameters ends the process.
 */
using System.Collections.Generic;

// Collection of definitions; marks the definitions that are referenced and renders them.
internal sealed class FunctionTable
{
    // All definitions
    private List<Definition> definitions = new List<Definition>();

    // Empty default constructor
    public FunctionTable() {}

    // Finds the definition with the given title, ignoring case
    public Definition FindFunction(string title)
    {
        // Names are compared in lower case, so "Print" and "print" match; among duplicates the
        // first one added wins.
        string wanted = title.ToLower();

        foreach (Definition definition in definitions)
        {
            if (definition.GetName().ToLower() == wanted)
            {
                return definition;
            }
        }

        return null;
    }

    // Marks the definitions referenced by visited ones and renders the visited definitions
    public List<string> EmitListing()
    {
        Definition target;

        // This is one pass in list order: a definition marked here has its own uses followed only
        // if it comes after the referring definition in the list.
        foreach (Definition definition in definitions)
        {
            if (definition.IsVisited())
            {
                foreach (Token token in definition.CopyUses())
                {
                    target = FindFunction(token.GetText());

                    if (target == null)
                    {
                        new FatalError(FatalError.ErrorCode.UnknownDefinition, token);
                    }

                    // Definitions with limited parameters may not be referenced this way, and they
                    // are never rendered.
                    if (target.HasLimitedParameters())
                    {
                        new FatalError(FatalError.ErrorCode.OptionalDefinition, token);
                    }

                    target.SetVisited(true);
                }
            }
        }

        List<string> lines = new List<string>();

        // Sorting happens after marking and uses the culture-sensitive string CompareTo on the
        // names.
        definitions.Sort(new System.Comparison<Definition>(CompareByTitle));

        foreach (Definition definition in definitions)
        {
            if (definition.IsVisited() && !definition.HasLimitedParameters())
            {
                string signature = null;

                // The size words are joined with a separator; with no parameters the signature
                // stays null, which concatenates as an empty string.
                foreach (Definition.Width symbol in definition.CopyParameterWidths())
                {
                    string item = symbol == Definition.Width.Byte ? ResourceStrings.GetString(-1851401828) : ResourceStrings.GetString(-1851401847);

                    if (signature == null)
                    {
                        signature = item;
                    }
                    else
                    {
                        signature = signature + ResourceStrings.GetString(-1851400604) + item;
                    }
                }

                lines.Add
                (
                    ResourceStrings.GetString(-1851397907) +
                    definition.GetName() +
                    ResourceStrings.GetString(-1851400661) +
                    signature +
                    ResourceStrings.GetString(-1851400669)
                );

                lines.Add('_' + definition.GetName() + ':');

                foreach (string line in definition.CopyBody())
                {
                    lines.Add(line);
                }
            }
        }

        return lines;
    }

    // Adds a definition with operator overloading
    public static FunctionTable operator+(FunctionTable table, Definition definition)
    {
        // A new table is returned and the left operand keeps its own list, so callers must use the
        // result, as in table = table + definition.
        FunctionTable result = new FunctionTable();

        result.definitions.AddRange(table.definitions);
        result.definitions.Add(definition);

        return result;
    }

    // Used in sorting definitions by title
    private int CompareByTitle(Definition first, Definition second) => first.GetName().CompareTo(second.GetName());
}
