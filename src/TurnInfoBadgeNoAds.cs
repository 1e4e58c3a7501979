/*
 * Takes the no-ads turn info badge from ResourceCache, attaches it to a parent and resets its
 * RectTransform; Release hands the object back to the cache, so each Create pairs with a Release.
 */
using UnityEngine;
using UnityEngine.UI;
using Game;
using Engine;
using Widgets;
using cyteria.bellevo.framework;

public class TurnInfoBadgeNoAds : MonoBehaviour
{

	private const string PATH = "Prefabs/UI/MainMenu/GameInfo/TurnInfoBadgeNoAds";
	
	RectTransform _rectTransform;
	
	public static TurnInfoBadgeNoAds Create(Transform parent)
	{
		GameObject newTurnInfoBadgeNoAds = SingletonMonoBehaviour<ResourceCache>.Instance.GetFromCache(PATH);
		TurnInfoBadgeNoAds turnInfoNoAds = newTurnInfoBadgeNoAds.GetComponent<TurnInfoBadgeNoAds>();
		turnInfoNoAds.Setup(parent);
		return turnInfoNoAds;
	}
	
	public void Release()
	{
		SingletonMonoBehaviour<ResourceCache>.Instance.PutBack(gameObject);
	}
	
	void Setup(Transform parent)
	{
		if (_rectTransform == null)
		{
			_rectTransform = transform as RectTransform;
		}
		// Local values are kept on reparenting, then position, size offsets and scale are reset to
		// fixed values.
		_rectTransform.SetParent(parent, false);
		_rectTransform.anchoredPosition = Vector2.zero;
		_rectTransform.sizeDelta = Vector2.zero;
		_rectTransform.localScale = Vector3.one;
	}
}
