/*
 * Holds the language popup's flag and check-mark images and maps each language button to its
 * LanguageSelectPopupView.Button value, which is passed to OnButton. The view sets only the
 * English flag sprite and turns on the mark of the current language.
 */
using cyteria.bellevo.framework;
using UnityEngine.UI;

public class LanguageSelectPopupHandler : BasePopupHandler 
{
    public Image EnglishFlag;
    public Image EnglishMark;
    public Image FrenchMark;
    public Image SpanishMark;
    public Image ItalianMark;
    public Image GermanMark;
    public Image PortugalMark;

    public void OnEnglish()
    {
        (View as LanguageSelectPopupView).OnButton(LanguageSelectPopupView.Button.English);
    }

    public void OnFrench()
    {
        (View as LanguageSelectPopupView).OnButton(LanguageSelectPopupView.Button.French);
    }

    public void OnSpanish()
    {
        (View as LanguageSelectPopupView).OnButton(LanguageSelectPopupView.Button.Spanish);
    }

    public void OnItalian()
    {
        (View as LanguageSelectPopupView).OnButton(LanguageSelectPopupView.Button.Italian);
    }

    public void OnGerman()
    {
        (View as LanguageSelectPopupView).OnButton(LanguageSelectPopupView.Button.German);
    }

    public void OnPortugal()
    {
        (View as LanguageSelectPopupView).OnButton(LanguageSelectPopupView.Button.Portugal);
    }
}
