/*
 * A small list-backed set for membership tests: Contains scans linearly with Equals, so duplicate
 * values are kept but do no harm, ToList returns a separate copy, and + builds a new set with one
 * value appended, leaving its operand unchanged.
 */
using System;
using System.Collections.Generic;

internal sealed class ValueSet<T0> {
    private List<T0> m_lisValues = new List<T0>();
    public ValueSet(params T0[] oValues) {
        m_lisValues.AddRange(oValues);
    }
    public bool Contains(T0 oValue) {
        foreach (T0 oItem in m_lisValues) {
            if (oItem.Equals(oValue)) {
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
