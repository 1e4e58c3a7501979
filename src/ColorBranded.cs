using UnityEngine;

using Game;

public class ColorBranded : MonoBehaviour
{
    [SerializeField]
    Color _colorRalrelia;
    [SerializeField]
    Color _colorCalvirel;

    [SerializeField]
    Brand _overridedBrand;
    [SerializeField]
    bool _overrideBrand;

    /// <summary>
    /// Without the override the brand is always Calvirel, so the Ralrelia colour is used only when
    /// overridden to Ralrelia.
    /// </summary>
    bool IsRalrelia => (_overrideBrand ? _overridedBrand : Brand.Calvirel) == Brand.Ralrelia;
    bool IsCalvirel => (_overrideBrand ? _overridedBrand : Brand.Calvirel) == Brand.Calvirel;

    public Color Color
    {
        get
        {
            // Any overridden brand other than these two falls back to white.
            return IsRalrelia ? _colorRalrelia : (IsCalvirel ? _colorCalvirel : Color.white);
        }
    }
}
