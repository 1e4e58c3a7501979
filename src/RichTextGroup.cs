using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Rich text group. This class allow to show text with different styles in a single
/// Text component. Automatically splits text to several elements.
/// </summary>
public class RichTextGroup : MonoBehaviour
{
 
	private const string B_START_UPPER 	= @"<H1>"; 
	private const string B_FIN_UPPER 	= @"</H1>";
    private const string B_START        = @"<h1>";
    private const string B_FIN          = @"</h1>";
    [SerializeField]
    private GameObject _titlePrefab;

    [SerializeField]
    private GameObject _textPrefab;

    // <-- For optimization
    private string[] _splitStart = new string[] { B_START };
    private string[] _splitFinish = new string[] { B_FIN };
    // -->

	/// <summary>
	/// The rich text elements taken from the resource cache,
	/// kept to put them back when the text is set again.
	/// </summary>
	List<RichTextElement> _resources = new List<RichTextElement> ();

    /// <summary>
    /// Sets the text.
    /// </summary>
    /// <param name="text">Text.</param>
    public void SetText( string text, TextAnchor textAlignment = TextAnchor.MiddleCenter)
    {
		// Cached elements go back to the cache before other children are destroyed, so cleanup
		// does not destroy them.
		ReleaseResources ();
        Cleanup();

		// Upper-case tags are lowered so one split handles both cases.
		text = text.Replace (B_START_UPPER, B_START);
		text = text.Replace (B_FIN_UPPER, B_FIN);

		// A newline right after a closing tag is dropped so the body does not start with an empty
		// line.
		text = text.Replace (B_FIN + "\n", B_FIN);

        // Text before the first opening tag becomes its own part; its closing tag, if any, still
        // splits it into title and body.
        string[] parts = text.Split( _splitStart, StringSplitOptions.RemoveEmptyEntries );

        for ( int i = 0; i < parts.Length; i++ )
        {
            // Whole part is the text by default
            string title = string.Empty;
            string mainText = parts[i];
            bool titleFound = (parts[i].IndexOf( B_FIN ) != -1);

            // If there is no closing tag, this is a text without title
            if ( titleFound )
            {
                // Text after a second closing tag in the same part is dropped.
                string[] splitted = parts[i].Split ( _splitFinish, StringSplitOptions.None );
				
				if (splitted.Length > 0)
				{
					title = splitted [0];
				}

				if (splitted.Length > 1) {
					mainText = splitted [1];
				}

            }

            if ( !string.IsNullOrEmpty( title ) )
            {
                RichTextElement titleElement = SingletonMonoBehaviour<ResourceCache>.Instance.GetFromCache( _titlePrefab ).GetComponent<RichTextElement>();

				titleElement.transform.SetParent (this.transform);
				titleElement.transform.localScale = Vector3.one;

                // Titles after the first get a leading newline to space them from the previous
                // block.
                string resultTitle = ( i > 0 ? Environment.NewLine : string.Empty ) + title.Trim();

                titleElement.SetText( resultTitle );
                titleElement.SetTextAlignement( textAlignment );

				_resources.Add (titleElement);
            }

            if ( !string.IsNullOrEmpty( mainText ) )
            {
                RichTextElement textElement = SingletonMonoBehaviour<ResourceCache>.Instance.GetFromCache( _textPrefab ).GetComponent<RichTextElement>();

				textElement.transform.SetParent (this.transform);
				textElement.transform.localScale = Vector3.one;

                textElement.SetText( mainText.Trim() );
                textElement.SetTextAlignement( textAlignment );

				_resources.Add (textElement);

            }
        }
    }

    /// <summary>
    /// Sets the text alignement.
    /// </summary>
    /// <param name="alignmenet">Alignmenet.</param>
    public void SetTextAlignement( TextAnchor alignmenet )
    {
        for ( int i = 0; i < _resources.Count; i++ )
        {
            _resources[i].SetTextAlignement( alignmenet );
        }
    }

    // Destroy all rich text elements
    private void Cleanup()
    {
        int childCount = transform.childCount;

        // Counts down because destroying children while iterating; Destroy is deferred, so indexes
        // stay valid this frame.
        while ( --childCount > -1 )
        {
            Destroy( transform.GetChild( childCount ).gameObject );
        }
    }

	// release resources for another old rich text elements
	private void ReleaseResources()
	{
		int releaseCount = _resources.Count;

		// Walks backward so RemoveAt does not shift entries still to be released.
		while (--releaseCount > -1)
		{
			SingletonMonoBehaviour<ResourceCache>.Instance.PutBack( _resources[releaseCount].gameObject );
			_resources.RemoveAt (releaseCount);
		}
	}
}
