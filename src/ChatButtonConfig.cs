/// <summary>
/// Holds per-state chat button sprites and colors in a Resources asset. Instance loads that asset
/// on first use, and GetButtonStates then searches ButtonTypes for an entry whose Type equals the
/// requested state. It returns that entry's Highlight set or its Normal set, or null when nothing
/// matches. Each state set carries Up and Down sprites for two brands, plus a color block that
/// starts as the UI default.
/// </summary>
[System.Serializable]
public class ChatButtonStates {
    /// <summary>
    /// The attribute keeps sprites stored under the older field names, which now load into the
    /// Ralrelia fields.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("Up")]
    public UnityEngine.Sprite UpRalrelia;
    public UnityEngine.Sprite UpCalvirel;
    [UnityEngine.Serialization.FormerlySerializedAs("Down")]
    public UnityEngine.Sprite DownRalrelia;
    public UnityEngine.Sprite DownCalvirel;
    public UnityEngine.UI.ColorBlock Colors = UnityEngine.UI.ColorBlock.defaultColorBlock;
}

/// <summary>
/// One list entry pairs a chat button state with its normal and highlighted sprite sets; ToString
/// shows the state, which labels the entry in lists.
/// </summary>
[System.Serializable]
public class ChatButtonType {
    public ChatButtonState Type;
    public ChatButtonStates Normal = new ChatButtonStates();
    public ChatButtonStates Highlight = new ChatButtonStates();

    public override string ToString() {
        return Type.ToString();
    }
}

public class ChatButtonConfig : UnityEngine.ScriptableObject {
    public const string AssetName = "InfoAssets/ChatButtonStates";

    private static ChatButtonConfig _instance;

    public System.Collections.Generic.List<ChatButtonType> ButtonTypes =
        new System.Collections.Generic.List<ChatButtonType>();

    public static ChatButtonConfig Instance {
        get {
            if (_instance == null) {
                // The path is relative to a Resources folder. While the asset cannot be found,
                // Load gives null, so the load is tried again on every access.
                _instance = UnityEngine.Resources.Load<ChatButtonConfig>(AssetName);
            }
            return _instance;
        }
    }

    public static ChatButtonStates GetButtonStates(ChatButtonState type, bool hightlight = false) {
        // Find returns the first match, so only the first entry is used when the list holds the
        // same state twice.
        var button = Instance.ButtonTypes.Find(item => item.Type.Equals(type));
        if (button != null) {
            return hightlight ? button.Highlight : button.Normal;
        }
        return null;
    }
}
