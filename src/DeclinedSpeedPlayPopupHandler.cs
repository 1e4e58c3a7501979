using UnityEngine;

public class DeclinedSpeedPlayPopupHandler : BasePopupHandler
{
	public OpponentCardHandler OpponentCard;

	/// <summary>
	/// Closing also fires the view's one-shot close callback, before the base close, which
	/// ends the view at once when there is no close animation.
	/// </summary>
	public override void Close()
	{
		((DeclinedSpeedPlayPopupView)View).DoClose();
		base.Close();
	}
}
