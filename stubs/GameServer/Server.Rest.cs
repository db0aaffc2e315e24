// Stand-in for the game's server: the REST services behind online.client (accounts, datastore, health check, leaderboards, matches, product keys, social, tournaments).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public static partial class Server
	{
		public class User
		{
			public string UserId;
			public string DisplayName;
			public string AccountSecret;
			public string Email;
			public string Password;
			public List<Identity> Identities = new List<Identity>();
			public Dictionary<string, string> Store = new Dictionary<string, string>();
			public HashSet<string> Friends = new HashSet<string>();
		}

		public class Identity
		{
			public int provider;
			public string externalUserId;
			public string displayName;
		}

		public class Match
		{
			public string Map;
			public int MaxPlayers;
			public HashSet<string> Players = new HashSet<string>();
			public HashSet<string> Reported = new HashSet<string>();
		}

		public class Tournament
		{
			public string Name;
			public int Round = 1;
			public Dictionary<string, string> Meta = new Dictionary<string, string>();
			/// <summary>What each player who has played may claim once, amount by reward name.</summary>
			public Dictionary<string, int> Rewards = new Dictionary<string, int>();
			public Dictionary<string, Dictionary<string, float>> Players = new Dictionary<string, Dictionary<string, float>>();
			public HashSet<string> Claimed = new HashSet<string>();
		}

		// online.common.ApplicationCode values the services answer with.
		const int SessionTokenRequired = 1000, SessionTokenInvalid = 1001, AccountsUserDoesNotExists = 10000, AccountsInvalidLogin = 10008,
			AccountsInvalidAccountSecret = 10011, AccountsExternalUserDoesNotExists = 10012, AccountsResolveAccountInvalid = 10013,
			SocialIdAlreadyLinked = 11000, DatastoreIllegalAccess = 13000, DatastoreInvalidKey = 13001, DatastoreValueTooLong = 13002,
			MatchesInvalidMatch = 14001, MatchesAlreadyFull = 14002, MatchesReportsCannotSubmitMore = 14004, MatchesInvalidReport = 14005,
			TournamentsNotQualifiedToPlay = 15003;
		// RedeemProductKeyResponse.Result.Failure_KeyUnknown and the ClientSupport values.
		const int KeyUnknown = 2, ClientUnrecognized = 1, ClientOk = 2, ClientNeedsUpgrade = 3;

		public static readonly Dictionary<string, User> Users = new Dictionary<string, User>();
		public static readonly Dictionary<string, User> Sessions = new Dictionary<string, User>();
		/// <summary>Leaderboard entries by map, then user: each stat's best and the last report's meta.</summary>
		public static readonly Dictionary<string, Dictionary<string, Dictionary<string, float>>> Leaderboards = new Dictionary<string, Dictionary<string, Dictionary<string, float>>>();
		static readonly Dictionary<string, Dictionary<string, Dictionary<string, string>>> s_leaderboardMeta = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
		public static readonly Dictionary<string, Match> Matches = new Dictionary<string, Match>();
		public static readonly Dictionary<string, JsonObject> Reports = new Dictionary<string, JsonObject>();
		public static readonly Dictionary<string, Tournament> Tournaments = new Dictionary<string, Tournament>();
		/// <summary>Products by id, with their descriptions. No product key is ever redeemed.</summary>
		public static readonly Dictionary<string, string> Products = new Dictionary<string, string>();

		static void ResetRest()
		{
			Users.Clear();
			Sessions.Clear();
			Leaderboards.Clear();
			s_leaderboardMeta.Clear();
			Matches.Clear();
			Reports.Clear();
			Tournaments.Clear();
			Products.Clear();
		}

		static Reply Error(int code)
		{
			return new Reply { ErrorCode = code, Json = Row("code", code) };
		}

		static Reply Rest(string method, string path, Dictionary<string, string> query, NameValueCollection headers, string body)
		{
			JsonObject json = (string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body) as JsonObject) ?? new JsonObject();
			string[] p = path.Split('/').Select(Uri.UnescapeDataString).ToArray();
			string token = headers["X-Session-Token"];
			User session = token == null ? null : Sessions.GetValueOrDefault(token);
			if (token != null && session == null) return Error(SessionTokenInvalid);
			string route = method + " " + string.Join("/", p.Select((part, i) => IsParameter(p, i) ? "*" : part));
			switch (route)
			{
			case "POST accounts/users":
				User created = NewUser(S(json, "displayName"));
				Reply linked = Link(created, json["externalAuthentications"] as JsonArray);
				return linked ?? LoginReply(created);
			case "POST accounts/login":
				User bySecret = Users.Values.FirstOrDefault(u => u.AccountSecret == S(json, "accountSecret"));
				return bySecret == null ? Error(AccountsInvalidAccountSecret) : LoginReply(bySecret);
			case "POST accounts/login/email":
				User byEmail = Users.Values.FirstOrDefault(u => u.Email != null && u.Email == S(json, "email") && u.Password == S(json, "password"));
				return byEmail == null ? Error(AccountsInvalidLogin) : LoginReply(byEmail);
			case "POST accounts/login/external":
			case "POST accounts/login/external/resolve":
				User external = FindUser(I(json, "provider"), S(json, "externalUserId"));
				if (external == null && p.Length == 4)
				{
					external = Users.Values.FirstOrDefault(u => u.AccountSecret == S(json, "accountSecret"));
					if (external == null) return Error(AccountsInvalidAccountSecret);
					external.Identities.Add(new Identity { provider = I(json, "provider"), externalUserId = S(json, "externalUserId") });
				}
				else if (external == null && json["createAccountIfNotExists"]?.GetValue<bool>() == true)
				{
					external = NewUser(null);
					external.Identities.Add(new Identity { provider = I(json, "provider"), externalUserId = S(json, "externalUserId") });
				}
				return external == null ? Error(AccountsExternalUserDoesNotExists) : LoginReply(external);
			case "GET healthcheck":
				int clientType, version;
				int.TryParse(query.GetValueOrDefault("clientType"), out clientType);
				int.TryParse(query.GetValueOrDefault("clientVersion"), out version);
				return Ok(Row("clientSupport", clientType < 1 || clientType > 7 ? ClientUnrecognized : version < MinClientVersion ? ClientNeedsUpgrade : ClientOk));
			case "GET productkeys/products":
				return Ok(Row("products", Products.Select(x => Row("productId", x.Key, "productDescription", x.Value)).ToArray()));
			case "GET productkeys/redemptions":
				return string.IsNullOrEmpty(headers["X-Auth-Uid"]) ? Error(SessionTokenRequired) : Ok(Row("productKeyRedemptions", new object[0]));
			case "POST productkeys/redeem":
				return Ok(Row("result", KeyUnknown, "productKeyRedemptions", new object[0]));
			case "GET leaderboards/users/*":
				string[] maps = List(query, "maps");
				return Ok(Row("entriesByMap", Leaderboards.Where(m => (maps.Length == 0 || maps.Contains(m.Key)) && m.Value.ContainsKey(p[2]))
					.ToDictionary(m => m.Key, m => Entries(m.Key, m.Value, query).First(e => (string)e["userId"] == p[2]))));
			case "GET matches/reports/*":
				return Reports.ContainsKey(p[2]) ? Ok(Reports[p[2]]) : Error(MatchesInvalidReport);
			case "GET tournaments/histories/*":
				return Ok(Row("tournaments", Tournaments.Where(t => t.Value.Players.ContainsKey(p[2])).Select(t => TournamentRow(t.Key, t.Value, null)).ToArray()));
			case "GET datastore/users/*/keys":
			case "POST datastore/users/*/keys":
			case "DELETE datastore/users/*/keys":
			case "GET datastore/users/*/values":
				return Datastore(method, p[3], p[2], session, query, body);
			}
			// Everything below acts for the session user.
			if (session == null) return Error(SessionTokenRequired);
			switch (route)
			{
			case "POST accounts/logout":
				Sessions.Remove(token);
				return Ok(Row());
			case "POST accounts/me":
				session.DisplayName = S(json, "displayName") ?? session.DisplayName;
				session.Email = S(json, "email") ?? session.Email;
				session.Password = S(json, "password") ?? session.Password;
				return Ok(Row());
			case "POST accounts/me/identities":
				session.DisplayName = S(json, "displayName") ?? session.DisplayName;
				return Link(session, json["externalAuthentications"] as JsonArray) ?? Ok(Row("externalIdentities", session.Identities.ToArray()));
			case "POST accounts/me/identities/unlink":
				foreach (JsonNode id in json["externalIdentities"] as JsonArray ?? new JsonArray())
					session.Identities.RemoveAll(x => x.provider == I(id, "provider") && x.externalUserId == S(id, "externalUserId"));
				return Ok(Row());
			case "POST accounts/resolve":
				JsonNode auth = json["externalAuth"];
				User found = auth != null ? FindUser(I(auth, "provider"), S(auth, "externalUserId"))
					: S(json, "serverUserId") != null ? Users.GetValueOrDefault(S(json, "serverUserId"))
					: Users.Values.FirstOrDefault(u => u.Email != null && u.Email == S(json, "email") && u.Password == S(json, "password"));
				if (found == null || found == session) return Error(AccountsResolveAccountInvalid);
				// ServerToLocal (1) continues as the found account; LocalToServer keeps the session's
				// account and moves the found one's identities onto it.
				User kept = I(json, "resolveType") == 1 ? found : session;
				User dropped = kept == found ? session : found;
				kept.Identities.AddRange(dropped.Identities);
				dropped.Identities.Clear();
				return Ok(Row("userId", kept.UserId, "sessionToken", NewSession(kept)));
			case "POST social/friends":
				foreach (JsonNode id in json["friends"] as JsonArray ?? new JsonArray())
				{
					User friend = FindUser(I(id, "provider"), S(id, "externalUserId"));
					if (friend == null || friend == session) continue;
					session.Friends.Add(friend.UserId);
					friend.Friends.Add(session.UserId);
				}
				return Ok(Row("friendUserIds", session.Friends.ToArray()));
			case "GET social/friends":
				return Ok(Row("friendUserIds", session.Friends.ToArray()));
			case "POST matches":
				Match match = Matches.GetValueOrDefault(S(json, "map"));
				if (match == null) Matches[S(json, "map")] = match = new Match { Map = S(json, "map"), MaxPlayers = Math.Max(1, I(json, "maxPlayers")) };
				if (!match.Players.Contains(session.UserId) && match.Players.Count >= match.MaxPlayers) return Error(MatchesAlreadyFull);
				match.Players.Add(session.UserId);
				return Ok(Row("matchId", match.Map));
			case "POST matches/*/reports":
				Match played = Matches.GetValueOrDefault(p[1]);
				if (played == null) return Error(MatchesInvalidMatch);
				if (!played.Players.Contains(session.UserId)) return Error(MatchesInvalidReport);
				if (!played.Reported.Add(session.UserId)) return Error(MatchesReportsCannotSubmitMore);
				string reportId = NewId("r");
				Reports[reportId] = new JsonObject { ["reportId"] = reportId, ["matchId"] = played.Map, ["userId"] = session.UserId,
					["outcome"] = I(json, "outcome"), ["stats"] = json["stats"]?.DeepClone(), ["meta"] = json["meta"]?.DeepClone() };
				AddStats(played.Map, session.UserId, json);
				return Ok(Row("reportId", reportId));
			case "GET leaderboards/maps/*":
				return Ok(Row("map", p[2], "entries", Entries(p[2], Leaderboards.GetValueOrDefault(p[2]), query).ToArray()));
			case "GET tournaments/summaries":
				return Ok(Row("tournaments", Tournaments.Select(t => TournamentRow(t.Key, t.Value, null)).ToArray()));
			case "GET tournaments/statuses":
				string[] ids = List(query, "ids");
				return Ok(Row("tournaments", Tournaments.Where(t => ids.Length == 0 || ids.Contains(t.Key)).Select(t => TournamentRow(t.Key, t.Value, List(query, "metaKeys"))).ToArray()));
			case "GET tournaments/points":
				Dictionary<string, Dictionary<string, float>> points = new Dictionary<string, Dictionary<string, float>>();
				foreach (KeyValuePair<string, Dictionary<string, float>> player in Tournaments.Values.SelectMany(t => t.Players))
				{
					if (!points.ContainsKey(player.Key)) points[player.Key] = new Dictionary<string, float> { ["points"] = 0 };
					points[player.Key]["points"] += player.Value.Values.Sum();
				}
				return Ok(Row("map", "tournamentPoints", "entries", Entries(null, points, query).ToArray()));
			case "POST tournaments/*/start":
			case "POST tournaments/*/report":
			case "POST tournaments/*/claim":
				Tournament tournament = Tournaments.GetValueOrDefault(p[1]);
				if (tournament == null || (p[2] != "start" && !tournament.Players.ContainsKey(session.UserId))) return Error(TournamentsNotQualifiedToPlay);
				if (p[2] == "start" && !tournament.Players.ContainsKey(session.UserId)) tournament.Players[session.UserId] = new Dictionary<string, float>();
				if (p[2] == "report")
					foreach (KeyValuePair<string, JsonNode> stat in json["stats"] as JsonObject ?? new JsonObject())
						tournament.Players[session.UserId][stat.Key] = tournament.Players[session.UserId].GetValueOrDefault(stat.Key) + stat.Value.GetValue<float>();
				if (p[2] != "claim") return Ok(Row());
				return Ok(Row("tournamentId", p[1], "rewards", tournament.Claimed.Add(session.UserId) ? tournament.Rewards : new Dictionary<string, int>()));
			}
			return new Reply { Status = 404 };
		}

		/// <summary>Path parts that are ids: the user, map, match, report or tournament named in the path.</summary>
		static bool IsParameter(string[] p, int i)
		{
			return i == 2 && (p[0] == "leaderboards" || p[0] == "datastore" || (p[0] == "matches" && p[1] == "reports") || (p[0] == "tournaments" && p[1] == "histories"))
				|| i == 1 && p.Length == 3 && ((p[0] == "matches" && p[2] == "reports") || (p[0] == "tournaments" && p[1] != "histories"));
		}

		static string S(JsonNode json, string name)
		{
			JsonNode value = json?[name];
			return value == null ? null : value.GetValueKind() == System.Text.Json.JsonValueKind.String ? value.GetValue<string>() : value.ToJsonString();
		}

		static int I(JsonNode json, string name)
		{
			JsonNode value = json?[name];
			return value == null ? 0 : value.GetValue<int>();
		}

		static User NewUser(string displayName)
		{
			User user = new User { UserId = NewId("u"), DisplayName = displayName, AccountSecret = Guid.NewGuid().ToString("N") };
			Users[user.UserId] = user;
			return user;
		}

		static User FindUser(int provider, string externalUserId)
		{
			return Users.Values.FirstOrDefault(u => u.Identities.Any(x => x.provider == provider && x.externalUserId == externalUserId));
		}

		static string NewSession(User user)
		{
			string token = Guid.NewGuid().ToString("N");
			Sessions[token] = user;
			return token;
		}

		static Reply LoginReply(User user)
		{
			return Ok(Row("userId", user.UserId, "displayName", user.DisplayName, "sessionToken", NewSession(user), "accountSecret", user.AccountSecret,
				"externalIdentities", user.Identities.ToArray()));
		}

		/// <summary>An identity already linked to another user refuses the whole link.</summary>
		static Reply Link(User user, JsonArray authentications)
		{
			foreach (JsonNode auth in authentications ?? new JsonArray())
			{
				User owner = FindUser(I(auth, "provider"), S(auth, "externalUserId"));
				if (owner != null && owner != user) return Error(SocialIdAlreadyLinked + I(auth, "provider"));
			}
			foreach (JsonNode auth in authentications ?? new JsonArray())
			{
				if (FindUser(I(auth, "provider"), S(auth, "externalUserId")) == null)
					user.Identities.Add(new Identity { provider = I(auth, "provider"), externalUserId = S(auth, "externalUserId"), displayName = user.DisplayName });
			}
			return null;
		}

		/// <summary>
		/// A session may reach only its own user's keys; a call without a session acts for the user
		/// in the path.
		/// </summary>
		static Reply Datastore(string method, string resource, string userId, User session, Dictionary<string, string> query, string body)
		{
			User user = Users.GetValueOrDefault(userId);
			if (user == null) return Error(AccountsUserDoesNotExists);
			if (session != null && session != user) return Error(DatastoreIllegalAccess);
			string[] keys = List(query, "keys");
			if (resource == "values")
				return Ok(Row("keyValues", keys.Where(user.Store.ContainsKey).Select(k => Row("key", k, "value", user.Store[k])).ToArray()));
			if (method == "GET")
				return Ok(Row("keys", user.Store.Keys.ToArray()));
			if (method == "DELETE")
			{
				foreach (string key in keys) user.Store.Remove(key);
				return Ok(Row());
			}
			JsonArray pairs = JsonNode.Parse(body) as JsonArray ?? new JsonArray();
			foreach (JsonNode pair in pairs)
			{
				string key = S(pair, "key");
				if (string.IsNullOrEmpty(key) || key.Length > 128) return Error(DatastoreInvalidKey);
				if ((S(pair, "value") ?? "").Length > 49152) return Error(DatastoreValueTooLong);
			}
			foreach (JsonNode pair in pairs) user.Store[S(pair, "key")] = S(pair, "value");
			return Ok(Row());
		}

		static void AddStats(string map, string userId, JsonObject report)
		{
			if (!Leaderboards.ContainsKey(map))
			{
				Leaderboards[map] = new Dictionary<string, Dictionary<string, float>>();
				s_leaderboardMeta[map] = new Dictionary<string, Dictionary<string, string>>();
			}
			Dictionary<string, float> stats = Leaderboards[map].GetValueOrDefault(userId) ?? new Dictionary<string, float>();
			foreach (KeyValuePair<string, JsonNode> stat in report["stats"] as JsonObject ?? new JsonObject())
				stats[stat.Key] = Math.Max(stat.Value.GetValue<float>(), stats.GetValueOrDefault(stat.Key, float.MinValue));
			Leaderboards[map][userId] = stats;
			s_leaderboardMeta[map][userId] = (report["meta"] as JsonObject ?? new JsonObject()).ToDictionary(m => m.Key, m => S(report["meta"], m.Key));
		}

		/// <summary>
		/// Entries ranked by the total of their stats, highest first, narrowed by the query's users
		/// and meta view, then paged by startRank and limit (0: all).
		/// </summary>
		static IEnumerable<Dictionary<string, object>> Entries(string map, Dictionary<string, Dictionary<string, float>> board, Dictionary<string, string> query)
		{
			if (board == null) return new Dictionary<string, object>[0];
			Dictionary<string, Dictionary<string, string>> meta = map == null ? null : s_leaderboardMeta.GetValueOrDefault(map);
			string[] userIds = List(query, "userIds");
			string[] metaKeys = List(query, "metaKeys");
			string viewName = query.GetValueOrDefault("viewName");
			int startRank, limit;
			int.TryParse(query.GetValueOrDefault("startRank"), out startRank);
			int.TryParse(query.GetValueOrDefault("limit"), out limit);
			IEnumerable<Dictionary<string, object>> ranked = board.OrderByDescending(e => e.Value.Values.Sum()).Select((e, i) => Row("userId", e.Key, "rank", i + 1, "stats", e.Value,
				"meta", (meta == null ? new Dictionary<string, string>() : meta[e.Key]).Where(m => metaKeys.Length == 0 || metaKeys.Contains(m.Key)).ToDictionary(m => m.Key, m => m.Value)))
				.Where(e => userIds.Length == 0 || userIds.Contains((string)e["userId"]))
				.Where(e => viewName == null || ((Dictionary<string, string>)e["meta"]).GetValueOrDefault(viewName) == query.GetValueOrDefault("viewValue"))
				.Skip(Math.Max(0, startRank - 1));
			return limit > 0 ? ranked.Take(limit) : ranked;
		}

		static Dictionary<string, object> TournamentRow(string id, Tournament t, string[] metaKeys)
		{
			return Row("tournamentId", id, "name", t.Name, "group", 0, "round", t.Round,
				"meta", t.Meta.Where(m => metaKeys == null || metaKeys.Length == 0 || metaKeys.Contains(m.Key)).ToDictionary(m => m.Key, m => m.Value));
		}
	}
}
