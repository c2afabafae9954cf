/*
 * Builds an error message from a fixed leading text and a message chosen by enum value. When a
 * source position is known, it adds the file name, line, column and the text of that source line,
 * then writes everything to the console and exits with code 1. Compiler errors take the position
 * from a token, and assembler diagnostics take it from a fixed-width position string. Because
 * every constructor ends the process, callers write "new FatalError(...)" as a statement and
 * nothing after it runs. File names and line texts come from the compiler reached through
 * Driver.GetCompiler.
 */
using System;

// Reports a fatal message and ends the application.
internal sealed class FatalError
{
    // Reports the given message
    public FatalError(string message)
    {
        // The plain message gets the same leading text as the compiler errors.
        Abort(ResourceStrings.GetString(-1851396169) + message);
    }

    // Reports the given error at the position of the given token
    public FatalError(FatalError.ErrorCode code, Token token)
    {
        // The array order must match ErrorCode, because each entry is found by casting the code to
        // int; adding a code needs a message at the same position.
        string[] messages =
        {
            ResourceStrings.GetString(-1851396191),                 //  0
            ResourceStrings.GetString(-1851397046),                 //  1
            ResourceStrings.GetString(-1851396996),                 //  2
            ResourceStrings.GetString(-1851397017),                 //  3
            ResourceStrings.GetString(-1851397120),                 //  4
            ResourceStrings.GetString(-1851397081),                 //  5
            ResourceStrings.GetString(-1851396914),                 //  6
            ResourceStrings.GetString(-1851396886),                 //  7
            ResourceStrings.GetString(-1851396975),                 //  8
            ResourceStrings.GetString(-1851396951),                 //  9
            ResourceStrings.GetString(-1851396779),                 // 10
            ResourceStrings.GetString(-1851396737),                 // 11
            ResourceStrings.GetString(-1851396761),                 // 12
            ResourceStrings.GetString(-1851396860),                 // 13
            ResourceStrings.GetString(-1851396826),                 // 14
            ResourceStrings.GetString(-1851396661),                 // 15
            ResourceStrings.GetString(-1851396617),                 // 16
            ResourceStrings.GetString(-1851396720),                 // 17
            ResourceStrings.GetString(-1851396678),                 // 18
            ResourceStrings.GetString(-1851396689),                 // 19
            ResourceStrings.GetString(-1851397551),                 // 20
            ResourceStrings.GetString(-1851397512),                 // 21
            ResourceStrings.GetString(-1851397529),                 // 22
            ResourceStrings.GetString(-1851397618),                 // 23
            ResourceStrings.GetString(-1851397580),                 // 24
            ResourceStrings.GetString(-1851397412),                 // 25
            ResourceStrings.GetString(-1851397435),                 // 26
            ResourceStrings.GetString(-1851397397)                  // 27
        };

        // GetFile() gives the file index and GetLine() the line number, the file and line
        // arguments of FindLine.
        Abort(ResourceStrings.GetString(-1851396169) +
            messages[(int)code] +
            ResourceStrings.GetString(-1851397484) +
            Driver.GetCompiler().GetFileRegistry().GetName(token.GetFile()) +
            ResourceStrings.GetString(-1851397500) +
            token.GetLine() +
            ResourceStrings.GetString(-1851397449) +
            token.GetColumn() + '\n' +
            Driver.GetCompiler().GetLineTable().FindLine(token.GetFile(), token.GetLine()).GetText());
    }

    // Reports the given diagnostic, optionally at an encoded source position
    public FatalError(FatalError.DiagnosticCode code, string position)
    {
        string[] messages =
        {
            ResourceStrings.GetString(-1851396191),                 // 0
            ResourceStrings.GetString(-1851397466),                 // 1
            ResourceStrings.GetString(-1851397297),                 // 2
            ResourceStrings.GetString(-1851397259),                 // 3
            ResourceStrings.GetString(-1851397352),                 // 4
            ResourceStrings.GetString(-1851397364),                 // 5
            ResourceStrings.GetString(-1851397336),                 // 6
            ResourceStrings.GetString(-1851397173),                 // 7
            ResourceStrings.GetString(-1851397435)                  // 8
        };

        // A null position means the diagnostic has no source location, so only the message is
        // shown.
        if (position == null)
        {
            Abort(ResourceStrings.GetString(-1851397124) + messages[(int)code]);

            return;
        }

        int file   = int.Parse(position.Substring(0, 10)),
            line   = int.Parse(position.Substring(10, 10)),
            column = int.Parse(position.Substring(20));

        // Same layout as the compiler errors, but with the diagnostic's own leading text.
        Abort(ResourceStrings.GetString(-1851397124) +
            messages[(int)code] +
            ResourceStrings.GetString(-1851397484) +
            Driver.GetCompiler().GetFileRegistry().GetName(file) +
            ResourceStrings.GetString(-1851397500) +
            line +
            ResourceStrings.GetString(-1851397449) +
            column + '\n' +
            Driver.GetCompiler().GetLineTable().FindLine(file, line).GetText());
    }

    // Shows input message and exits the application
    private static void Abort(string message)
    {
        // Written straight to the console rather than through Driver.Print, so the message appears
        // even while CommandLine holds pending output.
        Console.WriteLine(message);
        // Exit code 1, the same code used when no arguments are given.
        Environment.Exit(1);
    }

    // Errors of the compiler; the value indexes the message table
    public enum ErrorCode
    {
        /// <summary>
        /// Members keep their default numbering from 0, which is the index into the message table;
        /// reordering or inserting members changes which message each error shows.
        /// </summary>
        ValueOutOfRange,
        InvalidExpression,
        ExpressionWithoutEffect,
        MissingOperand,
        InvalidOperand,
        NameInUse,
        VariableRedefined,
        MacroRedefined,
        RecursiveMacro,
        UnusedMacroParameter,
        ConstantRedefined,
        ZeroSize,
        FunctionRedefined,
        InvalidParameterType,
        TooManyParameters,
        WrongParameterCount,
        UnexpectedEnd,
        UnexpectedToken,
        UnbalancedParentheses,
        FileNotFound,
        UnknownDefinition,
        OptionalDefinition,
        InvalidCharLiteral,
        UnterminatedString,
        ExtraTokens,
        WrongArgumentCount,
        DivisionByZero,
        IncompleteConditional
    }

    // Errors of the assembler; the value indexes the message table. The first and the last share
    // their messages with ErrorCode.ValueOutOfRange and ErrorCode.DivisionByZero.
    public enum DiagnosticCode
    {
        /// <summary>
        /// Numbered from 0 like ErrorCode, each value indexing this enum's own table of nine
        /// messages.
        /// </summary>
        Overflow,
        UndefinedSymbol,
        SyntaxError,
        InvalidLabel,
        DuplicateLabel,
        JumpOutOfRange,
        UnknownInstruction,
        MemoryOverflow,
        DivisionByZero
    }
}
