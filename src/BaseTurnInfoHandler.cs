/*
 * Base handler for a turn-info row: it shows or hides a tiled word with its score and owner flag,
 * holds the row's text, time and avatar widgets, and sends clicks to its view when that view is a
 * BaseTurnInfoView.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using Systems;
using Game;
using Network;
using cyteria.bellevo.framework;

public class BaseTurnInfoHandler : BaseViewHandler
{
    private Widgets.GameListBackgroundPainter _backgroundPainter = null;

    public Widgets.GameListBackgroundPainter BackgroundPainter
    {
        get
        {
            // The lookup is cached once found; if no painter is attached the result stays null and
            // GetComponent runs again on the next access.
            if (_backgroundPainter == null)
            {
                _backgroundPainter = GetComponent<Widgets.GameListBackgroundPainter>();
            }

            return _backgroundPainter;
        }
    }

    public RectTransform Tiles;

    public LocalizableText RivalName;
    public LocalizableText Description;
    public LocalizableText MatchScores;
    public LocalizableText Time;

    public TimeChartScript TimeChart;
    public SquareAvatarInMainListScript Avatar;


    public Color DescriptionTextColor;
    public Color RivalNameAndScoreTextColor;
    public Color TimeTextColor;
    public Color LightTextColor;

    /// <summary>
    /// Does nothing without Tiles; an empty or null word hides the tiles, otherwise they are shown,
    /// and the word, points and ownership go to the TiledWord component when one is present.
    /// </summary>
    public void SetWord(string word, int points = 0, bool isMine = false)
    {
        if (Tiles != null)
        {
            if (!string.IsNullOrEmpty(word))
            {
                Tiles.gameObject.SetActive(true);

                Widgets.TiledWord wordWidget = Tiles.GetComponent<Widgets.TiledWord>();

                if (wordWidget != null)
                {
                    wordWidget.Word = word;
                    wordWidget.Points = points;
                    wordWidget.IsMine = isMine;
                    wordWidget.UpdateInfo();
                }
            }
            else
            {
                Tiles.gameObject.SetActive(false);
            }
        }
    }

    public virtual void OnClick()
    {
        if (!(View is BaseTurnInfoView))
            return;

        BaseTurnInfoView turnInfoView = (BaseTurnInfoView)View;

        turnInfoView.OnClick();
    }
}
