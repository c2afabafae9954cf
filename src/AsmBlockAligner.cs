using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

internal static class AsmBlockAligner
{
    public static string[] AlignColumns(string[] input)
    {
        WidthBox widthBox = new WidthBox();
        List<AsmLine> lines = new List<AsmLine>();
        foreach (string text in input)
            lines.Add(new AsmLine(text));

        // labelWidth stays -1 when no line starts with a label, so the indent of
        // labelWidth + 1 becomes zero spaces.
        int labelWidth = -1;
        foreach (AsmLine line in lines)
        {
            if (line.TokenCount() > 0 && line.TokenAt(0).IsLabel())
                labelWidth = Math.Max(line.TokenAt(0).GetText().Length, labelWidth);
        }

        int hexColumn = 0;
        List<string> result = new List<string>();

        foreach (AsmLine line in lines)
        {
            string aligned = string.Empty;
            if (line.TokenCount() > 0)
            {
                if (line.TokenAt(0).IsLabel())
                    aligned = line.TokenAt(0).GetText().PadRight(labelWidth);
                else if (line.TokenAt(0).IsReserved())
                {
                    // A reserved first token is padded to four characters so whatever follows
                    // starts on a shared column.
                    aligned = new string(' ', labelWidth + 1) + line.TokenAt(0).GetText().PadRight(4);
                }
                else
                {
                    aligned = new string(' ', labelWidth + 1) + line.TokenAt(0).GetText();
                }

                AsmToken prev = line.TokenAt(0);
                for (int i = 1; i < line.TokenCount(); i++)
                {
                    // A space goes before hex literals, labels or reserved tokens and after labels or
                    // reserved ones. Other neighbours are joined with no gap.
                    if (line.TokenAt(i).IsHexLiteral() || line.TokenAt(i).IsLabel() ||
                        line.TokenAt(i).IsReserved())
                        aligned = aligned + ' ' + line.TokenAt(i).GetText();
                    else if (prev.IsLabel() || prev.IsReserved())
                        aligned = aligned + ' ' + line.TokenAt(i).GetText();
                    else
                        aligned = aligned + line.TokenAt(i).GetText();
                    prev = line.TokenAt(i);
                }
            }
            result.Add(aligned.TrimEnd());
            // The built line is re-tokenized to find where its last hex literal ended up.
            // hexColumn keeps the largest GetColumn among those tokens.
            AsmLine rebuilt = new AsmLine(aligned);
            if (rebuilt.TokenCount() > 1 && rebuilt.TokenAt(rebuilt.TokenCount() - 1).IsHexLiteral())
                hexColumn = Math.Max(hexColumn, rebuilt.TokenAt(rebuilt.TokenCount() - 1).GetColumn());
        }

        for (int i = 0; i < result.Count; i++)
        {
            AsmLine parsed = new AsmLine(result[i]);
            // Spaces inserted at the token's GetColumn push every trailing hex literal out to
            // hexColumn. The prefix is unchanged by TrimEnd, so the positions still hold.
            if (parsed.TokenCount() > 1 && parsed.TokenAt(parsed.TokenCount() - 1).IsHexLiteral())
                result[i] = result[i].Insert(parsed.TokenAt(parsed.TokenCount() - 1).GetColumn(), new string(' ', hexColumn - parsed.TokenAt(parsed.TokenCount() - 1).GetColumn()));
        }

        widthBox.MaxWidth = 0;
        foreach (string line in result)
            widthBox.MaxWidth = Math.Max(line.Length, widthBox.MaxWidth);

        // The lines are joined with a resource separator and then split on '\n', so the output can
        // differ in length from the input.
        return String.Join(ResourceStrings.GetString(-1851417085), result.ConvertAll<string>(widthBox.PadLine).ToArray()).Split('\n');
    }

    private sealed class WidthBox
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
