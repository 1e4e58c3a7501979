/*
 * Random-match dialog that hosts a RandomMatchPageView and shows a flag for the selected word
 * list. The language button opens the picker, and the picker calls back to update the flag.
 */
using Dictionary;
using cyteria.bellevo.framework;
using Game;
using UnityEngine;
using UnityEngine.UI;

public class RandomMatchDlgView : GameSetupDlgView
{
    // VIEW

    public override string PrefabName => "NewGame/RandomMatchDialog";
    public override string ParentName => "AllPanels/LeftPanel/DialogContainer";

    public override void OnCreate()
    {
        // GameObject.Find searches the scene by name and skips inactive objects, so an active
        // "RandomMatchDialog" must exist before this runs.
        PushView(GlobalContext.Get().NewInstance<RandomMatchPageView>(), GameObject.Find("RandomMatchDialog").transform);
        OnLanguageSelected(Singleton<Systems.GameSettings>.Instance.WordsList);
        base.OnCreate();
    }

    public void OnLangSelectPressed()
    {
        LangSelectDlgView.Create(OnLanguageSelected, this);
    }

    private void OnLanguageSelected(WordsListDict type)
    {
        // Both lookups are null-checked, so a missing image or an unmapped language leaves the
        // sprite unchanged.
        var langFlag = this.GetChild<Image>("Header/LangButton/Image");
        if (langFlag != null)
        {
            var flag = CountryFlagConfig.GetCountryFlag(type);
            if (flag != null)
            {
                langFlag.sprite = flag;
            }
        }
    }
}
