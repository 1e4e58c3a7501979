/*
 * Maps flag frames to sprites through a Resources asset that Instance loads on first use. The
 * dictionary type, language ID and words-list overloads convert their argument with a helper in
 * UIUtils or Dictionary. Each then passes the result on to another GetCountryFlag overload. The
 * FlagFrames overload returns the sprite of the first matching entry, or null.
 */
using UnityEngine;

[System.Serializable]
public class CountryFlagType {
    public Game.FlagFrames Type;
    public Sprite FlagSprite;

    public override string ToString() {
        return Type.ToString();
    }
}

public class CountryFlagConfig : ScriptableObject {
    public const string AssetName = "InfoAssets/CountryFlagStates";

    private static CountryFlagConfig _instance;

    public System.Collections.Generic.List<CountryFlagType> FlagTypes =
        new System.Collections.Generic.List<CountryFlagType>();

    public static CountryFlagConfig Instance {
        get {
            if (_instance == null) {
                _instance = UnityEngine.Resources.Load<CountryFlagConfig>(AssetName);
            }
            return _instance;
        }
    }

    public static Sprite GetCountryFlag(Dictionary.DictType type) {
        return GetCountryFlag(Utils.UIUtils.GetDictionaryFrameIndex(type));
    }

    public static Sprite GetCountryFlag(cyteria.bellevo.framework.LangID langID) {
        return GetCountryFlag(Utils.UIUtils.GetDictionaryFrameIndex(langID));
    }

    public static Sprite GetCountryFlag(Dictionary.WordsListDict type) {
        return GetCountryFlag(Dictionary.Dictionary.GetDictionaryType(type));
    }

    public static Sprite GetCountryFlag(Game.FlagFrames type) {
        // Only the first entry is used when FlagTypes lists the same frame twice.
        var button = Instance.FlagTypes.Find(item => item.Type.Equals(type));
        if (button != null) {
            return button.FlagSprite;
        }
        return null;
    }
}
