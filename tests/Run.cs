using System;
using System.Diagnostics;
using System.IO;

// Runs the built executables as processes, since their errors end the process.
internal static class Run
{
    // Exit code, standard output and standard error of one run
    public sealed class Result
    {
        public int Code;
        public string Out;
        public string Err;
    }

    // Runs the program (ErrorReporter.Main)
    public static Result Program(params string[] args) => Start(Output("bin", "Program.dll"), args);

    // Runs the Driver's own executable (Driver.RunArgs)
    public static Result Driver(params string[] args) => Start(Output(Path.Combine("driver", "bin"), "Driver.dll"), args);

    // Writes a file into a new folder of its own and returns its full path
    public static string Source(string name, string text)
    {
        string folder = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));
        string path = Path.Combine(folder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    // The tests run from tests/bin/<configuration>/<framework>/; the executables are built beside
    private static string Output(string bin, string file)
    {
        string tests = AppContext.BaseDirectory;
        int at = tests.LastIndexOf(Path.Combine("tests", "bin"));
        return Path.Combine(tests.Substring(0, at), bin, tests.Substring(at + Path.Combine("tests", "bin").Length + 1), file);
    }

    private static Result Start(string dll, string[] args)
    {
        ProcessStartInfo info = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        info.ArgumentList.Add(dll);
        foreach (string arg in args)
        {
            info.ArgumentList.Add(arg);
        }
        using (Process process = System.Diagnostics.Process.Start(info))
        {
            var output = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEndAsync();
            if (!process.WaitForExit(60000))
            {
                process.Kill(true);
                throw new TimeoutException(dll + " did not end");
            }
            return new Result { Code = process.ExitCode, Out = output.Result, Err = error.Result };
        }
    }
}
