using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

internal static partial class AsmBlockAligner
{
    public static string[] AlignColumns(string[] arg)
    {
        WidthBox watcher = new WidthBox();
        List<SourceLine> lines = new List<SourceLine>();
        foreach (string s in arg)
            lines.Add(new SourceLine(s));

        // max stays -1 when no line starts with a backup token, so the indent of max + 1 becomes
        // zero spaces.
        int max = -1;
        foreach (SourceLine y in lines)
        {
            if (y.TokenCount() > 0 && y.TokenAt(0).IsBackup())
                max = Math.Max(y.TokenAt(0).GetPath().Length, max);
        }

        int max_sz = 0;
        List<string> result = new List<string>();

        foreach (SourceLine now in lines)
        {
            string add = string.Empty;
            if (now.TokenCount() > 0)
            {
                if (now.TokenAt(0).IsBackup())
                    add = now.TokenAt(0).GetPath().PadRight(max);
                else if (now.TokenAt(0).IsReserved())
                {
                    // A reserved first token is padded to four characters so whatever follows
                    // starts on a shared column.
                    add = new string(' ', max + 1) + now.TokenAt(0).GetPath().PadRight(4);
                }
                else
                {
                    add = new string(' ', max + 1) + now.TokenAt(0).GetPath();
                }

                PathEntry prev = now.TokenAt(0);
                for (int i = 1; i < now.TokenCount(); i++)
                {
                    // A space goes before hidden, backup or reserved tokens and after backup or
                    // reserved ones. Other neighbours are joined with no gap.
                    if (now.TokenAt(i).IsHidden() || now.TokenAt(i).IsBackup() ||
                        now.TokenAt(i).IsReserved())
                        add = add + ' ' + now.TokenAt(i).GetPath();
                    else if (prev.IsBackup() || prev.IsReserved())
                        add = add + ' ' + now.TokenAt(i).GetPath();
                    else
                        add = add + now.TokenAt(i).GetPath();
                    prev = now.TokenAt(i);
                }
            }
            result.Add(add.TrimEnd());
            // The built line is re-tokenized to find where its last hidden token ended up. max_sz
            // keeps the largest GetSize among those tokens.
            SourceLine t = new SourceLine(add);
            if (t.TokenCount() > 1 && t.TokenAt(t.TokenCount() - 1).IsHidden())
                max_sz = Math.Max(max_sz, t.TokenAt(t.TokenCount() - 1).GetSize());
        }

        for (int i = 0; i < result.Count; i++)
        {
            SourceLine x = new SourceLine(result[i]);
            // Spaces inserted at the token's GetSize push every trailing hidden token out to
            // max_sz. The prefix is unchanged by TrimEnd, so the positions still hold.
            if (x.TokenCount() > 1 && x.TokenAt(x.TokenCount() - 1).IsHidden())
                result[i] = result[i].Insert(x.TokenAt(x.TokenCount() - 1).GetSize(), new string(' ', max_sz - x.TokenAt(x.TokenCount() - 1).GetSize()));
        }

        watcher.MaxWidth = 0;
        foreach (string line in result)
            watcher.MaxWidth = Math.Max(line.Length, watcher.MaxWidth);

        // The lines are joined with a resource separator and then split on '\n', so the output can
        // differ in length from the input.
        String joined = String.Join(ResourceStrings.GetString(-1851417085), result.ConvertAll<string>(watcher.PadLine).ToArray());
        return joined.Split('\n');
    }

    private sealed partial class WidthBox
    {
        public int MaxWidth;

        public WidthBox()
        {
        }

        // Pads a line with spaces to the widest line
        public string PadLine(string line)
        {
            return line.PadRight(MaxWidth);
        }
    }
}
