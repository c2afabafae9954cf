using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

[DefaultMember("Item")]
sealed class RecordList
{
	private List<OptionEntry> entries = new List<OptionEntry>();
	public RecordList() {
	}
	/// <summary>
	/// Compares values case-insensitively and returns the first match, or null when no entry
	/// matches.
	/// </summary>
	public OptionEntry FindByName(string name) {
		string lower = name.ToLower();
		foreach(OptionEntry entry in entries) {
			if(entry.GetValue().ToLower() == lower) {
				return entry;
			}
		}
		return null;
	}
	/// <summary>
	/// Checked only against entries already added; each entry whose GetIsRequired is false is
	/// reported.
	/// </summary>
	public void ValidateAll() {
		foreach(OptionEntry entry in entries) {
			if(!entry.GetIsRequired()) {
				new FatalError(ResourceStrings.GetString(-1851398117) + entry.GetValue() + ResourceStrings.GetString(-1851397998));
			}
		}
	}
	public void WarnAll() {
		foreach(OptionEntry entry in entries) {
			if(!entry.GetIsOptional()) {
				Driver.Print(ResourceStrings.GetString(-1851398009) + entry.GetValue() + ResourceStrings.GetString(-1851397975));
			}
		}
	}
	/// <summary>
	/// Returns a new list and leaves lhs unchanged. A repeated entry is appended again, not merged.
	/// </summary>
	public static RecordList operator +(RecordList lhs, OptionEntry rhs) {
		RecordList lib = new RecordList();
		lib.entries.AddRange(lhs.entries);
		lib.entries.Add(rhs);
		return lib;
	}
}
