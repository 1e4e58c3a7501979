/*
 * Shows one character on the child Text named Letter and, when the button is clicked, passes that
 * character to the callback set through SetAction, if one is set; the listener is removed on
 * destroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LetterBackScript : MonoBehaviour
{
	private Action<char> _onClick;
	private char _letter = ' ';

	public char Letter 
	{
		get
		{
			return _letter; 
		}
		set
		{
			_letter = value;
			this.transform.Find("Letter").GetComponent<Text>().text = _letter.ToString();
		}
	}

	public void SetAction(Action<char> onClick)
	{
		_onClick = onClick;
	}

	void Awake()
	{
		this.transform.GetComponent<Button>().onClick.AddListener(OnClick);
	}

	private void OnClick()
	{
		if (_onClick != null)
			_onClick(_letter);
	}

	private void OnDestroy()
	{
		this.transform.GetComponent<Button>().onClick.RemoveListener(OnClick);
		_onClick = null;
	}
}
