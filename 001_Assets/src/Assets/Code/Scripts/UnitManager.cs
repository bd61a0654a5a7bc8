/*
 * Keeps one side's deployed soldiers in a list, runs them every frame and drops any whose own
 * update reports false. Init must run first: it caches the transform and the Floor that every tile
 * lookup uses, then calls the SubStart hook. Subclasses supply spawning, hero health, majilis
 * tiles, attack targeting and end effects by overriding the empty virtual methods. The search and
 * area-damage methods convert positions to Floor tiles or world distances and apply
 * SoldierBaseObject filters. BattleEnd stops every unit, zeroes the live count and then explodes
 * the listed units one at a time on a repeating invoke.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitManager : MonoBehaviour
{
	/// <summary>
	/// Soldiers in deploy order. Most loops visit only the first numSoldierInList entries, but the
	/// list itself is not cleared when that count is zeroed.
	/// </summary>
	protected List<SoldierBaseObject> listSoldiers = new List<SoldierBaseObject>();
	/// <summary>
	/// Soldiers added by ManualAddSoldierToList. They count toward numSoldierInList but not
	/// numRealSoldier, and DoUpdate uses this set to choose which counts to decrement.
	/// </summary>
	private HashSet<SoldierBaseObject> manualSoldiers = new HashSet<SoldierBaseObject>();
	/// <summary>
	/// Loop index for DoUpdate, kept as a field rather than a local.
	/// </summary>
	protected int iVar;

	protected int soldierType = 0;
	/// <summary>
	/// Not assigned in this class, so it must be set before AddSoldierToList positions and
	/// reparents it.
	/// </summary>
	protected Transform combatUnit;
	protected Transform thisTransform;
	protected DortefenCharacter dortefenCharacter;
	protected Floor floor;

	/// <summary>
	/// Scratch position that most query methods overwrite; it carries no meaning between calls.
	/// </summary>
	protected Vector3 unitPos;
	protected float distanceTo;

	/// <summary>
	/// numSoldierInList counts every listed soldier, and numRealSoldier counts only those added
	/// through AddSoldierToList.
	/// </summary>
	protected int numSoldierInList = 0;
	protected int numRealSoldier = 0;
	/// <summary>
	/// Cursor into listSoldiers for ExplodeUnit, reset by BattleEnd.
	/// </summary>
	private int numExplode = 0;
	/// <summary>
	/// Capped at 2 by HeroesDie and subtracted from numRealSoldier in the out-of-unit checks.
	/// </summary>
	protected int numHeroesDie = 0;

	private bool isHealingEffectShow = true;
	private Vector3 affectedUnitPos;
	/// <summary>
	/// Number of GolemiteDie calls since Init.
	/// </summary>
	private int golemiteDie = 0;

	/// <summary>
	/// Resets the counters but leaves listSoldiers and manualSoldiers as they are.
	/// </summary>
	public void Init(Floor aFloor)
	{
		soldierType = 0;
		numSoldierInList = 0;
		numRealSoldier = 0;
		numHeroesDie = 0;
		golemiteDie = 0;

		thisTransform = transform;
		floor = aFloor;

		SubStart();
	}

	public virtual void SubStart()
	{}

	public virtual SoldierBaseObject AddSkeleton(int unitType, int unitLevel, Vector3 spawnPos, int parentId = -1)
	{
		return null;
	}
	
	/// <summary>
	/// Places a new soldier at a random offset with |dx|+|dz| ≤ 6.01. For example, deltaZ = 4
	/// limits deltaX to ±2.01. Flying units keep only the z offset. combatUnit is lifted 0.1 above
	/// the spawn point and parented here, and unit types 14 and 15 also go through UpdateHeroBlood.
	/// </summary>
	public void AddSoldierToList(SoldierBaseObject s, Vector3 addPos, int unitType, int unitLevel, bool isFlyUnit)
	{
		float deltaZ = Random.Range(-6.01f,6.01f);
		
		float deltaX = deltaZ;
		float xRange = 6.01f - Mathf.Abs(deltaZ);
		deltaX = Random.Range(-xRange, xRange);
		if(isFlyUnit){
			deltaX = 0f;
		}
		combatUnit.position = new Vector3(addPos.x + deltaX, addPos.y + 0.1f, addPos.z + deltaZ);
		s.Init(new Vector3(deltaX,0f,deltaZ), unitType, unitLevel, dortefenCharacter);
		s.PlaySound("Deploy");
		combatUnit.parent = thisTransform;
		if(unitType == 14 || unitType == 15)
		{
			UpdateHeroBlood(s, unitType);
		}
		
		listSoldiers.Add(s);
		numSoldierInList++;
		numRealSoldier++;
	}

	/// <summary>
	/// Same diamond offset with a 3.01 bound, but the soldier is not moved, gets no deploy sound
	/// and is not counted in numRealSoldier.
	/// </summary>
	public void ManualAddSoldierToList(SoldierBaseObject s, DortefenCharacter characterControl, int unitType, int unitLevel, bool isFlyUnit)
	{
		float deltaZ = Random.Range(-3.01f,3.01f);		
		float deltaX = deltaZ;
		float xRange = 3.01f - Mathf.Abs(deltaZ);
		deltaX = Random.Range(-xRange, xRange);
		
		if(isFlyUnit){
			deltaX = 0f;
		}
		s.Init(new Vector3(deltaX,0f,deltaZ), unitType, unitLevel, characterControl);	
		listSoldiers.Add(s);
		manualSoldiers.Add(s);
		numSoldierInList++;
	}

	public virtual void UpdateHeroBlood(SoldierBaseObject s, int sType)
	{}

	/// <summary>
	/// Returns the HP of the first soldier for which IsPreferredTarget(unitType) holds, or -1 if no
	/// soldier matches.
	/// </summary>
	public int GetHeroHP(int unitType)
	{
		for(int i=0; i < numSoldierInList; i++)
		{
			if(listSoldiers[i].IsPreferredTarget(unitType))
			{
				return listSoldiers[i].GetUnitCurrentHP();
			}
		}
		
		return -1;
	}

	/// <summary>
	/// A soldier whose DoUpdate returns false is removed. Stepping iVar back keeps the element that
	/// shifts into the slot from being skipped. Remove returns false for non-manual soldiers, and
	/// only those lower numRealSoldier.
	/// </summary>
	public void DoUpdate()
	{
		for(iVar=0; iVar < numSoldierInList; iVar++)
		{
			if(!listSoldiers[iVar].DoUpdate()){
				if(!manualSoldiers.Remove(listSoldiers[iVar]))
					numRealSoldier--;
				listSoldiers.RemoveAt(iVar);
				numSoldierInList--;
				iVar--;
			}
		}
		
		SubUpdate();
	}
	
	public virtual void SubUpdate()
	{}

	public void HeroesDie()
	{
		// Counts at most two hero deaths.
		numHeroesDie = Mathf.Min(numHeroesDie+1, 2);
	}

	public virtual bool IsMajilisTile(Tile compareTile)
	{
		return false;
	}

	public virtual bool IsOutOfUnit()
	{
		// Out of units once real soldiers minus dead heroes is at most zero. For example, 2 real
		// soldiers with 2 dead heroes gives 0, so the result is true.
		return numRealSoldier - numHeroesDie <= 0;
	}

	public bool IsNoUnitInBattle()
	{
		return numRealSoldier - numHeroesDie <= 0;
	}

	/// <summary>
	/// CancelInvoke with no argument cancels every pending invoke on this behaviour. Zeroing
	/// numSoldierInList empties the range that later loops visit, yet listSoldiers stays filled so
	/// ExplodeUnit can walk it. The first explosion comes after 1 s and each next one 0.3 s later.
	/// </summary>
	public void BattleEnd()
	{
		for(int i=0; i < numSoldierInList; i++)
		{
			listSoldiers[i].StopAction();
		}
		CancelInvoke();

		EndEffect();
		numSoldierInList = 0;
		numExplode = 0;
		InvokeRepeating("ExplodeUnit", 1f, 0.3f);
	}

	/// <summary>
	/// Explodes one unit per call. With 5 units the last one goes off at 1 + 4 × 0.3 = 2.2 s, and
	/// the following call cancels the invoke.
	/// </summary>
	private void ExplodeUnit()
	{
		if(numExplode < listSoldiers.Count)
		{
			listSoldiers[numExplode].Explode();
			numExplode++;
		}else{
			CancelInvoke("ExplodeUnit");
		}
	}

	/// <summary>
	/// Unlike BattleEnd, this keeps the counts and list range intact.
	/// </summary>
	public void VictoryAction()
	{
		for(int i=0; i < numSoldierInList; i++)
		{
			listSoldiers[i].VictoryAction();
		}
		CancelInvoke();
	}
	
	public virtual void EndEffect()
	{}

	/// <summary>
	/// Iterates the full list count, so it also reaches soldiers left in the list after BattleEnd.
	/// </summary>
	public void Destroy()
	{
		for(int i = 0; i < listSoldiers.Count; i++)
		{
			listSoldiers[i].EndScene();
		}
	}

	/// <summary>
	/// Skips null, unattackable and flying units and checkObj itself. checkDistance shrinks only on
	/// units that NeedHealer. Before one is found, any eligible unit overwrites gotUnit; after
	/// that, only units closer than the best wounded one do. The nearest wounded unit wins, and a
	/// healthy unit is returned only when isGetWounded is false.
	/// </summary>
	public SoldierBaseObject GetWondedSoldier(GameObject checkObj, Vector3 checkPos, int unitGroup, bool isGetWounded)
	{
		if(numSoldierInList == 0)
			return null;
		
		int gotNeedHealUnit = -1;
		int gotUnit = -1;
		float checkDistance = -1f;
		
		for(int i = 0; i < numSoldierInList; i++)
		{
			if(listSoldiers[i] == null || !listSoldiers[i].IsAbleToBeAttacked(unitGroup) || listSoldiers[i].IsFlyUnit()) {
				continue;
			}
			
			unitPos = listSoldiers[i].GetCurrentPos();
			if(listSoldiers[i].gameObject != checkObj)
			{
				if(Utils.VectorDistance(checkPos, unitPos) < checkDistance || checkDistance < 0f)
				{
					if(listSoldiers[i].NeedHealer()){
						checkDistance = Utils.VectorDistance(checkPos, unitPos);
						gotNeedHealUnit = i;
					}else{
						gotUnit = i;
					}
				}
			}
		}
		
		if(gotNeedHealUnit >= 0)
		{
			return listSoldiers[gotNeedHealUnit];
		}else if(gotUnit >= 0 && !isGetWounded)
		{
			return listSoldiers[gotUnit];
		}
		
		return null;
	}
	
	/// <summary>
	/// Heals every ground soldier except healedObj whose tile equals or neighbours the tile under
	/// healPos.
	/// </summary>
	public void Healing(float healAmount, Vector3 healPos, GameObject healedObj)
	{
		Tile centerTile = floor.WorldToTile(healPos.x, healPos.z);
		
		Tile tempTile;
		for(int i = 0; i < numSoldierInList; i++)
		{
			if(listSoldiers[i] == null || listSoldiers[i].gameObject == healedObj || listSoldiers[i].IsFlyUnit()) {
				continue;
			}
			unitPos = listSoldiers[i].GetCurrentPos();
			tempTile = floor.WorldToTile(unitPos.x, unitPos.z);

			if(tempTile.IsEqualOrNextTo(centerTile))
			{
				listSoldiers[i].GetHeal(healAmount, false, false, false);
			}
		}
	}
	
	public virtual SoldierBaseObject GetAttackSoldier(Vector3 checkPos, int opponentGroup, bool isShootingUnitTryingToAttack)
	{
		return null;
	}
	
	/// <summary>
	/// The upper range is the tile-grid distance between start and end. For example, tiles (2,3)
	/// and (5,7) give 5.
	/// </summary>
	public SoldierBaseObject SearchSoldierByPos(Vector3 checkPos, Vector3 startPos, Vector3 endPos, int opponentGroup, bool isShootingUnitTryingToAttack)
	{
		Tile startTile = floor.WorldToTile(startPos.x, startPos.z);
		Tile endTile = floor.WorldToTile(endPos.x, endPos.z);
		
		float d = new Vector2((float)(startTile.xPos - endTile.xPos), (float)(startTile.yPos - endTile.yPos)).magnitude;
		return SearchSoldier(checkPos, 0f, d, opponentGroup, isShootingUnitTryingToAttack);
	}
	
	/// <summary>
	/// Shrinking rangeEnd to each hit leaves the nearest qualifying unit. Because the test is
	/// &lt;=, a later equally near unit replaces an earlier one. With more than 100 soldiers only a
	/// random half is scanned: for 150 soldiers, that is either indices 75–149 or 0–74. With 100 or
	/// fewer, the scan covers listSoldiers.Count, not numSoldierInList.
	/// </summary>
	public SoldierBaseObject SearchSoldier(Vector3 checkPos, float rangeStart, float rangeEnd, int opponentGroup, bool isShootingUnitTryingToAttack)
	{
		int gotUnit = -1;
		Tile checkTile = floor.WorldToTile(checkPos.x, checkPos.z);
		Tile unitTile;

		float curDist = 0f;
		int checkStart = 0;
		int checkEnd = listSoldiers.Count;
		if(numSoldierInList > 100)
		{
			//try to get a unit
			if(Random.Range(0,2) == 0){
				checkStart = numSoldierInList/2;
				checkEnd = numSoldierInList;
			}else{
				checkStart = 0;
				checkEnd = numSoldierInList/2;
			}			
		}
		for(int i = checkStart; i < checkEnd; i++)
		{
			if(listSoldiers[i] == null || !listSoldiers[i].IsSupportUnitAttack(opponentGroup, isShootingUnitTryingToAttack)) {
				continue;
			}
			unitPos = listSoldiers[i].GetCurrentPos();
			unitTile = floor.WorldToTile(unitPos.x, unitPos.z);
			
			curDist = new Vector2((float)(checkTile.xPos - unitTile.xPos), (float)(checkTile.yPos - unitTile.yPos)).magnitude;
			if(rangeStart <= curDist && curDist <= rangeEnd)
			{
				gotUnit = i;
				rangeEnd = curDist;
			}
		}
		if(gotUnit < 0){
			return null;
		}else{
			return listSoldiers[gotUnit];
		}
	}
	
	/// <summary>
	/// The first hit may sit exactly at rangeEnd, but later hits must be strictly closer, so ties
	/// keep the earlier unit. IsSkillVisible units are skipped unless isBomb or isQuickSand is set,
	/// and air-bomb seeking also skips minions and healers.
	/// </summary>
	public SoldierBaseObject SearchSoldierByTile(Vector3 checkPos, float rangeStart, float rangeEnd, int opponentGroup, bool isSeekingAirBomb, bool isQuickSand, bool isBomb)
	{
		int gotUnit = -1;
		float curDist = 0f;
		Tile checkTile = floor.WorldToTile(checkPos.x, checkPos.z);
		Tile unitTile;

		int checkStart = 0;
		int checkEnd = listSoldiers.Count;
		if(numSoldierInList > 100)
		{
			//try to get a unit
			if(Random.Range(0,2) == 0){
				checkStart = numSoldierInList/2;
				checkEnd = numSoldierInList;
			}else{
				checkStart = 0;
				checkEnd = numSoldierInList/2;
			}			
		}
		for(int i = checkStart; i < checkEnd; i++)
		{
			if(listSoldiers[i] == null || (listSoldiers[i].IsSkillVisible() && !isBomb && !isQuickSand) 
			    || !listSoldiers[i].IsAbleToBeAttacked(opponentGroup)
			    || (isSeekingAirBomb && (listSoldiers[i].IsMinion() || listSoldiers[i].IsHealer()))){
				continue;
			}
			unitPos = listSoldiers[i].GetCurrentPos();
			unitTile = floor.WorldToTile(unitPos.x, unitPos.z);
			
			curDist = new Vector2((float)(checkTile.xPos - unitTile.xPos), (float)(checkTile.yPos - unitTile.yPos)).magnitude;
			
			if(rangeStart <= curDist)
			{
				if((gotUnit < 0 && curDist <= rangeEnd) || (gotUnit >= 0 && curDist < rangeEnd))
				{
					gotUnit = i;
					rangeEnd = curDist;
				}
			}
		}
		if(gotUnit < 0){
			return null;
		}else{
			return listSoldiers[gotUnit];
		}
	}


	/// <summary>
	/// Matches by GameObject reference and ignores null slots.
	/// </summary>
	private bool IsSoldierInTheList(SoldierBaseObject[] listTargetSoldiers, GameObject obj)
	{
		for(int i = 0; i < listTargetSoldiers.Length; i++)
		{
			if(listTargetSoldiers[i] != null && listTargetSoldiers[i].gameObject == obj){
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Same nearest-in-range rule, but it always skips IsSkillVisible units and any unit whose
	/// object is already in listTargetSoldiers.
	/// </summary>
	public SoldierBaseObject SearchSoldierByTile(Vector3 checkPos, float rangeStart, float rangeEnd, int opponentGroup, SoldierBaseObject[] listTargetSoldiers)
	{
		int gotUnit = -1;
		float curDist = 0f;
		Tile checkTile = floor.WorldToTile(checkPos.x, checkPos.z);
		Tile unitTile;

		int checkStart = 0;
		int checkEnd = listSoldiers.Count;
		if(numSoldierInList > 100)
		{
			//try to get a unit
			if(Random.Range(0,2) == 0){
				checkStart = numSoldierInList/2;
				checkEnd = numSoldierInList;
			}else{
				checkStart = 0;
				checkEnd = numSoldierInList/2;
			}			
		}
		for(int i = checkStart; i < checkEnd; i++)
		{
			if(listSoldiers[i] == null || listSoldiers[i].IsSkillVisible() 
			   || !listSoldiers[i].IsAbleToBeAttacked(opponentGroup) 
			   || IsSoldierInTheList(listTargetSoldiers, listSoldiers[i].gameObject)){
				continue;
			}
			unitPos = listSoldiers[i].GetCurrentPos();
			unitTile = floor.WorldToTile(unitPos.x, unitPos.z);
			
			curDist = new Vector2((float)(checkTile.xPos - unitTile.xPos), (float)(checkTile.yPos - unitTile.yPos)).magnitude;
	
			if(rangeStart <= curDist)
			{
				if((gotUnit < 0 && curDist <= rangeEnd) || (gotUnit >= 0 && curDist < rangeEnd))
				{
					gotUnit = i;
					rangeEnd = curDist;
				}
			}
		}
		if(gotUnit < 0){
			return null;
		}else{
			return listSoldiers[gotUnit];
		}
	}
	
	/// <summary>
	/// The hit is sent only when the target's tile equals or neighbours the attack tile, and a
	/// missing GetHit receiver is tolerated.
	/// </summary>
	public void HitTheGroundUnit(Vector3 attackPos, SoldierBaseObject targetObj, float damage)
	{
		unitPos = targetObj.GetTargetUnitPos();
		Tile attackTile = floor.WorldToTile(attackPos.x, attackPos.z);
		Tile unitTile = floor.WorldToTile(unitPos.x, unitPos.z);
		
		if(unitTile.IsEqualOrNextTo(attackTile))
		{
			targetObj.SendMessage("GetHit", damage, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	/// <summary>
	/// Uses world distance, skips defend units, and passes the attacker to each unit in range.
	/// </summary>
	public void BeingAttack(SoldierBaseObject attackUnit, Vector3 attackPos, float affectArea)
	{
		for(int i = 0; i < numSoldierInList; i++)
		{
			if(listSoldiers[i] == null || listSoldiers[i].IsDefendUnit()) {
				continue;
			}
			unitPos = listSoldiers[i].GetCurrentPos();
			distanceTo = Utils.VectorDistance(attackPos, unitPos);
			if(distanceTo <= affectArea)
			{
				listSoldiers[i].GetAttack(attackUnit);
			}
		}
	}
	
	/// <summary>
	/// Unless isGolemExplode is set, only units on the same defender or non-defender side as
	/// targetObj are hit, and a null targetObj counts as non-defender. targetObj itself is never
	/// hit. Tile distance minus 0.9 is compared with the radius, so radius 1 includes a diagonal
	/// neighbour (1.41 − 0.9) but not a tile two steps away (2 − 0.9 = 1.1). With isUnitGetHit,
	/// units sharing the target's tile are hit as well.
	/// </summary>
	public void AreaDamage(float hitPerShot, Vector3 attackPos, int damageRadius, int unitGroup, SoldierBaseObject targetObj = null, bool isUnitGetHit = false, bool isGolemExplode = false, bool isRiflemanAttack = false)
	{
		Tile centerTile = floor.WorldToTile(attackPos.x, attackPos.z);
		Tile tempTile;
		bool isTargetObjIsDefender = false;
		bool isTouch = false;
		if(targetObj != null){
			isTargetObjIsDefender = targetObj.IsDefendUnit();
		}
		for(int i = 0; i < numSoldierInList; i++)
		{
			if(listSoldiers[i] == null || !listSoldiers[i].IsAbleToBeAttacked(unitGroup) 
			   || (targetObj != null && targetObj.gameObject == listSoldiers[i].gameObject)|| 
			   (!isGolemExplode && !listSoldiers[i].IsDefendUnit() && isTargetObjIsDefender)
			   || (!isGolemExplode && listSoldiers[i].IsDefendUnit() && !isTargetObjIsDefender)){
				continue;
			}
			unitPos = listSoldiers[i].GetTargetUnitPos();
			Tile tempTile2 = centerTile;
			if(isUnitGetHit && targetObj != null){				
				affectedUnitPos = targetObj.GetTargetUnitPos();
				tempTile2 = floor.WorldToTile(affectedUnitPos.x, affectedUnitPos.z);
				isTouch = true;
			}
			tempTile = floor.WorldToTile(unitPos.x, unitPos.z);

			float distance = new Vector2((float)(centerTile.xPos - tempTile.xPos), (float)(centerTile.yPos - tempTile.yPos)).magnitude - 0.9f;

			if(distance <= damageRadius || (isTouch && tempTile.IsEqual(tempTile2)))
			{
				if(isRiflemanAttack)
				{
					listSoldiers[i].SendMessage("GetHitByShoot", hitPerShot, SendMessageOptions.DontRequireReceiver);
				}else{
					listSoldiers[i].GetHit(hitPerShot, isGolemExplode);
				}
			}
		}
	}

	/// <summary>
	/// Freezes every living unit, flying ones included, within the tile distance.
	/// </summary>
	public void AreaDamageByFreeSpell(Tile checkTile, float damageRadius, int effectTime)
	{
		Tile unitTile;
		float distance;
		
		for(int i = 0; i < numSoldierInList; i++)
		{
			if(listSoldiers[i] == null || listSoldiers[i].IsDie()) {
				continue;
			}
			unitPos = listSoldiers[i].GetCurrentPos();
			unitTile = floor.WorldToTile(unitPos.x, unitPos.z);
			
			distance = new Vector2((float)(checkTile.xPos - unitTile.xPos), (float)(checkTile.yPos - unitTile.yPos)).magnitude;
			if(distance <= damageRadius)
			{
				listSoldiers[i].FreezeEffect(effectTime);
			}
		}
	}

	/// <summary>
	/// A radius of 1 hits only the exact tile, and any other radius hits the tile and its
	/// neighbours. isOnlyGround measures from GetCurrentPos instead of GetTargetUnitPos.
	/// </summary>
	public void AreaDamageByTile(float hitPerShot, Tile attackTile, int damageRadius, int unitGroup, bool isOnlyGround = false)
	{
		for(int i = 0; i < numSoldierInList; i++)
		{
			if(listSoldiers[i] == null || !listSoldiers[i].IsAbleToBeAttacked(unitGroup)){
				continue;
			}
			if(isOnlyGround)
			{
				unitPos = listSoldiers[i].GetCurrentPos();
			}else{
				unitPos = listSoldiers[i].GetTargetUnitPos();
			}

			Tile unitTile = floor.WorldToTile(unitPos.x, unitPos.z);

			if(damageRadius == 1)
			{
				if(unitTile.IsEqual(attackTile))
				{
					listSoldiers[i].GetHit(hitPerShot);
				}
			}else{
				if(unitTile.IsEqualOrNextTo(attackTile))
				{
					listSoldiers[i].GetHit(hitPerShot);
				}
			}
		}
	}

	/// <summary>
	/// A positive sizeLimit caps the total unitSpace hit, and units that would overflow it are
	/// skipped. For example, with limit 10 and in-range spaces 4, 8, 5: 4 is hit (load 4), 8 is
	/// skipped (12 &gt; 10), and 5 is hit (load 9). Air attacks hit only flying units, others only
	/// ground units.
	/// </summary>
	public void AreaDamageByDistance(float hitPerShot, Vector3 attackPos, float damageArea, int sizeLimit, int preferredTarget, float preferredBonus, bool isBombAttack, bool isAirAttack)
	{
		int currentLoad = 0;
		for(int i = 0; i < numSoldierInList; i++)
		{
			if(listSoldiers[i] == null || (sizeLimit > 0 && currentLoad+listSoldiers[i].unitSpace > sizeLimit)){
				continue;
			}

			if((isAirAttack && !listSoldiers[i].IsFlyUnit())
			   || (!isAirAttack && listSoldiers[i].IsFlyUnit()))
			{
				continue;
			}
			unitPos = listSoldiers[i].GetTargetUnitPos();
			distanceTo = Utils.VectorDistance(attackPos, unitPos);
			if(distanceTo <= damageArea)
			{
				if(listSoldiers[i].IsPreferredTarget(preferredTarget))
				{
					listSoldiers[i].GetHit(preferredBonus*hitPerShot, isBombAttack);
				}else{
					listSoldiers[i].GetHit(hitPerShot, isBombAttack);
				}
				currentLoad += listSoldiers[i].unitSpace;
			}

			if(sizeLimit > 0 && currentLoad >= sizeLimit){
				break;
			}
		}
	}

	/// <summary>
	/// The load starts at currentKill and is returned, so successive calls share one size cap.
	/// </summary>
	public int AreaDamageByDistanceByQuickSand(Vector3 attackPos, float damageArea, int sizeLimit, int currentKill)
	{
		int currentLoad = currentKill;
		for(int i = 0; i < numSoldierInList; i++)
		{
			if(listSoldiers[i] == null || listSoldiers[i].IsFlyUnit() || !listSoldiers[i].IsQuickSandEffect()
			   || (sizeLimit > 0 && currentLoad+listSoldiers[i].unitSpace > sizeLimit)){
				continue;
			}
			
			unitPos = listSoldiers[i].GetCurrentPos();
			distanceTo = Utils.VectorDistance(attackPos, unitPos);

			if(distanceTo <= damageArea)
			{
				listSoldiers[i].GetHitByQuickSand();
				currentLoad += listSoldiers[i].unitSpace;
			}
			
			if(sizeLimit > 0 && currentLoad >= sizeLimit){
				break;
			}
		}
		return currentLoad;
	}

	/// <summary>
	/// From the second call onward, every call removes a type-22 unit of that level from
	/// ClanCastle.
	/// </summary>
	public void GolemiteDie(int unitLevel)
	{
		golemiteDie++;
		if(golemiteDie >= 2){
			ClanCastle.RemoveUnit(22, unitLevel);
		}
	}
}
