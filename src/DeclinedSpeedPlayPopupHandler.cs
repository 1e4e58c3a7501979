using UnityEngine;

public class DeclinedSpeedPlayPopupHandler : BasePopupHandler
{
	public OpponentCardHandler OpponentCard;

	/// <summary>
	/// Closing also fires the view's one-shot close callback after the base close runs.
	/// </summary>
	public override void Close()
	{
		base.Close();
		((DeclinedSpeedPlayPopupView)View).DoClose();
	}
}
