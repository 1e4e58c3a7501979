/*
 * A tile whose TilePainter follows the theme's tile style; it registers with ThemeManager only
 * while enabled, so ThemeChanged reaches it only in that time, and SetParent resets scale after
 * reparenting, which keeps world position.
 */
using UnityEngine;
using UnityEngine.UI;
using Game;
using Engine;
using Widgets;
using cyteria.bellevo.framework;

public class TurnInfoTile : MonoBehaviour, IThemeManagerListener
{
    
    public TilePainter TilePainter;
    public RectTransform ScoreBubblePlaceholder;
    
    RectTransform _rectTransform;

    #region Interface IThemeManagerListener

    public void ThemeChanged(Theme newTheme)
    {
        TilePainter.TileStyle = newTheme.TileStyle;
    }

    #endregion

    public void SetParent(Transform parent)
    {
        if (_rectTransform == null)
        {
            _rectTransform = this.GetComponent<RectTransform>();
        }
        _rectTransform.SetParent(parent);
        _rectTransform.localScale = Vector3.one;
    }

    void OnEnable()
    {
        ThemeManager themeManager = Singleton<ThemeManager>.Instance;
        if (themeManager != null)
        {
            themeManager.AddListener(this);
        }
    }

    void OnDisable()
    {
        ThemeManager themeManager = Singleton<ThemeManager>.Instance;
        if (themeManager != null)
        {
            themeManager.RemoveListener(this);
        }
    }
}
