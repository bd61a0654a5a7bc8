/*
 * Temporary component that runs a hero's ability: a heal, timed boosts, summoned units and a
 * visual effect. SetManager, or SetManagerForReplay in replays, must come first. StartSkill then
 * loads the skill reference and schedules the heal, the boosts every 0.5 s and one spawn per
 * summoned unit on random walkable tiles around the hero. skillTime holds the end time.
 * CheckSkillEffect polls it and calls KillEffect, which stops the visuals, cancels all pending
 * invokes and removes this component.
 */
using System;
using UnityEngine;

public class SoldierHero : MonoBehaviour
{

    #region ACTION: execute ability

    /// <summary>
    /// Time.time at which the ability ends.
    /// </summary>
    float skillTime;
    HeroSkillReference skillReference;

    SoldierManager soldierManager;
    SoldierBaseObject parentScript;
    BattleUnit bUnit;
    Transform thisTransform;
    DijkstraFinder pathFinder;

    //get tiles during skill
    int[] walkTiles = new int[8];
    /// <summary>
    /// Filled together with walkTiles: slot i holds a neighbour tile, and walkTiles[i] is 1 when
    /// that tile is walkable.
    /// </summary>
    Tile[] tiles = new Tile[8];
    Transform effectAbility;
    DortefenCharacter characterControl;

    public void SetManager(SoldierManager sManager, SoldierBaseObject mScript, DortefenCharacter dortefenCharacter)
    {
        soldierManager = sManager;
        parentScript = mScript;
        thisTransform = transform;
        characterControl = dortefenCharacter;

        // The path finder is set only here, so the replay setup alone cannot spawn units.
        pathFinder = Director.Instance.CurrentScreen.GetFinder();
    }

    public void SetManagerForReplay(BattleUnit mScript, DortefenCharacter dortefenCharacter)
    {
        // Replay setup keeps the BattleUnit for IsTeacher and sets no manager or parent script.
        this.bUnit = mScript;
        this.characterControl = dortefenCharacter;
        this.thisTransform = transform;
    }

    public void StartSkill(int heroSkillType, int skillLevel)
	{
        skillReference = HeroSkillReference.Get(heroSkillType, skillLevel);

        if(parentScript.unitType == 15)
        {
            AudioManager.Instance.PlaySound("Teacher_Ability", 1f);
            parentScript.SetSkillVisible(true);
        }
        // The skill duration is divided by 1000 both for the hero event and for the visual
        // effect's length.
        parentScript.UnitHeroAbilityEvent(skillReference.duration/1000, skillReference.speedIncrease);
        Invoke("HealEffect", 0.1f);
        StartHeroVisualEffect(skillReference.duration/ 1000);

        // The boost repeats every 0.5 s, and BoostEffect returns without acting once skillTime has
        // passed.
        InvokeRepeating("BoostEffect", 0.1f, 0.5f);
        SetSpawnTile();
        // Spawns are spread 0.1 s apart. For example, 3 units appear at 0.1, 0.2 and 0.3 s.
        for(int i = 0; i < skillReference.numbSummonedUnit; i++)
        {
            Invoke("SpawnUnit", i * 0.1f + 0.1f);
        }
    }

    void SetSpawnTile()
    {
        Tile tile = pathFinder.GetTileFromPos(thisTransform.position);
        // Diagonal neighbours go to the even indices and straight neighbours to the odd ones;
        // SetTile stores each at index minus 1.
        SetTile(2, tile.xPos + 1, tile.yPos + 1);
        SetTile(4, tile.xPos + 1, tile.yPos - 1);
        SetTile(6, tile.xPos - 1, tile.yPos - 1);
        SetTile(8, tile.xPos - 1, tile.yPos + 1);

        SetTile(1, tile.xPos, tile.yPos + 1);
        SetTile(3, tile.xPos + 1, tile.yPos);
        SetTile(5, tile.xPos, tile.yPos - 1);
        SetTile(7, tile.xPos - 1, tile.yPos);
    }

    void SetTile(int index, int tileX, int tileY)
    {
        if(pathFinder.IsTileWalkable(new Tile(tileX, tileY)))
        {
            walkTiles[index - 1] = 1;
        }
        else
        {
            walkTiles[index - 1] = 0;
        }
        tiles[index - 1] = new Tile(tileX, tileY);
    }

    void SpawnUnit()
    {
        Vector3 pos = Vector3.zero;
        bool foundPos = false;
        int count = 0;
        int selectedTile = 0;
        // Tries at most 16 random slots out of the 8, so a walkable slot may still be missed by
        // chance.
        while(!foundPos && count < 16)
        {
            count++;
            selectedTile = UnityEngine.Random.Range(0, 8);
            if(walkTiles[selectedTile] > 0)
            {
                foundPos = true;
                // The random x offset is an integer from -6 to 5, since the integer Range excludes
                // its upper bound.
                pos = pathFinder.GetPosFromTile(tiles[selectedTile]) + new Vector3(UnityEngine.Random.Range(-6, 6), 0f, 0f);
                break;
            }
        }

        //If cannot find a empty tile, then just place it on the heros
        if(!foundPos)
        {
            pos = thisTransform.position + new Vector3(UnityEngine.Random.Range(-6, 6), 0f, 0f);
        }

        // The summoned unit's level comes from the training manager's level for that type.
        soldierManager.AddSoldier(pos, skillReference.summonedUnitType, UnitTrainingManager.GetUnitLevel(skillReference.summonedUnitType));
    }
        

	void HealEffect()
	{
		// Heals the hero once by the skill's health recovery.
		parentScript.GetHeal(skillReference.healthRecovery, false, true, false);

	}

    void BoostEffect()
	{
        if(skillTime < Time.time)
        {
            return;
        }
        // Type 14 boosts itself while alive and passes the skill's damage and speed values to
        // soldierManager.HeroSkillEffect at its position, even after it dies.
        if(parentScript.unitType == 14) //Rage Hero
        {
            if(!parentScript.IsDie())
            {
                parentScript.BoostEffect(skillReference.damageIncrease, 0, skillReference.speedIncrease, 1, 1);
            }
            soldierManager.HeroSkillEffect(skillReference.summonedUnitType, thisTransform.position, 5, skillReference.damageIncrease, skillReference.speedIncrease, 1);
        }
        else if(parentScript.unitType == 15 && !parentScript.IsDie()) //Heal Hero
        {
            parentScript.BoostEffect(skillReference.damageIncrease, 0, skillReference.speedIncrease, 1, 1);
        }
	}

    public void StartHeroVisualEffect(float sTime)
    {
        // Duration is divided by the replay play speed. For example, 10 s at speed 2 ends after 5
        // real seconds.
        skillTime = Time.time + sTime / BattleReplay.playSpeed;
        StartVisualityEffect();
        InvokeRepeating("CheckSkillEffect", 0.1f, 0.5f);
    }

    void CheckSkillEffect()
    {
        if(skillTime < Time.time)
        {
            KillEffect();
            return;
        }
    }

    void StartVisualityEffect()
    {
        if(IsTeacher())
        {
            // Two visual variants: type 15 uses the hero-ability tween, every other type a rage
            // color tween, each with its own pooled effect.
            characterControl.TweenHeroAbility(null);
            effectAbility = MyPoolManager.Spawn("Tank_Ability", false);
            effectAbility.transform.parent = thisTransform;
            effectAbility.transform.localPosition = Vector3.zero;
            // Raises the effect to the height ZDepthMap gives for effects.
            Utils.SetPositionY(effectAbility, ZDepthMap.Get(ZDepthMap.Type.EFFECT));
        }
        else
        {
            characterControl.TweenColorEffect(DortefenCharacter.EffectType.SpellRage, null);
            effectAbility = MyPoolManager.Spawn("Monkey_Ability", false);
            effectAbility.transform.parent = thisTransform;
            effectAbility.transform.localPosition = Vector3.zero;
            Utils.SetPositionY(effectAbility, ZDepthMap.Get(ZDepthMap.Type.EFFECT));
        }
    }

    public void KillEffect()
    {
        if(IsTeacher())
        {
            characterControl.EndTweenHeroAbility(null);
        }
        else
        {
            characterControl.StopColorEffect(DortefenCharacter.EffectType.SpellRage, null);
        }
        if(effectAbility != null)
        {
            Destroy(effectAbility.gameObject);
        }
        // Skill visibility is reset only outside replays, where parentScript is set.
        if(!FightScreen.isReplay)
        {
            if(IsTeacher())
            {
                parentScript.SetSkillVisible(false);
            }
        }

        // Cancels every pending Invoke on this component, including unfinished spawns and boosts,
        // before the component is destroyed.
        CancelInvoke();
        Destroy(this);
    }

    private bool IsTeacher()
    {
        return FightScreen.isReplay ? bUnit.unitType == 15 : parentScript.unitType == 15;
    }
    #endregion
}
