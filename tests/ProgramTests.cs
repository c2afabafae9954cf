using System;
using System.IO;
using Xunit;

// The program through its start, ErrorReporter.Main. With the stand-in every error that has no
// position prints one placeholder line and every error at a token prints another, so the tests
// tell the paths apart by those lines.
public class ProgramTests
{
    private static readonly string Coded = ResourceStrings.GetString(-1851420678) + "\n";
    private static readonly string AtToken = ResourceStrings.GetString(-1851420681) + "\n";

    [Fact]
    public void NoArguments_PrintsUsageAndExits1()
    {
        Run.Result run = Run.Program();

        Assert.Equal(1, run.Code);
        Assert.StartsWith("\nProgram 1.0.0\n", run.Out);
        Assert.Contains(ResourceStrings.GetString(-1851424744) + "\n", run.Out);
        Assert.Equal(string.Empty, run.Err);
    }

    [Fact]
    public void GroupsAndImport_AreParsedAndEndWithNoEntryUnit()
    {
        // "if" is the import keyword, "l" define, "c" byte and "sp" word (see the README).
        string other = Run.Source(Path.Combine("Inc", "Shapes.txt"), "l Base { c Width; sp y; }\n");
        string main = Run.Source("Main.txt", "if " + other + "\nl Frame : Base { c Border; }\n");

        Run.Result run = Run.Program(main);

        Assert.Equal(1, run.Code);
        Assert.Equal(Coded, run.Err);
    }

    [Fact]
    public void UnexpectedDirective_InFileOfLowerCaseFolder_IsReportedAtItsToken()
    {
        // Read, the file's directive error shows; unread, only the error without a position would.
        Run.Result run = Run.Program(Run.Source("bad.txt", "\n  zork 5\n"));

        Assert.Equal(1, run.Code);
        Assert.Equal(AtToken, run.Err);
    }

    [Fact]
    public void MissingInputPath_IsReported()
    {
        Run.Result run = Run.Program(Path.Combine(Path.GetTempPath(), "program-tests", "nothere.txt"));

        Assert.Equal(1, run.Code);
        Assert.Equal(Coded, run.Err);
    }

    [Fact]
    public void TwoInputPaths_AreReported()
    {
        Run.Result run = Run.Program("one.txt", "two.txt");

        Assert.Equal(1, run.Code);
        Assert.Equal(Coded, run.Err);
    }

    [Fact]
    public void FileImportedTwice_IsLoadedOnce()
    {
        string other = Run.Source("other.txt", "l base { c x; }\n");
        string spelled = Path.Combine(Path.GetDirectoryName(other), "..", Path.GetFileName(Path.GetDirectoryName(other)), "other.txt");
        string main = Run.Source("main.txt", "if " + other + "\nif " + spelled + "\n");

        Run.Result run = Run.Program(main);

        Assert.Equal(1, run.Code);
        Assert.Equal(Coded, run.Err);
    }

    [Fact]
    public void ImportCycle_Stops()
    {
        string first = Run.Source("first.txt", string.Empty);
        string second = Run.Source("second.txt", "if " + first + "\nl gb { c y; }\n");
        File.WriteAllText(first, "if " + second + "\nl ga { c x; }\n");

        Run.Result run = Run.Program(first);

        Assert.Equal(1, run.Code);
        Assert.Equal(Coded, run.Err);
    }
}
