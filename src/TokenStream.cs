/*
 * Turns one source line into typed tokens, then serves as a cursor-based reader over them. The
 * line constructor classifies each lexeme as an operator, comment, keyword, identifier, byte or
 * word number, char, string or symbol, and records its file, line and 1-based column. One shared
 * position, m_iPosition, is moved by Advance, the Expect methods, ReadGroup, SplitGroups and
 * ExpandMacros, while Current, Lookahead, Previous and ReadRemainingText only read it.
 * FoldConstants collapses the tokens from the cursor to the end into one value or string token,
 * using ConvertToPostfix, OpPrecedence and CalculateExpression. Errors are reported by
 * constructing FatalError with a code and the offending token.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class TokenStream {
    /// <summary>
    /// Index of the next token to read; it equals the list count when the stream is exhausted.
    /// Every constructor leaves it at 0.
    /// </summary>
    private int m_iPosition;
    /// <summary>
    /// Tokens in source order. ExpandMacros replaces this list and FoldConstants shortens it in
    /// place.
    /// </summary>
    private List<Token> m_lisTokens = new List<Token>();

    public TokenStream() {
    }
    /// <summary>
    /// Copies the other stream's tokens but not its cursor, so the copy starts at its first token;
    /// the two lists are separate, so later changes to one do not affect the other.
    /// </summary>
    public TokenStream(TokenStream oOther) {
        m_lisTokens.AddRange(oOther.m_lisTokens);
    }
    public TokenStream(List<Token> oOther) {
        m_lisTokens.AddRange(oOther);
    }
    /// <summary>
    /// Scans strLine once from left to right, skipping blanks and choosing the lexeme kind from its
    /// first glyph. The loop ends when the index reaches the glyph count, so an empty or all-blank
    /// line yields an empty stream.
    /// </summary>
    public TokenStream(string strLine, int iFileIndex, int iLineIndex) {
        TextLine oLine = new TextLine(strLine);
        int iCharIndex = 0;
        while (iCharIndex < oLine.GetCount()) {
            while (iCharIndex < oLine.GetCount() && oLine.GetGlyph(iCharIndex).IsBlank()) {
                iCharIndex += 1;
            }
            if (iCharIndex < oLine.GetCount()) {
                Token.TokenKind eToken;
                string strToken = string.Empty;
                // Column of the token's first glyph, counted from 1.
                int iCharPos = iCharIndex + 1;
                if (oLine.GetGlyph(iCharIndex).IsOperatorChar()) {
                    // Operator spellings; the comment marker at the end of the list is matched as
                    // an operator before the rest of the line is taken.
                    string[] strOperators = { ResourceStrings.GetString(-1851402829), ResourceStrings.GetString(-1851402838), ResourceStrings.GetString(-1851401593), ResourceStrings.GetString(-1851400511), ResourceStrings.GetString(-1851401569), ResourceStrings.GetString(-1851402847), ResourceStrings.GetString(-1851401585), ResourceStrings.GetString(-1851403688), ResourceStrings.GetString(-1851401497), ResourceStrings.GetString(-1851404567), ResourceStrings.GetString(-1851400503), ResourceStrings.GetString(-1851404575), ResourceStrings.GetString(-1851404648), ResourceStrings.GetString(-1851404649), ResourceStrings.GetString(-1851404657), ResourceStrings.GetString(-1851404666), ResourceStrings.GetString(-1851404610), ResourceStrings.GetString(-1851404619), ResourceStrings.GetString(-1851404628), ResourceStrings.GetString(-1851401585), ResourceStrings.GetString(-1851404453), ResourceStrings.GetString(-1851404461), ResourceStrings.GetString(-1851404469), ResourceStrings.GetString(-1851404478), ResourceStrings.GetString(-1851401771), ResourceStrings.GetString(-1851404423), ResourceStrings.GetString(-1851404432), ResourceStrings.GetString(-1851404433), ResourceStrings.GetString(-1851404442), ResourceStrings.GetString(-1851404515), ResourceStrings.GetString(-1851404524), ResourceStrings.GetString(-1851404542), ResourceStrings.GetString(-1851404488), ResourceStrings.GetString(-1851404489), ResourceStrings.GetString(-1851404498), ResourceStrings.GetString(-1851401577), ResourceStrings.GetString(-1851401545), ResourceStrings.GetString(-1851400139) };
                    ValueSet<string> oOperators = new ValueSet<string>(strOperators);
                    // Longest match: a glyph is appended only while the text so far plus that
                    // glyph is still in the set, so a multi-glyph operator is recognised only when
                    // every shorter prefix of it is also listed.
                    while (iCharIndex < oLine.GetCount() && oLine.GetGlyph(iCharIndex).IsOperatorChar() && oOperators.Contains(strToken + (string) oLine.GetGlyph(iCharIndex))) {
                        strToken += (string) oLine.GetGlyph(iCharIndex++);
                    }
                    // When the matched operator is the comment marker, every remaining glyph of
                    // the line joins this one Comment token, which ends the scan of the line.
                    if (strToken == ResourceStrings.GetString(-1851400139)) {
                        while (iCharIndex < oLine.GetCount()) {
                            strToken += (string) oLine.GetGlyph(iCharIndex++);
                        }
                        eToken = Token.TokenKind.Comment;
                    } else {
                        eToken = Token.TokenKind.Operator;
                    }
                } else if (oLine.GetGlyph(iCharIndex).IsLetter()) {
                    while (iCharIndex < oLine.GetCount() && oLine.GetGlyph(iCharIndex).IsIdentifierChar()) {
                        strToken += (string) oLine.GetGlyph(iCharIndex++);
                    }
                    // Keywords are matched case-insensitively and stored in lower case, while
                    // identifiers keep the spelling written in the source.
                    string[] strKeywords = { ResourceStrings.GetString(-1851401850), ResourceStrings.GetString(-1851401779), ResourceStrings.GetString(-1851401828), ResourceStrings.GetString(-1851401759), ResourceStrings.GetString(-1851401948), ResourceStrings.GetString(-1851402451), ResourceStrings.GetString(-1851402744), ResourceStrings.GetString(-1851402351), ResourceStrings.GetString(-1851402659), ResourceStrings.GetString(-1851402961), ResourceStrings.GetString(-1851402958), ResourceStrings.GetString(-1851401942), ResourceStrings.GetString(-1851402674), ResourceStrings.GetString(-1851402650), ResourceStrings.GetString(-1851402631), ResourceStrings.GetString(-1851403205), ResourceStrings.GetString(-1851402798), ResourceStrings.GetString(-1851401822), ResourceStrings.GetString(-1851402646), ResourceStrings.GetString(-1851402585), ResourceStrings.GetString(-1851401847) };
                    ValueSet<string> oKeywords = new ValueSet<string>(strKeywords);
                    if (oKeywords.Contains(strToken.ToLower())) {
                        eToken = Token.TokenKind.Keyword;
                        strToken = strToken.ToLower();
                    } else {
                        eToken = Token.TokenKind.Identifier;
                    }
                } else if (oLine.GetGlyph(iCharIndex).IsDigit()) {
                    while (iCharIndex < oLine.GetCount() && oLine.GetGlyph(iCharIndex).IsDigit()) {
                        strToken += (string) oLine.GetGlyph(iCharIndex++);
                    }
                    // A temporary Token is built only to convert the digits with ToNumber and to
                    // point any range error at this lexeme.
                    Token oNumber = new Token(strToken, iFileIndex, iLineIndex, iCharPos, Token.TokenKind.Word);
                    int iValue = oNumber.ToNumber();
                    if (iValue < 0 || iValue > 65535) {
                        new FatalError(FatalError.ErrorCode.ValueOutOfRange, oNumber);
                    }
                    // Values up to 255 are Byte and 256 to 65535 are Word, so 255 gives Byte and
                    // 256 gives Word; hex literals below follow the same rule.
                    eToken = iValue > 255 ? Token.TokenKind.Word : Token.TokenKind.Byte;
                } else if ((char) oLine.GetGlyph(iCharIndex) == '#') {
                    // The leading hash stays in the token text, the same form the hex escape
                    // further down passes to ToNumber.
                    strToken += (string) oLine.GetGlyph(iCharIndex++);
                    while (iCharIndex < oLine.GetCount() && oLine.GetGlyph(iCharIndex).IsHexDigit()) {
                        strToken += (string) oLine.GetGlyph(iCharIndex++);
                    }
                    Token oHexNumber = new Token(strToken, iFileIndex, iLineIndex, iCharPos, Token.TokenKind.HexNumber);
                    int iHexValue = oHexNumber.ToNumber();
                    if (iHexValue < 0 || iHexValue > 65535) {
                        new FatalError(FatalError.ErrorCode.ValueOutOfRange, oHexNumber);
                    }
                    eToken = iHexValue > 255 ? Token.TokenKind.Word : Token.TokenKind.Byte;
                } else if ((char) oLine.GetGlyph(iCharIndex) == '\'' || (char) oLine.GetGlyph(iCharIndex) == '"') {
                    char chEnclose = (char) oLine.GetGlyph(iCharIndex);
                    strToken += (string) oLine.GetGlyph(iCharIndex++);
                    bool bEscapeChar = false;
                    // Runs until an unescaped copy of the opening quote or the end of the line; an
                    // escaped quote does not end the literal.
                    while (iCharIndex < oLine.GetCount() && ((char) oLine.GetGlyph(iCharIndex) != chEnclose || bEscapeChar)) {
                        if (bEscapeChar) {
                            // A hex escape reads at most two hex digits and stores the single
                            // character with that code; with no digits after it, a plain x is
                            // kept.
                            if ((char) oLine.GetGlyph(iCharIndex) == 'x') {
                                iCharIndex += 1;
                                string strHexChar = string.Empty;
                                while (iCharIndex < oLine.GetCount() && new CharInfo((char) oLine.GetGlyph(iCharIndex)).IsHexDigit() && strHexChar.Length < 2) {
                                    strHexChar += (string) oLine.GetGlyph(iCharIndex++);
                                }
                                if (strHexChar.Length == 0) {
                                    strToken += 'x';
                                } else {
                                    strToken += (char) new Token("#" + strHexChar).ToNumber();
                                }
                            } else {
                                // Other escapes are translated by position: the escaped glyph's
                                // index in one resource string selects the replacement at the same
                                // index in another; a glyph not found there is kept as written.
                                int iEscapeIndex = ResourceStrings.GetString(-1851400148).IndexOf((char) oLine.GetGlyph(iCharIndex));
                                if (iEscapeIndex != -1) {
                                    strToken += ResourceStrings.GetString(-1851399972)[iEscapeIndex];
                                } else {
                                    strToken += (string) oLine.GetGlyph(iCharIndex);
                                }
                                iCharIndex += 1;
                            }
                            bEscapeChar = false;
                        } else {
                            if ((char) oLine.GetGlyph(iCharIndex) == '\\') {
                                bEscapeChar = true;
                            } else {
                                strToken += (string) oLine.GetGlyph(iCharIndex);
                            }
                            iCharIndex += 1;
                        }
                    }
                    // The closing quote is appended only when it was found; at the end of the line
                    // the literal stays open and fails the checks below.
                    if (iCharIndex < oLine.GetCount()) {
                        strToken += (string) oLine.GetGlyph(iCharIndex++);
                    }
                    eToken = chEnclose == '\'' ? Token.TokenKind.Char : Token.TokenKind.String;
                    if (chEnclose == '\'') {
                        // After decoding, a char literal must be three characters long and end
                        // with the expected closing text, that is one character between quotes; an
                        // escape with two hex digits decodes to one character and so passes.
                        if (!strToken.EndsWith(ResourceStrings.GetString(-1851399988)) || strToken.Length != 3) {
                            new FatalError(FatalError.ErrorCode.InvalidCharLiteral, new Token(strToken, iFileIndex, iLineIndex, iCharPos, eToken));
                        }
                        eToken = Token.TokenKind.Char;
                    } else {
                        // A string needs only its closing text and at least two characters, so an
                        // empty string between quotes is accepted.
                        if (!strToken.EndsWith(ResourceStrings.GetString(-1851400653)) || strToken.Length < 2) {
                            new FatalError(FatalError.ErrorCode.UnterminatedString, new Token(strToken, iFileIndex, iLineIndex, iCharPos, eToken));
                        }
                        eToken = Token.TokenKind.String;
                    }
                } else {
                    // Any other glyph becomes a one-glyph Symbol token.
                    strToken = (string) oLine.GetGlyph(iCharIndex++);
                    eToken = Token.TokenKind.Symbol;
                }
                m_lisTokens.Add(new Token(strToken, iFileIndex, iLineIndex, iCharPos, eToken));
            }
        }
    }//--/Constructor------------------------------------------------/
    //--Public.Next---------------------------------------------------/
    public Token Advance(int iCount) {
        // Returns the token at the cursor before moving, so Advance(1) consumes it and Advance(0)
        // only peeks; the cursor must be on a token when this is called.
        Token oToken = m_lisTokens[m_iPosition];
        m_iPosition += iCount;
        return oToken;
    }//--/Public.Next--------------------------------------------------/
    //--Public.NextRequire--------------------------------------------/
    public Token ExpectText(string strMatch) {
        // With no current token, the error is reported at the token returned by the last token's
        // Advance.
        if (m_iPosition == m_lisTokens.Count) {
            new FatalError(FatalError.ErrorCode.UnexpectedEnd, m_lisTokens[m_iPosition - 1].Advance());
        }
        if (m_lisTokens[m_iPosition].GetText() != strMatch) {
            new FatalError(FatalError.ErrorCode.UnexpectedToken, m_lisTokens[m_iPosition]);
        }
        // The comparison is exact and case-sensitive; keywords were lower-cased by the line
        // constructor, so a lower-case keyword matches whatever casing the source used.
        return m_lisTokens[m_iPosition++];
    }//--/Public.NextRequire-------------------------------------------/
    //--Public.NextRequire--------------------------------------------/
    public Token ExpectKind(Token.TokenKind[] eValues) {
        if (m_iPosition == m_lisTokens.Count) {
            new FatalError(FatalError.ErrorCode.UnexpectedEnd, m_lisTokens[m_iPosition - 1].Advance());
        }
        // Kinds are tried in array order and the first match consumes the token; an empty array
        // always reaches the error.
        foreach (Token.TokenKind eValue in eValues) {
            if (eValue == m_lisTokens[m_iPosition].GetKind()) {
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
        // Same as ExpectKind but matching the exact token text against each candidate.
        foreach (string strValue in strValues) {
            if (strValue == m_lisTokens[m_iPosition].GetText()) {
                return m_lisTokens[m_iPosition++];
            }
        }
        new FatalError(FatalError.ErrorCode.UnexpectedToken, m_lisTokens[m_iPosition]);
        return null;
    }//--/Public.NextRequire-------------------------------------------/
    //--Public.RequireToken-------------------------------------------/
    public void RequireTokenAvailable() {
        // Checks only that a token remains at the cursor; it neither reads nor moves.
        if (m_iPosition == m_lisTokens.Count) {
            new FatalError(FatalError.ErrorCode.UnexpectedEnd, m_lisTokens[m_iPosition - 1].Advance());
        }
    }//--/Public.RequireToken------------------------------------------/
    //--Public.ExpectEnd----------------------------------------------/
    public void RequireEnd() {
        // Any token left at or after the cursor is reported, pointing at the first one; an
        // exhausted stream passes.
        if (m_iPosition < m_lisTokens.Count) {
            new FatalError(FatalError.ErrorCode.ExtraTokens, m_lisTokens[m_iPosition]);
        }
    }//--/Public.ExpectEnd---------------------------------------------/
    //--Public static.ListFromList------------------------------------/
    public static List<Token> ExtractSingleTokens(List<TokenStream> oGroups, bool bRequired, Token oErrorToken, Token.TokenKind[] eAllows) {
        // With bRequired, an empty group list is reported at oErrorToken; without it an empty list
        // gives an empty result.
        if (bRequired && oGroups.Count == 0) {
            new FatalError(FatalError.ErrorCode.UnexpectedEnd, oErrorToken);
        }
        List<Token> oResult = new List<Token>();
        foreach (TokenStream oGroup in oGroups) {
            // Folding changes the group itself and starts at the group's cursor, which is 0 for
            // groups built by SplitGroups.
            oGroup.FoldConstants();
            if (oGroup.m_lisTokens.Count == 0) {
                new FatalError(FatalError.ErrorCode.UnexpectedEnd, oErrorToken);
            }
            // The second token is reported, so an expression that did not fold, such as one
            // starting with an identifier, fails here.
            if (oGroup.m_lisTokens.Count > 1) {
                new FatalError(FatalError.ErrorCode.ExtraTokens, oGroup.m_lisTokens[1]);
            }
            bool bAllowed = false;
            foreach (Token.TokenKind eAllowed in eAllows) {
                if (eAllowed == oGroup.m_lisTokens[0].GetKind()) {
                    bAllowed = true;
                    break;
                }
            }
            if (!bAllowed) {
                new FatalError(FatalError.ErrorCode.UnexpectedToken, oGroup.m_lisTokens[0]);
            }
            // Current is the folded token, because a fresh group's cursor still sits on index 0.
            oResult.Add(oGroup.Current());
        }
        return oResult;
    }//--/Public.ListFromList--------------------------------------------/
    //--Public.GetBracketed--------------------------------------------/
    public TokenStream ReadGroup(string strClose) {
        // Collects the tokens after an already consumed opener up to its matching closer, which is
        // consumed but not returned. Nesting is counted only for the two closers with a known
        // opener; for any other strClose it is not tracked. From x O y C C z with closer C, it
        // returns x O y C and leaves the cursor on z.
        string strOpen;
        if (strClose == ResourceStrings.GetString(-1851400669)) {
            strOpen = ResourceStrings.GetString(-1851400661);
        } else if (strClose == ResourceStrings.GetString(-1851401751)) {
            strOpen = ResourceStrings.GetString(-1851401743);
        } else {
            strOpen = string.Empty;
        }
        TokenStream oResult = new TokenStream();
        int iDepth = 0;
        // The loop stops at strClose only at depth 0; inner closers lower the depth and are kept
        // in the result.
        while (m_iPosition < m_lisTokens.Count && (m_lisTokens[m_iPosition].GetText() != strClose || iDepth > 0)) {
            if (m_lisTokens[m_iPosition].GetText() == strOpen) {
                iDepth += 1;
            } else if (m_lisTokens[m_iPosition].GetText() == strClose && iDepth > 0) {
                iDepth -= 1;
            }
            oResult.m_lisTokens.Add(m_lisTokens[m_iPosition++]);
        }
        if (m_iPosition == m_lisTokens.Count) {
            new FatalError(FatalError.ErrorCode.UnexpectedEnd, m_lisTokens[m_iPosition - 1].Advance());
        } else {
            // Steps over the closer so the caller continues after it.
            m_iPosition += 1;
        }
        return oResult;
    }//--/Public.GetBracketed-------------------------------------------/
    //--Public.SplitByToken-------------------------------------------/
    public List<TokenStream> SplitGroups(string strSeparator) {
        // Consumes the rest of the stream and cuts it at every strSeparator outside both kinds of
        // bracket, using a stack of openers. With separator S, a S b O c S d C yields the groups a
        // and b O c S d C.
        List<TokenStream> oResult = new List<TokenStream>();
        TokenStream oGroup = new TokenStream();
        Stack<Token> oOpeners = new Stack<Token>();
        while (m_iPosition < m_lisTokens.Count) {
            string strText = m_lisTokens[m_iPosition].GetText();
            // Both opener kinds are stacked so each closer can be checked against the kind of the
            // most recent opener.
            if (strText == ResourceStrings.GetString(-1851400661) || strText == ResourceStrings.GetString(-1851401743)) {
                oOpeners.Push(m_lisTokens[m_iPosition]);
            }
            // A closer whose latest opener is of the other kind is reported as unbalanced; a
            // closer with no opener on the stack is not checked and stays in the group.
            if (strText == ResourceStrings.GetString(-1851400669) && oOpeners.Count > 0 && oOpeners.Pop().GetText() != ResourceStrings.GetString(-1851400661)) {
                new FatalError(FatalError.ErrorCode.UnbalancedParentheses, m_lisTokens[m_iPosition]);
            }
            if (strText == ResourceStrings.GetString(-1851401751) && oOpeners.Count > 0 && oOpeners.Pop().GetText() != ResourceStrings.GetString(-1851401743)) {
                new FatalError(FatalError.ErrorCode.UnbalancedParentheses, m_lisTokens[m_iPosition]);
            }
            if (strText == strSeparator && oOpeners.Count == 0) {
                // A separator with nothing before it, at the start or right after another
                // separator, is reported at that separator.
                if (oGroup.Count() == 0) {
                    new FatalError(FatalError.ErrorCode.UnexpectedEnd, m_lisTokens[m_iPosition]);
                }
                // A copy is taken because oGroup is cleared and reused for the next group.
                oResult.Add(new TokenStream(oGroup));
                oGroup.m_lisTokens.Clear();
            } else {
                oGroup.m_lisTokens.Add(m_lisTokens[m_iPosition]);
            }
            m_iPosition += 1;
        }
        // A trailing group is added only if it is non-empty, so a final separator with nothing
        // after it adds no group, and an empty stream yields an empty list.
        if (oGroup.Count() > 0) {
            oResult.Add(new TokenStream(oGroup));
        }
        return oResult;
    }//--/Public.SplitByToken-------------------------------------------/
    //--Public.String-------------------------------------------------/
    public string ReadRemainingText(string strClose) {
        // Builds display text from the cursor onward without moving the cursor: token texts are
        // joined by single spaces up to and including the closing strClose, or to the end if none
        // is found, and the result goes through TextFormat.EscapeChars.
        string strOpen;
        if (strClose == ResourceStrings.GetString(-1851400669)) {
            strOpen = ResourceStrings.GetString(-1851400661);
        } else {
            strOpen = string.Empty;
        }
        // The depth starts at -1 for this closer so that the opener expected at the current
        // position brings it to 0. From O x O y C C z, the result is O x O y C C.
        int iDepth = strClose == ResourceStrings.GetString(-1851400669) ? -1 : 0;
        string strResult = null;
        int iIndex = this.m_iPosition;
        for (; iIndex < m_lisTokens.Count && (m_lisTokens[iIndex].GetText() != strClose || iDepth > 0); iIndex++) {
            if (m_lisTokens[iIndex].GetText() == strOpen) {
                iDepth += 1;
            } else if (m_lisTokens[iIndex].GetText() == strClose && iDepth > 0) {
                iDepth -= 1;
            }
            if (strResult == null) {
                strResult = m_lisTokens[iIndex].GetText();
            } else {
                strResult += ' ' + m_lisTokens[iIndex].GetText();
            }
        }
        // The closer that stopped the loop is appended too, so the text shows the complete
        // bracketed form.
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
        // Compares only token texts, position by position over the whole lists; kinds, source
        // positions and both cursors are ignored, and streams of different length never match.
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
    public void ExpandMacros(Macro oMacro) {
        // Rebuilds the list in one pass: tokens before the cursor are kept, and each token from
        // the cursor on whose text equals the macro name, ignoring case, is replaced by the macro
        // body stamped with the call's file, line and column. New tokens are not rescanned, so a
        // name produced by the body is not expanded again by this call.
        List<Token> oNewTokens = new List<Token>();
        int iStart = m_iPosition;
        for (int i = 0; i < m_iPosition; i++) {
            oNewTokens.Add(m_lisTokens[i]);
        }
        string strName = oMacro.GetName().ToLower();
        while (m_iPosition < m_lisTokens.Count) {
            Token oToken = m_lisTokens[m_iPosition++];
            if (oToken.GetText().ToLower() == strName) {
                // The macro is marked used before its arguments are checked.
                oMacro.SetUsed(true);
                List<TokenStream> oActualArgs = new List<TokenStream>();
                // A positive GetParameterCount() is used as the argument count. The argument group must
                // follow the name and have exactly that many parts. ExpectText and ReadGroup move
                // the same cursor this loop reads, so the argument tokens are consumed rather than
                // copied to the output.
                if (oMacro.GetParameterCount() > 0) {
                    this.ExpectText(ResourceStrings.GetString(-1851400661));
                    oActualArgs = ReadGroup(ResourceStrings.GetString(-1851400669)).SplitGroups(ResourceStrings.GetString(-1851401553));
                    if (oActualArgs.Count != oMacro.GetParameterCount()) {
                        new FatalError(FatalError.ErrorCode.WrongArgumentCount, oToken);
                    }
                }
                foreach (string strEntry in oMacro.GetBody()) {
                    // An entry made of the argument prefix followed by digits stands for the
                    // argument with that zero-based index; its tokens are copied with their own
                    // kinds. A lone prefix is treated as an ordinary entry.
                    if (strEntry.StartsWith(ResourceStrings.GetString(-1851401537)) && strEntry.Length > 1) {
                        int iArgIndex = Int32.Parse(strEntry.Substring(1));
                        for (int iToken = 0; iToken < oActualArgs[iArgIndex].Count(); iToken++) {
                            oNewTokens.Add(new Token(oActualArgs[iArgIndex].TokenAt(iToken).GetText(), oToken.GetFile(), oToken.GetLine(), oToken.GetColumn(), oActualArgs[iArgIndex].TokenAt(iToken).GetKind()));
                        }
                    } else {
                        // Any other entry is tokenized on its own only to take the kind of its
                        // first token; the entry text itself becomes the token text unchanged.
                        oNewTokens.Add(new Token(strEntry, oToken.GetFile(), oToken.GetLine(), oToken.GetColumn(), new TokenStream(strEntry, oToken.GetFile(), oToken.GetLine()).TokenAt(0).GetKind()));
                    }
                }
            } else {
                oNewTokens.Add(oToken);
            }
        }
        m_lisTokens = oNewTokens;
        // The cursor returns to where expansion began, so the caller next reads the expanded
        // tokens.
        m_iPosition = iStart;
    }//--/Public.Substitute--------------------------------------------/
    //--Public.SimplifyExpression-------------------------------------/
    public TokenStream FoldConstants() {
        // Folds the tokens from the cursor to the end into one token in place and returns this
        // stream for chaining. A number, char or operator at the cursor starts an arithmetic fold
        // and a string starts a concatenation; anything else, or an empty remainder, leaves the
        // stream untouched. Only the first token decides, so a remainder beginning with an
        // identifier is never folded.
        if (m_iPosition == m_lisTokens.Count) {
            return this;
        }
        Token oToken = m_lisTokens[m_iPosition];
        Token oFolded = null;
        // Tokens that may begin a foldable expression: the unary and binary operators, both
        // conditional tokens and the grouping opener and closer.
        string[] strOperators = { ResourceStrings.GetString(-1851401593), ResourceStrings.GetString(-1851400511), ResourceStrings.GetString(-1851403688), ResourceStrings.GetString(-1851401569), ResourceStrings.GetString(-1851401497), ResourceStrings.GetString(-1851404567), ResourceStrings.GetString(-1851400503), ResourceStrings.GetString(-1851404575), ResourceStrings.GetString(-1851404648), ResourceStrings.GetString(-1851404649), ResourceStrings.GetString(-1851404657), ResourceStrings.GetString(-1851404666), ResourceStrings.GetString(-1851404610), ResourceStrings.GetString(-1851404619), ResourceStrings.GetString(-1851404628), ResourceStrings.GetString(-1851401585), ResourceStrings.GetString(-1851404453), ResourceStrings.GetString(-1851404461), ResourceStrings.GetString(-1851404469), ResourceStrings.GetString(-1851404478), ResourceStrings.GetString(-1851401577), ResourceStrings.GetString(-1851401545), ResourceStrings.GetString(-1851400661), ResourceStrings.GetString(-1851400669) };
        if (new ValueSet<Token.TokenKind>(Token.TokenKind.Byte, Token.TokenKind.Word, Token.TokenKind.Char).Contains(oToken.GetKind()) || new ValueSet<string>(strOperators).Contains(oToken.GetText())) {
            int iResult = CalculateExpression(ConvertToPostfix());
            // Accepted results span -32768 to 65535, so both signed and unsigned 16-bit values
            // pass.
            if (iResult < -32768 || iResult > 65535) {
                new FatalError(FatalError.ErrorCode.ValueOutOfRange, oToken);
            }
            // Results from -128 to 255 become Byte and the rest Word; 3 times 100 gives 300, a
            // Word, while negating 5 gives -5, a Byte.
            oFolded = new Token(
                iResult.ToString(),
                oToken.GetFile(),
                oToken.GetLine(),
                oToken.GetColumn(),
                iResult >= -128 && iResult <= 255 ? Token.TokenKind.Byte : Token.TokenKind.Word
            );
        } else if (oToken.GetKind() == Token.TokenKind.String) {
            // Strings must alternate with the operator that CalculateExpression treats as
            // addition, as in s1 plus s2 plus s3; quotes are stripped from each piece and the
            // joined text is requoted with double quotes.
            string strText = TextFormat.StripQuotes(oToken.GetText());
            bool bExpectString = false;
            for (int i = m_iPosition + 1; i < m_lisTokens.Count; i++) {
                if (bExpectString && m_lisTokens[i].GetKind() == Token.TokenKind.String) {
                    strText += TextFormat.StripQuotes(m_lisTokens[i].GetText());
                } else if (bExpectString || m_lisTokens[i].GetText() != ResourceStrings.GetString(-1851400503)) {
                    new FatalError(FatalError.ErrorCode.UnexpectedToken, m_lisTokens[i]);
                }
                bExpectString = !bExpectString;
            }
            oFolded = new Token(
                '"' + strText + '"',
                oToken.GetFile(),
                oToken.GetLine(),
                oToken.GetColumn(),
                Token.TokenKind.String
            );
        } else {
            return this;
        }
        // Everything from the cursor onward is replaced by the single folded token, leaving
        // earlier tokens in place.
        m_lisTokens.RemoveRange(m_iPosition, m_lisTokens.Count - m_iPosition);
        m_lisTokens.Add(oFolded);
        return this;
    }//--/Public.SimplifyExpression-------------------------------------/
    //--Private static.CalculateExpression----------------------------/
    static private int CalculateExpression(List<Token> oPostfixList) {
        // Evaluates a postfix list on an int stack: operands are pushed, unary operators replace
        // the top, binary operators combine the top two with the right operand on top, and the
        // second conditional token picks between two values by a third. Comparisons and logical
        // operators push 1 or 0.
        Stack<int> oStack = new Stack<int>();
        int iParen = 0;
        foreach (Token oToken in oPostfixList) {
            if (new ValueSet<string>(ResourceStrings.GetString(-1851401593), ResourceStrings.GetString(-1851399996), ResourceStrings.GetString(-1851403688)).Contains(oToken.GetText())) {
                // Unary group: logical not turns 0 into 1 and any other value into 0; the other
                // two are negation and bitwise complement.
                if (oStack.Count < 1) {
                    new FatalError(FatalError.ErrorCode.MissingOperand, oToken);
                }
                if (oToken.GetText() == ResourceStrings.GetString(-1851401593)) {
                    if (oStack.Pop() == 0) {
                        oStack.Push(1);
                    } else {
                        oStack.Push(0);
                    }
                } else if (oToken.GetText() == ResourceStrings.GetString(-1851399996)) {
                    oStack.Push(-oStack.Pop());
                } else {
                    oStack.Push(~oStack.Pop());
                }
            } else if (new ValueSet<string>(ResourceStrings.GetString(-1851401569), ResourceStrings.GetString(-1851401497), ResourceStrings.GetString(-1851404567), ResourceStrings.GetString(-1851400503), ResourceStrings.GetString(-1851400511), ResourceStrings.GetString(-1851404575), ResourceStrings.GetString(-1851404648), ResourceStrings.GetString(-1851404649), ResourceStrings.GetString(-1851404657), ResourceStrings.GetString(-1851404666), ResourceStrings.GetString(-1851404610), ResourceStrings.GetString(-1851404619), ResourceStrings.GetString(-1851404628), ResourceStrings.GetString(-1851401585), ResourceStrings.GetString(-1851404453), ResourceStrings.GetString(-1851404461), ResourceStrings.GetString(-1851404469), ResourceStrings.GetString(-1851404478)).Contains(oToken.GetText())) {
                if (oStack.Count < 2) {
                    new FatalError(FatalError.ErrorCode.MissingOperand, oToken);
                }
                int iRight = oStack.Pop();
                // The right operand is checked for zero before the left is popped, and only for
                // division and remainder.
                if ((oToken.GetText() == ResourceStrings.GetString(-1851401497) || oToken.GetText() == ResourceStrings.GetString(-1851404567)) && iRight == 0) {
                    new FatalError(FatalError.ErrorCode.DivisionByZero, oToken);
                }
                int iLeft = oStack.Pop();
                if (oToken.GetText() == ResourceStrings.GetString(-1851401569)) {
                    oStack.Push(iLeft * iRight);
                } else if (oToken.GetText() == ResourceStrings.GetString(-1851401497)) {
                    // Integer division truncates toward zero, so -7 divided by 2 gives -3, and the
                    // remainder takes the sign of the left operand.
                    oStack.Push(iLeft / iRight);
                } else if (oToken.GetText() == ResourceStrings.GetString(-1851404567)) {
                    oStack.Push(iLeft % iRight);
                } else if (oToken.GetText() == ResourceStrings.GetString(-1851400503)) {
                    oStack.Push(iLeft + iRight);
                } else if (oToken.GetText() == ResourceStrings.GetString(-1851400511)) {
                    oStack.Push(iLeft - iRight);
                } else if (oToken.GetText() == ResourceStrings.GetString(-1851404575)) {
                    // Shifts follow C# int rules: only the low five bits of the right operand
                    // count, and right shift keeps the sign.
                    oStack.Push(iLeft << iRight);
                } else if (oToken.GetText() == ResourceStrings.GetString(-1851404648)) {
                    oStack.Push(iLeft >> iRight);
                } else if (oToken.GetText() == ResourceStrings.GetString(-1851404649)) {
                    oStack.Push(iLeft < iRight ? 1 : 0);
                } else if (oToken.GetText() == ResourceStrings.GetString(-1851404657)) {
                    // Pushes 1 when iLeft <= iRight.
                    if (iLeft > iRight) {
                        oStack.Push(0);
                    } else {
                        oStack.Push(1);
                    }
                } else if (oToken.GetText() == ResourceStrings.GetString(-1851404666)) {
                    oStack.Push(iLeft > iRight ? 1 : 0);
                } else if (oToken.GetText() == ResourceStrings.GetString(-1851404610)) {
                    // Pushes 1 when iLeft >= iRight.
                    if (iLeft < iRight) {
                        oStack.Push(0);
                    } else {
                        oStack.Push(1);
                    }
                } else if (oToken.GetText() == ResourceStrings.GetString(-1851404619)) {
                    oStack.Push(iLeft == iRight ? 1 : 0);
                } else if (oToken.GetText() == ResourceStrings.GetString(-1851404628)) {
                    if (iLeft == iRight) {
                        oStack.Push(0);
                    } else {
                        oStack.Push(1);
                    }
                } else if (oToken.GetText() == ResourceStrings.GetString(-1851401585)) {
                    oStack.Push(iLeft & iRight);
                } else if (oToken.GetText() == ResourceStrings.GetString(-1851404453)) {
                    oStack.Push(iLeft ^ iRight);
                } else if (oToken.GetText() == ResourceStrings.GetString(-1851404461)) {
                    oStack.Push(iLeft | iRight);
                } else if (oToken.GetText() == ResourceStrings.GetString(-1851404469)) {
                    // Logical and, and the final branch for logical or, look only at zero versus
                    // non-zero and push 0 or 1.
                    if (iLeft == 0 || iRight == 0) {
                        oStack.Push(0);
                    } else {
                        oStack.Push(1);
                    }
                } else {
                    if (iLeft == 0 && iRight == 0) {
                        oStack.Push(0);
                    } else {
                        oStack.Push(1);
                    }
                }
            } else if (new ValueSet<string>(ResourceStrings.GetString(-1851401577), ResourceStrings.GetString(-1851401545)).Contains(oToken.GetText())) {
                if (oToken.GetText() == ResourceStrings.GetString(-1851401577)) {
                    // The first conditional token only counts nesting; its operands stay on the
                    // stack until the matching second token.
                    iParen++;
                } else {
                    if (--iParen < 0) {
                        new FatalError(FatalError.ErrorCode.UnexpectedToken, oToken);
                    }
                    if (oStack.Count < 3) {
                        new FatalError(FatalError.ErrorCode.IncompleteConditional, oToken);
                    }
                    // Values come off in reverse push order: else value, then value, condition; a
                    // zero condition picks the else value, so condition 0 with 4 and 9 pushes 9.
                    int iElse = oStack.Pop();
                    int iThen = oStack.Pop();
                    int iCondition = oStack.Pop();
                    oStack.Push(iCondition == 0 ? iElse : iThen);
                }
            } else {
                // Char tokens are pushed as their character code, every other operand through
                // ToNumber.
                oStack.Push(oToken.GetKind() == Token.TokenKind.Char ? oToken.ToCharCode() : oToken.ToNumber());
            }
        }
        // A well-formed expression leaves exactly one value with every conditional closed;
        // otherwise the error points at the first postfix token.
        if (oStack.Count != 1 || iParen != 0) {
            new FatalError(FatalError.ErrorCode.InvalidExpression, oPostfixList[0]);
        }
        return (oStack.Pop());
    }//--/Public.CalculateExpression------------------------------------/
    //--private.ConvertToPostfix--------------------------------------/
    private List<Token> ConvertToPostfix() {
        // Shunting-yard conversion of the tokens from the cursor to the end: operands go straight
        // to the output, an opener waits on the operator stack, a closer flushes back to its
        // opener and drops both, and operators are ordered by OpPrecedence.
        List<Token> oOut = new List<Token>();
        Stack<Token> oOps = new Stack<Token>();
        for (int i = m_iPosition; i < m_lisTokens.Count; i++) {
            Token oToken = m_lisTokens[i];
            // Subtraction becomes unary negation when it is the list's first token or follows an
            // operator token or an opener, so in a times minus b the minus applies to b alone.
            if (oToken.GetText() == ResourceStrings.GetString(-1851400511)) {
                Token oLast = i == 0 ? null : m_lisTokens[(i - 1)];
                if (oLast == null || oLast.GetKind() == Token.TokenKind.Operator || oLast.GetText() == ResourceStrings.GetString(-1851400661)) {
                    oToken = new Token(ResourceStrings.GetString(-1851399996), oToken.GetFile(), oToken.GetLine(), oToken.GetColumn(), Token.TokenKind.Operator);
                }
            }
            if (oToken.GetText() == ResourceStrings.GetString(-1851400661)) {
                oOps.Push(oToken);
            } else if (oToken.GetText() == ResourceStrings.GetString(-1851400669)) {
                while (oOps.Count > 0 && oOps.Peek().GetText() != ResourceStrings.GetString(-1851400661)) {
                    oOut.Add(oOps.Pop());
                }
                // A closer with no opener left on the stack is reported.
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
                // Both conditional tokens rank 1, so the second pops the first: condition Q then C
                // else becomes condition then Q else C, the order CalculateExpression expects.
                oOps.Push(oToken);
            } else {
                oOut.Add(oToken);
            }
        }

        // pop off any remaining operators
        while (oOps.Count > 0) {
            // An opener still stacked at the end never met its closer.
            if (oOps.Peek().GetText() == ResourceStrings.GetString(-1851400661)) {
                new FatalError(FatalError.ErrorCode.UnbalancedParentheses, oOps.Pop());
            }
            oOut.Add(oOps.Pop());
        }
        return (oOut);
    }//--/private.ConvertToPostfix--------------------------------------/
    //--private.OpPrecedence------------------------------------------/
    static private int OpPrecedence(Token oToken) {
        // Binding strength runs from 12 for the three unary operators through multiplicative 11,
        // additive 10, shifts 9, ordering comparisons 8, equality 7, bitwise and 6, xor 5, or 4,
        // logical and 3 and logical or 2; everything else, including both conditional tokens, gets
        // 1. So in a plus b times c the product is taken first, since 11 outranks 10.
        string strText = oToken.GetText();
        if (new ValueSet<string>(ResourceStrings.GetString(-1851401593), ResourceStrings.GetString(-1851399996), ResourceStrings.GetString(-1851403688)).Contains(strText)) {
            return 12;
        } else if (strText == ResourceStrings.GetString(-1851401569) || strText == ResourceStrings.GetString(-1851401497) || strText == ResourceStrings.GetString(-1851404567)) {
            return 11;
        } else if (strText == ResourceStrings.GetString(-1851400503) || strText == ResourceStrings.GetString(-1851400511)) {
            return 10;
        } else if (strText == ResourceStrings.GetString(-1851404575) || strText == ResourceStrings.GetString(-1851404648)) {
            return 9;
        } else if (strText == ResourceStrings.GetString(-1851404649) || strText == ResourceStrings.GetString(-1851404666) || strText == ResourceStrings.GetString(-1851404610) || strText == ResourceStrings.GetString(-1851404657)) {
            return 8;
        } else if (strText == ResourceStrings.GetString(-1851404619) || strText == ResourceStrings.GetString(-1851404628)) {
            return 7;
        } else if (strText == ResourceStrings.GetString(-1851401585)) {
            return 6;
        } else if (strText == ResourceStrings.GetString(-1851404453)) {
            return 5;
        } else if (strText == ResourceStrings.GetString(-1851404461)) {
            return 4;
        } else if (strText == ResourceStrings.GetString(-1851404469)) {
            return 3;
        } else if (strText == ResourceStrings.GetString(-1851404478)) {
            return 2;
        } else {
            return 1;
        }
    }//--/private.OpPrecedence------------------------------------------/
    //--Public.Count--------------------------------------------------/
    public int Count() {
        return m_lisTokens.Count;
    }//--/Public.Count-------------------------------------------------/

    //--Public.Last---------------------------------------------------/
    public Token Previous() {
        // Returns the last consumed token, or null before anything has been read.
        if (m_iPosition <= 0) {
            return null;
        }
        return m_lisTokens[m_iPosition - 1];
    }//--/Public.Last--------------------------------------------------/

    //--Public.Peek---------------------------------------------------/
    public Token Current() {
        // Returns null when the stream is exhausted instead of failing.
        if (m_iPosition == m_lisTokens.Count) {
            return null;
        }
        return m_lisTokens[m_iPosition];
    }//--/Public.Peek---------------------------------------------------/
    //--Public.PeekNext-----------------------------------------------/
    public Token Lookahead() {
        // The token after the current one, or null when the cursor is on the last token or beyond
        // it.
        if (m_iPosition >= m_lisTokens.Count - 1) {
            return null;
        }
        return m_lisTokens[m_iPosition + 1];
    }//--/Public.PeekNext-----------------------------------------------/
    //--Public.At-----------------------------------------------------/
    public Token TokenAt(int iIndex) {
        // Indexes the whole list from 0, ignoring the cursor; the index must be in range.
        return m_lisTokens[iIndex];
    }//--/Public.At----------------------------------------------------/
    //--Operator.Concat-----------------------------------------------/
    static public TokenStream operator +(TokenStream oStream, Token oToken) {
        // Both operators build a new stream whose cursor is 0; the operands keep their own lists
        // unchanged.
        TokenStream oResult = new TokenStream();
        oResult.m_lisTokens.AddRange(oStream.m_lisTokens);
        oResult.m_lisTokens.Add(oToken);
        return (oResult);
    }//--/Operator.Concat------------------------------------------------/
    //--Operator.Concat-----------------------------------------------/
    static public TokenStream operator +(TokenStream oLeft, TokenStream oRight) {
        TokenStream oResult = new TokenStream();
        oResult.m_lisTokens.AddRange(oLeft.m_lisTokens);
        oResult.m_lisTokens.AddRange(oRight.m_lisTokens);
        return (oResult);
    }//--/Operator.Concat------------------------------------------------/
}
