using System;
using System.Linq;
using GameServer;
using Rules;
using UnityEngine;
using Xunit;

namespace Carnage.Tests
{
	/// <summary>
	/// The mission level as the host runs it: keys as the player presses them, enemies from the
	/// level's spawn markers, rules events fired by the game's own classes.
	/// </summary>
	[Collection("Engine")]
	public class CombatTests
	{
		// Boots, enters the first mission level with a boost of each kind in stock, and plays until
		// the player has reached x.
		static void PlayTo(Action<GameStart, GameObject> play)
		{
			string server = Server.Start(0);
			try
			{
				using (GameStart game = new GameStart(server))
				{
					Assert.True(game.RunUntil(() => Application.loadedLevelName == "LandingScreen"));
					GameManager.Instance.SessionData.sceneDefinitionName = "tutorialLevel01";
					GameManager.Instance.SessionData.characterData["host"] = "marineTutorial";
					foreach (string boost in new[] { "g", "r", "hp" })
					{
						GameManager.Instance.SavedData.PersistentPlayerData.boosts[boost] = 1;
					}
					Application.LoadLevel("1. prototype_level");
					Assert.True(game.RunUntil(() => LevelManager.Exists && LevelManager.Instance.MainPlayer != null, 15));
					play(game, LevelManager.Instance.MainPlayer);
				}
			}
			finally
			{
				Server.Stop();
			}
		}

		static void RunTo(GameStart game, GameObject player, float x)
		{
			Assert.True(game.RunUntil(() => player.transform.position.x >= x, 20));
		}

		// The enemy once its marker has woken it.
		static CombatData Enemy(GameStart game, string name)
		{
			Assert.True(game.RunUntil(() => GameObject.Find(name) != null, 5));
			return GameObject.Find(name).GetComponent<CombatData>();
		}

		// Job 24: a battle's participant (set before the level loads) has its unit spawned at its team's
		// marker; an ork appears as the player nears its marker, finds the player and strikes; its attack
		// then starts over; the ambush further on sends its wave of orks, awake as the marker's, once the player enters it.
		[Fact]
		public void EnemiesAppearFindThePlayerAndStrike()
		{
			BattleManager.participants.Add(new PlayerBattleData { allegiance = 2, loadout = { new SpawnBattleData("orkShoota", 1) } });
			try
			{
				PlayTo((game, player) =>
				{
					CombatData shoota = Enemy(game, "orkShoota");
					Assert.Equal(30f, shoota.transform.position.x, 1);
					Assert.True(shoota.rulesMixin.HasStatusWithTag("active"));

					Assert.Null(GameObject.Find("orkBoy"));
					CombatData ork = Enemy(game, "orkBoy");
					Assert.Equal("Team2", ork.tag);

					CombatData marine = player.GetComponent<CombatData>();
					Assert.True(game.RunUntil(() => marine.m_healthPoints < marine.MaxHitpoints, 5));
					Assert.True(marine.IsAlive);
					Assert.True(ork.rulesMixin.HasStatusWithTag("ai"));

					RunTo(game, player, 99f);
					Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<CombatData>().Count(c => c.name == "orkBoy" && c.transform.position.x > 100f && c.rulesMixin.HasStatusWithTag("ai")) == 2, 5));
				});
			}
			finally
			{
				BattleManager.participants.Clear();
			}
		}

		// Job 23: melee kills the ork for exp and a kill, its blows make a combo streak (job 27: it shows) and the
		// marine runs on; a bolt round flies and wounds the shoota, who walks on; the block key held takes its
		// shot; the melee key held charges the blow that kills it.
		[Fact]
		public void MeleeRangedBlockAndChargedBlow()
		{
			PlayTo((game, player) =>
			{
				CombatData marine = player.GetComponent<CombatData>();
				RunTo(game, player, 21f);
				CombatData ork = Enemy(game, "orkBoy");
				// four hits in a row already
				marine.ComboStreakValue = 4;
				Assert.True(game.RunUntil(() =>
				{
					game.Host.Run("key Q");
					game.Host.Run("frames 2");
					return !ork.IsAlive;
				}, 5));
				Assert.Equal(1, marine.kills);
				// an ork of the mission's level 6 is worth 50 + 50 * 0.1 * 6
				Assert.Equal(80f, marine.m_exp);
				Assert.Contains("1", game.Host.Labels());
				Assert.True(game.RunUntil(() => game.Host.Labels().Contains("Rampage!"), 1));
				float ran = player.transform.position.x;
				game.Host.Run("frames 10");
				Assert.True(player.transform.position.x > ran + 1f);

				RunTo(game, player, 40f);
				CombatData shoota = Enemy(game, "orkShoota");
				game.Host.Run("key W");
				Assert.NotNull(GameObject.Find("boltRound"));
				Assert.True(marine.weaponHeat > 0f);
				Assert.True(game.RunUntil(() => shoota.m_healthPoints < shoota.MaxHitpoints, 10));
				// job 24: the shoota advances on the player
				float x = shoota.transform.position.x;
				game.Host.Run("frames 10");
				Assert.True(shoota.transform.position.x < x - 0.2f);

				// past it and turned back to face it, the marine takes its shot on his block
				RunTo(game, player, 78f);
				game.Host.Run("key A");
				float health = marine.m_healthPoints;
				game.Host.Run("hold S 3");
				Assert.True(marine.damageBlocked > 0f);
				Assert.Equal(health, marine.m_healthPoints);

				// turned on it again, the melee key held with the secondary resource bought: the charged blow kills it
				Assert.True(game.RunUntil(() => player.transform.position.x <= 42f, 5));
				game.Host.Run("key D");
				game.Host.Run("send GameplayScreen PurchaseSecondaryResource");
				game.Host.Run("hold Q 1.7");
				Assert.False(shoota.IsAlive);
				Assert.Equal(2, marine.kills);
			});
		}

		// Job 26: rage (its own key) and grenade spend a boost each; the grenade's blast kills for the
		// thrower; a health pack is refused at full health, and one picked up heals the wounded marine.
		[Fact]
		public void BoostsRageGrenadeAndHealthPack()
		{
			PlayTo((game, player) =>
			{
				CombatData marine = player.GetComponent<CombatData>();
				PlayerData saved = GameManager.Instance.SavedData.PersistentPlayerData;
				Assert.Contains("Rage", game.Host.Labels());

				game.Host.Run("key R");
				Assert.True(marine.rulesMixin.HasStatusWithTag("raging"));
				Assert.Equal(0, saved.boosts["r"]);
				Assert.False(player.GetComponent<MovementController>().IsTetherActive());

				game.Host.Run("key H");
				Assert.Equal(1, saved.boosts["hp"]);

				// thrown as the ork wakes, the grenade blows up by it
				CombatData ork = Enemy(game, "orkBoy");
				game.Host.Run("click GrenadeButton");
				Assert.Equal(0, marine.inventoryBoostsRemaining["g"]);
				Assert.True(game.RunUntil(() => !ork.IsAlive, 10));
				Assert.Equal(1, marine.kills);
				Assert.DoesNotContain("Grenade", game.Host.Labels());

				// the level's boost drop gives a health pack; wounded, the marine uses the one picked up
				RunTo(game, player, 78f);
				Assert.Equal(1, marine.pickedUpBoosts["hp"]);
				marine.DirectDamage(marine.m_maxHealthPoints / 4, player, false, null);
				float health = marine.m_healthPoints;
				game.Host.Run("key H");
				Assert.True(marine.m_healthPoints > health);
				Assert.Equal(0, marine.pickedUpBoosts["hp"]);
				Assert.Equal(1, saved.boosts["hp"]);
			});
		}
	}
}
