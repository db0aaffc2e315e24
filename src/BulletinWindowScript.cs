/*
 * Shows the daily and weekly company-challenge bulletins: objective text, a countdown, company and
 * leader scores, stacked progress bars and the company's place with an ordinal suffix. Start fills
 * in the static text and chooses between the progress detail and the offline message, based on the
 * server connection and whether the player has a guild id. Update switches to the detail view once
 * both conditions hold, refreshes the countdown every frame while the detail is visible, and
 * redraws scores only when GuildManager's updateBulletinFlag is set, clearing it afterwards.
 * BulletinContext lets both periods share one layout and one drawing routine.
 */
using System;
using TalviNia;
using Rules;
using UnityEngine;

public class BulletinWindowScript : MonoBehaviour
{
	/// <summary>
	/// Holds the widgets for one challenge period; being serializable, it is filled in the
	/// inspector, and the daily and weekly bulletins each own one.
	/// </summary>
	[Serializable]
	public class BulletinContext
	{
		public UILabel objectiveDateLabel;

		public UILabel objectiveLabel;

		public UILabel companyScoreLabel;

		public UILabel leaderScoreLabel;

		public UILabel lastPlaceLabel0;

		public UILabel lastPlaceLabel1;

		public UISprite playerContributeBar;

		public UISprite companyScoreBar;

		public UILabel placedPointerLabel;

		public UILabel placedSubLabel;
	}

	public UILabel offlineTextField1;

	public UILabel offlineTextField2;

	public UILabel offlineTextField3;

	public BulletinContext dailyBulletinContext;

	public BulletinContext weeklyBulletinContext;

	public GameObject challengeProgressDetail;

	public GameObject offlineMessage;

	public UISprite guildSymbolSprite;

	private bool m_requestChallengeRankUpdate;

	private bool m_waitingForChallengeRankUpdate;

	public void Start()
	{
		offlineTextField1.text = LocManager.Instance.GetLocString("guild_comingSoon1_id").ToUpper();
		offlineTextField2.text = LocManager.Instance.GetLocString("guild_comingSoon2_id");
		offlineTextField3.text = string.Empty;
		bool flag = Singleton<OnlineManager>.Instance.ServerConnected();
		// The detail is shown only when connected and in a guild, and the offline message below is
		// its exact complement.
		challengeProgressDetail.SetActive(flag && !string.IsNullOrEmpty(IPlayerData.guildGuid));
		if (offlineMessage != null)
		{
			offlineMessage.SetActive(!flag || string.IsNullOrEmpty(IPlayerData.guildGuid));
		}
		// The objective labels are optional; if there is no challenge, the label keeps whatever
		// text it already had.
		if (dailyBulletinContext.objectiveLabel != null)
		{
			CompanyChallengeManager.CompanyChallenge dailyChallenge = Singleton<CompanyChallengeManager>.Instance.GetDailyChallenge();
			if (dailyChallenge != null)
			{
				string locString = LocManager.Instance.GetLocString(dailyChallenge.locDescription.id);
				dailyBulletinContext.objectiveLabel.text = locString;
			}
		}
		if (weeklyBulletinContext.objectiveLabel != null)
		{
			CompanyChallengeManager.CompanyChallenge weeklyChallenge = Singleton<CompanyChallengeManager>.Instance.GetWeeklyChallenge();
			if (weeklyChallenge != null)
			{
				string locString2 = LocManager.Instance.GetLocString(weeklyChallenge.locDescription.id);
				weeklyBulletinContext.objectiveLabel.text = locString2;
			}
		}
		if (guildSymbolSprite != null)
		{
			// Required: false allows no match, in which case the sprite keeps its current name.
			Rules.Object byID = RulesManager.Instance().GetByID<Rules.Object>(IPlayerData.guildSymbolID, Required: false);
			if (byID != null)
			{
				guildSymbolSprite.spriteName = byID.icon;
			}
		}
		if (challengeProgressDetail.activeInHierarchy)
		{
			SetTime();
		}
		// This runs on every Start, whether or not the detail is visible.
		CompanyChallengeManager.UpdateChallenges();
	}

	/// <summary>
	/// Both labels come from the same remaining time: whole days are split off, and the remainder
	/// is shown as hh:mm:ss. For 2 days, 3 h, 4 min and 5 s, the daily label reads "03:04:05" and
	/// the weekly label reads "2 : 03:04:05".
	/// </summary>
	private void SetTime()
	{
		TimeSpan timeRemaining = Singleton<CompanyChallengeManager>.Instance.GetTimeRemaining();
		int days = timeRemaining.Days;
		TimeSpan value = TimeSpan.FromDays(days);
		TimeSpan timeSpan = timeRemaining - value;
		string text = $"{timeSpan.Hours:D2}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";
		dailyBulletinContext.objectiveDateLabel.text = text;
		weeklyBulletinContext.objectiveDateLabel.text = days + " : " + text;
	}

	private void SetScore()
	{
		// Contributions are zeroed here, before the bars are computed, so on this scene the
		// contribute bar always equals the company bar.
		if (Singleton<GameManager>.Instance.SessionData.currentSceneName == "guild_screen")
		{
			dailyBulletinContext.companyScoreLabel.text = Convert.ToString(Singleton<GuildManager>.Instance.myDailyCompanyScore);
			dailyBulletinContext.leaderScoreLabel.text = Convert.ToString(Singleton<GuildManager>.Instance.dailyLeaderScore);
			weeklyBulletinContext.companyScoreLabel.text = Convert.ToString(Singleton<GuildManager>.Instance.myWeeklyCompanyScore);
			weeklyBulletinContext.leaderScoreLabel.text = Convert.ToString(Singleton<GuildManager>.Instance.weeklyLeaderScore);
			Singleton<GuildManager>.Instance.myDailyContribution = 0;
			Singleton<GuildManager>.Instance.myWeeklyContribution = 0;
		}
		// numberOfGuilds is a string; when it isn't "10", both last-place label pairs show it and
		// "0".
		if (Singleton<GuildManager>.Instance.numberOfGuilds != "10")
		{
			dailyBulletinContext.lastPlaceLabel0.text = Singleton<GuildManager>.Instance.numberOfGuilds;
			dailyBulletinContext.lastPlaceLabel1.text = "0";
			weeklyBulletinContext.lastPlaceLabel0.text = Singleton<GuildManager>.Instance.numberOfGuilds;
			weeklyBulletinContext.lastPlaceLabel1.text = "0";
		}
		int dailyLeaderScore = Singleton<GuildManager>.Instance.dailyLeaderScore;
		float num = 0f;
		float num2 = 0f;
		// Fills are shares of the leader's score, left at 0 when the leader score is 0 or less,
		// which avoids dividing by zero. The contribute bar stacks on the company bar: company
		// 300, contribution 60 and leader 600 give 0.5 and 0.6. Nothing is clamped, so a company
		// ahead of the leader gets a fill above 1.
		if (dailyLeaderScore > 0)
		{
			num = (float)Singleton<GuildManager>.Instance.myDailyCompanyScore / (float)dailyLeaderScore;
			num2 = (float)Singleton<GuildManager>.Instance.myDailyContribution / (float)dailyLeaderScore;
		}
		dailyBulletinContext.companyScoreBar.fillAmount = num;
		dailyBulletinContext.playerContributeBar.fillAmount = num + num2;
		int weeklyLeaderScore = Singleton<GuildManager>.Instance.weeklyLeaderScore;
		float num3 = 0f;
		float num4 = 0f;
		if (weeklyLeaderScore > 0)
		{
			num3 = (float)Singleton<GuildManager>.Instance.myWeeklyCompanyScore / (float)weeklyLeaderScore;
			num4 = (float)Singleton<GuildManager>.Instance.myWeeklyContribution / (float)weeklyLeaderScore;
		}
		weeklyBulletinContext.companyScoreBar.fillAmount = num3;
		weeklyBulletinContext.playerContributeBar.fillAmount = num3 + num4;
		dailyBulletinContext.placedPointerLabel.text = Convert.ToString(Singleton<GuildManager>.Instance.dailyPlace);
		string text = string.Empty;
		// The last digit picks st, nd or rd, but a tens digit of 1 forces "th". So 22 gives "nd",
		// 12 gives "th" and 113 gives "th"; a negative place leaves a negative remainder and also
		// gets "th".
		int num5 = Singleton<GuildManager>.Instance.dailyPlace % 10;
		if (Singleton<GuildManager>.Instance.dailyPlace % 100 / 10 == 1)
		{
			num5 = 0;
		}
		switch (num5)
		{
		case 1:
			text += "st";
			break;
		case 2:
			text += "nd";
			break;
		case 3:
			text += "rd";
			break;
		default:
			text += "th";
			break;
		}
		dailyBulletinContext.placedSubLabel.text = text;
		weeklyBulletinContext.placedPointerLabel.text = Convert.ToString(Singleton<GuildManager>.Instance.weeklyPlace);
		text = string.Empty;
		// Uses the same suffix rule as the daily place above.
		num5 = Singleton<GuildManager>.Instance.weeklyPlace % 10;
		if (Singleton<GuildManager>.Instance.weeklyPlace % 100 / 10 == 1)
		{
			num5 = 0;
		}
		switch (num5)
		{
		case 1:
			text += "st";
			break;
		case 2:
			text += "nd";
			break;
		case 3:
			text += "rd";
			break;
		default:
			text += "th";
			break;
		}
		weeklyBulletinContext.placedSubLabel.text = text;
	}

	public void OnDestroy()
	{
	}

	public void Update()
	{
		// This branch only switches the detail on, never off, and asks for a challenge update once
		// at that moment.
		if (!challengeProgressDetail.activeInHierarchy && Singleton<OnlineManager>.Instance.ServerConnected() && !string.IsNullOrEmpty(IPlayerData.guildGuid))
		{
			challengeProgressDetail.SetActive(value: true);
			if (offlineMessage != null)
			{
				offlineMessage.SetActive(value: false);
			}
			CompanyChallengeManager.UpdateChallenges();
		}
		if (challengeProgressDetail.activeInHierarchy)
		{
			SetTime();
			// The flag is consumed here, so each time it is set the scores are redrawn once.
			if (Singleton<GuildManager>.Instance.updateBulletinFlag)
			{
				SetScore();
				Singleton<GuildManager>.Instance.updateBulletinFlag = false;
			}
		}
	}
}
