using System;
using System.Collections.Generic;
using System.Linq;

using INT = System.Int32;
using LPCSTR = System.String;
using TCHAR = System.Char;

/// <summary>
/// Holds a token list and a read position. Readers consume from m_iPosition forward, and tokens
/// before the position stay in the list rather than being removed. The position equals Count when
/// everything has been read.
/// </summary>
internal sealed class TokenStream {
    private INT m_iPosition;
    private List<Token> m_lisTokens = new List<Token>();

    public TokenStream() {
    }
    /// <summary>
    /// Copies every token, including ones the source has already read. The new stream always starts
    /// at position zero.
    /// </summary>
    public TokenStream(TokenStream oOther) {
        m_lisTokens.AddRange(oOther.m_lisTokens);
    }
    public TokenStream(List<Token> oOther) {
        m_lisTokens.AddRange(oOther);
    }
    /// <summary>
    /// Splits one source line into tokens and skips blanks between them. Each token records the
    /// file index, the line index and a 1-based column, so the first character is column 1.
    /// </summary>
    public TokenStream(string strLine, int iFileIndex, int iLineIndex) {
        TextLine stk = new TextLine(strLine);
        int iCharIndex = 0;
        while (iCharIndex < stk.GetCount()) {
            while (iCharIndex < stk.GetCount() && stk.GetGlyph(iCharIndex).IsBlank()) {
                iCharIndex += 1;
            }
            if (iCharIndex < stk.GetCount()) {
                Token.TokenKind eToken;
                string strToken = string.Empty;
                int iCharPos = iCharIndex + 1;
                if (stk.GetGlyph(iCharIndex).IsOperatorChar()) {
                    string[] strOperators = { ResourceStrings.GetString(-1851402829), ResourceStrings.GetString(-1851402838), ResourceStrings.GetString(-1851401593), ResourceStrings.GetString(-1851400511), ResourceStrings.GetString(-1851401569), ResourceStrings.GetString(-1851402847), ResourceStrings.GetString(-1851401585), ResourceStrings.GetString(-1851403688), ResourceStrings.GetString(-1851401497), ResourceStrings.GetString(-1851404567), ResourceStrings.GetString(-1851400503), ResourceStrings.GetString(-1851404575), ResourceStrings.GetString(-1851404648), ResourceStrings.GetString(-1851404649), ResourceStrings.GetString(-1851404657), ResourceStrings.GetString(-1851404666), ResourceStrings.GetString(-1851404610), ResourceStrings.GetString(-1851404619), ResourceStrings.GetString(-1851404628), ResourceStrings.GetString(-1851401585), ResourceStrings.GetString(-1851404453), ResourceStrings.GetString(-1851404461), ResourceStrings.GetString(-1851404469), ResourceStrings.GetString(-1851404478), ResourceStrings.GetString(-1851401771), ResourceStrings.GetString(-1851404423), ResourceStrings.GetString(-1851404432), ResourceStrings.GetString(-1851404433), ResourceStrings.GetString(-1851404442), ResourceStrings.GetString(-1851404515), ResourceStrings.GetString(-1851404524), ResourceStrings.GetString(-1851404542), ResourceStrings.GetString(-1851404488), ResourceStrings.GetString(-1851404489), ResourceStrings.GetString(-1851404498), ResourceStrings.GetString(-1851401577), ResourceStrings.GetString(-1851401545), ResourceStrings.GetString(-1851400139) };
                    ValueSet<LPCSTR> oOperators = new ValueSet<LPCSTR>(strOperators);
                    // Operators are read greedily. The text grows only while the longer text is
                    // still in the list, so the longest listed operator wins over its prefix.
                    while (iCharIndex < stk.GetCount() && stk.GetGlyph(iCharIndex).IsOperatorChar() && oOperators.Contains(strToken + (string) stk.GetGlyph(iCharIndex))) {
                        strToken += (LPCSTR) stk.GetGlyph(iCharIndex++);
                    }
                    // A match on exactly the last entry of the list takes everything to the end of
                    // the line as one Comment token, so no further tokens come from this line.
                    if (strToken == ResourceStrings.GetString(-1851400139)) {
                        while (iCharIndex < stk.GetCount()) {
                            strToken += (LPCSTR) stk.GetGlyph(iCharIndex++);
                        }
                        eToken = Token.TokenKind.Comment;
                    } else {
                        eToken = Token.TokenKind.Operator;
                    }
                } else if (stk.GetGlyph(iCharIndex).IsLetter()) {
                    while (iCharIndex < stk.GetCount() && stk.GetGlyph(iCharIndex).IsIdentifierStart()) {
                        strToken += (LPCSTR) stk.GetGlyph(iCharIndex++);
                    }
                    string[] strKeywords = { ResourceStrings.GetString(-1851401850), ResourceStrings.GetString(-1851401779), ResourceStrings.GetString(-1851401828), ResourceStrings.GetString(-1851401759), ResourceStrings.GetString(-1851401948), ResourceStrings.GetString(-1851402451), ResourceStrings.GetString(-1851402744), ResourceStrings.GetString(-1851402351), ResourceStrings.GetString(-1851402659), ResourceStrings.GetString(-1851402961), ResourceStrings.GetString(-1851402958), ResourceStrings.GetString(-1851401942), ResourceStrings.GetString(-1851402674), ResourceStrings.GetString(-1851402650), ResourceStrings.GetString(-1851402631), ResourceStrings.GetString(-1851403205), ResourceStrings.GetString(-1851402798), ResourceStrings.GetString(-1851401822), ResourceStrings.GetString(-1851402646), ResourceStrings.GetString(-1851402585), ResourceStrings.GetString(-1851401847) };
                    ValueSet<LPCSTR> oKeywords = new ValueSet<LPCSTR>(strKeywords);
                    // Keywords are matched without regard to case and stored lowercased, so later
                    // exact-text comparisons work. Identifiers keep their original case.
                    if (oKeywords.Contains(strToken.ToLower())) {
                        eToken = Token.TokenKind.Keyword;
                        strToken = strToken.ToLower();
                    } else {
                        eToken = Token.TokenKind.Identifier;
                    }
                } else if (stk.GetGlyph(iCharIndex).IsDigit()) {
                    // Decimal literals allow 0 to 65535 and become Byte up to 255 and Word above.
                    // For example, 255 is Byte, 256 is Word, and 70000 is reported as
                    // ValueOutOfRange.
                    while (iCharIndex < stk.GetCount() && stk.GetGlyph(iCharIndex).IsDigit()) {
                        strToken += (LPCSTR) stk.GetGlyph(iCharIndex++);
                    }
                    // This temporary token exists only to call ToNumber and to give the range
                    // error a position.
                    Token oNumber = new Token(strToken, iFileIndex, iLineIndex, iCharPos, Token.TokenKind.Word);
                    INT intToken = oNumber.ToNumber();
                    if (intToken < 0 || intToken > 65535) {
                        new FatalError(FatalError.ErrorCode.ValueOutOfRange, oNumber);
                    }
                    eToken = intToken > 255 ? Token.TokenKind.Word : Token.TokenKind.Byte;
                } else if ((TCHAR) stk.GetGlyph(iCharIndex) == '#') {
                    // The '#' stays in the token text, and the same range and Byte/Word split
                    // apply as for decimal literals.
                    strToken += (LPCSTR) stk.GetGlyph(iCharIndex++);
                    while (iCharIndex < stk.GetCount() && stk.GetGlyph(iCharIndex).IsHexDigit()) {
                        strToken += (LPCSTR) stk.GetGlyph(iCharIndex++);
                    }
                    Token oHexNumber = new Token(strToken, iFileIndex, iLineIndex, iCharPos, Token.TokenKind.HexNumber);
                    INT iHexValue = oHexNumber.ToNumber();
                    if (iHexValue < 0 || iHexValue > 65535) {
                        new FatalError(FatalError.ErrorCode.ValueOutOfRange, oHexNumber);
                    }
                    eToken = iHexValue > 255 ? Token.TokenKind.Word : Token.TokenKind.Byte;
                } else if ((TCHAR) stk.GetGlyph(iCharIndex) == '\'' || (TCHAR) stk.GetGlyph(iCharIndex) == '"') {
                    TCHAR chEnclose = (TCHAR) stk.GetGlyph(iCharIndex);
                    strToken += (LPCSTR) stk.GetGlyph(iCharIndex++);
                    bool bEscapeChar = false;
                    // A quote right after a backslash does not end the literal, because
                    // bEscapeChar keeps the loop going.
                    while (iCharIndex < stk.GetCount() && ((TCHAR) stk.GetGlyph(iCharIndex) != chEnclose || bEscapeChar)) {
                        if (bEscapeChar) {
                            if ((TCHAR) stk.GetGlyph(iCharIndex) == 'x') {
                                iCharIndex += 1;
                                string strHexChar = string.Empty;
                                // At most two hex digits are taken, so in \x414 only 41 forms a
                                // code and 4 stays a plain character. A \x with no hex digit after
                                // it stores a plain 'x'.
                                while (iCharIndex < stk.GetCount() && new CharInfo((TCHAR) stk.GetGlyph(iCharIndex)).IsHexDigit() && strHexChar.Length < 2) {
                                    strHexChar += (LPCSTR) stk.GetGlyph(iCharIndex++);
                                }
                                if (strHexChar.Length == 0) {
                                    strToken += 'x';
                                } else {
                                    strToken += (TCHAR) new Token("#" + strHexChar.ToString()).ToNumber();
                                }
                            } else {
                                // Any other escaped character is mapped by position: the character
                                // at index k of the first resource string becomes the character at
                                // index k of the second. A character not found is stored as it is.
                                INT iCharIndex2 = ResourceStrings.GetString(-1851400148).IndexOf((TCHAR) stk.GetGlyph(iCharIndex));
                                if (iCharIndex2 != -1) {
                                    strToken += ResourceStrings.GetString(-1851399972)[iCharIndex2];
                                } else {
                                    strToken += (LPCSTR) stk.GetGlyph(iCharIndex);
                                }
                                iCharIndex += 1;
                            }
                            bEscapeChar = false;
                        } else {
                            if ((TCHAR) stk.GetGlyph(iCharIndex) == '\\') {
                                bEscapeChar = true;
                            } else {
                                strToken += (LPCSTR) stk.GetGlyph(iCharIndex);
                            }
                            iCharIndex += 1;
                        }
                    }
                    // The closing quote is appended only if it was found before the end of the
                    // line. Otherwise the checks below report the literal.
                    if (iCharIndex < stk.GetCount()) {
                        strToken += (LPCSTR) stk.GetGlyph(iCharIndex++);
                    }
                    eToken = chEnclose == '\'' ? Token.TokenKind.Char : Token.TokenKind.String;
                    if (chEnclose == '\'') {
                        // A char literal must be exactly three characters after decoding: a quote,
                        // one character and a quote. For example, two characters between the
                        // quotes gives length 4 and is reported.
                        if (!strToken.EndsWith(ResourceStrings.GetString(-1851399988)) || strToken.Length != 3) {
                            new FatalError(FatalError.ErrorCode.InvalidCharLiteral, new Token(strToken, iFileIndex, iLineIndex, iCharPos, eToken));
                        }
                        eToken = Token.TokenKind.Char;
                    } else {
                        // A line ending right after the opening quote leaves a one-character
                        // token, which the length test reports.
                        if (!strToken.EndsWith(ResourceStrings.GetString(-1851400653)) || strToken.Length < 2) {
                            new FatalError(FatalError.ErrorCode.UnterminatedString, new Token(strToken, iFileIndex, iLineIndex, iCharPos, eToken));
                        }
                        eToken = Token.TokenKind.String;
                    }
                } else {
                    // Any other character becomes a one-character Symbol token.
                    strToken = (LPCSTR) stk.GetGlyph(iCharIndex++);
                    eToken = Token.TokenKind.Symbol;
                }
                m_lisTokens.Add(new Token(strToken, iFileIndex, iLineIndex, iCharPos, eToken));
            }
        }
    }//--/Constructor------------------------------------------------/
    //--Public.Next---------------------------------------------------/
    public Token Advance(INT iCount) {
        Token oToken = m_lisTokens[m_iPosition];
        m_iPosition += iCount;
        return oToken;
    }//--/Public.Next--------------------------------------------------/
    //--Public.NextRequire--------------------------------------------/
    public Token ExpectText(string strMatch) {
        // Building the end error needs at least one token in the list, since it uses the token at
        // m_iPosition - 1.
        if (m_iPosition == m_lisTokens.Count) {
            new FatalError(FatalError.ErrorCode.UnexpectedEnd, m_lisTokens[m_iPosition - 1].Advance());
        }
        // The match is exact and case-sensitive. Keywords can be matched in lowercase because the
        // lexer already lowercased them.
        if (m_lisTokens[m_iPosition].GetText() != strMatch) {
            new FatalError(FatalError.ErrorCode.UnexpectedToken, m_lisTokens[m_iPosition]);
        }
        return m_lisTokens[m_iPosition++];
    }//--/Public.NextRequire-------------------------------------------/
    //--Public.NextRequire--------------------------------------------/
    public Token ExpectKind(Token.TokenKind[] eValues) {
        if (m_iPosition == m_lisTokens.Count) {
            new FatalError(FatalError.ErrorCode.UnexpectedEnd, m_lisTokens[m_iPosition - 1].Advance());
        }
        // The token is consumed on the first kind that matches. When none match, the error is
        // reported and null is returned.
        foreach (Token.TokenKind E in eValues) {
            if (E == m_lisTokens[m_iPosition].GetKind()) {
                return m_lisTokens[m_iPosition++];
            }
        }
        new FatalError(FatalError.ErrorCode.UnexpectedToken, m_lisTokens[m_iPosition]);
        return null;
    }//--/Public.NextRequire-------------------------------------------/
    //--Public.NextRequire--------------------------------------------/
    public Token ExpectAnyText(string[] strValues) {
        if (m_iPosition == m_lisTokens.Count) {
            new FatalError(FatalError.ErrorCode.UnexpectedEnd, m_lisTokens[m_iPosition - 1].Advance());
        }
        // The token is consumed on the first text that matches. When none match, the error is
        // reported and null is returned.
        foreach (string Str in strValues) {
            if (Str == m_lisTokens[m_iPosition].GetText()) {
                return m_lisTokens[m_iPosition++];
            }
        }
        new FatalError(FatalError.ErrorCode.UnexpectedToken, m_lisTokens[m_iPosition]);
        return null;
    }//--/Public.NextRequire-------------------------------------------/
    //--Public.RequireToken-------------------------------------------/
    public void RequireTokenAvailable() {
        if (m_iPosition == m_lisTokens.Count) {
            new FatalError(FatalError.ErrorCode.UnexpectedEnd, m_lisTokens[m_iPosition - 1].Advance());
        }
    }//--/Public.RequireToken------------------------------------------/
    //--Public.ExpectEnd----------------------------------------------/
    public void RequireEnd() {
        // Only checks for leftover tokens and never moves the position.
        if (m_iPosition < m_lisTokens.Count) {
            new FatalError(FatalError.ErrorCode.ExtraTokens, m_lisTokens[m_iPosition]);
        }
    }//--/Public.ExpectEnd---------------------------------------------/
    //--Public static.ListFromList------------------------------------/
    public static List<Token> ExtractSingleTokens(List<TokenStream> oList, bool bRequired, Token lEx, Token.TokenKind[] eAllows) {
        if (bRequired && oList.Count == 0) {
            new FatalError(FatalError.ErrorCode.UnexpectedEnd, lEx);
        }
        List<Token> oResult = new List<Token>();
        foreach (TokenStream oArg in oList) {
            oArg.FoldConstants();
            if (oArg.m_lisTokens.Count == 0) {
                new FatalError(FatalError.ErrorCode.UnexpectedEnd, lEx);
            }
            if (oArg.m_lisTokens.Count > 1) {
                new FatalError(FatalError.ErrorCode.ExtraTokens, oArg.m_lisTokens[1]);
            }
            bool bAllowed = false;
            foreach (Token.TokenKind eT in eAllows) {
                if (eT == oArg.m_lisTokens[0].GetKind()) {
                    bAllowed = true;
                    break;
                }
            }
            if (!bAllowed) {
                new FatalError(FatalError.ErrorCode.UnexpectedToken, oArg.m_lisTokens[0]);
            }
            // The streams come from SplitGroups with position zero, so Current() is the single
            // folded token.
            oResult.Add(oArg.Current());
        }
        return oResult;
    }//--/Public.ListFromList--------------------------------------------/
    //--Public.GetBracketed--------------------------------------------/
    public TokenStream ReadGroup(string strChar) {
        LPCSTR Start;
        if (strChar == ResourceStrings.GetString(-1851400669)) {
            Start = ResourceStrings.GetString(-1851400661);
        } else if (strChar == ResourceStrings.GetString(-1851401751)) {
            Start = ResourceStrings.GetString(-1851401743);
        } else {
            Start = string.Empty;
        }
        TokenStream oResult = new TokenStream();
        INT iClose = 0;
        while (m_iPosition < m_lisTokens.Count && (m_lisTokens[m_iPosition].GetText() != strChar || iClose > 0)) {
            if (m_lisTokens[m_iPosition].GetText() == Start) {
                iClose += 1;
            } else if (m_lisTokens[m_iPosition].GetText() == strChar && iClose > 0) {
                iClose -= 1;
            }
            oResult.m_lisTokens.Add(m_lisTokens[m_iPosition++]);
        }
        // Running out of tokens before the closer reports UnexpectedEnd.
        if (m_iPosition == m_lisTokens.Count) {
            new FatalError(FatalError.ErrorCode.UnexpectedEnd, m_lisTokens[m_iPosition - 1].Advance());
        } else {
            m_iPosition += 1;
        }
        return oResult;
    }//--/Public.GetBracketed-------------------------------------------/
    //--Public.SplitByToken-------------------------------------------/
    public List<TokenStream> SplitGroups(string strToken) {
        List<TokenStream> oResult = new List<TokenStream>();
        TokenStream oNew = new TokenStream();
        Stack<Token> oBracket = new Stack<Token>();
        while (m_iPosition < m_lisTokens.Count) {
            LPCSTR Str = m_lisTokens[m_iPosition].GetText();
            if (Str == ResourceStrings.GetString(-1851400661) || Str == ResourceStrings.GetString(-1851401743)) {
                oBracket.Push(m_lisTokens[m_iPosition]);
            }
            // A closer of the wrong kind is reported. A closer with an empty stack is passed
            // through without error.
            if (Str == ResourceStrings.GetString(-1851400669) && oBracket.Count > 0 && oBracket.Pop().GetText() != ResourceStrings.GetString(-1851400661)) {
                new FatalError(FatalError.ErrorCode.UnbalancedParentheses, m_lisTokens[m_iPosition]);
            }
            if (Str == ResourceStrings.GetString(-1851401751) && oBracket.Count > 0 && oBracket.Pop().GetText() != ResourceStrings.GetString(-1851401743)) {
                new FatalError(FatalError.ErrorCode.UnbalancedParentheses, m_lisTokens[m_iPosition]);
            }
            if (Str == strToken && oBracket.Count == 0) {
                // An empty group before a separator, such as two separators in a row, is reported.
                if (oNew.Count() == 0) {
                    new FatalError(FatalError.ErrorCode.UnexpectedEnd, m_lisTokens[m_iPosition]);
                }
                // A copy is taken because oNew is cleared and reused for the next group.
                oResult.Add(new TokenStream(oNew));
                oNew.m_lisTokens.Clear();
            } else {
                oNew.m_lisTokens.Add(m_lisTokens[m_iPosition]);
            }
            m_iPosition += 1;
        }
        if (oNew.Count() > 0) {
            oResult.Add(new TokenStream(oNew));
        }
        return oResult;
    }//--/Public.SplitByToken-------------------------------------------/
    //--Public.String-------------------------------------------------/
    public LPCSTR ReadRemainingText(string strChar) {
        LPCSTR Start;
        if (strChar == ResourceStrings.GetString(-1851400669)) {
            Start = ResourceStrings.GetString(-1851400661);
        } else {
            Start = string.Empty;
        }
        // The count starts at -1 for this closer so that the opener expected at the current
        // position brings it to 0. From O x O y C C z, the result is O x O y C C.
        INT iCount = strChar == ResourceStrings.GetString(-1851400669) ? -1 : 0;
        LPCSTR strResult = null;
        INT iIndex = this.m_iPosition;
        for (; iIndex < m_lisTokens.Count && (m_lisTokens[iIndex].GetText() != strChar || iCount > 0); iIndex++) {
            if (m_lisTokens[iIndex].GetText() == Start) {
                iCount += 1;
            } else if (m_lisTokens[iIndex].GetText() == strChar && iCount > 0) {
                iCount -= 1;
            }
            if (strResult == null) {
                strResult = m_lisTokens[iIndex].GetText();
            } else {
                strResult += ' ' + m_lisTokens[iIndex].GetText();
            }
        }
        if (iIndex < m_lisTokens.Count) {
            if (strResult == null) {
                strResult = m_lisTokens[iIndex].GetText();
            } else {
                strResult += ' ' + m_lisTokens[iIndex].GetText();
            }
        }
        return (TextFormat.EscapeChars(strResult));
    }//--/Public.String------------------------------------------------/
    //--Public.equal--------------------------------------------------/
    public bool MatchesText(TokenStream oOther) {
        if (m_lisTokens.Count != oOther.m_lisTokens.Count) {
            return (false);
        }
        for (int i = 0; i < m_lisTokens.Count; i++) {
            if (m_lisTokens[i].GetText() != oOther.m_lisTokens[i].GetText()) {
                return (false);
            }
        }
        return (true);
    }//--/Public.equal-------------------------------------------------/
    //--Public.Substitute---------------------------------------------/
    public void ExpandMacros(PendingCall oMacro) {
        List<Token> newArgs = new List<Token>();
        INT old_le = m_iPosition;
        for (int i = 0; i < m_iPosition; i++) {
            newArgs.Add(m_lisTokens[i]);
        }
        LPCSTR strName = oMacro.GetName().ToLower();
        while (m_iPosition < m_lisTokens.Count) {
            Token oArgument = m_lisTokens[m_iPosition++];
            if (oArgument.GetText().ToLower() == strName) {
                oMacro.SetResolved(true);
                List<TokenStream> oActualArgs = new List<TokenStream>();
                // A positive GetLine() is used as the argument count. The argument group must
                // follow the name and have exactly that many parts. ExpectText and ReadGroup move
                // the same cursor this loop reads, so the argument tokens are consumed rather than
                // copied to the output.
                if (oMacro.GetLine() > 0) {
                    this.ExpectText(ResourceStrings.GetString(-1851400661));
                    oActualArgs = ReadGroup(ResourceStrings.GetString(-1851400669)).SplitGroups(ResourceStrings.GetString(-1851401553));
                    if (oActualArgs.Count != oMacro.GetLine()) {
                        new FatalError(FatalError.ErrorCode.WrongArgumentCount, oArgument);
                    }
                }
                foreach (LPCSTR exname in oMacro.GetArguments()) {
                    // A body entry with the prefix and more characters is an argument reference.
                    // Its suffix is a zero-based index, so a suffix of 0 inserts the first
                    // argument's tokens.
                    if (exname.StartsWith(ResourceStrings.GetString(-1851401537)) && exname.Length > 1) {
                        INT iArgIndex = Int32.Parse(exname.Substring(1));
                        for (INT itemp = 0; itemp < oActualArgs[iArgIndex].Count(); itemp++) {
                            // Inserted tokens take the call token's location, so errors in
                            // expanded text point at the call.
                            newArgs.Add(new Token(oActualArgs[iArgIndex].TokenAt(itemp).GetText(), oArgument.GetLine(), oArgument.GetOffset(), oArgument.GetColumn(), oActualArgs[iArgIndex].TokenAt(itemp).GetKind()));
                        }
                    } else {
                        // A literal body entry is lexed on its own, and it gets the kind of its
                        // first token. The entry must therefore lex to at least one token.
                        newArgs.Add(new Token(exname, oArgument.GetLine(), oArgument.GetOffset(), oArgument.GetColumn(), new TokenStream(exname, oArgument.GetLine(), oArgument.GetOffset()).TokenAt(0).GetKind()));
                    }
                }
            } else {
                newArgs.Add(oArgument);
            }
        }
        m_lisTokens = newArgs;
        m_iPosition = old_le;
    }//--/Public.Substitute--------------------------------------------/
    //--Public.SimplifyExpression-------------------------------------/
    public TokenStream FoldConstants() {
        if (m_iPosition == m_lisTokens.Count) {
            return this;
        }
        Token oToken = m_lisTokens[m_iPosition];
        Token oNewArg = null;
        string[] strOperators = { ResourceStrings.GetString(-1851401593), ResourceStrings.GetString(-1851400511), ResourceStrings.GetString(-1851403688), ResourceStrings.GetString(-1851401569), ResourceStrings.GetString(-1851401497), ResourceStrings.GetString(-1851404567), ResourceStrings.GetString(-1851400503), ResourceStrings.GetString(-1851404575), ResourceStrings.GetString(-1851404648), ResourceStrings.GetString(-1851404649), ResourceStrings.GetString(-1851404657), ResourceStrings.GetString(-1851404666), ResourceStrings.GetString(-1851404610), ResourceStrings.GetString(-1851404619), ResourceStrings.GetString(-1851404628), ResourceStrings.GetString(-1851401585), ResourceStrings.GetString(-1851404453), ResourceStrings.GetString(-1851404461), ResourceStrings.GetString(-1851404469), ResourceStrings.GetString(-1851404478), ResourceStrings.GetString(-1851401577), ResourceStrings.GetString(-1851401545), ResourceStrings.GetString(-1851400661), ResourceStrings.GetString(-1851400669) };
        if (new ValueSet<Token.TokenKind>(Token.TokenKind.Byte, Token.TokenKind.Word, Token.TokenKind.Char).Contains(oToken.GetKind()) || new ValueSet<LPCSTR>(strOperators).Contains(oToken.GetText())) {
            INT iResult = CalculateExpression(ConvertToPostfix());
            // The range -32768 to 65535 admits both signed and unsigned 16-bit values. The result
            // is Byte from -128 to 255 and Word otherwise. For example, 200 plus 100 gives 300 and
            // becomes Word, while 0 minus 1 gives -1 and becomes Byte.
            if (iResult < -32768 || iResult > 65535) {
                new FatalError(FatalError.ErrorCode.ValueOutOfRange, oToken);
            }
            oNewArg = new Token(
                iResult.ToString(),
                oToken.GetLine(),
                oToken.GetOffset(),
                oToken.GetColumn(),
                iResult >= -128 && iResult <= 255 ? Token.TokenKind.Byte : Token.TokenKind.Word
            );
        } else if (oToken.GetKind() == Token.TokenKind.String) {
            LPCSTR strChars = TextFormat.StripQuotes(oToken.GetText());
            bool bIgnorePlus = false;
            // After the first string, tokens must alternate between the join text and a String.
            // Any other token is reported. The contents lose their quotes and are wrapped in one
            // new pair.
            for (INT i = m_iPosition + 1; i < m_lisTokens.Count; i++) {
                if (bIgnorePlus && m_lisTokens[i].GetKind() == Token.TokenKind.String) {
                    strChars += TextFormat.StripQuotes(m_lisTokens[i].GetText());
                } else if (bIgnorePlus || m_lisTokens[i].GetText() != ResourceStrings.GetString(-1851400503)) {
                    new FatalError(FatalError.ErrorCode.UnexpectedToken, m_lisTokens[i]);
                }
                bIgnorePlus = !bIgnorePlus;
            }
            oNewArg = new Token(
                '"' + strChars + '"',
                oToken.GetLine(),
                oToken.GetOffset(),
                oToken.GetColumn(),
                Token.TokenKind.String
            );
        } else {
            return this;
        }
        // After this, Count is the position plus one.
        m_lisTokens.RemoveRange(m_iPosition, m_lisTokens.Count - m_iPosition);
        m_lisTokens.Add(oNewArg);
        return this;
    }//--/Public.SimplifyExpression-------------------------------------/
    //--Private static.CalculateExpression----------------------------/
    static private INT CalculateExpression(List<Token> oPostfixList) {
        Stack<INT> oStack = new Stack<INT>();
        INT iParen = 0;
        foreach (Token Str in oPostfixList) {
            if (new ValueSet<string>(ResourceStrings.GetString(-1851401593), ResourceStrings.GetString(-1851399996), ResourceStrings.GetString(-1851403688)).Contains(Str.GetText())) {
                if (oStack.Count < 1) {
                    new FatalError(FatalError.ErrorCode.MissingOperand, Str);
                }
                if (Str.GetText() == ResourceStrings.GetString(-1851401593)) {
                    // A zero becomes 1, and any nonzero value becomes 0.
                    if (oStack.Pop() == 0) {
                        oStack.Push(1);
                    } else {
                        oStack.Push(0);
                    }
                } else if (Str.GetText() == ResourceStrings.GetString(-1851399996)) {
                    oStack.Push(-oStack.Pop());
                } else {
                    oStack.Push(~oStack.Pop());
                }
            } else if (new ValueSet<string>(ResourceStrings.GetString(-1851401569), ResourceStrings.GetString(-1851401497), ResourceStrings.GetString(-1851404567), ResourceStrings.GetString(-1851400503), ResourceStrings.GetString(-1851400511), ResourceStrings.GetString(-1851404575), ResourceStrings.GetString(-1851404648), ResourceStrings.GetString(-1851404649), ResourceStrings.GetString(-1851404657), ResourceStrings.GetString(-1851404666), ResourceStrings.GetString(-1851404610), ResourceStrings.GetString(-1851404619), ResourceStrings.GetString(-1851404628), ResourceStrings.GetString(-1851401585), ResourceStrings.GetString(-1851404453), ResourceStrings.GetString(-1851404461), ResourceStrings.GetString(-1851404469), ResourceStrings.GetString(-1851404478)).Contains(Str.GetText())) {
                // Binary operators need two values on the stack, and unary operators need one.
                if (oStack.Count < 2) {
                    new FatalError(FatalError.ErrorCode.MissingOperand, Str);
                }
                INT vA = oStack.Pop();
                if ((Str.GetText() == ResourceStrings.GetString(-1851401497) || Str.GetText() == ResourceStrings.GetString(-1851404567)) && vA == 0) {
                    new FatalError(FatalError.ErrorCode.DivisionByZero, Str);
                }
                INT vB = oStack.Pop();
                if (Str.GetText() == ResourceStrings.GetString(-1851401569)) {
                    oStack.Push(vB * vA);
                } else if (Str.GetText() == ResourceStrings.GetString(-1851401497)) {
                    oStack.Push(vB / vA);
                } else if (Str.GetText() == ResourceStrings.GetString(-1851404567)) {
                    oStack.Push(vB % vA);
                } else if (Str.GetText() == ResourceStrings.GetString(-1851400503)) {
                    oStack.Push(vB + vA);
                } else if (Str.GetText() == ResourceStrings.GetString(-1851400511)) {
                    oStack.Push(vB - vA);
                } else if (Str.GetText() == ResourceStrings.GetString(-1851404575)) {
                    // C# uses only the low five bits of an int shift count, so a count of 33
                    // shifts by 1.
                    oStack.Push(vB << vA);
                } else if (Str.GetText() == ResourceStrings.GetString(-1851404648)) {
                    oStack.Push(vB >> vA);
                } else if (Str.GetText() == ResourceStrings.GetString(-1851404649)) {
                    oStack.Push(vB < vA ? 1 : 0);
                } else if (Str.GetText() == ResourceStrings.GetString(-1851404657)) {
                    // Pushes 1 when vB <= vA.
                    if (vB > vA) {
                        oStack.Push(0);
                    } else {
                        oStack.Push(1);
                    }
                } else if (Str.GetText() == ResourceStrings.GetString(-1851404666)) {
                    oStack.Push(vB > vA ? 1 : 0);
                } else if (Str.GetText() == ResourceStrings.GetString(-1851404610)) {
                    // Pushes 1 when vB >= vA.
                    if (vB < vA) {
                        oStack.Push(0);
                    } else {
                        oStack.Push(1);
                    }
                } else if (Str.GetText() == ResourceStrings.GetString(-1851404619)) {
                    oStack.Push(vB == vA ? 1 : 0);
                } else if (Str.GetText() == ResourceStrings.GetString(-1851404628)) {
                    if (vB == vA) {
                        oStack.Push(0);
                    } else {
                        oStack.Push(1);
                    }
                } else if (Str.GetText() == ResourceStrings.GetString(-1851401585)) {
                    oStack.Push(vB & vA);
                } else if (Str.GetText() == ResourceStrings.GetString(-1851404453)) {
                    oStack.Push(vB ^ vA);
                } else if (Str.GetText() == ResourceStrings.GetString(-1851404461)) {
                    oStack.Push(vB | vA);
                } else if (Str.GetText() == ResourceStrings.GetString(-1851404469)) {
                    // Pushes 1 only when both operands are nonzero. The branch below pushes 1 when
                    // either is nonzero. For example, operands 5 and 3 give 1 in both cases, never
                    // a bitwise mix.
                    if (vB == 0 || vA == 0) {
                        oStack.Push(0);
                    } else {
                        oStack.Push(1);
                    }
                } else {
                    if (vB == 0 && vA == 0) {
                        oStack.Push(0);
                    } else {
                        oStack.Push(1);
                    }
                }
            } else if (new ValueSet<string>(ResourceStrings.GetString(-1851401577), ResourceStrings.GetString(-1851401545)).Contains(Str.GetText())) {
                // Each closer of the conditional pair pops three values: the top is the third
                // operand, the next is the second, and the one below is the condition. For
                // example, 1 7 9 yields 7, and 0 7 9 yields 9. A closer without an earlier opener
                // is reported.
                if (Str.GetText() == ResourceStrings.GetString(-1851401577)) {
                    iParen++;
                } else {
                    if (--iParen < 0) {
                        new FatalError(FatalError.ErrorCode.UnexpectedToken, Str);
                    }
                    if (oStack.Count < 3) {
                        new FatalError(FatalError.ErrorCode.IncompleteConditional, Str);
                    }
                    INT i2 = oStack.Pop();
                    INT value1 = oStack.Pop();
                    INT value2 = oStack.Pop();
                    oStack.Push(value2 == 0 ? i2 : value1);
                }
            } else {
                // Any other token is an operand. Char tokens use their character code, and all
                // others use ToNumber.
                oStack.Push(Str.GetKind() == Token.TokenKind.Char ? Str.ToCharCode() : Str.ToNumber());
            }
        }
        // Exactly one value must remain, and the conditional pair must be balanced. The error
        // points at the first postfix token, so the list must not be empty.
        if (oStack.Count != 1 || iParen != 0) {
            new FatalError(FatalError.ErrorCode.InvalidExpression, oPostfixList[0]);
        }
        return (oStack.Pop());
    }//--/Public.CalculateExpression------------------------------------/
    //--private.ConvertToPostfix--------------------------------------/
    private List<Token> ConvertToPostfix() {
        List<Token> oOut = new List<Token>();
        Stack<Token> oOps = new Stack<Token>();
        for (INT i = m_iPosition; i < m_lisTokens.Count; i++) {
            Token oToken = m_lisTokens[i];
            // A minus becomes the unary form when it is first in the list, or follows an
            // Operator-kind token or an opener. The previous token is looked up in the whole list,
            // even when it lies before the position.
            if (oToken.GetText() == ResourceStrings.GetString(-1851400511)) {
                Token oLast = i == 0 ? null : m_lisTokens[(i - 1)];
                if (oLast == null || oLast.GetKind() == Token.TokenKind.Operator || oLast.GetText() == ResourceStrings.GetString(-1851400661)) {
                    oToken = new Token(ResourceStrings.GetString(-1851399996), oToken.GetLine(), oToken.GetOffset(), oToken.GetColumn(), Token.TokenKind.Operator);
                }
            }
            if (oToken.GetText() == ResourceStrings.GetString(-1851400661)) {
                oOps.Push(oToken);
            } else if (oToken.GetText() == ResourceStrings.GetString(-1851400669)) {
                while (oOps.Count > 0 && oOps.Peek().GetText() != ResourceStrings.GetString(-1851400661)) {
                    oOut.Add(oOps.Pop());
                }
                if (oOps.Count == 0) {
                    new FatalError(FatalError.ErrorCode.UnbalancedParentheses, oToken);
                }
                oOps.Pop();
            } else if (oToken.GetKind() == Token.TokenKind.Operator) {
                // Popping while the stacked precedence is >= the incoming one makes equal levels
                // left-associative, so a - b - c is evaluated as (a - b) - c. A unary operator, at
                // level 12, pops nothing, so two in a row apply right to left.
                while (oOps.Count > 0 && oOps.Peek().GetText() != ResourceStrings.GetString(-1851400661) && OpPrecedence(oOps.Peek()) >= OpPrecedence(oToken) && OpPrecedence(oToken) != 12) {
                    oOut.Add(oOps.Pop());
                }
                oOps.Push(oToken);
            } else {
                oOut.Add(oToken);
            }
        }

        // pop off any remaining operators
        while (oOps.Count > 0) {
            // An opener left on the stack had no closer.
            if (oOps.Peek().GetText() == ResourceStrings.GetString(-1851400661)) {
                new FatalError(FatalError.ErrorCode.UnbalancedParentheses, oOps.Pop());
            }
            oOut.Add(oOps.Pop());
        }
        return (oOut);
    }//--/private.ConvertToPostfix--------------------------------------/
    //--private.OpPrecedence------------------------------------------/
    static private INT OpPrecedence(Token oToken) {
        string strChars = oToken.GetText();
        if (new ValueSet<string>(ResourceStrings.GetString(-1851401593), ResourceStrings.GetString(-1851399996), ResourceStrings.GetString(-1851403688)).Contains(strChars)) {
            return 12;
        } else if (strChars == ResourceStrings.GetString(-1851401569) || strChars == ResourceStrings.GetString(-1851401497) || strChars == ResourceStrings.GetString(-1851404567)) {
            return 11;
        } else if (strChars == ResourceStrings.GetString(-1851400503) || strChars == ResourceStrings.GetString(-1851400511)) {
            return 10;
        } else if (strChars == ResourceStrings.GetString(-1851404575) || strChars == ResourceStrings.GetString(-1851404648)) {
            return 9;
        } else if (strChars == ResourceStrings.GetString(-1851404649) || strChars == ResourceStrings.GetString(-1851404666) || strChars == ResourceStrings.GetString(-1851404610) || strChars == ResourceStrings.GetString(-1851404657)) {
            return 8;
        } else if (strChars == ResourceStrings.GetString(-1851404619) || strChars == ResourceStrings.GetString(-1851404628)) {
            return 7;
        } else if (strChars == ResourceStrings.GetString(-1851401585)) {
            return 6;
        } else if (strChars == ResourceStrings.GetString(-1851404453)) {
            return 5;
        } else if (strChars == ResourceStrings.GetString(-1851404461)) {
            return 4;
        } else if (strChars == ResourceStrings.GetString(-1851404469)) {
            return 3;
        } else if (strChars == ResourceStrings.GetString(-1851404478)) {
            return 2;
        } else {
            return 1;
        }
    }//--/private.OpPrecedence------------------------------------------/
    //--Public.Count--------------------------------------------------/
    public INT Count() {
        return m_lisTokens.Count;
    }//--/Public.Count-------------------------------------------------/

    //--Public.Last---------------------------------------------------/
    public Token Previous() {
        if (m_iPosition <= 0) {
            return null;
        }
        return m_lisTokens[m_iPosition - 1];
    }//--/Public.Last--------------------------------------------------/

    //--Public.Peek---------------------------------------------------/
    public Token Current() {
        if (m_iPosition == m_lisTokens.Count) {
            return null;
        }
        return m_lisTokens[m_iPosition];
    }//--/Public.Peek---------------------------------------------------/
    //--Public.PeekNext-----------------------------------------------/
    public Token Lookahead() {
        // Returns null when the current token is the last one or the stream is exhausted.
        if (m_iPosition >= m_lisTokens.Count - 1) {
            return null;
        }
        return m_lisTokens[m_iPosition + 1];
    }//--/Public.PeekNext-----------------------------------------------/
    //--Public.At-----------------------------------------------------/
    public Token TokenAt(INT iIndex) {
        // Uses an absolute index and ignores the read position.
        return m_lisTokens[iIndex];
    }//--/Public.At----------------------------------------------------/
    //--Operator.Concat-----------------------------------------------/
    static public TokenStream operator +(TokenStream oArg1, Token oArg2) {
        // Both operators build a new stream at position zero and leave their operands unchanged.
        TokenStream oResult = new TokenStream();
        oResult.m_lisTokens.AddRange(oArg1.m_lisTokens);
        oResult.m_lisTokens.Add(oArg2);
        return (oResult);
    }//--/Operator.Concat------------------------------------------------/
    //--Operator.Concat-----------------------------------------------/
    static public TokenStream operator +(TokenStream oArg1, TokenStream oArg2) {
        TokenStream oResult = new TokenStream();
        oResult.m_lisTokens.AddRange(oArg1.m_lisTokens);
        oResult.m_lisTokens.AddRange(oArg2.m_lisTokens);
        return (oResult);
    }//--/Operator.Concat------------------------------------------------/
}
