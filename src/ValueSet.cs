using System;
using System.Collections.Generic;

/// <summary>
/// Membership is tested by linear scan with Equals, and duplicates and insertion order are kept.
/// ToList and operator + return new lists and sets, leaving this set unchanged.
/// </summary>
internal sealed class ValueSet<T0> {
    private List<T0> m_lisValues = new List<T0>();
    public ValueSet(params T0[] oPossible) {
        m_lisValues.AddRange(oPossible);
    }
    public bool Contains(T0 oPossible) {
        foreach (T0 T in m_lisValues) {
            if (T.Equals(oPossible)) {
                return (true);
            }
        }
        return (false);
    }
    public List<T0> ToList() {
        List<T0> oResult = new List<T0>();
        oResult.AddRange(m_lisValues);
        return (oResult);
    }
    static public ValueSet<T0> operator +(ValueSet<T0> other, T0 newOne) {
        ValueSet<T0> oResult = new ValueSet<T0>();
        oResult.m_lisValues.AddRange(other.m_lisValues);
        oResult.m_lisValues.Add(newOne);
        return (oResult);
    }
}
