/*
 * Holds per-expression button appearance for teacher buttons: a pair of sprites and a Unity
 * ColorBlock for each TeacherExpression value, stored in one ScriptableObject asset that is loaded
 * from Resources on first use.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Game;

[System.Serializable]
public class TeacherButtonStates
{
    public Sprite SpriteRalrelia = null;
    public Sprite SpriteCalvirel = null;
    public ColorBlock Colors = ColorBlock.defaultColorBlock;
}

[System.Serializable]
public class TeacherButtonType
{
    public GameWindowUtils.TeacherExpression Type;
    public TeacherButtonStates Normal = new TeacherButtonStates();

    public override string ToString() => Type.ToString();
}

public class TeacherButtonConfig : ScriptableObject
{
    private static TeacherButtonConfig _instance;
    /// <summary>
    /// Loads the asset from Resources at AssetName on first access and caches it; if the load
    /// returns null, the next access tries again.
    /// </summary>
    public static TeacherButtonConfig Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Resources.Load<TeacherButtonConfig>(AssetName);
            }
            return _instance;
        }
    }

    public const string AssetName = "InfoAssets/TeacherButtonStates";
    public List<TeacherButtonType> ButtonTypes = new List<TeacherButtonType>();

    /// <summary>
    /// Returns the Normal states of the first entry whose Type equals the given expression, or null
    /// when no entry matches.
    /// </summary>
    public static TeacherButtonStates GetButtonStates(GameWindowUtils.TeacherExpression type)
    {
        var res = Instance.ButtonTypes.Find((TeacherButtonType item) => item.Type.Equals(type));

        if (res != null)
            return res.Normal;

        return null;
    }
}
