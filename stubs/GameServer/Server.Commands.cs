// Stand-in for the game's server: the PHP-style commands (form field "c") that OnlineManager and CarnageOnlineManager post.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public static partial class Server
	{
		public class Account
		{
			public string SocialID;
			public string PID;
			public string DateCreated;
			public int Token;
			public List<string> Aliases = new List<string>();
			public HashSet<string> Friends = new HashSet<string>();
			public string PlayerName = "";
			public int Level;
			public int CampaignLevel;
			public int Wins;
			public int Losses;
			public int PremiumCurrency;
			public int Loot;
			public int PvPCurrency;
			public string Inventory = "";
			public string Tutorials;
			// Best score by level, then by challenge track; stars (skulls) by level.
			public Dictionary<int, Dictionary<int, int>> Scores = new Dictionary<int, Dictionary<int, int>>();
			public Dictionary<int, int> Stars = new Dictionary<int, int>();
		}

		public class Company
		{
			public string GUID;
			public string Name;
			public string Description;
			public string Emblem;
			public int Type;
			public int ChallengesWon;
			public List<Member> Members = new List<Member>();
			public List<Dictionary<string, object>> Messages = new List<Dictionary<string, object>>();
			// Challenge score by period key ("d<day>" or "w<week>"), the challenge played, and
			// the periods whose win has been counted.
			public Dictionary<string, int> Stats = new Dictionary<string, int>();
			public Dictionary<string, string> Challenges = new Dictionary<string, string>();
			public HashSet<string> WinsCounted = new HashSet<string>();
		}

		/// <summary>Status: -1 recruit, 0 member, 1 sergeant, 2 captain.</summary>
		public class Member
		{
			public Account Account;
			public string Chapter;
			public int Status;
		}

		public class Challenge
		{
			public int ID;
			public int OtherID;
			public string Owner;
			public string Other;
			public string Date;
			public string CompletionDate = "";
			public string Status = "New";
			public bool IsCreator;
			public bool Claimed;
			public int LevelId;
			public int Level;
			public int Score;
		}

		/// <summary>One member's row of a fireteam mission; status 0 invited, 2 complete.</summary>
		public class FireteamRow
		{
			public string SocialID;
			public string MissionID;
			public string Chapter;
			public string CreatorID;
			public string Date;
			public int FMID;
			public int Goal;
			public int Status;
			public int Stats;
		}

		const int FireteamComplete = 2;

		/// <summary>Accounts by primary social ID.</summary>
		public static readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
		public static readonly List<Company> Companies = new List<Company>();
		public static readonly List<Challenge> Challenges = new List<Challenge>();
		public static readonly List<FireteamRow> Fireteams = new List<FireteamRow>();
		/// <summary>Purchases the store confirms, as "productId|purchaseToken"; any other is refused.</summary>
		public static readonly HashSet<string> Purchases = new HashSet<string>();
		/// <summary>Lowest client version the server accepts (none when null), and the current asset bundle number.</summary>
		public static int? MinClientVersion;
		public static string AssetBundleNumber = "0";

		static readonly Random s_random = new Random();

		static void ResetCommands()
		{
			Accounts.Clear();
			Companies.Clear();
			Challenges.Clear();
			Fireteams.Clear();
			Purchases.Clear();
			MinClientVersion = null;
			AssetBundleNumber = "0";
		}

		public static Account FindAccount(string socialID)
		{
			return Accounts.Values.FirstOrDefault(a => a.SocialID == socialID || a.Aliases.Contains(socialID));
		}

		static Reply Command(Dictionary<string, string> f)
		{
			string c = Str(f, "c");
			switch (c)
			{
			case "checkversion":
				Dictionary<string, object> version = Row("AssetBundleNumber", AssetBundleNumber);
				if (MinClientVersion != null)
				{
					version["AndroidGoogleClientVersion"] = MinClientVersion;
					version["AndroidEvalClientVersion"] = MinClientVersion;
				}
				return Ok(new object[] { version });
			case "checkids3":
				return Ok(CheckIds(Str(f, "l")));
			case "login":
				return Ok(Login(Str(f, "m")));
			case "_checkpurchase":
				return Ok(Row("result", Purchases.Contains(Str(f, "pi") + "|" + Str(f, "pt")) ? 1 : 0));
			}
			Account me = Accounts.Values.FirstOrDefault(a => a.Token != 0 && a.Token == Int(f, "uat"));
			if (me == null) return new Reply { Status = 403 };
			object result = CompanyCommand(c, f, me) ?? ChallengeCommand(c, f, me) ?? FireteamCommand(c, f, me) ?? ProgressCommand(c, f, me);
			return result == null ? new Reply { Status = 400 } : Ok(result);
		}

		static Reply Ok(object json)
		{
			return new Reply { Json = json };
		}

		static object Done = Row("result", 1);
		static object Refused = Row("result", 0);

		/// <summary>
		/// The accounts owning any of the IDs, oldest first, with one alias list per account.
		/// </summary>
		static Dictionary<string, object> CheckIds(string list)
		{
			List<Account> owners = list.Split(',').Select(FindAccount).Where(a => a != null).Distinct().OrderBy(a => a.DateCreated).ToList();
			Dictionary<string, object> result = Row("list", list, "accounts", owners.Select(a => Row("SocialID", a.SocialID, "DateCreated", a.DateCreated)).ToArray());
			foreach (Account a in owners) result[a.SocialID] = a.Aliases.Select(x => Row("Alias", x)).ToArray();
			return result;
		}

		/// <summary>Logs in the account of a social ID, creating it on first login.</summary>
		static Dictionary<string, object> Login(string socialID)
		{
			Account me = FindAccount(socialID);
			if (me == null)
			{
				me = new Account { SocialID = socialID, PID = (Accounts.Count + 1).ToString(), DateCreated = Now() };
				Accounts[socialID] = me;
			}
			me.Token = s_random.Next(1, int.MaxValue);
			return Row("token", me.Token, "user", new object[] { UserRow(me) }, "friends", FriendRows(me),
				"playerguilds", MemberRows(me, null), "scores", me.Scores.Select(s => Row("TrackID", s.Key,
					"challengeScores", s.Value.ToDictionary(t => t.Key.ToString(), t => (object)t.Value), "Stars", me.Stars.GetValueOrDefault(s.Key))).ToArray(),
				"tutorials", me.Tutorials, "date", Now());
		}

		static Dictionary<string, object> UserRow(Account a)
		{
			return Row("SocialID", a.SocialID, "PID", a.PID, "Shard", "1", "PlayerName", a.PlayerName, "Level", a.Level,
				"CampaignLevel", a.CampaignLevel, "Wins", a.Wins, "Losses", a.Losses, "DateCreated", a.DateCreated);
		}

		static object[] FriendRows(Account me)
		{
			return me.Friends.Select(FindAccount).Where(a => a != null && a != me).Distinct().Select(UserRow).ToArray();
		}

		static object[] MemberRows(Account me, string chapter)
		{
			return Companies.SelectMany(g => g.Members.Where(m => m.Account == me && (chapter == null || m.Chapter == chapter))
				.Select(m => Row("GUID", g.GUID, "Status", m.Status, "ChapterName", m.Chapter))).ToArray();
		}

		static object CompanyCommand(string c, Dictionary<string, string> f, Account me)
		{
			Company g = Companies.FirstOrDefault(x => x.GUID == Str(f, "g"));
			Member mine = g == null ? null : g.Members.FirstOrDefault(m => m.Account == me);
			Member other = g == null ? null : g.Members.FirstOrDefault(m => m.Account.SocialID == Str(f, "f"));
			int myStatus = mine == null ? -2 : mine.Status;
			switch (c)
			{
			case "createguild":
				if (MemberRows(me, Str(f, "ch")).Length > 0) return Refused;
				g = new Company { GUID = NewId("g"), Name = Str(f, "n"), Description = Str(f, "d"), Emblem = Str(f, "e"), Type = Int(f, "t") };
				g.Members.Add(new Member { Account = me, Chapter = Str(f, "ch"), Status = 2 });
				Companies.Add(g);
				return Row("result", 1, "guid", g.GUID);
			case "removeguild":
				if (myStatus < 2) return Refused;
				Companies.Remove(g);
				return Done;
			case "lockguild":
				if (myStatus < 1) return Refused;
				g.Type = Int(f, "t");
				return Done;
			case "joinrequest":
				if (g == null || mine != null || g.Type != 0 || MemberRows(me, Str(f, "ch")).Length > 0) return Refused;
				g.Members.Add(new Member { Account = me, Chapter = Str(f, "ch"), Status = -1 });
				return Done;
			case "acceptmember":
				if (myStatus < 1 || other == null || other.Status != -1) return Refused;
				other.Status = 0;
				return Done;
			case "rejectmember":
				if (myStatus < 1 || other == null || other.Status != -1) return Refused;
				g.Members.Remove(other);
				return Done;
			case "leaveguild":
				if (other == null || (other != mine && myStatus <= other.Status)) return Refused;
				g.Members.Remove(other);
				if (!g.Members.Any(m => m.Status >= 0)) Companies.Remove(g);
				return Done;
			case "setmemberstatus":
				int status = Int(f, "st");
				if (myStatus < 2 || other == null || other == mine || status < 0 || status > 2) return Refused;
				other.Status = status;
				return Done;
			case "getguilds":
				object[] playerGuilds = MemberRows(me, Str(f, "ch"));
				return Row("playerguilds", playerGuilds.Length == 0 ? null : playerGuilds, "guilds", Companies.Select(x => CompanyRow(x, me)).ToArray());
			case "getmembers":
				if (g == null) return Row("members", null);
				return Row("members", g.Members.Select(m => Row("SocialID", m.Account.SocialID, "PID", m.Account.PID, "PlayerName", m.Account.PlayerName, "Level", m.Account.Level)).ToArray(),
					"memberstatus", g.Members.Select(m => Row("SocialID", m.Account.SocialID, "Status", m.Status)).ToArray());
			case "postmessage":
				if (myStatus < 0) return Refused;
				g.Messages.Add(Row("SocialID", me.SocialID, "PlayerName", me.PlayerName, "Message", Str(f, "msg"), "Date", Now()));
				return Done;
			case "getmessages":
				if (myStatus < 0) return Refused;
				return Row("messages", g.Messages.ToArray());
			case "updatechallenge":
				if (myStatus < 0) return Refused;
				g.Stats[Str(f, "k")] = g.Stats.GetValueOrDefault(Str(f, "k")) + Int(f, "r");
				g.Challenges[Str(f, "k")] = Str(f, "cn");
				return ChallengePlace(Str(f, "k"), me);
			case "getchallengeplace":
				// a company gone has no place: left unanswered, the request is refused (400)
				return g == null ? null : ChallengePlace(Str(f, "k"), me);
			case "getchallengewinner":
				return ChallengeWinner(g, Str(f, "k"));
			}
			return null;
		}

		/// <summary>ChapterName is the chapter the asking player belongs to the company with, if any.</summary>
		static Dictionary<string, object> CompanyRow(Company g, Account me)
		{
			Member mine = g.Members.FirstOrDefault(m => m.Account == me);
			return Row("GUID", g.GUID, "Name", g.Name, "Description", g.Description, "Emblem", g.Emblem, "Type", g.Type,
				"Members", g.Members.Count(m => m.Status >= 0), "ChallengesWon", g.ChallengesWon, "Level", g.ChallengesWon,
				"ChapterName", mine == null ? "" : mine.Chapter);
		}

		static Dictionary<string, object> ChallengePlace(string period, Account me)
		{
			return Row("guilds", Companies.Select(x => CompanyRow(x, me)).ToArray(),
				"guildStats", Companies.Where(x => x.Stats.ContainsKey(period)).Select(x => Row("GUID", x.GUID, "Stats", x.Stats[period])).ToArray());
		}

		/// <summary>
		/// place is the company's zero-based rank in the period, -1 when no company played it; the
		/// first place's win is counted once.
		/// </summary>
		static Dictionary<string, object> ChallengeWinner(Company g, string period)
		{
			List<Company> ranking = Companies.Where(x => x.Stats.ContainsKey(period)).OrderByDescending(x => x.Stats[period]).ToList();
			int place = ranking.Count == 0 ? -1 : (g != null && ranking.Contains(g) ? ranking.IndexOf(g) : ranking.Count);
			if (place == 0 && g.WinsCounted.Add(period)) g.ChallengesWon++;
			return Row("win", place == 0 ? 1 : 0, "place", place, "challenge", g != null ? g.Challenges.GetValueOrDefault(period, "") : "");
		}

		static object ChallengeCommand(string c, Dictionary<string, string> f, Account me)
		{
			Challenge mine = Challenges.FirstOrDefault(x => x.Owner == me.SocialID && x.ID == Int(f, "id"));
			Challenge theirs = mine == null ? null : Challenges.FirstOrDefault(x => x.ID == mine.OtherID);
			switch (c)
			{
			case "getchallenges":
				return Challenges.Where(x => x.Owner == me.SocialID).Select(x => Row("OtherSocialID", x.Other, "ChallengeID", x.ID, "OtherChallengeID", x.OtherID,
					"ChallengeDate", x.Date, "Status", x.Status, "CompletionDate", x.CompletionDate, "IsCreator", x.IsCreator ? 1 : 0,
					"Claimed", x.Claimed ? 1 : 0, "LevelId", x.LevelId, "Level", x.Level)).ToArray();
			case "acceptchallenge":
			case "rejectchallenge":
				if (mine == null || mine.IsCreator || mine.Status != "New") return Refused;
				mine.Status = theirs.Status = c == "acceptchallenge" ? "Accepted" : "Rejected";
				return Done;
			case "withdrawchallenge":
				if (mine == null || !mine.IsCreator || mine.Status != "New") return Refused;
				Challenges.Remove(mine);
				Challenges.Remove(theirs);
				return Done;
			case "claimrewards":
				foreach (Challenge won in Challenges.Where(x => x.Owner == me.SocialID && x.Status == "Won" && List(f, "ids").Contains(x.ID.ToString())))
					won.Claimed = true;
				return Done;
			case "getleaderboard":
				return me.Friends.Select(FindAccount).Where(a => a != null && a != me).Distinct()
					.Where(a => a.Scores.ContainsKey(Int(f, "l")) && a.Scores[Int(f, "l")].ContainsKey(Int(f, "t")))
					.Select(a => Row("SocialID", a.SocialID, "Score", a.Scores[Int(f, "l")][Int(f, "t")])).ToArray();
			case "reportscore":
				ReportScore(me, Int(f, "l"), Int(f, "t"), Int(f, "sc"), Int(f, "sk"), Int(f, "lv"), List(f, "ch"));
				return Done;
			}
			return null;
		}

		/// <summary>
		/// Keeps the best score and stars, decides the accepted challenges on the level against
		/// their creators' scores, and challenges the named friends with this score.
		/// </summary>
		static void ReportScore(Account me, int level, int track, int score, int stars, int playerLevel, string[] challengers)
		{
			Dictionary<int, int> tracks;
			if (!me.Scores.TryGetValue(level, out tracks)) me.Scores[level] = tracks = new Dictionary<int, int>();
			tracks[track] = Math.Max(score, tracks.GetValueOrDefault(track, int.MinValue));
			me.Stars[level] = Math.Max(stars, me.Stars.GetValueOrDefault(level));

			foreach (Challenge mine in Challenges.Where(x => x.Owner == me.SocialID && !x.IsCreator && x.Status == "Accepted" && x.LevelId == level).ToList())
			{
				Challenge theirs = Challenges.First(x => x.ID == mine.OtherID);
				Account creator = FindAccount(theirs.Owner);
				mine.Score = score;
				mine.Status = score > theirs.Score ? "Won" : score < theirs.Score ? "Lost" : "Drew";
				theirs.Status = score > theirs.Score ? "Lost" : score < theirs.Score ? "Won" : "Drew";
				mine.CompletionDate = theirs.CompletionDate = Now();
				if (score != theirs.Score)
				{
					Account winner = score > theirs.Score ? me : creator;
					Account loser = winner == me ? creator : me;
					if (winner != null) winner.Wins++;
					if (loser != null) loser.Losses++;
				}
			}

			foreach (string id in challengers)
			{
				Account friend = FindAccount(id);
				if (friend == null || friend == me || !me.Friends.Contains(id)) continue;
				if (Challenges.Any(x => x.Owner == me.SocialID && x.Other == friend.SocialID && x.LevelId == level && (x.Status == "New" || x.Status == "Accepted"))) continue;
				Challenge made = new Challenge { ID = ++s_nextId, Owner = me.SocialID, Other = friend.SocialID, Date = Now(), IsCreator = true, LevelId = level, Level = playerLevel, Score = score };
				Challenge received = new Challenge { ID = ++s_nextId, Owner = friend.SocialID, Other = me.SocialID, Date = made.Date, LevelId = level, Level = playerLevel };
				made.OtherID = received.ID;
				received.OtherID = made.ID;
				Challenges.Add(made);
				Challenges.Add(received);
			}
		}

		static object FireteamCommand(string c, Dictionary<string, string> f, Account me)
		{
			List<FireteamRow> mission = Fireteams.Where(x => x.MissionID == Str(f, "fm") && x.CreatorID == Str(f, "cr")).ToList();
			switch (c)
			{
			case "createfireteammission":
				if (Fireteams.Any(x => x.MissionID == Str(f, "fm") && x.CreatorID == me.SocialID)) return Refused;
				int fmid = ++s_nextId;
				foreach (string id in new[] { me.SocialID }.Concat(List(f, "f").Where(x => x != me.SocialID).Distinct()))
					Fireteams.Add(new FireteamRow { SocialID = id, MissionID = Str(f, "fm"), Chapter = Str(f, "ch"), CreatorID = me.SocialID, Date = Now(), FMID = fmid, Goal = Int(f, "gl") });
				return Done;
			case "getfireteammissions":
				return Row("fireteammissions", Fireteams.Where(x => x.SocialID == me.SocialID && x.Chapter == Str(f, "ch")).Select(FireteamRowJson).ToArray());
			case "getfireteaminvites":
				return Row("fireteammissions", mission.Select(FireteamRowJson).ToArray());
			case "getfireteamstatus":
				return mission.Select(x => Row("SocialID", x.SocialID, "Status", x.Status)).ToArray();
			case "updatefireteammission":
				FireteamRow mine = mission.FirstOrDefault(x => x.SocialID == me.SocialID);
				if (mine == null) return Refused;
				mine.Stats = Math.Max(mine.Stats, Int(f, "st"));
				mine.Status = Math.Max(mine.Status, FireteamComplete);
				return Done;
			}
			return null;
		}

		/// <summary>Stats is the whole fireteam's total for the mission.</summary>
		static Dictionary<string, object> FireteamRowJson(FireteamRow x)
		{
			int total = Fireteams.Where(y => y.MissionID == x.MissionID && y.CreatorID == x.CreatorID).Sum(y => y.Stats);
			return Row("SocialID", x.SocialID, "FireteamMissionID", x.MissionID, "ChapterName", x.Chapter, "Stats", total, "Date", x.Date,
				"FMID", x.FMID, "CreatorID", x.CreatorID, "Goal", x.Goal, "Status", x.Status);
		}

		static object ProgressCommand(string c, Dictionary<string, string> f, Account me)
		{
			switch (c)
			{
			case "linkaccount":
				Account owner = FindAccount(Str(f, "nid"));
				if (owner != null || Str(f, "nid") == "") return Refused;
				me.Aliases.Add(Str(f, "nid"));
				return Done;
			case "addfriends":
			case "hidefriends":
				foreach (string id in List(f, "f"))
				{
					Account friend = FindAccount(id);
					if (c == "addfriends") me.Friends.Add(id);
					else me.Friends.Remove(id);
					if (friend != null && c == "addfriends") friend.Friends.Add(me.SocialID);
					else if (friend != null) friend.Friends.Remove(me.SocialID);
				}
				return Done;
			case "getfriends":
				return Row("friends", FriendRows(me));
			case "saveinventory":
				me.Inventory = Str(f, "inv");
				return Done;
			case "getinventory":
				Account player = FindAccount(Str(f, "f"));
				return Row("Inventory", player == me ? me.Inventory : "");
			case "savetutorials":
				me.Tutorials = Str(f, "tut");
				return Done;
			case "spend":
				me.PremiumCurrency = Int(f, "pc");
				me.Loot = Int(f, "lc");
				me.PvPCurrency = Int(f, "vc");
				return Done;
			case "setlevel":
				me.Level = Int(f, "lv");
				return Done;
			case "setcampaignlevel":
				me.CampaignLevel = Int(f, "cl");
				return Done;
			case "setname":
				me.PlayerName = Str(f, "n");
				return Done;
			}
			return null;
		}
	}
}
