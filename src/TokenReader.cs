/*
 * Turns a source's code into typed tokens and walks them with a single index, giving the parser
 * cursor moves, required-token checks and readers that cut the stream into bracket-balanced spans,
 * comma-separated parts or line-ended runs. Higher-level readers build on these to parse routine
 * declarations, constant patterns, data members and members of group types, and register each
 * result in the given scope. Many readers wrap a sub-array in a new TokenReader, so nested parts
 * get their own index and their own EOF token. For locals of a routine, member readers also return
 * generated lines that place each member below the routine's frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class TokenReader
{
	/// <summary>
	/// Every reader advances this array through index; after MergeDuplicates it holds only
	/// non-comment tokens.
	/// </summary>
	private SourceToken[] tokens;
	/// <summary>
	/// Sentinel returned once reading runs past the end; it stays null when the reader was built
	/// with no tokens.
	/// </summary>
	private SourceToken EOF;
	private int index;

	public TokenReader(SourceToken[] tokens)
	{
		this.tokens = tokens;
		this.GenerateEOF();
	}

	/// <summary>
	/// Raw tokenizing must finish before GenerateEOF, which reads the last token produced.
	/// </summary>
	public TokenReader(Source source)
	{
		this.RawTokenize(source);
		this.GenerateEOF();
	}

	public SourceToken[] Tokens()
	{
		return this.tokens;
	}

	public bool AtEnd()
	{
		return this.index == this.tokens.Length;
	}

	public SourceToken Current()
	{
		// Past the end, Current yields the EOF sentinel instead of throwing, so checks like
		// Is(kind) simply fail there.
		return this.AtEnd() ? this.EOF : this.tokens[this.index];
	}

	public SourceToken Previous()
	{
		// Null at the start, so callers using it for error positions get no token before any read.
		return this.index != 0 ? this.tokens[this.index - 1] : null;
	}

	public SourceToken PeekAhead(int count)
	{
		int newIndex = this.index + count;
		// Only the upper bound is checked; count is expected to be zero or more.
		return newIndex >= this.tokens.Length ? this.EOF : this.tokens[newIndex];
	}

	public void Skip(int count)
	{
		int newIndex = this.index + count;
		// A count that lands past the end leaves the index on the last token, e.g. five tokens,
		// index 4, Skip(3) gives 7, which is over 5, so the index becomes 4.
		this.index = newIndex <= this.tokens.Length ? newIndex : this.tokens.Length - 1;
	}

	public void ExpectKind(Markers.TokenKind kind)
	{
		var current = this.Current();
		if (!current.Is(kind))
			ScriptException.ThrowAtSource(current, ScriptException.ErrorCode.Arg_ExpectedToken1, Markers.GetText(kind));

		// The checked token is consumed only when it matches; a mismatch throws before the index
		// moves.
		this.index++;
	}

	public void ExpectEnd()
	{
		if (!this.AtEnd())
		{
			var token = this.tokens[this.index];
			ScriptException.ThrowAtSource(token, ScriptException.ErrorCode.InvalidToken1, this.tokens[this.index].GetText());
		}
	}

	public SourceToken TakeMatching(Scope scope)
	{
		// The current token must be an identifier; at the end the error points at the EOF
		// sentinel.
		if (this.AtEnd() || this.tokens[this.index].GetFlag() != SourceToken.TokenFlag.Identifier)
			ScriptException.ThrowAtSource(this.Current(), ScriptException.ErrorCode.Arg_ExpectedIdentifier);

		var token = this.tokens[this.index];

		// A null scope skips the duplicate check, which ReadTypeDecl uses for routine names.
		if (scope != null && scope.FindEntry(token.GetText(), null) != null)
			ScriptException.ThrowAtSource(token, ScriptException.ErrorCode.Declare_IdentifyExists1, token.GetText());

		this.index++;
		return token;
	}

	public SourceToken[] ReadRest()
	{
		var list = new List<SourceToken>();
		while (!this.AtEnd())
			list.Add(this.tokens[this.index++]);

		// At least one token must remain; an empty rest is an error reported at EOF.
		if (!Helpers.HasAny(list))
			ScriptException.ThrowAtSource(this.Current(), ScriptException.ErrorCode.Arg_ExpectedValue);

		return list.ToArray();
	}

	public string ReadRemainingText()
	{
		SourceToken[] rest = this.ReadRest();
		// Returns the raw code from the first remaining token's column to the end of the source
		// text, e.g. column 5 gives Substring(4), keeping the original spacing.
		return rest.First().GetSource().GetCode().Substring(rest.First().GetColumn() - 1);
	}

	public SourceToken[] ReadUntilSeparator()
	{
		var list = new List<SourceToken>();

		while (!this.AtEnd() && !this.tokens[this.index].IsLineEnd())
			list.Add(this.tokens[this.index++]);

		// The line-end token itself is taken into the result and consumed, so the next read starts
		// on the following line.
		if (!this.AtEnd())
			list.Add(this.tokens[this.index++]);

		return list.ToArray();
	}

	public string ReadSpanText()
	{
		SourceToken[] span = this.ReadUntilSeparator();
		SourceToken first = span.First();
		SourceToken last = span.Last();
		// Length runs from the first token to the end of the last one: first at column 3, last at
		// column 10 with text "xy", gives 10 + 2 - 3 = 9 characters starting at index 2.
		return first.GetSource().GetCode().Substring(first.GetColumn() - 1, last.GetColumn() + last.GetText().Length - first.GetColumn());
	}

	/// <summary>
	/// opened tells whether the opening token was already consumed; when false it is skipped first.
	/// Nested copies of the pair raise depth, so only the unmatched closing kind ends the read and
	/// is consumed, not returned.
	/// </summary>
	public SourceToken[] ReadUntilKind(Markers.TokenKind kind, bool opened, bool acceptEmpty)
	{
		Markers.TokenKind pair = Markers.GetPair(kind);
		var list = new List<SourceToken>();
		if (!opened)
			this.Skip(1);

		int depth = 0;
		// Example with kind CloseBrace after an opening brace: a { b } c } yields a { b } c,
		// because the inner } only brings depth back to 0.
		while (!this.AtEnd() && (!this.tokens[this.index].Is(kind) || depth > 0))
		{
			if (pair != Markers.TokenKind.None)
			{
				if (this.tokens[this.index].Is(pair))
					depth++;
				else if (this.tokens[this.index].Is(kind))
					depth--;
			}

			list.Add(this.tokens[this.index++]);
		}

		// Running out before the closing kind means it was never found.
		if (this.AtEnd())
			ScriptException.ThrowAtSource(this.Current(), ScriptException.ErrorCode.Arg_ExpectedToken1, Markers.GetText(kind));

		if (!acceptEmpty && !Helpers.HasAny(list))
			ScriptException.ThrowAtSource(this.tokens[this.index], ScriptException.ErrorCode.Arg_ExpectedValue);

		this.index++;
		return list.ToArray();
	}

	public SourceToken[][] ReadBlocks(bool expectEnd)
	{
		var list = new List<SourceToken[]>();
		// Reads every consecutive [ ... ] block; each block's tokens exclude the brackets.
		while (this.Current().Is(Markers.TokenKind.SquareOpen))
			list.Add(this.ReadUntilKind(Markers.TokenKind.SquareClose, false, false));

		if (expectEnd)
			this.ExpectEnd();

		// No blocks gives null rather than an empty array, which ReadBindings checks for.
		if (!Helpers.HasAny(list))
			return null;

		return list.ToArray();
	}

	public SourceToken[][] ReadGroups()
	{
		this.ExpectKind(Markers.TokenKind.OpenParen);
		// The parenthesised tokens get their own reader, so splitting at commas cannot run past
		// the closing parenthesis. Empty parentheses give zero groups, while an empty part between
		// commas is an error.
		return new TokenReader(this.ReadUntilKind(Markers.TokenKind.CloseParen, true, true)).ReadNested(Markers.TokenKind.Comma, false);
	}

	public Expression[] ReadMembers(Operand.OperandKind kind, Scope scope, Node target)
	{
		this.ExpectKind(Markers.TokenKind.OpenBrace);
		var items = new List<Expression>();
		// Items are comma-separated inside the braces, and the braces must contain at least one
		// token.
		foreach (SourceToken[] part in new TokenReader(this.ReadUntilKind(Markers.TokenKind.CloseBrace, true, false)).ReadNested(Markers.TokenKind.Comma, false))
		{
			var item = new Expression(part, scope, target);
			// Byte array items must be byte values; any other value is rejected.
			if (kind == Operand.OperandKind.ByteArray && !item.IsByte())
				ScriptException.ThrowAtSource(item.GetTokens().First(), ScriptException.ErrorCode.Declare_InvalidItem);

			items.Add(item);
		}

		// Nothing may follow the closing brace.
		this.ExpectEnd();
		return items.ToArray();
	}

	public Expression ReadBinding(Scope scope, Node target)
	{
		var value = new Expression(this.ReadRest(), scope, target);
		// The bound value must be text; any other expression is rejected as a non-constant.
		if (!value.IsText())
			ScriptException.ThrowAtSource(value.GetTokens().First(), ScriptException.ErrorCode.Declare_ExpectedConstant);

		return value;
	}

	public string[] ReadStrings()
	{
		// Either a braced block of lines or the rest of the current line is read; each line then
		// becomes one string through ReadSpanText.
		var reader = new TokenReader(this.Current().Is(Markers.TokenKind.OpenBrace) ?
		                             this.ReadUntilKind(Markers.TokenKind.CloseBrace, false, true) :
		                             this.ReadUntilSeparator());

		var list = new List<string>();
		while (!reader.AtEnd())
			list.Add(reader.ReadSpanText());

		if (!Helpers.HasAny(list))
			ScriptException.ThrowAtSource(this.Current(), ScriptException.ErrorCode.Arg_ExpectedValue);

		return list.ToArray();
	}

	/// <summary>
	/// Splits the remaining tokens at separators that sit outside any (), [] or {} nesting. Example
	/// with Comma: f(a,b),c gives [f(a,b)] and [c]. Input already at its end gives an empty array.
	/// </summary>
	public SourceToken[][] ReadNested(Markers.TokenKind separator, bool acceptEmpty)
	{
		var finalTokenList = new List<SourceToken[]>();
		var tokenList = new List<SourceToken>();
		var bracketStack = new Stack<Markers.TokenKind>();

		bool stop = this.AtEnd();
		while (!stop)
		{
			var token = this.AtEnd() ? null : this.tokens[this.index];
			// Only symbol tokens open a bracket level; the opener is kept inside the current part.
			if (!this.AtEnd() && token.Is(SourceToken.TokenFlag.Symbol) && token.Is(Markers.TokenKind.OpenParen, Markers.TokenKind.SquareOpen, Markers.TokenKind.OpenBrace))
			{
				bracketStack.Push(token.GetKind());
				tokenList.Add(token);
				this.index++;
				continue;
			}

			// A closing token ends a level only if it is the partner of the innermost open
			// bracket; any other closer is treated as plain content.
			if (!this.AtEnd() && bracketStack.Any() && token.Is(SourceToken.TokenFlag.Symbol) && token.GetKind() == Markers.GetPair(bracketStack.Peek()))
			{
				bracketStack.Pop();
				tokenList.Add(token);
				this.index++;
			}
			else if (this.AtEnd() || !bracketStack.Any() && token.Is(SourceToken.TokenFlag.Symbol) && token.GetKind() == separator)
			{
				// A trailing separator, as in a, leaves an empty last part that is rejected unless
				// acceptEmpty, with the error placed at EOF.
				if (!acceptEmpty && !Helpers.HasAny(tokenList))
					ScriptException.ThrowAtSource(this.AtEnd() ? this.EOF : token, ScriptException.ErrorCode.Arg_ExpectedValue);

				finalTokenList.Add(tokenList.ToArray());
				// The end of the input closes the last part as if it were a separator.
				if (this.AtEnd())
				{
					stop = true;
				}
				else
				{
					tokenList.Clear();
					this.index++;
				}
			}
			else
			{
				tokenList.Add(token);
				this.index++;
			}
		}

		return finalTokenList.ToArray();
	}

	/// <summary>
	/// Drops comment tokens; a comment's line-end flag is copied onto the preceding kept token of
	/// the same source, so line splitting still sees that line's end.
	/// </summary>
	public void MergeDuplicates()
	{
		var list = new List<SourceToken>();
		SourceToken previous = null;
		foreach (SourceToken token in this.tokens)
		{
			if (token.GetFlag() == SourceToken.TokenFlag.Comment)
			{
				if (previous != null && ReferenceEquals(previous.GetSource(), token.GetSource()))
					previous.SetLineEnd(token.IsLineEnd());
			}
			else
			{
				list.Add(token);
				previous = token;
			}
		}

		this.tokens = list.ToArray();
	}

	/// <summary>
	/// The leading keyword is skipped first, then static is refused. Each comma part must be name =
	/// value, with the name not yet in the scope.
	/// </summary>
	public void RegisterTargets(Scope scope, bool isStatic, bool isPublic, bool isReadOnly, Node target)
	{
		this.Skip(1);
		if (isStatic)
			ScriptException.ThrowAtSource(this.Current(), ScriptException.ErrorCode.Declare_StaticNotAllowed);

		foreach (SourceToken[] part in new TokenReader(this.ReadUntilKind(Markers.TokenKind.Semicolon, true, false)).ReadNested(Markers.TokenKind.Comma, false))
		{
			// A ScriptException from one part is caught here, so the remaining parts are still
			// read.
			try
			{
				var reader = new TokenReader(part);
				SourceToken name = reader.TakeMatching(scope);
				reader.ExpectKind(Markers.TokenKind.Assign);
				var value = new Expression(reader.ReadRest(), scope, target);
				scope.Add(new PatternNode(name, true, isPublic, isReadOnly, value));
			}
			catch (ScriptException)
			{
			}
		}
	}

	/// <summary>
	/// Parses the category keyword, a name, and a parameter list, then either an asm form or a
	/// braced body.
	/// </summary>
	public void ReadTypeDecl(Scope scope, bool isStatic, bool isPublic, GroupNode group)
	{
		SourceUnit.DeclKind kind = SourceUnit.ParseCategory(this.Current().GetText());
		this.Skip(1);
		// The name is taken without a scope check.
		SourceToken name = this.TakeMatching(null);
		SourceUnit unit;
		SourceToken[][] parameters = this.ReadGroups();

		if (this.Current().Is(KeywordTable.Keyword.Asm))
		{
			this.Skip(1);
			bool register = this.Current().Is(KeywordTable.Keyword.Register);
			bool stack = this.Current().Is(KeywordTable.Keyword.Stack);
			// A non-static routine counts one extra argument besides its parameters, e.g.
			// non-static with no parameters gives 1, which passes the register check.
			int count = parameters.Length + (isStatic ? 0 : 1);

			if (register && count != 1)
				ScriptException.ThrowAtSource(this.Current(), ScriptException.ErrorCode.Declare_SingleArgumentRequired);

			if (stack && count > 1)
				ScriptException.ThrowAtSource(this.Current(), ScriptException.ErrorCode.Declare_TooManyArguments);

			// The register or stack keyword is consumed only after the checks above, so errors
			// point at it.
			if (register || stack)
				this.Skip(1);

			// An optional parenthesised group list may come before the assembly lines.
			SourceToken[][] groups = this.Current().Is(Markers.TokenKind.OpenParen) ? this.ReadGroups() : new SourceToken[0][];
			string[] lines = this.ReadStrings();
			unit = new SourceUnit(name, isStatic, isPublic, kind, parameters, register, stack, groups, lines, null, scope, group);
		}
		else
		{
			this.ExpectKind(Markers.TokenKind.OpenBrace);
			SourceToken[] body = this.ReadUntilKind(Markers.TokenKind.CloseBrace, true, true);
			unit = new SourceUnit(name, isStatic, isPublic, kind, parameters, false, false, null, null, body, scope, group);
		}

		// Empty templates go to the group as items, not into the scope.
		if (unit.IsEmptyTemplate())
		{
			group.AddItem(unit, name);
			return;
		}

		scope.Add(unit);
	}

	/// <summary>
	/// Each comma part declares a member: name alone, name = value, name[] = items or text, or
	/// name[sizes]. For locals of a routine with a value, lines that store the value are returned.
	/// </summary>
	public string[] ReadDeclaredMembers(Scope scope, bool isStatic, bool isPublic, bool isReadOnly, Operand.OperandKind kind, Operand.OperandKind arrayKind, Node target)
	{
		var writer = new IndentedWriter();
		foreach (SourceToken[] part in new TokenReader(this.ReadUntilKind(Markers.TokenKind.Semicolon, false, false)).ReadNested(Markers.TokenKind.Comma, false))
		{
			try
			{
				var reader = new TokenReader(part);
				// Each part gets its own reader, so name lookups and errors stay inside that part.
				SourceToken name = reader.TakeMatching(scope);
				// Static members get no offset. Others are placed after what exists so far: the
				// group's total size, or the routine's size.
				ByteValue offset = isStatic ? null : new ByteValue(target is GroupNode ? scope.GetTotalSize() : ((SourceUnit)target).GetSize());

				if (reader.AtEnd())
				{
					scope.Add(new ArrayValue(name, isStatic, isPublic, isReadOnly, new Operand(kind, null), null, null, null, null, offset));
				}
				else if (reader.Current().Is(Markers.TokenKind.Assign))
				{
					reader.Skip(1);
					var operand = new Operand(kind, null);
					if (isStatic)
					{
						var value = new Expression(reader.ReadRest(), scope, target);
						scope.Add(new ArrayValue(name, true, isPublic, isReadOnly, operand, value, null, null, null, offset));
					}
					else
					{
						// A non-static initialised member must belong to a routine, because its
						// value is emitted as code there.
						if (!(target is SourceUnit))
							ScriptException.ThrowAtSource(reader.Current(), ScriptException.ErrorCode.Declare_LocalOutsideRoutine);

						var tree = new ExpressionTree(reader.ReadRest(), scope, (SourceUnit)target, false);
						scope.Add(new ArrayValue(name, false, isPublic, isReadOnly, operand, null, null, null, null, offset));
						writer.AppendLines(new[]
						{
							IndentedWriter.FormatLine(ResourceStrings.GetString(-1851409052), name.GetText()),
							string.Format(ResourceStrings.GetString(-1851409145),
							              new string('*', operand.GetWidth()),
							              new PartList(new[] { PartList.FromIndex(-offset.GetValue() - operand.GetWidth()) }).Render(),
							              tree.GetRoot().ToCodeText())
						});
					}
				}
				else if (reader.Current().Is(Markers.TokenKind.SquareOpen))
				{
					// [] with no size requires static and an initialiser, since the size comes
					// from the items.
					if (reader.PeekAhead(1).Is(Markers.TokenKind.SquareClose))
					{
						if (!isStatic)
							ScriptException.ThrowAtSource(reader.Previous(), ScriptException.ErrorCode.Declare_ArraySizeRequired1, reader.Previous().GetText());

						reader.Skip(2);
						reader.ExpectKind(Markers.TokenKind.Assign);

						// Byte arrays also accept a text value in place of braced items.
						if (arrayKind == Operand.OperandKind.ByteArray)
						{
							if (reader.Current().Is(Markers.TokenKind.OpenBrace))
							{
								Expression[] items = reader.ReadMembers(arrayKind, scope, target);
								scope.Add(new ArrayValue(name, isStatic, isPublic, isReadOnly, new Operand(arrayKind, null), null, null, items, null, offset));
							}
							else
							{
								Expression text = reader.ReadBinding(scope, target);
								scope.Add(new ArrayValue(name, isStatic, isPublic, isReadOnly, new Operand(arrayKind, null), null, null, null, text, offset));
							}
						}
						else
						{
							Expression[] items = reader.ReadMembers(arrayKind, scope, target);
							scope.Add(new ArrayValue(name, isStatic, isPublic, isReadOnly, new Operand(arrayKind, null), null, null, items, null, offset));
						}
					}
					else
					{
						// Sizes in brackets become length expressions, checked by ReadBindings.
						Expression[] lengths = reader.ReadBindings(scope, target);
						scope.Add(new ArrayValue(name, isStatic, isPublic, isReadOnly, new Operand(arrayKind, null), null, lengths, null, null, offset));
					}
				}
				else
				{
					ScriptException.ThrowAtSource(reader.Current(), ScriptException.ErrorCode.Declare_ExpectedAssignment);
				}
			}
			catch (ScriptException)
			{
			}
		}

		return writer.GetLines();
	}

	/// <summary>
	/// The current token names the group type being used; a group cannot contain a member of its
	/// own type. Each part declares either a reference or a reference array to that group.
	/// </summary>
	public string[] ReadMemberUses(Scope scope, bool isStatic, bool isPublic, bool isReadOnly, GroupNode owner, Node target)
	{
		var collector = new LineCollector();
		collector.Lines = new IndentedWriter();

		GroupNode group = scope.ResolveHandle(this.Current());
		if (group == owner)
			ScriptException.ThrowAtSource(this.Current(), ScriptException.ErrorCode.Declare_RecursiveType);

		foreach (SourceToken[] part in new TokenReader(this.ReadUntilKind(Markers.TokenKind.Semicolon, false, false)).ReadNested(Markers.TokenKind.Comma, false))
		{
			try
			{
				var reader = new TokenReader(part);
				SourceToken name = reader.TakeMatching(scope);
				ByteValue offset = isStatic ? null : new ByteValue(target is GroupNode ? scope.GetTotalSize() : ((SourceUnit)target).GetSize());

				if (reader.AtEnd())
				{
					var memberWriter = new MemberItemWriter();
					memberWriter.Collector = collector;
					memberWriter.Member = new ArrayValue(name, isStatic, isPublic, isReadOnly, new Operand(Operand.OperandKind.Reference, group), null, null, null, null, offset);
					scope.Add(memberWriter.Member);

					// Item lines are written only for non-static locals of a routine when the
					// group has items.
					if (target is SourceUnit && !isStatic && Helpers.HasAny(group.GetItems()))
					{
						collector.Lines.AppendLines(new[]
						{
							IndentedWriter.FormatLine(ResourceStrings.GetString(-1851409109), memberWriter.Member.GetName())
						});
						Array.ForEach(group.GetItems(), memberWriter.WriteItem);
					}
				}
				else if (reader.Current().Is(Markers.TokenKind.SquareOpen))
				{
					Expression[] lengths = reader.ReadBindings(scope, target);
					var array = new ArrayValue(name, isStatic, isPublic, isReadOnly, new Operand(Operand.OperandKind.ReferenceArray, group), null, lengths, null, null, offset);
					scope.Add(array);

					if (target is SourceUnit && !isStatic && Helpers.HasAny(group.GetItems()))
					{
						collector.Lines.AppendLines(new[]
						{
							IndentedWriter.FormatLine(ResourceStrings.GetString(-1851408949), array.GetName()),
							string.Format(ResourceStrings.GetString(-1851408921),
							              new PartList(new[] { PartList.FromIndex(-array.GetLocation().GetValue() - array.GetSize()) }).Render()),
							string.Format(ResourceStrings.GetString(-1851409827), array.GetLengths().Aggregate((left, right) => left * right)),
							ResourceStrings.GetString(-1851401743)
						});
						Array.ForEach(group.GetItems(), collector.WriteArrayItem);
						collector.Lines.AppendRawLines(new[]
						{
							string.Format(ResourceStrings.GetString(-1851409896), group.GetSize()),
							ResourceStrings.GetString(-1851401751)
						});
					}
				}
				else
				{
					ScriptException.ThrowAtSource(reader.Current(), ScriptException.ErrorCode.Declare_ExpectedAssignment);
				}
			}
			catch (ScriptException)
			{
			}
		}

		// After all parts, the target is recorded under the group, and a routine target with
		// non-static members is passed to NotifyItems.
		group.AddChild(target);
		if (target is SourceUnit && !isStatic)
			group.NotifyItems(target);

		return collector.Lines.GetLines();
	}

	/// <summary>
	/// The token before the first [ is kept as the position for size errors.
	/// </summary>
	public Expression[] ReadBindings(Scope scope, Node target)
	{
		var context = new ResolveContext();
		context.Scope = scope;
		context.Target = target;

		SourceToken previous = this.Previous();
		// Nothing may follow the size blocks.
		SourceToken[][] blocks = this.ReadBlocks(true);
		if (blocks == null)
			return null;

		Expression[] lengths = Array.ConvertAll(blocks, new Converter<SourceToken[], Expression>(context.ToExpression));

		// Numeric sizes below 1 are rejected, and so is any size that is text. Errors point
		// at the token before the first [.
		if (lengths.Any(length => length.IsNumber() && length.GetNumber().GetValue() < 1))
			ScriptException.ThrowAtSource(previous, ScriptException.ErrorCode.Declare_InvalidArraySize);

		if (lengths.Any(length => length.IsText()))
			ScriptException.ThrowAtSource(previous, ScriptException.ErrorCode.Declare_ConstantArraySize);

		return lengths;
	}

	private void RawTokenize(Source source)
	{
		var list = new List<SourceToken>();
		var scanner = new TextLine(source.GetCode());
		int position = 0;

		// Scans glyph by glyph; each pass skips blanks and then reads exactly one token.
		while (position < scanner.GetCount())
		{
			while (position < scanner.GetCount() && scanner.GetGlyph(position).IsBlank())
				position++;

			if (position >= scanner.GetCount())
				break;

			SourceToken.TokenFlag flag;
			string text = string.Empty;
			// Token starts are 1-based, which is why every Substring elsewhere subtracts 1 from
			// GetColumn().
			int start = position + 1;

			if (scanner.GetGlyph(position).IsOperatorChar())
			{
				// Operator characters are joined only while the growing text still matches an
				// opcode mnemonic or equals the resource string checked here.
				while (position < scanner.GetCount() && scanner.GetGlyph(position).IsOperatorChar() &&
				       (OpcodeTable.FindMnemonic(text + (string)scanner.GetGlyph(position)) != OpcodeTable.OpCode.None ||
				        text + (string)scanner.GetGlyph(position) == ResourceStrings.GetString(-1851400139)))
				{
					text += (string)scanner.GetGlyph(position++);
				}

				// When the text equals that resource string, the rest of the code is taken into
				// one token and flagged as a comment.
				if (text == ResourceStrings.GetString(-1851400139))
				{
					while (position < scanner.GetCount())
						text += (string)scanner.GetGlyph(position++);

					flag = SourceToken.TokenFlag.Comment;
				}
				else
				{
					flag = SourceToken.TokenFlag.Operator;
				}
			}
			else if (scanner.GetGlyph(position).IsLetter())
			{
				while (position < scanner.GetCount() && scanner.GetGlyph(position).IsIdentifierChar())
					text += (string)scanner.GetGlyph(position++);

				flag = KeywordTable.ContainsKeyword(text) ? SourceToken.TokenFlag.Keyword : SourceToken.TokenFlag.Identifier;
			}
			else if (scanner.GetGlyph(position).IsDigit())
			{
				while (position < scanner.GetCount() && scanner.GetGlyph(position).IsDigit())
					text += (string)scanner.GetGlyph(position++);

				// A run of digits becomes a number only if ByteValue accepts it; otherwise the
				// token is Invalid.
				flag = ByteValue.IsValid(text) ? SourceToken.TokenFlag.Number : SourceToken.TokenFlag.Invalid;
			}
			else if ((char)scanner.GetGlyph(position) == '#')
			{
				text += (string)scanner.GetGlyph(position++);
				while (position < scanner.GetCount() && scanner.GetGlyph(position).IsHexDigit())
					text += (string)scanner.GetGlyph(position++);

				// A lone # is a symbol; # followed by hex digits is a number when ByteValue
				// accepts it.
				flag = text.Length == 1 ? SourceToken.TokenFlag.Symbol : ByteValue.IsValid(text) ? SourceToken.TokenFlag.Number : SourceToken.TokenFlag.Invalid;
			}
			else if ((char)scanner.GetGlyph(position) == '\'' || (char)scanner.GetGlyph(position) == '"')
			{
				char quote = scanner.GetGlyph(position);
				text += (string)scanner.GetGlyph(position++);
				bool escaped = false;

				// Characters are read until the matching quote that is not escaped; the backslash
				// itself is dropped.
				while (position < scanner.GetCount() && ((char)scanner.GetGlyph(position) != quote || escaped))
				{
					if (escaped)
					{
						if (char.ToUpperInvariant(scanner.GetGlyph(position)) == 'X')
						{
							char marker = scanner.GetGlyph(position);
							position++;
							string hex = string.Empty;
							while (position < scanner.GetCount() && new CharInfo(scanner.GetGlyph(position)).IsHexDigit() && hex.Length < 2)
								hex += (string)scanner.GetGlyph(position++);

							// Up to two hex digits follow the marker and become one character;
							// with no digits, the marker is kept as written.
							text += hex.Length == 0 ? marker : (char)new ByteValue("#" + hex).GetValue();
						}
						else
						{
							// Other escapes are looked up by position in one resource string and
							// replaced by the character at the same position in another; unknown
							// ones keep the character.
							int escapeIndex = ResourceStrings.GetString(-1851400148).IndexOf((char)scanner.GetGlyph(position));
							text += escapeIndex == -1 ? (char)scanner.GetGlyph(position) : ResourceStrings.GetString(-1851399972)[escapeIndex];
							position++;
						}

						escaped = false;
					}
					else
					{
						if ((char)scanner.GetGlyph(position) == '\\')
							escaped = true;
						else
							text += (string)scanner.GetGlyph(position);

						position++;
					}
				}

				// The closing quote is appended only if the code had one left.
				if (position < scanner.GetCount())
					text += (string)scanner.GetGlyph(position++);

				if (quote == '\'')
				{
					// A single-quoted token of exactly three characters becomes a number: the
					// character after the opening quote is turned into its code as decimal text,
					// e.g. code 65 gives "65".
					if (text.EndsWith(ResourceStrings.GetString(-1851399988)) && text.Length == 3)
					{
						int code = text[1];
						text = code.ToString();
						flag = SourceToken.TokenFlag.Number;
					}
					else
					{
						flag = SourceToken.TokenFlag.Invalid;
					}
				}
				else
				{
					flag = text.EndsWith(ResourceStrings.GetString(-1851400653)) && text.Length >= 2 ? SourceToken.TokenFlag.String : SourceToken.TokenFlag.Invalid;
				}
			}
			else
			{
				// Any other glyph becomes a one-glyph symbol.
				text = scanner.GetGlyph(position++);
				flag = SourceToken.TokenFlag.Symbol;
			}

			list.Add(new SourceToken(source, start, text, flag));
		}

		if (Helpers.HasAny(list))
			list.Last().SetLineEnd(true);

		this.tokens = list.ToArray();
	}

	private void GenerateEOF()
	{
		if (this.tokens.Length > 0)
		{
			var last = this.tokens.Last();
			// EOF sits just after the last token, e.g. column 10 with text "ab" gives column 12,
			// so errors at the end point past the final text.
			this.EOF = new SourceToken(last.GetSource(), last.GetColumn() + last.GetText().Length, string.Empty, SourceToken.TokenFlag.End);
		}
	}

	/// <summary>
	/// Holds the writer that member readers append to; WriteArrayItem serves as a callback for
	/// Array.ForEach.
	/// </summary>
	private sealed class LineCollector
	{
		public IndentedWriter Lines;

		/// <summary>
		/// Inside the loop over the array's elements, the item is called on the current element
		/// that the loop lines before it set up, so the call names no address of its own.
		/// </summary>
		public void WriteArrayItem(SourceUnit item)
		{
			this.Lines.AppendRawLines(new[]
			{
				string.Format(ResourceStrings.GetString(-1851423015), string.Format(ResourceStrings.GetString(-1851421583), item.GetKey(), string.Empty))
			});
		}
	}

	/// <summary>
	/// Pairs the shared collector with the member being declared, so WriteItem can be passed to
	/// Array.ForEach.
	/// </summary>
	private sealed class MemberItemWriter
	{
		public LineCollector Collector;
		public ArrayValue Member;

		/// <summary>
		/// The item is called on the member, whose address is placed like an array's, below the
		/// routine's frame.
		/// </summary>
		public void WriteItem(SourceUnit item)
		{
			this.Collector.Lines.AppendRawLines(new[]
			{
				string.Format(ResourceStrings.GetString(-1851423015), string.Format(ResourceStrings.GetString(-1851421583), item.GetKey(),
				              new PartList(new[] { PartList.FromIndex(-this.Member.GetLocation().GetValue() - this.Member.GetSize()) }).Render()))
			});
		}
	}

	/// <summary>
	/// Carries the scope and target so ToExpression can serve as a Converter for Array.ConvertAll.
	/// </summary>
	private sealed class ResolveContext
	{
		public Scope Scope;
		public Node Target;

		public Expression ToExpression(SourceToken[] block)
		{
			return new Expression(block, this.Scope, this.Target);
		}
	}
}
