/*
 * Runs one battle from start to reward. A StartBattleEvent stores both sides' slot data and
 * creates a recorder, then the BattleScene load plays a versus intro, waits four seconds and calls
 * InitBattle, which spawns main and support ships from JSON, places them and gives each side its
 * opponents. During play, Update advances the battle clock, raises the damage multiplier after the
 * sudden-death time and offers a forfeit popup, while ships report back through ShipDestroyed,
 * GunsDestroyed and LastDamageDone. GameOver sends the win or loss event, closes the recorder and
 * asks the server for a reward or sends a zero reward locally. OnBattleReward applies rating,
 * currency and experience, and ExitBattle or ExitPractice destroy the ships and return to the menu
 * once timers load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;
using Data;
using UI.Popup;
using ShipBuilding.Modules;
using Newtonsoft.Json;

public class BattleManager : BehaviourSingleton<BattleManager>
{
	#region EVENT CLASSES
	/// <summary>
	/// Sent from OnBattleReward only when the server's rating differs from the stored one, carrying
	/// the new rating.
	/// </summary>
	public class RatingChangedEvent : EventManager.IEvent
	{
		public int rating;
	}
	/// <summary>
	/// shipDiff is m_levelDiff, duration the seconds counted by Update, and enemyCount the number
	/// of enemy ships spawned, supports included.
	/// </summary>
	public class BattleWonEvent : EventManager.IEvent
	{
		public int shipDiff;
		public float duration;
		public int enemyCount;
	}
	public class BattleLostEvent : EventManager.IEvent
	{
		public int shipDiff;
	}
	/// <summary>
	/// Sent by ShipDestroyed for a friendly ship; ShipDestroyedEvent below is sent for an enemy
	/// ship.
	/// </summary>
	public class ShipLostEvent : EventManager.IEvent
	{
	}
	public class ShipDestroyedEvent : EventManager.IEvent
	{
	}
	/// <summary>
	/// Handled by OnStartBattle; rerolls is kept only to be passed to battle-end analytics.
	/// </summary>
	public class StartBattleEvent : EventManager.IEvent
	{
		public Shipyard.SlotData playerData;
		public Shipyard.SlotData enemyData;
		public int rerolls;
	}
	#endregion

	/// <summary>
	/// Side codes written to Ship.side. GameOver takes the losing side's code, and any value other
	/// than ENEMY_SIDE there is reported as a loss.
	/// </summary>
	public const int FRIEND_SIDE = 9;
	public const int ENEMY_SIDE = 8;

	/// <summary>
	/// Stays -1 until the first GameOver, so PlayerWonLastMatch is false before any match.
	/// </summary>
	private int m_losingSide = -1;
	private string m_enemyName = "default";
	private string m_killingBlowName = "None";
	/// <summary>
	/// Name and category of the module that dealt the last damage, set by LastDamageDone or
	/// Forfeit; OnBattleReward turns them into the result reason and the tip.
	/// </summary>
	private ModuleCategories m_killingModuleCategory = ModuleCategories.Engine;

	[SerializeField]
	private float m_battleStartDistanceMultiplier = 10f;
	[SerializeField]
	private float m_battleStartSidewayOffset = 25f;
	[SerializeField]
	private Ship m_shipPrefab;

	/// <summary>
	/// Counts down in Update and stops the recording on reaching zero; GameOver sets it to 2, so
	/// recording ends two seconds after the match.
	/// </summary>
	private float m_thumbnailTimer = 1f;
	/// <summary>
	/// Starts true, so Update does no battle work until InitBattle clears it.
	/// </summary>
	private bool m_isGameOver = true;
	private int m_battleSlot;
	private List<Ship> m_enemies;
	private List<Ship> m_allies;
	private List<Ship> m_allShips;
	private Shipyard.SlotData m_playerData;
	private Shipyard.SlotData m_enemyData;
	private BattleRecorder m_recorder;
	/// <summary>
	/// Ships with guns on each side; GunsDestroyed decrements these and ends the match when one
	/// reaches zero.
	/// </summary>
	private int m_gunnedEnemyShips;
	private int m_gunnedPlayerShips;
	/// <summary>
	/// Set when GameOver gets a reason; from then on LastDamageDone no longer overwrites the
	/// killing blow.
	/// </summary>
	private bool m_destructionReasonLocked;
	private string m_playerShipName;

	/// <summary>
	/// Set by GoToBattle; practice matches skip battle-end analytics and the server reward.
	/// </summary>
	private bool m_isPracticeMatch;
	private bool m_canSellLastShip;
	private int m_lastShipSellHardReward;
	private int m_canSellSlot;

	private int m_rerolls;

	private int m_levelDiff;
	/// <summary>
	/// Snapshots taken in GoToBattle and exposed through originalData and originalSupportData; the
	/// support snapshot stays null when the slot has no support ship.
	/// </summary>
	private string m_originalPlayerData;
	private string m_originalSupportData;
	public float m_battleDuration = 0;
	public int m_originalEnemyCount;

	private string m_playerShipDisplayName;
	private string m_enemyShipDisplayName;
	/// <summary>
	/// Armed when BattleScene loads; Update counts m_videoTimer down from 1 second, then starts
	/// recording and takes a thumbnail once.
	/// </summary>
	private bool m_calculateVideoTimer;
	private float m_videoTimer;
	private int m_shipEmptySlot;
	public bool shipEmptied;
	private int m_shipEmptyHard;
	/// <summary>
	/// Reset to 1 each battle and grows linearly after the sudden-death time; read through
	/// dmgMultiplier.
	/// </summary>
	private float m_dmgMultiplier = 1f;

	/// <summary>
	/// Keeps Escape from opening a second forfeit popup; cleared by CancelForfeit or the next
	/// battle.
	/// </summary>
	private bool m_forfeitPopupOn = false;

	#region MONOBEHAVIOUR_METHODS

	/// <summary>
	/// Both listeners follow the component's enabled state, so a disabled manager handles neither
	/// battle starts nor rewards.
	/// </summary>
	private void OnEnable()
	{
		EventManager.Attach<StartBattleEvent>(OnStartBattle);
		EventManager.Attach<ServerManager.BattleRewardEvent>(OnBattleReward);
	}

	private void OnDisable()
	{
		EventManager.Detach<StartBattleEvent>(OnStartBattle);
		EventManager.Detach<ServerManager.BattleRewardEvent>(OnBattleReward);
	}

	#endregion

	#region EVENTHANDLERS

	/// <summary>
	/// Resets per-battle state before the scene change; the recorder is created here, so it counts
	/// module losses for the whole match.
	/// </summary>
	private void OnStartBattle(StartBattleEvent e)
	{
		m_forfeitPopupOn = false;
		m_dmgMultiplier = 1f;
		m_destructionReasonLocked = false;
		m_playerData = e.playerData;
		m_enemyData = e.enemyData;
		m_rerolls = e.rerolls;
		m_recorder = new BattleRecorder(JsonConvert.SerializeObject(m_playerData), JsonConvert.SerializeObject(m_enemyData));
		EventManager.Attach<Doors.SceneChangedEvent>(OnSceneLoaded);
		Doors.Instance.CloseAndChangeScene("BattleScene");
	}

	/// <summary>
	/// Detaches itself on the first scene change even when that scene is not BattleScene.
	/// </summary>
	private void OnSceneLoaded(Doors.SceneChangedEvent e)
	{
		EventManager.Detach<Doors.SceneChangedEvent>(OnSceneLoaded);
		if (e.scene.Equals("BattleScene"))
		{
			Debug.Log("Start battle versus coroutine");
			StartCoroutine(VersusRoutine());
			m_calculateVideoTimer = true;
			m_videoTimer = 1.0f;
		}
	}

	/// <summary>
	/// The versus intro plays for four seconds before the meters are shown and any ship exists.
	/// </summary>
	private IEnumerator VersusRoutine()
	{
		FirstTimeFlow.FlowData fd = FirstTimeFlow.Instance.data;
		if (fd.OnBattleStart != null)
		{
			fd.OnBattleStart();
		}
		string playerName = PlayerData.nickname.Equals("default") ? "You" : PlayerData.nickname;
		m_enemyName = m_enemyData.playerName;
		PlayerData.InsertEnemyName(m_enemyName);
		CreateVersusIntro(m_enemyData.main, m_playerData.main, m_enemyName, playerName);
		yield return new WaitForSeconds(4.0f);
		GameObject.Find("UI").GetComponent<Animator>().Play("ShowBattleMeters");
		InitBattle();
	}

	/// <summary>
	/// Init data that will be used during the battle
	/// </summary>
	private void InitBattle()
	{
		m_battleDuration = 0;
		m_isGameOver = false;
		m_allShips = new List<Ship>();
		m_allies = new List<Ship>();
		m_enemies = new List<Ship>();

		// Each list keeps its main ship at index 0 because InstantiateShips adds the main before
		// its supports; the camera, naming and placement below rely on that index.
		InstantiateShips(true, m_enemyData);
		InstantiateShips(false, m_playerData);
		NonPersistentSingleton<BattleCameraController>.Instance.SetShips(new Ship[] { m_allies[0], m_enemies[0] });
		// This position is replaced a few lines down, after the camera has been given both ships.
		m_allies[0].transform.position = Vector3.right * 100.0f; //Hide this ship
		Ship player = m_allies[0];
		Ship enemy = m_enemies[0];
		m_playerShipDisplayName = player.GetName();
		m_enemyShipDisplayName = enemy.GetName();
		// Positive when the player's ship needs a higher level than the enemy's; sent as shipDiff
		// in both the win and the loss event.
		m_levelDiff = player.requiredLevel - enemy.requiredLevel;
		m_originalEnemyCount = m_enemies.Count;
		player.isMainPlayer = true;

		// Example: a grid height of 4 with multiplier 10 puts the ship 40 units from the origin;
		// the enemy is also turned 180 degrees to face the player.
		float playerDistance = player.gridSize.y * m_battleStartDistanceMultiplier;
		float enemyDistance = enemy.gridSize.y * m_battleStartDistanceMultiplier;
		float playerZ = -1f;
		float enemyZ = 1f;

		player.transform.position = new Vector3(UnityEngine.Random.Range(-m_battleStartSidewayOffset, m_battleStartSidewayOffset), -playerDistance, playerZ);
		enemy.transform.position = new Vector3(UnityEngine.Random.Range(-m_battleStartSidewayOffset, m_battleStartSidewayOffset), enemyDistance, enemyZ);
		enemy.transform.rotation = Quaternion.Euler(0f, 0f, 180f);

		// Runs after the flagships are placed, so supports copy their final position and rotation.
		PlaceSupports(player, m_allies);
		PlaceSupports(enemy, m_enemies);

		m_gunnedEnemyShips = 0;
		m_gunnedPlayerShips = 0;

		float enemyDps = 0f;
		float playerDps = 0f;
		float playerSpeed = 0f;
		float enemySpeed = 0f;
		long playerMass = 0;
		long enemyMass = 0;
		long playerHp = 0;
		long enemyHp = 0;

		// Each ship gets the opposing list and its side code; the sums feed the recorder and ships
		// with guns are counted for GunsDestroyed.
		for (int i = 0; i < m_allies.Count; i++)
		{
			Ship s = m_allies[i];
			s.SetEnemies(m_enemies);
			s.StartBattle(FRIEND_SIDE);
			playerDps += s.GetDPS();
			playerSpeed += s.GetSpeed();
			playerMass += s.GetMass();
			playerHp += s.GetHP();

			if (s.HasGuns())
			{
				m_gunnedPlayerShips++;
			}
		}

		// Only enemy real cell counts are summed; the recorder divides destroyed enemy slots by
		// this total at the end.
		int enemyTp = 0;
		for (int i = 0; i < m_enemies.Count; i++)
		{
			Ship s = m_enemies[i];
			s.SetEnemies(m_allies);
			s.StartBattle(ENEMY_SIDE);
			enemyDps += s.GetDPS();
			enemySpeed += s.GetSpeed();
			enemyMass += s.GetMass();
			enemyHp += s.GetHP();
			enemyTp += s.GetRealCellCount;

			if (s.HasGuns())
			{
				m_gunnedEnemyShips++;
			}
		}
		m_playerShipName = m_allies[0].blueprintId;
		m_recorder.SetStartValues(playerDps, enemyDps, playerSpeed, enemySpeed, playerMass, enemyMass, playerHp, enemyHp, enemyTp);
	}

	/// <summary>
	/// Index 0 is the mothership, so supports start at 1 and line up along the x axis, alternating
	/// sides at a growing distance.
	/// </summary>
	private void PlaceSupports(Ship mothership, List<Ship> supports)
	{
		int side = 1;
		float distance = 5f;
		for (int i = 1; i < supports.Count; ++i)
		{
			Ship support = supports[i];
			// With distance 5 the offsets come out +5, -10, +15, so no support sits on the
			// mothership itself.
			float sign = side % 2 == 0 ? -1f : 1f;
			support.transform.position = mothership.transform.position + new Vector3(side * distance * sign, 0f, 0f);
			support.transform.rotation = mothership.transform.rotation;
			side++;
		}
	}

	/// <summary>
	/// Reads only the blueprint id from each main ship's JSON and passes each blueprint name twice
	/// to the intro, enemy first.
	/// </summary>
	private void CreateVersusIntro(string enemyData, string playerData , string enemyName, string playerName)
	{
		Dictionary<string, object> playerValues = JsonConvert.DeserializeObject<Dictionary<string, object>>(playerData, new JsonSerializerSettings() {
			TypeNameHandling = TypeNameHandling.None
		});
		Dictionary<string, object> enemyValues = JsonConvert.DeserializeObject<Dictionary<string, object>>(enemyData, new JsonSerializerSettings() {
			TypeNameHandling = TypeNameHandling.None
		});

		Blueprint playerBlueprint = BlueprintDatabase.Instance.GetBlueprint((string)playerValues["blueprint"]);
		Blueprint enemyBlueprint = BlueprintDatabase.Instance.GetBlueprint((string)enemyValues["blueprint"]);
		BattleIntro.Instance.Init(enemyBlueprint.name, enemyBlueprint.name, playerBlueprint.name, playerBlueprint.name, enemyName, playerName);
	}

	/// <summary>
	/// The main ship is always spawned; a non-empty support JSON is spawned once per
	/// supportShipCount of the main ship's blueprint, so all supports share one layout.
	/// </summary>
	private void InstantiateShips(bool enemySide, Shipyard.SlotData data)
	{
		Dictionary<string, object> values = JsonConvert.DeserializeObject<Dictionary<string, object>>(data.main, new JsonSerializerSettings() {
			TypeNameHandling = TypeNameHandling.None
		});
		Blueprint bp = BlueprintDatabase.Instance.GetBlueprint((string)values["blueprint"]);
		InstantiateShip(data.main, enemySide, false);

		if (data.support != string.Empty)
		{
			for (int i = 0; i < bp.supportShipCount; i++)
			{
				InstantiateShip(data.support, enemySide, true);
			}
		}
	}

	/// <summary>
	/// Side and support flag are set before LoadData; every ship goes into m_allShips and into
	/// exactly one side list.
	/// </summary>
	private void InstantiateShip(string dataString, bool enemySide, bool isSupport)
	{
		Ship ship = Instantiate(m_shipPrefab);
		ship.isSupport = isSupport;
		ship.side = enemySide ? ENEMY_SIDE : FRIEND_SIDE;
		ship.LoadData(dataString);
		m_allShips.Add(ship);
		if (enemySide)
		{
			m_enemies.Add(ship);
		}
		else
		{
			m_allies.Add(ship);
		}
	}

	#endregion

	#region PUBLIC_METHODS

	public void CancelForfeit()
	{
		m_forfeitPopupOn = false;
	}

	/// <summary>
	/// Has no effect once the match is over; otherwise it ends the match as a player loss with the
	/// reason Forfeit and the engine tip.
	/// </summary>
	public void Forfeit()
	{
		if (m_isGameOver == false)
		{
			m_killingBlowName = "Forfeit";
			m_killingModuleCategory = ModuleCategories.Engine;
			GameOver(FRIEND_SIDE);
		}
	}

	/// <summary>
	/// Can be reached from a lost main ship, lost guns or a forfeit; every caller checks
	/// m_isGameOver, so a match ends once.
	/// </summary>
	public void GameOver(int losingSide, string reason = null)
	{
		// Gives the recording two more seconds before Update stops it.
		m_thumbnailTimer = 2f;
		Everyplay.SetMetadata("ownship", m_playerShipDisplayName);
		Everyplay.SetMetadata("enemyship", m_enemyShipDisplayName);
		Everyplay.SetMetadata("victorydefeat", losingSide == FRIEND_SIDE ? "defeat" : "victory");

		if (m_isPracticeMatch == false)
		{
			AnalyticsManager.Instance.TrackBattleEnd(m_playerShipName, losingSide == BattleManager.ENEMY_SIDE, m_rerolls);
		}

		GameObject.Find("UI").GetComponent<Animator>().Play("HideBattleMeters");

		// An explicit reason replaces the last-damage name and locks it against later
		// LastDamageDone calls.
		if (reason != null)
		{
			m_killingBlowName = reason;
			m_destructionReasonLocked = true;
		}

		m_isGameOver = true;
		m_losingSide = losingSide;
		if (losingSide == ENEMY_SIDE)
		{
			EventManager.Send<BattleWonEvent>(new BattleWonEvent
			{
				shipDiff = m_levelDiff,
				duration = m_battleDuration,
				enemyCount = m_originalEnemyCount
			});
		}
		else
		{
			EventManager.Send<BattleLostEvent>(new BattleLostEvent
			{
				shipDiff = m_levelDiff
			});
		}

		// The recorder stops listening before the result is fixed, so modules lost after the end
		// are not counted.
		m_recorder.DetachEventListeners();
		m_recorder.GameEnd(losingSide != FRIEND_SIDE);
		string replay = m_recorder.GetReplay();
		// With local enemies or faked statistics no server call is made; a zero-gain reward at the
		// current rating is sent instead, so OnBattleReward still shows the results.
		if ( !ServerManager.Instance.UseLocalEnemies && !FirstTimeFlow.Instance.fakeStatistics)  
		{
			if (m_isPracticeMatch == false)
			{
				ServerManager.Instance.CashRewardForBattle(replay);
			}
			else
			{
				// A practice match skips the reward and returns through ExitPractice.
				ExitPractice();
			}
		}
		else
		{
			//No connection, no reward.
			ServerManager.BattleRewardEvent bre = new ServerManager.BattleRewardEvent();
			bre.softGain = 0;
			bre.hardGain = 0;
			bre.experienceGain = 0;
			bre.rating = PlayerData.rating;
			EventManager.Send<ServerManager.BattleRewardEvent>(bre);
		}

		foreach (Ship s in m_allShips)
		{
			s.isGameOver = true;
		}
	}

	#endregion

	/// <summary>
	/// Example: with suddenDpsIncrease 0.1, the multiplier is 1.5 five seconds after the battle
	/// clock passes suddenStartTimer.
	/// </summary>
	private void Update()
	{
		if (!m_isGameOver)
		{
			m_battleDuration += Time.deltaTime;
			if (m_battleDuration >= Settings.Instance.suddenStartTimer)
			{
				m_dmgMultiplier += Settings.Instance.suddenDpsIncrease * Time.deltaTime;
			}

			if (Input.GetKeyDown(KeyCode.Escape) && m_forfeitPopupOn == false)
			{
				m_forfeitPopupOn = true;
				PopupManager.Instance.ShowYesNoPopup("Forfeit", "Are you sure you want to forfeit?", "Forfeit", "No", Forfeit, CancelForfeit);
			}
		}
		if (m_calculateVideoTimer)
		{
			m_videoTimer -= Time.deltaTime;
			if (m_videoTimer <= 0.0f)
			{
				Everyplay.StartRecording();
				Everyplay.TakeThumbnail();

				m_calculateVideoTimer = false;
			}
		}
		if (m_thumbnailTimer > 0f)
		{
			m_thumbnailTimer -= Time.deltaTime;
			if (m_thumbnailTimer <= 0)
			{
				Everyplay.StopRecording();
			}
		}
	}

	/// <summary>
	/// An error replaces the killing-blow reason, and a cheater flag replaces both; a tip is shown
	/// only after a loss.
	/// </summary>
	private void OnBattleReward(ServerManager.BattleRewardEvent e)
	{
		PopupManager.Instance.CloseAllClosable();
		string reason = m_killingBlowName;
		if (e.error)
		{
			reason = "Error";
		}
		if (e.cheater)
		{
			reason = "Cheater";
		}
		string tip = NonPersistentSingleton<TipManager>.Instance.GetTip(m_killingModuleCategory);
		if (m_losingSide != BattleManager.FRIEND_SIDE)
		{
			tip = string.Empty;
		}

		FirstTimeFlow.FlowData fd = FirstTimeFlow.Instance.data;
		// Under fakeBattleResults the popup shows the flow's scripted experience and currency
		// gains instead of the server's.
		if (fd.fakeBattleResults)
		{
			NonPersistentSingleton<BattleResultPopup>.Instance.SetStats(m_losingSide != BattleManager.FRIEND_SIDE, m_enemyName, reason,
				PlayerData.playerLevel, PlayerData.playerExperience, fd.battleExpGain, PlayerData.softCurrency, PlayerData.hardCurrency, fd.battleSoftGain, fd.battleHardGain, PlayerData.rating, e.rating, e.enemyRating, tip);
			FirstTimeFlow.Instance.fakeHard += fd.battleHardGain;
			FirstTimeFlow.Instance.fakeSoft += fd.battleSoftGain;
		}
		else
		{
			NonPersistentSingleton<BattleResultPopup>.Instance.SetStats(m_losingSide != BattleManager.FRIEND_SIDE, m_enemyName, reason,
				PlayerData.playerLevel, PlayerData.playerExperience, e.experienceGain, PlayerData.softCurrency, PlayerData.hardCurrency, e.softGain, e.hardGain, PlayerData.rating, e.rating, e.enemyRating, tip);
		}
		
		// The league check compares the new rating with the stored one, so it must run before
		// PlayerData.rating is overwritten.
		if (e.rating != PlayerData.rating)
		{
			EventManager.Send<RatingChangedEvent>(new RatingChangedEvent { rating = e.rating });
			int league = PlayerData.GetLeagueIndexForRating(e.rating);
			if (league > PlayerData.GetLeagueIndexForRating(PlayerData.rating))
			{
				EnterLeague(PlayerData.leagueData[league]);
			}
			PlayerData.rating = e.rating;
		}
		// Server currency gains are added even when the results are faked.
		PlayerData.softCurrency += e.softGain;
		PlayerData.hardCurrency += e.hardGain;
		long exp = PlayerData.playerExperience + e.experienceGain;
		if (fd.fakeBattleResults)
		{
			exp = PlayerData.playerExperience + fd.battleExpGain;
		}
		// Example: 80 of 100 needed plus a gain of 30 gives 110, so the level rises by one with 10
		// left over; at most one level is gained per battle.
		long expRequired = Settings.Instance.GetXPRequirementForLevel(PlayerData.playerLevel + 1);
		if (exp >= expRequired)
		{
			if (fd.fakeBattleResults)
			{
				FirstTimeFlow.Instance.fakeLevel++;
				FirstTimeFlow.Instance.fakeExperience = 0;
			}
			else
			{
				PlayerData.playerLevel++;
				PlayerData.playerExperience = exp - expRequired;
				AnalyticsManager.Instance.TrackLevelUp();
			}
			NonPersistentSingleton<BattleResultPopup>.Instance.DisableOkButton();
		}
		else
		{
			if (fd.fakeBattleResults)
			{
				FirstTimeFlow.Instance.fakeExperience += fd.battleExpGain;
			}
			else
			{
				PlayerData.playerExperience += e.experienceGain;
			}
		}
		// Stored for the menu after the battle, which reads them through canSellSlot,
		// lastShipSellHardReward, shipEmptySlot and shipEmptyHard.
		m_canSellSlot = m_battleSlot;
		m_canSellLastShip = e.canSellShip;
		m_lastShipSellHardReward = e.shipSellHardReward;
		m_shipEmptySlot = m_battleSlot;
		shipEmptied = e.shipEmptied;
		m_shipEmptyHard = e.hardFromEmptying;
	}


	/// <summary>
	/// A rating that reaches a higher league shows the promotion and unlocks its achievement.
	/// </summary>
	private void EnterLeague(PlayerData.LeagueData league)
	{
		PopupManager.Instance.ShowLeagueUp(league);
		Achievements.Instance.UnlockLeagueAchi(league.achievementName);
		AnalyticsManager.Instance.TrackLeagueIncrease(league.name);
	}

	/// <summary>
	/// Returns to the menu with the battle slot open once timers have loaded, using a one-shot
	/// listener.
	/// </summary>
	public void ExitPractice()
	{
		DestroyShips();
		EventManager.Attach<ServerManager.TimersLoadedEvent>(TimersAfterPractice);
		ServerManager.Instance.FetchTimers();
	}

	/// <summary>
	/// With loadTimers false the ships are only destroyed and the scene is left as it is.
	/// </summary>
	public void ExitBattle(bool loadTimers = true)
	{
		DestroyShips();
		if (loadTimers)
		{
			EventManager.Attach<ServerManager.TimersLoadedEvent>(OnTimersLoaded);
			ServerManager.Instance.FetchTimers();
		}
	}

	public void TimersAfterPractice(ServerManager.TimersLoadedEvent e)
	{
		EventManager.Detach<ServerManager.TimersLoadedEvent>(TimersAfterPractice);
		Doors.Instance.CloseChangeAndOpenSlot("PlayerMenu", m_battleSlot);
	}
	private void OnTimersLoaded(ServerManager.TimersLoadedEvent e)
	{
		EventManager.Detach<ServerManager.TimersLoadedEvent>(OnTimersLoaded);
		Doors.Instance.CloseAndChangeScene("PlayerMenu");
	}

	/// <summary>
	/// The null check skips ships Unity has already destroyed.
	/// </summary>
	private void DestroyShips()
	{
		foreach (Ship s in m_allShips)
		{
			if (s != null)
			{
				GameObject.Destroy(s.gameObject);
			}
		}
	}

	/// <summary>
	/// Only one list holds the ship, yet both are tried; each survivor then gets the updated
	/// opposing list. Losing a main ship ends the match, with that ship's side as the loser.
	/// </summary>
	public void ShipDestroyed(Ship ship)
	{
		if (ship.side == ENEMY_SIDE)
		{
			EventManager.Send<ShipDestroyedEvent>(new ShipDestroyedEvent());
		}
		else if (ship.side == FRIEND_SIDE)
		{
			EventManager.Send<ShipLostEvent>(new ShipLostEvent());
		}
		m_enemies.Remove(ship);
		m_allies.Remove(ship);
		foreach (Ship s in m_enemies)
		{
			s.SetEnemies(m_allies);
		}
		foreach (Ship s in m_allies)
		{
			s.SetEnemies(m_enemies);
		}
		if (ship.isSupport == false && m_isGameOver == false)
		{
			GameOver(ship.side, m_killingBlowName);
		}
	}

	/// <summary>
	/// Example: with two gunned enemy ships, the second call brings the count to 0, ends the match
	/// as an enemy loss and sets every remaining enemy to explode.
	/// </summary>
	public void GunsDestroyed(Ship ship)
	{
		if (m_isGameOver == false)
		{
			if (ship.side == BattleManager.ENEMY_SIDE)
			{
				m_gunnedEnemyShips--;
				if (m_gunnedEnemyShips == 0)
				{
					GameOver(BattleManager.ENEMY_SIDE, "Guns destroyed");
					for (int i = 0; i < m_enemies.Count; i++)
					{
						m_enemies[i].ImminentExplode();
					}
				}
			}
			else
			{
				m_gunnedPlayerShips--;
				if (m_gunnedPlayerShips == 0)
				{
					GameOver(BattleManager.FRIEND_SIDE, "Guns destroyed");
					for (int i = 0; i < m_allies.Count; i++)
					{
						m_allies[i].ImminentExplode();
					}
				}
			}
		}
	}

	/// <summary>
	/// Stores the slot and snapshots and goes to the reroll scene; the battle itself starts later,
	/// when a StartBattleEvent arrives.
	/// </summary>
	public void GoToBattle(int slot, bool isPractice = false)
	{
		m_isPracticeMatch = isPractice;
		m_battleSlot = slot;
		m_originalPlayerData = ShipyardUI.Instance.GetShip(slot).GetOriginalData();
		Ship support = ShipyardUI.Instance.GetSupport(slot);
		m_originalSupportData = null;
		if (support != null)
		{
			m_originalSupportData = Shipyard.Instance.GetSupportShipData(slot);
		}
		Doors.Instance.CloseAndChangeScene("RerollScene");
	}

	public string originalData
	{
		get { return m_originalPlayerData; }
	}
	public string originalSupportData
	{
		get { return m_originalSupportData; }
	}
	public string enemyName
	{
		get { return m_enemyName; }
	}
	public int battleSlot
	{
		get { return m_battleSlot; }
	}
	public bool isPracticeMatch
	{
		get { return m_isPracticeMatch; }
	}
	public bool canSellLastShip
	{
		get { return m_canSellLastShip; }
		set { m_canSellLastShip = value; }
	}
	public int lastShipSellHardReward
	{
		get { return m_lastShipSellHardReward; }
	}
	public int canSellSlot
	{
		get { return m_canSellSlot; }
	}

	/// <summary>
	/// Ignored once GameOver has locked a reason, so the final result text stays fixed.
	/// </summary>
	internal void LastDamageDone(Module module)
	{
		if (!m_destructionReasonLocked)
		{
			m_killingModuleCategory = module.category;
			m_killingBlowName = module.moduleName;
		}
	}

	/// <summary>
	/// Ships are stopped before they are disabled, and ContinueBattle enables them before
	/// restarting.
	/// </summary>
	public void PauseBattle()
	{
		for (int i = 0; i < m_allShips.Count; i++)
		{
			m_allShips[i].StopShip();
			m_allShips[i].enabled = false;
		}
	}

	public void ContinueBattle()
	{
		for (int i = 0; i < m_allShips.Count; i++)
		{
			m_allShips[i].enabled = true;
			m_allShips[i].RestartShip();
		}
	}

	public bool PlayerWonLastMatch
	{
		get { return m_losingSide == ENEMY_SIDE; }
	}

	public int shipEmptySlot
	{
		get { return m_shipEmptySlot; }
	}
	public int shipEmptyHard
	{
		get { return m_shipEmptyHard; }
	}

	public float dmgMultiplier
	{
		get { return m_dmgMultiplier; }
	}
}
