/*
 * Bubble that shows a points value, with its background set to ColorMine or ColorTheirs by the
 * isMine flag; TiledWord positions and scales it through RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;

using Game;

namespace Widgets
{
	public class UIBubblePoints : MonoBehaviour 
	{
		[SerializeField]
		Text LabelPoints;

		[SerializeField]
		Color ColorMine = Color.red;

		[SerializeField]
		Color ColorTheirs = Color.blue;

		[SerializeField]
		Image Background;

		RectTransform _rectTransform;

		public RectTransform RectTransform
		{
			get
			{
				// Fetched on first use, then cached.
				if (_rectTransform == null)
				{
					_rectTransform = GetComponent<RectTransform>();
				}
				return _rectTransform;
			}
		}

		public void Setup(int points, bool isMine)
		{
			LabelPoints.text  = points.ToString();
			Background.color = isMine ? ColorMine : ColorTheirs;
		}	
	}
}
