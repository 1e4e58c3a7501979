/*
 * Copies the current theme's TileStyle into the TilePainter on the same GameObject, staying
 * registered with ThemeManager only while enabled.
 */
using Game;
using Widgets;
using UnityEngine;

[RequireComponent(typeof(TilePainter))]
public class TilePainterStyleListener : MonoBehaviour, IThemeManagerListener
{
    private TilePainter _tilePainter;

    public void ThemeChanged(Theme newTheme)
    {
        // The painter is looked up on the first notification; RequireComponent ensures one is
        // present.
        if(_tilePainter == null)
        {
            _tilePainter = gameObject.GetComponent<TilePainter>();
        }
        _tilePainter.TileStyle = newTheme.TileStyle;
    }
    
    void OnEnable()
    {
        if (ThemeManager.Instance != null)
        {
            ThemeManager.Instance.AddListener(this);
        }
    }

    void OnDisable()
    {
        if (ThemeManager.Instance != null)
        {
            ThemeManager.Instance.RemoveListener(this);
        }
    }
}
