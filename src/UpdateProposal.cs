using System;
using cyteria.bellevo.framework;
using Network;
using RemoteConstants;
using Systems;
using UnityEngine;

/// <summary>
/// Offers a newer version of the app when the remote configuration announces one: while the
/// proposal is on and the app's version is below the announced one, at most once per period
/// (minutes). Without remote values there is nothing to propose and the launch goes straight on.
/// </summary>
public class UpdateProposal : Singleton<UpdateProposal>, IWebImageHolder, ILoggable
{
	private UpdateProposalHandler _handler;

	/// <summary>
	/// next runs at once when no proposal is shown, or once a closable proposal has been closed;
	/// a proposal that cannot be closed keeps the launch waiting.
	/// </summary>
	public void ShowIfNeeded(Action next)
	{
		RemoteConstantsManager remoteConstants = Singleton<RemoteConstantsManager>.Instance;

		if (!remoteConstants.RemoteConstantsReceived && this.IsLogEnabled())
		{
			this.Log("UpdateProposal: no remote values, nothing to propose");
		}

		if (!IsProposalDue(remoteConstants))
		{
			if (next != null)
			{
				next();
			}

			return;
		}

		SaveManager.Instance.SetLong(SaveItemName.UPDATE_PROPOSAL_LAST_TIME_SHOWN, DateTime.UtcNow.Ticks, true);

		UpdateProposalView view = UpdateProposalView.Create(remoteConstants.UpdateInterstitialClosable);
		_handler = view.Handler;
		_handler.ShowCloseButton(remoteConstants.UpdateInterstitialClosable);
		_handler.OnClickAction = () => Application.OpenURL(remoteConstants.UpdateInterstitialUpdateLink);
		_handler.OnCloseAction = () => _handler.Close();
		_handler.FinishAction = next;
		Singleton<WebImageCache>.Instance.RequestImage(remoteConstants.UpdateInterstitialImageURL, this);
	}

	public void TextureUpdated(Texture2D texture)
	{
		_handler.SetImage(Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)));
	}

	private static bool IsProposalDue(RemoteConstantsManager remoteConstants)
	{
		if (!remoteConstants.UpdateInterstitialShow || new Version(Application.version) >= new Version(remoteConstants.UpdateMinimalVersionNotToShowInterstitial))
		{
			return false;
		}

		long lastShown = SaveManager.Instance.GetLong(SaveItemName.UPDATE_PROPOSAL_LAST_TIME_SHOWN, 0);
		return lastShown == 0 || DateTime.UtcNow.Ticks - lastShown >= TimeSpan.FromMinutes(remoteConstants.UpdateInterstitialPeriod).Ticks;
	}
}
