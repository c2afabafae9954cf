using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

// The middle compiler and assembler through the Driver's own executable.
public class DriverTests
{
    private static string S(int id) => ResourceStrings.GetString(id);

    [Fact]
    public void NoArguments_PrintsBannerAndExits1()
    {
        Run.Result run = Run.Driver();

        Assert.Equal(1, run.Code);
        Assert.StartsWith("Driver" + S(-1851399266) + "1" + S(-1851398722) + "0", run.Out);
    }

    [Fact]
    public void SourceFile_GoesThroughExportScriptToTheAssembler()
    {
        // An empty source compiles; the assembler then meets the first generated line, whose
        // text is a placeholder of the stand-in, and reports it as an unknown instruction.
        Run.Result run = Run.Driver(Run.Source("empty.src", string.Empty));

        Assert.Equal(1, run.Code);
        Assert.Equal(S(-1851397124) + S(-1851397336), run.Out.TrimEnd());
    }

    [Fact]
    public void ErrorInSource_IsReportedWithFileLineAndColumn()
    {
        // The statement never meets its terminator, so the end is reported just past "1".
        string path = Run.Source("error.src", "\nBeta = 1\n");

        Run.Result run = Run.Driver(path);

        Assert.Equal(1, run.Code);
        Assert.EndsWith(S(-1851397484) + path + S(-1851397500) + "2" + S(-1851397449) + "9\nBeta = 1", run.Out.TrimEnd());
    }

    [Fact]
    public void HashLiteral_IsReadAsItsValue()
    {
        // "#ff" is within range; "#10000" is not, and is reported at its own line and column.
        string path = Run.Source("hex.src", "#ff\n  #10000");

        Run.Result run = Run.Driver(path);

        Assert.Equal(1, run.Code);
        Assert.StartsWith(S(-1851396169) + S(-1851396191) + S(-1851397484) + path + S(-1851397500) + "2" + S(-1851397449) + "3\n", run.Out);
    }

    [Fact]
    public void MissingSourceFile_IsReported()
    {
        string path = Path.Combine(Path.GetTempPath(), "program-tests", "missing.src");

        Run.Result run = Run.Driver(path);

        Assert.Equal(1, run.Code);
        Assert.Equal(S(-1851396169) + S(-1851401984) + path, run.Out.TrimEnd());
    }

    [Fact]
    public void TwoSourceFiles_AreRefused()
    {
        Run.Result run = Run.Driver("a.src", "b.src");

        Assert.Equal(1, run.Code);
        Assert.Equal(S(-1851396169) + S(-1851399625), run.Out.TrimEnd());
    }
}
