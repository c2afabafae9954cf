/*
 * Collects address terms as pairs of text and integer factor; lists merge by concatenation in the
 * constructor. AddPart folds numeric text into one shared constant key, multiplied by its factor.
 * Render groups entries by text and sums the factors per group, skipping zero-factor groups and
 * one reserved key. It then writes constants as numbers, factor-1 terms bare and the others
 * through a format, joins them and applies a replacement. The static factories build single-entry
 * lists of the shapes BuildParts combines.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class PartList
{
	/// <summary>
	/// Entries keep insertion order and may repeat the same text; duplicates are merged only in
	/// Render.
	/// </summary>
	private List<Pair<string, int>> parts = new List<Pair<string, int>>();

	public PartList(params PartList[] lists)
	{
		Array.ForEach(lists, Append);
	}

	public void AddPart(string text, int factor)
	{
		int value;
		// Numeric text becomes a constant entry: text "5" with factor 8 adds 40 under the constant
		// key.
		if (int.TryParse(text, out value))
		{
			this.parts.Add(new Pair<string, int>(ResourceStrings.GetString(-1851404121), value * factor));
			return;
		}
		this.parts.Add(new Pair<string, int>(text, factor));
	}

	public string Render()
	{
		List<string> terms = new List<string>();
		// GroupBy keeps first-appearance order and sums each group, so ("i",2) and ("i",4) become
		// one term with factor 6.
		IEnumerable<Pair<string, int>> groups = this.parts.GroupBy(
			part => part.GetFirst(),
			(key, items) => new Pair<string, int>(key, items.Sum(item => item.GetSecond())));
		foreach (Pair<string, int> group in groups)
		{
			if (group.GetFirst() == ResourceStrings.GetString(-1851401535) || group.GetSecond() == 0)
			{
				terms.Add(null);
			}
			else if (group.GetFirst() == ResourceStrings.GetString(-1851404121))
			{
				terms.Add(group.GetSecond().ToString());
			}
			else if (group.GetSecond() == 1)
			{
				terms.Add(group.GetFirst());
			}
			else
			{
				terms.Add(string.Format(ResourceStrings.GetString(-1851421598), group.GetFirst(), group.GetSecond().ToString()));
			}
		}
		string text = string.Format(
			ResourceStrings.GetString(-1851421678),
			string.Join(ResourceStrings.GetString(-1851421682), terms.Where(term => term != null)));
		return IndentedWriter.ApplyReplacements(text, new Pair<string, string>[]
		{
			new Pair<string, string>(ResourceStrings.GetString(-1851421692), ResourceStrings.GetString(-1851421448))
		});
	}

	/// <summary>
	/// Uses the same constant key as AddPart, so Render adds this value to any folded constants.
	/// </summary>
	public static PartList FromInt(int value)
	{
		PartList list = new PartList();
		list.parts.Add(new Pair<string, int>(ResourceStrings.GetString(-1851404121), value));
		return list;
	}

	public static PartList FromText(string text)
	{
		PartList list = new PartList();
		list.parts.Add(new Pair<string, int>(text, 1));
		return list;
	}

	public static PartList FromName(string name)
	{
		PartList list = new PartList();
		list.parts.Add(new Pair<string, int>(string.Format(ResourceStrings.GetString(-1851421553), name), 1));
		return list;
	}

	public static PartList FromIndex(int index)
	{
		PartList list = new PartList();
		list.parts.Add(new Pair<string, int>(string.Format(ResourceStrings.GetString(-1851421564), index), 1));
		return list;
	}

	public static PartList FromOffset(int offset)
	{
		PartList list = new PartList();
		list.parts.Add(new Pair<string, int>(string.Format(ResourceStrings.GetString(-1851421611), offset), 1));
		return list;
	}

	private void Append(PartList other)
	{
		this.parts.AddRange(other.parts);
	}
}
