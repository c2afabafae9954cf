using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

internal static partial class AsmBlockAligner
{
    public static string[] AlignColumns(string[] input)
    {
        WidthBox widthBox = new WidthBox();
        List<SourceLine> lines = new List<SourceLine>();
        foreach (string text in input)
            lines.Add(new SourceLine(text));

        // backupWidth stays -1 when no line starts with a backup token, so the indent of
        // backupWidth + 1 becomes zero spaces.
        int backupWidth = -1;
        foreach (SourceLine line in lines)
        {
            if (line.TokenCount() > 0 && line.TokenAt(0).IsBackup())
                backupWidth = Math.Max(line.TokenAt(0).GetPath().Length, backupWidth);
        }

        int hiddenColumn = 0;
        List<string> result = new List<string>();

        foreach (SourceLine line in lines)
        {
            string aligned = string.Empty;
            if (line.TokenCount() > 0)
            {
                if (line.TokenAt(0).IsBackup())
                    aligned = line.TokenAt(0).GetPath().PadRight(backupWidth);
                else if (line.TokenAt(0).IsReserved())
                {
                    // A reserved first token is padded to four characters so whatever follows
                    // starts on a shared column.
                    aligned = new string(' ', backupWidth + 1) + line.TokenAt(0).GetPath().PadRight(4);
                }
                else
                {
                    aligned = new string(' ', backupWidth + 1) + line.TokenAt(0).GetPath();
                }

                PathEntry prev = line.TokenAt(0);
                for (int i = 1; i < line.TokenCount(); i++)
                {
                    // A space goes before hidden, backup or reserved tokens and after backup or
                    // reserved ones. Other neighbours are joined with no gap.
                    if (line.TokenAt(i).IsHidden() || line.TokenAt(i).IsBackup() ||
                        line.TokenAt(i).IsReserved())
                        aligned = aligned + ' ' + line.TokenAt(i).GetPath();
                    else if (prev.IsBackup() || prev.IsReserved())
                        aligned = aligned + ' ' + line.TokenAt(i).GetPath();
                    else
                        aligned = aligned + line.TokenAt(i).GetPath();
                    prev = line.TokenAt(i);
                }
            }
            result.Add(aligned.TrimEnd());
            // The built line is re-tokenized to find where its last hidden token ended up.
            // hiddenColumn keeps the largest GetSize among those tokens.
            SourceLine rebuilt = new SourceLine(aligned);
            if (rebuilt.TokenCount() > 1 && rebuilt.TokenAt(rebuilt.TokenCount() - 1).IsHidden())
                hiddenColumn = Math.Max(hiddenColumn, rebuilt.TokenAt(rebuilt.TokenCount() - 1).GetSize());
        }

        for (int i = 0; i < result.Count; i++)
        {
            SourceLine parsed = new SourceLine(result[i]);
            // Spaces inserted at the token's GetSize push every trailing hidden token out to
            // hiddenColumn. The prefix is unchanged by TrimEnd, so the positions still hold.
            if (parsed.TokenCount() > 1 && parsed.TokenAt(parsed.TokenCount() - 1).IsHidden())
                result[i] = result[i].Insert(parsed.TokenAt(parsed.TokenCount() - 1).GetSize(), new string(' ', hiddenColumn - parsed.TokenAt(parsed.TokenCount() - 1).GetSize()));
        }

        widthBox.MaxWidth = 0;
        foreach (string line in result)
            widthBox.MaxWidth = Math.Max(line.Length, widthBox.MaxWidth);

        // The lines are joined with a resource separator and then split on '\n', so the output can
        // differ in length from the input.
        return String.Join(ResourceStrings.GetString(-1851417085), result.ConvertAll<string>(widthBox.PadLine).ToArray()).Split('\n');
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
