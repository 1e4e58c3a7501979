/*
 * Fills in the common HTTP headers for a request from its RequestType and HTTP method. Build sets
 * a JSON Content-Type for types picked by IsJSONBodyRequest, a form-encoded one for other POSTs
 * and none otherwise. It adds a JSON Accept for types picked by IsJSONBodyAccept and the gzip
 * Accept-Encoding. It then calls BuildImpl so a subclass can add headers that depend on the
 * session. Both classifiers are virtual, so a subclass can change which types count as JSON.
 */
using System;

namespace Network
{
	public class CommonHTTPHeadersBuilder : IHTTPHeadersBuilder
	{
		public CommonHTTPHeadersBuilder()
		{
		}

		public void Build(HTTPHeaders headers, RequestType requestType, NetworkSession session, HTTPMethod httpMethod)
		{
			// With a null header set nothing is written and BuildImpl is skipped.
			if (headers == null)
			{
				return;
			}
			//gzip support
			if (IsJSONBodyRequest(requestType))
			{
				headers.SetHeader("Content-Type", "application/json; charset=UTF-8");
			}
			else if (httpMethod == HTTPMethod.METHOD_POST)
			{
				// Example: a POST whose type is not a JSON body type gets this form-encoded type,
				// while a GET of such a type gets no content type at all.
				headers.SetHeader("Content-type", "application/x-www-form-urlencoded");
			}
			if (IsJSONBodyAccept(requestType))
			{
				headers.SetHeader("Accept", "application/json; charset=UTF-8");
			}
			// This is set for every request that reaches here, whatever its type or method.
			headers.SetHeader("Accept-Encoding", "gzip");
			BuildImpl(headers, requestType, session);
		}

		protected virtual void BuildImpl(HTTPHeaders headers, RequestType requestType, NetworkSession session)
		{
		}

		protected virtual bool IsJSONBodyRequest(RequestType requestType)
		{
			switch (requestType)
			{
			case RequestType.MAYHEM_POST_STATSLIST:
			case RequestType.MAYHEM_POST_CHAT_ENTRY:
			case RequestType.MAYHEM_POST_ME_PROGRESSION:
			case RequestType.MAYHEM_POST_ME_VERIFY_RECEIPT:
			case RequestType.MAYHEM_POST_ME_PURCHASE_ITEM:
			case RequestType.MAYHEM_POST_CHAT_MUTESTATUS:
			case RequestType.MAYHEM_POST_SCRABBLE_MATCH_SET_USER_RACK_ORDER:
			case RequestType.MAYHEM_GET_SCRABBLE_MATCHES_UPDATE_V3:
			case RequestType.MAYHEM_POST_SCRABBLE_MATCHES_V3:
				return true;
			case RequestType.MAYHEM_POST_MATCH:
			case RequestType.MAYHEM_POST_PLAY:
			case RequestType.MAYHEM_POST_USER:
			case RequestType.MAYHEM_POST_USERLIST:
			case RequestType.MAYHEM_POST_CLEAR_TOKEN:
			case RequestType.MAYHEM_POST_UPDATE_MATCH:
				return true;
			}
			// Besides the named cases, any type whose integer value lies in the inclusive range 32
			// to 62 also counts. A value of 31 or 63 gives false unless it is listed above.
			if (((int)requestType >= 32) && ((int)requestType <= 62))
			{
				return true;
			}
			return false;
		}

		protected virtual bool IsJSONBodyAccept(RequestType requestType)
		{
			switch (requestType)
			{
			case RequestType.MAYHEM_GET_SCRABBLE_MATCH:
			case RequestType.MAYHEM_GET_TOKEN:
			case RequestType.MAYHEM_GET_CLEAR_TOKEN:
			case RequestType.MAYHEM_GET_USER:
			case RequestType.MAYHEM_POST_STATSLIST:
			case RequestType.MAYHEM_POST_CHAT_ENTRY:
			case RequestType.MAYHEM_POST_MATCH:
			case RequestType.MAYHEM_POST_PLAY:
			case RequestType.MAYHEM_POST_USER:
			case RequestType.MAYHEM_POST_USERLIST:
			case RequestType.MAYHEM_POST_ME_PROGRESSION:
			case RequestType.MAYHEM_POST_ME_VERIFY_RECEIPT:
			case RequestType.MAYHEM_GET_ME_STORE_USER_INVENTORY:
			case RequestType.MAYHEM_POST_ME_PURCHASE_ITEM:
			case RequestType.MAYHEM_POST_CHAT_MUTESTATUS:
			case RequestType.MAYHEM_GET_ME_PROGRESSION:
			case RequestType.MAYHEM_GET_ME_USERSTATISTIC:
			case RequestType.MAYHEM_POST_UPDATE_MATCH:
			case RequestType.MAYHEM_GET_SCRABBLE_MATCHES_V2:
			case RequestType.MAYHEM_GET_SCRABBLE_MATCH_USER_SCORES:
			case RequestType.MAYHEM_POST_SCRABBLE_MATCH_SET_USER_RACK_ORDER:
			case RequestType.MAYHEM_GET_NSD_2016_STATUS:
			case RequestType.MAYHEM_POST_CLEAR_TOKEN:
			case RequestType.MAYHEM_GET_BEST_WORD:
			case RequestType.MAYHEM_ASK_SERVER_TIME:
			case RequestType.MAYHEM_GET_SCRABBLE_MATCHES_UPDATE_V3:
			case RequestType.MAYHEM_POST_SCRABBLE_MATCHES_V3:
			case RequestType.MAYHEM_GET_SCRABBLE_MATCH_V3:
			case RequestType.MAYHEM_GET_CHAT_ROOM:
			case RequestType.MAYHEM_GET_PLAYS:
				return true;
			}
			// This is the same inclusive range as in IsJSONBodyRequest, so types in it both send
			// and accept JSON.
			if (((int)requestType >= 32) && ((int)requestType <= 62))
			{
				return true;
			}
			return false;
		}
	}
}
