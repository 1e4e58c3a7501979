/*
 * Shows the current fall event tier as a sprite, set in Start and updated whenever TierIncremented
 * fires.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Game;
using cyteria.bellevo.framework;

public class TieredEventButtonView : MonoBehaviour
{
	public Image TierImage;
	public List<Sprite> TierSprites;
	
	private void Start()
	{
		// Tier levels start at 1, so tier 2 uses TierSprites[1].
		TierImage.sprite = TierSprites[Events_Manager.Instance.FallEvent.TierLevel - 1];
		Singleton<GameSignals>.Instance.TierIncremented.AddListener(UpdateTier);
	}
	
	private void OnDestroy()
	{
		Singleton<GameSignals>.Instance.TierIncremented.RemoveListener(UpdateTier);
	}
	
	private void UpdateTier(int value)
	{
		TierImage.sprite = TierSprites[value - 1];
	}
}
