/*
 * Converts between Unix-epoch milliseconds, timestamp strings and DateTime or TimeSpan values. It
 * also turns server error data into NetworkError values, error-state signals and yes-or-no checks
 * used by the game code.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using cyteria.bellevo.framework;
using Game;

namespace Network
{
	public static class NetworkUtils
	{
		public static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static long GetUnixEpochTime()
		{
			// A tick is 100 ns, so dividing by 10000 gives milliseconds; one second after the
			// epoch is 10,000,000 ticks, giving 1000.
			return (DateTime.UtcNow - epoch).Ticks / 10000;
		}

		public static NetworkError GetError(this HTTPGameData gameData)
		{
			// Explicit cast: a null ErrorData goes through as null and yields errorNone, while
			// another non-null type throws InvalidCastException.
			return GetError((HTTPMayhemErrorData)gameData.ErrorData);
		}

		/// <summary>
		/// Null data gives errorNone and an unlisted Type gives errorUnknow. NO_SUCH_RESOURCE and
		/// METHOD_CALLED_TOO_OFTEN are refined by Field, e.g. Field "matchId" gives
		/// errorMayhemNoSuchMatchID. USER_NOT_IN_MATCH maps to that same value.
		/// </summary>
		public static NetworkError GetError(HTTPMayhemErrorData errorData)
		{
			if (errorData != null)
			{
				if (errorData.Type == "AUTHENTICATION_ERROR")
				{
					return NetworkError.errorMayhemTokenInvalid;
				}
				if (errorData.Type == "SERVICE_UNAVAILABLE")
				{
					return NetworkError.errorMayhemServiceUnavailable;
				}
				if (errorData.Type == "PROTOCOL_MISMATCH")
				{
					return NetworkError.errorMayhemProtocolMismatch;
				}
				if (errorData.Type == "NO_SUCH_RESOURCE")
				{
					if (errorData.Field == "applicationUserId")
					{
						return NetworkError.errorMayhemSocialAuthTokenExpired;
					}
					if (errorData.Field == "matchId")
					{
						return NetworkError.errorMayhemNoSuchMatchID;
					}
					return NetworkError.errorMayhemNoSuchResource;
				}
				if (errorData.Type == "USER_NOT_IN_MATCH")
				{
					return NetworkError.errorMayhemNoSuchMatchID;
				}
				if (errorData.Type == "METHOD_CALLED_TOO_OFTEN")
				{
					if (errorData.Field == "awaitingMatch")
					{
						return NetworkError.errorMayhemMatchesAwaitingCountLimitExceeded;
					}
					return NetworkError.errorMayhemMatchCreationLimitReached;
				}
				return NetworkError.errorUnknow;
			}
			return NetworkError.errorNone;
		}

		/// <summary>
		/// Token-invalid, unknown and all other unlisted errors share the generic
		/// NetworkMayhemErrorState signal.
		/// </summary>
		public static strange.extensions.signal.impl.Signal GetDefaultErrorMsg(NetworkError errormsg)
		{
			NetworkErrorsStateSignals instance = Singleton<NetworkErrorsStateSignals>.Instance;
			switch (errormsg)
			{
			case NetworkError.errorMayhemServiceUnavailable:
				return instance.NetworkMayhemServiceUnavailable;
			case NetworkError.errorMayhemMatchCreationLimitReached:
				return instance.NetworkMayhemMatchCreationLimitReachedState;
			case NetworkError.errorMayhemMatchesAwaitingCountLimitExceeded:
				return instance.NetworkMayhemMatchAwaitingCountLimitExceededState;
			case NetworkError.errorMayhemProtocolMismatch:
				return instance.NetworkMayhemProtocolMismatch;
			case NetworkError.errorMayhemNoSuchMatchID:
				return instance.NetworkMayhemNoSuchMatch;
			default:
				return instance.NetworkMayhemErrorState;
			}
		}

		public static HTTPMayhemErrorData GetMayhemError(this HTTPGameData gameData)
		{
			return (HTTPMayhemErrorData)gameData.ErrorData;
		}

		/// <summary>
		/// These checks return false only when errorData is null; the Type, Field or Message they
		/// read must itself be non-null.
		/// </summary>
		public static bool IsInvalidValueError(HTTPMayhemErrorData errorData)
		{
			if (errorData == null)
			{
				return false;
			}
			return errorData.Type.CompareTo("INVALID_VALUE") == 0;
		}

		public static bool IsPlayDataFieldError(HTTPMayhemErrorData errorData)
		{
			if (errorData == null)
			{
				return false;
			}
			return errorData.Field.CompareTo("playData") == 0;
		}

		public static bool IsWordNotInDictionaryError(HTTPMayhemErrorData errorData)
		{
			if (errorData == null)
			{
				return false;
			}
			return errorData.Message.CompareTo("WORD_NOT_IN_DICTIONARY") == 0;
		}

		public static bool IsNudgeWasMadeAfterMoveError(HTTPMayhemErrorData errorData)
		{
			if (errorData == null)
			{
				return false;
			}
			// Both the type and the message must match; either one alone returns false.
			return errorData.Type.CompareTo("NUDGE_FAILED") == 0 && errorData.Message.CompareTo("CAN_NOT_NUDGE_SELF") == 0;
		}

		public static bool IsTilesNotPlacedProperlyError(HTTPMayhemErrorData errorData)
		{
			if (errorData == null)
			{
				return false;
			}
			return errorData.Message.CompareTo("TILES_NOT_PLACED_PROPERLY") == 0;
		}

		public static bool IsTileSwapFailBagTooSmallError(HTTPMayhemErrorData errorData)
		{
			if (errorData == null)
			{
				return false;
			}
			return errorData.Type.CompareTo("TILE_SWAP_FAIL_BAG_TOO_SMALL") == 0;
		}

		public static bool IsMatchAlreadyOverError(HTTPMayhemErrorData errorData)
		{
			if (errorData == null)
			{
				return false;
			}
			return errorData.Type.CompareTo("MATCH_IS_OVER") == 0;
		}

		/// <summary>
		/// Splits on runs of non-digits and reads the parts as days, hours, minutes and seconds,
		/// with missing or unparseable parts taken as 0. Example: "T12:30" splits to "", "12",
		/// "30", which gives 0 days, 12 hours, 30 minutes and 0 seconds.
		/// </summary>
		public static TimeSpan GetTimeSpanFromString(string timestamp)
		{
			int[] parts = Regex.Split(timestamp, "\\D+").ToList().Select(delegate(string s)
			{
				int partValue;
				int.TryParse(s, out partValue);
				return partValue;
			}).ToArray();
			return new TimeSpan(parts.ElementAtOrDefault(0), parts.ElementAtOrDefault(1), parts.ElementAtOrDefault(2), parts.ElementAtOrDefault(3));
		}

		public static DateTime GetDateTimeFromString(string timestamp)
		{
			long result;
			long.TryParse(timestamp, out result);
			// Reads the text as milliseconds after the epoch, so "1000" gives one second past the
			// epoch in UTC; text that fails to parse leaves result at 0 and returns the epoch
			// itself.
			return epoch.AddMilliseconds(result);
		}
	}
}
