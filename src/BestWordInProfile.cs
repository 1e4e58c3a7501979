/*
 * Displays the player's best word as letter tiles with a points bubble. When there is no best
 * word, it shows the upper-cased localized placeholder text in the tiles instead. FixedTiles is
 * used for up to 10 characters and FlexibleTiles for longer text. In either container, every child
 * but the last is a letter tile, and the last holds the points bubble. The sizing work is delayed
 * one frame before rect widths are read, and then Padding is toggled depending on whether the row
 * fits.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;
using Widgets;
using static Utils.UIUtils;

public class BestWordInProfile : MonoBehaviour, ILoggable
{
	public LocalizableText Label;
	public RectTransform FlexibleTiles;
	public RectTransform FixedTiles;
	public LayoutElement Padding;
	public float BestWordTileWidth = 50f;

	private const float _spacing = 10f;

	public void UpdateBestWordAndAdjustScrollContent(string bestWord, int score)
	{
		bool emptyBestWord = string.IsNullOrEmpty(bestWord);

		//setup best word
		string emptyBestWordTiles = StringManager.Instance.Localize("HLP_BTN_BSTWRD_STRID");
		emptyBestWordTiles = emptyBestWordTiles.ToUpper();

		var bestWordTiles = emptyBestWord ? emptyBestWordTiles : bestWord;
		// An 11-letter word such as "QUIZZICALLY" fails this test and uses FlexibleTiles.
		var fixedTilesFit = bestWordTiles.Length <= 10;

		var usedTiles = fixedTilesFit ? FixedTiles : FlexibleTiles;
		var nonUsedTiles = fixedTilesFit ? FlexibleTiles : FixedTiles;

		nonUsedTiles.SetGameObjectActive(false);
		usedTiles.SetGameObjectActive(true);

		if (usedTiles.gameObject.activeSelf)
		{

			//start working with fields, text, points
			Transform lastLetter = null;
			// The last child is skipped here and handled separately. Tiles beyond the text length
			// are hidden, and characters beyond the available tiles are not shown.
			for (int i = 0; i < (usedTiles.childCount) - 1; i++)
			{
				var tile = usedTiles.GetChild(i);
				tile.gameObject.SetActive(i < bestWordTiles.Length);
				if (i < bestWordTiles.Length)
				{
					tile.GetComponentInChildren<TilePainter>().TileLink = new DummyTile(bestWordTiles[i], 0, false);
					lastLetter = tile;
				}
			}

			var lastTile = usedTiles.GetChild(usedTiles.childCount - 1);
			lastTile.gameObject.SetActive(!emptyBestWord);	

			if (emptyBestWord)
			{
				CoroutineCreator.Instance.DelayActionOneFrame(()=>{
					SetupPadding(usedTiles);
				});
			}
			else
			{
				CoroutineCreator.Instance.DelayActionOneFrame(()=>{
					var bubblePoints = usedTiles.GetComponentInChildren<UIBubblePoints>();
					var bubblePointsRect = bubblePoints.RectTransform;

					RectTransform word = lastLetter as RectTransform;
					// The bubble scales with the rendered width of the last letter tile. A 40-unit
					// tile against the default 50 gives a scale of 0.8.
					float scaleFactor = word.rect.width / BestWordTileWidth;
					bubblePointsRect.localScale = new Vector2(scaleFactor, scaleFactor);
					bubblePoints.Setup(score, true);
					
					SetupPadding(usedTiles);
				});
			}
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	private void SetupPadding(RectTransform tilesTransform)
	{
		float contentWidth = (transform as RectTransform).rect.width;
		float verticalLayoutPaddingRight = GetComponent<VerticalLayoutGroup>() != null? GetComponent<VerticalLayoutGroup>().padding.right : 0;
		// Padding is shown when the tiles' preferred width plus 10 of spacing, the label's
		// preferred width and the right layout padding exceed the content width.
		float dataHasFitInWidth = LayoutUtility.GetPreferredWidth(tilesTransform) 
							+ _spacing + Label.preferredWidth + verticalLayoutPaddingRight;

		Padding.gameObject.SetActive(dataHasFitInWidth > contentWidth);
	}
}
