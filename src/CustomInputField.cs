/*
 * Extends Unity's InputField with an optional blinking caret drawn by a separate Image. A pointer
 * press starts a coroutine that switches the image between dark grey and clear every 0.55 seconds.
 * Ending the edit or disabling the field stops it, and _caretEnabled keeps a second press from
 * starting another blink loop. Each LateUpdate slides the image horizontally to the cursor
 * position after the last generated character.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;

public class CustomInputField : InputField, IPointerClickHandler
{
    [SerializeField]
    protected bool _useCustomCaret;

    [SerializeField]
    protected Image _customCaret;

    Color _caretActiveColor = new Color(0.2f, 0.2f, 0.2f, 1);

    private RectTransform _caretRectTransform;
    private bool _caretEnabled;

    private IEnumerator CustomCaretBlink()
    {
        _caretEnabled = true;
        while(true)
        {
            // OnEnable and OnEditFinished leave the caret clear, so the first tick of a new blink
            // loop shows it.
            _customCaret.color = _customCaret.color == Color.clear ? _caretActiveColor : Color.clear;
            yield return new WaitForSeconds(0.55f);
        }
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        if (_useCustomCaret && _customCaret != null && !_caretEnabled)
        {
            StartCoroutine(CustomCaretBlink());
        }
    }

    protected override void Start()
    {
        base.Start();
        if (_customCaret != null)
            _caretRectTransform = _customCaret.rectTransform;

        onEndEdit.AddListener(OnEditFinished);
    }

    private void OnEditFinished(string text)
    {
        StopAllCoroutines();
        _caretEnabled = false;
        if (_customCaret != null)
            _customCaret.color = Color.clear;
    }
    protected override void OnEnable()
    {
        base.OnEnable();
        if (_customCaret != null)
            _customCaret.color = Color.clear;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        StopAllCoroutines();
        _caretEnabled = false;
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        TextGenerator textGen = m_TextComponent.cachedTextGenerator;

        float posX = 0f;
        if(textGen.characters.Count > 0)
        {
            // Get cursor position
            UICharInfo lastCharInfo = textGen.characters[textGen.characters.Count - 1];
            // Dividing by pixelsPerUnit turns the generator's pixel position into the text's local
            // units; with no characters the caret stays at x = 0.
            posX = lastCharInfo.cursorPos.x / m_TextComponent.pixelsPerUnit;
        }

        if (_customCaret != null && _useCustomCaret)
        {
            _customCaret.rectTransform.localPosition = new Vector2(posX, _customCaret.rectTransform.localPosition.y);
        }
    }
}
