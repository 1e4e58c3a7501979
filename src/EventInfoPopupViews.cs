using System;
using UnityEngine.UI;
using cyteria.bellevo.framework;

/// <summary>
/// Explains the coming event while its countdown runs.
/// </summary>
public class FallEventInfoPopupView : PopupView
{
	public override string PrefabName { get { return "Events/FallEventInfoPopup"; } }

	public static FallEventInfoPopupView Create()
	{
		return ShowPopup<FallEventInfoPopupView>();
	}
}

/// <summary>
/// Describes one tier of a tiered event: its header and body texts; onClosed runs when the popup
/// goes away.
/// </summary>
public class EventTierDescriptionPopupView : PopupView
{
	private Action _onClosed;

	public int Tier { get; private set; }

	public override string PrefabName { get { return "Events/EventTierDescriptionPopup"; } }

	public static EventTierDescriptionPopupView Create(int tier, string header, string body, Action onClosed)
	{
		EventTierDescriptionPopupView popup = ShowPopup<EventTierDescriptionPopupView>();
		popup.Tier = tier;
		popup._onClosed = onClosed;
		popup.SetText("Header", header);
		popup.SetText("Body", body);
		return popup;
	}

	private void SetText(string childName, string text)
	{
		var label = GetChild<Text>(childName);
		if (label != null)
		{
			label.text = text;
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

		if (_onClosed != null)
		{
			_onClosed();
		}
	}
}
