/*
 * Holds the widgets and data of one dictionary entry in a selection list. OnSelect shows or hides
 * the selection bar to mark the entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class DictSelectEntry : MonoBehaviour {
    public Image DictBackground;
    public Image DictFlag;
    public Text DictName;
    public Image DictSelectionBar;

    public string DictNameLong;

    public Sprite DictSprite;

    public void OnSelect(bool select) {
        DictSelectionBar.gameObject.SetActive(select);
    }
}
