using System.Collections.Generic;

// Ordered collection of names with case-insensitive look-up.
internal sealed class NameTable
{
    // Stored names
    private List<string> names = new List<string>();

    // Empty default constructor
    public NameTable() {}

    // Exposes name at provided index position
    public string GetName(int index) => names[index];

    // Exposes index of the given name, or -1 when absent
    public int IndexOfName(string name)
    {
        // Case-insensitive through ToLower in the current culture; the first match wins, since
        // duplicates are never rejected.
        string wanted = name.ToLower();

        for (int index = 0; index <= names.Count - 1; index++)
        {
            if (names[index].ToLower() == wanted)
            {
                return index;
            }
        }

        return -1;
    }

    // Appends a new name to this collection with operator overloading
    public static NameTable operator+(NameTable table, string name)
    {
        // Builds a new table, so the left operand is unchanged and the result must be assigned.
        NameTable result = new NameTable();

        result.names.AddRange(table.names);
        result.names.Add(name);

        return result;
    }
}
