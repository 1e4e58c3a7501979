/*
 * Holds the delete button, unreviewed marker and place-icon sprites for a completed match entry,
 * and forwards remove to its view after a sound.
 */
using System.Collections.Generic;
using Audio;
using UnityEngine;

public class CompletedTurnInfoHandler : BaseTurnInfoHandler
{
	public Transform DeleteButton;
	public RectTransform UnreviewedImg;
	public UnityEngine.UI.Image PlaceIcon;
	public List<Sprite> PlaceSprites = new List<Sprite>();

	private CompletedTurnInfoView GameInfoView { get { return View as CompletedTurnInfoView; } }

	public void OnRemove()
	{
		AudioSignals.Instance.Button.Send();
		GameInfoView.OnRemove();
	}
}
