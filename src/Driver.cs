/*
 * Parses the command line into a source path, a start address, an output mode, extra include
 * directories and post-processing commands, then compiles the source through the shared Compiler.
 * The output is either assembled into a binary next to the source, followed by an address summary,
 * or written out as text lines. Afterwards each post command is started in turn and must exit with
 * code 0. The static compiler and assembler are exposed for other classes, such as error reporting
 * and text formatting, which read their state. Messages go through Print, which queues them while
 * CommandLine is initialized.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

// Processes the command line, runs the compiler, writes the output and runs the post-processing commands.
internal static class Driver
{
    // Compiler instance
    private static Compiler compiler = new Compiler();

    // Writer of the binary output
    private static Assembler         assembler   = new Assembler();

    // Processes the given command-line arguments
    public static void RunArgs(string[] args)
    {
        // With no arguments the banner is shown and the process exits with code 1.
        if (args.Length == 0)
        {
            foreach (string line in BannerLines())
            {
                Print(line);
            }

            Environment.Exit(1);
        }

        Process      process;
        string       source       = null;
        // -1 marks the start address as not given yet, so a second start option can be detected.
        int          startAddress = -1;
        bool         writeBinary  = true;
        string       includePaths = ResourceStrings.GetString(-1851398722);
        List<string> postCommands = new List<string>();

        foreach (string arg in args)
        {
            // Options are recognized by a case-insensitive prefix; the value is whatever follows
            // the first five characters of the argument.
            if (arg.ToLower().StartsWith(ResourceStrings.GetString(-1851398730)))
            {
                if (startAddress != -1)
                {
                    // FatalError ends the process, so nothing after it in this branch runs on
                    // error.
                    new FatalError(ResourceStrings.GetString(-1851398750));
                }

                startAddress = new Token(arg.Substring(5)).ToNumber();

                // Addresses must fit in 16 bits, 0 to 65535.
                if (startAddress < 0 || startAddress > 65535)
                {
                    new FatalError(ResourceStrings.GetString(-1851399555) + arg.Substring(5));
                }
            }
            else if (arg.ToLower() == ResourceStrings.GetString(-1851399649))
            {
                writeBinary = false;
            }
            else if (arg.ToLower().StartsWith(ResourceStrings.GetString(-1851399660)))
            {
                // Several directories can be given, separated by ';'. Empty entries and
                // directories that do not exist are dropped without a message.
                foreach (string path in arg.Substring(9).Split(';'))
                {
                    if (path.Length > 0 && Directory.Exists(path))
                    {
                        includePaths += ';' + path;
                    }
                }
            }
            else if (arg.ToLower().StartsWith(ResourceStrings.GetString(-1851399676)))
            {
                postCommands.Add(arg.Substring(6));
            }
            else if (!string.IsNullOrWhiteSpace(arg))
            {
                // Any argument that is neither an option nor blank is the source file, and only
                // one is allowed.
                if (source != null)
                {
                    new FatalError(ResourceStrings.GetString(-1851399625));
                }

                source = arg;
            }
        }

        if (source == null)
        {
            new FatalError(ResourceStrings.GetString(-1851399488));
        }

        // Without a start option the code starts at address 0.
        if (startAddress == -1)
        {
            startAddress = 0;
        }

        List<string> output = compiler.ExportScript(source, startAddress, includePaths);

        if (writeBinary)
        {
            // The output file takes the source path with its extension replaced; the source
            // variable is reused to hold it.
            source = Path.ChangeExtension(source, ResourceStrings.GetString(-1851399523));

            File.WriteAllBytes(source, assembler.Assemble(output).ToArray());

            // Calculate the address range and size of the code
            int first = assembler.GetMinOffset() == int.MaxValue
                        ? 0
                        : assembler.GetMinOffset();

            // The assembler reports int.MaxValue and int.MinValue when nothing was emitted, and
            // both are shown as 0.
            int last  = assembler.GetMaxOffset() == int.MinValue
                        ? 0
                        : assembler.GetMaxOffset();

            // For first 0x100 and last 0x1FF the size is 0x1FF - 0x100 + 1 = 256 bytes; when both
            // ends are 0 the size is reported as 0.
            int size  = first == 0 && last == 0
                        ? 0
                        : last - first + 1;

            // Show results
            Print(ResourceStrings.GetString(-1851399542) +
                source + '\n' +
                ResourceStrings.GetString(-1851399501) +
                first.ToString(ResourceStrings.GetString(-1851402062)) +
                ResourceStrings.GetString(-1851399514) +
                first + '\n' +
                ResourceStrings.GetString(-1851399332) +
                last.ToString(ResourceStrings.GetString(-1851402062)) +
                ResourceStrings.GetString(-1851399514) +
                last + '\n' +
                ResourceStrings.GetString(-1851399360) +
                size.ToString(ResourceStrings.GetString(-1851402062)) +
                ResourceStrings.GetString(-1851399514) +
                size +
                ResourceStrings.GetString(-1851399311) +
                (size / 1024.0f).ToString(ResourceStrings.GetString(-1851399326)) +
                ResourceStrings.GetString(-1851399394) +
                startAddress.ToString(ResourceStrings.GetString(-1851402062)) +
                ResourceStrings.GetString(-1851399514) +
                startAddress);
        }
        else
        {
            source = Path.ChangeExtension(source, ResourceStrings.GetString(-1851399371));

            // Text lines are cut at their first NULL through StripNulls before they are written.
            File.WriteAllLines(source,
                               StripNulls(output).ToArray(),
                               Encoding.Default);

            Print(ResourceStrings.GetString(-1851399542) + source);
        }

        // Post commands run in the order they were given, after the output file has been written.
        foreach (string command in postCommands)
        {
            Print(ResourceStrings.GetString(-1851399390) + command + ResourceStrings.GetString(-1851399215));

            try
            {
                process = Process.Start(command);

                // Polls HasExited until the started process ends, so commands never run at the
                // same time.
                do {} while (!process.HasExited);

                if (process.ExitCode != 0)
                {
                    new FatalError(ResourceStrings.GetString(-1851399218));
                }
            }
            catch
            {
                // Any exception from starting or waiting on the command is reported together with
                // the command text.
                new FatalError(ResourceStrings.GetString(-1851399189) + command);
            }
        }
    }

    // Obtains the product name with version and the other version information of the application
    public static List<string> BannerLines()
    {
        List<string> lines = new List<string>();
        FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
        Version version = Assembly.GetExecutingAssembly().GetName().Version;

        lines.AddRange(new ValueSet<string>
        (
            new string[]
            {
                info.ProductName +
                ResourceStrings.GetString(-1851399266) +
                version.Major +
                ResourceStrings.GetString(-1851398722) +
                version.Minor +
                ResourceStrings.GetString(-1851398722) +
                version.Build,
                info.Comments,
                info.LegalCopyright,
                info.CompanyName
            }
        ).ToList());

        return lines;
    }

    // Exposes the compiler instance
    public static Compiler GetCompiler() => compiler;

    // Exposes the writer instance
    public static Assembler GetAssembler() => assembler;

    // Cuts each line at its first NULL character
    private static List<string> StripNulls(List<string> lines)
    {
        List<string> result = new List<string>();

        foreach (string line in lines)
        {
            int end = line.IndexOf('\0');

            // "ab\0cd" becomes "ab", and a line without a NULL is kept as it is.
            result.Add(end == -1 ? line : line.Substring(0, end));
        }

        return result;
    }

    // Sends a message to the console, or keeps it while the command line is being processed
    public static void Print(string message)
    {
        // While CommandLine is initialized, the message is queued with AddPending instead of being
        // written.
        if (CommandLine.IsInitialized())
        {
            CommandLine.AddPending(message);

            return;
        }

        Console.WriteLine(message);
    }
}
