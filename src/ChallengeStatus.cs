/// <summary>
/// Challenge states by what the leaderboard does with them: an active challenge is one still
/// waiting for its answer, so it can be accepted, rejected or withdrawn.
/// </summary>
public static class ChallengeStatus
{
	public const ChallengeData.ChallengeState Active = ChallengeData.ChallengeState.NewChallengeWaiting;
}
