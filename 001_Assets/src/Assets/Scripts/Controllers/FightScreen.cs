/*
 * Runs one attack screen in three modes: a live attack on another player's village, a campaign
 * level (isCampaign), or playback of a recorded battle (isReplay). Callers first fill the static
 * setup through SetOpponent or SetReplayData. Init then builds the cameras, floor, UI and unit
 * managers and loads the defender layout, InitAfterLoadPrefab adds path finding and villagers, and
 * SetFightProperties, invoked 1.5 s later, enables the per-frame DoUpdate. In state 3, DoUpdate
 * advances passTime from real time, runs the preparation countdown, starts the fight and stops it
 * on timeout or when no units remain. ChangeTownObject and ItemDestroy turn destruction into
 * stars, percent and shield time; EventStopBattle, SaveData and EventGoToMain show results, save
 * them and return home.
 */
using Boomlagoon.JSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FightScreen : BaseScreen
{
	private enum EventId
	{
		NIL
	}

	/// <summary>
	/// Becomes true when the fight phase begins, in StartFight or directly in Init for replays;
	/// while false, DoUpdate runs the preparation countdown instead of the fight clock.
	/// </summary>
	public static bool isStartFight = false;

	/// <summary>
	/// Battle seconds elapsed, accumulated by DoUpdate from real time multiplied by
	/// BattleReplay.playSpeed; it is zeroed again whenever a phase restarts its clock (SetOpponent,
	/// InitAfterLoadPrefab, SetFightProperties, StartFight, ResetForReplay, ResetStaticVars).
	/// </summary>
	private static float passTime = 0f;

	public static bool isNewReplay = true;

	/// <summary>
	/// EventGoToMain reads this; any value other than ServerError.NULL makes it reset the code and
	/// restart the game instead of returning home.
	/// </summary>
	public static int saveFightLoadErrorCode = ServerError.NULL;

	/// <summary>
	/// Set by SetReplayData and cleared by SetOpponent; Init uses it to create a BattleReplay
	/// instead of SoldierManager and DefendUnitManager, and most other methods branch on it the
	/// same way.
	/// </summary>
	public static bool isReplay = false;

	/// <summary>
	/// Cleared by SetReplayData and set by ResetForReplay; while a replay is not ready, DoUpdate
	/// shows the replay's own prepare countdown instead of the remaining fight time.
	/// </summary>
	public static bool isReplayReady = false;

	/// <summary>
	/// Decides when a replay starts the builders: true defers builderManager.BattleStart to
	/// ResetForReplay, false starts them in SetFightProperties.
	/// </summary>
	public static bool isReplayAttackLog = false;

	/// <summary>
	/// Latches once damage reaches 50% so objectManager.ShowHiddenTelsa runs once per battle;
	/// ResetStaticVars clears it.
	/// </summary>
	public static bool isHiddenTeslaShow = false;

	public static string opponentId = string.Empty;

	/// <summary>
	/// SetOpponent appends every opponent id, repeats included; GetLoadedOpponents joins the list
	/// and ResetStaticVars empties it.
	/// </summary>
	public static List<string> loadedOpponents = new List<string>();

	public static string opponentClanId = string.Empty;

	public static int opponentClanSymbol = 0;

	/// <summary>
	/// Backing field holding the XOR of the value with UnitTrainingManager.random; read and write
	/// it only through lootableGold, as with the other m-prefixed resource fields below.
	/// </summary>
	private int mLootableGold;

	private int mLootableWater;

	private int mLootableDarkWater;

	private int mLootedGold;

	private int mLootedWater;

	private int mLootedDarkWater;

	/// <summary>
	/// Filled by PreCalculateMaxTrophy from battleTrophies entries 2 and 3; lostTrophy is what
	/// CalculateTrophy returns for a loss.
	/// </summary>
	public int winTrophy = 0;

	public int lostTrophy = 0;

	/// <summary>
	/// Trophy table passed to SetOpponent. For a live battle it needs at least four entries before
	/// Init runs, because PreCalculateMaxTrophy reads indexes 2 and 3 and CalculateTrophy reads
	/// numStars - 1 (0 to 2) for a win.
	/// </summary>
	private static int[] battleTrophies = null;

	/// <summary>
	/// Gates DoUpdate: while false only the camera moves. SetFightProperties sets it, and it is
	/// cleared when the battle ends by timeout, running out of units or destroying every object.
	/// </summary>
	private bool isUpdate = false;

	public static int FLOOR_HEIGHT = 18;

	/// <summary>
	/// Fight length in seconds, counted after preparation; replays overwrite it with
	/// BattleEvent.battleTime + 0.1.
	/// </summary>
	private float totalFightTime = 180f;

	/// <summary>
	/// Scouting seconds before a live fight starts by itself; replays use 3 (set in
	/// InitAfterLoadPrefab).
	/// </summary>
	private float preparationTime = 30f;

	/// <summary>
	/// Seconds EventStopBattle waits before the results; zeroed when there are no stars or no delay
	/// is asked for, and raised to 5 when the town hall falls as the last object on two stars.
	/// </summary>
	private float effectEndTime = 2f;

	/// <summary>
	/// Set in Init from the town hall level difference and passed to objectManager.CloneToFloorMap.
	/// </summary>
	private float multiplier = 1f;

	private FloorFace floorFace;

	private SoldierManager soldierManager;

	private DefendUnitManager defendUnitManager;

	/// <summary>
	/// Time.realtimeSinceStartup at the last clock update; DoUpdate adds the difference from it to
	/// passTime and then moves it forward.
	/// </summary>
	private double markTime;

	private BattleReplay battleReplay;

	private FightUIManager uiManager;

	private ObjectManager objectManager;

	/// <summary>
	/// Game data used to rebuild the home screen; when null, EventGoToMain loads it from the server
	/// instead.
	/// </summary>
	private JSONObject backGameData;

	public static JSONObject playersData;

	public static JSONObject battleData;

	public static JSONObject replayBuildingData;

	public static byte[] replayEventData;

	public static JSONObject opponentData;

	public static string opponentName;

	public static int opponentLevel = 0;

	public static string opponentClanName;

	public static bool isCampaign = false;

	private static int mCampLootableGold;

	private static int mCampLootableWater;

	private static int mCampLootableDarkWater;

	public static int campType = 0;
	public static class CampaignType { public const int CAPITAL = 1; }

	private static int mOpponentGold;

	private static int mOpponentWater;

	private static int mOpponentDarkWater;

	public static int numGamePlay = 0;

	public static int revengeMatchIndex = -1;

	public static bool isRevenge = false;

	public static bool isTroopReleased = false;

	public static bool isPrepareTime = true;

	public static bool showReplayPrepareTime = false;

	public static int goldDeductFromDefender = 0;

	public static int waterDeductFromDefender = 0;

	public static int darkWaterDeductFromDefender = 0;

	public static string revengeOpponentId = string.Empty;

	public static string battleId = string.Empty;

	public static JSONObject playerReplayData;

	/// <summary>
	/// Stored XOR-ed with UnitTrainingManager.random and decoded on read, so the key must not
	/// change between a write and a read; the same holds for every resource property below.
	/// </summary>
	public int lootableGold
	{
		get
		{
			return mLootableGold ^ UnitTrainingManager.random;
		}
		set
		{
			mLootableGold = (value ^ UnitTrainingManager.random);
		}
	}

	public int lootableWater
	{
		get
		{
			return mLootableWater ^ UnitTrainingManager.random;
		}
		set
		{
			mLootableWater = (value ^ UnitTrainingManager.random);
		}
	}

	public int lootableDarkWater
	{
		get
		{
			return mLootableDarkWater ^ UnitTrainingManager.random;
		}
		set
		{
			mLootableDarkWater = (value ^ UnitTrainingManager.random);
		}
	}

	public int lootedGold
	{
		get
		{
			return mLootedGold ^ UnitTrainingManager.random;
		}
		set
		{
			mLootedGold = (value ^ UnitTrainingManager.random);
		}
	}

	public int lootedWater
	{
		get
		{
			return mLootedWater ^ UnitTrainingManager.random;
		}
		set
		{
			mLootedWater = (value ^ UnitTrainingManager.random);
		}
	}

	public int lootedDarkWater
	{
		get
		{
			return mLootedDarkWater ^ UnitTrainingManager.random;
		}
		set
		{
			mLootedDarkWater = (value ^ UnitTrainingManager.random);
		}
	}

	/// <summary>
	/// Campaign loot given to SetOpponent; InitAfterLoadPrefab copies it into the instance lootable
	/// properties.
	/// </summary>
	public static int campLootableGold
	{
		get
		{
			return FightScreen.mCampLootableGold ^ UnitTrainingManager.random;
		}
		set
		{
			FightScreen.mCampLootableGold = (value ^ UnitTrainingManager.random);
		}
	}

	public static int campLootableWater
	{
		get
		{
			return FightScreen.mCampLootableWater ^ UnitTrainingManager.random;
		}
		set
		{
			FightScreen.mCampLootableWater = (value ^ UnitTrainingManager.random);
		}
	}

	public static int campLootableDarkWater
	{
		get
		{
			return FightScreen.mCampLootableDarkWater ^ UnitTrainingManager.random;
		}
		set
		{
			FightScreen.mCampLootableDarkWater = (value ^ UnitTrainingManager.random);
		}
	}

	/// <summary>
	/// Opponent resource totals; for a replay, Init sets them to lootable plus stored amounts taken
	/// from playerReplayData.
	/// </summary>
	public static int opponentGold
	{
		get
		{
			return FightScreen.mOpponentGold ^ UnitTrainingManager.random;
		}
		set
		{
			FightScreen.mOpponentGold = (value ^ UnitTrainingManager.random);
		}
	}

	public static int opponentWater
	{
		get
		{
			return FightScreen.mOpponentWater ^ UnitTrainingManager.random;
		}
		set
		{
			FightScreen.mOpponentWater = (value ^ UnitTrainingManager.random);
		}
	}

	public static int opponentDarkWater
	{
		get
		{
			return FightScreen.mOpponentDarkWater ^ UnitTrainingManager.random;
		}
		set
		{
			FightScreen.mOpponentDarkWater = (value ^ UnitTrainingManager.random);
		}
	}

	/// <summary>
	/// Encoded with BuildingReference.random rather than the UnitTrainingManager key used by the
	/// resource properties.
	/// </summary>
	public int numStars
	{
		get
		{
			return mNumStars ^ BuildingReference.random;
		}
		set
		{
			mNumStars = (value ^ BuildingReference.random);
		}
	}

	public int percentDamage
	{
		get
		{
			return mPercentDamage ^ BuildingReference.random;
		}
		set
		{
			mPercentDamage = (value ^ BuildingReference.random);
		}
	}

	/// <summary>
	/// Raw zero does not decode to zero stars (it decodes to the key), which is why Awake assigns
	/// numStars and percentDamage through their setters.
	/// </summary>
	private int mNumStars = 0;

	private int mPercentDamage = 0;

	/// <summary>
	/// Records that a star came from the town hall, so the 50% rule in ChangeTownObject may grant
	/// up to two stars instead of one.
	/// </summary>
	private bool isTownHallDamage = false;

	public override bool IsStopBattle()
	{
		return isStopBattle;
	}

	/// <summary>
	/// Set by StartFight; for a live attack EventStopBattle sends EventReturnHome instead of
	/// showing results while this is still false.
	/// </summary>
	public bool isBattleStarted
	{
		get;
		private set;
	}

	/// <summary>
	/// Captured from HUDUser when SetOpponent runs; zeroed by ResetStaticVars.
	/// </summary>
	public static int attackerTrophy = 0;

	public static int defenderTrophy = 0;

	/// <summary>
	/// Filled by objectManager.LoadFightData in Init and used for the multiplier and the floor map
	/// clone.
	/// </summary>
	private int defenderTownHallLevel = 0;

	/// <summary>
	/// Shield seconds earned by the attack: 28800 for one star, 43200 for two, 57600 for three.
	/// ChangeTownObject only raises it, and it is sent as current server time plus this value.
	/// </summary>
	private int shieldTime;

	public static bool inTutorial = false;

	public bool isStopBattle = false;

	private ChapterManager chapterManager;

	/// <summary>
	/// Keeps the prepare music from restarting on back-to-back battles; Init sets it after the
	/// first battle and EventGoToMain clears it.
	/// </summary>
	private static bool isNextBattle = false;

	public ObjectManager ObjectManager
	{
		get
		{
			return objectManager;
		}
	}

	public SoldierManager SoldierManager
	{
		get
		{
			return soldierManager;
		}
	}

	public Floor Floor
	{
		get
		{
			return floor;
		}
	}

	public FightUIManager FightUIManager
	{
		get
		{
			return uiManager;
		}
	}

	public Transform topRightRoot;

	/// <summary>
	/// Stops EventGoToMain from starting twice, because both BackToMain and SaveFightDataCallBack
	/// can start it.
	/// </summary>
	private bool calledGoToMain;

	public static float GetPassTime()
	{
		return passTime;
	}

	/// <summary>
	/// DoUpdate uses the stored value only as a flag: when it is above zero, the next time step is
	/// clamped to be non-negative and the flag is cleared.
	/// </summary>
	public override void SetTimePaused(float appTimePaused)
	{
		FightScreen.recentTimePaused = appTimePaused;
	}

	/// <summary>
	/// Writes through the setters so the backing fields hold encoded zeros rather than raw zeros.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		numStars = 0;
		percentDamage = 0;
		lootedGold = 0;
		lootedWater = 0;
		lootedDarkWater = 0;
	}

	/// <summary>
	/// Must run before Init for a live or campaign battle. It clears replay mode, resets the clocks
	/// and playback speed, stores the opponent and encoded resources, and reloads clan castle units
	/// and battle request and event state.
	/// </summary>
	public static void SetOpponent(JSONObject defenderData, string aOpponentId, string aOpponentName, int aOpponentLevel, string aOpponentClanId, string aOpponentClanName, int aOpponentClanSymbol, int aOpponentTrophy, int aOpponentGold = 0, int aOpponentWater = 0, int aOpponentDarkWater = 0, bool aIsCampaign = false, int aCampGold = 0, int aCampWater = 0, int aCampDarkWater = 0, int aCampType = 1, JSONObject clanUnits = null, int[] aBattleTrophies = null, string aBattleId = null) {
		FightScreen.isCampaign = aIsCampaign;
		FightScreen.isReplay = false;
		BattleReplay.playSpeed = 1;
		FightScreen.passTime = 0f;
		FightScreen.recentTimePaused = 0f;
		FightScreen.opponentData = defenderData;
		FightScreen.opponentId = aOpponentId;
		// If the revenge flag is already set, the id is kept apart because ResetStaticVars clears
		// opponentId; EventGoToMain later reloads with it.
		if (isRevenge) {
			FightScreen.revengeOpponentId = FightScreen.opponentId;
		}
		FightScreen.battleTrophies = aBattleTrophies;
		FightScreen.opponentLevel = aOpponentLevel;
		FightScreen.opponentName = aOpponentName;
		FightScreen.opponentClanId = aOpponentClanId;
		FightScreen.opponentClanName = aOpponentClanName;
		FightScreen.opponentClanSymbol = aOpponentClanSymbol;
		FightScreen.defenderTrophy = aOpponentTrophy;
		FightScreen.attackerTrophy = HUDUser.Instance.GetTrophies();
		FightScreen.campLootableGold = aCampGold;
		FightScreen.campLootableWater = aCampWater;
		FightScreen.campLootableDarkWater = aCampDarkWater;
		FightScreen.campType = aCampType;
		FightScreen.opponentGold = aOpponentGold;
		FightScreen.opponentWater = aOpponentWater;
		FightScreen.opponentDarkWater = aOpponentDarkWater;
		// Cleared for the new battle; SaveData sets it again once a live result has been sent.
		FightScreen.isSentSaveBattle = false;
		ClanCastle.ResetStaticVars();
		if (clanUnits != null) {
			ClanCastle.LoadData(clanUnits, true);
		}
		ServerBattleRequest.Init();
		BattleEvent.ClearData();
		// Added even if this opponent is already in the list.
		FightScreen.loadedOpponents.Add(FightScreen.opponentId);
		FightScreen.battleId = aBattleId;
	}

	/// <summary>
	/// Replay setup from raw event bytes, which are also kept in replayEventData; the clocks are
	/// not reset here.
	/// </summary>
	public static void SetReplayData(JSONObject defenderData, byte[] bEventData) {
		FightScreen.opponentData = defenderData;
		FightScreen.replayEventData = bEventData;
		BattleEvent.LoadData(bEventData);
		FightScreen.isReplay = true;
		FightScreen.isReplayReady = false;
		BattleReplay.playSpeed = 1;
	}

	/// <summary>
	/// Same as the byte overload but leaves replayEventData untouched.
	/// </summary>
	public static void SetReplayData(JSONObject defenderData, JSONObject bEventData) {
		FightScreen.opponentData = defenderData;
		BattleEvent.LoadData(bEventData);
		FightScreen.isReplay = true;
		FightScreen.isReplayReady = false;
		BattleReplay.playSpeed = 1;
	}

	public static bool isSentSaveBattle = false;

	/// <summary>
	/// Moves to state 7 and tears down the battle state. The return starts here only when the UI
	/// allows it and the return button was pressed; otherwise SaveFightDataCallBack starts it
	/// later.
	/// </summary>
	public void BackToMain() {
		BattleReplay.playSpeed = 1;
		SetState(7);
		FightScreen.opponentData = null;
		BattleEvent.ClearData();
		AudioManager.Instance.StopBattlePrepare();
		AudioManager.Instance.StopBattleMusic();
		AudioManager.Instance.StopAllMusic();
		UnitTrainingManager.PrepareUnitAfterFight();
		ClanCastle.MapTemporaryUnit();
		TileMap.ClearData();
		if (uiManager.CanBackToMain() && uiManager.returnHomeClicked) {
			// Campaign results come from the cached user instead of the server.
			if (isCampaign && GameData.IsCachedUser()) {
				backGameData = GameData.cacheUser;
			}
			if (!calledGoToMain) {
				calledGoToMain = true;
				// Passing false makes EventGoToMain forget the opponent id when it reloads.
				StartCoroutine(EventGoToMain(false));
			}
		}
	}

	/// <summary>
	/// Builds a three-item array in the order gold, water, dark water.
	/// </summary>
	public static JSONArray SaveDeductResources()
	{
		JSONArray jsonArray = new JSONArray();
		jsonArray.Add(goldDeductFromDefender);
		jsonArray.Add(waterDeductFromDefender);
		jsonArray.Add(darkWaterDeductFromDefender);
		return jsonArray;
	}

	/// <summary>
	/// Joins the ids with commas, e.g. ["a","b"] gives "a,b"; an empty list gives an empty string.
	/// </summary>
	public static string GetLoadedOpponents()
	{
		string text = string.Empty;
		for (int i = 0; i < FightScreen.loadedOpponents.Count; i++)
		{
			text += FightScreen.loadedOpponents[i];
			if (i != FightScreen.loadedOpponents.Count - 1)
			{
				text += ",";
			}
		}
		return text;
	}

	/// <summary>
	/// Clears per-battle static state, writing encoded values through their properties. It leaves
	/// isStartFight, isRevenge, revengeOpponentId, saveFightLoadErrorCode, isReplayAttackLog,
	/// showReplayPrepareTime, battleTrophies and isNextBattle as they are.
	/// </summary>
	public static void ResetStaticVars()
	{
		FightScreen.attackerTrophy = 0;
		FightScreen.defenderTrophy = 0;
		FightScreen.goldDeductFromDefender = 0;
		FightScreen.waterDeductFromDefender = 0;
		FightScreen.darkWaterDeductFromDefender = 0;
		FightScreen.playersData = null;
		FightScreen.playerReplayData = null;
		FightScreen.battleData = null;
		FightScreen.replayBuildingData = null;
		FightScreen.replayEventData = null;
		FightScreen.isReplay = false;
		FightScreen.isReplayReady = false;
		FightScreen.isHiddenTeslaShow = false;
		FightScreen.opponentData = null;
		FightScreen.opponentId = string.Empty;
		FightScreen.opponentName = null;
		FightScreen.opponentLevel = 0;
		FightScreen.opponentClanId = string.Empty;
		FightScreen.opponentClanName = null;
		FightScreen.opponentClanSymbol = 0;
		FightScreen.isCampaign = false;
		FightScreen.campLootableGold = 0;
		FightScreen.campLootableWater = 0;
		FightScreen.campLootableDarkWater = 0;
		FightScreen.campType = 0;
		FightScreen.opponentGold = 0;
		FightScreen.opponentWater = 0;
		FightScreen.opponentDarkWater = 0;
		FightScreen.revengeMatchIndex = -1;
		FightScreen.numGamePlay = 0;
		FightScreen.isTroopReleased = false;
		FightScreen.isPrepareTime = true;
		ClanCastle.ResetStaticVars();
		UnitTrainingManager.ResetStaticVars();
		FightScreen.loadedOpponents.Clear();
		FightUIManager.hasDarkWater = false;
		FightUIManager.userHasDarkWater = false;
		FightScreen.passTime = 0f;
		FightScreen.recentTimePaused = 0f;
		FightScreen.isSentSaveBattle = false;
		FightScreen.battleId = string.Empty;
		FightUIManager.storageReplay = new JSONArray();
		if (FightUIManager.Instance != null)
		{
			FightUIManager.Instance.finishSaveData = false;
		}
		FightUIManager.storageReplay = new JSONArray();
		FightScreen.inTutorial = false;
	}

	/// <summary>
	/// Takes no arguments so it can be used by name with InvokeRepeating, which StartFight sets up
	/// and the end paths cancel.
	/// </summary>
	public void SendBattleStatusRepeat()
	{
		SendBattleStatus(false);
	}

	/// <summary>
	/// Sends a live status only for a started, unstopped multiplayer fight, and skips while the UI
	/// is loading.
	/// </summary>
	public void SendBattleStatus(bool isHardQuit = false)
	{
		if (Global.isOnFightScreen && !FightScreen.isCampaign && !FightScreen.isReplay && FightScreen.isStartFight && !isStopBattle && SoldierManager != null)
		{
			if (FightUIManager.Instance.isLoading)
			{
				return;
			}
			JSONArray jSONArray = new JSONArray();
			// The hero HP array holds entry 14 and then entry 15; a -1 from SoldierManager is
			// replaced by UnitTrainingManager's stored hit points for hero 0 or 1.
			int num = SoldierManager.GetHeroHP(14);
			if (num == -1)
			{
				num = UnitTrainingManager.GetHeroHitPoint(0);
			}
			jSONArray.Add(num);
			num = SoldierManager.GetHeroHP(15);
			if (num == -1)
			{
				num = UnitTrainingManager.GetHeroHitPoint(1);
			}
			jSONArray.Add(num);
			SFSConnector.Self.SendBattleStatus(FightScreen.opponentId, FightUIManager.Instance.GetBattleData(), jSONArray, SFSConnector.GetCurrentServerTime().AddSeconds((double)shieldTime).ToString("yyyy/MM/dd HH:mm:ss"), FightScreen.revengeMatchIndex, isHardQuit, base.gameObject, "SendBattleStatusSuccess", "SendBattleStatusFail");
		}
	}

	private void SendBattleStatusSuccess()
	{
		Debug.Log("SendBattleStatusSuccess");
	}

	private void SendBattleStatusFail(int error)
	{
		Debug.Log("SendBattleStatusFail " + error);
	}

	/// <summary>
	/// Campaign results update local campaign data and are then saved. Live results are sent only
	/// if at least one unit was used, with a win meaning at least one star. With no units used,
	/// nothing goes to the server and the callback runs at once with null.
	/// </summary>
	public void SaveData(JSONObject battleData, JSONObject battleReplay)
	{
		if (FightScreen.isCampaign)
		{
			CampaignManager.UpdateCampaignData(FightScreen.campType, lootableGold, lootableWater, lootableDarkWater, numStars);
			SFSConnector.Self.SaveCampaign(battleData, base.gameObject, "SaveFightDataCallBack", "HandleErrorParse");
		}
		else if (uiManager.GetUsedUnitNum() > 0)
		{
			FightScreen.isSentSaveBattle = true;
			SFSConnector.Self.SaveAllFight(FightScreen.opponentId, numStars > 0, uiManager.gainedTrophy, SFSConnector.GetCurrentServerTime().AddSeconds((double)shieldTime).ToString("yyyy/MM/dd HH:mm:ss"), FightScreen.revengeMatchIndex, battleData, battleReplay, base.gameObject, "SaveFightDataCallBack", "HandleErrorParse");
		}
		else
		{
			SaveFightDataCallBack(null);
		}
	}

	/// <summary>
	/// Campaign returns use the cached user; live returns use the server data, which is null when
	/// nothing was sent. The return starts here if the player already pressed it before the save
	/// finished.
	/// </summary>
	public void SaveFightDataCallBack(JSONObject gameData)
	{
		if (FightScreen.isCampaign)
		{
			backGameData = GameData.cacheUser;
		}
		else
		{
			backGameData = gameData;
		}
		uiManager.finishSaveData = true;
		if (uiManager.returnHomeClicked && !calledGoToMain)
		{
			calledGoToMain = true;
			StartCoroutine(EventGoToMain(true));
		}
	}

	/// <summary>
	/// Fades out and waits 0.35 s. The opponent id is copied before ResetStaticVars clears it, and
	/// it is dropped when isAttacked is false.
	/// </summary>
	private IEnumerator EventGoToMain(bool isAttacked)
	{
		LoadingTransition.Instance.FadeOut();
		yield return new WaitForSeconds(0.35f);
		string lastOpponentId = FightScreen.opponentId;
		if (!isAttacked)
		{
			lastOpponentId = string.Empty;
		}
		FightScreen.opponentId = string.Empty;
		FightScreen.ResetStaticVars();
		FightScreen.isNextBattle = false;
		base.CancelInvoke("SendBattleStatusRepeat");
		if (FightScreen.saveFightLoadErrorCode == ServerError.NULL)
		{
			Global.backFromFight = true;
			// No data in hand, so the home screen is reloaded from the server, for the revenge
			// target if one was kept.
			if (backGameData == null)
			{
				Debug.Log("!!!!!!!!!!!!backGameData == null");
				if (FightScreen.isRevenge)
				{
					AccountManager.Self.LoadGameData(true, FightScreen.revengeOpponentId);
					FightScreen.isRevenge = false;
					FightScreen.revengeOpponentId = string.Empty;
				}
				else
				{
					AccountManager.Self.LoadGameData(true, lastOpponentId);
				}
			}
			else
			{
				if (FightScreen.isRevenge)
				{
					FightScreen.isRevenge = false;
					FightScreen.revengeOpponentId = string.Empty;
				}
				Debug.Log("backGameData != null+++++++++++++++++");
				AccountManager.Self.PrepareGoBackToGameScreen();
				AccountManager.Self.LoadDataCallback(backGameData);
			}
		}
		else
		{
			Debug.Log("saveFightLoadErrorCode != ServerError.NULL");
			FightScreen.saveFightLoadErrorCode = ServerError.NULL;
			SFSConnector.Self.RestartGame(Localization.instance.Get("TextYes"));
		}
	}

	/// <summary>
	/// Unsubscribes itself from the screen dim callback before restarting, so it runs once per
	/// subscription.
	/// </summary>
	private void RestartGameAfterWinTutorial(string data)
	{
		Director.Instance.screenDim.callbackEvent -= RestartGameAfterWinTutorial;
		SFSConnector.Self.RestartGame(Localization.instance.Get("TextYes"));
	}

	private void HandleErrorParse(int error)
	{
		Debug.Log("HandleErrorParse " + error);
	}

	/// <summary>
	/// The button name, after Utils.RemoveSortCharacters, must parse as an integer and is treated
	/// as 1-based, so a parsed 3 selects unit index 2; the UI is told whether none of that unit
	/// remain.
	/// </summary>
	public void SetTroop(GameObject obj)
	{
		int unit_type = int.Parse(Utils.RemoveSortCharacters(obj.name)) - 1;
		soldierManager.SetSoldier(UnitTrainingManager.GetUnitTypeByIndex(unit_type), unit_type);
		uiManager.SetSelectedUnit(obj, UnitTrainingManager.GetNumUnitByIndex(unit_type) <= 0);
	}

	/// <summary>
	/// Builds the screen in dependency order: cameras, pooled UI and UI manager, game camera
	/// bounds, floor, popup, unit managers, builders and object manager, then the defender layout.
	/// Static setup must already be filled by SetOpponent or SetReplayData.
	/// </summary>
	public override void Init(params object[] inputs) {
		this.backGameData = null;
		this.isUpdate = false;
        BaseStorage.storages.Clear();
        FightUIManager.hasDarkWater = false;
        Global.isClosingPopup = false;
        Global.loadingOpponent = false;
        Global.isMovingToFightScreen = false;
        double time = Network.time;
        base.Init(inputs);
        SetState(0);
        if (FightScreen.isReplay)
        {
            // Replays need playerReplayData to be set; each opponent total is that record's
            // lootable amount plus its stored amount.
            FightScreen.opponentGold = FightScreen.playerReplayData.GetInt("lootableGold") + FightScreen.playerReplayData.GetInt("gold");
            FightScreen.opponentWater = FightScreen.playerReplayData.GetInt("lootableWater") + FightScreen.playerReplayData.GetInt("water");
            FightScreen.opponentDarkWater = FightScreen.playerReplayData.GetInt("lootableDarkWater") + FightScreen.playerReplayData.GetInt("darkWater");
        }
        // child is reused as a scratch reference for each object created below.
        this.child = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(this.commonPrefabPath + "Misc/MainCamera"));
        this.child.name = "MainCamera";
        this.child.transform.parent = this.thisTransform;
        this.screenCamera = this.child.GetComponent<Camera>();
        time = Network.time;
        this.child = MyPoolManager.Spawn("TopRightUI", false, true, default(Vector3)).gameObject;
        this.child.name = "TopRightUI";
        this.child.transform.parent = this.thisTransform;
        this.child.transform.localPosition = new Vector3(0f, 3f, 0f);
        this.topRightRoot = this.child.transform;
        this.topRightRoot.gameObject.SetActive(false);
        this.child = MyPoolManager.Spawn("FightScreenUI", false, true, default(Vector3)).gameObject;
        this.child.name = "FightScreenUI";
        this.uiManager = new GameObject("FightScreenUI", new Type[]
        {
            typeof(FightUIManager)
        }).GetComponent<FightUIManager>();
        this.uiManager.transform.parent = this.thisTransform;
        this.child.transform.parent = this.uiManager.transform;
        time = Network.time;
        this.child = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(this.commonPrefabPath + "Misc/GameCamera"));
        this.child.name = "GameCamera";
        this.child.transform.parent = this.thisTransform;
        this.gameCamera = this.child.GetComponent<GameCamera>();
        // This path must exist inside the FightScreenUI prefab, since the HUD root is initialised
        // and handed to the game camera.
        HUDRoot hUDRoot = this.uiManager.transform.Find("FightScreenUI/HUDTextCamera/Anchor/HUDRoot").GetComponent<HUDRoot>();
        hUDRoot.Init();
        this.gameCamera.Init(hUDRoot, this.thisTransform.Find("MainCamera").gameObject.GetComponent<Camera>(), -512.5f, 512.5f, -384.5f, 384.5f, 100f, 384.5f, null);
        this.floor = new GameObject("Floor", new Type[]
        {
            typeof(Floor)
        }).GetComponent<Floor>();
        this.floor.transform.parent = this.thisTransform;
        Global.floorType = Floor.BG_Type.LEVEL4;
        if (FightScreen.isCampaign)
        {
            // Campaign floors are built for the level's campType; live battles use type 1.
            this.floor.Init(true, FightScreen.campType);
        }
        else
        {
            this.floor.Init(false, 1);
        }
        this.floor.cameraUseToDetectTouch = this.thisTransform.Find("MainCamera").gameObject.GetComponent<Camera>();
        this.floor.SetProperties();
        this.uiPopup = this.thisTransform.Find("FightScreenUI/FightScreenUI/Camera/Anchor/PanelPopup/Popup").GetComponent<UIPopup>();
        this.uiPopup.Init();
        NGUITools.SetActive(this.thisTransform.Find("FightScreenUI/FightScreenUI/Camera/Anchor/PanelPopup/UIObjectInfoPanel").gameObject, false);
        this.child = new GameObject();
        this.child.name = "Soldiers";
        this.child.AddComponent<UIPanel>();
        this.child.transform.parent = this.thisTransform;
        // Exactly one of battleReplay or the soldier and defender managers is created; Destroy
        // relies on soldierManager being null for replays.
        if (FightScreen.isReplay)
        {
            FightScreen.isStartFight = true;
            this.battleReplay = this.child.AddComponent<BattleReplay>();
            this.battleReplay.Init(this);
            this.totalFightTime = BattleEvent.battleTime + 0.1f;
            AudioManager.Instance.StopBattleMusic();
            AudioManager.Instance.PlayBattleMusic("start_battle");
        }
        else
        {
            FightScreen.isStartFight = false;
            this.soldierManager = this.child.AddComponent<SoldierManager>();
            this.soldierManager.Init(this.floor);
            this.defendUnitManager = this.child.AddComponent<DefendUnitManager>();
            this.defendUnitManager.Init(this.floor);
        }
        this.isBattleStarted = false;
        this.builderManager = this.child.AddComponent<BuilderManager>();
        this.builderManager.Init();
        this.objectManager = new GameObject("ObjectManager", new Type[]
        {
            typeof(ObjectManager)
        }).GetComponent<ObjectManager>();
        this.objectManager.transform.parent = this.thisTransform;
        this.objectManager.gameObject.AddComponent<UIPanel>();
        this.child = new GameObject("BorderTilesHolder");
        this.child.transform.parent = this.objectManager.transform;
        this.child.transform.localPosition = Vector3.zero;
        if (!FightScreen.isReplay && !FightScreen.isCampaign) this.PreCalculateMaxTrophy();   // the HUD may show the trophies before the village has loaded
        // Fills defenderTownHallLevel, which the multiplier below depends on.
        this.objectManager.LoadFightData(this.floor, FightScreen.opponentData, out this.defenderTownHallLevel);
        this.floor.SetObjectManager(this.objectManager);
        if (FightScreen.isReplay)
        {
            this.battleReplay.SetMapObjects();
        }
        else
        {
            this.objectManager.ShowBlockPaths(true);
            if (!FightScreen.isReplay && !FightScreen.isCampaign)
            {
                this.PreCalculateMaxTrophy();
            }
            // Attacker town hall level minus defender level picks the multiplier: 4 or more gives
            // 0.05, 3 gives 0.25, 2 gives 0.5, 1 gives 0.9 and 0 or less gives 1. For example,
            // levels 9 against 6 give 3, so 0.25.
            int num = HUDUser.Instance.GetTownHallLevel() - this.defenderTownHallLevel;
            if (num >= 4)
            {
                this.multiplier = 0.05f;
            }
            else if (num >= 3)
            {
                this.multiplier = 0.25f;
            }
            else if (num >= 2)
            {
                this.multiplier = 0.5f;
            }
            else if (num >= 1)
            {
                this.multiplier = 0.9f;
            }
            else
            {
                this.multiplier = 1f;
            }
            // Plays the prepare music only on the first battle since the last return home.
            if (!FightScreen.isNextBattle)
            {
                AudioManager.Instance.StopBattlePrepare();
                AudioManager.Instance.PlayBattlePrepare("prepare_battle");
                FightScreen.isNextBattle = true;
            }
        }
        // Fades the loading clouds in after 0.2 s.
        base.Invoke("HideClouds", 0.2f);
    }

    /// <summary>
    /// Finishes setup after the prefabs exist. Storage capacities and a 40×40 TileMap are prepared,
    /// then the defender layout is cloned into the path finder's map before BeforeSearch runs. The
    /// clock is zeroed, villagers are started, the state is set to 3, and SetFightProperties is
    /// scheduled 1.5 s later.
    /// </summary>
    public override void InitAfterLoadPrefab()
	{
		topRightRoot.gameObject.SetActive(true);
		child = new GameObject();
		child.name = "BaseStorage";
		baseStorage = child.AddComponent<BaseStorage>();
		child.transform.parent = thisTransform;
		baseStorage.UpdateStorageCapacityForFight(TileObject.Type.GOLD_STORAGE);
		baseStorage.UpdateStorageCapacityForFight(TileObject.Type.ELIXIR_STORAGE);
		baseStorage.UpdateStorageCapacityForFight(TileObject.Type.DARK_ELIXIR_STORAGE);
		TileMap.FightInit(40, 40, floor);
		pathFinder = base.gameObject.AddComponent<DijkstraFinder>();
		pathFinder.Init(floor);
        
		pathFinder.SetWallConnect(objectManager.CloneToFloorMap(pathFinder.GetBaseMap(), pathFinder.targets, multiplier, defenderTownHallLevel, this));
		// Campaign loot is copied into the instance properties here; live loot is not set in this
		// method.
		if (FightScreen.isCampaign)
		{
			lootableGold = campLootableGold;
			lootableWater = campLootableWater;
            lootableDarkWater = campLootableDarkWater;
		}
		pathFinder.BeforeSearch();
		builderManager.SetObjectManager(objectManager);
        child = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(commonPrefabPath + "Misc/FloorFace"));
		child.name = "FloorFace";
		child.transform.parent = thisTransform;
		floorFace = child.GetComponent<FloorFace>();
		floorFace.cameraUseToDetectTouch = thisTransform.Find("MainCamera").gameObject.GetComponent<Camera>();
		floorFace.Init(floor);
		uiManager.Init(this);
		if (!isReplay)
		{
			Transform transform = base.transform.Find("FightScreenUI/FightScreenUI/Camera/Anchor/Panel/MainUI/SetFight/BtnStop");
			// Hides the stop button for campaign types 1 and 2 while the tutorial is not
			// completed.
			if (transform != null && !ChapterManager.IsTutorialCompleted && (campType == 1 || campType == 2))
			{
				NGUITools.SetActive(transform.gameObject, false);
			}
			else
			{
				NGUITools.SetActive(transform.gameObject, true);
			}
			chapterManager = thisTransform.GetComponentInChildren<ChapterManager>();
			if (chapterManager != null)
			{
				chapterManager.Init();
			}
		}
		markTime = Time.realtimeSinceStartup;
		FightScreen.passTime = 0f;
		FightScreen.recentTimePaused = 0f;
		if (isCampaign)
		{
			// Campaign villager counts come from three entries of the level's unit info, started
			// as types 36, 35 and 37 in that order.
			int[] unitInfor = CampaignReference.GetUnitInfor(campType);
			if (unitInfor != null)
			{
				for (int i = 0; i < unitInfor[0]; i++)
				{
					builderManager.StartVillagerAtBattle(36);
				}
				for (int j = 0; j < unitInfor[1]; j++)
				{
					builderManager.StartVillagerAtBattle(35);
				}
				for (int k = 0; k < unitInfor[2]; k++)
				{
					builderManager.StartVillagerAtBattle(37);
				}
			}
		}
		else
		{
			// Live battles clear the fight timer text and start five fixed villager types.
			uiManager.UpdateFightTime(string.Empty, 0);
			builderManager.StartVillagerAtBattle(31);
			builderManager.StartVillagerAtBattle(32);
			builderManager.StartVillagerAtBattle(38);
			builderManager.StartVillagerAtBattle(39);
			builderManager.StartVillagerAtBattle(40);
		}
		if (isReplay)
		{
			battleReplay.ShowHeroFirst();
			preparationTime = 3f;
		}
		Global.isScreenLoaded = true;
		Global.loadPrefabInBackground = false;
		Global.delayBetweenInitPrefab = 0f;
		SetState(3);
		Invoke("SetFightProperties", 1.5f);
		StartCoroutine(startShowTutorialHand());
	}

	/// <summary>
	/// Waits until no tutorial chapter is running, then shows the tutorial hand after 0.2 s and
	/// again every 8 s.
	/// </summary>
	private IEnumerator startShowTutorialHand()
	{
		while (ChapterManager.IsRunning)
		{
			yield return null;
		}
		InvokeRepeating("ShowTutorialHand", 0.2f, 8f);
	}

	private void HideClouds()
	{
		LoadingTransition.Instance.FadeIn();
	}

	/// <summary>
	/// Replaces the touch controller and zeroes the clock again so the 1.5 s delay does not count
	/// toward preparation. Setting isUpdate hands control to DoUpdate's state-3 branch.
	/// </summary>
	private void SetFightProperties()
	{
		TouchController.Instance.Destroy();
		Global.shouldUpdateTouch = true;
		markTime = Time.realtimeSinceStartup;
		FightScreen.passTime = 0f;
		FightScreen.recentTimePaused = 0f;
		isUpdate = true;
		if (isCampaign)
		{
			builderManager.BattleStart();
		}
		if (isReplay)
		{
			battleReplay.StartReplay();
			if (!FightScreen.isReplayAttackLog)
			{
				builderManager.BattleStart();
			}
		}
	}

	/// <summary>
	/// Zeroes the replay clock so the fight timer counts from this point, and marks the replay
	/// ready so DoUpdate switches to showing the remaining time.
	/// </summary>
	public void ResetForReplay()
	{
		markTime = Time.realtimeSinceStartup;
		FightScreen.passTime = 0f;
		FightScreen.isReplayReady = true;
		if (FightScreen.isReplayAttackLog)
		{
			builderManager.BattleStart();
		}
	}

	/// <summary>
	/// Moves amount from lootable to looted without bounds checks; e.g. lootable 1000 and amount
	/// 200 leave 800, and looted grows by 200. The UI refresh runs as a coroutine; the water and
	/// dark water versions below work the same way.
	/// </summary>
	public override void ChangeLootableGold(int amount)
	{
		lootableGold -= amount;
		lootedGold += amount;
		StartCoroutine(uiManager.SetLootableResource());
	}

	public override void ChangeLootableWater(int amount)
	{
		lootableWater -= amount;
		lootedWater += amount;
		StartCoroutine(uiManager.SetLootableResource());
	}

	public override void ChangeLootableDarkWater(int amount)
	{
		lootableDarkWater -= amount;
		lootedDarkWater += amount;
		StartCoroutine(uiManager.SetLootableResource());
	}

	/// <summary>
	/// Live battles first run victory actions (if any stars), send the final battle request, end
	/// both unit managers and stop the status timer. After the delay, isStopBattle ensures the
	/// result is shown once even if several callers start this coroutine.
	/// </summary>
	public IEnumerator EventStopBattle(bool isQuitGame = false, bool shouldDelay = true)
	{
		if (!FightScreen.isReplay)
		{
			if (numStars > 0)
			{
				soldierManager.VictoryAction();
			}
			soldierManager.SendBattleRequest(true);
			soldierManager.BattleEnd();
			defendUnitManager.BattleEnd();
			base.CancelInvoke("SendBattleStatusRepeat");
		}
		// No delay when nothing was won or when the caller asks for none.
		if (!shouldDelay || numStars == 0)
		{
			effectEndTime = 0f;
		}
		yield return new WaitForSeconds(effectEndTime);
		if (ChapterManager.IsRunning)
		{
			// Clears units while a tutorial chapter is running.
			UnitTrainingManager.SetUnit(0, 0);
		}
		if (!isStopBattle)
		{
			isStopBattle = true;
			// Leaving state 3 stops DoUpdate's battle logic.
			state = 0;
			if (FightScreen.isReplay)
			{
				objectManager.EndFightSection();
				uiManager.DisplayBattleResult(numStars > 0, isQuitGame);
			}
			else if (isBattleStarted)
			{
				objectManager.EndFightSection();
				uiManager.DisplayBattleResult(numStars > 0, isQuitGame);
			}
			else
			{
				// A live attack that never started returns home without a result screen.
				uiManager.SendMessage("EventReturnHome", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// Cycles replay speed 1 → 2 → 4 → 1; any other current speed goes back to 1. The label shows,
	/// for example, "2x".
	/// </summary>
	public void EventChangeSpeed()
	{
		if (BattleReplay.playSpeed == 1)
		{
			battleReplay.SetSpeed(2);
		}
		else if (BattleReplay.playSpeed == 2)
		{
			battleReplay.SetSpeed(4);
		}
		else
		{
			battleReplay.SetSpeed(1);
		}
		uiManager.UpdatePlaySpeed(BattleReplay.playSpeed + "x");
	}

	private void StopAttackOpponentCallBack()
	{
		Debug.Log("StopAttackOpponentCallBack");
	}

	public bool IsReplayEndTime()
	{
		return passTime >= this.totalFightTime;
	}

	/// <summary>
	/// totalObjects counts registered defender objects and currentObjects those still standing;
	/// both are changed only by ChangeTownObject.
	/// </summary>
	private float totalObjects = 0f;

	private float currentObjects = 0f;

	private static float recentTimePaused = 0f;

	private UIPopup uiPopup;

	/// <summary>
	/// Before SetFightProperties only the camera moves. In state 3, the object manager may consume
	/// touches and returns how many remain for the floor, units and builders update, and then
	/// passTime advances by real time times playSpeed.
	/// </summary>
	public override void DoUpdate(float elapsedSeconds, UniTouch[] touches, int numTouches)
	{
		if (!this.isUpdate)
		{
			this.gameCamera.DoUpdate(elapsedSeconds, touches, numTouches);
		}
		else
		{
			switch (this.state)
			{
			case 0:
				break;
			case 1:
				break;
			case 3:
			{
				UniTouch touchOutObject = null;
				this.floorFace.DoUpdate(elapsedSeconds, touches, numTouches, true);
				this.gameCamera.DoUpdate(elapsedSeconds, touches, numTouches);
				numTouches = this.objectManager.DoUpdate(elapsedSeconds, touches, numTouches, true, ref touchOutObject);
				this.floor.DoUpdate(elapsedSeconds, touches, numTouches, true);
				if (FightScreen.isReplay)
				{
					this.battleReplay.DoUpdate();
				}
				else
				{
					this.soldierManager.DoUpdate();
					this.defendUnitManager.DoUpdate();
				}
				this.builderManager.DoUpdate();
				if (FightScreen.recentTimePaused > 0f)
				{
					FightScreen.passTime += Mathf.Max((float)(Time.realtimeSinceStartup - this.markTime) * BattleReplay.playSpeed, 0f);
					FightScreen.recentTimePaused = 0f;
				}
				else
				{
					FightScreen.passTime += (float)(Time.realtimeSinceStartup - this.markTime) * BattleReplay.playSpeed;
				}
				// A negative clock in live battles is repaired: below -15 it counts as the full
				// fight time (ending the battle), otherwise its sign is dropped, so -3 becomes 3.
				if (FightScreen.passTime < 0f && !FightScreen.isReplay)
				{
					if (FightScreen.passTime < -15f)
					{
						FightScreen.passTime = this.totalFightTime;
					}
					else
					{
						FightScreen.passTime = Mathf.Abs(FightScreen.passTime);
					}
				}
				this.markTime = Time.realtimeSinceStartup;
				// Campaign battles never start from the countdown; they start only when a unit is
				// placed.
				if (!FightScreen.isStartFight)
				{
					if (FightScreen.isCampaign)
					{
						this.uiManager.HideNextButton(true);
					}
					else if (FightScreen.passTime >= preparationTime)
					{
                        if (!FightScreen.isReplay)
                        {
                            uiManager.fightScript.prepareTimeText.text = Localization.instance.Get("FightScreen_BattleEndInText");
                        }
						// The overshoot is carried into the fight: a passTime of 31.2 with 30 s of
						// preparation starts with 1.2 s elapsed.
						base.StartCoroutine(this.StartFight(FightScreen.passTime - this.preparationTime));
						FightScreen.isPrepareTime = false;
					}
					else
					{
						// Shows whole seconds left, e.g. 30 - 12.4 = 17.6, shown as 17.
						uiManager.UpdatePrepareTime(Utils.GetTime((int)Math.Floor((double)(this.preparationTime - FightScreen.passTime)), 2), (int)Math.Floor((double)(this.preparationTime - FightScreen.passTime)));
					}
				}
				else if ((!FightScreen.isCampaign && !FightScreen.isReplay && FightScreen.passTime >= this.totalFightTime) || (this.soldierManager != null && this.soldierManager.IsOutOfUnit()))
				{
					this.isUpdate = false;
					base.StartCoroutine(this.EventStopBattle(false, true));
				}
				else if (!FightScreen.isCampaign)
				{
					if (FightScreen.isReplay && !FightScreen.isReplayReady)
					{
						if (FightScreen.showReplayPrepareTime)
						{
							// The replay prepare countdown adds one second, so 3 - 0.5 + 1 = 3.5
							// shows as 3.
							this.uiManager.UpdatePrepareTime(Utils.GetTime((int)Math.Floor((double)(this.preparationTime - FightScreen.passTime + 1f)), 2), (int)Math.Floor((double)(this.preparationTime - FightScreen.passTime + 1f)));
						}
					}
					else
					{
						if (this.uiManager.fightScript.prepareTimeText != null)
						{
							this.uiManager.fightScript.prepareTimeText.text = Localization.instance.Get("FightScreen_BattleEndInText");
						}
						// Remaining fight time in whole seconds, e.g. 180 - 45.7 = 134.3 shows as
						// 134.
						this.uiManager.UpdateFightTime(Utils.GetTime((int)Math.Floor((double)(this.totalFightTime - FightScreen.passTime)), 2), (int)Math.Floor((double)(this.totalFightTime - FightScreen.passTime)));
					}
				}
				break;
			}
			case 4:
				break;
			case 5:
				break;
			case 6:
				break;
			case 7:
				break;
			}
		}
	}

	/// <summary>
	/// No state does work in the fixed update.
	/// </summary>
	public override void DoFixedUpdate(float elapsedSeconds, UniTouch[] touches, int numTouches)
	{
		switch (this.state)
		{
		case 0:
			break;
		case 1:
			break;
		case 3:
			break;
		case 4:
			break;
		case 5:
			break;
		case 6:
			break;
		case 7:
			break;
		}
	}

	/// <summary>
	/// Reports every event as handled without acting on it.
	/// </summary>
	public override bool HandleEvent(int action, params object[] inputs)
	{
		return true;
	}

	/// <summary>
	/// Stores the state; the shown code uses 0 (stopped or loading), 3 (active) and 7 (leaving).
	/// </summary>
	public override void SetState(int aState)
	{
		this.state = aState;
		switch (this.state)
		{
		case 0:
			break;
		case 1:
			break;
		case 3:
			break;
		case 4:
			break;
		case 5:
			break;
		case 6:
			break;
		case 7:
			break;
		}
	}

	/// <summary>
	/// Tears down the managers built in Init; for replays soldierManager is null, so battleReplay
	/// is destroyed instead.
	/// </summary>
	public override void Destroy()
	{
		SpecialEffectManager.Instance.UnloadExpiredTween(true);
		if (this.builderManager != null)
		{
			this.builderManager.Destroy();
		}
		this.floor.Reset();
		this.objectManager.Destroy();
		if (this.soldierManager != null)
		{
			this.soldierManager.Destroy();
			this.defendUnitManager.Destroy();
		}
		else
		{
			this.battleReplay.Destroy();
		}
		this.gameCamera.hudRoot.Reset();
		Global.isMovingToFightScreen = false;
		Global.loadingOpponent = false;
	}

	public override void Pause()
	{
	}

	public override void Save()
	{
	}

	public override void Load()
	{
	}

    /// <summary>
    /// Places one unit from a tap. It is refused while a tutorial chapter runs, when no defender
    /// objects remain, and in replays. Ordinary units may not go outside the floor area; heroes and
    /// clan castle units take the tile chosen by CanDropSoldier.
    /// </summary>
    public override bool TouchFloor(Tile tile)
    {
        if (ChapterManager.IsRunning || currentObjects <= 0f)
        {
            return false;
        }
        if (!FightScreen.isReplay)
        {
            int soldierType = this.soldierManager.GetSoldierType();
            if (!SoldierReference.IsHeroesSoldierClanCastle(soldierType) && this.floor.IsTileExceedFloorArea(tile.xPos, tile.yPos))
            {
                HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_UnitCannotPlace"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
                this.objectManager.HighlightBlock(true);
                return false;
            }
            Tile tile2;
            if (SoldierReference.IsHeroesSoldierClanCastle(soldierType))
            {
                tile2 = this.objectManager.CanDropSoldier(tile, true, true);
            }
            else
            {
                tile2 = tile;
            }
            if (tile2 != null)
            {
                // StartFight does nothing if the fight has already begun, so every placement can
                // call it.
                base.StartCoroutine(this.StartFight(0f));
                this.soldierManager.AddCombatUnit(this.DetectUnitWorldPosition(tile, tile2), true);
                // The first placement of a live battle relabels the stop button.
                if (!FightScreen.isCampaign && !FightScreen.isTroopReleased)
                {
                    this.uiManager.fightScript.stopButtonMsg.transform.Find("Label").GetComponent<UILabel>().text = Localization.instance.Get("FightScreen_BtnStop");
                }
                FightScreen.isTroopReleased = true;
                FightScreen.isPrepareTime = false;
                return true;
            }
            // Reached only when CanDropSoldier found no tile. The message depends on whether this
            // unit is still in stock, other units remain, or none are left.
            if (UnitTrainingManager.HasParticularUnit(soldierType))
            {
                HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_UnitCannotPlace"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
                this.objectManager.HighlightBlock(true);
            }
            else if (UnitTrainingManager.IsRemainUnit())
            {
                HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_SelectOtherUnit"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
            }
            else
            {
                HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_NoMoreTroop"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Whether the selected unit still had stock after the last placement in the current press.
    /// </summary>
    private bool unitInStock = true;

    /// <summary>
    /// Places units repeatedly while a touch is held. A new press resets unitInStock; the result of
    /// AddCombatUnit is fed back in, and false is returned once stock runs out so the hold stops
    /// placing.
    /// </summary>
    public override bool HoldFloor(Tile tile, bool isTouchHolding = false)
    {
        if (ChapterManager.IsRunning || this.currentObjects <= 0f)
        {
            return false;
        }
        if (!isTouchHolding)
        {
            this.unitInStock = true;
        }
        if (!FightScreen.isReplay)
        {
            int soldierType = this.soldierManager.GetSoldierType();
            // Unit type 13 cannot be placed on obstacle or decoration tiles.
            if (soldierType == 13 && this.floor.IsObstacleOrDecorationTile(tile))
            {
                HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_UnitCannotPlace"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
                this.objectManager.HighlightBlock(true);
                
                return false;
            }
            Tile tile2;
            if (SoldierReference.IsHeroesSoldierClanCastle(soldierType))
            {
                tile2 = this.objectManager.CanDropSoldier(tile, true, true);
            }
            else
            {
                tile2 = tile;
            }
            if (tile2 != null)
            {
                FightUIManager.Instance.HideNextButton(true);
                base.StartCoroutine(this.StartFight(0f));
                this.unitInStock = this.soldierManager.AddCombatUnit(this.DetectUnitWorldPosition(tile, tile2), this.unitInStock);
                if (!FightScreen.isCampaign && !FightScreen.isTroopReleased)
                {
                    this.uiManager.fightScript.stopButtonMsg.transform.Find("Label").GetComponent<UILabel>().text = Localization.instance.Get("FightScreen_BtnStop");
                }
                FightScreen.isTroopReleased = true;
                FightScreen.isPrepareTime = false;
                if (this.unitInStock ==  false) {
                    return false;
                }
                return true;
            }
            // The refusal message appears only for a new press, not on every repeat of a held
            // touch.
            if (!isTouchHolding)
            {
                HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_UnitCannotPlace"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
                this.objectManager.HighlightBlock(true);
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Uses only the tile that was found; the tapped tile does not affect the position.
    /// </summary>
    private Vector3 DetectUnitWorldPosition(Tile tappedTile, Tile foundTile)
	{
        Vector3 result = this.floor.TileToWorld(foundTile, 0f);
		return result;
	}

	/// <summary>
	/// Fades the hand from alpha 1 to 0 over one second, then hides its object.
	/// </summary>
	private void HideTutorialHand()
	{
		Transform trans = base.transform.Find("ObjectManager/TutorialHand");
		if (trans != null)
		{
			ChapterManager.TweenAlpha(trans.Find("Hand").gameObject, 1f, 0f, 1f, delegate
			{
				NGUITools.SetActiveSelf(trans.gameObject, false);
			});
		}
	}

	/// <summary>
	/// While the tutorial flag is set, the hand and help text are created on first use (campType 2
	/// picks a different hand prefab and position), shown, and hidden again after 3.5 s. When the
	/// flag is off, both timers are cancelled and both objects hidden.
	/// </summary>
	private void ShowTutorialHand()
	{
		if (ChapterManager.IsShowTutorialHand)
		{
			Transform transform = base.transform.Find("ObjectManager/TutorialHand");
			GameObject gameObject = null;
			if (transform == null)
			{
				transform = base.transform.Find("ObjectManager");
				gameObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load((campType != 2) ? "Prefabs/TileObjects/Misc/Tutorial/HandMove_Sniper" : "Prefabs/TileObjects/Misc/Tutorial/HandMove_SoldierMer"));
				gameObject.name = "TutorialHand";
				gameObject.transform.parent = transform;
				gameObject.transform.localPosition = ((campType != 2) ? new Vector3(-200f, 0f, -50f) : new Vector3(-40f, 0f, -55f));
				gameObject.transform.Find("Hand").GetComponent<Renderer>().sharedMaterial.mainTexture = (Texture)Resources.Load("Prefabs/TileObjects/Misc/Tutorial/TalkingCharacter/atlas0");
			}
			NGUITools.SetActiveSelf(transform.gameObject, true);
			Invoke("HideTutorialHand", 3.5f);
			transform = base.transform.Find("FightScreenUI/FightScreenUI/Camera/Anchor/TutorialHelptext");
			if (transform == null)
			{
				transform = base.transform.Find("FightScreenUI/FightScreenUI/Camera/Anchor");
				gameObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Screens/UI/TutorialHelptext"));
				gameObject.name = "TutorialHelptext";
				gameObject.transform.parent = transform;
				gameObject.transform.localPosition = new Vector3(0f, -240f, 0f);
				gameObject.transform.eulerAngles = new Vector3(0f, 0f, 0f);
				gameObject.transform.localScale = new Vector3(0.35f, 0.35f, 1f);
			}
		}
		else
		{
			base.CancelInvoke("ShowTutorialHand");
			base.CancelInvoke("HideTutorialHand");
			Transform transform2 = base.transform.Find("ObjectManager/TutorialHand");
			if (transform2 != null)
			{
				NGUITools.SetActiveSelf(transform2.gameObject, false);
			}
			transform2 = base.transform.Find("FightScreenUI/FightScreenUI/Camera/Anchor/TutorialHelptext");
			if (transform2 != null)
			{
				NGUITools.SetActiveSelf(transform2.gameObject, false);
			}
			ChapterManager.IsShowTutorialHand = false;
		}
	}

	/// <summary>
	/// Clears and hides the tutorial hand, then starts the fight once per battle. A carried-in time
	/// above 120 s restarts the game instead; 1 s or less starts the clock at zero. It starts
	/// builders, records the hero, hides block paths, switches music and begins periodic status
	/// sends.
	/// </summary>
	private IEnumerator StartFight(float spendTime = 0f)
	{
		ChapterManager.IsShowTutorialHand = false;
		ShowTutorialHand();
		if (!FightScreen.isStartFight)
		{
			if (UIPopup.Instance != null)
			{
				UIPopup.Instance.CloseAll();
			}
			if (spendTime > 120f)
			{
				FightScreen.isStartFight = true;
                SFSConnector.Self.RestartGame(Localization.instance.Get("TextYes"));
				yield break;
			}
			if (spendTime > 1f)
			{
				FightScreen.passTime = spendTime;
			}
			else
			{
				FightScreen.passTime = 0f;
			}
			markTime = Time.realtimeSinceStartup;
			FightScreen.isStartFight = true;
			uiManager.UpdatePrepareTime(string.Empty, 0);
			isBattleStarted = true;
			uiManager.HideNextButton(true);
			builderManager.BattleStart();
			defendUnitManager.RecordHero();
			objectManager.HideBlockPaths(true);
			AudioManager.Instance.FadeOutBattlePrepare();
			AudioManager.Instance.PlayBattleMusic("start_battle");
			base.InvokeRepeating("SendBattleStatusRepeat", (float)GameConstants.SEND_BATLLE_STATUS_FIRST_TIME_SECONDS, (float)GameConstants.SEND_BATLLE_STATUS_SECONDS);
		}
		yield return null;
	}

	public override SoldierManager GetSoldierManager()
	{
		return soldierManager;
	}

	public override DefendUnitManager GetDefendUnitManager()
	{
		return defendUnitManager;
	}

	public BattleReplay GetBattleReplay()
	{
		return battleReplay;
	}

	public override void UpdateTroopText(int soldierIndex)
	{
		uiManager.UpdateTroopText(soldierIndex);
	}

	/// <summary>
	/// A positive strength registers a new object in both counters; zero or less records one
	/// destroyed.
	/// </summary>
	public override void ChangeTownObject(float strength, bool isTownHall)
	{
		if (strength > 0f)
		{
			totalObjects += 1f;
			currentObjects += 1f;
		}
		else
		{
			currentObjects -= 1f;
			// Destroying the town hall is worth a star, up to three.
			if (isTownHall && numStars < 3)
			{
				isTownHallDamage = true;
				numStars++;
				uiManager.DisplayStars(numStars);
			}
			if (uiManager != null)
			{
				percentDamage = TownDamagePercentage();
				// Full destruction gives three stars; if the last object was the town hall on two
				// stars, the end delay becomes 5 s.
				if (percentDamage == 100)
				{
					if (numStars == 2 && isTownHall)
					{
						effectEndTime = 5f;
					}
					numStars = 3;
					uiManager.DisplayStars(numStars);
				}
				else if (percentDamage >= 50)
				{
					// Reaching 50% gives one more star, capped at two when the town hall already
					// gave one and at one otherwise; e.g. 10 of 20 objects destroyed is 50%.
					if ((isTownHallDamage && numStars < 2) || (!isTownHallDamage && numStars < 1))
					{
						numStars++;
						uiManager.DisplayStars(numStars);
					}
				}
				
                // Shield time only rises to the tier earned by the stars; fly text appears only in
                // live battles.
                if (numStars >= 3 && shieldTime < 57600)
				{
					if (!isCampaign && !isReplay)
					{
						HUDRoot.Instance.AddFlyText(screenCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.8f, 0f)), StringProcessor.GetProcessString("FlyText_ActiveShield2", true), Color.white, 1f, 1f, false, 1f, 0f, 0.55f, 0f, true);
					}
					shieldTime = 57600;
				}
                else if (numStars == 2 && shieldTime < 43200)
				{
					if (!isCampaign && !isReplay)
					{
						HUDRoot.Instance.AddFlyText(screenCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.8f, 0f)), StringProcessor.GetProcessString("FlyText_ActiveShield1", true), Color.white, 1f, 1f, false, 1f, 0f, 0.55f, 0f, true);
					}
					shieldTime = 43200;
				}
                else if (numStars == 1 && shieldTime == 0)
				{
					if (!isCampaign && !isReplay)
					{
						HUDRoot.Instance.AddFlyText(screenCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.8f, 0f)), StringProcessor.GetProcessString("FlyText_ActiveShield", true), Color.white, 1f, 1f, false, 1f, 0f, 0.55f, 0f, true);
					}
                    shieldTime = 28800;
				}
				uiManager.UpdateOverralDamage(numStars, percentDamage);
				// Hidden teslas appear once damage first reaches 50%.
				if (!isHiddenTeslaShow && percentDamage >= 50)
				{
					isHiddenTeslaShow = true;
					objectManager.ShowHiddenTelsa();
				}
			}
		}
	}

	/// <summary>
	/// Share of registered objects destroyed, truncated: with 40 registered and 13 standing, 27 /
	/// 40 × 100 = 67.5 gives 67.
	/// </summary>
	public override int TownDamagePercentage()
	{
		return (int)((totalObjects - currentObjects) / totalObjects * 100f);
	}

	/// <summary>
	/// Needs battleTrophies to have at least four entries.
	/// </summary>
	public void PreCalculateMaxTrophy()
	{
		winTrophy = battleTrophies[2];
		lostTrophy = battleTrophies[3];
	}

	/// <summary>
	/// A loss returns lostTrophy; a win needs at least one star and reads battleTrophies[numStars -
	/// 1], so two stars read entry 1.
	/// </summary>
	public int CalculateTrophy(bool isWin)
	{
		if (!isWin)
		{
			return lostTrophy;
		}
		return battleTrophies[numStars - 1];
	}

	public override void HiddenDartBlowerShow()
	{
		soldierManager.HiddenDartBlowerShow();
	}

	/// <summary>
	/// Updates the path finder's targets. When no objects remain the battle stops and the timer
	/// shows "0s"; otherwise the soldier manager is told which object fell.
	/// </summary>
	public override void ItemDestroy(Tile tile, int numTilesOneSideOccupied, int objectIndex, bool isWallObject)
	{
		pathFinder.TargetDestroy(tile, numTilesOneSideOccupied, objectIndex, isWallObject);
		if (currentObjects <= 0f)
		{
			base.StartCoroutine(EventStopBattle(false, true));
			isUpdate = false;
			uiManager.UpdateFightTime("0s", 0);
		}
		else
		{
			soldierManager.ItemDestroy(objectIndex, isWallObject);
		}
	}

	/// <summary>
	/// True only for a live attack on the fight screen, not for campaigns or replays.
	/// </summary>
	public static bool IsMultiplayBattle()
	{
		return Global.isOnFightScreen && !FightScreen.isCampaign && !FightScreen.isReplay;
	}

	public void SpawnHeroSkill(int skillType, int skillLevel)
	{
		soldierManager.StartHeroSkill(skillType, skillLevel);
	}
}
