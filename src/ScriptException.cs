/*
 * Builds and raises the compiler's diagnostics. Each ErrorCode indexes a message format in
 * messages, which is filled with the caller's arguments. ThrowCode wraps that text in one outer
 * format, and ThrowAtSource wraps it in another that also receives a token's file path, line and
 * column. Both go through Throw, which hands the exception to ErrorReporter before throwing it, so
 * calls to them never return normally.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

/// <summary>
/// Serializable exceptions need the protected serialization constructor below so that
/// deserialization can rebuild them.
/// </summary>
[Serializable]
sealed class ScriptException : Exception
{
   protected ScriptException(SerializationInfo info, StreamingContext context)
      : base(info, context)
   {
   }

   protected ScriptException()
   {
   }

   /// <summary>
   /// Takes the final, already formatted text; Throw creates its instances through this
   /// constructor.
   /// </summary>
   public ScriptException(string message)
      : base(message)
   {
   }

   /// <summary>
   /// 66 format strings, loaded once when the type is initialized; position i holds the message of
   /// the ErrorCode whose value is i, so a new code needs its string inserted at the matching
   /// position.
   /// </summary>
   private static string[] messages = new string[]
   {
      ResourceStrings.GetString(-1851418138), ResourceStrings.GetString(-1851418238), ResourceStrings.GetString(-1851418195), ResourceStrings.GetString(-1851419060),
      ResourceStrings.GetString(-1851419079), ResourceStrings.GetString(-1851418940), ResourceStrings.GetString(-1851418982), ResourceStrings.GetString(-1851418954),
      ResourceStrings.GetString(-1851418785), ResourceStrings.GetString(-1851418812), ResourceStrings.GetString(-1851418858), ResourceStrings.GetString(-1851418842),
      ResourceStrings.GetString(-1851418684), ResourceStrings.GetString(-1851418726), ResourceStrings.GetString(-1851418715), ResourceStrings.GetString(-1851419570),
      ResourceStrings.GetString(-1851419549), ResourceStrings.GetString(-1851419648), ResourceStrings.GetString(-1851419614), ResourceStrings.GetString(-1851419404),
      ResourceStrings.GetString(-1851419508), ResourceStrings.GetString(-1851419487), ResourceStrings.GetString(-1851419313), ResourceStrings.GetString(-1851419361),
      ResourceStrings.GetString(-1851419355), ResourceStrings.GetString(-1851419158), ResourceStrings.GetString(-1851419260), ResourceStrings.GetString(-1851420065),
      ResourceStrings.GetString(-1851420038), ResourceStrings.GetString(-1851420130), ResourceStrings.GetString(-1851420120), ResourceStrings.GetString(-1851419910),
      ResourceStrings.GetString(-1851420019), ResourceStrings.GetString(-1851419990), ResourceStrings.GetString(-1851419837), ResourceStrings.GetString(-1851419880),
      ResourceStrings.GetString(-1851419845), ResourceStrings.GetString(-1851419689), ResourceStrings.GetString(-1851419663), ResourceStrings.GetString(-1851419765),
      ResourceStrings.GetString(-1851419734), ResourceStrings.GetString(-1851420594), ResourceStrings.GetString(-1851420570), ResourceStrings.GetString(-1851420623),
      ResourceStrings.GetString(-1851420638), ResourceStrings.GetString(-1851420435), ResourceStrings.GetString(-1851420482), ResourceStrings.GetString(-1851420341),
      ResourceStrings.GetString(-1851420317), ResourceStrings.GetString(-1851420413), ResourceStrings.GetString(-1851420194), ResourceStrings.GetString(-1851420171),
      ResourceStrings.GetString(-1851420230), ResourceStrings.GetString(-1851420250), ResourceStrings.GetString(-1851421109), ResourceStrings.GetString(-1851421154),
      ResourceStrings.GetString(-1851421137), ResourceStrings.GetString(-1851420982), ResourceStrings.GetString(-1851420939), ResourceStrings.GetString(-1851421045),
      ResourceStrings.GetString(-1851421004), ResourceStrings.GetString(-1851420842), ResourceStrings.GetString(-1851420813), ResourceStrings.GetString(-1851420902),
      ResourceStrings.GetString(-1851420873), ResourceStrings.GetString(-1851420712)
   };

   /// <summary>
   /// Same as ThrowAtSource, but without a source position.
   /// </summary>
   public static void ThrowCode(ErrorCode code, params string[] args)
   {
      // The code's message is formatted with args first, and the result becomes the only argument
      // of the outer format; string.Format raises FormatException if a message refers to more
      // arguments than args holds.
      Throw(string.Format(ResourceStrings.GetString(-1851420678), string.Format(GetMessage(code), args)));
   }

   public static void ThrowAtSource(SourceToken source, ErrorCode code, params string[] args)
   {
      // The format arguments are, in order, the message, the token's file path, its line and its
      // column, so the outer format string can refer to them as 0 to 3.
      Throw(string.Format(ResourceStrings.GetString(-1851420681), new object[]
      {
         string.Format(GetMessage(code), args),
         source.GetSource().GetFile().GetPath(),
         source.GetSource().GetLine(),
         source.GetColumn()
      }));
   }

   private static void Throw(string message)
   {
      ScriptException exception = new ScriptException(message);
      // Reporting comes before the throw, so the error is recorded even if a caller catches the
      // exception.
      ErrorReporter.ReportError(exception);
      throw exception;
   }

   private static string GetMessage(ErrorCode code)
   {
      // Plain array indexing; every ErrorCode value lies in range because the enum and the array
      // have 66 entries each.
      return messages[(int)code];
   }

   /// <summary>
   /// One value per entry of messages, in alphabetical order of the member names.
   /// </summary>
   public enum ErrorCode
   {
      Arg_ExpectedIdentifier,
      Arg_ExpectedToken1,
      Arg_ExpectedValue,
      CannotOpenFile,
      CaseAfterDefault,
      CaseExpected,
      ConstantExpected,
      Declare_ArraySizeRequired1,
      Declare_ConstantArraySize,
      Declare_ExpectedAssignment,
      Declare_ExpectedConstant,
      Declare_IdentifyExists1,
      Declare_InvalidArraySize,
      Declare_InvalidItem,
      Declare_LocalOutsideRoutine,
      Declare_RecursiveType,
      Declare_SingleArgumentRequired,
      Declare_StaticNotAllowed,
      Declare_TooManyArguments,
      DivisionByZero,
      DuplicateBinding,
      DuplicateCase,
      DuplicateConst,
      DuplicateDefault,
      DuplicateFunction,
      DuplicateOption,
      DuplicateParameter,
      DuplicateStatic,
      ExpressionHasNoEffect,
      IndexCountMismatch,
      IndexOutOfRange,
      InlineDependency,
      InvalidAddressOf,
      InvalidDependency,
      InvalidExpression,
      InvalidFileName,
      InvalidForStatement,
      InvalidIndex,
      InvalidOperand,
      InvalidOption,
      InvalidToken1,
      KeywordExpected,
      LiteralInitializer,
      MissingArguments,
      MissingInputFile,
      MissingOperand,
      ModifierNotAllowed,
      MultipleEntryLabels,
      MultipleInputFiles,
      NotAFunction,
      NotAnArray,
      NotEntryLabel,
      NotInLoop,
      ParameterTypeExpected,
      ReturnValueExpected,
      SymbolNotAccessible,
      UnableToWriteFile,
      UnbalancedParentheses,
      UndefinedGroup,
      UndefinedSymbol,
      UnexpectedDirective,
      UnexpectedReturnValue,
      UnexpectedToken,
      UnknownOperator,
      UnresolvedDependency,
      ValueOutOfRange
   }
}
