/*
 * Fills in the best-word popup's word and localized points line, and passes skip and share presses
 * on to the base popup and the view.
 */
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;

public class BestWordPopupHandler : BasePopupHandler
{
    [SerializeField] 
    private Text _bestWord;

    [SerializeField]
    private Text _scorePoints;

    public void SetBestWord(string value)
    {
        _bestWord.text = value ?? string.Empty;
    }

    public void SetScorePoints(int value)
    {
        string pointsText = StringManager.Instance.Localize("BSTWRD_EARNED_PTS_STRID");
        // The localized text carries a [#_POINTS_SCORED] marker that is replaced by the score, so
        // a score of 42 puts "42" in its place.
        pointsText = pointsText.Replace("[#_POINTS_SCORED]", value.ToString());

        _scorePoints.text = pointsText;
    }

    public void OnSkipButton()
    {
        SkipAnimation();
    }

    public void OnShareButton()
    {
        (View as BestWordPopupView).OnShareButton();
        Singleton<Audio.AudioSignals>.Instance.ButtonYes.Send();
	}
}
