/*
 * Collects label items and, over several frames, gives all of them the smallest positive size any
 * of them reports, so they share one font size.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LabelSizeEqualityController : MonoBehaviour
{
	private List<EqualLabelSizeItem> _items = new List<EqualLabelSizeItem>();

	public void AddLabelItem(EqualLabelSizeItem item)
	{
		_items.Add(item);
	}

	public void SetMinSize()
	{
		StartCoroutine(UpdateSize());
	}

	private IEnumerator UpdateSize()
	{
		yield return null;
		// Starts as null, so it stays null when no label reports a positive size.
		int? minSize = null;

		for (int i = 0; i < _items.Count; i++)
		{
			_items[i].SetDirty();
		}

		// Waiting one frame after SetDirty lets the labels rebuild before their sizes are read.
		yield return null;

		for (int i = 0; i < _items.Count; i++)
		{
			EqualLabelSizeItem item = _items[i];
			int size = item.GetSize();

			if (size <= 0)
			{
				continue;
			}

			if (minSize == null || minSize.Value > size)
			{
				minSize = size;
			}
		}

		// Example: sizes 0, 24 and 18 give 18; if every size is zero or less, nothing is applied.
		if (minSize == null || minSize.Value <= 0)
		{
			yield break;
		}

		yield return null;

		for (int i = 0; i < _items.Count; i++)
		{
			EqualLabelSizeItem item = _items[i];
			item.SetFontMinimumFontSize(minSize.Value);
		}
	}

	internal void ClearList()
	{
		_items.Clear();
	}
}
