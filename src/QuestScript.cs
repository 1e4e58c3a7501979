/*
 * Shows one quest row: an icon, a localized description, a current/total progress label with an
 * optional fill mask, and a done or in-progress state sprite. SetProgress stores the counts that
 * both the label and the mask read. SetDescriptionText records the task id that UpdateLocalization
 * later uses to look up and re-localize the description. Icon presses and close requests go to the
 * attached task hint popup.
 */
using UnityEngine;
using UnityEngine.UI;
using cyteria.bellevo.framework;

using Game;
using Widgets;

public class QuestScript : MonoBehaviour
{
	[SerializeField]
	private Image _icon;

    [SerializeField]
    private Button _iconButton;

    [SerializeField]
    private Text _progress;

	[SerializeField]
	private Image _state;

	[SerializeField]
	private Sprite _doneSprite;

    [SerializeField]
    private Sprite _inProgressSprite;

    [SerializeField]
    private BrandedImage _maskImage;

    [SerializeField]
    private Image _taskHintImage;

    [SerializeField]
    private TaskHintPopupScript _taskHintPopupScript;

    public Text Description;

    private int _currentProgress;
    private int _totalProgress;
    /// <summary>
    /// Set by SetDescriptionText and read by UpdateLocalization, so a description must be set
    /// before localization is refreshed.
    /// </summary>
    private int taskID;

    private const string _progressTemplate = "[#_CURRENT]/[#_TOTAL]";
    private const string CURRENT_PATTERN = "[#_CURRENT]";
    private const string TOTAL_PATTERN = "[#_TOTAL]";
    private const string DESC_COUNT_PATTERN = "[#_X]";

    public void SetQuestSprite(Sprite icon)
    {
        _icon.sprite = icon;
    }

    public void SetTaskHintTileIcon(Sprite tileIcon)
    {
        _taskHintImage.sprite = tileIcon;
    }

    public void EnableTaskHintTileButton(bool enable)
    {
        _iconButton.enabled = enable;
    }

    public void SetProgress(int current, int total)
    {
        _currentProgress = current;
        _totalProgress = total;
        UpdateProgressText();
        UpdateProgressImage();
    }

    public void SetQuestStatus(bool done)
    {
        _state.sprite = done ? _doneSprite : _inProgressSprite;
    }

    public void UpdateLocalization()
    {
        UpdateProgressText();

        SetDescriptionText (EventTasksConfig.GetTaskDescription(Singleton<Events_Manager>.Instance.FallEvent.EventName, taskID),_totalProgress,taskID);
    }

    public void SetDescriptionText(string description, int total, int taskID)
    {
        this.taskID = taskID;

        string text = StringManager.Instance.Localize (description);
        // The [#_X] marker in the localized description is replaced by the total. A total of 5
        // puts "5" in its place.
        text = text.Replace (DESC_COUNT_PATTERN, total.ToString ());
        Description.text = text;
    }

    private void UpdateProgressText()
    {
        // For example, current 3 and total 10 give the label "3/10".
        var progress = _progressTemplate.Replace(CURRENT_PATTERN, _currentProgress.ToString());
        progress = progress.Replace(TOTAL_PATTERN, _totalProgress.ToString());

        if (string.IsNullOrEmpty(progress))
        {
            _progress.gameObject.SetActive(false);
        }
        else
        {
            _progress.gameObject.SetActive(true);
            _progress.text = progress;
        }
    }

    private void UpdateProgressImage()
    {
        if (_maskImage != null)
        {
            // The fill is current divided by total, so 3 of 10 gives 0.3. The mask is optional and
            // is skipped when unset.
            _maskImage.FillAmount = (float)_currentProgress / (float)_totalProgress;
        }
    }

	public void IconPressed()
	{
		_taskHintPopupScript.IconPressed ();
	}

	public void CloseTextHint()
	{
        _taskHintPopupScript.TriggerPopupClose (false);
	}
}
