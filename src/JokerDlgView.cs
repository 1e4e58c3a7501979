/*
 * Popup where the player picks the letter a joker tile stands for. OnCreate adds a button for each
 * meta letter of the match language and subscribes to the close and move-completed signals;
 * OnDestroy removes them. Through actionPerformed, only the first letter pick, cancel, back key or
 * completed move reaches OnLetterPressedAction or OnCancelAction.
 */
using System;
using Game;
using cyteria.bellevo.framework;

public class JokerDlgView : PopupView
{
    public Action<char>   OnLetterPressedAction;
    public Action         OnCancelAction;
    /// <summary>
    /// Set by the first handled action; later letter presses, cancels and back keys then skip their
    /// callbacks.
    /// </summary>
    private bool          actionPerformed = false;

    public override string PrefabName { get { return "Game/JokerDialog"; } }

    public static JokerDlgView Create()
    {
        var view = PopupView.ShowPopup<JokerDlgView>();
        return view;
    }

    private JokerDlgHandler Handler { get { return this.ViewHandler as JokerDlgHandler; } }

    public override void OnCreate()
    {
        Singleton<UISignals>.Instance.CloseAvailablePopups.AddListener(OnCloseRequested);
        Singleton<UISignals>.Instance.GameWindowStateAttached.AddListener(OnCloseRequested);

        var engineBridge = Singleton<Engine.EngineSignals>.Instance;
        engineBridge.PlayMoveCompleted.AddListener(OnPlayMoveCompleted);
        engineBridge.PassMoveCompleted.AddListener(OnPlayMoveCompleted);
        engineBridge.ExchangeTileMoveCompleted.AddListener(OnPlayMoveCompleted);

        LangID dictionaryLanguage = GlobalContext.Get().GetInstance<Engine.EngineAPI>().MatchLanguage;
        System.Collections.ObjectModel.ReadOnlyCollection<Utils.MetaLetter> allMetaLetters =
            Utils.LetterUtils.CreateMetaLetters(dictionaryLanguage);

        // The loop stops at Count - 1, so the last meta letter gets no button.
        for(int i = 0; i < allMetaLetters.Count - 1; ++i)
            Handler.AddLetterButton(allMetaLetters[i].Letter);

        base.OnCreate();
    }

    public override void OnDestroy()
    {
        Singleton<UISignals>.Instance.CloseAvailablePopups.RemoveListener(OnCloseRequested);
        Singleton<UISignals>.Instance.GameWindowStateAttached.RemoveListener(OnCloseRequested);

        var engineBridge = Singleton<Engine.EngineSignals>.Instance;
        engineBridge.PlayMoveCompleted.RemoveListener(OnPlayMoveCompleted);
        engineBridge.PassMoveCompleted.RemoveListener(OnPlayMoveCompleted);
        engineBridge.ExchangeTileMoveCompleted.RemoveListener(OnPlayMoveCompleted);

        base.OnDestroy();
    }

    /// <summary>
    /// Closes without calling OnCancelAction.
    /// </summary>
    private void OnCloseRequested()
    {
        Close();
    }

    /// <summary>
    /// OnLetterPressedAction is invoked without a null check, so it must be set before any letter
    /// is pressed.
    /// </summary>
    public void OnLetterPressed(char metaLetter)
    {
        if (!actionPerformed)
        {
            actionPerformed = true;
            OnLetterPressedAction(metaLetter);
            Handler.Close();
        }
    }

    /// <summary>
    /// Cancels unless an action has already run, and leaves the closing to base.OnBackKey.
    /// </summary>
    public override bool OnBackKey()
    {
        if (!actionPerformed)
        {
            actionPerformed = true;
            OnCancelAction();
        }

        return base.OnBackKey();
    }

    public void OnCancel()
    {
        if (!actionPerformed)
        {
            actionPerformed = true;
            OnCancelAction();
            Handler.Close();
        }
    }

    /// <summary>
    /// A completed play, pass or exchange cancels the joker choice.
    /// </summary>
    public void OnPlayMoveCompleted()
    {
        OnCancel();
    }
}
