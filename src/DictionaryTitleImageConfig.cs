/// <summary>
/// Maps each words-list dictionary to a title sprite for each of two brands, read from a Resources
/// asset that Instance loads lazily. The DictType overload converts its argument through
/// Dictionary.GetWordsDict. The main overload picks the first matching entry and returns the sprite
/// for the brand selected by DefineConstants.
/// </summary>
[System.Serializable]
public class DictionaryTitleImage {
    public UnityEngine.Sprite SpriteCalvirel;
    public UnityEngine.Sprite SpriteRalrelia;
    public Dictionary.WordsListDict Type;
}

public class DictionaryTitleImageConfig : UnityEngine.ScriptableObject {
    public const string AssetName = "InfoAssets/DictionaryTitleImageConfig";

    private static DictionaryTitleImageConfig _instance;

    public System.Collections.Generic.List<DictionaryTitleImage> TitleImages =
        new System.Collections.Generic.List<DictionaryTitleImage>();

    public static DictionaryTitleImageConfig Instance {
        get {
            if (_instance == null) {
                _instance = UnityEngine.Resources.Load<DictionaryTitleImageConfig>(AssetName);
            }
            return _instance;
        }
    }

    public static UnityEngine.Sprite GetTitleImage(Dictionary.DictType type) {
        return GetTitleImage(Dictionary.Dictionary.GetWordsDict(type));
    }

    public static UnityEngine.Sprite GetTitleImage(Dictionary.WordsListDict type) {
        var button = Instance.TitleImages.Find(item => item.Type.Equals(type));
        if (button != null) {
            // Ralrelia is checked before Calvirel. If neither flag is set, null is returned even
            // though an entry was found.
            if (Game.DefineConstants.IsRalrelia) {
                return button.SpriteRalrelia;
            }
            if (Game.DefineConstants.IsCalvirel) {
                return button.SpriteCalvirel;
            }
        }
        return null;
    }
}
