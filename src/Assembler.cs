/*
 * Turns lines of assembly text into bytes placed in a 65536-byte address space, and returns the
 * run of memory from the lowest to the highest address that received a byte. Assemble runs every
 * line once for each flag in a set built from false and true. Before each run it resets the
 * offset, the bounds and the memory image, so the bytes returned are those written by the last
 * run. AssembleLine handles one line: it cuts off an optional source location after a NUL
 * character, records a label when the flag is false, and splits the rest into a mnemonic and
 * comma-separated operands. It then picks an encoding from a long chain of mnemonic and
 * operand-shape tests and writes the bytes at the current offset. The symbol table is a field that
 * is never reset by Assemble, so labels recorded while the flag is false are available when it is
 * true.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Holds the state of one assembly. offset, minOffset, maxOffset, memory and sourceLocation change
/// as each line is processed. The public getters expose that state between and after calls.
/// </summary>
internal sealed class Assembler
{
    /// <summary>
    /// Created once per Assembler and never cleared by Assemble. Labels added while finalPass is
    /// false therefore stay visible when finalPass is true, and GetSymbols hands out this same
    /// table.
    /// </summary>
    private AssemblerSymbols symbols = new AssemblerSymbols ();
    /// <summary>
    /// Address where the next emitted byte goes. It is reset to 0 at the start of each pass, set
    /// directly by the offset directive, and advanced by one for every byte that AssembleLine
    /// writes.
    /// </summary>
    private int offset;
    /// <summary>
    /// Text that followed the first NUL character of the line being assembled, or null if that line
    /// had none. Every FatalError raised for the line receives it.
    /// </summary>
    private string sourceLocation;
    /// <summary>
    /// Lowest address written in the current pass. It stays at int.MaxValue while nothing has been
    /// emitted, and Assemble uses that value to detect an empty result.
    /// </summary>
    private int minOffset;
    /// <summary>
    /// Highest address written in the current pass, inclusive. It starts at int.MinValue and only
    /// grows when a line emits at least one byte.
    /// </summary>
    private int maxOffset;
    /// <summary>
    /// Image of all 65536 addresses, indexed directly by offset. A fresh zero-filled list is built
    /// for each pass, so bytes never carry over from the first pass into the final one.
    /// </summary>
    private List<byte> memory;

    /// <summary>
    /// Does no work beyond the field initializers. In particular the symbol table already exists
    /// before the first call to Assemble.
    /// </summary>
    public Assembler ()
        : base ()
    {
    }

    /// <summary>
    /// Assembles the whole program and returns the bytes from minOffset to maxOffset inclusive,
    /// with any unwritten gaps between them left as zero. Labels are defined only while finalPass
    /// is false, and the returned image comes from the last pass run, so a label used before its
    /// definition needs the first pass to have run already.
    /// </summary>
    public List<byte> Assemble (List<String> lines)
    {
        // Each flag value means one full pass over all lines. The branch bodies treat false as the
        // pass that collects labels and true as the pass whose values are final.
        foreach (Boolean finalPass in new ValueSet<bool> (new bool[] { false, true }).ToList ())
        {
            // Every per-pass value is reset here, so the final pass lays out addresses from
            // scratch and does not build on the earlier pass.
            offset = 0;
            // The bounds start inverted, so the first line that emits bytes sets both of them.
            minOffset = int.MaxValue;
            maxOffset = int.MinValue;
            // Wrapping a 65536-element array gives a list that already has that many zero entries.
            // memory[offset] can therefore be assigned without calling Add, for any address from 0
            // to 65535.
            memory = new List<Byte> (new Byte [65536]);
            foreach (String line in lines)
            {
                AssembleLine (line, finalPass);
            }
        }
        // minOffset is still int.MaxValue only when no line in the last pass emitted a byte. For
        // example, if bytes went to 0x100 through 0x102, GetRange(0x100, 3) returns those three
        // bytes.
        if (minOffset != int.MaxValue)
        {
            return memory.GetRange (minOffset, maxOffset - minOffset + 1);
        }
        // A program made only of labels, directives without output or blank lines produces an
        // empty list, not a slice of memory.
        return new List<Byte> ();
    }

    /// <summary>
    /// After Assemble returns, this is one past the last byte written by the last line of the final
    /// pass. During a pass it is the address the current line will start at.
    /// </summary>
    public int GetOffset ()
    {
        return offset;
    }

    /// <summary>
    /// Returns int.MaxValue if the last pass wrote nothing.
    /// </summary>
    public int GetMinOffset ()
    {
        return minOffset;
    }

    /// <summary>
    /// Inclusive upper bound of the written range; int.MinValue if the last pass wrote nothing.
    /// </summary>
    public int GetMaxOffset ()
    {
        return maxOffset;
    }

    /// <summary>
    /// Returns the live table itself, so symbols added later by AssembleLine appear in it.
    /// </summary>
    public AssemblerSymbols GetSymbols ()
    {
        return symbols;
    }

    /// <summary>
    /// Gives the location of the line most recently processed, or null if that line carried no
    /// NUL-separated location.
    /// </summary>
    public string GetSourceLocation ()
    {
        return sourceLocation;
    }

    /// <summary>
    /// Assembles one source line at the current offset. The line may carry a label before the label
    /// separator, then a mnemonic token, then operands split on the operand separator. The mnemonic
    /// and the shape of the operands choose a branch that fills code, and finally the bytes are
    /// copied into memory while offset and the bounds are updated. Errors are raised by
    /// constructing FatalError with the current sourceLocation.
    /// </summary>
    private void AssembleLine (string source, bool finalPass)
    {
        String text = source;
        // Cleared first so that a line without a location does not report the location of the
        // previous line.
        sourceLocation = null;
        // Only the first NUL character counts. For "text\0loc" the text becomes "text" and the
        // location becomes "loc"; any further NULs stay inside the location.
        int index = source.IndexOf ('\0');
        if (index != -1)
        {
            sourceLocation = text.Substring (index + 1);
            text = text.Remove (index);
        }
        // All later tests work on the normalized token list, never on the raw text.
        AssemblerLine tokens = new AssemblerLine (text).Normalized ();
        AssemblerLine label = null;
        // If the label separator token is present, the tokens before it form the label and the
        // tokens after it form the rest of the line.
        index = tokens.IndexOfToken (ResourceStrings.GetString (-1851401545));
        if (index != -1)
        {
            label = tokens.Slice (0, index - 1);
            tokens = tokens.TokensFrom (index + 1);
            // Labels are entered only while finalPass is false. On the final pass the same label
            // is already in the table and would otherwise trigger the duplicate check.
            if (!finalPass)
            {
                // A label must be exactly one name token.
                if (!label.IsSingleName ())
                {
                    new FatalError (FatalError.DiagnosticCode.InvalidLabel, sourceLocation);
                }
                // The duplicate check looks in the table returned by Driver.GetAssembler(), not in
                // this instance's symbols field directly.
                if (Driver.GetAssembler ().GetSymbols ().Find (label.TokenAt (0)) != null)
                {
                    new FatalError (FatalError.DiagnosticCode.DuplicateLabel, sourceLocation);
                }
                // The label takes the current offset, which is the address of the first byte this
                // line emits. The constant directive below replaces that value with its operand.
                symbols += new Symbol (label.TokenAt (0), offset);
            }
        }
        // Stays empty for blank lines, label-only lines and directives that only change state. The
        // overflow and bounds code after the chain handles the empty case.
        List<Byte> code = new List<Byte> ();
        if (tokens.Count () > 0)
        {
            // The first token is always taken as the mnemonic; everything after it is operand
            // text.
            AssemblerLine mnemonicExpression = tokens.Slice (0, 0);
            tokens = tokens.TokensFrom (1);
            List<AssemblerLine> operands = new List<AssemblerLine> ();
            // Each operand separator ends one operand. The tokens after the last separator form
            // the final operand. For example, tokens a, sep, b, sep, c give the three operands
            // [a], [b] and [c].
            while (tokens.Count () > 0)
            {
                index = tokens.IndexOfToken (ResourceStrings.GetString (-1851401553));
                if (index == -1)
                {
                    operands.Add (tokens);
                    // Replacing tokens with an empty line ends the loop once the last operand has
                    // been taken.
                    tokens = new AssemblerLine (string.Empty);
                }
                else
                {
                    operands.Add (tokens.Slice (0, index - 1));
                    tokens = tokens.TokensFrom (index + 1);
                }
            }
            // Mnemonics are compared with == against resource strings. That is an exact ordinal
            // comparison, so any case folding must already have happened in Normalized.
            string mnemonic = mnemonicExpression.TokenAt (0);
            Int32 operandCount = operands.Count;
            // first and second are null when the operand is absent. Every branch tests
            // operandCount before calling methods on them, and && stops evaluation before a null
            // could be used.
            AssemblerLine first = operandCount > 0 ? operands [0] : null;
            AssemblerLine second = operandCount > 1 ? operands [1] : null;
            // A directive that moves the assembly offset to a word value and emits nothing. The
            // move happens on both passes, so labels after it get addresses relative to the new
            // offset.
            if (mnemonic == ResourceStrings.GetString (-1851400206) && operandCount == 1 && first.IsWordValue ())
            {
                offset = first.ToWord (finalPass);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400252) && operandCount == 1 && first.IsWordValue () && label != null)
            {
                // As with labels, the value is stored only while finalPass is false, after the
                // label has just been added with the offset.
                if (!finalPass)
                {
                    symbols.Set (label.TokenAt (0), new Symbol (label.TokenAt (0), first.ToWord (finalPass)));
                }
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400216) && operandCount > 0)
            {
                foreach (AssemblerLine item in operands)
                {
                    if (!item.IsByteValue ())
                    {
                        new FatalError (FatalError.DiagnosticCode.Overflow, sourceLocation);
                    }
                    code.Add (item.ToByte (finalPass));
                }
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400219) && operandCount > 0)
            {
                foreach (AssemblerLine item in operands)
                {
                    if (!item.IsWordValue ())
                    {
                        new FatalError (FatalError.DiagnosticCode.Overflow, sourceLocation);
                    }
                    code.AddRange (item.ToWordBytes (finalPass));
                }
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400302) && operandCount == 1 && first.IsWordValue ())
            {
                Int32 size = first.ToWord (finalPass);
                for (Int32 i = 1; i <= size; ++i)
                {
                    code.Add (0);
                }
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400305) && operandCount == 1 && first.IsQuotedString ())
            {
                // Each character becomes one byte through a plain cast, which keeps only the low 8
                // bits of the UTF-16 code unit. For example, 'A' (0x41) gives 0x41.
                foreach (char character in TextFormat.StripQuotes (first.TokenAt (0)).ToCharArray ())
                {
                    code.Add ((Byte)character);
                }
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851401561) && second.Join () == ResourceStrings.GetString (-1851400363))
            {
                code.Add (0x02);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851401380) && second.Join () == ResourceStrings.GetString (-1851400363))
            {
                // Same shape as the branch above but with a different fixed first operand, which
                // selects the opcode 0x12 instead of 0x02.
                code.Add (0x12);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851401399) && second.IsRegister8A ())
            {
                // ParseBinary builds the opcode from a fixed digit prefix followed by the digits
                // GetRegister8Bits returns for the source register.
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401402) + second.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851401399) && second.IsByteValue ())
            {
                code.Add (0x36);
                code.Add (second.ToByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.IsBracketedDisplacement () && second.IsRegister8A ())
            {
                // Indexed store: the prefix byte comes from the bracketed operand, then the
                // register-built opcode, then the displacement byte. That gives three bytes.
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401402) + second.GetRegister8Bits ()));
                code.Add (first.GetDisplacementByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.IsBracketedDisplacement () && second.IsByteValue ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0x36);
                code.Add (first.GetDisplacementByte (finalPass));
                code.Add (second.ToByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.IsBracketedWord () && second.Join () == ResourceStrings.GetString (-1851400363))
            {
                code.Add (0x32);
                // The 16-bit address follows the opcode in the order GetBracketedWordBytes returns
                // it.
                code.AddRange (first.GetBracketedWordBytes (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.IsBracketedWord () && second.Join () == ResourceStrings.GetString (-1851400437))
            {
                // A 16-bit store with a fixed register operand: 0x22 followed by the address
                // bytes.
                code.Add (0x22);
                code.AddRange (first.GetBracketedWordBytes (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.IsBracketedWord () && second.IsRegisterPairB ())
            {
                // A register-pair store uses the 0xED prefix. The second byte is built from fixed
                // digits around the pair's bits, and the address follows.
                code.Add (0xED);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400401) + second.GetRegisterPairBits () + ResourceStrings.GetString (-1851401358)));
                code.AddRange (first.GetBracketedWordBytes (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.IsBracketedWord () && second.IsIndexName ())
            {
                // The index-register prefix goes before the same 0x22 opcode used by the
                // fixed-register form a few branches above.
                code.Add (second.GetIndexPrefix ());
                code.Add (0x22);
                code.AddRange (first.GetBracketedWordBytes (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.Join () == ResourceStrings.GetString (-1851401561))
            {
                // Reverses the operands of the first store form, which selects 0x0A in place of
                // 0x02.
                code.Add (0x0A);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.Join () == ResourceStrings.GetString (-1851401380))
            {
                // Reverses the operands of the second store form, which selects 0x1A in place of
                // 0x12.
                code.Add (0x1A);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.IsBracketedWord ())
            {
                // A load from a bracketed address: 0x3A followed by the address bytes, mirroring
                // the 0x32 store form.
                code.Add (0x3A);
                code.AddRange (second.GetBracketedWordBytes (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.Join () == ResourceStrings.GetString (-1851400236))
            {
                // Two fixed operand names select these two-byte forms with the 0xED prefix; the
                // next branch differs only in its second operand and second byte.
                code.Add (0xED);
                code.Add (0x57);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.Join () == ResourceStrings.GetString (-1851400244))
            {
                code.Add (0xED);
                code.Add (0x5F);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400437) && second.IsBracketedWord ())
            {
                // A 16-bit load into the fixed register named by the first operand: 0x2A and then
                // the address bytes.
                code.Add (0x2A);
                code.AddRange (second.GetBracketedWordBytes (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400236) && second.Join () == ResourceStrings.GetString (-1851400363))
            {
                // The reverse direction of the 0xED 0x57 form: the fixed operands are swapped and
                // the second byte is 0x47.
                code.Add (0xED);
                code.Add (0x47);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400244) && second.Join () == ResourceStrings.GetString (-1851400363))
            {
                code.Add (0xED);
                code.Add (0x4F);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400391) && second.Join () == ResourceStrings.GetString (-1851400437))
            {
                // A single-byte transfer between two fixed register names; the index-register
                // variant below adds only a prefix.
                code.Add (0xF9);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400391) && second.IsIndexName ())
            {
                code.Add (second.GetIndexPrefix ());
                code.Add (0xF9);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.IsRegister8A () && second.Join () == ResourceStrings.GetString (-1851401399))
            {
                // The destination register's bits sit between fixed digit strings; the trailing
                // digits stand for the bracketed fixed operand.
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400401) + first.GetRegister8Bits () + ResourceStrings.GetString (-1851401361)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.IsRegister8A () && second.IsBracketedDisplacement ())
            {
                // Same opcode as the fixed-operand form above, wrapped as prefix, opcode,
                // displacement for an indexed memory source.
                code.Add (second.GetBracketedIndexPrefix ());
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400401) + first.GetRegister8Bits () + ResourceStrings.GetString (-1851401361)));
                code.Add (second.GetDisplacementByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.IsRegister8A () && second.IsRegister8A ())
            {
                // The register-to-register copy puts the destination's bits first and the source's
                // bits second in the digit string passed to ParseBinary.
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400401) + first.GetRegister8Bits () + second.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.IsRegister8B () && second.IsRegister8B ())
            {
                // Both operands must come from the IsRegister8B family, and the pair is encoded
                // with a 0xDD prefix. A mix of families matches none of these branches unless a
                // later one accepts it.
                code.Add (0xDD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400401) + first.GetRegister8BBits () + second.GetRegister8BBits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.IsRegister8C () && second.IsRegister8C ())
            {
                // The same layout for the IsRegister8C family, with a 0xFD prefix.
                code.Add (0xFD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400401) + first.GetRegister8CBits () + second.GetRegister8CBits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.IsRegister8A () && second.IsByteValue ())
            {
                // The immediate-load opcode is built from a different leading digit string than
                // the register copy. The immediate byte follows it.
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400400) + first.GetRegister8Bits () + ResourceStrings.GetString (-1851401361)));
                code.Add (second.ToByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.IsRegister8B () && second.IsByteValue ())
            {
                // The prefixed immediate loads use the same middle byte as the plain form, with
                // 0xDD or 0xFD placed in front.
                code.Add (0xDD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400400) + first.GetRegister8BBits () + ResourceStrings.GetString (-1851401361)));
                code.Add (second.ToByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.IsRegister8C () && second.IsByteValue ())
            {
                code.Add (0xFD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400400) + first.GetRegister8CBits () + ResourceStrings.GetString (-1851401361)));
                code.Add (second.ToByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.IsRegisterPairB () && second.IsBracketedWord ())
            {
                // A register-pair load from a bracketed address: 0xED, an opcode built from the
                // pair bits, then the address bytes.
                code.Add (0xED);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400401) + first.GetRegisterPairBits () + ResourceStrings.GetString (-1851401371)));
                code.AddRange (second.GetBracketedWordBytes (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.IsRegisterPairB () && second.IsWordValue ())
            {
                // The memory-operand form is tested just above. Only operands that are not
                // IsBracketedWord reach this immediate-word form.
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400400) + first.GetRegisterPairBits () + ResourceStrings.GetString (-1851401454)));
                code.AddRange (second.ToWordBytes (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.IsIndexName () && second.IsBracketedWord ())
            {
                // Index-register loads mirror the fixed-register forms, 0x2A for the memory form
                // and 0x21 for the immediate form, behind the index prefix.
                code.Add (first.GetIndexPrefix ());
                code.Add (0x2A);
                code.AddRange (second.GetBracketedWordBytes (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400869) && operandCount == 2 && first.IsIndexName () && second.IsWordValue ())
            {
                code.Add (first.GetIndexPrefix ());
                code.Add (0x21);
                code.AddRange (second.ToWordBytes (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400757) && operandCount == 1 && first.IsRegisterPairA ())
            {
                // Single-operand forms on an IsRegisterPairA operand build one byte from the pair
                // bits. The next mnemonic uses the same layout with different trailing digits.
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400227) + first.GetRegisterPairBits () + ResourceStrings.GetString (-1851401457)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400757) && operandCount == 1 && first.IsIndexName ())
            {
                // With an index register the opcode is fixed at 0xE5 and only the prefix varies.
                code.Add (first.GetIndexPrefix ());
                code.Add (0xE5);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400739) && operandCount == 1 && first.IsRegisterPairA ())
            {
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400227) + first.GetRegisterPairBits () + ResourceStrings.GetString (-1851401454)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400739) && operandCount == 1 && first.IsIndexName ())
            {
                // The counterpart of the 0xE5 form, encoded as 0xE1 behind the index prefix.
                code.Add (first.GetIndexPrefix ());
                code.Add (0xE1);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401007) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851401468) && second.Join () == ResourceStrings.GetString (-1851400437))
            {
                // Exchange-style forms are identified purely by fixed operand strings. Each
                // matching pair maps to one byte, with an index prefix where the second operand is
                // an index name.
                code.Add (0xE3);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401007) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851401468) && second.IsIndexName ())
            {
                code.Add (second.GetIndexPrefix ());
                code.Add (0xE3);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401007) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400446) && second.Join () == ResourceStrings.GetString (-1851401423))
            {
                code.Add (0x08);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401007) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400420) && second.Join () == ResourceStrings.GetString (-1851400437))
            {
                code.Add (0xEB);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401016) && operandCount == 0)
            {
                // Zero-operand instructions emit a fixed byte. Supplying any operand makes the
                // test fail, and the line ends in UnknownInstruction unless a later branch
                // matches.
                code.Add (0xD9);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400891) && operandCount == 0)
            {
                // A run of zero-operand mnemonics that all encode as 0xED followed by a distinct
                // second byte.
                code.Add (0xED);
                code.Add (0xA0);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400845) && operandCount == 0)
            {
                code.Add (0xED);
                code.Add (0xB0);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400878) && operandCount == 0)
            {
                code.Add (0xED);
                code.Add (0xA8);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400888) && operandCount == 0)
            {
                code.Add (0xED);
                code.Add (0xB8);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401119) && operandCount == 0)
            {
                code.Add (0xED);
                code.Add (0xA1);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401185) && operandCount == 0)
            {
                code.Add (0xED);
                code.Add (0xB1);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401090) && operandCount == 0)
            {
                code.Add (0xED);
                code.Add (0xA9);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401100) && operandCount == 0)
            {
                code.Add (0xED);
                code.Add (0xB9);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400270) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.Join () == ResourceStrings.GetString (-1851401399))
            {
                code.Add (0x86);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400270) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.IsBracketedDisplacement ())
            {
                // Indexed memory operand: prefix, the same opcode as the plain memory form, then
                // the displacement byte.
                code.Add (second.GetBracketedIndexPrefix ());
                code.Add (0x86);
                code.Add (second.GetDisplacementByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400270) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.IsRegister8A ())
            {
                // A fixed digit prefix plus the register bits gives the register-operand opcode
                // for this mnemonic.
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401425) + second.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400270) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.IsRegister8B ())
            {
                // The prefixed register families reuse the plain register encoding and only add
                // 0xDD or 0xFD in front.
                code.Add (0xDD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401425) + second.GetRegister8BBits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400270) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.IsRegister8C ())
            {
                code.Add (0xFD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401425) + second.GetRegister8CBits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400270) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.IsByteValue ())
            {
                // The immediate form is 0xC6 followed by the value, and it is tested only after
                // every register family has been ruled out.
                code.Add (0xC6);
                code.Add (second.ToByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400270) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400437) && second.IsRegisterPairB ())
            {
                // The 16-bit form with a fixed first operand builds its opcode from the pair bits
                // between fixed digit strings.
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400400) + second.GetRegisterPairBits () + ResourceStrings.GetString (-1851401253)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400270) && operandCount == 2 && first.IsIndexName () && (second.IsRegisterPairC () && first.Join () == ResourceStrings.GetString (-1851400485) || second.IsRegisterPairD () && first.Join () == ResourceStrings.GetString (-1851400494)))
            {
                // The index name and the register pair must agree: IsRegisterPairC pairs with one
                // index name and IsRegisterPairD with the other. Any other pairing falls through to
                // later branches.
                code.Add (first.GetIndexPrefix ());
                // The byte after the prefix is built exactly like the fixed-operand 16-bit form
                // above, so the prefix alone selects the index register.
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400400) + second.GetRegisterPairBits () + ResourceStrings.GetString (-1851401253)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400316) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.Join () == ResourceStrings.GetString (-1851401399))
            {
                // The next mnemonic repeats the same sequence of operand shapes with its own
                // opcodes: 0x8E for memory and 0xCE for an immediate value.
                code.Add (0x8E);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400316) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.IsBracketedDisplacement ())
            {
                code.Add (second.GetBracketedIndexPrefix ());
                code.Add (0x8E);
                code.Add (second.GetDisplacementByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400316) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.IsRegister8A ())
            {
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401264) + second.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400316) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.IsRegister8B ())
            {
                code.Add (0xDD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401264) + second.GetRegister8BBits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400316) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.IsRegister8C ())
            {
                code.Add (0xFD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401264) + second.GetRegister8CBits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400316) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.IsByteValue ())
            {
                code.Add (0xCE);
                code.Add (second.ToByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400316) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400437) && second.IsRegisterPairB ())
            {
                // The 16-bit form of this mnemonic needs the 0xED prefix, unlike the 16-bit form
                // of the previous mnemonic.
                code.Add (0xED);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400401) + second.GetRegisterPairBits () + ResourceStrings.GetString (-1851401268)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401676) && operandCount == 1 && first.Join () == ResourceStrings.GetString (-1851401399))
            {
                code.Add (0x96);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401676) && operandCount == 1 && first.IsBracketedDisplacement ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0x96);
                code.Add (first.GetDisplacementByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401676) && operandCount == 1 && first.IsRegister8A ())
            {
                // The register form again joins a mnemonic-specific digit prefix with
                // GetRegister8Bits.
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401223) + first.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401676) && operandCount == 1 && first.IsRegister8B ())
            {
                code.Add (0xDD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401223) + first.GetRegister8BBits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401676) && operandCount == 1 && first.IsRegister8C ())
            {
                code.Add (0xFD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401223) + first.GetRegister8CBits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401676) && operandCount == 1 && first.IsByteValue ())
            {
                // The immediate form is a fixed opcode followed by the byte; each following
                // mnemonic differs only in these opcodes and prefixes.
                code.Add (0xD6);
                code.Add (first.ToByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401624) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.Join () == ResourceStrings.GetString (-1851401399))
            {
                code.Add (0x9E);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401624) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.IsBracketedDisplacement ())
            {
                code.Add (second.GetBracketedIndexPrefix ());
                code.Add (0x9E);
                code.Add (second.GetDisplacementByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401624) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.IsRegister8A ())
            {
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401227) + second.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401624) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.IsRegister8B ())
            {
                code.Add (0xDD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401227) + second.GetRegister8BBits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401624) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.IsRegister8C ())
            {
                code.Add (0xFD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401227) + second.GetRegister8CBits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401624) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.IsByteValue ())
            {
                code.Add (0xDE);
                code.Add (second.ToByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401624) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400437) && second.IsRegisterPairB ())
            {
                // The 16-bit variant of this mnemonic is 0xED plus a pair-built byte, parallel to
                // the 0xED form of the earlier mnemonic.
                code.Add (0xED);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400401) + second.GetRegisterPairBits () + ResourceStrings.GetString (-1851401247)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400280) && operandCount == 1 && first.Join () == ResourceStrings.GetString (-1851401399))
            {
                // Memory, indexed, register and immediate forms for the next logic mnemonic, with
                // 0xA6 for memory and 0xE6 for an immediate value.
                code.Add (0xA6);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400280) && operandCount == 1 && first.IsBracketedDisplacement ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xA6);
                code.Add (first.GetDisplacementByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400280) && operandCount == 1 && first.IsRegister8A ())
            {
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401314) + first.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400280) && operandCount == 1 && first.IsRegister8B ())
            {
                code.Add (0xDD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401314) + first.GetRegister8BBits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400280) && operandCount == 1 && first.IsRegister8C ())
            {
                code.Add (0xFD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401314) + first.GetRegister8CBits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400280) && operandCount == 1 && first.IsByteValue ())
            {
                code.Add (0xE6);
                code.Add (first.ToByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400932) && operandCount == 1 && first.Join () == ResourceStrings.GetString (-1851401399))
            {
                // The same four-shape pattern, using 0xB6 for the memory form and 0xF6 for the
                // immediate form.
                code.Add (0xB6);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400932) && operandCount == 1 && first.IsBracketedDisplacement ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xB6);
                code.Add (first.GetDisplacementByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400932) && operandCount == 1 && first.IsRegister8A ())
            {
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401334) + first.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400932) && operandCount == 1 && first.IsRegister8B ())
            {
                code.Add (0xDD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401334) + first.GetRegister8BBits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400932) && operandCount == 1 && first.IsRegister8C ())
            {
                code.Add (0xFD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401334) + first.GetRegister8CBits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400932) && operandCount == 1 && first.IsByteValue ())
            {
                code.Add (0xF6);
                code.Add (first.ToByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401694) && operandCount == 1 && first.Join () == ResourceStrings.GetString (-1851401399))
            {
                // The same pattern again, using 0xAE for memory and 0xEE for an immediate value.
                code.Add (0xAE);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401694) && operandCount == 1 && first.IsBracketedDisplacement ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xAE);
                code.Add (first.GetDisplacementByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401694) && operandCount == 1 && first.IsRegister8A ())
            {
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401338) + first.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401694) && operandCount == 1 && first.IsRegister8B ())
            {
                code.Add (0xDD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401338) + first.GetRegister8BBits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401694) && operandCount == 1 && first.IsRegister8C ())
            {
                code.Add (0xFD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401338) + first.GetRegister8CBits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401694) && operandCount == 1 && first.IsByteValue ())
            {
                code.Add (0xEE);
                code.Add (first.ToByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401145) && operandCount == 1 && first.Join () == ResourceStrings.GetString (-1851401399))
            {
                // The same pattern, using 0xBE for memory and 0xFE for an immediate value.
                code.Add (0xBE);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401145) && operandCount == 1 && first.IsBracketedDisplacement ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xBE);
                code.Add (first.GetDisplacementByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401145) && operandCount == 1 && first.IsRegister8A ())
            {
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401294) + first.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401145) && operandCount == 1 && first.IsRegister8B ())
            {
                code.Add (0xDD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401294) + first.GetRegister8BBits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401145) && operandCount == 1 && first.IsRegister8C ())
            {
                code.Add (0xFD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851401294) + first.GetRegister8CBits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401145) && operandCount == 1 && first.IsByteValue ())
            {
                code.Add (0xFE);
                code.Add (first.ToByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400991) && operandCount == 1 && first.Join () == ResourceStrings.GetString (-1851401399))
            {
                code.Add (0x34);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400991) && operandCount == 1 && first.IsBracketedDisplacement ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0x34);
                code.Add (first.GetDisplacementByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400991) && operandCount == 1 && first.IsRegister8A ())
            {
                // The register bits sit in the middle of the digit string here, between fixed
                // prefix and suffix digits, not at the end.
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400400) + first.GetRegister8Bits () + ResourceStrings.GetString (-1851401298)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400991) && operandCount == 1 && first.IsRegister8B ())
            {
                code.Add (0xDD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400400) + first.GetRegister8BBits () + ResourceStrings.GetString (-1851401298)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400991) && operandCount == 1 && first.IsRegister8C ())
            {
                code.Add (0xFD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400400) + first.GetRegister8CBits () + ResourceStrings.GetString (-1851401298)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400991) && operandCount == 1 && first.IsRegisterPairB ())
            {
                // A single register pair is encoded by placing the pair bits between fixed digit
                // strings.
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400400) + first.GetRegisterPairBits () + ResourceStrings.GetString (-1851401358)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400991) && operandCount == 1 && first.IsIndexName ())
            {
                // The index-register version is the prefix followed by 0x23.
                code.Add (first.GetIndexPrefix ());
                code.Add (0x23);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401160) && operandCount == 1 && first.Join () == ResourceStrings.GetString (-1851401399))
            {
                code.Add (0x35);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401160) && operandCount == 1 && first.IsBracketedDisplacement ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0x35);
                code.Add (first.GetDisplacementByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401160) && operandCount == 1 && first.IsRegister8A ())
            {
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400400) + first.GetRegister8Bits () + ResourceStrings.GetString (-1851401308)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401160) && operandCount == 1 && first.IsRegister8B ())
            {
                code.Add (0xDD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400400) + first.GetRegister8BBits () + ResourceStrings.GetString (-1851401308)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401160) && operandCount == 1 && first.IsRegister8C ())
            {
                code.Add (0xFD);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400400) + first.GetRegister8CBits () + ResourceStrings.GetString (-1851401308)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401160) && operandCount == 1 && first.IsRegisterPairB ())
            {
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400400) + first.GetRegisterPairBits () + ResourceStrings.GetString (-1851401371)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401160) && operandCount == 1 && first.IsIndexName ())
            {
                code.Add (first.GetIndexPrefix ());
                code.Add (0x2B);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401214) && operandCount == 0)
            {
                code.Add (0x27);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401196) && operandCount == 0)
            {
                code.Add (0x2F);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400856) && operandCount == 0)
            {
                // This zero-operand form alone in the group takes two bytes, 0xED then 0x44.
                code.Add (0xED);
                code.Add (0x44);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401143) && operandCount == 0)
            {
                code.Add (0x3F);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401626) && operandCount == 0)
            {
                code.Add (0x37);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400858) && operandCount == 0)
            {
                code.Add (0x00);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401018) && operandCount == 0)
            {
                code.Add (0x76);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401162) && operandCount == 0)
            {
                code.Add (0xF3);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400998) && operandCount == 0)
            {
                code.Add (0xFB);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400973) && operandCount == 1 && first.IsValue0To2 ())
            {
                code.Add (0xED);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851402158) + first.GetValue0To2Bits () + ResourceStrings.GetString (-1851401361)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400775) && operandCount == 0)
            {
                code.Add (0x07);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400811) && operandCount == 0)
            {
                code.Add (0x17);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401649) && operandCount == 0)
            {
                code.Add (0x0F);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401637) && operandCount == 0)
            {
                code.Add (0x1F);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400829) && operandCount == 1 && first.Join () == ResourceStrings.GetString (-1851401399))
            {
                code.Add (0xCB);
                code.Add (0x06);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400829) && operandCount == 1 && first.IsBracketedDisplacement ())
            {
                // In the indexed form the displacement comes after 0xCB and before the final
                // opcode byte. That differs from the other indexed forms, where the displacement
                // comes last.
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xCB);
                code.Add (first.GetDisplacementByte (finalPass));
                code.Add (0x06);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400829) && operandCount == 2 && first.IsBracketedDisplacement () && second.IsRegister8A ())
            {
                // With a second register operand, the last byte is built from the register bits
                // instead of the fixed 0x06, still after the displacement.
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xCB);
                code.Add (first.GetDisplacementByte (finalPass));
                code.Add (ParseBinary (ResourceStrings.GetString (-1851402168) + second.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400829) && operandCount == 1 && first.IsRegister8A ())
            {
                // The plain register form is two bytes: 0xCB and then the digits for the register.
                code.Add (0xCB);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851402168) + first.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400802) && operandCount == 1 && first.Join () == ResourceStrings.GetString (-1851401399))
            {
                code.Add (0xCB);
                code.Add (0x16);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400802) && operandCount == 1 && first.IsBracketedDisplacement ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xCB);
                code.Add (first.GetDisplacementByte (finalPass));
                code.Add (0x16);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400802) && operandCount == 2 && first.IsBracketedDisplacement () && second.IsRegister8A ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xCB);
                code.Add (first.GetDisplacementByte (finalPass));
                code.Add (ParseBinary (ResourceStrings.GetString (-1851402172) + second.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400802) && operandCount == 1 && first.IsRegister8A ())
            {
                code.Add (0xCB);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851402172) + first.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401647) && operandCount == 1 && first.Join () == ResourceStrings.GetString (-1851401399))
            {
                code.Add (0xCB);
                code.Add (0x0E);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401647) && operandCount == 1 && first.IsBracketedDisplacement ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xCB);
                code.Add (first.GetDisplacementByte (finalPass));
                code.Add (0x0E);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401647) && operandCount == 2 && first.IsBracketedDisplacement () && second.IsRegister8A ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xCB);
                code.Add (first.GetDisplacementByte (finalPass));
                code.Add (ParseBinary (ResourceStrings.GetString (-1851402128) + second.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401647) && operandCount == 1 && first.IsRegister8A ())
            {
                code.Add (0xCB);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851402128) + first.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400788) && operandCount == 1 && first.Join () == ResourceStrings.GetString (-1851401399))
            {
                code.Add (0xCB);
                code.Add (0x1E);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400788) && operandCount == 1 && first.IsBracketedDisplacement ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xCB);
                code.Add (first.GetDisplacementByte (finalPass));
                code.Add (0x1E);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400788) && operandCount == 2 && first.IsBracketedDisplacement () && second.IsRegister8A ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xCB);
                code.Add (first.GetDisplacementByte (finalPass));
                code.Add (ParseBinary (ResourceStrings.GetString (-1851402132) + second.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400788) && operandCount == 1 && first.IsRegister8A ())
            {
                code.Add (0xCB);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851402132) + first.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401718) && operandCount == 1 && first.Join () == ResourceStrings.GetString (-1851401399))
            {
                code.Add (0xCB);
                code.Add (0x26);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401718) && operandCount == 1 && first.IsBracketedDisplacement ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xCB);
                code.Add (first.GetDisplacementByte (finalPass));
                code.Add (0x26);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401718) && operandCount == 2 && first.IsBracketedDisplacement () && second.IsRegister8A ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xCB);
                code.Add (first.GetDisplacementByte (finalPass));
                code.Add (ParseBinary (ResourceStrings.GetString (-1851402216) + second.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401718) && operandCount == 1 && first.IsRegister8A ())
            {
                code.Add (0xCB);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851402216) + first.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851402220) && operandCount == 1 && first.Join () == ResourceStrings.GetString (-1851401399))
            {
                code.Add (0xCB);
                code.Add (0x36);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851402220) && operandCount == 1 && first.IsBracketedDisplacement ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xCB);
                code.Add (first.GetDisplacementByte (finalPass));
                code.Add (0x36);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851402220) && operandCount == 2 && first.IsBracketedDisplacement () && second.IsRegister8A ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xCB);
                code.Add (first.GetDisplacementByte (finalPass));
                code.Add (ParseBinary (ResourceStrings.GetString (-1851402238) + second.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851402220) && operandCount == 1 && first.IsRegister8A ())
            {
                code.Add (0xCB);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851402238) + first.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401728) && operandCount == 1 && first.Join () == ResourceStrings.GetString (-1851401399))
            {
                code.Add (0xCB);
                code.Add (0x2E);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401728) && operandCount == 1 && first.IsBracketedDisplacement ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xCB);
                code.Add (first.GetDisplacementByte (finalPass));
                code.Add (0x2E);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401728) && operandCount == 2 && first.IsBracketedDisplacement () && second.IsRegister8A ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xCB);
                code.Add (first.GetDisplacementByte (finalPass));
                code.Add (ParseBinary (ResourceStrings.GetString (-1851402178) + second.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401728) && operandCount == 1 && first.IsRegister8A ())
            {
                code.Add (0xCB);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851402178) + first.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401666) && operandCount == 1 && first.Join () == ResourceStrings.GetString (-1851401399))
            {
                code.Add (0xCB);
                code.Add (0x3E);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401666) && operandCount == 1 && first.IsBracketedDisplacement ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xCB);
                code.Add (first.GetDisplacementByte (finalPass));
                code.Add (0x3E);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401666) && operandCount == 2 && first.IsBracketedDisplacement () && second.IsRegister8A ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xCB);
                code.Add (first.GetDisplacementByte (finalPass));
                code.Add (ParseBinary (ResourceStrings.GetString (-1851402198) + second.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401666) && operandCount == 1 && first.IsRegister8A ())
            {
                code.Add (0xCB);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851402198) + first.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400778) && operandCount == 0)
            {
                code.Add (0xED);
                code.Add (0x6F);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401660) && operandCount == 0)
            {
                code.Add (0xED);
                code.Add (0x67);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400282) && operandCount == 2 && first.IsValue3Bit () && second.Join () == ResourceStrings.GetString (-1851401399))
            {
                code.Add (0xCB);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400401) + first.GetValue3Bits () + ResourceStrings.GetString (-1851401361)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400282) && operandCount == 2 && first.IsValue3Bit () && second.IsBracketedDisplacement ())
            {
                // For an indexed target the order is prefix, 0xCB, displacement, and then the
                // bit-number byte.
                code.Add (second.GetBracketedIndexPrefix ());
                code.Add (0xCB);
                code.Add (second.GetDisplacementByte (finalPass));
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400401) + first.GetValue3Bits () + ResourceStrings.GetString (-1851401361)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400282) && operandCount == 2 && first.IsValue3Bit () && second.IsRegister8A ())
            {
                code.Add (0xCB);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400401) + first.GetValue3Bits () + second.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401700) && operandCount == 2 && first.IsValue3Bit () && second.Join () == ResourceStrings.GetString (-1851401399))
            {
                code.Add (0xCB);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400227) + first.GetValue3Bits () + ResourceStrings.GetString (-1851401361)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401700) && operandCount == 2 && first.IsValue3Bit () && second.IsBracketedDisplacement ())
            {
                code.Add (second.GetBracketedIndexPrefix ());
                code.Add (0xCB);
                code.Add (second.GetDisplacementByte (finalPass));
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400227) + first.GetValue3Bits () + ResourceStrings.GetString (-1851401361)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401700) && operandCount == 2 && first.IsValue3Bit () && second.IsRegister8A ())
            {
                code.Add (0xCB);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400227) + first.GetValue3Bits () + second.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400768) && operandCount == 2 && first.IsValue3Bit () && second.Join () == ResourceStrings.GetString (-1851401399))
            {
                code.Add (0xCB);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400410) + first.GetValue3Bits () + ResourceStrings.GetString (-1851401361)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400768) && operandCount == 2 && first.IsValue3Bit () && second.IsBracketedDisplacement ())
            {
                code.Add (second.GetBracketedIndexPrefix ());
                code.Add (0xCB);
                code.Add (second.GetDisplacementByte (finalPass));
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400410) + first.GetValue3Bits () + ResourceStrings.GetString (-1851401361)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400768) && operandCount == 2 && first.IsValue3Bit () && second.IsRegister8A ())
            {
                code.Add (0xCB);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400410) + first.GetValue3Bits () + second.GetRegister8Bits ()));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401035) && operandCount == 1 && first.Join () == ResourceStrings.GetString (-1851401399))
            {
                code.Add (0xE9);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401035) && operandCount == 1 && first.IsBracketedIndex ())
            {
                code.Add (first.GetBracketedIndexPrefix ());
                code.Add (0xE9);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401035) && operandCount == 2 && first.IsCondition () && second.IsWordValue ())
            {
                // The condition bits sit inside a fixed digit pattern, and the target address
                // follows as a word.
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400227) + first.GetConditionBits () + ResourceStrings.GetString (-1851402158)));
                code.AddRange (second.ToWordBytes (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401035) && operandCount == 1 && first.IsWordValue ())
            {
                code.Add (0xC3);
                code.AddRange (first.ToWordBytes (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401044) && operandCount == 2 && first.IsRelativeJumpCondition () && second.IsWordValue ())
            {
                // The displacement is measured from the end of this two-byte instruction. At
                // offset 0x100, a target of 0x105 gives 3 and a target of 0x100 gives -2. While
                // finalPass is false it is 0, so labels not yet defined cannot trigger a range
                // error, and the size stays 2 on every pass.
                int displacement = finalPass ? second.ToWord (finalPass) - offset - 2 : 0;
                // The displacement must fit in a signed byte, from -128 to 127.
                if (displacement < -128 || displacement > 127)
                {
                    new FatalError (FatalError.DiagnosticCode.JumpOutOfRange, sourceLocation);
                }
                code.Add (ParseBinary (ResourceStrings.GetString (-1851402202) + first.GetRelativeJumpConditionBits () + ResourceStrings.GetString (-1851402020)));
                // In the default unchecked context the cast keeps the low 8 bits, so -2 is written
                // as 0xFE.
                code.Add ((Byte)displacement);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401044) && operandCount == 1 && first.IsWordValue ())
            {
                // The unconditional relative form uses the same displacement rule with opcode
                // 0x18.
                int displacement = finalPass ? first.ToWord (finalPass) - offset - 2 : 0;
                if (displacement < -128 || displacement > 127)
                {
                    new FatalError (FatalError.DiagnosticCode.JumpOutOfRange, sourceLocation);
                }
                code.Add (0x18);
                code.Add ((Byte)displacement);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401171) && operandCount == 1 && first.IsWordValue ())
            {
                // The same two-byte relative layout, emitted behind opcode 0x10.
                int displacement = finalPass ? first.ToWord (finalPass) - offset - 2 : 0;
                if (displacement < -128 || displacement > 127)
                {
                    new FatalError (FatalError.DiagnosticCode.JumpOutOfRange, sourceLocation);
                }
                code.Add (0x10);
                code.Add ((Byte)displacement);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401124) && operandCount == 2 && first.IsCondition () && second.IsWordValue ())
            {
                // The conditional call layout matches the conditional absolute jump but with a
                // different digit suffix; the unconditional form is 0xCD plus the address.
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400227) + first.GetConditionBits () + ResourceStrings.GetString (-1851401298)));
                code.AddRange (second.ToWordBytes (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401124) && operandCount == 1 && first.IsWordValue ())
            {
                code.Add (0xCD);
                code.AddRange (first.ToWordBytes (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400706) && operandCount == 0)
            {
                // Returns take no operand or one condition; the conditional form builds its single
                // byte from the condition bits.
                code.Add (0xC9);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400706) && operandCount == 1 && first.IsCondition ())
            {
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400227) + first.GetConditionBits () + ResourceStrings.GetString (-1851402020)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400716) && operandCount == 0)
            {
                code.Add (0xED);
                code.Add (0x4D);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400735) && operandCount == 0)
            {
                code.Add (0xED);
                code.Add (0x45);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401614) && operandCount == 1 && first.IsMultipleOfEight ())
            {
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400227) + first.GetMultipleOfEightBits () + ResourceStrings.GetString (-1851402038)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400982) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851400363) && second.IsBracketedByte ())
            {
                code.Add (0xDB);
                code.Add (second.GetBracketedByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400982) && operandCount == 2 && first.IsRegister8A () && second.Join () == ResourceStrings.GetString (-1851402048))
            {
                code.Add (0xED);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400401) + first.GetRegister8Bits () + ResourceStrings.GetString (-1851402020)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401086) && operandCount == 0)
            {
                code.Add (0xED);
                code.Add (0xA2);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401032) && operandCount == 0)
            {
                code.Add (0xED);
                code.Add (0xB2);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401057) && operandCount == 0)
            {
                code.Add (0xED);
                code.Add (0xAA);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851401067) && operandCount == 0)
            {
                code.Add (0xED);
                code.Add (0xBA);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400899) && operandCount == 2 && first.IsBracketedByte () && second.Join () == ResourceStrings.GetString (-1851400363))
            {
                code.Add (0xD3);
                code.Add (first.GetBracketedByte (finalPass));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400899) && operandCount == 2 && first.Join () == ResourceStrings.GetString (-1851402048) && second.IsRegister8A ())
            {
                code.Add (0xED);
                code.Add (ParseBinary (ResourceStrings.GetString (-1851400401) + second.GetRegister8Bits () + ResourceStrings.GetString (-1851402202)));
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400928) && operandCount == 0)
            {
                code.Add (0xED);
                code.Add (0xA3);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400960) && operandCount == 0)
            {
                code.Add (0xED);
                code.Add (0xB3);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400917) && operandCount == 0)
            {
                code.Add (0xED);
                code.Add (0xAB);
            }
            else if (mnemonic == ResourceStrings.GetString (-1851400949) && operandCount == 0)
            {
                code.Add (0xED);
                code.Add (0xBB);
            }
            else
            {
                // Reached when no mnemonic and operand shape above matched, including known
                // mnemonics with the wrong operand count.
                new FatalError (FatalError.DiagnosticCode.UnknownInstruction, sourceLocation);
            }
        }
        // For an empty line this is offset - 1, which never exceeds 65535. For example, 3 bytes at
        // 65534 give 65536 and report MemoryOverflow.
        Int32 lastOffset = offset + code.Count - 1;
        // The check comes before the write loop because memory has exactly 65536 entries. Indexing
        // past the last one would throw from the List indexer.
        if (lastOffset > 65535)
        {
            new FatalError (FatalError.DiagnosticCode.MemoryOverflow, sourceLocation);
        }
        // Only lines that emit bytes widen the bounds, so a lone offset directive or label does
        // not add addresses to the returned range.
        if (code.Count > 0)
        {
            if (offset < minOffset)
            {
                minOffset = offset;
            }
            if (lastOffset > maxOffset)
            {
                maxOffset = lastOffset;
            }
        }
        // Bytes are written in order and offset advances past them, so the next line starts
        // immediately after. A later line that targets the same addresses overwrites earlier bytes
        // without any check.
        foreach (Byte value in code)
        {
            memory [offset++] = value;
        }
    }

    /// <summary>
    /// Converts a string of binary digits, most significant first, into a byte. For "00110110" the
    /// weights run 128 down to 1, giving 32 + 16 + 4 + 2 = 54 (0x36). An empty string returns 0
    /// because the loop never runs.
    /// </summary>
    private static Byte ParseBinary (string digits)
    {
        Byte result = 0x00;
        // The first digit gets weight 2^(length-1); for eight digits that is 128.
        int weight = 1 << ( digits.Length - 1 );
        foreach (char digit in digits.ToCharArray ())
        {
            // Each digit's value times its weight is cast to Byte before adding. A weight of 256
            // or more, which happens with nine or more digits, is lost in that cast.
            result += (Byte)( ( digit - '0' ) * weight );
            // Halving the weight moves to the next lower bit position for the following digit.
            weight >>= 1;
        }
        return result;
    }
}
