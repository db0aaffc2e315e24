/*
 * Holds one challenge record read from a deserialized JSON object, with the JSON key names as
 * constants, and writes the JSON object that carries a challenge's level ID.
 */
using System;
using System.Text;
using System.Collections.Generic;
using JsonFx.Json;

public class ChallengeData {
	public const string OTHER_SOCIAL_ID = "OtherSocialID";
	public const string CHALLENGE_ID = "ChallengeID";
	public const string OTHER_CHALLENGE_ID = "OtherChallengeID";
	public const string CHALLENGE_DATE = "ChallengeDate";
	public const string STATUS = "Status";
	public const string ATTEMPT_DATE = "CompletionDate";
	public const string MADE_BY_ME = "IsCreator";
	public const string CLAIMED = "Claimed";
    public const string CHALLENGE_LEVEL_ID = "LevelId";
    public const string CHALLENGE_LEVEL = "Level";

	/// <summary>
	/// Available shares the value of NewChallengeWaiting, so the two states compare equal.
	/// </summary>
	public enum ChallengeState {
		NewChallengeWaiting,
		Accepted,
		YouWon,
		YouDrew,
		YouLost,
		YouRejected,
		// A challenge waiting to be accepted is available to play.
		Available = NewChallengeWaiting
	}

	/// <summary>
	/// Status groups: a challenge still in progress has not been accepted yet.
	/// </summary>
	public static class StatusType {
		public const ChallengeState INPROGRESS = ChallengeState.NewChallengeWaiting;
	}
	
	public readonly string otherSocialID;
	public readonly int challengeID;
	public readonly int otherChallengeID;
	public readonly string challengeDate;
	public readonly ChallengeState status;
	public readonly string completionDate;
	public readonly bool madeByMe;
	public readonly bool claimed;	
	public readonly int challengeLevelID;	
	public readonly int challengeLevel;

	/// <summary>
	/// Maps status strings such as "Won" to states; lookups are case-sensitive.
	/// </summary>
	public static readonly Dictionary<string,ChallengeState> CHALLENGE_STATES;
    static ChallengeData()
    {
        CHALLENGE_STATES = new Dictionary<string, ChallengeState>();
		CHALLENGE_STATES = new Dictionary<string, ChallengeState>();
		CHALLENGE_STATES.Add("New",ChallengeState.NewChallengeWaiting);
        CHALLENGE_STATES.Add("Accepted",ChallengeState.Accepted);
        CHALLENGE_STATES.Add("Won",ChallengeState.YouWon);
        CHALLENGE_STATES.Add("Drew",ChallengeState.YouDrew);
        CHALLENGE_STATES.Add("Lost",ChallengeState.YouLost);
        CHALLENGE_STATES.Add("Rejected",ChallengeState.YouRejected);	
    }


	/// <summary>
	/// Expects a Dictionary&lt;string, object&gt; holding every key constant above; a missing key
	/// or an unlisted status string makes the Dictionary indexer throw KeyNotFoundException.
	/// </summary>
	public ChallengeData(object rawData) {
		Dictionary<string, object> data = rawData as Dictionary<string, object>;

		otherSocialID = Convert.ToString(data[OTHER_SOCIAL_ID]);		
		challengeID = Convert.ToInt32(data[CHALLENGE_ID]);
		otherChallengeID = Convert.ToInt32(data[OTHER_CHALLENGE_ID]);
		challengeDate =  Convert.ToString(data[CHALLENGE_DATE]);
		status = CHALLENGE_STATES[Convert.ToString(data[STATUS])];
		completionDate = Convert.ToString(data[ATTEMPT_DATE]);
		// Only values that convert to 1, such as 1 or "1", give true; 0 and 2 both give false.
		madeByMe = Convert.ToInt32(data[MADE_BY_ME]) == 1;
		claimed = Convert.ToInt32(data[CLAIMED]) == 1;
		challengeLevelID = Convert.ToInt32(data[CHALLENGE_LEVEL_ID]);		
		challengeLevel = Convert.ToInt32(data[CHALLENGE_LEVEL]);
	}
	
	public static string SerializeChallengeDetails(int challengeLevelID)
	{
		// Builds an object with the single member LevelId; for ID 12 the writer emits that object
		// holding LevelId 12.
		var Object = new Dictionary<string, object> {
			{ CHALLENGE_LEVEL_ID, challengeLevelID },
		};
        JsonWriterSettings jws = new JsonWriterSettings();
        var builder = new StringBuilder();
 		JsonWriter jw = new JsonWriter(builder, jws);
 		jw.Write(Object);
 		
 		return builder.ToString();
	}
}
