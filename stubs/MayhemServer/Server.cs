// Stand-in for the game server ("Mayhem"), written from the client's calls: HTTP on loopback and the routes the client uses.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace MayhemServer
{
	/// <summary>
	/// Serves the game client's requests (HttpListener on 127.0.0.1) with the JSON keys the client reads.
	/// Errors go out as HTTP 200 with a header valued "json_error" and {"Error":{...}}. A GET path with a
	/// file in the static folder is served from there; paths nobody serves get 404.
	/// </summary>
	public sealed class Server : IDisposable
	{
		public const int DefaultPort = 18080;
		private static readonly HashSet<string> Roots = new HashSet<string> { "users", "matches", "chatrooms", "scrabbleday", "rest", "api", "games", "gameprefs", "userlist" };

		private HttpListener _listener;

		public Server(State state = null)
		{
			State = state ?? new State();
			StaticRoot = Path.Combine(AppContext.BaseDirectory, "static");
		}

		public State State { get; private set; }

		/// <summary>Folder of files served for GET paths no route handles.</summary>
		public string StaticRoot { get; set; }

		/// <summary>
		/// Files published by the caller (e.g. a test): path as in the static folder -> text, or bytes
		/// (e.g. an archive); a GET for one is answered before the static folder.
		/// </summary>
		public ConcurrentDictionary<string, object> Files { get; } = new ConcurrentDictionary<string, object>();

		/// <summary>Base URL without trailing slash, e.g. http://127.0.0.1:18080; null while stopped.</summary>
		public string BaseUrl { get; private set; }

		/// <summary>Receives one line per request when set.</summary>
		public Action<string> Log { get; set; }

		/// <summary>A loopback port free at the time of the call.</summary>
		public static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>Listens on http://127.0.0.1:port/ (a free port when 0) and returns the base URL.</summary>
		public string Start(int port = DefaultPort)
		{
			if (port == 0)
			{
				port = FreePort();
			}
			_listener = new HttpListener();
			_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			_listener.Start();
			BaseUrl = "http://127.0.0.1:" + port;
			HttpListener listener = _listener;
			Task.Run(() => AcceptLoop(listener));
			return BaseUrl;
		}

		public void Stop()
		{
			if (_listener != null)
			{
				_listener.Close();
				_listener = null;
				BaseUrl = null;
			}
		}

		public void Dispose()
		{
			Stop();
		}

		private async Task AcceptLoop(HttpListener listener)
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() => Handle(context));
			}
		}

		private void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;
			string body;
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				body = reader.ReadToEnd();
			}
			int status = 200;
			string errorType = null;
			try
			{
				byte[] bytes;
				string contentType = "application/json; charset=utf-8";
				try
				{
					// A published or static file answers a GET first (e.g. the store catalog).
					object published = Published(request.HttpMethod, request.Url.AbsolutePath);
					string reply = published as string;
					string file = published == null ? StaticFile(request.HttpMethod, request.Url.AbsolutePath) : null;
					if (published == null && file == null)
					{
						lock (State.Sync)
						{
							string[] parts = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
							if (parts.Length >= 3 && parts[parts.Length - 3] == "users" && parts[parts.Length - 1] == "token")
							{
								State.RestoreUser(parts[parts.Length - 2], request.Headers["mh_device_id"]);
							}
							reply = Route(request.HttpMethod, request.Url.AbsolutePath, request.QueryString, body, request.Headers["mh_session_key"]);
						}
					}
					if (published is byte[])
					{
						bytes = (byte[])published;
						contentType = "application/octet-stream";
					}
					else if (reply == null)
					{
						status = file == null ? 404 : 200;
						bytes = file == null ? new byte[0] : File.ReadAllBytes(file);
						contentType = file == null ? "text/plain" : ContentType(file);
					}
					else
					{
						if (reply.StartsWith("<"))
						{
							contentType = "text/xml; charset=utf-8";
						}
						bytes = Encoding.UTF8.GetBytes(reply);
					}
				}
				catch (MayhemError error)
				{
					errorType = error.Type;
					response.AddHeader("X-Mayhem-Answer", "json_error");
					JsonObject fields = new JsonObject { ["Type"] = error.Type, ["Field"] = error.Field, ["Message"] = error.Message, ["Words"] = error.Words };
					bytes = Encoding.UTF8.GetBytes(new JsonObject { ["Error"] = fields }.ToJsonString());
				}
				response.StatusCode = status;
				response.ContentType = contentType;
				response.ContentLength64 = bytes.Length;
				response.OutputStream.Write(bytes, 0, bytes.Length);
			}
			catch (Exception e)
			{
				status = 500;
				try { response.StatusCode = 500; } catch (Exception) { }
				if (Log != null) Log("error: " + e);
			}
			finally
			{
				try { response.Close(); } catch (Exception) { }
			}
			if (Log != null)
			{
				// The error type (when any) and the session key sent, so a reader can tell which user asked.
				Log(request.HttpMethod + " " + request.Url.PathAndQuery + " -> " + status + (errorType != null ? " " + errorType : "") + " key=" + request.Headers["mh_session_key"]);
			}
		}

		/// <summary>The reply text for a request, or null when no route takes it.</summary>
		private string Route(string method, string path, NameValueCollection query, string body, string sessionKey)
		{
			string[] s = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
			// A base URL with a path of its own (e.g. /kwyjibo) is tolerated.
			if (s.Length > 1 && !Roots.Contains(s[0]))
			{
				s = s.Skip(1).ToArray();
			}
			bool get = method == "GET", post = method == "POST";
			int n = s.Length;
			string root = n > 0 ? s[0] : "";
			JsonElement json = ParseJson(body);

			// Sign-in, open to all.
			if (root == "users" && n == 3 && s[1] == "social" && get)
			{
				UserRecord user = State.FindUser(query["app"] ?? "synergy", s[2]);
				if (user == null) { throw new MayhemError("NO_SUCH_RESOURCE", "applicationUserId"); }
				return Reply(new JsonObject { ["User"] = new JsonObject { ["URI"] = "/users/" + user.Id, ["SignupTime"] = user.SignupMs } });
			}
			if (root == "users" && n == 1 && post)
			{
				string socialId = Str(json, "appUserId");
				if (string.IsNullOrEmpty(socialId)) { throw new MayhemError("INVALID_VALUE", "appUserId"); }
				return Reply(new JsonObject { ["userID"] = State.CreateUser(Str(json, "application") ?? "synergy", socialId).Id });
			}
			if (root == "users" && n == 3 && s[2] == "token" && get)
			{
				string key = State.IssueSession(s[1]);
				return Reply(new JsonObject { ["Token"] = new JsonObject { ["SessionKey"] = key, ["ExpirationDate"] = State.TokenLifetimeMs, ["IsLogglyEnabled"] = false, ["Uid"] = s[1] } });
			}
			if (root == "constants" && n == 1 && get)
			{
				return Reply(new JsonObject { ["MaintenanceMode"] = State.MaintenanceMode });
			}
			if (root == "scrabbleday" && n == 2 && get)
			{
				if (s[1] == "time")
				{
					return Reply(new JsonObject { ["EventStartTime"] = 0, ["EventFinishTime"] = 0, ["ServerTime"] = State.NowMs });
				}
				Tuple<string, int, string, string> best = State.BestWordOfTheDay();
				return Reply(new JsonObject { ["BestWord"] = best != null ? best.Item1 : "", ["Score"] = best != null ? best.Item2 : 0, ["MayhemID"] = best != null ? best.Item3 : "", ["Dictionary"] = best != null ? best.Item4 : "" });
			}
			if (root == "games" && n == 5 && s[2] == "dictionary" && s[4] == "tiles" && get)
			{
				TileSet tiles = TileSet.ForDictionary(s[3]);
				return Reply(new JsonObject { ["Tiles"] = new JsonArray(Enumerable.Range(0, tiles.Count).Select(i =>
					(JsonNode)new JsonObject { ["ID"] = i.ToString(), ["Letter"] = tiles.Letters[i].ToString(), ["Score"] = tiles.Points[i].ToString() }).ToArray()) });
			}
			if (root == "gameprefs" && get) { return Reply(new JsonObject { ["GamePreferences"] = new JsonArray() }); }
			if (root == "userlist" && n == 1 && post)
			{
				// Asked outside the request queue (form body, XML reply): mayhem id -> social id.
				StringBuilder xml = new StringBuilder("<UserList>");
				foreach (string id in (Form(body)["userIds"] ?? "").Split(','))
				{
					UserRecord user = State.GetUser(id.Trim());
					if (user != null)
					{
						xml.Append("<User><mayhemUserId>" + SecurityElement.Escape(user.Id) + "</mayhemUserId><applicationUserId>" + SecurityElement.Escape(user.SocialId) + "</applicationUserId></User>");
					}
				}
				return xml.Append("</UserList>").ToString();
			}
			if (!Roots.Contains(root) || (!get && !post)) { return null; }

			// Everything else needs the session key; a user id in the path must be the key's user.
			string me = State.SessionUser(sessionKey);
			if (me == null) { throw new MayhemError("AUTHENTICATION_ERROR", "mh_session_key"); }
			string pathUser = root == "users" && n > 1 ? s[1] : root == "matches" && n == 5 ? s[3] : root == "api" && n > 3 ? s[3] : root == "rest" ? s.SkipWhile(x => x != "user" && x != "inventory").Skip(1).FirstOrDefault() : null;
			if (pathUser != null && pathUser != "stats" && pathUser != "userlist" && pathUser != me)
			{
				throw new MayhemError("AUTHENTICATION_ERROR", "userId");
			}

			if (root == "users")
			{
				if (n == 2 && s[1] == "stats" && post)
				{
					JsonArray list = new JsonArray();
					foreach (string id in Strings(json).Where(id => State.GetUser(id) != null))
					{
						foreach (Tuple<int, int, string> stat in State.Stats(id))
						{
							list.Add(new JsonObject { ["UserId"] = id, ["StatTypeId"] = stat.Item1, ["Value"] = stat.Item2, ["StringValue"] = stat.Item3, ["Rank"] = "" });
						}
					}
					return Reply(new JsonObject { ["StatsUser"] = list });
				}
				if (n == 2 && s[1] == "userlist" && post)
				{
					JsonArray list = new JsonArray();
					foreach (UserRecord user in Strings(json).Select(State.GetUser).Where(u => u != null))
					{
						TimeSpan idle = TimeSpan.FromMilliseconds(Math.Max(0, State.NowMs - user.LastActivityMs));
						list.Add(new JsonObject { ["MayhemUserID"] = user.Id, ["SocialUserID"] = user.SocialId, ["LastActivity"] = idle.Days + ":" + idle.Hours + ":" + idle.Minutes + ":" + idle.Seconds, ["SignupTime"] = user.SignupMs });
					}
					return Reply(new JsonObject { ["Users"] = list });
				}
				if (n == 4 && s[2] == "token" && s[3] == "clear" && post)
				{
					State.ClearSessions(me);
					return "{}";
				}
				if (n == 4 && s[2] == "chat" && s[3] == "mute")
				{
					UserRecord user = State.GetUser(me);
					if (post)
					{
						user.ChatMuted = Str(json, "mute") == "true";
					}
					return Reply(new JsonObject { ["IsMute"] = user.ChatMuted });
				}
				if (n == 3 && (s[2] == "device" && post || s[2] == "events" && get)) { return "{}"; }
				if (n == 3 && s[2] == "matches" && post && json.ValueKind == JsonValueKind.Object && !json.TryGetProperty("clientFilter", out _))
				{
					List<string> opponents = json.TryGetProperty("matchUserIds", out JsonElement ids) ? Strings(ids) : new List<string>();
					int count;
					int.TryParse(Str(json, "startUserCount"), out count);
					MatchRecord match = State.CreateMatch(me, opponents, Str(json, "dictionary"), Str(json, "speed"), Str(json, "privateMatch") == "true", count, Str(json, "adsDisabled") == "true");
					return Reply(new JsonObject { ["matchID"] = match.Id });
				}
				if (n == 3 && (s[2] == "matches" || s[2] == "matchesupdate"))
				{
					Func<string, string> value = key => get ? query[key] : Str(json, key);
					long since;
					int pageSize;
					long.TryParse(value("lastUpdatedTime"), out since);
					int.TryParse(value("pageSize"), out pageSize);
					List<string> existing;
					List<MatchRecord> matches = State.MatchesFor(me, value("clientFilter"), since, pageSize, out existing);
					return Reply(new JsonObject { ["Matches"] = new JsonArray(matches.Select(m => (JsonNode)MatchJson(m, me)).ToArray()), ["existingMatches"] = new JsonArray(existing.Select(id => (JsonNode)id).ToArray()) });
				}
				if (n == 4 && s[2] == "matches" && get)
				{
					MatchRecord match = State.GetMatch(s[3]);
					if (match.Seat(me) == null) { throw new MayhemError("USER_NOT_IN_MATCH", "userId"); }
					return Reply(new JsonObject { ["Match"] = MatchJson(match, me) });
				}
				if (n == 4 && s[2] == "matches" && post)
				{
					if (Str(json, "action") == "HIDE_MATCH")
					{
						State.HideMatch(s[3], me);
					}
					else if (json.ValueKind != JsonValueKind.Object)
					{
						// The form post "userRating=..." seats the user in a match that awaits users.
						State.JoinMatch(s[3], me);
					}
					return "{}";
				}
			}
			if (root == "matches" && n == 3 && get)
			{
				MatchRecord match = State.GetMatch(s[1]);
				if (s[2] == "plays")
				{
					int from;
					int.TryParse(query["from"], out from);
					JsonArray plays = new JsonArray(match.Plays.Skip(Math.Max(from - 1, 0)).Select(p => (JsonNode)PlayJson(p)).ToArray());
					return Reply(new JsonObject { ["updateTime"] = match.LastUpdatedMs, ["matchFinished"] = match.IsOver, ["Plays"] = plays });
				}
				if (s[2] == "scores")
				{
					return Reply(new JsonObject { ["Users"] = new JsonArray(match.Seats.Select(seat => (JsonNode)UserJson(match, seat)).ToArray()) });
				}
			}
			if (root == "matches" && n == 5 && s[2] == "users" && s[4] == "plays" && post)
			{
				List<PlacedTile> tiles = new List<PlacedTile>();
				if (json.ValueKind == JsonValueKind.Object && json.TryGetProperty("playData", out JsonElement data) && data.ValueKind == JsonValueKind.Array)
				{
					foreach (JsonElement tile in data.EnumerateArray())
					{
						tiles.Add(new PlacedTile { Row = Int(tile, "x"), Col = Int(tile, "y"), TileId = Int(tile, "tileId"), Letter = Str(tile, "letter") ?? "" });
					}
				}
				int playId = State.Play(s[1], me, Str(json, "playType"), tiles);
				return Reply(new JsonObject { ["matchId"] = s[1], ["playId"] = playId });
			}
			if (root == "chatrooms" && n == 3)
			{
				MatchRecord match = State.GetMatch(s[1]);
				if (s[2] == "chatentries" && get)
				{
					int from;
					int.TryParse(query["from"], out from);
					long now = State.NowMs;
					JsonArray entries = new JsonArray(match.Chat.Where(c => c.Id > from).Select(c => (JsonNode)new JsonObject
						{ ["ChatEntryID"] = c.Id, ["UserId"] = c.UserId, ["Message"] = c.Message, ["Date"] = Math.Max(0, now - c.TimeMs) }).ToArray());
					return Reply(new JsonObject { ["ChatRoom"] = new JsonObject { ["ChatEntries"] = entries } });
				}
				if (s[2] == "chatentries" && post)
				{
					State.PostChat(s[1], me, Str(json, "message"));
					return "{}";
				}
				if (s[2] == "mute" && post)
				{
					bool mute = Str(json, "mute") == "true";
					return Reply(new JsonObject { ["Post"] = new JsonObject { ["URI"] = State.SetChatMute(s[1], me, mute) } });
				}
			}
			if (root == "api" && n == 6 && s[2] == "users" && s[4] == "matches" && post)
			{
				if (Str(json, "action") == "SAVE_RACK_ORDER" && json.TryGetProperty("rack", out JsonElement rack))
				{
					State.SetRackOrder(s[5], me, Strings(rack).Select(int.Parse).ToList());
				}
				return "{}";
			}
			if (root == "rest")
			{
				// The coin store: no coins, nothing owned, every purchase and receipt unpaid.
				JsonObject inventories = new JsonObject { ["SimpleInventory"] = new JsonObject(), ["AdRemovalAwardExpiryDate"] = "" };
				if (get && s.Length == 4 && s[1] == "store" && s[2] == "user")
				{
					return Reply(new JsonObject { ["Data"] = new JsonObject { ["UserId"] = me, ["ScrabbleCash"] = 0, ["CreationDate"] = "", ["UpdateDate"] = "", ["Inventories"] = inventories } });
				}
				if (post && s.Last() == "disableads") { return "{}"; }
				if (post && s.Contains("payment"))
				{
					return Reply(new JsonObject { ["Data"] = new JsonArray(new JsonObject { ["ScrabbleCash"] = 0, ["ErrorCode"] = 1, ["ErrorType"] = "NOT_PAID", ["ErrorField"] = "" }) });
				}
				if (post && (s.Last() == "purchase" || s.Contains("inventory")))
				{
					return Reply(new JsonObject { ["Data"] = new JsonObject { ["ItemKey"] = Int(json, "itemId"), ["ScrabbleCash"] = 0, ["ErrorCode"] = 1, ["ErrorType"] = "NOT_ENOUGH_CASH", ["ErrorField"] = "", ["Inventories"] = inventories } });
				}
			}
			return null;
		}

		/// <summary>One match as the viewer sees it (their own rack only), with all plays and chat entries.</summary>
		private static JsonObject MatchJson(MatchRecord m, string viewerId)
		{
			SeatRecord viewer = m.Seat(viewerId);
			long now = State.NowMs;
			return new JsonObject
			{
				["Properties"] = new JsonObject
				{
					["MatchURI"] = m.Uri, ["ChatRoomURI"] = m.ChatRoomUri, ["State"] = m.State, ["Access"] = m.Access,
					["StartUserCount"] = m.StartUserCount, ["LastUpdatedTimeMs"] = m.LastUpdatedMs, ["Title"] = "", ["Description"] = "",
				},
				["Board"] = new JsonObject
				{
					["CurrentTurnUserId"] = m.CurrentTurnUserId, ["Speed"] = m.Speed, ["Dictionary"] = m.Dictionary, ["MatchEnding"] = m.Ending,
					["DeleteAvailability"] = m.State == "AWAITING_USERS" ? "DELETE" : "", ["BagSize"] = m.Bag.Count, ["Mode"] = "",
					["ScorelessPlayCount"] = m.ScorelessCount.ToString(),
				},
				["Rack"] = new JsonObject { ["TilesIds"] = viewer != null ? string.Join(",", viewer.Rack) : "" },
				["Users"] = new JsonArray(m.Seats.Select(seat => (JsonNode)UserJson(m, seat)).ToArray()),
				["Plays"] = new JsonArray(m.Plays.Select(p => (JsonNode)PlayJson(p)).ToArray()),
				["ChatRoom"] = new JsonObject
				{
					["ChatEntries"] = new JsonArray(m.Chat.Select(c => (JsonNode)new JsonObject
						{ ["ChatEntryID"] = c.Id, ["UserId"] = c.UserId, ["Message"] = c.Message, ["Date"] = Math.Max(0, now - c.TimeMs) }).ToArray()),
				},
			};
		}

		private static JsonObject UserJson(MatchRecord m, SeatRecord seat)
		{
			return new JsonObject
			{
				["UserId"] = seat.UserId, ["UserScore"] = seat.Score, ["RackSize"] = seat.Rack.Count, ["Bonus"] = seat.Bonus, ["Penality"] = seat.Penalty,
				["Status"] = seat.Status, ["NudgeAvailability"] = State.NudgeAvailability(m, seat), ["NudgeCount"] = seat.NudgeCount,
				["NextNudgeDate"] = State.NextNudgeDate(m, seat), ["IsAdsDisabled"] = seat.AdsDisabled, ["IsRefundGiven"] = false,
				["ChatMuteStatus"] = seat.ChatMuteStatus,
			};
		}

		private static JsonObject PlayJson(PlayRecord p)
		{
			return new JsonObject
			{
				["UserID"] = p.UserId, ["Type"] = p.Type, ["Data"] = p.Data, ["AllWords"] = new JsonArray(p.AllWords.Select(w => (JsonNode)w).ToArray()),
				["Score"] = p.Score, ["NextPlayerTurn"] = p.NextPlayerTurn, ["TilesExchangeCount"] = p.TilesExchangeCount,
			};
		}

		private static string Reply(JsonObject reply)
		{
			return reply.ToJsonString();
		}

		/// <summary>The body as JSON; a form or empty body gives an undefined element.</summary>
		private static JsonElement ParseJson(string body)
		{
			try
			{
				return string.IsNullOrWhiteSpace(body) ? default(JsonElement) : JsonDocument.Parse(body, new JsonDocumentOptions { AllowTrailingCommas = true }).RootElement;
			}
			catch (JsonException)
			{
				return default(JsonElement);
			}
		}

		/// <summary>A form body; the client separates pairs with '&amp;' or a line break.</summary>
		private static NameValueCollection Form(string body)
		{
			NameValueCollection form = new NameValueCollection();
			foreach (string pair in body.Split(new[] { '&', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				form[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
			return form;
		}

		/// <summary>A property as text whether the client sent a string, number or boolean; null when absent.</summary>
		private static string Str(JsonElement element, string name)
		{
			JsonElement value;
			if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(name, out value)) { return null; }
			switch (value.ValueKind)
			{
				case JsonValueKind.String: return value.GetString();
				case JsonValueKind.True: return "true";
				case JsonValueKind.False: return "false";
				case JsonValueKind.Null: return null;
				default: return value.GetRawText();
			}
		}

		private static int Int(JsonElement element, string name)
		{
			int value;
			int.TryParse(Str(element, name), out value);
			return value;
		}

		private static List<string> Strings(JsonElement array)
		{
			return array.ValueKind != JsonValueKind.Array ? new List<string>()
				: array.EnumerateArray().Select(e => e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText()).ToList();
		}

		/// <summary>The text or bytes a caller published for a GET path (tried as given, then without a base-path segment), or null.</summary>
		private object Published(string method, string path)
		{
			string relative = Uri.UnescapeDataString(path).TrimStart('/');
			int slash = relative.IndexOf('/');
			object text = null;
			if (method == "GET" && !Files.TryGetValue(relative, out text) && slash >= 0)
			{
				Files.TryGetValue(relative.Substring(slash + 1), out text);
			}
			return text;
		}

		/// <summary>The static file for a GET path (tried as given, then without a base-path segment), or null.</summary>
		private string StaticFile(string method, string path)
		{
			if (method != "GET" || string.IsNullOrEmpty(StaticRoot)) { return null; }
			string root = Path.GetFullPath(StaticRoot);
			string relative = Uri.UnescapeDataString(path).TrimStart('/');
			int slash = relative.IndexOf('/');
			foreach (string candidate in slash < 0 ? new[] { relative } : new[] { relative, relative.Substring(slash + 1) })
			{
				string file = Path.GetFullPath(Path.Combine(root, candidate));
				if (file.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(file)) { return file; }
			}
			return null;
		}

		private static string ContentType(string file)
		{
			switch (Path.GetExtension(file).ToLowerInvariant())
			{
				case ".json": return "application/json; charset=utf-8";
				case ".xml": return "text/xml; charset=utf-8";
				case ".txt": return "text/plain; charset=utf-8";
				case ".png": return "image/png";
				default: return "application/octet-stream";
			}
		}
	}
}
