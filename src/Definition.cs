using System.Collections.Generic;

sealed partial class Definition
{
    string m_string;
    Symbol m_vartype;
    List<Symbol> m_paramvars;
    List<string> m_paramnames;
    bool m_isASMpair;
    bool m_isPointer;
    List<Token> m_defaultvalue;
    bool m_anonymous;
    /// <summary>
    /// The visited flag always starts false, and the lists are stored as given, not copied.
    /// </summary>
    public Definition(string string_val, Symbol var, List<Symbol> paramvars, List<string> paramnames, bool ASMpair, bool isPointer, List<Token> defaultvalue)
    {
        m_string = string_val;

        m_vartype = var;
        m_paramvars = paramvars;
        m_paramnames = paramnames;
        m_isASMpair = ASMpair;
        m_isPointer = isPointer;
        m_defaultvalue = defaultvalue;
        m_anonymous = false;
    }

    public string GetTitle()
    {
        return m_string;
    }

    public Symbol GetRoot()
    {
        return m_vartype;
    }

    /// <summary>
    /// Returns a new list that callers can change without touching the stored one. A null stored
    /// list throws here.
    /// </summary>
    public List<Symbol> CopyItems()
    {
        List<Symbol> result = new List<Symbol>();
        result.AddRange(m_paramvars);
        return result;
    }

    public List<string> CopyTags()
    {
        List<string> result = new List<string>();
        result.AddRange(m_paramnames);
        return result;
    }

    public bool IsRequiredFlag()
    {
        return m_isPointer;
    }

    public bool IsOptionalFlag()
    {
        return m_isASMpair;
    }

    public List<Token> CopyTokens()
    {
        List<Token> result = new List<Token>();
        result.AddRange(m_defaultvalue);
        return result;
    }

    /// <summary>
    /// Only SetVisited changes this flag after construction.
    /// </summary>
    public bool IsVisited()
    {
        return m_anonymous;
    }

    public void SetVisited(bool newval)
    {
        m_anonymous = newval;
    }
    /// <summary>
    /// Widths of a result or parameter; the values line up with Instruction.Cardinality.
    /// </summary>
    public enum Symbol
    {
        Byte,
        Word
    }
}
