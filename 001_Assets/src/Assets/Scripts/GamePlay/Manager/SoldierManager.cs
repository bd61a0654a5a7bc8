/*
 * Deploys the attacking side's troops, clan castle contents and spells during a fight, and tracks
 * how many of each slot have been used. AddCombatUnit is the entry point: it checks stock for the
 * slot chosen through SetSoldier, counts the use, and then branches on soldierType. Type 13 places
 * a castle bunker and releases its clan troops through staggered coroutines, types from 16 up
 * start a spell, and the rest go through AddSoldier. Each deployment except types 14 and 15 is
 * queued in ServerBattleRequest and sent to the server, with a time throttle and a flag that
 * blocks resending until a callback runs. Spells fill a SpellData slot, spawn an effect plus a
 * SpellStrike component, and apply their results through the *SpellEffect methods against
 * listSoldiers or the defending side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class SoldierManager : UnitManager {

	private SoldierBaseObject s;
	private int soldierIndex;
	private int spellIndex;
	private bool isRemoveCastleClan;
	private bool isAddingCastleClanUnit;
	private float lightSpellTime;
	/// <summary>
	/// Static, so it is shared by every instance and outlives a battle, which is why SubStart
	/// clears it. It is indexed by soldierIndex and holds the per-slot use count.
	/// </summary>
	public static int[] usedUnits = new int[24];
	
	/// <summary>
	/// Filled by SpellReference.SetProperties in StartSpell, with one slot per spell kind. The
	/// effect methods read it later, so a slot holds the stats of the latest cast of that kind.
	/// </summary>
	public struct SpellData {
		public int numStrike;
		public float damageRadius;
		public int hitDamage;
		public int damageBoost;
		public int speedBoost;
		public int sizeLimit;
		public int strikeArea;
		public int effectTime;
		public Tile attackTile;
	};
	/// <summary>
	/// Slot index is soldierType - 16, so the five slots cover spell types 16 to 20.
	/// </summary>
	private SpellData[] listSpell = new SpellData[5];
	/// <summary>
	/// Fallback durations in seconds, used in AddOtherSpell when the level-based duration is 1 or
	/// less. spellTime[0] also sets the bomb and freeze window in StartSpell.
	/// </summary>
	private int[] spellTime = {5, 14, 20, 10, 15};
	private EffectReference.Type[] spellType = new EffectReference.Type[5];
	private List<SpellEffect> spellEffects = new List<SpellEffect>();
	private DefendUnitManager defendUnitManager;
	protected GameCamera gameCamera;
	private Tile majilisTile;
	/// <summary>
	/// Stays null until the first send, so the first request is never throttled.
	/// </summary>
	private DateTime? lastSendTroopTime;  // limit send battle troop event
	/// <summary>
	/// Goes false while a troop send waits for its success or error callback.
	/// </summary>
	private bool canSendBattleRequest = true;
	/// <summary>
	/// Extra seconds added to the freeze spell's effect duration in AddOtherSpell.
	/// </summary>
	private float Freeze_Spell_OffsetTime = 2.0f;
	
	public override void SubStart() {
		majilisTile = null;
		isRemoveCastleClan = false;
		lightSpellTime = 0;
		canSendBattleRequest = true;
		
		// The static counts would otherwise carry over from the previous battle.
		Array.Clear(usedUnits, 0, usedUnits.Length);
		
		spellType[0] = EffectReference.Type.AirSupportBombCrateLands;
		spellType[1] = EffectReference.Type.AirSupportHealingCrateLands;
		spellType[2] = EffectReference.Type.AirSupportRageCrateLands;
		spellType[3] = EffectReference.Type.AirSupportJumpCrateLands;
		spellType[4] = EffectReference.Type.AirSupportFreeze;

		defendUnitManager = null;
		
		// find FightScreen - game camera to avoid Find calls
		gameCamera = (Director.Instance.currentScreen as FightScreen).gameCamera;
	}
	
	void OnDisable () {
	}
	
	// update unit number of both local and network when take a unit
	public bool AddCombatUnit(Vector3 addPos, bool unitInStock = true) {
		// Out of stock: the message is shown only when unitInStock is true, but the call returns
		// false either way and nothing is spawned or sent.
		if(UnitTrainingManager.GetNumUnitByIndex(soldierIndex) <= 0) {
			if(unitInStock) {
				if(UnitTrainingManager.IsRemainUnit()) {
					HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_SelectOtherUnit"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
				}
				else {
					HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_NoMoreTroop"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
				}
			}
			return false;
		}
		
		// Counts the use and refreshes the troop text before any spawning.
		UpdateUnitUI();

		// Get next troop
		if(!SoldierReference.IsSoldier(soldierType))		// Non-solder unit
		{
			if(soldierType == 13)
			{
				// clan unit
				combatUnit = MyPoolManager.Spawn("Bunker", false, true, default(Vector3));
				
				Utils.SetLayerRecursively(combatUnit.gameObject, "Default");
				
				BuildingPrefab prefab = combatUnit.GetComponent<BuildingPrefab>();
				prefab.Init("Bunker");
				prefab.SetLevel(10, false);
				prefab.HideAllShadow();
				
				// Receives the event id through the out parameter.
				int unitId = 1;
				BattleEvent.StartTroopEvent(soldierType, UnitTrainingManager.GetUnitLevel(13), 0, false, addPos, Vector3.zero, out unitId);

				combatUnit.position = addPos;
				combatUnit.parent = thisTransform;
				
				// store the majilis tile so that we dont have to calculate it every time it's checked
				majilisTile = floor.WorldToTile(addPos.x, addPos.z);
				
				// Castle contains clan troops. The amount of clan troops depend on how many exist
				int cvCount = 0;
				// existClanUnits holds 1-based indices into clanUnits, with 0 for an empty slot,
				// hence the -1 below.
				for(int i=0; i<UnitTrainingManager.existClanUnits.Length; i++)
				{
					if(UnitTrainingManager.existClanUnits[i] > 0)
					{
						int u_type = UnitTrainingManager.clanUnits[UnitTrainingManager.existClanUnits[i]-1].unitType;
						int u_level = UnitTrainingManager.clanUnits[UnitTrainingManager.existClanUnits[i]-1].unitLevel;
						cvCount++;
						for(int j=0; j < UnitTrainingManager.clanUnits[UnitTrainingManager.existClanUnits[i]-1].quantity; j++)
						{
							isAddingCastleClanUnit = true;
							// Troops are staggered by group and by position in the group. For
							// example, the second group's first troop waits 0.2*2 + 0.04*1 = 0.44
							// s.
							StartCoroutine(CastleClanUnit(addPos, cvCount, j+1, u_type, u_level));
						}
					}
				}
				
				// Keeps isAddingCastleClanUnit true for 3 seconds so IsOutOfUnit cannot report the
				// attack as finished while clan troops are still due to spawn.
				Invoke("FinishAddingCastleUnit", 3.0f);
				
				// reset castle troop
				UnitTrainingManager.ReleaseCastle();
			}
			else if(soldierType >= 16)
			{
				StartSpell(addPos);
			}
			else
			{
				AddSoldier(addPos, soldierType, UnitTrainingManager.GetUnitLevel(soldierType));
			}
			
			QueueBattleRequest(soldierType);
			return true;
		}
			
		// Soldier

		AddSoldier(addPos, soldierType, UnitTrainingManager.GetUnitLevel(soldierType));

		QueueBattleRequest(soldierType);

        return true;
	}
	
	void FinishAddingCastleUnit()
	{
		isAddingCastleClanUnit = false;
	}
	
	public override bool IsMajilisTile(Tile compareTile)
	{
		if(compareTile == null || majilisTile == null)
			return false;
		return majilisTile.IsEqual(compareTile);
	}
	
	/// <summary>
	/// Hero types 14 and 15 are never queued for the server troop request.
	/// </summary>
	void QueueBattleRequest(int unitType)
	{
		if(unitType == 14 || unitType == 15)
			return;
		
		ServerBattleRequest.Add(unitType);
		SendBattleRequest();
	}
	
	void SendBattleRequest() {
		SendBattleRequest(false);
	}
	
	public void SendBattleRequest(bool force = false) {
		Utils.Log("SendBattleRequest");
		
		if(!canSendBattleRequest)
			return;
		
		if(!ServerBattleRequest.ShouldSend()) {
			return;
		}
		
		DateTime current = SFSConnector.GetCurrentServerTime();
		// Unless forced, a send within GameConstants.SEND_TROOP_SECONDS of the previous one
		// returns without sending.
		if(!force && lastSendTroopTime != null && (current.Subtract(lastSendTroopTime.Value).TotalSeconds <= GameConstants.SEND_TROOP_SECONDS))
			return;
		
		// Blocks every further send until SendBattleRequestSuccess or SendBattleRequestError runs.
		// Those are passed by name together with this gameObject.
		canSendBattleRequest = false;
		lastSendTroopTime = current;
		
		var units = ServerBattleRequest.GetAll().ToString();
		SFSConnector.Self.SendBattleTroops(units, gameObject, "SendBattleRequestSuccess", "SendBattleRequestError");
	}
	
	void SendBattleRequestSuccess() {
		canSendBattleRequest = true;
	}
	
	void SendBattleRequestError(int errorCode) {
		Utils.Log(ServerError.ToString(errorCode));
		canSendBattleRequest = true;
	}
	
	void StartAttackOpponentCallBack() {
	}
	
	IEnumerator CastleClanUnit(Vector3 addPos, int index, int subIndex, int sType, int sLevel)
	{
		// Delay in seconds set by the castle group index and the troop's position within it.
		yield return new WaitForSeconds(0.2f*index + 0.04f*subIndex);
		AddSoldier(addPos, sType, sLevel);
	}
	
	public override SoldierBaseObject AddSkeleton(int unitType, int unitLevel, Vector3 spawnPos, int parentId)
	{
		AddSoldier(spawnPos, unitType, unitLevel, parentId);
		
		// s is the component that the inner AddSoldier has just assigned.
		return s;
	}

	public void AddSoldier(Vector3 addPos, int sType, int sLevel)
	{
		AddSoldier(addPos, sType, sLevel, -1);
	}
	
	private void AddSoldier(Vector3 addPos, int sType, int sLevel, int parentId) {
		bool flyUnit = false;

		// The prefab name comes from SoldierReference.prefabNames, indexed by unit type.
		combatUnit = MyPoolManager.Spawn(SoldierReference.prefabNames[sType], false, true, default(Vector3));
		dortefenCharacter = combatUnit.GetComponent<DortefenCharacter>();
		dortefenCharacter.Init(sType, sLevel);
		
		// Picks the behaviour component by unit type. Only types 5, 8 and 10 are marked as flying,
		// and unlisted types get SoldierGround.
		switch(sType) {
			case 4:
				s = combatUnit.gameObject.AddComponent<SoldierWallBreaker>();
				break;
			case 7:						
				s = combatUnit.gameObject.AddComponent<SoldierHealer>();
				break;
			case 1:
			case 6:
			case 15:
				s = combatUnit.gameObject.AddComponent<SoldierShooting>();
				break;
			case 5:
			case 8:
			case 10:
				s = combatUnit.gameObject.AddComponent<SoldierFly>();
				flyUnit = true;
				break;
			case 23:
				s = combatUnit.gameObject.AddComponent<SoldierWitch>();
				(s as SoldierWitch).SetSoldierManager(this);
				break;
			default:
				s = combatUnit.gameObject.AddComponent<SoldierGround>();
				break;
		}
		
		// The healer (type 7) is bound to this manager, which holds the attacking soldiers. Every
		// other type is bound to the defending side's manager.
		if(sType == 7)
		{
			s.SetManager(this);
		}
		else
		{
			s.SetManager(Director.Instance.CurrentScreen.GetDefendUnitManager());
		}
		
		// Set up hero
		if(sType == 14 || sType == 15)
		{
			SoldierHero sHero = combatUnit.gameObject.AddComponent<SoldierHero>();
			sHero.SetManager(this, s, dortefenCharacter);
		}
		
		AddSoldierToList(s, addPos, sType, sLevel, flyUnit);
	}
	
	public override void UpdateHeroBlood(SoldierBaseObject s, int sType)
	{
		// Hero type 14 reads hit points from hero index 0, and type 15 from index 1.
		if(sType == 14)
		{
			s.SetHitPoint(UnitTrainingManager.GetHeroHitPoint(0));
		}
		if(sType == 15)
		{
			s.SetHitPoint(UnitTrainingManager.GetHeroHitPoint(1));
		}
	}
	
	public void UpdateUnitUI()
	{
		if(soldierType == 13) // Castle
		{
			// The castle slot counts once: usedUnits is set to 1, and the flag stops later calls
			// from touching it.
			if(!isRemoveCastleClan) {
				isRemoveCastleClan = true;
				
				usedUnits[soldierIndex] = 1;
				
				// Troop text slots are numbered from 1, one above soldierIndex.
				Director.Instance.currentScreen.UpdateTroopText(soldierIndex + 1);
			}
		}
		else
		{
			usedUnits[soldierIndex]++;
		
			Director.Instance.currentScreen.UpdateTroopText(soldierIndex + 1);
		}
	}
	
	public void StartSpell(Vector3 addPos) {
		// For example, soldierType 18 gives index 2, which SubStart maps to the rage crate effect.
		spellIndex = soldierType - 16;
		
		float strikeIntervalInitial = 0;
		
		SpellReference.SetProperties(	soldierType,
										UnitTrainingManager.GetUnitLevel(soldierType),
										out listSpell[spellIndex].strikeArea,
										out strikeIntervalInitial,
										out listSpell[spellIndex].numStrike,
										out listSpell[spellIndex].effectTime,
										out listSpell[spellIndex].damageRadius,
										out listSpell[spellIndex].hitDamage,
										out listSpell[spellIndex].damageBoost,
										out listSpell[spellIndex].speedBoost,
										out listSpell[spellIndex].sizeLimit);
		
		listSpell[spellIndex].attackTile = floor.WorldToTile(addPos.x, addPos.z);
		
		// Types 16 and 20 (slots 0 and 4) fetch the defending manager lazily, because
		// LightingSpellEffect and FreezeSpellEffect use it. They also extend IsOutOfUnit's wait by
		// spellTime[0], which is 5 seconds past the cast.
		if(soldierType == 16 || soldierType == 20)
		{
			if(defendUnitManager == null)
				defendUnitManager = Director.Instance.CurrentScreen.GetDefendUnitManager();

			lightSpellTime = (float)Network.time + spellTime[0];
		}
		
		AddOtherSpell(spellIndex, strikeIntervalInitial);
	}
	
	IEnumerator ScreenShake() {
		yield return new WaitForSeconds(3.0f);
		gameCamera.Shake(0.5f, new Vector3(3f,3f,3f), ShakeType.ALL_AXIS);
	}
	
	public void AddOtherSpell(int sIndex, float strikeInterval) {
		combatUnit = EffectManager.Instance.AddAndReturn(spellType[sIndex], thisTransform.position);
		spellEffects.Add(combatUnit.gameObject.AddComponent<SpellEffect>());
		// The level-based duration applies, plus 2 seconds for freeze (type 20).
		int effectTime = SpellLevelReference.GetSpellDuration(soldierType, UnitTrainingManager.GetUnitLevel(soldierType));
		if(soldierType == 20)
		{
			effectTime += (int)Freeze_Spell_OffsetTime;
		}
		// With a level duration of 1 or less, the fixed table applies. A heal (index 1) would then
		// last 14.
		spellEffects[spellEffects.Count-1].Init((effectTime > 1) ? effectTime : spellTime[sIndex]);

		Vector3 position = floor.TileToWorld(listSpell[sIndex].attackTile.xPos, listSpell[sIndex].attackTile.yPos, 0);
		
		// Lifts the effect above the floor's maximum depth so it draws over the map.
		position.y = combatUnit.transform.position.y + Floor.Instance.GetMaxZDepth();
		combatUnit.transform.position = position;
		
		// Each cast adds a new SpellStrike to this manager's object and hands it the strike count,
		// area, interval, target tile and this manager.
		SpellStrike spellStrike = gameObject.AddComponent<SpellStrike>();
		spellStrike.Init(	sIndex, 
							soldierType, 
							listSpell[sIndex].numStrike, 
							listSpell[sIndex].strikeArea, 
							strikeInterval, 
							listSpell[sIndex].attackTile, 
							combatUnit.transform.position,
							this,
							effectTime);											
							
		BattleEvent.SpellEvent(sIndex, combatUnit.transform.position, effectTime);
	}
	
	public void LightingSpellEffect(int tileX, int tileY) // Air Bomb
	{
		spellIndex = 0;
		// TileMap takes tile coordinates less the floor offsets, while the defending manager takes
		// the raw tile.
		TileMap.AreaDamageBuilding(tileX - floor.GetXTileOffset(), tileY - floor.GetYTileOffset(), listSpell[spellIndex].hitDamage, -1, 0);
		defendUnitManager.AreaDamageByTile(listSpell[spellIndex].hitDamage, new Tile(tileX, tileY), 2, 2, true);
	}
	
	public void HealSpellEffect(Vector3 spellPos) // Air Heal
	{
		spellIndex = 1;
		
		// Only the first 10 units healed get true as the last GetHeal argument.
		int effectNumber = 0;
		float distance = 0.0f;
		Tile spellTile = floor.WorldToTile(spellPos.x, spellPos.z);
		
		Tile unitTile;
		for(int i = 0; i < numSoldierInList; i++)
		{
			if(listSoldiers[i] == null || listSoldiers[i].IsDie())
				continue;
				
			unitPos = listSoldiers[i].GetCurrentPos();
			unitTile = floor.WorldToTile(unitPos.x, unitPos.z);
			// Straight-line distance in tiles. For example, a unit 3 tiles across and 4 up from
			// the spell tile is 5 away and is healed if damageRadius is at least 5.
			distance = new Vector2(spellTile.xPos - unitTile.xPos, spellTile.yPos - unitTile.yPos).magnitude;
			if (distance <= listSpell[spellIndex].damageRadius) 
			{
				listSoldiers[i].GetHeal(listSpell[spellIndex].hitDamage, true, false, effectNumber < 10 ? true : false);
				effectNumber++;
			}
		}
	}
	
	public void JumpSpellEffect(Vector3 spellPos)
	{
		spellIndex = 3;

		float distance = 0.0f;
		Tile spellTile = floor.WorldToTile(spellPos.x, spellPos.z);
		
		Tile unitTile;
		for(int i = 0; i < numSoldierInList; i++)
		{
			// Flying units are skipped.
			if(listSoldiers[i] == null || listSoldiers[i].IsDie() || listSoldiers[i].IsFlyUnit())
				continue;
				
			unitPos = listSoldiers[i].GetCurrentPos();
			unitTile = floor.WorldToTile(unitPos.x, unitPos.z);
			distance = new Vector2(spellTile.xPos - unitTile.xPos, spellTile.yPos - unitTile.yPos).magnitude;
			if (distance <= listSpell[spellIndex].damageRadius) 
			{
				listSoldiers[i].JumpEffect(listSpell[spellIndex].effectTime);
			}
		}
		
		// Each call uses up one of this cast's strikes.
		listSpell[spellIndex].numStrike--;
	}
	
	public void JumpSpellEffectToBuilding(int tileX, int tileY)
	{
		// Duration comes from the spell level, not from listSpell, and the radius is truncated to
		// whole tiles.
		int effectTime = SpellLevelReference.GetSpellDuration((int)SpellReference.Type.JUMP, UnitTrainingManager.GetUnitLevel((int)SpellReference.Type.JUMP));
		
		spellIndex = 3;
		
		TileMap.AreaJumpBuilding(tileX - floor.GetXTileOffset(), tileY - floor.GetYTileOffset(), 
			effectTime, (int)listSpell[spellIndex].damageRadius);
	}

	public void RageSpellEffect(Vector3 spellPos)
	{
		spellIndex = 2;
		
		float distance = 0.0f;
		Tile spellTile = floor.WorldToTile(spellPos.x, spellPos.z);
		
		Tile unitTile;
		for(int i = 0; i < numSoldierInList; i++)
		{
			if(listSoldiers[i] == null || listSoldiers[i].IsDie())
				continue;
				
			unitPos = listSoldiers[i].GetCurrentPos();
			unitTile = floor.WorldToTile(unitPos.x, unitPos.z);
			distance = new Vector2(spellTile.xPos - unitTile.xPos, spellTile.yPos - unitTile.yPos).magnitude;
			if (distance <= listSpell[spellIndex].damageRadius) 
			{
				listSoldiers[i].BoostEffect(0, listSpell[spellIndex].damageBoost, listSpell[spellIndex].speedBoost, listSpell[spellIndex].effectTime, 0);
			}
		}
	}
	
	public void FreezeSpellEffect(int tileX, int tileY) // Freeze
	{
		int effectTime = SpellLevelReference.GetSpellDuration((int)SpellReference.Type.FREEZE, UnitTrainingManager.GetUnitLevel((int)SpellReference.Type.FREEZE));
		
		spellIndex = 4;
		
		TileMap.AreaFreezeBuilding(tileX - floor.GetXTileOffset(), tileY - floor.GetYTileOffset(), effectTime, (int)listSpell[spellIndex].damageRadius);
		
		// Freeze defense units
		defendUnitManager.AreaDamageByFreeSpell(new Tile(tileX, tileY), listSpell[spellIndex].damageRadius, effectTime);
	}
	
	/// <summary>
	/// Boosts only living units of the given type within damageRadius tiles of the skill position.
	/// </summary>
	public void HeroSkillEffect(int affectedUnitType, Vector3 skillPos, int damageRadius, int damageBoost, int speedBoost, int effectTime)
	{
		float distance = 0.0f;
		Tile skillTile = floor.WorldToTile(skillPos.x, skillPos.z);
		
		Tile unitTile;
		for(int i = 0; i < numSoldierInList; i++)
		{
			if(listSoldiers[i] == null || listSoldiers[i].IsDie() || listSoldiers[i].unitType != affectedUnitType)
				continue;
			
			unitPos = listSoldiers[i].GetCurrentPos();
			unitTile = floor.WorldToTile(unitPos.x, unitPos.z);
			distance = new Vector2(skillTile.xPos - unitTile.xPos, skillTile.yPos - unitTile.yPos).magnitude;
			if(distance <= damageRadius) 
			{
				listSoldiers[i].BoostEffect(damageBoost, 0, speedBoost, effectTime, 0);
			}
		}
	}
	
	public override void SubUpdate () {
		// Stepping i back after RemoveAt keeps the next effect from being skipped.
		for(int i = 0; i < spellEffects.Count; i++) {
			if(spellEffects[i].CheckExpire()) {
				spellEffects.RemoveAt(i);
				i--;
			} 
		}
	}
	
	public override void EndEffect () {
		// Spell
		for(int i = 0; i < spellEffects.Count; i++) {
			// Each effect is told the battle ended before the list is emptied.
			spellEffects[i].BattleEnd();
		}
		spellEffects.Clear();
	}
	
	public void ItemDestroy(int objectIndex, bool wallDestroy) {
		// Forwards the destroyed object to every listed soldier.
		for(int i=0; i<numSoldierInList; i++) {
			listSoldiers[i].ItemDestroy(objectIndex, wallDestroy);
		}
	}

	public void HiddenDartBlowerShow()
	{
		for(int i=0; i<numSoldierInList; i++) {
			listSoldiers[i].HiddenDartBlowerShow();
		}
	}
	
	public void SetSoldier(int sType, int sIndex) {
		soldierType = sType;
		soldierIndex = sIndex;
	}
	
	public int[] GetSoldiersCount() {
		return usedUnits;
	}
	
	public int GetSoldierType() {
		return soldierType;
	}
	
	public override bool IsOutOfUnit() {
		// The attack is over only when no castle troops are pending, no live non-hero-dead
		// soldiers remain, no units remain in stock, and any bomb or freeze window has passed.
		return !isAddingCastleClanUnit && numRealSoldier - numHeroesDie <= 0 && !UnitTrainingManager.IsRemainUnit() && Network.time > lightSpellTime;
	}

	/// <summary>
	/// Returns the nearest soldier that is visible and can be attacked by the given group, or null
	/// if none can.
	/// </summary>
	public override SoldierBaseObject GetAttackSoldier(Vector3 checkPos, int opponentGroup, bool isShootingUnitTryingToAttack) 
	{
		int curSoldier = -1;
		float curDistance = -1;
		for(int i=0; i<numSoldierInList; i++) {
			if(listSoldiers[i] == null || listSoldiers[i].IsSkillVisible() 
				|| !listSoldiers[i].IsSupportUnitAttack(opponentGroup, isShootingUnitTryingToAttack)
				) {
				continue;
			}

			unitPos = listSoldiers[i].GetCurrentPos();
			distanceTo = Utils.VectorDistance(checkPos, unitPos);
				
			// With <=, a tie goes to the later soldier in the list.
			if(curDistance == -1 || distanceTo <= curDistance) {
				curSoldier = i;
				curDistance = distanceTo;
			}
		}

		if(curSoldier < 0)
		{
			return null;
		}

		return listSoldiers[curSoldier];
	}

	public void StartHeroSkill(int skillType, int skillLevel)
	{
		// Skill type 0 belongs to hero type 14, and any other value to type 15. Every living
		// soldier of that type starts the skill.
		int unitType = skillType == 0 ? 14 : 15;
		
		for(int i = 0; i < numSoldierInList; i++)
		{
			if(listSoldiers[i] != null && !listSoldiers[i].IsDie() && listSoldiers[i].unitType == unitType)
			{
				listSoldiers[i].gameObject.GetComponent<SoldierHero>().StartSkill(skillType, skillLevel);
			}
		}
	}

}
