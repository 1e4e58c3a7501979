/*
 * Writes a letter string and a count into the child Text objects named Letter and Count, keeping
 * both values in fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class LetterExchangeBackScript : MonoBehaviour
{
	private int _count;
	private string _letter = string.Empty;

	public void SetLetter(string value)
	{
		_letter = value;
		this.transform.Find("Letter").GetComponent<Text>().text = _letter;
	}

	public void SetCount(int value)
	{
		_count = value;
		this.transform.Find("Count").GetComponent<Text>().text = _count.ToString();
	}
}
