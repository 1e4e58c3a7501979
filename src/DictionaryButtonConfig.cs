/// <summary>
/// Stores button sprites and colors for each words-list dictionary in a Resources asset, mirroring
/// the chat button setup but keyed by dictionary. Instance loads the asset on first use.
/// GetButtonStates returns the Highlight or Normal set of the first entry whose Type equals the
/// requested dictionary, or null when none matches. Each set holds Up and Down sprites for two
/// brands and a color block that starts as the UI default.
/// </summary>
[System.Serializable]
public class DictionaryButtonStates {
    /// <summary>
    /// Renamed fields keep sprites serialized under the old "Up" and "Down" names as the Ralrelia
    /// variants.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("Up")]
    public UnityEngine.Sprite UpRalrelia;
    public UnityEngine.Sprite UpCalvirel;
    [UnityEngine.Serialization.FormerlySerializedAs("Down")]
    public UnityEngine.Sprite DownRalrelia;
    public UnityEngine.Sprite DownCalvirel;
    public UnityEngine.UI.ColorBlock Colors = UnityEngine.UI.ColorBlock.defaultColorBlock;
}

[System.Serializable]
public class DictionaryButtonType {
    /// <summary>
    /// This dictionary value is the key that GetButtonStates matches against.
    /// </summary>
    public Dictionary.WordsListDict Type;
    public DictionaryButtonStates Normal = new DictionaryButtonStates();
    public DictionaryButtonStates Highlight = new DictionaryButtonStates();

    public override string ToString() {
        return Type.ToString();
    }
}

public class DictionaryButtonConfig : UnityEngine.ScriptableObject {
    public const string AssetName = "InfoAssets/DictionaryButtonStates";

    private static DictionaryButtonConfig _instance;

    public System.Collections.Generic.List<DictionaryButtonType> ButtonTypes =
        new System.Collections.Generic.List<DictionaryButtonType>();

    public static DictionaryButtonConfig Instance {
        get {
            if (_instance == null) {
                // While the asset is missing, Load gives null, so every access tries again.
                _instance = UnityEngine.Resources.Load<DictionaryButtonConfig>(AssetName);
            }
            return _instance;
        }
    }

    public static DictionaryButtonStates GetButtonStates(Dictionary.WordsListDict type, bool hightlight = false) {
        // Duplicates are resolved by list order: the first matching entry wins.
        var button = Instance.ButtonTypes.Find(item => item.Type.Equals(type));
        if (button != null) {
            return hightlight ? button.Highlight : button.Normal;
        }
        return null;
    }
}
