/*
 * Shows an incoming speed-play invitation with the opponent's card and the time limit. Create
 * stores the match and listener before UpdateContent reads them. Accepting closes the popup and
 * checks the network, then closes other popups and resumes the match into the game scene.
 * Declining, when a client is logged in, picks the social client that matches the match type. It
 * then declines the match, posts a forfeit and hides the match a few frames later; the popup
 * closes in every case.
 */
using Game;
using Network;
using cyteria.bellevo.framework;

public class IncomingSpeedPlayDlgView : PopupView
{
    /// <summary>
    /// Placeholder in the prefab's time text; it is replaced with a number of minutes.
    /// </summary>
    private const string REPLACE_TIME_STRING = "[TIME_QTY]";

    private IGameDataListener   _listener;
    private OnlineMatch         _onlineMatch;

    private IncomingSpeedPlayDlgHandler Handler { get { return ViewHandler as IncomingSpeedPlayDlgHandler; } }

    public override string PrefabName
    {
        get { return "Popup/IncomingSpeedPlayDialog"; }
    }

    public override bool OnBackKey()
    {
        OnDecline();
        return base.OnBackKey();
    }

    private void UpdateContent()
    {
        RemoteConstants.RemoteConstantsManager rcm = Singleton<RemoteConstants.RemoteConstantsManager>.Instance;
        // The value is divided by 60 * 1000, so 180000 shows as "3". Integer division truncates,
        // so 90000 shows as "1".
        int speedAsInt = rcm.GetTimeValue(_onlineMatch.SpeedAsString);
        Handler.TimeLength.text = Handler.TimeLength.text.Replace(REPLACE_TIME_STRING, (speedAsInt / (60 * 1000)).ToString());
        // Falls back to the localized random-opponent label when no user in the match is remote.
        OnlineUser remoteUser = _onlineMatch.FindUser((ScrabbleUser user) => user.IsRemote) as OnlineUser;
        if (remoteUser != null)
            Handler.OpponentCard.UpdateCard(remoteUser.User);
        else
        {
            this.LogWarning("Oppponent is null and it shouldn't happen!");
            Handler.OpponentCard.UpdateCard(StringManager.Instance.Localize("MENU_LBL_SGGSTDGMS_RNDMOPP_STRID"));
        }
    }

    public static IncomingSpeedPlayDlgView Create(OnlineMatch onlineMatch, IGameDataListener listener)
    {
        var view = ShowPopup<IncomingSpeedPlayDlgView>();
        view._listener = listener;
        view._onlineMatch = onlineMatch;
        view.UpdateContent();
        return view;
    }

    public void OnAccept()
    {
        // The popup closes before the network check, so it goes away even when offline.
        Close();

        if (!NetworkState.IsConnectedToMayhem())
        {
            Singleton<Game.NetworkErrorsSignals>.Instance.NoNetworkUI.Post();
            return;
        }

        Singleton<UISignals>.Instance.CloseAvailablePopups.Send();

        MatchSessionManager matchSessionManager = Singleton<MatchSessionManager>.Instance;
        matchSessionManager.AcceptMatch(_onlineMatch);

        matchSessionManager.SetLoadingOverlay(enable:true,captionType: LoadingOverlayCaptionType.loadingCaptionType);
        matchSessionManager.ResumeMatch(_onlineMatch, MatchSessionManager.MatchResumingProps.matchResumingGoToGameScene);
    }

    public void OnDecline()
    {
        NetworkClient networkClient = Singleton<NetworkClient>.Instance;

        if (networkClient.HasLoggedInClient)
        {
            MayhemSocialClientManager msc = networkClient.MayhemSocialClientManager;
            MayhemSocialClient msClient = null;
            // The client is chosen by session type. It falls back to the main logged-in client
            // when the matching client is null or the type is none of the three.
            if (_onlineMatch.SessionType == Utils.MatchMode.gameModeOnlineFacebook && msc.FacebookClient != null)
                msClient = msc.FacebookClient;
            else if (_onlineMatch.SessionType == Utils.MatchMode.gameModeOnlineOrigin && msc.OriginClient != null)
                msClient = msc.OriginClient;
            else if (_onlineMatch.SessionType == Utils.MatchMode.gameModeOnlineStart && msc.GuestClient != null)
                msClient = msc.GuestClient;
            else
                msClient = networkClient.MainLoggedInClient;

            Singleton<MatchSessionManager>.Instance.DeclineMatch(_onlineMatch);
            msClient.PostPlayForfeit(_listener,  _onlineMatch.MatchID, _onlineMatch.LocalUser.PlayerId);
            // HideMatch runs three frames later, after the decline and forfeit calls have been
            // made.
            CoroutineCreator.Instance.DelayActionNumberOfFrames(
                () => Singleton<MatchSessionManager>.Instance.HideMatch(_onlineMatch), 3);
        }

        Close();
    }
}
