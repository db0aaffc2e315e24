/*
 * Reads the shipped rules XML once per test run, then points RulesManager at a fresh set of stub
 * callbacks for each test. The tests use that shared data to check named lookups, status timing,
 * event conditions, loot draws and graph values. TestCallbacks answers every game query with a
 * fixed value. MixinFor links a test's owner object to its RulesMixin, so the engine can find that
 * mixin from the target it is handed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rules;
using Xunit;

namespace Carnage.Tests
{
	/// <summary>
	/// The rules engine on the shipped rules data, read as the loading screen reads it, with the
	/// engine's common callback tables and a plain callback set standing for the game.
	/// </summary>
	[Collection("Engine")]
	public class RulesEngineTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so the loaded flag is static. The lock makes
		/// checking and setting the flag a single step.
		/// </summary>
		static readonly object s_lock = new object();
		static bool s_loaded;

		/// <summary>
		/// Stands in for the game and returns fixed answers. Only GetRulesMixin keeps any state.
		/// </summary>
		sealed class TestCallbacks : IGameCallbacks
		{
			public readonly Dictionary<object, RulesMixin> mixins = new Dictionary<object, RulesMixin>();
			public void Log(string s) { }
			public void Error(string s) { }
			public bool IsMissionComplete(object target, string name) { return false; }
			public string GetDisplayNumber(float number) { return number.ToString(); }
			public int GetLevel(object target) { return 1; }
			public int GetCurrentMissionLevel() { return 1; }
			public int GetPremiumLevel() { return 0; }
			public bool DoesContainerHaveSpace(object target, string containerName) { return true; }
			public int GetNumberAquired(object target, string name) { return 0; }
			public object GetCreator(object target) { return null; }
			public object FindChildWithName(object obj, string name) { return null; }
			/// <summary>
			/// The dictionary indexer throws for an owner that was never registered through
			/// MixinFor.
			/// </summary>
			public RulesMixin GetRulesMixin(object gameObject) { return mixins[gameObject]; }
			public string GetLocalizedStringByLocID(string locID) { return locID; }
			public object SpawnObject(object source, object target, float value, RuleContext context, Rule rule, Rules.Object spawnObject) { return null; }
			public void TriggerAffect(object source, object target, float value, RuleContext context, Rule rule) { }
			public void OnStartCall(int index, object contextData) { }
			public void OnEndCall(int index, bool triggeredByStatus) { }
			public void OnStatusAdded(RulesMixin rm, StatusInstance si) { }
			public void OnStatusRemoved(RulesMixin rm, StatusInstance si) { }
			public void OnStatusUpdated(RulesMixin rm, StatusInstance si) { }
			public void RequestPopup(Hashtable popupData) { }
		}

		readonly TestCallbacks m_callbacks = new TestCallbacks();

		public RulesEngineTests()
		{
			lock (s_lock)
			{
				if (!s_loaded)
				{
					XMLReader reader = new XMLReader();
					IEnumerator read = reader.ReadXMLCoroutine("Rules/rules.xml", typeof(GameData));
					// Runs the loading coroutine to its end in one go by calling MoveNext until it
					// returns false. The percent check then confirms that the whole file was read.
					while (read.MoveNext()) { }
					Assert.Equal(1f, reader.GetPercentComplete());
					s_loaded = true;
				}
			}
			// Init comes first and the callback tables are set on the instance after it. This
			// test's callbacks, with an empty mixins map, are installed for every test.
			RulesManager.Init(m_callbacks);
			RulesManager.Instance().RulesAffectCallbacks = new CallbackableTable<IAffectCallback>(CommonRulesAffectCallbacks.callbacks);
			RulesManager.Instance().ConditionCallbacks = new CallbackableTable<IConditionCallback>(CommonConditionCallbacks.callbacks);
			RulesManager.Instance().SearchCallbacks = new CallbackableTable<ISearchCallback>(CommonSearchCallbacks.callbacks);
		}

		RulesMixin MixinFor(object owner)
		{
			// Starts with no base modifiers. Any modifier the test reads therefore comes from the
			// statuses it adds.
			RulesMixin mixin = new RulesMixin(new Dictionary<ModifierType, float>());
			m_callbacks.mixins[owner] = mixin;
			return mixin;
		}

		[Fact]
		public void NamedLookupHonoursCase()
		{
			RulesManager rules = RulesManager.Instance();
			Rules.Object marine = rules.GetByName<Rules.Object>("ultraMarine", caseSensitive: true);
			Assert.NotNull(marine);
			Assert.Null(rules.GetByName<Rules.Object>("ULTRAMARINE", caseSensitive: true));
			// Without caseSensitive the lookup ignores case and returns the same instance. The
			// Status query also shows that lookups are filtered by type.
			Assert.Same(marine, rules.GetByName<Rules.Object>("ULTRAMARINE"));
			Assert.Null(rules.GetByName<Status>("ultraMarine"));
			Assert.Contains(rules.GetByName<GameTuningData>("GlobalTuningData"), rules.GetAllOfType<GameTuningData>());
		}

		[Fact]
		public void StatusAddsItsModifierUntilItExpires()
		{
			object player = new object();
			RulesMixin mixin = MixinFor(player);
			Status status = RulesManager.Instance().GetByName<Status>("RespawnTemporaryInvulnerable");

			mixin.AddStatus(status, player, player);
			Assert.Equal(1, mixin.GetModifier(ModifierType.Invulnerable));
			mixin.Update(2f);
			// With this data the status lasts between 2 s and 3.5 s. It is still active after 2 s,
			// and after 1.5 s more it has expired and been removed.
			Assert.Equal(1, mixin.GetModifier(ModifierType.Invulnerable));
			mixin.Update(1.5f);
			Assert.Equal(0, mixin.GetModifier(ModifierType.Invulnerable));
			Assert.Empty(mixin.statuses);
		}

		[Fact]
		public void EventRunsRuleOnlyWhileItsConditionPasses()
		{
			object player = new object();
			RulesMixin mixin = MixinFor(player);
			mixin.AddStatus(RulesManager.Instance().GetByName<Status>("sceneControllerStatus"), player, player);

			mixin.OnEvent("hud_active", player, player);
			// The event's rule adds one status tagged active, giving two statuses together with
			// sceneControllerStatus.
			Assert.True(mixin.HasStatusWithTag("active"));
			Assert.Equal(2, mixin.statuses.Count);

			// The condition now fails (already active), so the rule is skipped and nothing is added.
			mixin.OnEvent("hud_active", player, player);
			Assert.Equal(2, mixin.statuses.Count);
		}

		[Fact]
		public void LootDrawsAreWeightedAndUnique()
		{
			Loot store = RulesManager.Instance().GetByName<Loot>("ultraMarineStore");
			// The fixed seed 7 makes the draw the same on every run.
			List<string> drawn = store.Execute(1, new object(), new MonoRandom(7));
			Assert.Equal(3, drawn.Count);
			Assert.Equal(3, drawn.Distinct().Count());
			Assert.All(drawn, item => Assert.Contains(item, store.GetEverything()));

			// With no random source given, the starting gear comes back whole and in this order.
			List<string> all = RulesManager.Instance().GetByName<Loot>("ultraMarineStartingGear").Execute(1, new object());
			Assert.Equal(new[] { "boltgun", "chainsword", "powerArmour" }, all);
		}

		[Fact]
		public void GraphInterpolatesBetweenPoints()
		{
			Graph graph = RulesManager.Instance().GetByName<Graph>("guildLevelGraph");
			// Input 5 gives 1.5. The test expects -3 and 500 to give the end values 1 and 10.
			Assert.Equal(1.5f, graph.Evaluate(5, null), 3);
			Assert.Equal(1f, graph.Evaluate(-3, null), 3);
			Assert.Equal(10f, graph.Evaluate(500, null), 3);
		}
	}
}
