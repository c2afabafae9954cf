/*
 * Binds one argument of a source expression to one of these: a number literal, a string literal, a
 * skipped identifier, a resolved symbol, or prebuilt code text. It records a ConversionKind for
 * the value the argument yields. For an identifier token the constructor parses the subscript
 * (lead) and call (extra) argument lists into ExpressionTree objects. It then resolves the symbol
 * through the Scope, and Validate checks those lists against the resolved node. The predicates and
 * getters look only at kind, node, leadArguments and conversion. BuildParts assembles a PartList
 * address from frame offsets, locations and subscripts, and ToCodeText renders the binding as
 * text, recursing into subscripts, call arguments and base bindings. Fields are assigned only in
 * constructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OperandKind = Operand.OperandKind;

internal sealed class ArgumentBinding : SourceNode
{
	/// <summary>
	/// Selects which value field is meaningful: number for Number, text for Text, node for Symbol,
	/// code for Code; Skipped uses none of them.
	/// </summary>
	private ArgumentKind kind;
	private Scope symbols;
	private SourceUnit unit;
	private ByteValue number;
	private string text;
	private Node node;
	private string code;
	/// <summary>
	/// Null means the symbol is used without subscripts; several predicates and the conversion
	/// depend on that null test.
	/// </summary>
	private ExpressionTree[] leadArguments;
	private ExpressionTree[] extraArguments;
	private ConversionKind conversion;
	/// <summary>
	/// When set, BuildParts and ToCodeText take their base address from this binding's parts
	/// instead of the current frame.
	/// </summary>
	private ArgumentBinding baseBinding;

	public ArgumentBinding(SourceToken token, Scope symbols, SourceUnit unit, bool skipped, SourceToken[][] leadTokens = null, SourceToken[][] extraTokens = null)
		: base(token)
	{
		this.symbols = symbols;
		// unit must be set before ParseArguments, because ArgumentConverter reads owner.unit for
		// each parsed argument.
		this.unit = unit;
		switch (token.GetFlag())
		{
			case SourceToken.TokenFlag.Number:
				this.kind = ArgumentKind.Number;
				this.number = token.ToByteValue();
				// A number token that fits the byte range gets Byte, any other gets Word.
				this.conversion = this.number.IsByteRange() ? ConversionKind.Byte : ConversionKind.Word;
				return;
			case SourceToken.TokenFlag.String:
				this.kind = ArgumentKind.Text;
				this.text = token.GetStringValue();
				this.conversion = ConversionKind.Text;
				return;
			case SourceToken.TokenFlag.Identifier:
				// Both argument lists are parsed, so Validate sees each one that is given.
				if (leadTokens != null)
				{
					this.leadArguments = ParseArguments(leadTokens, this.symbols);
				}
				if (extraTokens != null)
				{
					this.extraArguments = ParseArguments(extraTokens, this.symbols);
				}
				// A skipped identifier keeps its parsed argument lists but is neither resolved nor
				// validated.
				if (skipped)
				{
					this.kind = ArgumentKind.Skipped;
					this.conversion = ConversionKind.None;
					return;
				}
				this.kind = ArgumentKind.Symbol;
				// Resolve receives the unit's optional flag and the call arguments;
				// DetermineConversion must follow because it reads the node and leadArguments just
				// set.
				this.node = this.symbols.Resolve(token, true, this.unit.IsOptional(), this.extraArguments);
				this.conversion = DetermineConversion();
				// The unit is added as a child of the resolved node before validation, so a
				// failing Validate throws after that link is made.
				this.node.AddChild(unit);
				Validate();
				return;
		}
	}

	/// <summary>
	/// Builds a number without a token: for example 255 gives Byte and 256 gives Word.
	/// </summary>
	public ArgumentBinding(int value)
		: base(null)
	{
		this.kind = ArgumentKind.Number;
		this.conversion = value < 256 ? ConversionKind.Byte : ConversionKind.Word;
		this.number = new ByteValue(value);
	}

	public ArgumentBinding(string text)
		: base(null)
	{
		this.kind = ArgumentKind.Text;
		this.conversion = ConversionKind.Text;
		this.text = text;
	}

	/// <summary>
	/// Symbol binding for a node that is already resolved; scope and unit are not set here, and
	/// Validate still checks the argument lists.
	/// </summary>
	public ArgumentBinding(Node node, ExpressionTree[] leadArguments, ExpressionTree[] extraArguments, ArgumentBinding baseBinding, SourceToken token)
		: base(token)
	{
		this.kind = ArgumentKind.Symbol;
		this.node = node;
		this.leadArguments = leadArguments;
		this.extraArguments = extraArguments;
		this.conversion = DetermineConversion();
		this.baseBinding = baseBinding;
		Validate();
	}

	/// <summary>
	/// The caller picks the conversion; this is the only constructor that can yield ByteExpression
	/// or WordExpression, and ToCodeText returns the code unchanged.
	/// </summary>
	public ArgumentBinding(string code, ConversionKind conversion)
		: base(null)
	{
		this.kind = ArgumentKind.Code;
		this.code = code;
		this.conversion = conversion;
	}

	/// <summary>
	/// The cast throws for a node that is not a SourceUnit and gives null when node is null.
	/// </summary>
	public SourceUnit AsSymbol()
	{
		return (SourceUnit)this.node;
	}

	public ExpressionTree[] GetLeadArguments()
	{
		return this.leadArguments;
	}

	public ExpressionTree[] GetExtraArguments()
	{
		return this.extraArguments;
	}

	/// <summary>
	/// Counts elements times width: a subscripted access is one element, and an unsubscripted array
	/// is the product of its lengths, so lengths {3,4} with width 2 give 24. GetAccessInfo must
	/// return non-null, so the node has to be an IndexedNode or ArrayValue.
	/// </summary>
	public int GetCount()
	{
		int[] lengths = GetLengths();
		int width = GetAccessInfo().GetWidth();
		int count;
		if (this.leadArguments != null)
		{
			count = 1;
		}
		else if (lengths != null)
		{
			// Aggregate has no seed, so it throws if lengths is empty.
			count = lengths.Aggregate((a, b) => a * b);
		}
		else
		{
			count = 1;
		}
		return width * count;
	}

	/// <summary>
	/// Returns the storage Operand of IndexedNode and ArrayValue nodes, and null for any other node
	/// or for no node.
	/// </summary>
	public Operand GetAccessInfo()
	{
		if (this.node is IndexedNode)
		{
			return ((IndexedNode)this.node).GetMode();
		}
		if (this.node is ArrayValue)
		{
			return ((ArrayValue)this.node).GetOperand();
		}
		return null;
	}

	public int[] GetLengths()
	{
		if (this.node is IndexedNode)
		{
			return ((IndexedNode)this.node).GetLengths();
		}
		if (this.node is ArrayValue)
		{
			return ((ArrayValue)this.node).GetLengths();
		}
		return null;
	}

	public bool IsSkipped()
	{
		return this.kind == ArgumentKind.Skipped;
	}

	public bool IsGroup()
	{
		return this.kind == ArgumentKind.Symbol && this.node is GroupNode;
	}

	public bool IsNullable()
	{
		Operand operand = this.kind == ArgumentKind.Symbol ? GetAccessInfo() : null;
		// Reference operands are nullable, and reference arrays only when subscripted.
		return operand != null && (operand.IsReference() || (operand.IsAnyReference() && this.leadArguments != null));
	}

	public bool IsFixedLength()
	{
		if (this.kind == ArgumentKind.Symbol
			&& ((this.node is IndexedNode && ((IndexedNode)this.node).GetMode().IsArray())
				|| (this.node is ArrayValue && ((ArrayValue)this.node).GetOperand().IsArray())))
		{
			// An array has fixed length only when it is passed whole, not
			// subscripted.
			return this.leadArguments == null;
		}
		return false;
	}

	/// <summary>
	/// Non-reference storage is assignable; otherwise only the expression conversions qualify,
	/// which only the code constructor can set.
	/// </summary>
	public bool IsAssignable()
	{
		if (this.kind == ArgumentKind.Symbol
			&& ((this.node is IndexedNode && !((IndexedNode)this.node).GetMode().IsAnyReference())
				|| (this.node is ArrayValue && !((ArrayValue)this.node).GetOperand().IsAnyReference())))
		{
			return true;
		}
		return this.conversion == ConversionKind.ByteExpression || this.conversion == ConversionKind.WordExpression;
	}

	/// <summary>
	/// A PatternNode with a numeric pattern counts as a constant just like an inline number;
	/// GetConstant returns its value.
	/// </summary>
	public bool IsConstant()
	{
		return this.kind == ArgumentKind.Number
			|| (this.kind == ArgumentKind.Symbol && this.node is PatternNode && ((PatternNode)this.node).GetPattern().IsNumber());
	}

	/// <summary>
	/// Text patterns count the same way as inline strings; GetText returns their text.
	/// </summary>
	public bool IsStringLiteral()
	{
		return this.kind == ArgumentKind.Text
			|| (this.kind == ArgumentKind.Symbol && this.node is PatternNode && ((PatternNode)this.node).GetPattern().IsText());
	}

	public bool IsSymbolArgument()
	{
		return this.kind == ArgumentKind.Symbol && this.node is SourceUnit;
	}

	public bool IsArrayAccess()
	{
		return this.kind == ArgumentKind.Symbol && (this.node is IndexedNode || this.node is ArrayValue);
	}

	public bool IsNumeric()
	{
		return this.conversion == ConversionKind.Byte
			|| this.conversion == ConversionKind.Word
			|| this.conversion == ConversionKind.ByteExpression
			|| this.conversion == ConversionKind.WordExpression;
	}

	public bool IsTextConversion()
	{
		return this.conversion == ConversionKind.Text;
	}

	public ConversionKind GetConversion()
	{
		return this.conversion;
	}

	/// <summary>
	/// Returns the group node itself, or the reference group of an indexed or array node's operand;
	/// null for every other kind.
	/// </summary>
	public GroupNode GetLocalSymbol()
	{
		if (this.kind == ArgumentKind.Symbol)
		{
			if (this.node is GroupNode)
			{
				return (GroupNode)this.node;
			}
			if (this.node is IndexedNode)
			{
				return ((IndexedNode)this.node).GetMode().GetReference();
			}
			if (this.node is ArrayValue)
			{
				return ((ArrayValue)this.node).GetOperand().GetReference();
			}
		}
		return null;
	}

	public ByteValue GetConstant()
	{
		switch (this.kind)
		{
			case ArgumentKind.Number:
				return this.number;
			case ArgumentKind.Symbol:
				if (this.node is PatternNode && ((PatternNode)this.node).GetPattern().IsNumber())
				{
					return ((PatternNode)this.node).GetPattern().GetNumber();
				}
				break;
		}
		return null;
	}

	public string GetText()
	{
		switch (this.kind)
		{
			case ArgumentKind.Text:
				return this.text;
			case ArgumentKind.Symbol:
				if (this.node is PatternNode && ((PatternNode)this.node).GetPattern().IsText())
				{
					return ((PatternNode)this.node).GetPattern().GetText();
				}
				break;
		}
		return null;
	}

	/// <summary>
	/// Builds the address of the bound storage; returns null for non-symbol kinds and for nodes of
	/// no handled type.
	/// </summary>
	public PartList BuildParts()
	{
		if (this.kind != ArgumentKind.Symbol)
		{
			return null;
		}
		if (this.node is IndexedNode)
		{
			IndexedNode indexed = (IndexedNode)this.node;
			// Offset from the parameter count and the node position, e.g. 3 parameters at position 2:
			// (3-1)*2 - 2 + 4 = 6. Byte operands use offset + 1, word operands the offset itself.
			int offset = (this.symbols.GetParameters().Length - 1) * 2 - indexed.GetPosition() + 4;
			OperandKind operandKind = indexed.GetMode().GetKind();
			switch (operandKind)
			{
				case OperandKind.Byte:
					return new PartList(PartList.FromIndex(offset + 1));
				case OperandKind.Word:
					return new PartList(PartList.FromIndex(offset));
				default:
					return WithIndexParts(operandKind, indexed.GetLengths(), indexed.GetMode().GetWidth(), PartList.FromOffset(offset));
			}
		}
		if (this.node is ArrayValue)
		{
			ArrayValue array = (ArrayValue)this.node;
			OperandKind operandKind = array.GetOperand().GetKind();
			// Optional arrays are addressed by their key instead of by a frame offset.
			if (array.IsOptional())
			{
				string key = array.GetKey();
				switch (operandKind)
				{
					case OperandKind.Byte:
					case OperandKind.Word:
						return new PartList(PartList.FromName(key));
					default:
						return WithIndexParts(operandKind, array.GetLengths(), array.GetOperand().GetWidth(), PartList.FromText(key));
				}
			}
			// Without a base binding the address is relative to the current frame; with one, the
			// base's parts are followed by the location as a constant and then any subscript
			// terms.
			if (this.baseBinding == null)
			{
				if (this.node.IsHidden())
				{
					// Same frame base as above without the position term, e.g. 2 parameters give 6.
					// The location is then added as a constant.
					int frame = (this.symbols.GetParameters().Length - 1) * 2 + 4;
					int position = array.GetLocation().GetValue();
					return WithIndexParts(operandKind, array.GetLengths(), array.GetOperand().GetWidth(), PartList.FromOffset(frame), PartList.FromInt(position));
				}
				// The offset is negative, e.g. location 3 with size 2 gives -5.
				int stackOffset = -array.GetLocation().GetValue() - array.GetSize();
				return WithIndexParts(operandKind, array.GetLengths(), array.GetOperand().GetWidth(), PartList.FromIndex(stackOffset));
			}
			int location = array.GetLocation().GetValue();
			return WithIndexParts(operandKind, array.GetLengths(), array.GetOperand().GetWidth(), this.baseBinding.BuildParts(), PartList.FromInt(location));
		}
		if (this.node is SourceUnit)
		{
			// A callee is addressed as formatted text built from its key.
			return new PartList(PartList.FromText(string.Format(ResourceStrings.GetString(-1851420800), this.node.GetKey())));
		}
		return null;
	}

	/// <summary>
	/// Renders numbers and numeric patterns as unsigned hex, text escaped inside a format, storage
	/// through FormatAccess, callees as call text, and code verbatim; Skipped gives null.
	/// </summary>
	public string ToCodeText()
	{
		switch (this.kind)
		{
			case ArgumentKind.Number:
				return this.number.FormatUnsigned(ByteValue.DimensionFlag.Hex);
			case ArgumentKind.Text:
				return string.Format(ResourceStrings.GetString(-1851417030), IndentedWriter.EscapeString(this.text, true));
			case ArgumentKind.Symbol:
				if (this.node is IndexedNode)
				{
					return FormatAccess(((IndexedNode)this.node).GetMode().GetKind());
				}
				if (this.node is PatternNode)
				{
					PatternNode pattern = (PatternNode)this.node;
					if (!pattern.GetPattern().IsNumber())
					{
						return string.Format(ResourceStrings.GetString(-1851417030), pattern.GetPattern().GetText());
					}
					return pattern.GetPattern().GetNumber().FormatUnsigned(ByteValue.DimensionFlag.Hex);
				}
				if (this.node is SourceUnit)
				{
					SourceUnit callee = (SourceUnit)this.node;
					List<string> parts = new List<string>();
					// A non-optional callee first gets a frame argument: either the frame base
					// from the parameter count (for example, 2 parameters give 6) or the base
					// binding's rendered parts.
					if (!callee.IsOptional())
					{
						parts.Add(this.baseBinding == null
							? string.Format(ResourceStrings.GetString(-1851421611), (this.symbols.GetParameters().Length - 1) * 2 + 4)
							: this.baseBinding.BuildParts().Render());
					}
					// Each call argument renders recursively; extraArguments is non-null here
					// because Validate rejects a SourceUnit without call arguments.
					parts.AddRange(Array.ConvertAll(this.extraArguments, argument => argument.GetRoot().ToCodeText()));
					return string.Format(ResourceStrings.GetString(-1851421583), callee.GetKey(), string.Join(ResourceStrings.GetString(-1851400604), parts));
				}
				if (this.node is ArrayValue)
				{
					return FormatAccess(((ArrayValue)this.node).GetOperand().GetKind());
				}
				break;
			case ArgumentKind.Code:
				return this.code;
		}
		return null;
	}

	/// <summary>
	/// Byte and word scalars are wrapped in a per-width format; references render as the bare
	/// address; arrays are wrapped only when subscripted, since then a single element is read.
	/// </summary>
	private string FormatAccess(OperandKind operandKind)
	{
		switch (operandKind)
		{
			case OperandKind.Byte:
				return string.Format(ResourceStrings.GetString(-1851420748), BuildParts().Render());
			case OperandKind.Word:
				return string.Format(ResourceStrings.GetString(-1851420763), BuildParts().Render());
			case OperandKind.Reference:
			case OperandKind.ReferenceArray:
				return BuildParts().Render();
			case OperandKind.ByteArray:
				if (this.leadArguments != null)
				{
					return string.Format(ResourceStrings.GetString(-1851420748), BuildParts().Render());
				}
				return BuildParts().Render();
			case OperandKind.WordArray:
				if (this.leadArguments != null)
				{
					return string.Format(ResourceStrings.GetString(-1851420763), BuildParts().Render());
				}
				return BuildParts().Render();
			default:
				return null;
		}
	}

	/// <summary>
	/// Scalar and reference kinds keep just the head parts and ignore lengths and width; array
	/// kinds append subscript terms only when subscripts are given; an unknown kind gives null.
	/// </summary>
	private PartList WithIndexParts(OperandKind operandKind, int[] lengths, int width, params PartList[] head)
	{
		switch (operandKind)
		{
			case OperandKind.Byte:
			case OperandKind.Word:
			case OperandKind.Reference:
				return new PartList(head);
			case OperandKind.ByteArray:
			case OperandKind.WordArray:
			case OperandKind.ReferenceArray:
				if (this.leadArguments != null)
				{
					List<PartList> parts = new List<PartList>(head);
					parts.Add(BuildIndexParts(lengths, width));
					return new PartList(parts.ToArray());
				}
				return new PartList(head);
			default:
				return null;
		}
	}

	private ConversionKind DetermineConversion()
	{
		if (this.node is IndexedNode)
		{
			Operand mode = ((IndexedNode)this.node).GetMode();
			// Byte and word arrays count as Byte or Word only when subscripted. Unsubscripted
			// they fall through to None.
			if (mode.IsByte() || (mode.IsByteArray() && this.leadArguments != null))
			{
				return ConversionKind.Byte;
			}
			if (mode.IsWord() || (mode.IsWordArray() && this.leadArguments != null))
			{
				return ConversionKind.Word;
			}
		}
		else if (this.node is PatternNode)
		{
			// Patterns that are not byte-sized all count as Word, including text patterns.
			return ((PatternNode)this.node).GetPattern().IsByte() ? ConversionKind.Byte : ConversionKind.Word;
		}
		else if (this.node is SourceUnit)
		{
			// Categories other than Void, Byte and Word fall through to None.
			switch (((SourceUnit)this.node).GetCategory())
			{
				case SourceUnit.DeclKind.Void:
					return ConversionKind.Void;
				case SourceUnit.DeclKind.Byte:
					return ConversionKind.Byte;
				case SourceUnit.DeclKind.Word:
					return ConversionKind.Word;
			}
		}
		else if (this.node is ArrayValue)
		{
			Operand owner = ((ArrayValue)this.node).GetOperand();
			if (owner.IsByte() || (owner.IsByteArray() && this.leadArguments != null))
			{
				return ConversionKind.Byte;
			}
			if (owner.IsWord() || (owner.IsWordArray() && this.leadArguments != null))
			{
				return ConversionKind.Word;
			}
		}
		return ConversionKind.None;
	}

	/// <summary>
	/// Turns each token group into one ExpressionTree; the helper object carries scope and owner so
	/// its Convert method can serve as the delegate.
	/// </summary>
	private ExpressionTree[] ParseArguments(SourceToken[][] tokens, Scope context)
	{
		ArgumentConverter converter = new ArgumentConverter();
		converter.bindingContext = context;
		converter.owner = this;
		return Array.ConvertAll(tokens, new Converter<SourceToken[], ExpressionTree>(converter.Convert));
	}

	/// <summary>
	/// Pairs each subscript with its dimension length; Validate has already made the two counts
	/// equal. The stride of a subscript is the product of the later lengths, so lengths {3,4} with
	/// width 2 give factors 8 and 2.
	/// </summary>
	private PartList BuildIndexParts(int[] lengths, int width)
	{
		PartList parts = new PartList();
		int position = 0;
		foreach (Pair<ExpressionTree, int> pair in new PairList<ExpressionTree, int>(this.leadArguments, lengths).GetPairs())
		{
			ArgumentBinding index = pair.GetFirst().GetRoot();
			// A subscript must yield a byte or word value, otherwise InvalidIndex is thrown.
			if (!index.IsNumeric())
			{
				ScriptException.ThrowAtSource(this.source, ScriptException.ErrorCode.InvalidIndex, new string[0]);
			}
			if (index.IsConstant())
			{
				// Constant subscripts are range-checked against their dimension: with length 3,
				// values 0 to 2 pass and 3 throws IndexOutOfRange.
				if (index.GetConstant().GetValue() < 0 || index.GetConstant().GetValue() > pair.GetSecond() - 1)
				{
					ScriptException.ThrowAtSource(this.source, ScriptException.ErrorCode.IndexOutOfRange, new string[] { this.source.GetText() });
				}
			}
			int stride;
			if (++position != lengths.Length)
			{
				stride = lengths.Skip(position).DefaultIfEmpty().Aggregate((a, b) => a * b);
			}
			else
			{
				stride = 1;
			}
			parts.AddPart(index.ToCodeText(), stride * width);
		}
		return parts;
	}

	private void Validate()
	{
		// Subscripts are allowed only on arrays and must match the dimension count.
		// Extra arguments are required on a SourceUnit and rejected elsewhere.
		if (this.node is IndexedNode)
		{
			IndexedNode indexed = (IndexedNode)this.node;
			if (!indexed.GetMode().IsArray() && this.leadArguments != null)
			{
				ScriptException.ThrowAtSource(this.source, ScriptException.ErrorCode.NotAnArray, new string[0]);
			}
			if (this.leadArguments != null && this.leadArguments.Length != indexed.GetLengths().Length)
			{
				ScriptException.ThrowAtSource(this.source, ScriptException.ErrorCode.IndexCountMismatch, new string[0]);
			}
		}
		else if (this.node is ArrayValue)
		{
			ArrayValue array = (ArrayValue)this.node;
			if (!array.GetOperand().IsArray() && this.leadArguments != null)
			{
				ScriptException.ThrowAtSource(this.source, ScriptException.ErrorCode.NotAnArray, new string[0]);
			}
			if (this.leadArguments != null && this.leadArguments.Length != array.GetLengths().Length)
			{
				ScriptException.ThrowAtSource(this.source, ScriptException.ErrorCode.IndexCountMismatch, new string[0]);
			}
		}
		else if (this.leadArguments != null)
		{
			ScriptException.ThrowAtSource(this.source, ScriptException.ErrorCode.NotAnArray, new string[0]);
		}

		if (this.node is SourceUnit)
		{
			if (this.extraArguments == null)
			{
				ScriptException.ThrowAtSource(this.source, ScriptException.ErrorCode.MissingArguments, new string[0]);
			}
		}
		else if (this.extraArguments != null)
		{
			ScriptException.ThrowAtSource(this.source, ScriptException.ErrorCode.NotAFunction, new string[0]);
		}
	}

	/// <summary>
	/// Holds the scope and owning binding for Convert, which Array.ConvertAll calls once per
	/// argument.
	/// </summary>
	private sealed class ArgumentConverter
	{
		public ArgumentBinding owner;
		public Scope bindingContext;

		/// <summary>
		/// Each argument is an expression of its own, read in the owner's unit; it need not have
		/// an effect.
		/// </summary>
		public ExpressionTree Convert(SourceToken[] tokens)
		{
			return new ExpressionTree(tokens, this.bindingContext, this.owner.unit, false);
		}
	}

	/// <summary>
	/// Number is the first member, so it is also the default value of the kind field.
	/// </summary>
	public enum ArgumentKind
	{
		Number,
		Text,
		Skipped,
		Symbol,
		Code
	}

	/// <summary>
	/// GetMaxType and GetMinType compare these by value: numbers rank by width, so a byte and a
	/// word give word, and within one width the expression kind ranks below the plain value, so a
	/// byte expression with a byte value gives a plain byte.
	/// </summary>
	public enum ConversionKind
	{
		None,
		Void,
		Text,
		ByteExpression,
		Byte,
		WordExpression,
		Word
	}
}
