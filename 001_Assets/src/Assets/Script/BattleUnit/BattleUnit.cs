#region Using Statements
using UnityEngine;
using System;
using System.Collections.Generic;
#endregion

/*
 * Description : Player unit, except the Falconer
 */
public class BattleUnit : UnitBaseObject
{
	protected float animationDelay = 0.6f;				/* Animation loading delay. */
	protected float animationHitTime = 0.5f;			/* Time of the hit within the attack animation. */
	protected float attackSpeed;						/* Attack speed. - the attack time */
	protected float flyUnitZ = 60f;						
	private float currentDamage;						/* Current damage this unit received. */
	protected Vector3 targetPos;						/* The target position. */
	protected float actionTime;							/* Set the time this unit will arrive at the destination. */
	private float standardMoveSpeed;					/* The standard unit moving speed, not affected by spells and calculated distance. */
	private tk2dSpriteAnimator spriteEffect;			/* Sprite effect animator. */
	private HUDSlider healthProgress; 					/* To keep the current healthProgress object. */
	private HUDButton crownImage;						/* To keep the current crown image object. */
	protected Vector3 healthBarPos = new Vector3(-13f, 0f, 15f);		/* The offset for the health progress bar. */
	public Vector3 heroHealthBarPos = new Vector3(-24f, 0f, 10f);		/* The offset for the health progress bar on heroes */
	protected Vector3 crownPos = new Vector3(-38.3f,0,10);
	protected float topSprite;							/* z offset of the top of the unit sprite. */
	private int jumpShaderIndex;						/* Save jump shader index. */
	private bool isDefendUnit;							/* The type of the unit, true means this unit is on defense. */
	protected float attackDistance;						/* The attack distance which this unit will attack. */
	private float minAttackDistance; 					/* The attack distance which this unit will start attacking when playing. */
	protected BattleUnit opponentUnit;					/* Store the victim soldier. */
	private bool isStartAttack;							/* If it set to true, the unit will start attacking based on the distance between the unit and the target... else, keep idle. */
	protected bool isAttackUnit;						/* Whether this unit is attacking an opponent unit. */
	private Transform healthPoint;						/* UI */
	
	private bool isRageSpellApply = false;
	private int speedBoost = 0;							/* Store the speedboost that send the Rage Spell. */
	private float healthBarFadeTime = 3f;				/* Fighting time before the healthbar fades out */
	
	private float MIN_ATTACK_TILE = 1.2f;				/* Minimum attack distance in tiles. */
	
	private float freezeEffectTime;						/* the time remaining for the frozen state of the unit */
	private bool isFreeze;								/* whether or not the unit is frozen */
	
	/* Return CharacterControl */
	public DortefenCharacter CharacterControl
	{
		get { return characterControl; }
	}

	public HUDButton CrownImage
	{
		get
		{
			if (healthPoint == null)
			{
				healthPoint = this.transform.Find("HealthPoint");
			}

			if (crownImage == null)
			{
				Transform crownTransform = MyPoolManager.Spawn("BtnHeroCrown", false, true); //CrownImage

				// The crown sits from the HealthPoint child's z, so heroes need that child.
				topSprite = healthPoint.localPosition.z;

				Utils.SetParent(thisTransform, crownTransform);

				crownTransform.localPosition += crownPos + new Vector3(0f, 0f, topSprite);

				crownImage = crownTransform.GetComponent<HUDButton>();
				crownImage.Init(true, true);
			}

			return crownImage;
		}
	}

	public void RemoveCrownImage()
	{
		if (crownImage != null)
		{
			MyPoolManager.Despawn(crownImage.transform, 0f);
			crownImage = null;
		}
	}

	/* Return HealthProgress */
	public HUDSlider HealthProgress
	{
		get
		{
			if (healthPoint == null)
			{
				healthPoint = this.transform.Find("HealthPoint");
			}

			if (healthProgress == null)
			{
				Transform healthObject;

				if (isDefendUnit)
				{
					// Heroes place the bar at the HealthPoint child's z, so that child must exist.
					// Other units use the sprite's y bound.
					if (IsHero()) {
						healthObject = MyPoolManager.Spawn("HeroEnemyHealthBar", false, true);
						topSprite = healthPoint.localPosition.z;
					} else {
						healthObject = MyPoolManager.Spawn("CharacterEnemyHealthProgress", false, true); //CharacterEnemyHealthProgress
						topSprite = characterControl.GetYBound();
					}
				}
				else
				{
					if ( IsHero() ) {
						healthObject = MyPoolManager.Spawn("HeroHealthBar", false, true);
						topSprite = healthPoint.localPosition.z;
					} else {
						healthObject = MyPoolManager.Spawn("CharacterHealthProgress", false, true);
						topSprite = characterControl.GetYBound();
					}
				}
				
				// Parent first, then the offset is added to the spawned local position.
				Utils.SetParent(thisTransform, healthObject);
				if (IsHero()) {
					healthObject.localPosition += heroHealthBarPos + new Vector3(0f,0f,topSprite);

				} else {
					healthObject.localPosition += healthBarPos+ new Vector3(0f,0f,topSprite);
				}

				healthProgress = healthObject.GetComponent<HUDSlider>();
				healthProgress.Init(true);
			}

			return healthProgress;
		}
	}
	
	public void RemoveHealthProgress()
	{
		if (healthProgress != null)
		{
			MyPoolManager.Despawn(healthProgress.transform, 0f);
			healthProgress = null;
		}
	}
	
	/* Init unit. */
	public void Init(Vector3 unitOffset, int sType, int sLevel, DortefenCharacter dortefenCharacter, int sDirection, bool isDefend)
	{
		isDefendUnit = isDefend;
		
		lastAttackTime = Time.time;
		
		thisTransform = base.transform;
		snapOffset = unitOffset;
		
		if (this.IsFlyUnit()) {
			Utils.SetPositionY(thisTransform, snapOffset.y);
		}
		
		unitType = sType;
		unitLevel = sLevel;
		
		characterControl = dortefenCharacter;
		
		// Needs characterControl set above, with at least one shadow.
		ShowEffectWhenDeploy();
		
		spriteDirection = (DortefenCharacter.Substate)sDirection;
		SetState(UnitBaseObject.State.IDLE, spriteDirection);
		
		isDespawn = false;
		isFreeze = false;
		
		movePath = new List<Vector3>();
		wallPath = new List<Vector3>();
		pathFinder = Director.Instance.CurrentScreen.GetFinder();

		// Needs unitType, unitLevel and characterControl set. The hero bar below needs the
		// hitPoints set here.
		SetProperties();
		Substart();
		
		MoveShadow();

		/* Note : pick a random attack sound index for the soldier. */
		if (unitType == 0)
		{
			// Range is 0 to 7. The int overload excludes the upper bound.
			currentSoundAttackIndex = UnityEngine.Random.Range(0, 8);
		}
		
		if ( this.IsHero() ) {
			this.ShowHealthBar();
			this.CrownImage.SetText(sLevel.ToString());
			this.CrownImage.Show();
		}

		if (isDefendUnit
			&& !IsFalconer()) {
			this.ShowHealthBar();
		}
		
		characterControl.SetBulletProperties(null, null, 0, 0f, unitType);

		quickSandOffset =  new Vector3(0, 0, -characterControl.GetYBound()* 0.018f);

		jumpShaderIndex = 0;
		
		testName = "Unit" + UnityEngine.Random.Range(0, 100);
	}
	
	private bool IsHero() {
		
		return this.unitType == 14 || this.unitType == 15;
	}

	/* Set battle replay data manager. */
	public virtual void SetManager(BattleReplay battleReplay, int uIndex)
	{
	}

	/* Hide Health Bar. */
	private void HideHealthBar()
	{
		CancelInvoke("FadeOutHealthBar");
		
		if (healthProgress != null)
		{
			HealthProgress.Hide();
		}
	}

	/* Calculate slider value. */
	private float CalculateSliderValue(float crtValue, float aMaxValue)
	{
		return crtValue / aMaxValue;
	}

	/* Show Health Bar. */
	private void ShowHealthBar()
	{
		float crtValue = Mathf.Max(0f, hitPoints - currentDamage);
		
		HealthProgress.Show();
		
		HealthProgress.slider.sliderValue = CalculateSliderValue(crtValue, hitPoints);

		// Only non-hero attacking units fade their bar, 3 s after the last update. Each update
		// restarts that timer.
		if (!IsHero() && !isDefendUnit) {
			CancelInvoke("FadeOutHealthBar");
			Invoke("FadeOutHealthBar", healthBarFadeTime);
		}
		HealthProgress.ChangeForeGroundSprite(!isDefendUnit);
	}

	/* Call Health Bar to fade it out to hide instead of hiding it immediately. */
	private void FadeOutHealthBar()
	{
		HealthProgress.FadeOut();
	}

	/* Set Properties - level and type has been set before */
	public void SetProperties() 
	{
		SoldierReference.SetUnitProperties(unitType, unitLevel, out attackSpeed, out animationHitTime, out moveSpeed, out hitPoints, out standDistance);
		characterControl.SetAttackSpeed(attackSpeed, animationHitTime);
		
		if (unitType == 5) {
			// Type 5 uses its own range. Other units get at least MIN_ATTACK_TILE tiles: 2.0 for
			// type 14, else 1.2. Example: standDistance 0.5 gives 1.2 tiles here, and 3.5 tiles
			// for minAttackDistance.
			attackDistance = standDistance * FightScreen.FLOOR_HEIGHT;
		} else {
			if ( unitType == 14 ) {
				MIN_ATTACK_TILE = 2.0f;
			}
			attackDistance = Mathf.Max(MIN_ATTACK_TILE, standDistance) * FightScreen.FLOOR_HEIGHT; //for the battle replay
		}

		minAttackDistance = ( standDistance + 3.0f ) * FightScreen.FLOOR_HEIGHT; //for the battle real time
		standardMoveSpeed = moveSpeed;
		
		// Keeps hitPoints at 1 or more, so the health slider never divides by zero.
		hitPoints = Mathf.Max(hitPoints, 1f);
	}

	/* Set initial face. */
	public void SetInitialFace(UnitBaseObject pSoldier, DortefenCharacter.Substate sDirection, bool faceLeft)
	{
		spriteDirection = sDirection;
		isFaceLeft = faceLeft;
		parentSoldier = pSoldier;
	}
	
	/* Used for replay only increase or decrease the speed of this unit.  */
	public void SetPlaySpeed(float xSpeed)
	{
		moveSpeed *= xSpeed;
		characterControl.PlayFasterSpeed();
		
		OffSetSpeed();
	}
	
	/* Start the first move along the path. */
	public void StartFirstMove(Vector3 objPos, List<Vector3> mPath, List<Vector3> wPath)
	{
		actionTime = 1.5f;
		targetPos = objPos;

		movePath.Clear();
		wallPath.Clear();
		movePath = mPath;
		wallPath = wPath;
		pathCount = movePath.Count;
		if (pathCount > 0)
		{
			// The lists are reversed and edited in place, so the caller's lists change too.
			// Dropping the first node and appending targetPos keeps the count equal to pathCount,
			// which the distance loop relies on.
			movePath.Reverse();
			wallPath.Reverse();

			movePath.RemoveAt(0);
			movePath.Add(targetPos);

			tmpVector3 = thisTransform.position;

			float totalDistance = 0f;
			for (int i = 0; i < pathCount; i++)
			{
				totalDistance += Utils.VectorDistance(tmpVector3, movePath[i]);
				tmpVector3 = movePath[i];
			}

			// Speed is set so the path takes actionTime (1.5 s). Example: 100 units gives
			// ceil(66.67) - 0.5 = 66.5, before the playSpeed scaling and OffSetSpeed below.
			moveSpeed = Mathf.Ceil(totalDistance / actionTime) - 0.5f;
			UpdateMoveDirection(targetPos);
			SetState(State.RUN, spriteDirection);
		}
		else
		{
			moveSpeed = standardMoveSpeed;
		}
		moveSpeed *= BattleReplay.playSpeed;
		
		OffSetSpeed();
	}

	/* Set opponent unit. (target)*/
	public void SetOpponentUnit(BattleUnit bUnit)
	{
		opponentUnit = bUnit;
		
		if (opponentUnit != null
			&& !opponentUnit.IsDie())
		{
			isAttackUnit = true;
		}
		else
		{
			isAttackUnit = false;
		}
	}

	/* Start moving while attacking enemies. */
	public virtual void StartMoveAndAttackUnit(Vector3 objPos, bool isAttackMode)
	{
		if (hitPoints <= 0f)
		{
			return;
		}
		
		targetPos = objPos;
		pointPos = targetPos + snapOffset;

		if (!isSpeedBoost())
		{
			moveSpeed = standardMoveSpeed + 2.4f;
			ResetSpeedBoost();
		}
		
		isFirstMove = false;
		UpdateMoveDirection(targetPos);
		isFirstMove = true;
		isGetPos = false;
		isJumping = false;
		
		isStartAttack = true;
		SetState(State.RUN, spriteDirection);
		
		if (isAttackMode && !isDefendUnit)
		{
			// Effect failures are swallowed so the move still goes ahead. The marker is despawned
			// after 2.5 s.
			try
			{
				effectTrans = EffectManager.Instance.AddAndReturnTarget(EffectReference.Type.TroopTargetLocated, targetPos);
				effectTrans.name = "01_" + effectTrans.name;
				MyPoolManager.Despawn(effectTrans, 2.5f);
			}
			catch (Exception)
			{
			}
		}
	}

	/* Start moving. 
	* aTime - the timelapse of travel 
*/
	public virtual void StartMoveAction(float aTime, Vector3 objPos, bool isAttackMode, List<Vector3> mPath, List<Vector3> wPath)
	{
		if (IsDie()) {
			return;
		}
		
		actionTime = aTime;
		targetPos = objPos;
		movePath.Clear();
		wallPath.Clear();
		movePath = mPath;
		wallPath = wPath;
		
		pathCount = movePath.Count;

		if (pathCount > 0
			&& !this.IsFlyUnit() )
		{
			// pointPos takes the snapped last node. The stored node is also passed through
			// CalculateOffsetZ.
			pointPos = movePath[movePath.Count - 1] + snapOffset;
			
			movePath [pathCount - 1] = CalculateOffsetZ(movePath[pathCount - 1] + snapOffset);
		} else {
			pointPos = targetPos + snapOffset;
		}
		
		if (actionTime > 0f
			&& pathCount > 0
			&& !this.IsFlyUnit() )
		{
			float totalDistance = 0f;
			
			tmpVector3 = thisTransform.position;

			for (int i = 0; i < pathCount; i++)
			{
				totalDistance += Utils.VectorDistance(tmpVector3, movePath[i]);
				tmpVector3 = movePath[i];
			}
			
			// Speed is set so the path is covered in actionTime, less 5, then held to [standard,
			// standard + 3] unless rage is active. Example: 300 units in 2 s gives 150 - 5 = 145,
			// which is held to standardMoveSpeed + 3.
			moveSpeed = Mathf.Ceil(totalDistance/actionTime) - 5f;

			if (!this.isRageSpellApply)
			{
				moveSpeed = Mathf.Max(moveSpeed, standardMoveSpeed);
				moveSpeed = Mathf.Min(moveSpeed, standardMoveSpeed + 3f);

				if (unitType == 24) //A longer path requires a greater speed
				{
					// Example: 10 nodes add 5; 16 or more nodes hit the cap of 8.
					float extraSpeed = Mathf.Min(8f, pathCount * 0.5f);
					moveSpeed += extraSpeed;
				}

			}
			else if (moveSpeed < speedBoost)
			{
				moveSpeed = standardMoveSpeed + speedBoost;
			}
			else
			{
				speedBoost = 0;
			}
		}
		else
		{
			moveSpeed = this.IsFlyUnit() ? standardMoveSpeed + 2.4f : standardMoveSpeed;
			
			// A negative actionTime means a slower walk at 75% speed.
			if (actionTime < 0f)
			{
				moveSpeed = moveSpeed * 0.75f;
			}
		}
		
		
		moveSpeed *= BattleReplay.playSpeed;
		OffSetSpeed();
		
		if (this.IsFlyUnit()
			&& Utils.VectorDistance(thisTransform.position, pointPos) < attackDistance)
		{
			Utils.SetPositionY(thisTransform, snapOffset.y);
		}
		
		isFirstMove = false;
		UpdateMoveDirection(targetPos);
		isFirstMove = true;
		isGetPos = false;
		isJumping = false;

		SetState(State.RUN, spriteDirection);
		
		if (isAttackMode
			&& !isDefendUnit
			)
		{
			try
			{
				effectTrans = EffectManager.Instance.AddAndReturnTarget(EffectReference.Type.TroopTargetLocated, targetPos);
				effectTrans.name = "01_" + effectTrans.name;
				MyPoolManager.Despawn(effectTrans, 2.5f);
			}
			catch (Exception)
			{
			}
		}
	}
	
	/*
	 * Description : adjust the movement speed for the replay speed
	 */
    private void OffSetSpeed() {
		
		// The offset is added, not set, so each call shifts moveSpeed again. Call it once after
		// each fresh speed assignment. Net change at 2x: +1, or -1.4 for fly units. At 4x: +3, or
		// -4.1 for fly units.
		if (BattleReplay.playSpeed == 2 )
		{
			this.moveSpeed = this.moveSpeed + 1f;
			
			if (this.IsFlyUnit()) {
				this.moveSpeed = this.moveSpeed - 2.4f;
			}
		} else if (BattleReplay.playSpeed == 4 ) {

			this.moveSpeed = this.moveSpeed + 3.0f;
			
			if (this.IsFlyUnit()) {
				this.moveSpeed = this.moveSpeed - 7.1f;
			}
		}
	}
	
	/* Start attack unit. */
	public void StartUnitAttack(int sDirection, Vector3 objPos)
	{
		if (hitPoints <= 0f)
		{
			return;
		}
		
		targetPos = objPos;
		
		UpdateMoveDirection(targetPos);
		
		isStartAttack = true;
		
		if (Utils.VectorDistance(thisTransform.position, targetPos) <= minAttackDistance)
		{
			spriteDirection = (DortefenCharacter.Substate)sDirection;
			SetState(State.ATTACK, spriteDirection);
		}
	}

	/* Stop attack unit. */
	public void StopUnitAttack(int sDirection)
	{
		// Flags are cleared even when the unit is already dead.
		isAttackUnit = false;
		isStartAttack = false;
		isAttackUnit = false;
		
		if (hitPoints <= 0f)
		{
			return;
		}
		
		spriteDirection = (DortefenCharacter.Substate)sDirection;
		SetState(State.IDLE, spriteDirection);
	}

	/* updateUnitFace 
     * - orientation of the unit to the target and shows attack circle on the target
     */
	public void UpdateUnitFace(Vector3 lookAtPos, BattleUnit battleUnit, bool isShowAttackCircle)
	{
		if (hitPoints <= 0f)
		{
			return;
		}
		
		targetPos = lookAtPos;
		
		UpdateMoveDirection(targetPos);
		
		characterControl.AttackPrepare(targetPos, 0f, null, null, true);

		if (isShowAttackCircle
			&& battleUnit != null
			&& !isDefendUnit
			)
		{
			this.effectTrans = EffectManager.Instance.AddAndReturnTarget(EffectReference.Type.TroopTargetLocated, lookAtPos); //the attack circle
			this.effectTrans.name = "01_" + this.effectTrans.name;
			MyPoolManager.Despawn(this.effectTrans, 2.5f);
			battleUnit.SetEffectTrans(this.effectTrans);
		}
	}
	
	/* Update unit rage spell. */
	public void UpdateUnitRageSpell(int SpeedBost)
	{
		if (hitPoints <= 0f)
		{
			return;
		}

		CharacterControl.RageSpellEffect(true, 0f);
		
		// Each cast restarts the removal timer, but the boost is added only on the first cast
		// while rage is active.
		CancelInvoke("RemoveRageEffect");
		Invoke("RemoveRageEffect", SpellReference.GetRageEffectTime());
		if (!this.isRageSpellApply )
		{
			// speedBoost is stored even when the unit is not running. StartMoveAction reads it
			// later.
			speedBoost = SpeedBost;
			this.isRageSpellApply = true;
			ApplyRageEffect(SpeedBost);
		}
	}

	/* Update unit freeze spell. */
	public void UpdateUnitFreezeSpell(float skillTime)
	{
		if (hitPoints <= 0f)
		{
			return;
		}
		
		// The tint length truncates skillTime to whole seconds and is not scaled by playSpeed,
		// unlike the freeze timer below.
		CharacterControl.spriteAnimationCache.ChangeColorTo(new Color(0.13f, 0.74f, 1f, 1f), 0.25f, true, (int)skillTime, 0.25f);
		SetState(State.IDLE, spriteDirection); //no movement
		this.isFreeze = true;
		

		CancelInvoke("CheckFreezeEffect");
		InvokeRepeating("CheckFreezeEffect", skillTime / BattleReplay.playSpeed - 0.2f, 0.2f);
		// The deadline is 1 s before the scaled end, but the first check runs 0.2 s before it. So
		// the first check already finds the deadline passed. Example: skillTime 4 at 2x gives a
		// first check at 1.8 s and a deadline at 1.0 s.
		this.freezeEffectTime = Time.time + skillTime / BattleReplay.playSpeed - 1f;
	}
	
	private void CheckFreezeEffect()
	{
		if (IsDie())
		{
			this.StopFreezeEffect();
			return;
		}
		if (Time.time > this.freezeEffectTime)
		{
			this.StopFreezeEffect();
		}
	}


	private void StopFreezeEffect()
	{
		CancelInvoke("CheckFreezeEffect");
		this.isFreeze = false;
	}

	/* Apply Rage Effect. */
	public virtual void ApplyRageEffect(int SpeedBost)
	{
		if (state == State.RUN)
		{
			speedBoost = SpeedBost;
			// Only a running unit gets the boost. RemoveRageEffect subtracts it only when
			// speedBoost is positive and the unit is running.
			moveSpeed += speedBoost; //standardMoveSpeed is not affected
		}
	}

	/* Remove Rage Effect. - called after the rage effect time */
	public virtual void RemoveRageEffect()
	{
		this.isRageSpellApply = false;

		if (speedBoost > 0
			&& state == State.RUN)
		{
			moveSpeed -= speedBoost; //standardMoveSpeed is not affected
			speedBoost = 0;
		}

		CharacterControl.RageSpellEffect(false, 0f);
	}

	/* Update unit jump spell. */
	public void UpdateUnitJumpSpell()
	{
		if (hitPoints <= 0f)
		{
			ResetShader();
			return;
		}
		
		// A single call plays the jump effect twice, 0.1 s apart. ResetShader calls back while the
		// index is 1, and the second pass raises it to 2 so the next reset clears it to 0.
		this.jumpShaderIndex++;
		Invoke("ResetShader", 0.1f);
		CharacterControl.UnitJumpEffect();
	}

	/* Reset shader. */
	private void ResetShader()
	{
		if (jumpShaderIndex == 1)
		{
			Invoke("UpdateUnitJumpSpell", 0.1f);
		}
		else
		{
			jumpShaderIndex = 0;
		}
	}

	/* Start idle. */
	public void StartIdle()
	{
		SetState(State.IDLE, spriteDirection);
	}

	/* Reach destination. */
	public override void ReachDestination()
	{
		pathCount = 0;

		base.thisTransform.localPosition += arrivalOffset;

		SetState(State.IDLE, spriteDirection);

		// A queued attack starts only within minAttackDistance, and is used up either way.
		if (isStartAttack
			&& Utils.VectorDistance(thisTransform.position, targetPos) <= minAttackDistance)
		{
			isStartAttack = false;
			
			UpdateMoveDirection(targetPos);
			
			SetState(State.ATTACK, spriteDirection);
		}
	}

	/* Attack Object. */
	public override void AttackObject()
	{
		if (Time.time > lastAttackTime)
		{
			if (unitType == 2 && BattleReplay.playSpeed == 4)
			{
				// At 4x, type 2 waits half its attack time, not a quarter. Example: attackSpeed
				// 1.0 gives 0.5 s, while other units get 0.25 s. Every unit waits at least 0.1 s.
				lastAttackTime = Time.time + Mathf.Max(0.1f, attackSpeed / 2f);
			}
			else
			{
				lastAttackTime = Time.time + Mathf.Max(0.1f, attackSpeed / BattleReplay.playSpeed);
			}
			
			// Type 7 skips the repeat animation, and its hit effect starts 0.5 s later. Type 15
			// plays no hit effect here.
			if (!IsShootingUnit()
				&& unitType != 7)
			{
				characterControl.RepeatAttackAnimation();
			}
			PlaySound(GetAttackString());
			
			if (unitType != 15)
			{
				if (unitType == 7)
				{
					StartCoroutine(AttackEffect(0.5f));
				}
				else
				{
					StartCoroutine(AttackEffect(0f));
				}
			}
		}		
	}
	
	public virtual bool IsShootingUnit() {
		return false;
	}
	
	/*	Position at which this unit is targeted.
     * flyUnitZ - offset for flying units
     */
	public override Vector3 GetTargetUnitPos()
	{
		return this.IsFlyUnit() ? thisTransform.position + new Vector3(0, 0, flyUnitZ) : thisTransform.position;
	}
	
	/* Get Next Move Pos
     * returns the next position on the path while running, otherwise the current position
     */
	public Vector3 GetNextMovePos()
	{
		// The next path node is index 1, so ground units need at least two nodes while running.
		return !this.IsFlyUnit() && state == State.RUN && movePath.Count > 1 ? movePath[1] : this.IsFlyUnit() ? thisTransform.position + new Vector3(0, 0, flyUnitZ) : thisTransform.position;
	}

	/* Set state. */
	public override void SetState(UnitBaseObject.State newState, DortefenCharacter.Substate substate = 0)
	{
		// While frozen or after the battle ends, ATTACK and RUN requests are dropped and the state
		// stays as it was. Other states still apply.
		if (!isFreeze && !BattleReplay.isBattleEnd)
		{ 
			state = newState;
			characterControl.PlayAnimation(state, substate, isFaceLeft);

			if (newState == UnitBaseObject.State.ATTACK)
			{
				characterControl.AttackPrepare(targetPos);
				PlaySound(GetAttackString());
			}
		} else if (newState != UnitBaseObject.State.ATTACK && newState != UnitBaseObject.State.RUN)
		{
			state = newState;
			characterControl.PlayAnimation(state, substate, isFaceLeft);
		}
	}

	/* Get hit. - performs a hit */
	public void GetHit(float damage, int hitType, bool isShowEffect)
	{
		if (hitPoints <= 0f)
		{
			return;
		}
		
		// A negative damage is a hit, and its size is added to currentDamage. Zero or positive
		// damage heals.
		if (damage < 0f)
		{
			currentDamage -= damage;

			if (hitType == 1
			   || hitType == 2
			   || hitType == 3
			   )
			{
				// Nothing to do
			}
			else if (hitType == 4) //quicksand
			{
				state = State.QUICK_SAND;
				isJumpOff = true;
				HideHealthBar();
				PlaySound("Die");
				
				characterControl.PlayQuickSand();
				Disapear(false);
				
				return;
			}
			else if (hitType == 5) //black hole
			{
				state = State.IDLE;
				isJumpOff = true;
				HideHealthBar();
				PlaySound("Die");
				Disapear(false);

				return;
			}
			
			if (currentDamage >= hitPoints)
			{
				hitPoints = 0f;
				if (hitType != 4)
				{
					ShowEffectWhenDie();
				}
				
				HideHealthBar();
				
				// Heroes (types 14 and 15) stay in the scene stunned instead of disappearing.
				if (unitType == 14 || unitType == 15)
				{
					SetState(State.STUN, spriteDirection);
					RemoveCrownImage();

					SoldierHero soldierHero = gameObject.GetComponent<SoldierHero>();
					if (soldierHero != null) {
						soldierHero.KillEffect();
					}
				}
				else
				{
					Disapear(false);
				}
				
				PlaySound("Die");
			}
			else
			{
				PlaySound("GetHit");
				ShowHealthBar();
			}
		}
		else //healing
		{
			if (hitType == 6) //heal effect 
			{
				characterControl.UnitHealEffect();
			}
			
			currentDamage = Mathf.Max(0f, currentDamage - damage);
			
			if (currentDamage > 0f)
			{
				ShowHealthBar();
			}
			else
			{
				// A fully healed hero keeps its bar. Other units hide theirs.
				if( unitType == 14 || unitType == 15 )
				{
					ShowHealthBar();
				}
				else
				{
					HideHealthBar();
				}
			}
		}
	}

	/* Unit die manually */
	public void UnitDieManually()
	{
		if (hitPoints <= 0f)
		{
			return;
		}
		
		hitPoints = 0f;

		HideHealthBar();
		
		if ( unitType == 14 || unitType == 15 ) { 
			
			SetState(State.STUN, spriteDirection);
			RemoveCrownImage();
		} else {
			Disapear(false);
		}
		
		PlaySound("Die");
	}
	
	public void SetQuicksandPos(Vector3 quicksandPos)
	{
		targetPos = quicksandPos;
	}
	
	/* Play Quicksand. */
	public void PlayQuickSand()
	{	
		state = State.QUICK_SAND;
		
		for (int i = 0; i < characterControl.shadows.Length; i++)
		{
			characterControl.shadows[i].Destroy();
		}
		
		isJumpOff = true;
		characterControl.PlayQuickSand();
		// Applies 1 point of damage with type 0, through the ordinary damage path.
		GetHit(-1f, 0, true);
	}
	
	/* Start Hero Ability. */
	public void StartHeroAbility(float skillTime, float speedBoost)
	{
		SoldierHero soldierHero = gameObject.GetComponent<SoldierHero>();
		
		if (soldierHero != null)
		{
			soldierHero.StartHeroVisualEffect(skillTime);
			if (state == State.RUN)
			{
				moveSpeed += speedBoost;
			}
		}
	}
	
	/* Stop action. */
	public override void StopAction()
	{
		if (hitPoints <= 0f)
		{
			return;
		}
		
		SetState(State.IDLE, spriteDirection);
		
		RemoveHealthProgress(); //Remove this health progress object.
		
		//For hero
		RemoveCrownImage();
		
		// Passing false skips the death effect. Heroes still shake the screen.
		ShowEffectWhenDie(false);
		
		if (unitType == 14
		    || unitType == 15)
		{
		
			if (gameObject.GetComponent<SoldierHero>() != null) {
				gameObject.GetComponent<SoldierHero>().KillEffect();
			}
		}
	}

	/* Show Effect When Deploy the unit at a battle init*/
    private void ShowEffectWhenDeploy() {
	
		EffectManager.Instance.Add(EffectReference.Type.TroopDeployment, characterControl.shadows[0].CurrentPosition, 0.3f, ZDepthMap.Get(ZDepthMap.Type.UNIT_SHADOW), -1000);
	}

	/* Show Effect When the unit dies */
	private void ShowEffectWhenDie(bool isDie = true)
	{
		
		if (unitType == 14 || unitType == 15)
		{
			StartCoroutine(ScreenShake());
		}
		
		if ( isDie ) {
			if (unitType == 5) {
				EffectManager.Instance.AddAndLimit(EffectReference.Type.QuadcopterUnitDeath, thisTransform.position +  new Vector3(0, 0, healthBarPos.z), 3f);
			} else {
				EffectManager.Instance.AddAndLimit(EffectReference.Type.TroopDeath, thisTransform.position +  new Vector3(0, 0, healthBarPos.z), 3f);
			}
		}
	}
	
	public void Explode() {
		if (hitPoints > 0f)
		{
			// Heroes survive the explosion. Only their crown and health bar are removed.
			if ( unitType != 14 && unitType != 15 ) {
				ShowEffectWhenDie(false);
				Disapear(true);
			} else {
				this.RemoveCrownImage();
				this.RemoveHealthProgress(); //Remove this health progress object.
			}
		}
	}
	
	public override bool IsAttackUnit() {
		return true;
	}
	
	/* Property 'IsSpeedBoost' */
	public virtual bool isSpeedBoost() {
		return false;
	}
	
	/* Reset the speed boost */
	public virtual void ResetSpeedBoost()
	{
	}
}
