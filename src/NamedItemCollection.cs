using System;
using System.Collections.Generic;

sealed class NamedItemCollection
{
    private List<PendingCall> _contents = new List<PendingCall>();

    public PendingCall FindItem(string name)
    {
        // Both sides are upper-cased, so lookup ignores case and the first entry added wins among
        // matches.
        string wanted = name.ToUpper();

        foreach (PendingCall entry in _contents)
            if (entry.GetName().ToUpper() == wanted)
            {
                return entry;
            }

        return null;
    }

    public void ValidateAll()
    {
        foreach (var entry in _contents)
            if (!entry.IsResolved())
            {
                // Each unresolved entry is only printed; nothing is thrown or removed.
                Driver.Print("Unable to resolve symbol '" + entry.GetName() + "'");
            }
    }

    public static NamedItemCollection operator+(NamedItemCollection lhs, PendingCall rhs)
    {
        NamedItemCollection result = new NamedItemCollection();

        result._contents.AddRange(lhs._contents);
        result._contents.Add(rhs);

        return result;
    }
}
