/*
 * Holds one named definition: its return width, parameter widths, body lines, two parameter flags,
 * the tokens recorded as its uses, and a visited mark. The constructor keeps the caller's lists as
 * they are, without copying, so the caller's later changes to them still show here. The visited
 * mark is the only field with a setter, and it starts false.
 */
using System.Collections.Generic;

sealed class Definition
{
    string m_name;
    Width m_returnWidth;
    List<Width> m_parameterWidths;
    List<string> m_body;
    bool m_limitedParameters;
    bool m_singleParameter;
    List<Token> m_uses;
    bool m_visited;
    public Definition(string name, Width returnWidth, List<Width> parameterWidths, List<string> body, bool limitedParameters, bool singleParameter, List<Token> uses)
    {
        m_name = name;

        m_returnWidth = returnWidth;
        m_parameterWidths = parameterWidths;
        m_body = body;
        m_limitedParameters = limitedParameters;
        m_singleParameter = singleParameter;
        m_uses = uses;
        // Each new definition begins unvisited, and SetVisited is the only way to change this.
        m_visited = false;
    }

    public string GetName()
    {
        return m_name;
    }

    public Width GetReturnWidth()
    {
        return m_returnWidth;
    }

    /// <summary>
    /// Each Copy method returns a new list, so adding to or removing from the result leaves the
    /// stored list unchanged, but any Token objects are shared, not duplicated.
    /// </summary>
    public List<Width> CopyParameterWidths()
    {
        List<Width> result = new List<Width>();
        result.AddRange(m_parameterWidths);
        return result;
    }

    public List<string> CopyBody()
    {
        List<string> result = new List<string>();
        result.AddRange(m_body);
        return result;
    }

    public bool HasSingleParameter()
    {
        return m_singleParameter;
    }

    public bool HasLimitedParameters()
    {
        return m_limitedParameters;
    }

    public List<Token> CopyUses()
    {
        List<Token> result = new List<Token>();
        result.AddRange(m_uses);
        return result;
    }

    public bool IsVisited()
    {
        return m_visited;
    }

    public void SetVisited(bool newval)
    {
        m_visited = newval;
    }
    /// <summary>
    /// Widths of a result or parameter; the values line up with Instruction.Cardinality.
    /// </summary>
    public enum Width
    {
        Byte,
        Word
    }
}
