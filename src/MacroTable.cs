/*
 * Keeps macros in insertion order, finds them by name ignoring case, and prints a message for each
 * one never marked used; + returns a new table.
 */
using System;
using System.Collections.Generic;

sealed class MacroTable
{
    private List<Macro> _contents = new List<Macro>();

    public Macro FindMacro(string name)
    {
        // Upper-casing both sides lets "loop" match "LOOP"; among duplicates the earliest added
        // wins.
        string wanted = name.ToUpper();

        foreach (Macro entry in _contents)
            if (entry.GetName().ToUpper() == wanted)
            {
                return entry;
            }

        return null;
    }

    public void ValidateAll()
    {
        foreach (var entry in _contents)
            if (!entry.IsUsed())
            {
                // Each unused entry is only printed; nothing is thrown or removed.
                Driver.Print("Unable to resolve symbol '" + entry.GetName() + "'");
            }
    }

    /// <summary>
    /// Leaves lhs unchanged, so callers must reassign.
    /// </summary>
    public static MacroTable operator+(MacroTable lhs, Macro rhs)
    {
        MacroTable result = new MacroTable();

        result._contents.AddRange(lhs._contents);
        result._contents.Add(rhs);

        return result;
    }
}
