/*
 * Army camp building that holds trained troops both as counts and as wandering unit objects.
 * AddTroopData counts housing space and real units, while AddTroop spawns a pooled character,
 * attaches a ground, flying or wall-breaker behaviour and parents it under the Units container
 * made in SubInit, so SubInit must run before any AddTroop. UpdateTroop advances every listed unit
 * and drops those whose DoUpdate returns false. The camp registers itself with the current screen
 * once built or reloaded, and a pooled full badge is shown above it when no army camp space is
 * left.
 */
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

public class ArmyCamp : BuildingAnimation
{
    /// <summary>
    /// Spawned unit behaviours; numUnit tracks how many are in the list and is the loop bound for
    /// every pass over it.
    /// </summary>
    List<UnitBasic> listUnits = new List<UnitBasic>();
    int numUnit;
    /// <summary>
    /// Housing space taken by troops, raised in AddTroopData and lowered at once in DonateUnit,
    /// before the donated unit has left.
    /// </summary>
    int occupiedCapacity;
    /// <summary>
    /// Shared loop index reused by HideUnit and UpdateTroop instead of a local.
    /// </summary>
    int i;
    protected Vector3 statusPos = new Vector3(0, 0, 18);
    Transform fullState;
    /// <summary>
    /// Scratch references overwritten by each AddTroop call.
    /// </summary>
    Transform unit;
    DortefenCharacter dortefenCharacter;
    UnitBasic s;
    Transform soldierTranform;
    public HUDButton statusImage;
    Transform statusLabel;
    Transform statusBackground;
    /// <summary>
    /// Troop count reported by GetNumUnit; raised in AddTroopData and lowered only when UpdateTroop
    /// removes a unit, so it can differ from numUnit when AddTroop fails to init a character.
    /// </summary>
    int numRealUnit;

    public HUDButton StatusImage
    {
        get
        {
            // Spawned from the pool on first access, placed at the world position of the top tile,
            // parented to child and shifted by statusPos; the label and background transforms are
            // cached for ShowStatus to resize, with smaller scales on tablets.
            if (statusImage == null)
            {
                Transform tempTransform = MyPoolManager.Spawn("StatusImage");
                tempTransform.position = floor.TileToWorld(GetTopTile());
                tempTransform.parent = child;
                tempTransform.localPosition += statusPos;
                statusImage = tempTransform.GetComponent<HUDButton>();
                statusImage.Init(false, true);
                statusLabel = statusImage.buttonMessage.transform.Find("Label");
                statusBackground = statusImage.buttonMessage.transform.Find("Background");
                statusLabel.localScale = Global.isTablet ? new Vector3(0.22f, 0.22f, 0.22f) : new Vector3(0.25f, 0.25f, 0.25f);
                statusBackground.localScale = Global.isTablet ? new Vector3(0.2f, 0.2f, 0.2f) : new Vector3(0.24f, 0.24f, 0.24f);
            }

            return statusImage;
        }
    }

    /// <summary>
    /// Returns the badge to the pool and clears the field so the next StatusImage access spawns a
    /// fresh one.
    /// </summary>
    public void RemoveStatusImage()
    {
        if (statusImage != null)
        {
            statusImage.RemoveButton();
            MyPoolManager.Despawn(statusImage.transform);
            statusImage = null;
        }
    }

    public override void Destroy()
    {
        // Every spawned unit is ended before the base teardown, then the status badge is released.
        for (int i = 0; i < numUnit; i++)
        {
            listUnits[i].EndScene();
        }
        base.Destroy();
        if (statusImage != null)
        {
            RemoveStatusImage();
        }
    }

    public override void Awake()
    {
        // Sprite values and building offset are assigned before base.Awake runs.
        spriteScale = new Vector3(1f, 1f, 1f);
        spriteOffset = new Vector3(1f, 0f, 38f);
        buildingOffset = 3f;
        base.Awake();
    }

    void OpenPopupUpgradeBuilding()
    {
        // Fills the button list before the object info panel is shown for this camp, then enters
        // the selecting state.
        SetButtonsInfo();
        UIObjectInfo.Instance.Show(this);
        SetState(State.SELECTING);
    }
    
    public override void SubInit(JSONArray dataArr)
    {
        // Creates the Units container that AddTroop parents each soldier to; it sits under the
        // grandparent of this building's transform and carries its own UIPanel. dataArr is not
        // read.
        GameObject units = new GameObject();
        units.name = "Units";            
        units.transform.parent = thisTransform.parent.parent;
        units.AddComponent<UIPanel>();
        soldierTranform = units.transform;
    }

    public override void EventStartBuild()
    {
        // During a first build, registration waits for EventFinishBuildingFirstBuild instead.
        if (!UnderConstructionFirstBuild())
            Director.Instance.CurrentScreen.RegisterArmyCamp(this);
    }

    public override void AddBuildingData(bool isReload)
    {
        // On a reload the camp only registers itself. Otherwise every barrack in listBarracks
        // resumes training, army camp badges are refreshed and, if the train troops popup is open,
        // its full bottom is hidden; any exception there is logged instead of thrown.
        if (!isReload)
        {
            foreach (BaseBarrack barrack in UnitTrainingManager.listBarracks)
            {
                barrack.ResumeTraining();
            }
            
            (Director.Instance.currentScreen as GameScreen).unitTrainingManager.SetStatusForArmyCamps();
            try
            {
                if (UIPopup.Instance != null && UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.TRAIN_TROOPS))
                {
                    UIPopup.Instance.popupTrainTroops.HideFullBottom();    
                }
            }
            catch (System.ArgumentNullException e)
            {
                Debug.LogError("ArgumentNullException " + e);    
            }
            catch (System.Exception e)
            {
                Debug.LogError("Second ArgumentNullException " + e);      
            }
        }
        else
        {
            Director.Instance.CurrentScreen.RegisterArmyCamp(this);
        }
    }

    public override void SetButtonsInfo()
    {
        base.SetButtonsInfo();
        // Upgrade button only when not viewing another village and the level is below the
        // reference's max level.
        if (!Global.isViewingOther && level < reference.maxLevel)
            uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_ELIXIR);
    }

    public override void EventFinishBuildingFirstBuild()
    {
        Director.Instance.CurrentScreen.RegisterArmyCamp(this);
    }

    public override void SetInfoBarType()
    {
        infoBarTypes.Add(UIPopupInfo.BarType.TROOP_CAP);
        infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
    }

    public override int FreeCapacity()
    {
        // Example: capacity 20 with 15 occupied gives 5.
        return reference.capacity - occupiedCapacity;
    }

    public override int OcuppiedCapacity()
    {
        return occupiedCapacity;
    }

    public override int GetNumUnit()
    {
        return numRealUnit;        
    }

    public override void SetPopupInfo(UISlider aPopupInfoCapProgress, StringProcessor aPopupInfoCapLabel,
        string processStringInput)
    {
        popupInfoCapProgress = aPopupInfoCapProgress;
        popupInfoCapLabel = aPopupInfoCapLabel;
        processString = processStringInput;
        // A null slider marks the info popup as closed, so AddTroop stops updating its bar and
        // label.
        if (aPopupInfoCapProgress == null) 
            isOpenPopupInfo = false;
        else 
            isOpenPopupInfo = true;
    }

    public override List<Vector3> GetStandPos()
    {
        tmpTile = GetBottomTile();
        List<Vector3> result = new List<Vector3>();
        // One stand position per bottom-row tile except the first and last: with a side of 5 tiles
        // the x offsets are 1, 2 and 3.
        for (int i = 1; i < numTilesOneSideOccupied - 1; i++)
        {
            result.Add(floor.TileToWorld(tmpTile.Translate(i, 0)));
        }
        return result;
    }

    public override TileNode GetStandTileNode()
    {
        // Bottom tile moved two tiles along x, converted to path coordinates and tagged with the
        // group type and object index.
        tmpTile = GetBottomTile().Translate(2, 0);
        return new TileNode(PathXPos(tmpTile.xPos), PathYPos(tmpTile.yPos), reference.groupType, objectIndex);
    }

    public override List<Tile> GetStandTile()
    {
        List<Tile> result = new List<Tile>();
        // While moving over an invalid spot the footprint is taken from the original tile,
        // otherwise from the start tile.
        if (state == State.MOVING && !isInValidTile)
            tmpTile = new Tile(originalTile.xPos, originalTile.yPos);
        else
            tmpTile = new Tile(startTile.xPos, startTile.yPos);
        for (int i = tmpTile.xPos; i < tmpTile.xPos + numTilesOneSideOccupied; i++)
        {
            for (int j = tmpTile.yPos; j < tmpTile.yPos + numTilesOneSideOccupied; j++)
            {
                // Six tiles of the square footprint are left out. Example with a side of 5 from
                // (10,10): (10,10), (12,12), (10,14), (14,10), (13,11) and (14,14) are skipped,
                // leaving 19 tiles.
                if ((i == tmpTile.xPos && j == tmpTile.yPos)
                    || (i == tmpTile.xPos + 2 && j == tmpTile.yPos + 2)
                    || (i == tmpTile.xPos && j == tmpTile.yPos + numTilesOneSideOccupied - 1)
                    || (i == tmpTile.xPos + numTilesOneSideOccupied - 1 && j == tmpTile.yPos)
                    || (i == tmpTile.xPos + numTilesOneSideOccupied - 2 && j == tmpTile.yPos + 1)
                    || (i == tmpTile.xPos + numTilesOneSideOccupied - 1 &&
                        j == tmpTile.yPos + numTilesOneSideOccupied - 1))
                {
                    continue;
                }

                result.Add(new Tile(i, j));
            }
        }

        return result;
    }

    public override void AddTroopData(int unitType)
    {
        // Data-only counterpart of AddTroop: reserves housing space and counts the unit without
        // spawning anything.
        occupiedCapacity += SoldierReference.GetUnitHouseSpace(unitType);
        numRealUnit++;
    }

    public override void AddTroop(int unitType, Vector3 initPos, Vector3 addPos, bool isReload)
    {
        bool isFlyingUnit = false;
        // Prefab is picked by unit type index; if Init throws, the error is logged and the unit is
        // neither counted nor listed.
        unit = MyPoolManager.Spawn(SoldierReference.prefabNames[unitType]);
        dortefenCharacter = unit.GetComponent<DortefenCharacter>();
        try
        {
            dortefenCharacter.Init(unitType, UnitTrainingManager.GetUnitLevel(unitType));
        }
        catch(System.Exception ex)
        {
            Debug.LogError(ex.ToString());
            return;
        }
        numUnit++;
        // Type 4 gets the wall-breaker behaviour, types 5, 7, 8 and 10 the flying one, every other
        // type the ground one.
        switch (unitType)
        {
            case 4:
                s = unit.gameObject.AddComponent<UnitWallBreaker>();
                break;
            case 5:
            case 7:
            case 8:            
            case 10:
                s = unit.gameObject.AddComponent<UnitArmyCampFly>();
                isFlyingUnit = true;
                break;
            default:
                s = unit.gameObject.AddComponent<UnitArmyCampGround>();
                break;
        }

        // Random offset kept inside a diamond where |a| + |c| never exceeds 6.01. Example: a = 4
        // leaves c in [-2.01, 2.01]. Flying units get c = 0 and b = a + 8, pushing them 8 units
        // further along z.
        float a = Random.Range(-6.01f, 6.01f);
        float b = a;
        float c = 6.01f - Mathf.Abs(a);
        c = Random.Range(-c, c);
        if (isFlyingUnit)
        {
            c = 0;
            b += 8;
        }
        List<Tile> listStandTiles = GetStandTile();
        // On reload the unit starts on a random stand tile; otherwise it is placed at initPos and
        // the given addPos is kept.
        if (isReload)
        {
            addPos = floor.TileToWorld(listStandTiles[Random.Range(0, listStandTiles.Count - 1)]);
        }
        else
        {
            s.transform.position = initPos;
        }
        s.ArmyInit(isReload, unitType, new Vector3(c, 0f, b), addPos, listStandTiles, this, dortefenCharacter);
        unit.parent = soldierTranform;
        listUnits.Add(s);
        // In edit mode the new unit starts hidden.
        if (Global.isEditMode) s.HideAnimator(true);
        if (Director.Instance.IsGameScreen())
        {
            (Director.Instance.currentScreen as GameScreen).unitTrainingManager.SetStatusForArmyCamps();
            if (isOpenPopupInfo)
            {
                // Bar uses occupied and total space over all army camps, not just this one.
                // English puts occupied before total in the string array; other languages swap
                // those two entries.
                int barProgress = Director.Instance.CurrentScreen.OcuppiedArmyCampSpace();
                int total = Director.Instance.CurrentScreen.TotalArmyCampSpace();
                popupInfoCapProgress.sliderValue = Utils.GetBarWidth(barProgress,
                    total);
                string[] strs;
                if (Localization.instance.currentLanguage.ToUpper() == "ENGLISH")
                {
                    strs = new string[3]{barProgress.ToString(),
                    total.ToString(),
                    GetConnectCharacter()};
                }
                else
                {
                    strs = new string[3]{
                    total.ToString(),
                    barProgress.ToString(),
                    GetConnectCharacter()};
                }
                popupInfoCapLabel.ProcessString(processString, strs);
            }
        }
    }

    public override void HideUnit(bool isHide = false)
    {
        // Passes isHide to every unit's animator; called with no argument it shows them.
        for (i = 0; i < numUnit; i++)
        {
            listUnits[i].HideAnimator(isHide);
        }
    }

    public override void UpdateTroop()
    {
        for (i = 0; i < numUnit; i++)
        {
            // Null or inactive units are skipped and kept. Removing an entry shifts the rest down,
            // so both counters drop and i steps back to revisit the same index.
            if (listUnits[i] != null && listUnits[i].gameObject.activeSelf && listUnits[i].DoUpdate() == false)
            {
                listUnits.RemoveAt(i);
                numUnit--;
                numRealUnit--;
                i--;
            }
        }
    }

    public override void UnitLevelUp(int unitType, int unitLevel)
    {
        // Levels up every unit of the given type.
        for (int i = 0; i < numUnit; i++)
        {
            if (listUnits[i].unitType == unitType)
            {
                listUnits[i].LevelUp(unitLevel);
            }
        }
    }

    public override bool DonateUnit(int unitType)
    {
        // Sends out the first unit of that type not already moving out, toward the world position
        // of the floor's left corner. Space is freed at once; numRealUnit only drops later if
        // UpdateTroop removes the unit. Returns false when no such unit exists.
        for (int i = 0; i < numUnit; i++)
        {
            if (listUnits[i].unitType == unitType)
            {
                if (!listUnits[i].IsMovingOut())
                {
                    occupiedCapacity -= SoldierReference.GetUnitHouseSpace(unitType);
                    listUnits[i].MoveOutForDonation(floor.TileToWorld(Floor.GetLeftCorner()));
                    (Director.Instance.currentScreen as GameScreen).unitTrainingManager.SetStatusForArmyCamps();
                    return true;
                }
            }
        }
        return false;
    }

    public override void ItemFinishMoving(GameObject gameObj)
    {
        // Forwards to every non-null active unit.
        for (int i = 0; i < numUnit; i++)
        {
            if (listUnits[i] != null && listUnits[i].gameObject.activeSelf)
            {
                listUnits[i].ItemFinishMoving(gameObj);
            }
        }
    }

    public override void ShowStatus()
    {
        // Badge shows only outside fight and view-other screens, when the camp is not upgrading,
        // new, selected or destroyed, has no start build time, and free space over all army camps
        // is zero or less.
        if (Director.Instance.currentScreen as FightScreen == null &&
            Director.Instance.currentScreen as ViewOtherScreen == null &&
            !isUpgrading && !isNewBuilding && startBuildTime == null 
            && !IsSelected() && Director.Instance.CurrentScreen.FreeArmyCampSpace() <= 0 && !isDestroyed)
        {
            StatusImage.Show();
            StatusImage.SetText(Localization.instance.Get("TextFull"));
            // Background is resized to fit the localized label.
            Utils.ResizeTopStatusBackground(statusLabel.GetComponent<UILabel>(), statusBackground.GetComponent<UISprite>());
        }
        else
        {
            HideStatus();
        }
    }

    public void HideStatus()
    {
        // Only hides an existing badge; it never spawns one.
        if (statusImage != null)
        {
            StatusImage.Hide();
        }
    }

    public override void SetStatusLabel(State newState)
    {
        // Selecting or moving hides the badge; finishing a move or being placed re-checks it;
        // other states leave it unchanged.
        switch (newState)
        {
            case State.SELECTING:
                HideStatus();
                break;
            case State.MOVING:
                HideStatus();
                break;
            case State.FINISH_MOVING:
                ShowStatus();
                break;
            case State.PLACED:
                ShowStatus();
                break;
        }
    }
}
