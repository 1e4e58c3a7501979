using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Rich text element. This class holds single text element with some text.
/// </summary>
public class RichTextElement : MonoBehaviour
{
    [SerializeField]
    private Text _text;

    /// <summary>
    /// Sets the text.
    /// </summary>
    /// <param name="text">Text.</param>
    public void SetText( string text )
    {
        // _text must be assigned in the inspector; it is not checked for null.
        _text.text = text;
    }

    public void SetTextAlignement( TextAnchor alignmenet )
    {
        _text.alignment = alignmenet;
    }
}
