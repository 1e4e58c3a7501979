/*
 * Builds a hidden glyph cache for UI fonts by creating, under this object, one child with a Text
 * component per configured style that displays that style's character string at its font and size.
 * Create instantiates the prefab from Resources, parents it, keeps it in a static field and calls
 * Setup. UpdateSymbolsForFriendsNames then reaches the same instance through that field. It
 * appends any unseen characters to a running set and adds a new Text child for each configured
 * size whose style uses the names font.
 */
using UnityEngine;
using UnityEngine.UI;

public class FontCacheBuilder : MonoBehaviour
{
    [SerializeField]
    private string FriendsNamesFont = "MyriadProRegular";

    [SerializeField]
    private int[] FontSizes = new int[4] { 34, 26, 22, 18 };

    private const string BASE_CHAR_SET = "qwertyuiopasdfghjklzxcvbnmQWERTYUIOPASDFGHJKLZXCVBNM1234567890-=!@#$%^&*()_+[];',./{}:\"|<>?";

    /// <summary>
    /// Running character set for the names font. It starts equal to the base set and only grows,
    /// each character being appended at most once.
    /// </summary>
    private string _friendsNamesFontCharSet = "qwertyuiopasdfghjklzxcvbnmQWERTYUIOPASDFGHJKLZXCVBNM1234567890-=!@#$%^&*()_+[];',./{}:\"|<>?";

    [SerializeField]
    private FontCacheBuilder.FontStyle[] Styles;

    /// <summary>
    /// Set only by Create. While it is null, UpdateSymbolsForFriendsNames does nothing.
    /// </summary>
    private static GameObject _fontCacheBuilderObject;

    private void Setup()
    {
        for (int i = 0; i < this.Styles.Length; i++)
        {
            FontStyle fontStyle = this.Styles[i];
            // The child is named from font name, "x" and size, for example a font named Arial at
            // size 26 gives "Arialx26".
            GameObject gameObject = new GameObject(fontStyle.Font.name + "x" + fontStyle.Size);
            gameObject.transform.SetParent(base.transform, false);
            gameObject.transform.localScale = Vector3.one;
            Text text = gameObject.AddComponent<Text>();
            text.font = fontStyle.Font;
            text.fontSize = fontStyle.Size;
            // Overflow on both axes lets the whole string be laid out without wrapping or
            // clipping, so every character in it gets drawn.
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.verticalOverflow = VerticalWrapMode.Overflow;
            text.text = fontStyle.CharSet;
        }
    }

    private void UpdateCharset(string symbols)
    {
        bool updated = false;
        // Example: with 'a' already present and symbols "aé", only 'é' is appended and updated
        // becomes true.
        for (int i = 0; i < symbols.Length; ++i)
        {
            char symb = symbols[i];
            if (_friendsNamesFontCharSet.IndexOf(symb) < 0)
            {
                updated = true;
                _friendsNamesFontCharSet += symb.ToString();
            }
        }

        if (!updated)
            return;

        // Each entry in FontSizes is matched against the styles, and the break stops at the first
        // style with that size and the names font. Earlier children are kept, so each update that
        // adds characters creates further children.
        for (int i = 0; i < FontSizes.Length; ++i)
        {
            for (int j = 0; j < Styles.Length; ++j)
            {
                FontStyle fontStyle = this.Styles[j];
                if (FontSizes[i] == fontStyle.Size && FriendsNamesFont.CompareTo(fontStyle.Font.name) == 0)
                {
                    // FontStyle is a class, so this also replaces the CharSet of the entry held in
                    // Styles.
                    fontStyle.CharSet = _friendsNamesFontCharSet;

                    GameObject gameObject = new GameObject(fontStyle.Font.name + "x" + fontStyle.Size);
                    gameObject.transform.SetParent(base.transform, false);
                    gameObject.transform.localScale = Vector3.one;
                    Text text = gameObject.AddComponent<Text>();
                    text.font = fontStyle.Font;
                    text.fontSize = fontStyle.Size;
                    text.horizontalOverflow = HorizontalWrapMode.Overflow;
                    text.verticalOverflow = VerticalWrapMode.Overflow;
                    text.text = fontStyle.CharSet;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Each call instantiates a new prefab copy and overwrites the static reference, and later
    /// updates go only to the newest copy.
    /// </summary>
    public static void Create(Transform parent)
    {
        FontCacheBuilder._fontCacheBuilderObject = (UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Prefabs/Utils/FontCacheBuilder")) as GameObject);
        FontCacheBuilder._fontCacheBuilderObject.transform.SetParent(parent, false);
        FontCacheBuilder._fontCacheBuilderObject.transform.localScale = Vector3.one;
        FontCacheBuilder._fontCacheBuilderObject.GetComponent<FontCacheBuilder>().Setup();
    }

    public static void UpdateSymbolsForFriendsNames(string symbols)
    {
        if (_fontCacheBuilderObject != null)
        {
            _fontCacheBuilderObject.GetComponent<FontCacheBuilder>().UpdateCharset(symbols);
        }
    }

    [System.Serializable]
    private class FontStyle
    {
        [SerializeField]
        public Font Font;

        [SerializeField]
        public int Size;

        [SerializeField]
        public string CharSet = "qwertyuiopasdfghjklzxcvbnmQWERTYUIOPASDFGHJKLZXCVBNM1234567890-=!@#$%^&*()_+[];',./{}:\"|<>?";
    }
}
