/*
 * Creates matches, posts a user's outcome for a match, and reads a stored report back by its id.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

using online.client.bootstrap;
using online.common.services.matches;

namespace online.client.services.matches
{
	public class MatchesClient : ServiceClient, IMatchesClient
	{
		public MatchesClient(IHttpProvider http, string baseUrl, NameValueCollection clientHeaders)
			: base(http, baseUrl, clientHeaders)
		{
		}

		public IServiceRequest<CreateMatchResponse> CreateMatch(string sessionToken, string userId, string map, string matchType, int maxPlayers)
		{
			return Post<CreateMatchResponse>("matches", sessionToken, new { userId, map, matchType, maxPlayers });
		}

		public IServiceRequest ReportMatchOutcome(string sessionToken, string userId, string matchId, MatchOutcome outcome, Dictionary<string, float> myStats, Dictionary<string, string> meta = null)
		{
			// myStats goes out under the key stats, and a null meta is sent as JSON null. The
			// match id is URL-encoded into the path.
			return Post<object>("matches/" + Escape(matchId) + "/reports", sessionToken, new { userId, outcome, stats = myStats, meta });
		}

		public IServiceRequest<MatchReportResponse> GetReport(string reportId)
		{
			// The cast picks the session-token overload of Get. A bare null would also match the
			// Authenticator overload and would not compile.
			return Get<MatchReportResponse>("matches/reports/" + Escape(reportId), (string)null);
		}
	}
}
