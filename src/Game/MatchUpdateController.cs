/*
 * Keeps a queue of matches to hide, sends one hide request at a time to the server, and persists
 * the hidden match IDs in saved settings. It also sends the local player's rack tile order when
 * that order differs from the stored one. Each frame, and whenever a match is queued or a hide
 * completes, ProcessMatchHiding starts a request for the first queued match if no request is in
 * flight. A MatchUpdateHandler for each request routes the reply back. On success the match leaves
 * the queue and the session; on failure or cancel only the handler is dropped. IDs saved earlier
 * are loaded at Init and turned into queued matches by UpdateHiddenList once the online matches
 * are known.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Engine;
using cyteria.bellevo;
using cyteria.bellevo.framework;
using Elements;
using LitJson;
using Network;
using Systems;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game
{
	public class MatchUpdateController : LifeCycleListener, ILoggable
	{
		/// <summary>
		/// Selects the request body and the in-flight list a handler uses. NONE gives an empty
		/// command and no list, so CreateUpdateHandler sends nothing for it.
		/// </summary>
		private enum UpdateOperation
		{
			NONE,
			HIDE_MATCH
		}

		#region MatchUpdateHandler subclass

		/// <summary>
		/// Listener for a single match update request that carries its match and operation so the
		/// reply reaches the right controller call. Shutdown nulls the parent, so a reply that
		/// arrives afterwards is ignored.
		/// </summary>
		private class MatchUpdateHandler : IGameDataListener, ILoggable
		{
			private MatchUpdateController _parent;
			private OnlineMatch _match;
			private UpdateOperation _operation;

			public MatchUpdateHandler(MatchUpdateController parent, OnlineMatch match, UpdateOperation operation)
			{
				_parent = parent;
				_match = match;
				_operation = operation;
			}

			public void Shutdown()
			{
				_parent = null;
				_match = null;
			}

			public OnlineMatch Match
			{
				get
				{
					return _match;
				}
			}

			// IGameDataListener implementation(s)

			public void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
			{
				// A reply that carries error data is still treated as success: the error is only
				// logged, and the parent proceeds as if the hide took effect.
				if(gameData.ErrorData != null)
				{
					HTTPMayhemErrorData data = (HTTPMayhemErrorData)gameData.ErrorData;
					if(this.IsLogEnabled())
					{
						this.Log(string.Format("MatchUpdate Error! Request Failed - TYPE:{0}, FIELD: {1}", data.Type, data.Field));
					}
				}

				if(_parent != null)
				{
					_parent.OnUpdateSucceed(_match, _operation);
				}
			}

			public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
			{
				if(_parent != null)
				{
					_parent.OnUpdateFailed(_match, _operation);
				}
			}

			public void OnRequestCancelled(RequestType requestType)
			{
				if(_parent != null)
				{
					_parent.OnUpdateCanceled(_match, _operation);
				}
			}
		}

		#endregion

		#region SetRackOrderListener subclass

		/// <summary>
		/// Listener for rack order requests. Only error data inside a successful reply is logged;
		/// failures and cancellations are ignored.
		/// </summary>
		private class SetRackOrderListener : IGameDataListener, ILoggable
		{
			public void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
			{
				if (gameData.ErrorData != null)
				{
					HTTPMayhemErrorData data = (HTTPMayhemErrorData)gameData.ErrorData;
					if (this.IsLogEnabled())
					{
						this.LogError(string.Format("SetRackOrderListener Error! Request Failed - TYPE:{0}, FIELD: {1}", data.Type, data.Field));
					}
				}
			}

			public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
			{

			}

			public void OnRequestCancelled(RequestType requestType)
			{

			}
		}

		#endregion


		/// <summary>
		/// Handlers for hide requests in flight. ProcessMatchHiding creates one only when this list
		/// is empty, so it holds at most one entry.
		/// </summary>
		private List<MatchUpdateHandler> 	_matchHidingInProgress = new List<MatchUpdateHandler>();

		/// <summary>
		/// Queue of matches waiting to be hidden. The first entry is the one being sent, and it
		/// stays here until the server confirms.
		/// </summary>
		private List<OnlineMatch> 			_hiddenMatches         = new List<OnlineMatch>();
		/// <summary>
		/// IDs read from the save that are not yet tied to a loaded match. UpdateHiddenList moves
		/// the IDs it finds into the queue.
		/// </summary>
		private List<string>				_hiddenMatchIds        = new List<string>();

		public List<OnlineMatch> HiddenMatches
		{
			get
			{
				return _hiddenMatches;
			}
		}

		/// <summary>
		/// The queue stays empty after this, because loaded IDs are only resolved to matches later
		/// by UpdateHiddenList.
		/// </summary>
		public void Init()
		{
			GlobalContext.Get().GetInstance<ILifeCycle>().AddListener(this);

			LoadHiddenMatches();
		}

		/// <summary>
		/// Detaching every in-flight handler makes late replies do nothing. Pending IDs in
		/// _hiddenMatchIds are kept.
		/// </summary>
		public void Shutdown()
		{
			ClearHandlerList(_matchHidingInProgress);
			_hiddenMatches.Clear();

			GlobalContext.Get().GetInstance<ILifeCycle>().RemoveListener(this);
		}
		
		/// <summary>
		/// Returns true whenever it starts a request, meaning the queue was non-empty and nothing
		/// was in flight.
		/// </summary>
		private bool ProcessMatchHiding()
		{
			if (_matchHidingInProgress.Empty() && !_hiddenMatches.Empty())
			{
				OnlineMatch match = _hiddenMatches.First();
				CreateUpdateHandler(match, UpdateOperation.HIDE_MATCH);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Polling every frame restarts the queue after a failed or cancelled request, since those
		/// paths drop the handler but leave the match queued.
		/// </summary>
		public override void LC_OnUpdate(float dt)
		{
			ProcessMatchHiding();
		}

		private void ClearHandlerList(List<MatchUpdateHandler> handlers)
		{
			foreach (MatchUpdateHandler handler in handlers)
			{
				handler.Shutdown();
			}
			handlers.Clear();
		}

		private void RemoveHandlersWithMatch(List<MatchUpdateHandler> handlers, OnlineMatch match)
		{
			// Matching is by reference. The matches are collected into a separate list first, so
			// removing them from handlers does not disturb the enumeration.
			List<MatchUpdateHandler> foundHandlers = handlers.FindAll((MatchUpdateHandler handler) => { return handler.Match == match; });
			foreach (MatchUpdateHandler handler in foundHandlers)
			{
				handler.Shutdown();
				handlers.Remove(handler);
			}
		}

		private bool HasMatchHandler(List<MatchUpdateHandler> handlers, OnlineMatch match)
		{
			return handlers == null ? false : handlers.Exists((MatchUpdateHandler handler) => { return handler.Match == match; });
		}

		/// <summary>
		/// Acts only while a handler for this match is still registered, so a repeated reply for
		/// the same match changes nothing.
		/// </summary>
		private void OnUpdateSucceed(OnlineMatch match, UpdateOperation operation)
		{
			if (operation == UpdateOperation.HIDE_MATCH)
			{
				if (HasMatchHandler(_matchHidingInProgress, match))
				{
					RemoveHandlersWithMatch(_matchHidingInProgress, match);
					_hiddenMatches.Remove(match);
					// The completed match is removed from the session, then the next queued hide
					// request is started.
					Singleton<MatchSessionManager>.Instance.RemoveCompletedMatch(match);
					ProcessMatchHiding();

					// Saved after the removal, so the stored list no longer contains the hidden
					// match's ID.
					SaveHiddenMatchIds();
				}
			}
		}

		/// <summary>
		/// The match stays at the head of the queue and is sent again on the next update.
		/// </summary>
		private void OnUpdateFailed(OnlineMatch match, UpdateOperation operation)
		{
			if (operation == UpdateOperation.HIDE_MATCH)
			{
				RemoveHandlersWithMatch(_matchHidingInProgress, match);
			}
		}

		private void OnUpdateCanceled(OnlineMatch match, UpdateOperation operation)
		{
			if (operation == UpdateOperation.HIDE_MATCH)
			{
				RemoveHandlersWithMatch(_matchHidingInProgress, match);
			}
		}

		/// <summary>
		/// Always creates a new handler and adds it to the list, so the in-flight entry exists
		/// before the request is posted.
		/// </summary>
		private MatchUpdateHandler GetMatchUpdateHandler(List<MatchUpdateHandler> handlers, OnlineMatch match, UpdateOperation operation)
		{
			MatchUpdateHandler handler = new MatchUpdateHandler(this, match, operation);
			handlers.Add(handler);
			return handler;
		}

		/// <summary>
		/// For HIDE_MATCH this writes the JSON body {"action":"HIDE_MATCH"}; any other operation
		/// returns an empty string.
		/// </summary>
		private static string CreateUpdateCommand(UpdateOperation operation)
		{
			JsonWriter writer = new JsonWriter();
			if(operation == UpdateOperation.HIDE_MATCH)
			{
				writer.WriteObjectStart();

				writer.WritePropertyName("action");
				writer.Write("HIDE_MATCH");

				writer.WriteObjectEnd();

				return writer.ToString();
			}
			return string.Empty;
		}

		private List<MatchUpdateHandler> GetUpdateList(UpdateOperation operation)
		{
			if(operation == UpdateOperation.HIDE_MATCH)
			{
				return _matchHidingInProgress;
			}
			return null;
		}

		/// <summary>
		/// Does nothing for an operation without a list, or when this match already has a request
		/// in flight. Otherwise it posts the update with a newly registered handler as the
		/// listener.
		/// </summary>
		private void CreateUpdateHandler(OnlineMatch match, UpdateOperation operation)
		{
			List<MatchUpdateHandler> list = GetUpdateList(operation);
			if(list != null)
			{
				if (!HasMatchHandler(list, match))
				{
					match.MayhemMatch.Client.PostUpdateMatch(GetMatchUpdateHandler(list, match, operation), match.MatchID, CreateUpdateCommand(operation));
				}
			}
		}

		/// <summary>
		/// Queues a match only once, compared by reference. Passing save false lets a caller queue
		/// several matches and then persist a single time.
		/// </summary>
		public void HideMatch(OnlineMatch match, bool save = true)
		{
			if(match != null)
			{
				bool alreadyExists = _hiddenMatches.Exists((OnlineMatch m) => { return m == match; });
				if(!alreadyExists)
				{
					_hiddenMatches.Add(match);
					if(save)
					{
						SaveHiddenMatchIds();
					}
					ProcessMatchHiding();
				}
			}
		}

		/// <summary>
		/// Resolves saved IDs against freshly loaded matches. With saved IDs a and b and only b
		/// loaded, b is queued and a stays pending. Nothing happens if either list is empty.
		/// </summary>
		public void UpdateHiddenList(List<OnlineMatch> matches)
		{
			if(!matches.Empty() && !_hiddenMatchIds.Empty())
			{
				List<string> newHiddenIdlist = new List<string>();
				foreach (string matchId in _hiddenMatchIds)
				{
					OnlineMatch match = matches.Find(m => matchId.Equals(m.MatchID));
					if(match != null)
					{
						HideMatch(match, save:false);
					}
					else
					{
						newHiddenIdlist.Add(matchId);
					}
				}
				// Swapped in after the loop rather than removing found IDs during enumeration. The
				// following save then stores both the pending IDs and the queued matches.
				_hiddenMatchIds = newHiddenIdlist;
				SaveHiddenMatchIds();
			}
		}

		/// <summary>
		/// Writes the pending IDs and then the queued match IDs into one "matches" array under the
		/// hiddenMatches key. Neither kind is lost across restarts.
		/// </summary>
		private void SaveHiddenMatchIds()
		{
			JsonWriter saveWriter = new JsonWriter();
			saveWriter.WriteObjectStart();

			saveWriter.WritePropertyName("matches");
			saveWriter.WriteArrayStart();
			foreach(string matchId in _hiddenMatchIds)
			{
				saveWriter.Write(matchId);
			}
			foreach(OnlineMatch match in _hiddenMatches)
			{
				saveWriter.Write(match.MatchID);
			}
			saveWriter.WriteArrayEnd();

			saveWriter.WriteObjectEnd();

			SaveManager.Instance.SetString("hiddenMatches", saveWriter.ToString());
		}

		/// <summary>
		/// Reads the array written by SaveHiddenMatchIds and skips empty IDs. Its results are
		/// appended to _hiddenMatchIds without being resolved to matches.
		/// </summary>
		private void LoadHiddenMatches()
		{
			string jsonStr = SaveManager.Instance.GetString("hiddenMatches");
			if(!string.IsNullOrEmpty(jsonStr))
			{
				JSONDataReader reader = new JSONDataReader(jsonStr);
				if (reader.Open())
				{
					int count = reader.BeginArray("matches", null);
					if (count > 0)
					{
						for (int i = 0; i < count; ++i)
						{
							string matchId = null;
							reader.Read(null, ref matchId);
							if(!string.IsNullOrEmpty(matchId))
							{
								_hiddenMatchIds.Add(matchId);
							}
							reader.GoToNextArrayElement();
						}
						reader.EndArray();
					}
				}
			}
		}


		/// <summary>
		/// Splits the stored string on commas and spaces and compares the IDs with the rack
		/// position by position. A count mismatch counts as different. Unparsable entries are
		/// skipped, so "3, x, 5" against rack tiles 3, 4, 5 counts as the same order.
		/// </summary>
		private bool IsNotSameOrder(Rack rack, string tilesId)
		{
			char[] delimiters = new char[] { ',', ' ' };
			string[] tilesIds = tilesId.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

			if (tilesIds.Length == rack.Size)
			{
				for (int i = 0; i < rack.Size; ++i)
				{
					Tile tile = rack.GetTileAtPosition(i);
					int result;
					if(int.TryParse(tilesIds[i], out result))
					{
						if(result != tile.Id)
						{
							return true;
						}
					}
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Builds the comma-plus-space form that IsNotSameOrder parses; tiles 3, 4, 5 give "3, 4,
		/// 5".
		/// </summary>
		private string UpdateTilesOrder(Rack rack)
		{
			string tilesIds = string.Empty;
			for (int i = 0; i < rack.Size; ++i)
			{
				Tile tile = rack.GetTileAtPosition(i);
				if (string.IsNullOrEmpty(tilesIds))
				{
					tilesIds = tile.Id.ToString();
				}
				else
				{
					tilesIds = tilesIds + ", " + tile.Id.ToString();
				}
			}
			return tilesIds;
		}

		/// <summary>
		/// Empty rack positions are left as 0 in the array.
		/// </summary>
		private int[] GetTilesIds(Rack rack) 
		{
			int[] ints = new int[rack.Size];
			for (int i = 0; i < rack.Size; ++i)
			{
				Tile tile = rack.GetTileAtPosition(i);
				if (tile != null)
				{
					ints[i] = tile.Id;
				}
			}
			return ints;
		}

		/// <summary>
		/// Sends only when the local rack differs from the stored order. The stored string is
		/// updated before the request, so later calls compare against the new order even if the
		/// request fails.
		/// </summary>
		public void SetRackOrder(OnlineMatch match, Match scrabbleMatch)
		{
			Player player = scrabbleMatch.MatchData.FindPlayer((Player p) => { return p.IsLocal; });

			if (player != null)
			{
				Rack rack = player.Rack;

				if (rack != null && IsNotSameOrder(rack, match.MayhemMatch.LocalUserRack.TilesIds))
				{
					match.MayhemMatch.LocalUserRack.TilesIds = UpdateTilesOrder(rack);
					match.MayhemMatch.Client.SetRackOrder(new SetRackOrderListener(), match.MayhemMatch.MatchID, GetTilesIds(rack));
				}
			}
		}
	}
}
