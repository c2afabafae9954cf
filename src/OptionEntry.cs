/// <summary>
/// bInContitional sets the required flag, and bIgnoreOutput sets the optional flag. All three
/// values can be changed after construction.
/// </summary>
internal sealed class OptionEntry {
    private string m_strValue;
    private bool m_bIsRequired;
    private bool m_bIsOptional;
    public OptionEntry(string strCode, bool bInContitional, bool bIgnoreOutput) {
        m_strValue = strCode;
        m_bIsRequired = bInContitional;
        m_bIsOptional = bIgnoreOutput;
    }
    public string GetValue() {
        return m_strValue;
    }
    public void SetValue(string Value) {
        m_strValue = Value;
    }
    public bool GetIsRequired() {
        return m_bIsRequired;
    }
    public void SetIsRequired(bool Value) {
        m_bIsRequired = Value;
    }
    public bool GetIsOptional() {
        return m_bIsOptional;
    }
    public void SetIsOptional(bool bValue) {
        m_bIsOptional = bValue;
    }
}
