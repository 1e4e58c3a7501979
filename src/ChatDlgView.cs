/*
 * Shows the current online match's chat. Match-init and chat-message listeners are held from
 * creation to destruction, while room-download and mute-change listeners are held only while the
 * view is shown. UpdateView either mutes the handler, when there is no online match or chat is
 * muted, or clears it and replays every stored room message through OnChatMessage. Each message
 * goes on the opponent side with that opponent's picture if its sender ID matches an opponent, and
 * on the local side otherwise. Typed text and mute changes are posted to the match's chat room.
 */
using cyteria.bellevo.framework;
using UnityEngine;
using System;
using Game;
using Network;
using static Widgets.ChatMessage;
using Engine;

/// <summary>
/// The in-match chat dialog view.
/// </summary>
public class ChatDlgView : ModalView, IChatDlgView
{
	public override string PrefabName
	{
		get { return "Game/ChatDialog"; }
	}

	public override bool IsStatic
	{
		get { return true; }
	}

	public override string ParentName
	{
		get { return "AllPanels/RightPanel/DialogContainer"; }
	}

	private ChatDlgHandler Handler
	{
		get { return ViewHandler as ChatDlgHandler; }
	}

	const float NormalScale = 1f;
	const float PortraitTabletScale = 0.6f;

	public Action OnExitPressed;

	public override void OnCreate()
	{
		// These listeners are added here rather than in OnShow, so incoming messages are still
		// appended while the view is hidden; OnDestroy removes the same pair.
		Singleton<EngineSignals>.Instance.MatchInitCompleted.AddListener(ForceUpdateView);
		Singleton<ListSignals>.Instance.ChatMessageSignal.AddListener(OnChatMessage);
		
		base.OnCreate();
	}

	public override void OnDestroy()
	{
		Singleton<EngineSignals>.Instance.MatchInitCompleted.RemoveListener(ForceUpdateView);
		Singleton<ListSignals>.Instance.ChatMessageSignal.RemoveListener(OnChatMessage);
		
		base.OnDestroy();
	}
	
	public override void OnShow()
	{
		UpdateView();

		// These two listeners are active only between OnShow and OnHide.
		Singleton<ListSignals>.Instance.ChatRoomDownloaded.AddListener(OnChatRoomDownloaded);
		Singleton<ListSignals>.Instance.MuteStatusChanged.AddListener(OnMuteStatusChanged);
		
		//'Read' messages (those received and displayed) when view is opened if they happen to be all already displayed
		OnlineMatch match = Singleton<MatchSessionManager>.Instance.CurrentMatch as OnlineMatch;
		// Messages are marked read only when the handler holds as many as the room; for example, 5
		// displayed of 5 marks them read, but 4 of 5 leaves them unread.
		if (match != null && Handler.MessagesCount == match.ChatRoom.ChatMsgCount)
		{
			match.ChatRoom.AllMessagesShowed();
		}
	}
	
	public override void OnHide()
	{
		Singleton<ListSignals>.Instance.ChatRoomDownloaded.RemoveListener(OnChatRoomDownloaded);
		Singleton<ListSignals>.Instance.MuteStatusChanged.RemoveListener(OnMuteStatusChanged);
	}

	private void OnChatRoomDownloaded()
	{
		//'Read' messages when the chat rooms is downloaded
		OnlineMatch match = Singleton<MatchSessionManager>.Instance.CurrentMatch as OnlineMatch;
		if (match != null)
		{
			match.ChatRoom.AllMessagesShowed();
		}
	}

	private void OnMuteStatusChanged(bool mute)
	{
		Handler.SetButtonsInteractable();
		UpdateView();
	}
	
	public void ChangeMuteStatus(bool mute)
	{
		OnlineMatch match = Singleton<MatchSessionManager>.Instance.CurrentMatch as OnlineMatch;
		if (match != null && match.ChatRoom != null)
		{
			match.ChatRoom.PostChatMuteStatus(mute);
		}
	}

	private void ForceUpdateView()
	{
		Handler.ClearInput();
		UpdateView();
	}

	private void UpdateView()
	{
		OnlineMatch match = Singleton<MatchSessionManager>.Instance.CurrentMatch as OnlineMatch;
		
		// A match that is not an OnlineMatch casts to null and counts as muted, so the else branch
		// never reads a null match.
		bool muted = match == null || match.ChatRoom.ChatMuted;
		
		// Do not show chat if no match
		if (muted)
		{
			Handler.ForceMute(true);
		}
		else
		{
			// Clearing before the replay keeps messages that are already shown from appearing
			// twice.
			Handler.RemoveAllMessages();
			Handler.ForceMute(false);
			
			foreach (var item in match.ChatRoom.Messages)
			{
				OnChatMessage(item);
			}
		}
	}
	
	private void OnChatMessage(MayhemChatEntryData chatMessageData)
	{
		// Define text position and profile pic depending on the side of the message
		OnlineMatch match = Singleton<MatchSessionManager>.Instance.CurrentMatch as OnlineMatch;
		string iconPath = match.LocalUser.PictureProfileURL;
		ChatMessageLayout layout = ChatMessageLayout.TextAfterIcon;
		// The default is the local user's picture with text after the icon, so any sender ID not
		// matched to an opponent gets the local-side layout.
		foreach (ScrabbleUser user in ScrabblePlayerHelper.GetOpponents())
		{
			OnlineUser onlineUser = user as OnlineUser;
			if (onlineUser != null && onlineUser.MayhemID == chatMessageData.UserId)
			{
				iconPath = onlineUser.PictureProfileURL;
				layout = ChatMessageLayout.IconAfterText;
				break;
			}
		}
		
		// Replace the '+' sign by spaces, because URLDecode doesn't, and then decoding URI
		string withoutPluses = chatMessageData.Message.Replace('+', ' ');
		// Pluses are replaced before unescaping, so "hi+there%21" becomes "hi there!" and an
		// escaped "%2B" still comes out as '+'.
		string decoded = Uri.UnescapeDataString(withoutPluses);
		
		ScrabbleMatch currentMatch = Singleton<MatchSessionManager>.Instance.CurrentMatch;
		ScrabbleUser userSender = currentMatch.GetUser(chatMessageData.UserId);
		string senderName = String.Empty;
		// If the sender is not found in the match, the name stays empty and the poster line starts
		// with " : ".
		if (userSender != null)
		{
			senderName = userSender.IsLocal ? StringManager.Instance.Localize("EOG_LBL_PNAME_YOU_STRID") : userSender.Username;
		}
		
		string posterInfo = senderName + " : " + chatMessageData.RealLocalDate;
		string iconPathData = iconPath;
		
		ChatMessageInfo chatMessageInfo = new ChatMessageInfo(senderName, decoded, posterInfo, iconPathData, layout);
		
		Handler.AddMessage(chatMessageInfo);
	}

	public void OnTextSubmitted(string text)
	{
		// Send message to current room
		OnlineMatch match = Singleton<MatchSessionManager>.Instance.CurrentMatch as OnlineMatch;
		match.ChatRoom.PostChatMessage(text);
	}
	
	#region HUD Scale
	
	private void AdjustHUDScale(float scale)
	{
		Handler.Scale = scale;
	}

	#endregion

	#region Interface methods

	public override void OnOrientationChanged()
	{
		base.OnOrientationChanged();

		Handler.OnOrientationChanged();

		// A portrait device that is also landscape-like gets 0.6 scale and the slim layout; every
		// other case gets 1 and the normal layout.
		if (Singleton<DisplayManager>.Instance.IsPortrait && Singleton<DisplayManager>.Instance.IsLansdcapeLike)//portrait tablet
		{
			AdjustHUDScale(PortraitTabletScale);
			Handler.SetSlim(true);
		}
		else
		{
			AdjustHUDScale(NormalScale);
			Handler.SetSlim(false);
		}
	}

	#endregion

	public void OnSwipeRight()
	{
		Singleton<SceneGestureSignals>.Instance.ChatSwipeRight.Post();
	}
}
