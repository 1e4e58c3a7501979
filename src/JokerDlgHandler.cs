/*
 * Builds the joker letter-choice buttons and forwards cancel and outside taps to JokerDlgView.
 */
using UnityEngine;
using UnityEngine.UI;
using Widgets;
using cyteria.bellevo.framework;

public class JokerDlgHandler : BasePopupHandler
{
    public RectTransform LettersPlaceholder;
    public GameObject    LetterButtonPrefab;

    private JokerDlgView DlgView { get { return View as JokerDlgView; } }

    public void OnCancel()
    {
        DlgView.OnCancel();
    }

    /// <summary>
    /// Each button is a copy of the prefab, named after its letter and painted through a DummyTile
    /// holding the letter and 0. Its click passes the letter to OnLetterPressed.
    /// </summary>
    public void AddLetterButton(char letter)
    {
        var go = Instantiate(LetterButtonPrefab);
        go.name = "Tile_" + letter;
        Button button = go.GetComponent<Button>();
        button.onClick.AddListener(() => DlgView.OnLetterPressed(letter));

        var tilePainter = go.GetComponent<TilePainter>();
        tilePainter.TileLink = new Utils.UIUtils.DummyTile(letter, 0);

        go.SetActive(true);

        // With worldPositionStays false the button keeps its local layout values under the
        // placeholder.
        go.GetComponent<RectTransform>().SetParent(LettersPlaceholder, false);
    }

    /// <summary>
    /// An outside tap cancels only after the popup has appeared and while no immersive-mode move is
    /// in progress.
    /// </summary>
    public override void OnMisclick()
    {
        if (!IsAppeared || Singleton<TouchEventsListener>.Instance.IsItMoveInImmersiveMode)
        {
            return;
        }

        OnCancel();
    }

}
