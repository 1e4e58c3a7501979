/*
 * Lazily loads a single sprite table from Resources and looks up a product's button sprite by
 * name, returning the variant for whichever build flag is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class MTXProductSpritesConfig : ScriptableObject
{
    #region Data

    static MTXProductSpritesConfig _instance;

    public List<MTXProductSprite> ButtonTypes = new List<MTXProductSprite> ();

    public const string AssetName = "InfoAssets/MTXProductSpritesConfig";

    #endregion

    public static MTXProductSpritesConfig Instance
    {
        get
        {
            if (_instance == null)
            {
                // Loaded on first access and cached; later calls reuse the same instance.
                _instance = Resources.Load<MTXProductSpritesConfig> (AssetName);
            }
            return _instance;
        }
    }

    public static Sprite GetProductSprite (string product)
    {
        MTXProductSprite productSprite = Instance.ButtonTypes.Find (item => {
            return item.Name.Equals (product);
        });

        if (productSprite != null)
        {
            // Ralrelia is checked first, so it wins if both flags are set; with neither flag set,
            // or no matching name, the result is null.
            if (Game.DefineConstants.IsRalrelia == true)
            {
                return productSprite.RalreliaSprite;
            }
            else if (Game.DefineConstants.IsCalvirel == true)
            {
                return productSprite.CalvirelSprite;
            }
        }

        return null;
    }
}
