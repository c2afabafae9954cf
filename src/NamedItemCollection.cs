using System;
using System.Collections.Generic;

sealed class NamedItemCollection
{
    private List<PendingCall> _contents = new List<PendingCall>();

    public PendingCall FindItem(string name)
    {
        // Both sides are upper-cased, so lookup ignores case and the first entry added wins among
        // matches.
        string name_ = name.ToUpper();

        foreach (PendingCall e in _contents)
            if (e.GetName().ToUpper() == name_)
            {
                return e;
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
        NamedItemCollection o = new NamedItemCollection();

        o._contents.AddRange(lhs._contents);
        o._contents.Add(rhs);

        return o;
    }
}
