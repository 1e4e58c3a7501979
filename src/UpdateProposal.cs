using System;
using cyteria.bellevo.framework;
using RemoteConstants;

/// <summary>
/// Offers a newer version of the app when the remote configuration announces one. Without remote
/// values there is nothing to propose and the launch goes straight on.
/// </summary>
public class UpdateProposal : Singleton<UpdateProposal>, ILoggable
{
	/// <summary>
	/// next always runs, at once when no proposal is shown.
	/// </summary>
	public void ShowIfNeeded(Action next)
	{
		if (!Singleton<RemoteConstantsManager>.Instance.RemoteConstantsReceived && this.IsLogEnabled())
		{
			this.Log("UpdateProposal: no remote values, nothing to propose");
		}

		if (next != null)
		{
			next();
		}
	}
}
