/*
 * Drives one battlefield soldier, built on UnitBaseObject. Init seeds transform and state and
 * loads stats through SetProperties, then spawns the deploy effect, the health bar and, for
 * heroes, the crown. Damage comes in through the GetHitBy* methods: each sets getHitType and
 * funnels into GetHit, which adds to currentDamage and reports to BattleEvent. When currentDamage
 * reaches hitPoints, GetHit runs the death path: effects, stun or disappearance, DieEvent with
 * golem splash and goblin spawns, graves, and the hero HP sync. GetHeal lowers currentDamage
 * again. The health bar and crown are spawned lazily from MyPoolManager and given back through the
 * Remove* methods.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Boomlagoon.JSON;

public class SoldierBaseObject : UnitBaseObject
{
    #region General constants

    /// <summary>
    /// Replaced by damagePerSecond in SetProperties, so this default only lasts until then.
    /// </summary>
    protected float hitDamage = 0.5f;							// The amount of points that are taken from the opponents hitpoints when a hit is made.
    protected float attackSpeed = 1.6f;							// The time between attacks
    /// <summary>
    /// Loaded by SetProperties and then clamped to 0.1 s below attackSpeed if it is not already
    /// shorter.
    /// </summary>
    protected float animationHitTime = 0.5f;
    /// <summary>
    /// SetProperties sets this to attackSpeed.
    /// </summary>
    protected float animationDelay = 0.6f;
    /// <summary>
    /// Z lift that Init stores in flyUnitOffset; flying units report their aim position raised by
    /// this much.
    /// </summary>
    protected float flyUnitZ = 60f;

    /// <summary>
    /// Local offset for the non-hero health bar, added on top of topSprite; its z also lifts the
    /// death effect in ShowEffectWhenDie.
    /// </summary>
    protected Vector3 healthBarPos = new Vector3(-13f, 0f, 10);
    public Vector3 heroHealthBarPos = new Vector3(-24f, 0f, 10f);
    protected Vector3 crownPos = new Vector3(-38.3f, 0f, 10);
    /// <summary>
    /// Lower limit, in tiles, for the attack reach of non-falcon units. SetProperties raises it to
    /// 2 for HERO and GOLEM and lowers it to 0.8 for WHELP.
    /// </summary>
    private float MIN_ATTACK_TILE = 1.4f;
    /// <summary>
    /// Seconds a non-hero attacker's bar stays up after the last hit before FadeOutHealthBar fades
    /// it.
    /// </summary>
    private float healthBarFadeTime = 3f;
    /// <summary>
    /// Seconds that a fire-tower hit keeps IsHitByFireTower true, which zeroes non-queen heals.
    /// </summary>
    private float FIRE_TOWER_TIME = 0.8f;
    #endregion
    #region Property variables

    public int unitSpace;										// Sets the capacity for each unit.
										

    #endregion
    #region logic variables

    /// <summary>
    /// Read from SoldierReference; HitDamage and HitDamageForWall are based on it.
    /// </summary>
    protected float damagePerSecond;
    protected int attackTarget;									// 0: building, 1: trap, 16: wall, 32: all: Building values in hex format
    protected int preferredTarget;								// The preferred target based on the building's hex value
    protected int preferredAttackBonus;							// The bonus percent per hit if target is the preferred one (e.g. air defense / flying unit)
    protected int damageType;
    protected float damageRadius;								// Radius in Tiles around the main target to cause secondary damage 

    protected int soldierGroup;									// Is this soldier a heavy machine gun? Then the value is 1.
    protected float searchRadius;

    /// <summary>
    /// Splash damage dealt in GolemDie, exposed through GetDeathDamage.
    /// </summary>
    protected float damgeWhenDeath;

    protected SoldierBaseObject opponentUnit;							// The target of this soldier

    protected Vector3 opponentPreviousPos;
    protected Vector3 attackPos;

    /// <summary>
    /// Damage taken so far. Remaining HP is hitPoints minus this, floored at zero. Heals lower it
    /// but never below zero.
    /// </summary>
    protected float currentDamage;

    protected UnitManager unitManager;
    /// <summary>
    /// Chooses whether GetAttackEffectPos and SpecialCheckTarget work with opponentUnit or with
    /// targetObj.
    /// </summary>
    protected bool isAttackUnit;
    /// <summary>
    /// Code stamped by the calling GetHitBy* method and passed to BattleEvent: 1 king, 2 queen, 3
    /// shoot, 4 quick sand, 7 fire tower. A spell heal sets 6. GetHit resets it to 0. Value 4 skips
    /// the death effect and the grave.
    /// </summary>
    protected int getHitType;

    private tk2dSpriteAnimator spriteEffect;

    public HUDSlider healthProgress;
    private HUDButton crownImage;
    /// <summary>
    /// Height anchor for HUD items. Heroes and the crown use the z of the HealthPoint child; other
    /// units use characterControl.GetYBound().
    /// </summary>
    protected float topSprite;
    protected float lastHitTime;

    protected bool isShowAttackCircle;

    protected bool hasAttackCircle;

    /// <summary>
    /// Earliest time at which ShowAttackCircle may answer true again.
    /// </summary>
    private float lastAttackCircleTime;
    /// <summary>
    /// Stored in world units, that is tiles multiplied by FightScreen.FLOOR_HEIGHT.
    /// </summary>
    protected float attackDistance;                             // only for soldiers, measured in cells -> see ShowRange()
    /// <summary>
    /// Pulse target for ScaleUp: the start scale with z stretched by 1.5.
    /// </summary>
    private Vector3 maxScale;
    private Vector3 minScale;
    /// <summary>
    /// True from spawn while the character is hidden, until ShowCharacterAfterTime clears it and
    /// reveals the character.
    /// </summary>
    protected bool isJustInit;

    protected TileObject buildingObj;

    /// <summary>
    /// The "HealthPoint" child, found lazily; its local z places the hero bar and the crown.
    /// </summary>
    public Transform healthPoint;
    /// <summary>
    /// Time before which a further spell heal is ignored; each accepted spell heal sets it 0.3 s
    /// ahead.
    /// </summary>
    private float lastHealTime;
    private Vector3 flyUnitOffset;

    /// <summary>
    /// Set together with fireTowerEffectTime; CheckFireTowerEffectTime clears it once that time has
    /// passed.
    /// </summary>
    private bool isGetHitByFireTower;
    private float fireTowerEffectTime;

    protected bool isSkeletonJumping;
    protected bool isActionStopped;
    protected UnitBaseObject.State oldState;

    public DortefenCharacter CharacterControl
    {
        get { return characterControl; }
    }

    #endregion
    #region logic methods

    /// <summary>
    /// Spawns the pooled crown on first access and parents it to this unit. It is offset by
    /// crownPos plus topSprite: with a HealthPoint z of 20, (-38.3, 0, 30) is added to its local
    /// position. Later accesses reuse it until RemoveCrownImage.
    /// </summary>
    public HUDButton CrownImage
    { get {
            if (healthPoint == null)
            {
                healthPoint = transform.Find("HealthPoint");
            }

            if (crownImage == null)
            {
                Transform crownTrans = MyPoolManager.Spawn("BtnHeroCrown", false, true);
                topSprite = healthPoint.localPosition.z;

                Utils.SetParent(thisTransform, crownTrans);
                crownTrans.localPosition += crownPos + new Vector3(0, 0, topSprite);
                crownImage = crownTrans.GetComponent<HUDButton>();
                crownImage.Init(true, true);
            }
            return crownImage;
        }
    }

    /// <summary>
    /// Returns the crown to the pool and nulls the field, so the next CrownImage access spawns a
    /// new one.
    /// </summary>
    public void RemoveCrownImage()
    {
        if (crownImage != null)
        {
            crownImage.RemoveButton();
            MyPoolManager.Despawn(crownImage.transform);
            crownImage = null;
        }
    }

    /// <summary>
    /// Lazily spawns the bar prefab: defend units get the enemy bar, heroes the hero bar, everyone
    /// else the regular one. The bar is parented to this unit and offset by heroHealthBarPos or
    /// healthBarPos plus topSprite, then initialised.
    /// </summary>
    public virtual HUDSlider HealthProgress
    { get
		{
            if (healthPoint == null)
            {
				 healthPoint = transform.Find("HealthPoint");				
            }

            if (healthProgress == null)
			{
				Transform healthBarTrans;
                if (IsDefendUnit())
                {
                    healthBarTrans = MyPoolManager.Spawn("CharacterEnemyHealthProgress", false, true);
                }
                else if (IsHero())
                {
                    healthBarTrans = MyPoolManager.Spawn("HeroHealthBar", false, true);
                }
                else
                {
                    healthBarTrans = MyPoolManager.Spawn("CharacterHealthProgress", false, true);
                }
               

                if (IsHero())
                {
					// Without a HealthPoint child, a hero keeps whatever topSprite already holds.
					if(healthPoint != null)
                    	topSprite = healthPoint.localPosition.z;
                }
                else
                {
                    topSprite = characterControl.GetYBound();
                }

                Utils.SetParent(thisTransform, healthBarTrans);
				
                if(IsHero())
				{
					healthBarTrans.localPosition += heroHealthBarPos + new Vector3(0,0,topSprite);
				}
				else
				{
					healthBarTrans.localPosition += healthBarPos + new Vector3(0,0,topSprite);
				}

                healthProgress = healthBarTrans.GetComponent<HUDSlider>();
                healthProgress.Init(true);
            }

            return healthProgress;
        }
    }

    /// <summary>
    /// Pairs with HealthProgress; nulling the field makes the getter spawn a new bar next time.
    /// </summary>
    public void RemoveHealthProgress()
    {
        if (healthProgress != null)
        {
            healthProgress.RemoveSlider();
            MyPoolManager.Despawn(healthProgress.transform);
            healthProgress = null;
        }
    }

    public virtual void SetManager(UnitManager manager)
    {
        unitManager = manager;
    }

    #endregion

    /// <summary>
    /// Order matters here. characterControl and snapOffset must be set before SetProperties,
    /// because it calls characterControl.SetAttackSpeed and adds the depth to snapOffset.
    /// SetBulletProperties must come after SetProperties, which fills damageType and damageRadius.
    /// </summary>
    public void Init(Vector3 positionOffset,int sType,int sLevel,DortefenCharacter dortefenCharacter)
    {
        // Random Y between 0.1 and 0.9, folded into snapOffset, so units dropped with the same
        // offset still differ slightly.
        randomOffset = new Vector3(0f, UnityEngine.Random.Range(0.1f, 0.9f), 0f);
        testName = "Mercenary"+ UnityEngine.Random.Range(0,1000);
        lastAttackTime = Time.time;
        lastHitTime = Time.time;
        thisTransform = transform;
		snapOffset = positionOffset + randomOffset;
		unitType = sType;
		unitLevel = sLevel;
        characterControl = dortefenCharacter;
        SetState(State.IDLE, spriteDirection);
		isDespawn = false;
        isJumping = false;
        isShowAttackCircle = true;
        isGetHitByFireTower = false;
        isSpawnUnit = false;
        isActionStopped = false;
        
        pathCount = 0;
        maxScale = new Vector3(thisTransform.localScale.x, thisTransform.localScale.y, thisTransform.localScale.z * 1.5f);
        minScale = thisTransform.localScale;       
		movePath = new List<Vector3>();
		wallPath = new List<Vector3>();
		pathFinder = Director.Instance.CurrentScreen.GetFinder();
		spriteDirection = DortefenCharacter.Substate.CENTER;

		ShowEffectWhenDeploy();

		SetProperties();
		
		Substart();

        MoveShadow();
		
        InitCamera();

        // Computed after SetProperties so that it uses the final snapOffset, including the depth
        // added there.
        lastMovePos = thisTransform.position - snapOffset;

        flyUnitOffset = new Vector3(0, 0, flyUnitZ);
        if (unitType == (int)SoldierType.SWORDSMAN)
        {
            currentSoundAttackIndex = UnityEngine.Random.Range(0, 8);
        }

        isSearching = false;
        isFightScreen = Director.Instance.IsFightScreen();

        // StartCoroutine runs DelaySearch up to its first yield before returning, so the
        // isSearching check below sees what that first stretch sets.
        if (!IsDefendUnit())
        {
            StartCoroutine(DelaySearch());           
        }



        // A non-healer attacker that is already searching stays hidden for 0.5 s.
        // ShowCharacterAfterTime reveals it only while isJustInit is still true.
        if (isSearching && !IsDefendUnit() && unitType != (int)SoldierType.HEALER)
        {
            isJustInit = true;
            characterControl.Hide(true);
            Invoke("ShowCharacterAfterTime", 0.5f);
        }

        // Defenders and healers open their battle event at once, provided the fight has started
        // and no event id is set yet.
        if (IsDefendUnit() || unitType == (int)SoldierType.HEALER)
        {
            if (unitEventId < 0 && FightScreen.isStartFight)
            {
                UnitStartEvent();
            }

        }

        // HERO and PALADIN always show their bar, and a crown labelled with their level; reading
        // CrownImage spawns the crown.
        if (sType == (int)SoldierType.HERO || sType == (int)SoldierType.PALADIN)
        {
            ShowHealthBar();
            CrownImage.SetText(sLevel.ToString());
            CrownImage.Show();
        }

        // Defend units other than the falconer keep their bar visible from the start.
        if (IsDefendUnit() && !IsFalconer())
        {
            ShowHealthBar();
        }

        characterControl.SetBulletProperties(unitManager, this, damageType, damageRadius, unitType);


        // Z offset that scales with sprite height: a GetYBound of 50 gives -0.9.
        quickSandOffset = new Vector3(0, 0, -characterControl.GetYBound() * 0.018f);

    }

    /// <summary>
    /// 0.1 s tween up to maxScale, then ScaleDown eases back over 0.2 s, a 0.3 s pulse.
    /// </summary>
    public void ScaleUp()
    {
        
        HOTween.To(thisTransform, 0.1f, new TweenParms().Prop("localScale", maxScale).OnComplete(ScaleDown));
    }

    private void ScaleDown()
    {
        HOTween.To(thisTransform, 0.2f, new TweenParms().Prop("localScale", minScale));
    }

    private void ShowCharacterAfterTime()
    {
        if (isJustInit)
        {
            isJustInit = false;
            characterControl.Hide(false);
        }
    }

    /// <summary>
    /// StopCoroutine with a string stops only coroutines started by name, which is how
    /// ShowHealthBar starts the fade.
    /// </summary>
    public void HideHealthBar()
    {
        StopCoroutine("FadeOutHealthBar");
        RemoveHealthProgress();
    }

    /// <summary>
    /// Sets the bar to the fraction of HP left: 100 hitPoints with 30 damage gives 0.7. Ordinary
    /// attackers restart the fade timer on each call, so their bar fades healthBarFadeTime seconds
    /// after the last update. Heroes and defenders keep theirs.
    /// </summary>
    public void ShowHealthBar()
    {
        if (IsDie())
            return;

        float crtValue = Mathf.Max(0f, hitPoints - currentDamage);

        HealthProgress.Show();
        HealthProgress.slider.sliderValue = CalculateSliderValue(crtValue, (float)hitPoints);

        if (unitType != (int)SoldierType.HERO && unitType != (int)SoldierType.PALADIN && !IsDefendUnit())
        {
            StopCoroutine("FadeOutHealthBar");
            StartCoroutine("FadeOutHealthBar");
        }

        // Reads the field directly because the HealthProgress getter above has already filled it.
        healthProgress.ChangeForeGroundSprite(!IsDefendUnit());

    }

    /// <summary>
    /// Fades the bar only if it still exists after the wait; HideHealthBar cancels this coroutine
    /// before despawning the bar.
    /// </summary>
    private IEnumerator FadeOutHealthBar()
    {
        yield return new WaitForSeconds(healthBarFadeTime);

        if (healthProgress != null)
        {
            healthProgress.FadeOut();
        }
        
    }

    private float CalculateSliderValue(float crtValue, float aMaxValue)
    {
        return crtValue / aMaxValue;
    }

    /// <summary>
    /// Fills the stats for this type and level from SoldierReference through out parameters, then
    /// derives reach, timing and depth from them.
    /// </summary>
    public void SetProperties()
    {
        SoldierReference.SetUnitProperties(unitType, unitLevel, out unitGroup, out unitSpace, out damagePerSecond, out attackSpeed, out animationHitTime, out attackTarget, out moveSpeed, out hitPoints, out preferredTarget, out preferredAttackBonus, out damageType, out damageRadius, out soldierGroup, out standDistance, out searchRadius, out damgeWhenDeath);

        // Set attage speed on SpriteAnimations
        characterControl.SetAttackSpeed(attackSpeed, animationHitTime);

        hitDamage = damagePerSecond;

		// Example: an attackSpeed of 1.0 with a hit time of 1.2 gives 0.9.
		if(animationHitTime >= attackSpeed)
			animationHitTime = attackSpeed - 0.1f;

        // A falcon's reach is just standDistance. Other units reach at least MIN_ATTACK_TILE
        // tiles: a standDistance of 0.5 still yields 1.4 tiles times FLOOR_HEIGHT.
        if (unitType == (int)SoldierType.FALCON)
        {
            attackDistance = standDistance * FightScreen.FLOOR_HEIGHT;
        }        
        else
        {
            if(unitType == (int)SoldierType.HERO || unitType == (int)SoldierType.GOLEM)
            {
                MIN_ATTACK_TILE = 2;
            }
            else if(unitType == (int)SoldierType.WHELP)
            {
                MIN_ATTACK_TILE = 0.8f;
            }
            attackDistance = Mathf.Max(MIN_ATTACK_TILE, standDistance) * FightScreen.FLOOR_HEIGHT;
        }

        animationDelay = attackSpeed;        
        
        // Group 1 adds the character depth scaled by the type's atlas factor. Group 0 sits above
        // the floor's maximum depth, shares that Y with its shadow and moves to it at once. Other
        // groups get no offset.
        switch (unitGroup)
        {
            case 1: snapOffset += new Vector3(0, (ZDepthMap.Get(ZDepthMap.Type.CHARACTERS) * SoldierReference.atlasType[unitType]), 0);
                break;
            case 0: snapOffset += new Vector3(0, (Floor.Instance.GetMaxZDepth() + ZDepthMap.Get(ZDepthMap.Type.FIGHT_FLY_UNIT) * SoldierReference.atlasType[unitType]), 0);
                zDepthShadow = snapOffset.y;
                Utils.SetPositionY(thisTransform, snapOffset.y);
                break;
        }
    }

    /// <summary>
    /// Overrides the maximum HP loaded by SetProperties, so call it after Init.
    /// </summary>
    public void SetHitPoint(int strength)
    {
        hitPoints = strength;
    }

    public virtual void SetOpponent(SoldierBaseObject opponent)
    {
        
    }

    /// <summary>
    /// Closes an open move event if running, goes idle, syncs hero HP, and drops the bar, the
    /// attached effect and any hero effect.
    /// </summary>
    public override void StopAction()
    {
		if(state == State.RUN)
            UnitUpdateMoveEvent(false, -1);
         
        SetState(State.IDLE, spriteDirection);
        ReUpdateHeroBlood();
        RemoveHealthProgress();

        if (effectTrans != null)
        {
            if (effectTrans.gameObject.activeInHierarchy)
            {

                MyPoolManager.Despawn(effectTrans);
            }
            // Detached and cleared even when it was inactive and therefore not despawned.
            effectTrans.parent = null;
            effectTrans = null;
        }        

        if(unitType == (int)SoldierType.HERO || unitType == (int)SoldierType.PALADIN)
        {
            if (gameObject.GetComponent<SoldierHero>() != null)
            {
                gameObject.GetComponent<SoldierHero>().KillEffect();
            }
        }        
    }

    /// <summary>
    /// Writes remaining HP into slot 0 for HERO and slot 1 for PALADIN, truncated: 100 minus 30.6
    /// stores 69.
    /// </summary>
    public virtual void ReUpdateHeroBlood()
    {
        if (unitType == (int)SoldierType.HERO)
        {
            UnitTrainingManager.SetHeroHitPoint(0, (int)(Mathf.Max(hitPoints - currentDamage, 0f)));
        }
        if (unitType == (int)SoldierType.PALADIN)
        {
            UnitTrainingManager.SetHeroHitPoint(1, (int)(Mathf.Max(hitPoints - currentDamage, 0f)));
        }
    }

    public virtual int GetUnitCurrentHP()
    {
        return (int)(Mathf.Max(hitPoints - currentDamage, 0f));
    }

    public virtual float GetHitDamage()
    {
        return hitDamage;
    }

    /// <summary>
    /// Marks the unit for FIRE_TOWER_TIME seconds; another hit pushes the expiry further out. Each
    /// hit starts a 0.1 s repeating check. CancelInvoke by name stops all of these checks once the
    /// time has passed.
    /// </summary>
    public void GetHitByFireTower(float damage)
    {
        if (IsDie())
            return;
        isGetHitByFireTower = true;
        getHitType = 7;
        fireTowerEffectTime = Time.time + FIRE_TOWER_TIME;
        InvokeRepeating("CheckFireTowerEffectTime", 0.2f, 0.1f);
        GetHit(damage);
    }

    public void GetHitByKing(float damage)
    {
        if (IsDie())
            return;
        getHitType = 1;
        GetHit(damage);
    }

    public void GetHitByQueen(float damage)
    {
        if (IsDie())
            return;

        getHitType = 2;
        GetHit(damage);
    }

    public void GetHitByShoot(float damage)
    {
        if (IsDie())
            return;
		
        getHitType = 3;
        GetHit(damage);
    }

    /// <summary>
    /// Deals the full hitPoints, so the unit dies unless GetHit returns early. Type 4 suppresses
    /// the death effect and the grave.
    /// </summary>
    public void GetHitByQuickSand()
    {
        if (IsDie())
            return;
        state = State.QUICK_SAND;
        getHitType = 4;
        isJumpOff = true;
        characterControl.PlayQuickSand();
        GetHit(hitPoints);
    }

    /// <summary>
    /// Passes isBombHit as false, so a unit with IsSkillVisible true ignores these hits. Only bomb
    /// hits get through.
    /// </summary>
    public virtual void GetHit(float damage)
    {
        GetHit(damage, false);
    }
    public void GetHit(float damage,bool isBombHit)
    {
        if (IsDie() || (IsSkillVisible() && !isBombHit))
        {
            return;
        }

        currentDamage += damage;

        // Opens the battle event lazily so that the report below has an id.
        if (unitEventId < 0)
        {
            UnitStartEvent();
        }

        // Reported as a negative delta; GetHeal reports positive amounts.
        BattleEvent.UnitGetHit(unitEventId, -damage, getHitType, thisTransform.position);

        // Example: 95 damage on 100 hitPoints plus a hit of 10 makes 105, so the unit dies.
        // hitPoints drops to 0, which makes later HP reads return 0.
        if (currentDamage >= hitPoints)
        {
            hitPoints = 0;
            HideHealthBar();
            
            if (getHitType != 4)
            {
                ShowEffectWhenDie();
            }

            // Heroes are stunned and stay on the field rather than disappearing. Attacking heroes
            // also notify the soldier manager.
            if (unitType == (int)SoldierType.HERO || unitType == (int)SoldierType.PALADIN)
            {
                SetState(State.STUN, spriteDirection);
                RemoveCrownImage();

                if (!IsDefendUnit())
                {
                    Director.Instance.CurrentScreen.GetSoldierManager().HeroesDie();
                }
            }
            else
            {
                Disapear(false);
            }

            PlaySound("Die");
            DieEvent();
            // Graves are left only by attackers that did not die in quick sand and are not HERO,
            // PALADIN, GOLEM or WHELP.
            if (!IsDefendUnit() && getHitType != 4 && unitType != (int)SoldierType.HERO && unitType != (int)SoldierType.PALADIN && unitType != (int) SoldierType.GOLEM && unitType != (int)SoldierType.WHELP)
            {
                AddGrave();
            }
            ReUpdateHeroBlood();

            UpdateUnitDisapear();
        }
        else
        {
            PlaySound("GetHit");
            ShowHealthBar();
        }

        // Reset so the next hit starts from type 0 unless a GetHitBy* method stamps it.
        getHitType = 0;
    }

    /// <summary>
    /// Places a tombstone near the first shadow's tile. It skips flying units other than MINION,
    /// the battle machine, and the case where the grave limit is reached. ObjectManager.CanAddGrave
    /// picks the tile. Majilis tiles, and tiles hidden on the fight screen, are also skipped.
    /// </summary>
    public void AddGrave()
    {
        if (IsFlyUnit() && unitType != (int) SoldierType.MINION)
            return;
        

        if(unitType == (int)SoldierType.BATTLE_MACHINE || 
            (ObjectManager.Instance != null && ObjectManager.Instance.IsMaxGrave()))
            return;
        
        Floor floor = Director.Instance.currentScreen.floor;

        Tile tile = floor.WorldToTile(characterControl.shadows[0].CurrentPosition.x, characterControl.shadows[0].CurrentPosition.z);
        if (!floor.IsValidTile(tile))
            return;

        Tile addTile = ObjectManager.Instance.CanAddGrave(tile);
        

        if (unitManager != null && unitManager.IsMajilisTile(addTile))
            return;

        if (Global.isOnFightScreen && addTile != null && TileMap.GetHiddenTiles(addTile.xPos, addTile.yPos) != null)
        {
            return;
        }

       
        if (addTile != null)
        {
            JSONObject objectJson = new JSONObject();
            // Tutorial and dark-barrack units leave the dark tombstone; all others leave the
            // normal one.
            if (IsTutorialUnit() || IsDarkBarrackUnit())
            {
                objectJson.Add("ty", (int)TileObject.Type.DARK_TOMB_STONE);
            }
            else
            {
                objectJson.Add("ty", (int)TileObject.Type.TOMB_STONE);
            }

            // The "ti" array holds the tile x and y, a few fixed entries, and this unit's instance
            // id as a string.
            JSONArray infoJson = new JSONArray();
            infoJson.Add(addTile.xPos);
            infoJson.Add(addTile.yPos);
            infoJson.Add(9);
            infoJson.Add(1);
            infoJson.Add(false);
            infoJson.Add("null");
            infoJson.Add(GetInstanceID().ToString());

            objectJson.Add("ti", infoJson);

            TileObject tileObject = ObjectManager.Instance.Add(objectJson);

            // The obstacle map is indexed relative to the floor, so the floor's tile offsets are
            // subtracted.
            TileMap.SetObstacles(addTile.xPos - floor.GetXTileOffset(), addTile.yPos - floor.GetYTileOffset(),
                                                tileObject);
        }
    }

    /// <summary>
    /// Runs only while hitPoints is above 0, so a unit already killed by GetHit, which zeroes it,
    /// is skipped. Non-heroes disappear; heroes only lose their crown and bar.
    /// </summary>
    public void Explode()
    {
        if (hitPoints > 0)
        {
            if (unitType != (int)SoldierType.HERO && unitType != (int)SoldierType.PALADIN)
            {
                ShowEffectWhenDie(false);
                Disapear(false);
            }
            else
            {
                RemoveCrownImage();
                RemoveHealthProgress();
            }
        }
    }

    private void ShowEffectWhenDeploy()
    {
        EffectManager.Instance.Add(EffectReference.Type.TroopDeployment, characterControl.shadows[0].CurrentPosition, 0.3f, ZDepthMap.Get(ZDepthMap.Type.UNIT_SHADOW));
    }

    /// <summary>
    /// Heroes shake the screen whether or not isDie is set. A false isDie skips the death
    /// particles. FALCON gets its own death effect.
    /// </summary>
    public void ShowEffectWhenDie(bool isDie = true)
    {
        if (IsHero())
        {
            StartCoroutine(ScreenShake());
        }
        if (isDie)
        {
            if (unitType == (int) SoldierType.FALCON)
            {
                EffectManager.Instance.AddAndLimit(EffectReference.Type.QuadcopterUnitDeath, thisTransform.position + new Vector3(0f, 0f, healthBarPos.z), 3f);
            }
            else
            {
				
				EffectManager.Instance.AddAndLimit(EffectReference.Type.TroopDeath, thisTransform.position + new Vector3(0f, 0f, healthBarPos.z), 3f);
            }
        }
        
    }

    /// <summary>
    /// A running ground unit with at least two path points returns movePath[0] if the caller is its
    /// current target, otherwise movePath[1]. Otherwise it returns the current position, lifted by
    /// flyUnitOffset for flyers.
    /// </summary>
    public Vector3 GetNextMovePos(GameObject obj)
    {
        if (!IsFlyUnit())
        {
            if (state == State.RUN)
            {
                if (movePath.Count > 1)
                {
                    if (targetObj != null && targetObj.gameObject == obj)
                    {
                        return movePath[0];
                    }
                    else
                    {
                        return movePath[1];
                    }
                }
            }
        }

		return IsFlyUnit() ? thisTransform.position + flyUnitOffset : thisTransform.position;
    }

	public Vector3 GetTargetUnitPos()
	{
        return IsFlyUnit() ? thisTransform.position + flyUnitOffset : thisTransform.position;
	}

    /// <summary>
    /// Closes an open move event and handles hero effects and skill UI, then calls GolemDie, which
    /// filters by type itself.
    /// </summary>
    public virtual void DieEvent()
    {        
        if(currentEventId >= 0)
        {
            UnitUpdateMoveEvent(false);
        }

        if (unitType == (int)SoldierType.HERO || unitType == (int)SoldierType.PALADIN)
        {
            SoldierHero heroObj = gameObject.GetComponent<SoldierHero>();
            if (heroObj != null)
            {
                heroObj.KillEffect();
            }

            if (FightUIManager.Instance != null)
            {
                FightUIManager.Instance.UpdateSkillUIWhenHeroDie(unitType);
            }

        }

        GolemDie();
    }

    /// <summary>
    /// GOLEM and GOBLIN deal splash over Ceil(damageRadius) tiles, so 1.5 becomes 2. Attackers also
    /// hit buildings. A golem then spawns two goblins of its level, at x offsets from -6 to -1 and
    /// from 0 to 5, since the integer Random.Range excludes its maximum.
    /// </summary>
    public void GolemDie()
    {
        if(unitType == (int)SoldierType.GOLEM || unitType == (int)SoldierType.GOBLIN)
        {
            unitManager.AreaDamage(GetDeathDamage(), thisTransform.position, (int)Mathf.Ceil(damageRadius),1);
            if (!IsDefendUnit())
                TileMap.AreaDamageBuildingFromUnit(thisTransform.position, GetDeathDamage(), -1);

            if (unitType == (int)SoldierType.GOLEM)
            {
                if (IsDefendUnit())
                {
                    DefendUnitManager defManager = Director.Instance.CurrentScreen.GetDefendUnitManager();
                    defManager.AddUnit(thisTransform.position + new Vector3(UnityEngine.Random.Range(-6, 0), 0f, 0f), (int)SoldierType.GOBLIN, unitLevel);
                    defManager.AddUnit(thisTransform.position + new Vector3(UnityEngine.Random.Range(0, 6), 0f, 0f), (int)SoldierType.GOBLIN, unitLevel);
                }
                else
                {
                    SoldierManager manager = Director.Instance.CurrentScreen.GetSoldierManager();
                    manager.AddSoldier(thisTransform.position + new Vector3(UnityEngine.Random.Range(-6, 0), 0f, 0f), (int)SoldierType.GOBLIN, unitLevel);
                    manager.AddSoldier(thisTransform.position + new Vector3(UnityEngine.Random.Range(0, 6), 0f, 0f), (int)SoldierType.GOBLIN, unitLevel);
                }
                 
                
            }
        }
    }

    /// <summary>
    /// Does nothing in this class; the matching hooks below are empty here as well.
    /// </summary>
    public virtual void BoostEffect(int boostDamage, int boostPercentage, int boostSpeed, int eTime, int effectType)
    {

    }

    public virtual void JumpEffect(int eTime)
    {

    }

    public virtual void FreezeEffect(int eTime)
    {

    }

    public virtual void ItemDestroy(int objectIndex, bool wallDestroy)
    {

    }

    public virtual void HiddenDartBlowerShow()
    {

    }

    public virtual float GetDeathDamage()
    {
        return damgeWhenDeath;
    }

    /// <summary>
    /// True while the unit is damaged but alive and belongs to group 1.
    /// </summary>
    public bool NeedHealer()
    {
        return currentDamage > 0  && currentDamage < hitPoints && unitGroup == 1;
    }

    /// <summary>
    /// A fire-tower burn zeroes the heal unless it comes from the queen ability. Spell heals are
    /// limited to one per 0.3 s. Damage is floored at 0: 40 damage healed by 50 becomes 0.
    /// </summary>
    public void GetHeal(float healAmount, bool isSpell,bool isQueenAbility, bool isHealingHerbs)
    {
		
        if (!isQueenAbility && IsHitByFireTower())
        {
            healAmount = 0f;
        }

        // A second spell within 0.3 s returns here, before any healing or reporting.
        if (isSpell)
        {
			if(Time.time < lastHealTime)
				return;
			
			lastHealTime = Time.time + 0.3f;
			characterControl.UnitHealEffect();
        }
        if (isSpell)
        {
            getHitType = 6;

            characterControl.UnitHealEffect();
        }

        currentDamage = Mathf.Max(0, currentDamage - healAmount);

        if (unitEventId < 0)
        {
            UnitStartEvent();
        }

        BattleEvent.UnitGetHit(unitEventId, healAmount, getHitType, Vector3.zero, false);

        // Once fully healed, a defender keeps its bar shown. An ordinary attacker schedules a fade
        // and returns early, so it does not reach the hide branch below.
        if (currentDamage == 0)
        {
            if (IsDefendUnit())
            {
                ShowHealthBar();
            }
            else
            {
                if (unitType != (int)SoldierType.HERO && unitType != (int)SoldierType.PALADIN && !IsInvoking("FadeOutHealthBar"))
                {
                    Invoke("FadeOutHealthBar", healthBarFadeTime);
                    return;
                }
            }
        }
        if(currentDamage > 0)
        {
            ShowHealthBar();
        }
        else
        {
            if(unitType != (int)SoldierType.HERO && unitType != (int)SoldierType.PALADIN && !IsDefendUnit())
            {
                HideHealthBar();
                
            }
            else
            {
                ShowHealthBar();
            }
        }
    }

    public override float HitDamage()
    {
        return damagePerSecond;
    }

    /// <summary>
    /// Caps damage at 60 per level, doubles it and divides by attackSpeed. For example, 200 damage
    /// at level 2 gives min(200, 120) = 120, then 240 / 1.6 = 150.
    /// </summary>
    public override float HitDamageForWall()
    {
        float damage = Mathf.Min(HitDamage(), 60 * unitLevel);
        return ((damage * 2.0f) / attackSpeed);
    }

    /// <summary>
    /// True for a living unit when the opponent's group matches its own or is 0 or 2, when the
    /// caller flags a shooter, or when the opponent is group 1 and this unit is a RIFELMAN, FRAGMAN
    /// or PALADIN.
    /// </summary>
    public bool IsSupportUnitAttack(int opponentGroup, bool isShootingUnitTryingToAttack)
    {        
        if ((opponentGroup == unitGroup || opponentGroup == 2 || opponentGroup == 0 || isShootingUnitTryingToAttack || (opponentGroup == 1 && IsShootingUnitTryToAttack())) && !IsDie())
        {
            return true;
        }
        return false;
    }


    /// <summary>
    /// Alive, and the attacker's group is this unit's own group or 2.
    /// </summary>
    public bool IsAbleToBeAttacked(int uGroup)
    {
        return (uGroup == unitGroup || uGroup == 2) && !IsDie();
    }

    public bool IsMinion()
    {
        return unitType == (int)SoldierType.MINION;
    }

    public bool IsHealer()
    {
        return unitType == (int)SoldierType.HEALER;
    }

    public bool IsGolem()
    {
        return unitType == (int)SoldierType.GOLEM;
    }

    public bool IsPreferredTarget(int preferredType)
    {
        return preferredType == unitType;
    }

    /// <summary>
    /// Returns Vector3.zero when the relevant target is missing.
    /// </summary>
    public override Vector3 GetAttackEffectPos()
    {

        if (isAttackUnit)
        {
            if (opponentUnit == null)
                return Vector3.zero;
            return opponentUnit.GetTargetUnitPos();
        }
        else
        {
            if (targetObj == null)
                return Vector3.zero;
            return targetObj.GetCenterTilePos();
        }
    }

    public bool IsAttackingTarget(GameObject opp)
    {
        return isAttackUnit && opponentUnit != null && opponentUnit.gameObject == opp;
    }

    /// <summary>
    /// Presets facing, manager, event id and parent in one call.
    /// </summary>
    public void SetInitialFace(DortefenCharacter.Substate sDirection,bool faceLeft, UnitManager manager,UnitBaseObject pSoldier,int unitEventSetId)
    {
        spriteDirection = sDirection;
        isFaceLeft = faceLeft;
        unitManager = manager;
        unitEventId = unitEventSetId;
        parentSoldier = pSoldier;
    }

    public int GetUnitGroup()
    {
        return unitGroup;
    }

    public virtual bool IsShootingUnit()
    {
        return false;
    }

    public bool IsShootingUnitTryToAttack()
    {
        return (unitType == (int)SoldierType.RIFELMAN || unitType == (int)SoldierType.FRAGMAN || unitType == (int)SoldierType.PALADIN);
    }

    public virtual bool IsTutorialUnit()
    {
        return false;
    }

    public bool IsDarkBarrackUnit()
    {
        return (unitType == (int)SoldierType.MINION || unitType == (int)SoldierType.MINION_TWO || unitType == (int)SoldierType.MINION_THREE || unitType == (int)SoldierType.ASSASSIN || unitType == (int)SoldierType.GOBLIN);
    }

    /// <summary>
    /// True when quick sand can still take this unit: it is not already in QUICK_SAND and is not a
    /// HERO, PALADIN or GOLEM.
    /// </summary>
    public bool IsQuickSandEffect()
    {
        return state != State.QUICK_SAND && unitType != (int)SoldierType.HERO && unitType != (int)SoldierType.PALADIN && unitType != (int)SoldierType.GOLEM;
    }

    /// <summary>
    /// Rate limiter: returns true at most once every 0.8 s.
    /// </summary>
    public bool ShowAttackCircle()
    {
        if (Time.time > lastAttackCircleTime)
        {
            lastAttackCircleTime = Time.time + 0.8f;
            return true;
        }
        return false;
    }

    public override bool IsAttackUnit()
    {
        return true;
    }

    public bool IsHero()
    {
        return unitType == (int)SoldierType.HERO || unitType == (int)SoldierType.PALADIN;
    }

    /// <summary>
    /// Only defend units take the jump effect.
    /// </summary>
    public override bool IsJumpEffect()
    {
        return IsDefendUnit();
    }

    public bool IsHitByFireTower()
    {
        return isGetHitByFireTower && fireTowerEffectTime > Time.time;
    }

    private void CheckFireTowerEffectTime()
    {
        if (isGetHitByFireTower && Time.time > fireTowerEffectTime)
        {
            isGetHitByFireTower = false;
            CancelInvoke("CheckFireTowerEffectTime");
        }
    }

    public virtual int GetFreezeTime()
    {
        return 0;
    }

    /// <summary>
    /// A slow chaser, with moveSpeed below 30, that is within attackDistance of its opponent unit
    /// stops and counts as arrived.
    /// </summary>
    public override void SpecialCheckTarget()
    {
        if(isAttackUnit && opponentUnit != null && moveSpeed < 30f)
        {
            tmpVector3 = opponentUnit.GetCurrentPos();
            if (Utils.VectorDistance(thisTransform.position, tmpVector3) <= attackDistance)
            {
                SetState(UnitBaseObject.State.IDLE, spriteDirection);
                ReachDestination();
            }
        }
    }
}
