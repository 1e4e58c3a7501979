/*
 * Forwards the invite button to the view, then sends the ButtonYes audio signal.
 */
using cyteria.bellevo.framework;

public class InviteFriendPopupHandler : BasePopupHandler 
{
    public AvatarSquareScript                   AvatarScript;
    public LocalizableText                      Name;


    public InviteFriendPopupView InviteFriendView { get { return View as InviteFriendPopupView; } }

	
	public void OnInviteButton()
	{
		InviteFriendView.OnInviteButton();
		Singleton<Audio.AudioSignals>.Instance.ButtonYes.Send();
	}
}
