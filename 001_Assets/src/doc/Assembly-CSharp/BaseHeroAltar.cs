/*
 * Runs a hero altar building: it owns a spawned hero unit, tracks that hero's hit points, and
 * drives a regeneration countdown based on server time until the hero is back at full health. The
 * altar type picks the variant: the king altar uses unit type 14 and slot 0 of the static
 * heroHitPoints, and the queen altar uses unit type 15 and slot 1. Saved state arrives through
 * SubInit. AfterInitForDefensiveBuilding then picks the level data, checks hit points and spawns
 * the hero through StartHero, and SubSave writes the same five values back. While the hero
 * regenerates, a repeating UpdateProgress call derives hit points from endSleepTime and refreshes
 * the bars, the regen label and the buttons. Guard and sleep switches, upgrades and the instant
 * heal paid with gems all end in CharacterGoGuard or CharacterGoSleep.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

[Serializable]
public class BaseHeroAltar : BuildingAnimation
{
    /// <summary>
    /// True while the hero is below full hit points and regenerating. CheckHitPoint sets it, it is
    /// cleared when regen ends or is paid off, and SubSave writes it as element 1.
    /// </summary>
    public bool isRegen;

    public SoldierLevelReference soldierLevelRef = null;

    /// <summary>
    /// True when the hero guards the altar and false when it sleeps. StopGuard and StopSleep flip
    /// it, and SubSave writes it as element 0.
    /// </summary>
    public bool isGuard = true;

    /// <summary>
    /// Shared by every altar instance: index 0 holds the king altar hero's hit points and index 1
    /// the other hero's. SubInit fills it from save data, and on the fight screen StartHero and
    /// SubSave read hit points from here instead of from currentHitPoint.
    /// </summary>
    public static int[] heroHitPoints = new int[2];

    private int mCurrentHitPoint;

    private int currentHitPoint
    {
        get
        {
            return mCurrentHitPoint;
        }
        set
        {
            mCurrentHitPoint = value;
        }
    }

    /// <summary>
    /// Server times that bound the current regeneration; both are null when no regen is running.
    /// SubSave writes them as elements 2 and 3, and IsFinishRegen and SetCrtHP derive the remaining
    /// time and hit points from endSleepTime.
    /// </summary>
    private DateTime? startSleepTime = null;

    private DateTime? endSleepTime = null;

    /// <summary>
    /// Slot used both in heroHitPoints and in UnitTrainingManager's hero hit points: 0 for the king
    /// altar, 1 for the queen altar.
    /// </summary>
    private int characterHpIndex;

    /// <summary>
    /// Every hero spawned off the fight screen. Updates, hiding, level-ups and Destroy walk this
    /// list and skip entries that Unity has already destroyed.
    /// </summary>
    private List<UnitHero> heroes = new List<UnitHero>();

    /// <summary>
    /// Seconds left in the regeneration, as of the last SetCrtHP or FinishRegenNow call;
    /// GetRegenTimeLeft and the regen label read it.
    /// </summary>
    private int timeLeft;

    /// <summary>
    /// Loop counter kept as a field and shared by Destroy, GetRunTile, HideUnit and UpdateTroop, so
    /// none of those loops may call into another of them.
    /// </summary>
    private int iVar;

    /// <summary>
    /// StartHero sets this only off the fight screen; on the fight screen it hands the hero to the
    /// DefendUnitManager instead.
    /// </summary>
    private UnitHero hero;

    private UnitSelector unitSelector = null;

    private string heroPrefab;

    /// <summary>
    /// Set when the saved hit points exceed UnitTrainingManager's value after a fight, so
    /// CheckHitPoint starts a new regen window from now instead of reusing the saved times.
    /// </summary>
    private bool resetTime;

    private HUDButton crownImage;

    private HUDText regenTimeLabel;

    private HUDSlider healthProgress;

    /// <summary>
    /// Set to true only when a king altar loads from save data. It routes the regen display to the
    /// altar's own health bar and label instead of the hero's.
    /// </summary>
    private bool isKing;

    /// <summary>
    /// Local offsets for the crown, the health bar and the regen time label. Each is added after
    /// the element is parented to child, relative to the building's name position.
    /// </summary>
    private Vector3 crownPos = new Vector3(-39f, 0f, -5f), healthPos = new Vector3(-24f, 0f, -5f), buildtimePos = new Vector3(1f, 0f, 4f);

    /// <summary>
    /// Spawns the crown button from the pool on first read, at the name position shifted by
    /// crownPos. Any read after RemoveCrownImage therefore spawns a new one, so code that only
    /// wants to hide the crown checks the crownImage field first.
    /// </summary>
    public HUDButton CrownImage
    {
        get
        {
            if ((UnityEngine.Object)crownImage == (UnityEngine.Object)null)
            {
                Transform transform = MyPoolManager.Spawn("BtnHeroCrown", false, true, default(Vector3));
                transform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
                transform.parent = child;
                transform.localPosition += crownPos;
                crownImage = transform.GetComponent<HUDButton>();
                crownImage.Init(true, false);
            }
            return crownImage;
        }
    }

    /// <summary>
    /// Spawns the regen time label the same way on first read, offset by buildtimePos.
    /// </summary>
    public HUDText RegenTimeLabel
    {
        get
        {
            if ((UnityEngine.Object)regenTimeLabel == (UnityEngine.Object)null)
            {
                Transform val = MyPoolManager.Spawn("BuildTimeLabel", false, true, default(Vector3));
                val.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
                val.parent = child;
                val.localPosition = val.localPosition + buildtimePos;
                regenTimeLabel = val.GetComponent<HUDText>();
                regenTimeLabel.Init();
            }
            return regenTimeLabel;
        }
    }

    /// <summary>
    /// Returns the crown to the pool rather than destroying it, and clears the field so that the
    /// CrownImage getter spawns a fresh one next time.
    /// </summary>
    public void RemoveCrownImage()
    {
        if ((UnityEngine.Object)crownImage != (UnityEngine.Object)null)
        {
            crownImage.RemoveButton();
            MyPoolManager.Despawn(crownImage.transform);
            crownImage = null;
        }
    }

    /// <summary>
    /// Destroys the regen label outright; unlike the crown, it does not go back to the pool.
    /// </summary>
    public void RemoveBuildTimeHUD()
    {
        if ((UnityEngine.Object)regenTimeLabel != (UnityEngine.Object)null)
        {
            UnityEngine.Object.Destroy((UnityEngine.Object)regenTimeLabel.gameObject);
            regenTimeLabel = null;
        }
    }

    /// <summary>
    /// Spawns the altar's own health bar on first read, offset by healthPos.
    /// </summary>
    public HUDSlider HealthProgress
    {
        get
        {
            if ((UnityEngine.Object)healthProgress == (UnityEngine.Object)null)
            {
                Transform val = MyPoolManager.Spawn("HeroHealthBar", false, true, default(Vector3));
                val.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
                val.parent = child;
                val.localPosition = val.localPosition + healthPos;
                healthProgress = val.GetComponent<HUDSlider>();
                healthProgress.Init(true);
            }
            return healthProgress;
        }
    }

    public void RemoveHealthProgress()
    {
        if ((UnityEngine.Object)healthProgress != (UnityEngine.Object)null)
        {
            UnityEngine.Object.Destroy((UnityEngine.Object)healthProgress.gameObject);
            healthProgress = null;
        }
    }

    /// <summary>
    /// Removes the three HUD elements, stops the repeating regen tick and ends every live hero
    /// before the base teardown runs.
    /// </summary>
    public override void Destroy()
    {
        RemoveCrownImage();
        RemoveHealthProgress();
        RemoveBuildTimeHUD();
        CancelInvoke("UpdateProgress");
        iVar = 0;
        while (iVar < heroes.Count)
        {
            if (!((UnityEngine.Object)heroes[iVar] == (UnityEngine.Object)null))
            {
                heroes[iVar].EndScene();
            }
            iVar++;
        }
        base.Destroy();
    }

    /// <summary>
    /// Moves only the HUD elements that already exist; reading the properties here would spawn new
    /// ones.
    /// </summary>
    public override void EnterEditMode()
    {
        if ((UnityEngine.Object)crownImage != (UnityEngine.Object)null)
        {
            crownImage.MoveOutOfView();
        }
        if ((UnityEngine.Object)healthProgress != (UnityEngine.Object)null)
        {
            healthProgress.MoveOutOfView();
        }
        if ((UnityEngine.Object)regenTimeLabel != (UnityEngine.Object)null)
        {
            regenTimeLabel.MoveOutOfView();
        }
        base.EnterEditMode();
    }

    /// <summary>
    /// Mirrors EnterEditMode, again acting only on the HUD elements that already exist.
    /// </summary>
    public override void ExitEditMode()
    {
        if ((UnityEngine.Object)crownImage != (UnityEngine.Object)null)
        {
            crownImage.MoveBackToView();
        }
        if ((UnityEngine.Object)healthProgress != (UnityEngine.Object)null)
        {
            healthProgress.MoveBackToView();
        }
        if ((UnityEngine.Object)regenTimeLabel != (UnityEngine.Object)null)
        {
            regenTimeLabel.MoveBackToView();
        }
        base.ExitEditMode();
    }

    /// <summary>
    /// Acts on the hero's own crown and health bar, not on the altar's; it does nothing when no
    /// hero has been spawned.
    /// </summary>
    public void HideHeroHealthBar()
    {
        if ((UnityEngine.Object)hero != (UnityEngine.Object)null)
        {
            hero.CrownImage.Hide();
            hero.HealthProgress.Hide();
        }
    }

    public void ShowHeroHealthBar()
    {
        if ((UnityEngine.Object)hero != (UnityEngine.Object)null)
        {
            hero.CrownImage.Show();
            hero.HealthProgress.Show();
        }
    }

    /// <summary>
    /// Chooses the level data by altar type: the altar's own level on the fight screen, and the
    /// level stored in UnitTrainingManager elsewhere. The hit point check runs only when no
    /// temporary tile object exists and no build timer is running. The hero spawns only when no
    /// temporary tile object exists.
    /// </summary>
    public override void AfterInitForDefensiveBuilding()
    {
        if (type == TileObject.Type.BARBARIAN_KING_ALTAR)
        {
            soldierLevelRef = SoldierLevelReference.Get(14, (!Global.isOnFightScreen) ? UnitTrainingManager.GetUnitLevel(14) : reference.level);
            characterHpIndex = 0;
            heroPrefab = "Monkey";
        }
        if (type == TileObject.Type.ARCHER_QUEEN_ALTAR)
        {
            soldierLevelRef = SoldierLevelReference.Get(15, (!Global.isOnFightScreen) ? UnitTrainingManager.GetUnitLevel(15) : reference.level);
            characterHpIndex = 1;
            heroPrefab = "LanrerixTank";
        }
        // After a fight, when the saved hit points are above the value UnitTrainingManager holds,
        // the lower value is taken and CheckHitPoint is forced to restart the regen window.
        if (currentHitPoint > UnitTrainingManager.GetHeroHitPoint(characterHpIndex) && !Director.Instance.IsFightScreen() && Global.backFromFight)
        {
            currentHitPoint = UnitTrainingManager.GetHeroHitPoint(characterHpIndex);
            resetTime = true;
        }
        if (Global.isOnGameScreen && !Global.isViewingOther)
        {
            // On the player's own base only, the current screen is told the hero's unit type and
            // level.
            Director.Instance.CurrentScreen.UnitLevelUp(soldierLevelRef.type, soldierLevelRef.level);
        }
        if (ObjectManager.Instance.tempTileObject == null && !startBuildTime.HasValue)
        {
            CheckHitPoint(true);
        }
        if (!((UnityEngine.Object)ObjectManager.Instance.tempTileObject != (UnityEngine.Object)null))
        {
            StartHero(heroPrefab, soldierLevelRef.type);
        }
    }

    /// <summary>
    /// Starts a new regen window at the current server time from the hit points left after the
    /// fight. For example, a maximum of 1000 with 600 left and regenTimeMins 20 gives 400*1200/1000
    /// = 480 seconds, so endSleepTime is now plus 8 minutes.
    /// </summary>
    public virtual void UpdateHealTimeAfterFight()
    {
        int num = (type != TileObject.Type.BARBARIAN_KING_ALTAR) ? heroHitPoints[1] : heroHitPoints[0];
        if (num < soldierLevelRef.hitPoints)
        {
            int hpToRegen = soldierLevelRef.hitPoints - num;
            startSleepTime = SFSConnector.GetCurrentServerTime();
            endSleepTime = startSleepTime.Value.AddSeconds((double)GetTimeToRegen(hpToRegen));
        }
        else
        {
            startSleepTime = null;
            endSleepTime = null;
        }
    }

    /// <summary>
    /// Pauses rather than stops the countdown, so startSleepTime and endSleepTime survive the
    /// upgrade and CancelUpgradeCallback can resume from them. The hero's bars are hidden and the
    /// altar crown shows the level instead.
    /// </summary>
    public override void UpgradeBuildingCallback()
    {
        if (isRegen)
        {
            PauseCountDown();
            if ((UnityEngine.Object)hero != (UnityEngine.Object)null)
            {
                hero.RegenTimeLabel.Hide();
            }
        }
        if ((UnityEngine.Object)hero != (UnityEngine.Object)null)
        {
            hero.CrownImage.Hide();
            hero.HealthProgress.Hide();
        }
        if (isKing)
        {
            RemoveHealthProgress();
            RemoveBuildTimeHUD();
        }
        CrownImage.Show();
        CrownImage.SetText(reference.level.ToString());
    }

    /// <summary>
    /// Puts the hero to sleep and stores whether it can attack as 1 or 0 in UnitTrainingManager.
    /// Only the king branch manages the altar HUD. On another player's destroyed base it hides the
    /// elements that exist. Otherwise it shows the crown, the altar health bar and, while
    /// regenerating, the regen label, and hides the hero's own bars.
    /// </summary>
    public override void FireEventStartUpgrade(bool canAttack)
    {
        hero.GoToSleep();
        if (type == TileObject.Type.ARCHER_QUEEN_ALTAR)
        {
            UnitTrainingManager.SetUnit(15, canAttack ? 1 : 0);
        }
        else
        {
            UnitTrainingManager.SetUnit(14, canAttack ? 1 : 0);
            if (Global.isViewingOther && isDestroyed)
            {
                if ((UnityEngine.Object)crownImage != (UnityEngine.Object)null)
                {
                    CrownImage.Hide();
                }
                if ((UnityEngine.Object)healthProgress != (UnityEngine.Object)null)
                {
                    HealthProgress.Hide();
                }
            }
            else
            {
                CrownImage.Show();
                CrownImage.SetText(reference.level.ToString());
                if (!IsInConstruction)
                {
                    // The bar fill is current over maximum hit points; for example, 750 of 1000
                    // gives 0.75.
                    HealthProgress.slider.sliderValue = CalculateHealthToPercent(currentHitPoint, soldierLevelRef.hitPoints);
                    if (isRegen)
                    {
                        RegenTimeLabel.label.text = GetTimeLeftString();
                        RegenTimeLabel.Show();
                    }
                }
                hero.HealthProgress.Hide();
                hero.CrownImage.Hide();
            }
        }
    }

    /// <summary>
    /// Availability in UnitTrainingManager follows full health. One of three states is then
    /// restored: a regenerating hero resumes the countdown from the stored window, a guarding hero
    /// goes through StopSleep, and a sleeping hero goes through StopGuard.
    /// </summary>
    public override void CancelUpgradeCallback(bool isRemoved = false)
    {
        if (type == TileObject.Type.ARCHER_QUEEN_ALTAR)
        {
            UnitTrainingManager.SetUnit(15, IsFullHp() ? 1 : 0);
        }
        else
        {
            UnitTrainingManager.SetUnit(14, IsFullHp() ? 1 : 0);
        }
        if (isRegen)
        {
            GoRegen();
            StartCountDown();
            if ((UnityEngine.Object)hero != (UnityEngine.Object)null)
            {
                hero.RegenTimeLabel.Show();
            }
        }
        else if (isGuard)
        {
            StopSleep();
        }
        else
        {
            StopGuard();
        }
        if ((UnityEngine.Object)hero != (UnityEngine.Object)null)
        {
            hero.HealthProgress.Show();
            hero.CrownImage.SetText(reference.level.ToString());
            hero.CrownImage.Show();
        }
        // Only the king altar keeps its crown after a cancelled upgrade.
        if (!isKing)
        {
            RemoveCrownImage();
        }
    }

    /// <summary>
    /// Shows the altar crown with the current level once a build timer starts.
    /// </summary>
    public override void EventStartBuildTime(bool isReload)
    {
        CrownImage.Show();
        CrownImage.SetText(reference.level.ToString());
    }

    /// <summary>
    /// On the game screen only, marks the hero as available and stores the altar level as the unit
    /// level.
    /// </summary>
    public override void FireEventFinishBuilding()
    {
        if (Global.isOnGameScreen)
        {
            if (type == TileObject.Type.ARCHER_QUEEN_ALTAR)
            {
                UnitTrainingManager.SetUnit(15, 1);
                UnitTrainingManager.SetUnitLevel(15, reference.level);
            }
            else
            {
                UnitTrainingManager.SetUnit(14, 1);
                UnitTrainingManager.SetUnitLevel(14, reference.level);
            }
        }
    }

    /// <summary>
    /// When an upgrade finishes, the hero's bars come back and the altar crown returns to the pool.
    /// A regenerating hero is put to sleep through StopGuard, which also clears isGuard. A guarding
    /// hero resumes guard. A sleeping hero that is not already asleep is first given the awake
    /// sleep state, then goes through StopGuard.
    /// </summary>
    public override void FinishBuildingCallback()
    {
        if (Global.isOnGameScreen && !Global.isViewingOther)
        {
            Director.Instance.CurrentScreen.UnitLevelUp(soldierLevelRef.type, soldierLevelRef.level);
        }
        if ((UnityEngine.Object)hero != (UnityEngine.Object)null)
        {
            hero.HealthProgress.Show();
            hero.CrownImage.SetText(reference.level.ToString());
            hero.CrownImage.Show();
        }
        RemoveCrownImage();
        if (isRegen)
        {
            StopGuard();
        }
        else if (isGuard)
        {
            StopSleep();
        }
        else
        {
            if ((UnityEngine.Object)hero != (UnityEngine.Object)null && !hero.IsSleeping())
            {
                SetSleepState(false);
            }
            StopGuard();
        }
    }

    /// <summary>
    /// On the fight screen no unit is spawned here. A guarding, full-health, finished altar
    /// registers its hero with the DefendUnitManager, and any other altar only sets the sleep
    /// state; replays apply the same test without registering. Off the fight screen a character is
    /// spawned from the pool, given a UnitHero and a UnitSelector, and initialised in one of three
    /// states.
    /// </summary>
    private void StartHero(string heroName, int unitType)
    {
        if (Director.Instance.IsFightScreen())
        {
            if (FightScreen.isReplay)
            {
                if (isGuard && IsFullHp() && !IsInConstruction)
                {
                    SetSleepState(false);
                }
                else
                {
                    SetSleepState(true);
                }
            }
            else if (!isGuard || !IsFullHp() || IsInConstruction)
            {
                SetSleepState(true);
            }
            else
            {
                DefendUnitManager defendUnitManager = Director.Instance.CurrentScreen.GetDefendUnitManager();
                if (unitType == 14)
                {
                    // The hero starts at the builder position with hit points from slot 0 for unit
                    // type 14.
                    defendUnitManager.AddHero(GetBuilderPos(), unitType, reference.level, heroHitPoints[0], this);
                }
                else
                {
                    defendUnitManager.AddHero(GetBuilderPos(), unitType, reference.level, heroHitPoints[1], this);
                }
                SetSleepState(false);
            }
        }
        else
        {
            // The prefab comes from SoldierReference.prefabNames for the unit type. The character
            // is initialised at the level stored in UnitTrainingManager.
            Transform val = MyPoolManager.Spawn(SoldierReference.prefabNames[unitType], false, true, default(Vector3));
            DortefenCharacter component = val.GetComponent<DortefenCharacter>();
            component.Init(unitType, UnitTrainingManager.GetUnitLevel(unitType));
            hero = val.gameObject.AddComponent<UnitHero>();
            unitSelector = val.gameObject.GetComponent<UnitSelector>();
            // An existing UnitSelector on the spawned object is reused, so a pooled object never
            // gets a second one.
            if (unitSelector == null)
            {
                unitSelector = val.gameObject.AddComponent<UnitSelector>();
            }
            ObjectManager.Instance.AddUnitSelector(unitSelector);
            // The hero is parented beside the altar, not under it.
            val.parent = thisTransform.parent;
            if (!IsInConstruction)
            {
                UnitTrainingManager.SetUnit(unitType, 1);
            }
            // Regenerating: the hero starts asleep on its stand tile and the altar HUD takes over.
            // On another player's base SetCrtHP runs once here, because StartCountDown never ticks
            // there.
            if (isRegen)
            {
                hero.HeroInit(unitType, !isRegen, GetHeroPos(), GetStandTile(), this, component);
                SetSleepState(isRegen);
                FireEventStartUpgrade(false);
                if (IsInConstruction)
                {
                    hero.HealthProgress.Hide();
                    hero.CrownImage.Hide();
                }
                else if (Global.isViewingOther)
                {
                    SetCrtHP();
                }
            }
            else if (IsInConstruction)
            {
                hero.HeroInit(unitType, !isRegen, GetHeroPos(), GetStandTile(), this, component);
                SetSleepState(isRegen);
                FireEventStartUpgrade(false);
                hero.CrownImage.Hide();
                hero.HealthProgress.Hide();
            }
            else
            {
                // Finished and at full health: a guarding hero starts at the builder position and
                // a sleeping one at the hero position, both with the run tiles.
                // FireEventStartUpgrade(true) marks the sleeping hero as able to attack.
                hero.HeroInit(unitType, isGuard, (!isGuard) ? GetHeroPos() : GetBuilderPos(), GetRunTile(), this, component);
                SetSleepState(!isGuard);
                if (isGuard)
                {
                    FireEventFinishBuilding();
                }
                else
                {
                    FireEventStartUpgrade(true);
                }
            }
            heroes.Add(hero);
        }
        // On another player's base during an upgrade, neither the hero's bars nor the altar crown
        // are shown.
        if (Global.isViewingOther && isUpgrading)
        {
            hero.RemoveHealthProgress();
            hero.RemoveCrownImage();
            RemoveCrownImage();
        }
    }

    /// <summary>
    /// Collects the tiles the hero may move on. First comes the border of the footprint from
    /// startTile to the end tile. Then comes every empty floor tile in a ring two tiles wide around
    /// it. For example, startTile (10,10) with numTilesOneSideOccupied 3 scans x and y from 8 to 14
    /// and tests the 40 tiles outside the 3 by 3 footprint.
    /// </summary>
    public override List<Tile> GetRunTile()
    {
        List<Tile> list = new List<Tile>();
        tmpTile = GetEndTile();
        iVar = startTile.xPos;
        while (iVar <= tmpTile.xPos)
        {
            list.Add(new Tile(iVar, startTile.yPos));
            list.Add(new Tile(iVar, tmpTile.yPos));
            iVar++;
        }
        // The side columns skip the top and bottom rows, which the loop above already added.
        iVar = startTile.yPos + 1;
        while (iVar < tmpTile.yPos)
        {
            list.Add(new Tile(startTile.xPos, iVar));
            list.Add(new Tile(tmpTile.xPos, iVar));
            iVar++;
        }
        for (int i = startTile.xPos - 2; i <= startTile.xPos + numTilesOneSideOccupied + 1; i++)
        {
            for (int j = startTile.yPos - 2; j <= startTile.yPos + numTilesOneSideOccupied + 1; j++)
            {
                if (i < startTile.xPos || i > startTile.xPos + numTilesOneSideOccupied - 1 || j < startTile.yPos || j > startTile.yPos + numTilesOneSideOccupied - 1)
                {
                    tmpTile = new Tile(i, j);
                    if (floor.IsEmptyTile(tmpTile))
                    {
                        list.Add(tmpTile);
                    }
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Forwards only to heroes that exist and are active.
    /// </summary>
    public override void ItemFinishMoving(GameObject gameObj)
    {
        for (int i = 0; i < heroes.Count; i++)
        {
            if (!((UnityEngine.Object)heroes[i] == (UnityEngine.Object)null) && ((Component)heroes[i]).gameObject.activeSelf)
            {
                heroes[i].ItemFinishMoving(gameObj);
            }
        }
    }

    /// <summary>
    /// For the king altar, hiding applies only when not regenerating and when the altar is built or
    /// the hero's character control is active. Showing, and both actions for other altar types,
    /// always forward to the hero.
    /// </summary>
    public override void HideUnit(bool isHide = false)
    {
        iVar = 0;
        while (iVar < heroes.Count)
        {
            if (!((UnityEngine.Object)heroes[iVar] == (UnityEngine.Object)null))
            {
                if (type == TileObject.Type.BARBARIAN_KING_ALTAR)
                {
                    if (isHide)
                    {
                        if (!isRegen && (!IsInConstruction || heroes[iVar].characterControl.IsActive()))
                        {
                            heroes[iVar].HideAnimator(isHide);
                        }
                    }
                    else
                    {
                        heroes[iVar].HideAnimator(isHide);
                    }
                }
                else
                {
                    heroes[iVar].HideAnimator(isHide);
                }
            }
            iVar++;
        }
    }

    /// <summary>
    /// Forwards the update to each hero that exists and is active.
    /// </summary>
    public override void UpdateTroop()
    {
        iVar = 0;
        while (iVar < heroes.Count)
        {
            if (!((UnityEngine.Object)heroes[iVar] == (UnityEngine.Object)null) && ((Component)heroes[iVar]).gameObject.activeSelf)

            {
                heroes[iVar].DoUpdate();
            }
            iVar++;
        }
    }

    /// <summary>
    /// Levels up only the heroes whose unitType matches.
    /// </summary>
    public override void UnitLevelUp(int unitType, int unitLevel)
    {
        for (int i = 0; i < heroes.Count; i++)
        {
            if (!((UnityEngine.Object)heroes[i] == (UnityEngine.Object)null) && heroes[i].unitType == unitType)
            {
                heroes[i].LevelUp(unitLevel);
            }
        }
    }

    /// <summary>
    /// Switches to sleep. The buttons are rebuilt and shown again when this altar is selected,
    /// validly placed and no popup is opening. Hit points are then checked, which may start regen,
    /// and the hero goes to sleep.
    /// </summary>
    public override void StopGuard()
    {
        isGuard = false;
        SetButtonsInfo();
        if (IsSelected() && isValidPosition && !Global.openingPopup)
        {
            UIManager.Instance.ShowButtonsInfo(this);
        }
        CheckHitPoint(false);
        CharacterGoSleep();
    }

    /// <summary>
    /// Does the same as StopGuard but leaves isGuard untouched; CancelUpgradeCallback uses it to
    /// resume regen.
    /// </summary>
    private void GoRegen()
    {
        SetButtonsInfo();
        if (IsSelected() && isValidPosition && !Global.openingPopup)
        {
            UIManager.Instance.ShowButtonsInfo(this);
        }
        CheckHitPoint(false);
        CharacterGoSleep();
    }

    /// <summary>
    /// Switches to guard and clears startSleepTime before the hero starts guarding.
    /// </summary>
    public override void StopSleep()
    {
        isGuard = true;
        SetButtonsInfo();
        if (IsSelected() && isValidPosition && !Global.openingPopup)
        {
            UIManager.Instance.ShowButtonsInfo(this);
        }
        startSleepTime = null;
        CharacterGoGuard();
    }

    /// <summary>
    /// Passes full health as canAttack, so a sleeping hero below full health is marked as unable to
    /// attack.
    /// </summary>
    private void CharacterGoSleep()
    {
        if ((UnityEngine.Object)hero != (UnityEngine.Object)null)
        {
            FireEventStartUpgrade(IsFullHp());
        }
    }

    /// <summary>
    /// Starting guard also removes the king altar's own health bar, regen label and crown.
    /// </summary>
    private void CharacterGoGuard()
    {
        if ((UnityEngine.Object)hero != (UnityEngine.Object)null)
        {
            hero.StartGuard();
            FireEventFinishBuilding();
        }
        if (type == TileObject.Type.BARBARIAN_KING_ALTAR)
        {
            RemoveBuildTimeHUD();
            RemoveHealthProgress();
            RemoveCrownImage();
        }
    }

    /// <summary>
    /// Empty here; derived altar types can override it to apply the sleep state.
    /// </summary>
    public virtual void SetSleepState(bool sleep)
    {
    }

    /// <summary>
    /// A regenerating or building hero always sleeps; otherwise the sleep state is the opposite of
    /// isGuard.
    /// </summary>
    public override void HideDestroyedBuilding(bool isRecover)
    {
        base.HideDestroyedBuilding(isRecover);
        if (isRegen)
        {
            SetSleepState(isRegen);
        }
        else if (IsInConstruction)
        {
            SetSleepState(isRegen);
        }
        else
        {
            SetSleepState(!isGuard);
        }
    }

    /// <summary>
    /// Below full health, the stored regen window is reused unless a time is missing or resetTime
    /// is set; in those cases a new window starts from now. The tick then starts and isRegen is
    /// set. At full health, regen is cleared and, on the player's own game screen, the hit points
    /// are stored.
    /// </summary>
    private void CheckHitPoint(bool isReload)
    {
        if (!IsFullHp())
        {
            if (startSleepTime.HasValue && endSleepTime.HasValue && !resetTime)
            {
                RegenerateHitPoint(isReload);
            }
            else
            {
                CalculateRegenTime();
                RegenerateHitPoint(isReload);
            }
            ShowProgress();
            isRegen = true;
        }
        else
        {
            isRegen = false;
            if (Global.isOnGameScreen && !Global.isViewingOther)
            {
                UnitTrainingManager.SetHeroHitPoint(characterHpIndex, currentHitPoint);
            }
            SetButtonsInfo();
        }
    }

    /// <summary>
    /// A null level reference counts as not full.
    /// </summary>
    private bool IsFullHp()
    {
        if (soldierLevelRef == null)
        {
            return false;
        }
        return currentHitPoint >= soldierLevelRef.hitPoints;
    }

    /// <summary>
    /// Builds the same window as UpdateHealTimeAfterFight, but from currentHitPoint; at or above
    /// the maximum, both times are cleared.
    /// </summary>
    private void CalculateRegenTime()
    {
        if (currentHitPoint < soldierLevelRef.hitPoints)
        {
            int hpToRegen = soldierLevelRef.hitPoints - currentHitPoint;
            startSleepTime = SFSConnector.GetCurrentServerTime();
            endSleepTime = startSleepTime.Value.AddSeconds((double)GetTimeToRegen(hpToRegen));
        }
        else
        {
            startSleepTime = null;
            endSleepTime = null;
        }
    }

    /// <summary>
    /// Returns the seconds needed to regain hpToRegen, scaled from the full regen time, and integer
    /// division drops any remainder. For example, 250 of 1000 hit points with regenTimeMins 20
    /// gives 250*1200/1000 = 300 seconds.
    /// </summary>
    private int GetTimeToRegen(int hpToRegen)
    {
        return hpToRegen * (soldierLevelRef.regenTimeMins * 60) / soldierLevelRef.hitPoints;
    }

    /// <summary>
    /// Reloads the level data for reference.level and resets the hero to full health at that level.
    /// The countdown and window are cleared, the hit points go into heroHitPoints and, on the
    /// player's own base, into UnitTrainingManager, the bars are filled, and the hero re-enters
    /// guard or sleep. A null soldierLevelRef is first looked up by altar type so that its unit
    /// type is known.
    /// </summary>
    public override void ChangeSpecialData()
    {
        StopCountDown();
        if (soldierLevelRef == null)
        {
            if (type == TileObject.Type.BARBARIAN_KING_ALTAR)
            {
                soldierLevelRef = SoldierLevelReference.Get(14, reference.level);
            }
            if (type == TileObject.Type.ARCHER_QUEEN_ALTAR)
            {
                soldierLevelRef = SoldierLevelReference.Get(15, reference.level);
            }
        }
        if (Global.isOnGameScreen && !Global.isViewingOther)
        {
            UnitTrainingManager.SetUnitLevel(soldierLevelRef.type, reference.level);
        }
        soldierLevelRef = SoldierLevelReference.Get(soldierLevelRef.type, reference.level);
        currentHitPoint = soldierLevelRef.hitPoints;
        heroHitPoints[characterHpIndex] = currentHitPoint;
        isRegen = false;
        if (Global.isOnGameScreen && !Global.isViewingOther)
        {
            UnitTrainingManager.SetHeroHitPoint(characterHpIndex, currentHitPoint);
        }
        if ((UnityEngine.Object)hero != (UnityEngine.Object)null)
        {
            hero.HealthProgress.Value = 1f;
            hero.HealthProgress.ChangeForeGroundSprite(true);
        }
        HideProgress();
        if (isGuard)
        {
            CharacterGoGuard();
        }
        else
        {
            CharacterGoSleep();
        }
        SetButtonsInfo();
        if (IsSelected())
        {
            UIObjectInfo.Instance.Show(this, true);
        }
    }

    public override bool IsHero()
    {
        return true;
    }

    /// <summary>
    /// On reload with a stored window, hit points are derived from it at once; without a window,
    /// one is computed. The repeating tick starts everywhere except the fight screen.
    /// </summary>
    private void RegenerateHitPoint(bool isReload)
    {
        if (isReload)
        {
            if (startSleepTime.HasValue && endSleepTime.HasValue)
            {
                SetCrtHP();
            }
            else
            {
                CalculateRegenTime();
            }
        }
        if (!Director.Instance.IsFightScreen())
        {
            StartCountDown();
        }
    }

    private bool IsFinishRegen()
    {
        // A missing end time counts as finished.
        if (!endSleepTime.HasValue || !endSleepTime.HasValue)
        {
            return true;
        }
        DateTime currentServerTime = SFSConnector.GetCurrentServerTime();
        DateTime? dateTime = endSleepTime;
        return DateTime.Compare(currentServerTime, dateTime.Value) >= 0;
    }

    /// <summary>
    /// Hit points regained per second; for example, 1000 over 20 minutes is about 0.833.
    /// </summary>
    private float GetRegenRate()
    {
        return (float)soldierLevelRef.hitPoints / (float)(soldierLevelRef.regenTimeMins * 60);
    }

    /// <summary>
    /// The core of the tick. When the window has ended, it restores full health, clears the
    /// countdown, hides the progress and re-enters guard or sleep. The info panel is refreshed only
    /// when both the selected object and the panel show this altar type. Otherwise hit points are
    /// derived from the seconds left and shown on the hero's bar, or on the altar's bar for the
    /// king.
    /// </summary>
    private void SetCrtHP()
    {
        if (IsFinishRegen())
        {
            StopCountDown();
            currentHitPoint = soldierLevelRef.hitPoints;
            if ((UnityEngine.Object)hero != (UnityEngine.Object)null)
            {
                hero.HealthProgress.Value = 1f;
                hero.HealthProgress.ChangeForeGroundSprite(true);
                HideProgress();
            }
            isRegen = false;
            if (isGuard)
            {
                CharacterGoGuard();
            }
            else
            {
                CharacterGoSleep();
            }
            if (this is BarbarianKingAltar)
            {
                if ((UnityEngine.Object)ObjectManager.Instance.currentObject != (UnityEngine.Object)null && ObjectManager.Instance.currentObject.type == TileObject.Type.BARBARIAN_KING_ALTAR && (UnityEngine.Object)UIObjectInfo.Instance != (UnityEngine.Object)null && (UnityEngine.Object)UIObjectInfo.Instance.currentObj != (UnityEngine.Object)null && UIObjectInfo.Instance.currentObj.type == TileObject.Type.BARBARIAN_KING_ALTAR)
                {
                    SetButtonsInfo();
                    UIObjectInfo.Instance.Show(this, true);
                }
            }
            else if ((UnityEngine.Object)ObjectManager.Instance.currentObject != (UnityEngine.Object)null && ObjectManager.Instance.currentObject.type == TileObject.Type.ARCHER_QUEEN_ALTAR && (UnityEngine.Object)UIObjectInfo.Instance != (UnityEngine.Object)null && (UnityEngine.Object)UIObjectInfo.Instance.currentObj != (UnityEngine.Object)null && UIObjectInfo.Instance.currentObj.type == TileObject.Type.ARCHER_QUEEN_ALTAR)
            {
                SetButtonsInfo();
                UIObjectInfo.Instance.Show(this, true);
            }
            // In edit mode the altar is hidden when it is not placed, and a guarding hero's
            // animator is hidden.
            if (Global.isEditMode)
            {
                if (!IsPlacedInEdit())
                {
                    buildingPrefab.HideAll();
                }
                if (!isRegen && isGuard)
                {
                    hero.HideAnimator(true);
                }
            }
        }
        else
        {
            timeLeft = (int)(endSleepTime.Value - SFSConnector.GetCurrentServerTime()).TotalSeconds;
            // The value is rounded up. For example, a maximum of 1000, 20 minutes and 301 seconds
            // left gives 1000 - 301*0.833 = 749.2, which becomes 750.
            currentHitPoint = (int)Mathf.Ceil((float)soldierLevelRef.hitPoints - (float)timeLeft * GetRegenRate());
            if ((UnityEngine.Object)hero != (UnityEngine.Object)null && !isKing)
            {
                hero.HealthProgress.Value = CalculateHealthToPercent(currentHitPoint, soldierLevelRef.hitPoints);
                if (!Global.isViewingOther)
                {
                    hero.RegenTimeLabel.label.text = GetTimeLeftString();
                    hero.RegenTimeLabel.Show();
                }
                else
                {
                    hero.RegenTimeLabel.Hide();
                }
            }
            if (isKing && !Global.isOnFightScreen)
            {
                HealthProgress.slider.sliderValue = CalculateHealthToPercent(currentHitPoint, soldierLevelRef.hitPoints);
                if (!Global.isViewingOther)
                {
                    RegenTimeLabel.label.text = GetTimeLeftString();
                    RegenTimeLabel.Show();
                }
                else if ((UnityEngine.Object)regenTimeLabel != (UnityEngine.Object)null)
                {
                    RegenTimeLabel.Hide();
                }
            }
        }
        // Only off the fight screen and on the player's own base is the result stored in
        // UnitTrainingManager.
        if (!Director.Instance.IsFightScreen() && !Global.isViewingOther)
        {
            UnitTrainingManager.SetHeroHitPoint(characterHpIndex, currentHitPoint);
        }
    }

    private float CalculateHealthToPercent(int aCrtHitPoint, int maxHitPoint)
    {
        return (float)aCrtHitPoint / (float)maxHitPoint;
    }

    private void ShowProgress()
    {
        SetButtonsInfo();
    }

    private void HideProgress()
    {
        if ((UnityEngine.Object)hero != (UnityEngine.Object)null)
        {
            hero.RegenTimeLabel.Hide();
        }
        SetButtonsInfo();
    }

    /// <summary>
    /// Runs every 0.2 seconds once StartCountDown has started it, and does nothing until the screen
    /// has loaded.
    /// </summary>
    private void UpdateProgress()
    {
        if (Global.isScreenLoaded)
        {
            SetCrtHP();
        }
    }

    public override int GetRegenTimeLeft()
    {
        return timeLeft;
    }

    /// <summary>
    /// Returns null once no time is left; otherwise Utils.GetTime formats the seconds with a second
    /// argument of 2.
    /// </summary>
    private string GetTimeLeftString()
    {
        if (timeLeft > 0)
        {
            return Utils.GetTime(timeLeft, 2);
        }
        return null;
    }

    /// <summary>
    /// Starts immediately and repeats every 0.2 seconds. It never starts on another player's base
    /// and never starts a second time while already running.
    /// </summary>
    private void StartCountDown()
    {
        if (!IsInvoking("UpdateProgress") && !Global.isViewingOther)
        {
            InvokeRepeating("UpdateProgress", 0f, 0.2f);
        }
    }

    /// <summary>
    /// On the fight screen only the tick stops and the window is kept; elsewhere both times are
    /// cleared as well.
    /// </summary>
    private void StopCountDown()
    {
        if (!Global.isOnFightScreen)
        {
            startSleepTime = null;
            endSleepTime = null;
        }
        CancelInvoke("UpdateProgress");
    }

    /// <summary>
    /// Stops the tick but keeps the regen window, so a later StartCountDown resumes against the
    /// same end time.
    /// </summary>
    private void PauseCountDown()
    {
        CancelInvoke("UpdateProgress");
    }

    /// <summary>
    /// The gem cost comes from the seconds left, through UIShop.CalcTimeToGem. With no end time
    /// nothing happens, and when the player cannot afford the cost the shop popup opens instead.
    /// After payment the hero is fully healed, the value is stored in both places, and the guard or
    /// sleep state is re-entered.
    /// </summary>
    public override void FinishRegenNow()
    {
        int num = 0;
        if (endSleepTime.HasValue)
        {
            timeLeft = (int)(endSleepTime.Value - SFSConnector.GetCurrentServerTime()).TotalSeconds;
            num = UIShop.CalcTimeToGem(GetRegenTimeLeft());
        }
        else
        {
            return;
        }
        if (!HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, num))
        {
            UIPopup.Instance.SetContent(UIPopup.PopupType.OPEN_SHOP_TREASURE);
            return;
        }
        StopCountDown();
        isRegen = false;
        HUDUser.Instance.DeductResource(HUDUser.UseResource.GEM, num);
        currentHitPoint = soldierLevelRef.hitPoints;
        heroHitPoints[characterHpIndex] = currentHitPoint;
        UnitTrainingManager.SetHeroHitPoint(characterHpIndex, currentHitPoint);
        hero.HealthProgress.Value = 1f;
        hero.HealthProgress.ChangeForeGroundSprite(true);
        HideProgress();
        if (isGuard)
        {
            CharacterGoGuard();
        }
        else
        {
            CharacterGoSleep();
        }
        SetButtonsInfo();
        UIObjectInfo.Instance.Show(this, true);
        // Failures in gem tracking are logged and not rethrown. The regen label is removed either
        // way, before saving is enabled again.
        try
        {
            GemTracking.AddGemUsed(GemTracking.HEAL_HEROES, num, HUDUser.Instance.GetGem(), string.Empty);
        }
        catch (ArgumentNullException ex)
        {
            Debug.LogError((object)("ArgumentNullException " + ex));
        }
        catch (Exception ex2)
        {
            Debug.LogError((object)("Second ArgumentNullException " + ex2));
        }
        finally
        {
            RemoveBuildTimeHUD();
        }
        GameData.EnableSaveGame();
    }

    /// <summary>
    /// Adds buttons after the base set, and none on another player's base. At full health it adds a
    /// type-specific guard button while sleeping, or a sleep button while guarding, plus an upgrade
    /// button below the maximum level. Below full health it adds the upgrade button below the
    /// maximum level and the finish-regen button.
    /// </summary>
    public override void SetButtonsInfo()
    {
        base.SetButtonsInfo();
        if (!Global.isViewingOther)
        {
            if (IsFullHp())
            {
                if (!isGuard)
                {
                    if (type == TileObject.Type.BARBARIAN_KING_ALTAR)
                    {
                        uiObjectInfo.Add(UIObjectInfo.ButtonType.GUARD_MONKEY);
                    }
                    else
                    {
                        uiObjectInfo.Add(UIObjectInfo.ButtonType.GUARD_LANRERIX);
                    }
                }
                else
                {
                    uiObjectInfo.Add(UIObjectInfo.ButtonType.SLEEP);
                }
                if (level < reference.maxLevel)
                {
                    uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_DARK_ELIXIR);
                }
            }
            else
            {
                if (level < reference.maxLevel)
                {
                    uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_DARK_ELIXIR);
                }
                uiObjectInfo.Add(UIObjectInfo.ButtonType.FINISH_REGEN);
            }
        }
    }

    /// <summary>
    /// A newly built altar starts at full health, both in its static slot and, on the game screen,
    /// in UnitTrainingManager; it then spawns its hero.
    /// </summary>
    public override void InitDataForFirstBuild()
    {
        Director.Instance.CurrentScreen.RegisterHeroAltar(this);
        currentHitPoint = (heroHitPoints[characterHpIndex] = soldierLevelRef.hitPoints);
        if (Global.isOnGameScreen)
        {
            UnitTrainingManager.SetHeroHitPoint(characterHpIndex, currentHitPoint);
        }
        StartHero(heroPrefab, soldierLevelRef.type);
    }

    /// <summary>
    /// The save layout by index is: 0 isGuard, 1 isRegen, 2 startSleepTime as text, 3 endSleepTime
    /// as text, 4 current hit points. With no save data, only the progress bar offset is set.
    /// </summary>
    public override void SubInit(JSONArray j)
    {
        offsetWhenHaveProgressBar = new Vector3(0f, 0f, 8f);
        if (j != null)
        {
            startSleepTime = Utils.ConvertStringToTime(j[2].Str);
            endSleepTime = Utils.ConvertStringToTime(j[3].Str);
            isGuard = j[0].Boolean;
            isRegen = j[1].Boolean;
            currentHitPoint = (int)j[4].Number;
            if (type == TileObject.Type.BARBARIAN_KING_ALTAR)
            {
                heroHitPoints[0] = currentHitPoint;
                isKing = true;
            }
            else
            {
                heroHitPoints[1] = currentHitPoint;
                isKing = false;
            }
            if (type == TileObject.Type.BARBARIAN_KING_ALTAR)
            {
                characterHpIndex = 0;
            }
            if (type == TileObject.Type.ARCHER_QUEEN_ALTAR)
            {
                characterHpIndex = 1;
            }
        }
    }

    /// <summary>
    /// Writes the same five-element layout that SubInit reads. A missing time becomes the string
    /// null, and times use the pattern yyyy/MM/dd HH:mm:ss.
    /// </summary>
    public override JSONArray SubSave()
    {
        JSONArray jSONArray = new JSONArray();
        jSONArray.Add(isGuard);
        jSONArray.Add(isRegen);
        if (startSleepTime.HasValue)
        {
            DateTime? dateTime = startSleepTime;
            jSONArray.Add(dateTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
        }
        else
        {
            jSONArray.Add("null");
        }
        if (endSleepTime.HasValue)
        {
            DateTime? dateTime = endSleepTime;
            jSONArray.Add(dateTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
            DateTime? dateTime2 = endSleepTime;
            int num = (int)(dateTime2.Value - SFSConnector.GetCurrentServerTime()).TotalSeconds;
            // A running regen on the game screen schedules a notification for the seconds left,
            // with id 3 for the king altar and 4 otherwise.
            if (num > 0 && Global.isOnGameScreen)
            {
                Manager.notificationManager.AddNotification((type == TileObject.Type.BARBARIAN_KING_ALTAR) ? 3 : 4, num);
            }
        }
        else
        {
            jSONArray.Add("null");
        }
        // On the fight screen the saved value is taken from heroHitPoints instead of
        // currentHitPoint.
        if (Director.Instance.IsFightScreen())
        {
            currentHitPoint = ((type != TileObject.Type.BARBARIAN_KING_ALTAR) ? heroHitPoints[1] : heroHitPoints[0]);
        }
        jSONArray.Add(currentHitPoint);
        return jSONArray;
    }

    /// <summary>
    /// Also deselects the hero's unit selector when the base call reports success.
    /// </summary>
    public override bool UnSelect(bool cancelPurchase = false, bool touchLiftOff = false, bool isForce = false, bool isInEditMode = false)
    {
        bool result = base.UnSelect(cancelPurchase, touchLiftOff);
        if (result && unitSelector != null)
        {
            unitSelector.UnSelect();
        }
        return result;
    }
}
