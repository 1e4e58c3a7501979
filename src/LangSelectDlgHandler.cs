/*
 * Builds and drives a list of dictionary toggles for a language picker. AddDictionaryChoice
 * instantiates one entry per dictionary under a placeholder whose first child is a background.
 * SetSelected turns an entry on and copies its flag, long name and image into the summary
 * controls. A user turning an entry on reports its id through OnSelectAction. A private flag marks
 * selections made by SetSelected so they don't invoke the callback.
 */
using System;
using Game;
using UnityEngine;
using UnityEngine.UI;

using cyteria.bellevo.framework;

public class LangSelectDlgHandler : BaseViewHandler
{
	public GameObject DictEntryPrefab;
	public RectTransform DictEntriesPlaceholder;

	/// <summary>
	/// Receives the dictionary id when the user turns an entry on; it is not called for selections
	/// made through SetSelected.
	/// </summary>
	public Action<int> OnSelectAction;

	public Image SelectedIcon;
	public Image DictImage;
	public Text SelectedText;
	public Toggle ShowToggle;
	public Image Background;
	public float BackTopOffset;

	/// <summary>
	/// Set just before SetSelected switches a toggle on, and consumed by the OnLangSelect call that
	/// switch triggers.
	/// </summary>
	private bool _selectedByUs;

	public void RemoveAllDictionaries()
	{
		while (DictEntriesPlaceholder.childCount != 0)
		{
			// DestroyImmediate removes the child at once, so childCount drops on each pass; a
			// deferred Destroy would leave the count unchanged and the loop would never end.
			UnityEngine.Object.DestroyImmediate(DictEntriesPlaceholder.GetChild(0).gameObject);
		}
	}

	public void AddDictionaryChoice(Sprite dictIcon, Sprite dictImage, string dictName, string longDictName, int id)
	{
		GameObject o = GameObject.Instantiate(DictEntryPrefab);
		o.name = "Dict" + id;
		o.SetActive(true);
		DictSelectEntry entry = o.GetComponent<DictSelectEntry>();
		entry.DictFlag.sprite = dictIcon;
		entry.DictName.text = dictName;
		entry.DictSprite = dictImage;
		entry.DictNameLong = longDictName;

		Toggle toggle = o.GetComponent<Toggle>();
		// The lambda captures id, so each toggle reports its own dictionary.
		toggle.onValueChanged.AddListener((bool isOn) => OnLangSelect(isOn, id));

		// Before the new entry is parented, the last existing child shows its background. Adding
		// the first entry (count 1) does nothing, and adding the second enables it on child 1, so
		// every entry except the newest has a background.
		if (DictEntriesPlaceholder.childCount > 1)//everything under content has to be background object
		{
			EnableBackgroundForEntry(DictEntriesPlaceholder.childCount - 1);
		}

		o.GetComponent<RectTransform>().SetParent(DictEntriesPlaceholder, false);
	}

	public void EnableBackgroundForEntry(int index)
	{
		RectTransform prevEntry = DictEntriesPlaceholder.GetChild(index) as RectTransform;
		DictSelectEntry entry = prevEntry.GetComponent<DictSelectEntry>();
		if (entry != null)
		{
			entry.DictBackground.gameObject.SetActive(true);
		}
	}

	public void SetSelected(int lang)
	{
		RectTransform grid = DictEntriesPlaceholder.GetComponent<RectTransform>();

		// Child 0 is the background, so dictionary id n maps to child n + 1; this needs ids to
		// follow the order in which entries were added.
		RectTransform entry = grid.GetChild(lang + 1) as RectTransform;//skip background as child

		Toggle toggle = entry.GetComponent<Toggle>();

		// Setting isOn fires onValueChanged at once, re-entering OnLangSelect and SetSelected; on
		// that inner call the toggle is already on, so the flag is not set again and the recursion
		// stops.
		if (!toggle.isOn)//IMPORTANT
		{
			_selectedByUs = true;
			toggle.isOn = true;
		}

		DictSelectEntry dictEntry = entry.GetComponent<DictSelectEntry>();
		if (dictEntry != null)
		{
			SelectedIcon.sprite = dictEntry.DictFlag.sprite;
			SelectedText.text = dictEntry.DictNameLong;

			if (dictEntry.DictSprite )
			{
				DictImage.sprite = dictEntry.DictSprite;
				DictImage.gameObject.SetActive(true);
				SelectedText.alignment = TextAnchor.MiddleLeft;
			}
			else
			{
				DictImage.gameObject.SetActive(false);
				SelectedText.alignment = TextAnchor.MiddleCenter;
			}
		}
	}
	
	private void OnLangSelect(bool isOn, int lang)
	{
		if (isOn)
		{
			if (_selectedByUs)
			{
				_selectedByUs = false;
			}
			else if (OnSelectAction != null)
			{
				OnSelectAction(lang);
			}

			ShowToggle.isOn = false;
			SetSelected(lang);
		}
	}
}
