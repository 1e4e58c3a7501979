/*
 * Holds a fixed set of strange signals on one singleton, so any code that reaches
 * Singleton<NetworkErrorsSignals>.Instance adds listeners to, or dispatches, the same signal
 * objects. Each signal is created once by a field initializer and exposed through a getter with no
 * setter, so the instances cannot be swapped and listeners stay attached for the singleton's life.
 * Sixteen of the signals carry no arguments. The two low-level ones carry the request type, and
 * the error one also carries a transmission error code.
 */
using cyteria.bellevo.framework;
using Network;
using strange.extensions.signal.impl;

namespace Game
{
public class NetworkErrorsSignals : Singleton<NetworkErrorsSignals>
{
	public Signal NoNetworkUI
	{
		get
		{
			return this._noNetworkUI;
		}
	}

	public Signal NoLoggedInClients
	{
		get
		{
			return this._noLoggedInClients;
		}
	}

	public Signal NetworkFacebookErrorUI
	{
		get
		{
			return this._networkFacebookErrorUI;
		}
	}

	public Signal NetworkOriginErrorUI
	{
		get
		{
			return this._networkOriginErrorUI;
		}
	}

	public Signal NetworkGeneralErrorUI
	{
		get
		{
			return this._networkGeneralErrorUI;
		}
	}

	public Signal NetworkGeneralErrorGamePopup
	{
		get
		{
			return this._networkGeneralErrorGamePopup;
		}
	}

	public Signal NetworkMayhemMatchUpdateNetworkError
	{
		get
		{
			return this._networkMayhemMatchUpdateNetworkError;
		}
	}

	public Signal NetworkUIPopupConnectToFacebook
	{
		get
		{
			return this._networkUIPopupConnectToFacebook;
		}
	}

	public Signal NetworkUIPopupConnectToOrigin
	{
		get
		{
			return this._networkUIPopupConnectToOrigin;
		}
	}

	public Signal NetworkSilentError
	{
		get
		{
			return this._networkSilentError;
		}
	}

	public Signal NetworkOriginLoggedOutUI
	{
		get
		{
			return this._networkOriginLoggedOutUI;
		}
	}

	public Signal NetworkMayhemMatchCreationLimitReachedUI
	{
		get
		{
			return this._networkMayhemMatchCreationLimitReachedUI;
		}
	}

	public Signal NetworkMayhemMatchAwaitingCountLimitExceeded
	{
		get
		{
			return this._networkMayhemMatchAwaitingCountLimitExceeded;
		}
	}

	public Signal NetworkMayhemNoSuchMatchUI
	{
		get
		{
			return this._networkMayhemNoSuchMatchUI;
		}
	}

	public Signal CloseNetworkUIPopup
	{
		get
		{
			return this._closeNetworkUIPopup;
		}
	}

	public Signal NetworkMayhemPostPlayNetworkError
	{
		get
		{
			return this._networkMayhemPostPlayNetworkError;
		}
	}

	/// <summary>
	/// Unlike the signals above, this one carries data: listeners receive the RequestType that
	/// failed and then the TransmissionErrorCode reported for it.
	/// </summary>
	public Signal<RequestType, TransmissionErrorCode> NetworkLowLevelError
	{
		get
		{
			return this._networkLowLevelError;
		}
	}

	/// <summary>
	/// Counterpart to NetworkLowLevelError that passes only the RequestType, with no error code.
	/// </summary>
	public Signal<RequestType> NetworkLowLevelSuccess
	{
		get
		{
			return this._networkLowLevelSuccess;
		}
	}

	/// <summary>
	/// The backing fields are initialized inline, so every signal exists before any getter is read
	/// and no getter returns null.
	/// </summary>
	private Signal _noNetworkUI = new Signal();

	private Signal _noLoggedInClients = new Signal();

	private Signal _networkFacebookErrorUI = new Signal();

	private Signal _networkOriginErrorUI = new Signal();

	private Signal _networkGeneralErrorUI = new Signal();

	private Signal _networkGeneralErrorGamePopup = new Signal();

	private Signal _networkMayhemMatchUpdateNetworkError = new Signal();

	private Signal _networkUIPopupConnectToFacebook = new Signal();

	private Signal _networkUIPopupConnectToOrigin = new Signal();

	private Signal _networkSilentError = new Signal();

	private Signal _networkOriginLoggedOutUI = new Signal();

	private Signal _networkMayhemMatchCreationLimitReachedUI = new Signal();

	private Signal _networkMayhemMatchAwaitingCountLimitExceeded = new Signal();

	private Signal _networkMayhemNoSuchMatchUI = new Signal();

	private Signal _closeNetworkUIPopup = new Signal();

	private Signal _networkMayhemPostPlayNetworkError = new Signal();

	private Signal<RequestType, TransmissionErrorCode> _networkLowLevelError = new Signal<RequestType, TransmissionErrorCode>();

	private Signal<RequestType> _networkLowLevelSuccess = new Signal<RequestType>();
}
}
