/*
 * Maps names to sprites through a ScriptableObject that is loaded lazily from Resources at
 * AssetName. GetSprite does a linear search for an exact name match and returns null when no entry
 * matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AvatarSprite
{
	public string Name;
	public Sprite Sprite;
}

public class AvatarSpriteConfig : ScriptableObject
{
	private static AvatarSpriteConfig _instance;

	public List<AvatarSprite> AvatarSprites = new List<AvatarSprite>();

	public const string AssetName = "InfoAssets/AvatarSpriteConfig";
	public const string AISpriteName = "aiAvatar{0}";

	public static AvatarSpriteConfig Instance
	{
		get
		{
			// The asset is cached after the first successful load, and a null result is retried on
			// the next access.
			if (_instance == null)
			{
				// load it.
				_instance = Resources.Load<AvatarSpriteConfig>(AssetName);
			}
			return _instance;
		}
	}

	public static Sprite GetSprite(string name)
	{
		AvatarSprite avatarSprite = Instance.AvatarSprites.Find((AvatarSprite item) => {
			return item.Name.Equals(name);
		});

		if (avatarSprite != null)
		{
			return avatarSprite.Sprite;
		}

		return null;
	}

	public static Sprite GetAISprite(int index)
	{
		// The index fills the format slot, so 3 looks up "aiAvatar3".
		return GetSprite(string.Format(AISpriteName, index));
	}
}
