/// <summary>
/// bIsDefined sets the defined flag, and bIsReferenced sets the referenced flag. All three
/// values can be changed after construction.
/// </summary>
internal sealed class DeclaredSymbol {
    private string m_strName;
    private bool m_bIsDefined;
    private bool m_bIsReferenced;
    public DeclaredSymbol(string strName, bool bIsDefined, bool bIsReferenced) {
        m_strName = strName;
        m_bIsDefined = bIsDefined;
        m_bIsReferenced = bIsReferenced;
    }
    public string GetName() {
        return m_strName;
    }
    public void SetName(string Value) {
        m_strName = Value;
    }
    public bool IsDefined() {
        return m_bIsDefined;
    }
    public void SetDefined(bool Value) {
        m_bIsDefined = Value;
    }
    public bool IsReferenced() {
        return m_bIsReferenced;
    }
    public void SetReferenced(bool bValue) {
        m_bIsReferenced = bValue;
    }
}
