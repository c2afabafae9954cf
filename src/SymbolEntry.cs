/*
 * Records one entry for lookups: the name, a SymbolKind width and the Token passed in, all fixed
 * at construction, plus a used flag that starts false and changes only through SetIsUsed.
 */
using System;

internal sealed class SymbolEntry {
    private string m_strName;
    private SymbolKind m_eKind;
    private Token m_oToken;
    private bool m_bIsUsed;
    public SymbolEntry(string strName, SymbolKind eKind, Token oToken) {
        m_strName = strName;
        m_eKind = eKind;
        m_oToken = oToken;
        m_bIsUsed = false;
    }
    public string GetName() {
        return m_strName;
    }
    public SymbolKind GetKind() {
        return m_eKind;
    }
    public Token GetToken() {
        return m_oToken;
    }
    public bool GetIsUsed() {
        return m_bIsUsed;
    }
    public void SetIsUsed(bool Value) {
        m_bIsUsed = Value;
    }
    /// <summary>
    /// Widths of a variable; the values line up with Instruction.Cardinality.
    /// </summary>
    public enum SymbolKind {
        Byte,
        Word
    }
}
