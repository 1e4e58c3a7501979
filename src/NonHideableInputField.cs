using System.Collections;
using Game;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Input field whose selection survives deselect events; it is closed only through ForceDeselect or
/// when the on-screen keyboard reports done.
/// </summary>
public class NonHideableInputField : CustomInputField, ILoggable
{
	/// <summary>
	/// Flag to switching off emoji ignoring
	/// </summary>
	[FormerlySerializedAs ("removeEmoji")]
	[SerializeField]
	private bool m_removeEmoji;

	/// <summary>
	/// Keeping the keyboard open from a scene to another is no supported on unity!
	/// At the moment, only the GoogleKeyboardHelper is supporting this behavior.
	/// </summary>
	/// <param name="eventData"></param>
	public override void OnDeselect(BaseEventData eventData)
	{
	}

	// Added for dictionaries' file name checking
	public void ForceDeselect()
	{
		// Bypasses the empty override so the base class really ends editing.
		base.OnDeselect(new BaseEventData(EventSystem.current));
	}

	// use for loaded cross scene keyboard
	public override void OnSelect(BaseEventData eventData)
	{
		StartCoroutine(MoveTextEndCoroutine());
		base.OnSelect(eventData);

		if (m_Keyboard != null)
		{
			m_Keyboard.active = true;
		}
		// Marks the event as used so other handlers do not react to the same select.
		eventData.Use();
	}

	protected override void LateUpdate()
	{
		if (m_removeEmoji && m_Keyboard != null)
		{
			// Strips emoji from the keyboard buffer each frame, before the base update copies it
			// into the field.
			m_Keyboard.text = RemoveEmoji(m_Keyboard.text);
		}
		base.LateUpdate();
	}

	/// <summary>
	/// Removes surrogate characters (such as emoji) from the text.
	/// </summary>
	/// <param name="text"></param>
	/// <returns></returns>
	private string RemoveEmoji(string text)
	{
		// Builds the result by repeated concatenation, so the cost grows quadratically with text
		// length.
		var returnString = string.Empty;

		for (var i = 0; i < text.Length; i++)
		{
			var symbol = text[i];

			// Drops both halves of every surrogate pair, so any character outside the Basic
			// Multilingual Plane is removed.
			if (!char.IsSurrogate(symbol)) // UTF32
			{
				returnString += symbol;
			}
		}

		return returnString;
	}

	/// <summary>
	/// Moving text to end, because in mobile we proper to have last symbols!
	/// </summary>
	/// <returns></returns>
	private IEnumerator MoveTextEndCoroutine()
	{
		MoveTextEnd(false);
		yield return null;
	}

	/// <summary>
	/// Keeping the keyboard open from a scene to another is no supported on unity!
	/// At the moment, only the GoogleKeyboardHelper is supporting this behavior.
	/// So, we use the update function instead the inputfield related events.
	/// </summary>
	private void Update()
	{
		if (m_Keyboard != null && m_Keyboard.done)
		{
			// On Android the text is submitted even when the keyboard was cancelled; elsewhere
			// only when it was not.
			if (DefineConstants.IsAndroid || !m_Keyboard.wasCanceled)
				SendOnSubmit();

			var tempInteractable = interactable;
			// Interactable is briefly set to false around the base deselect and then restored to
			// its earlier value.
			interactable = false;
			base.OnDeselect(new BaseEventData(EventSystem.current));
			interactable = tempInteractable;
		}
	}
}
