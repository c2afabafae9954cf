using System.Collections.Generic;
using System.IO;

// Keeps the module's bindings and renders the contents of their files as data lines of limited length.
internal sealed class HexDump
{
    // Bindings of the module
    private List<Binding> bindings = new List<Binding>();

    // Default constructor (empty list)
    public HexDump() {}

    // Renders the data of all bindings as output lines
    public List<string> BuildReport()
    {
        // An empty binding list yields an empty report, without the heading line.
        List<string> lines = new List<string>();

        if (bindings.Count > 0)
        {
            lines.Add(ResourceStrings.GetString(-1851396098));

            // Sort bindings
            bindings.Sort(new System.Comparison<Binding>(CompareBindings));

            List<string> chunks;
            string       item;

            foreach (Binding binding in bindings)
            {
                chunks = new List<string>();

                // Group the bytes of the bound file into lines of limited length
                foreach (byte value in File.ReadAllBytes(binding.Key()))
                {
                    item = '#' + value.ToString(ResourceStrings.GetString(-1851396194));

                    // A byte starts a new chunk when there is none yet or when adding its item
                    // would pass MaxLineLength; a single item is always accepted, whatever its
                    // length.
                    if (chunks.Count == 0 || chunks[chunks.Count - 1].Length + item.Length > Driver.GetCompiler().MaxLineLength)
                    {
                        chunks.Add(item);

                        continue;
                    }

                    chunks[chunks.Count - 1] = chunks[chunks.Count - 1] + ResourceStrings.GetString(-1851400604) + item;
                }

                lines.Add(ResourceStrings.GetString(-1851396203) + binding.Key());

                // LABEL bindings are rendered as a label built from the value; every other kind
                // gets a prefixed value line.
                lines.Add(binding.Kind() == Binding.BindingKind.LABEL ? '_' + binding.Value() + ':' : ResourceStrings.GetString(-1851396166) + binding.Value());

                foreach (string chunk in chunks)
                {
                    lines.Add(ResourceStrings.GetString(-1851400689) + chunk);
                }
            }
        }

        return lines;
    }

    // Add binding to list with operator overloading
    public static HexDump operator+(HexDump dump, Binding binding)
    {
        // Builds a new dump, so the left operand keeps its list and callers must assign the
        // result.
        HexDump result = new HexDump();

        result.bindings.AddRange(dump.bindings);
        result.bindings.Add(binding);

        return result;
    }

    // Used in sorting bindings in ascending order
    private int CompareBindings(Binding first, Binding second)
    {
        // Orders by kind first, then by value for ADDRESS bindings and by key for LABEL bindings.
        if (first.Kind() != second.Kind())
        {
            return first.Kind().CompareTo(second.Kind());
        }

        if (first.Kind() != Binding.BindingKind.LABEL)
        {
            return first.Value().CompareTo(second.Value());
        }

        return first.Key().CompareTo(second.Key());
    }
}
