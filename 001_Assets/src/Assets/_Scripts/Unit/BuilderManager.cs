// The builders and villagers of a screen: one builder per builders' hut, sent from its hut to each building under
// construction and home again when it is done; the villagers walking between the buildings (running home when a
// fight starts); the troops walking into the clan castle; the hero altars. Counts the free builders.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the builders and villagers of a screen through three parallel lists indexed by hut:
/// builderHuts[i], the building its builder works on (workingBuildings[i]), and the builder itself
/// (builders[i]). AddBuilderHut grows all three together. ActiveBuilder fills the first free slot,
/// then sends that hut's active builder or spawns a new one. ItemFinishBuilding frees the slot
/// again. On reload, a building that finds no free hut waits in pendingBuildings until a hut is
/// added. Villagers and clan troops live in units. DoUpdate must be called each frame to move both
/// groups, and isHidden is remembered so units spawned later start hidden.
/// </summary>
public class BuilderManager : MonoBehaviour
{
    // the home screen lets the player call a builder (the builder hint); other screens do not
    public bool canCallBuiler;

    private ObjectManager objectManager;
    /// <summary>
    /// builderHuts, workingBuildings and builders must stay the same length and in the same order;
    /// a slot index means the same hut in all three.
    /// </summary>
    private List<TileObject> builderHuts = new List<TileObject>();
    // the building each hut's builder works on (null: at home)
    private List<TileObject> workingBuildings = new List<TileObject>();
    private List<UnitBasic> builders = new List<UnitBasic>();
    private List<UnitBasic> units = new List<UnitBasic>();
    private List<TileObject> heroAltars = new List<TileObject>();
    private TileObject clanCastle;
    // buildings waiting for a builder, built before a hut came in
    private List<TileObject> pendingBuildings = new List<TileObject>();
    /// <summary>
    /// Remembered so that builders and villagers spawned after HideBuilderAndCivil also start
    /// hidden.
    /// </summary>
    private bool isHidden;

    public void Init()
    {
        canCallBuiler = Director.Instance.IsGameScreen();
    }

    public void SetObjectManager(ObjectManager aObjectManager)
    {
        objectManager = aObjectManager;
        // the huts of the loaded village (a hut registers itself only when it is newly built)
        for (int i = 0; i < objectManager.tileObjects.Count; i++)
        {
            // Only builders' huts among the loaded objects get a slot.
            if (objectManager.tileObjects[i] is BuildersHut)
            {
                AddBuilderHut(objectManager.tileObjects[i]);
            }
        }
        // Villagers walk only on the game screen, and not while viewing another village.
        if (Director.Instance.IsGameScreen() && !Global.isViewingOther)
        {
            StartVillagers();
        }
    }

    #region Builders
    public void AddBuilderHut(TileObject builderHut)
    {
        // A duplicate hut is ignored; adding it again would give two slots for one hut.
        if (builderHuts.Contains(builderHut))
        {
            return;
        }
        builderHuts.Add(builderHut);
        // The new hut starts free and without a builder.
        workingBuildings.Add(null);
        builders.Add(null);
        // Only the oldest pending building is taken, since one new hut frees exactly one builder.
        if (pendingBuildings.Count > 0)
        {
            TileObject building = pendingBuildings[0];
            pendingBuildings.RemoveAt(0);
            ActiveBuilder(building, true);
        }
    }

    public int MaxBuilder()
    {
        return builderHuts.Count;
    }

    /// <summary>
    /// Counts the empty slots; with 3 huts and 2 buildings under construction, this returns 1.
    /// </summary>
    public int NumFreeBuilder()
    {
        int free = 0;
        for (int i = 0; i < workingBuildings.Count; i++)
        {
            if (workingBuildings[i] == null)
            {
                free++;
            }
        }
        return free;
    }

    public bool IsFreeBuilder()
    {
        return NumFreeBuilder() > 0;
    }

    // The building under construction that will be done first (the one a gem purchase would free a builder from).
    public TileObject GetMostFinishBuilding()
    {
        TileObject result = null;
        for (int i = 0; i < workingBuildings.Count; i++)
        {
            TileObject building = workingBuildings[i];
            // Strict "<" means a tie keeps the building of the lower hut index.
            if (building != null && (result == null || building.GetBuildTimeLeftInt() < result.GetBuildTimeLeftInt()))
            {
                result = building;
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the lowest free slot, so builders are assigned in hut order.
    /// </summary>
    private int GetFreeHutIndex()
    {
        for (int i = 0; i < workingBuildings.Count; i++)
        {
            if (workingBuildings[i] == null)
            {
                return i;
            }
        }
        return -1;
    }

    // A building starts (or, on loading, is under) construction: a free builder goes to it.
    public void ActiveBuilder(TileObject building, bool isReload = false)
    {
        // A building that already has a builder is ignored, so repeated calls do not take a second
        // builder.
        if (building == null || workingBuildings.Contains(building))
        {
            return;
        }
        int hutIndex = GetFreeHutIndex();
        if (hutIndex < 0)
        {
            // Only a reload queues the building; a new construction with no free hut records
            // nothing here.
            if (isReload && !pendingBuildings.Contains(building))
            {
                pendingBuildings.Add(building);
            }
            return;
        }
        workingBuildings[hutIndex] = building;
        UpdateBuilderCount();
        UnitBasic builder = builders[hutIndex];
        // An existing active builder, for example one walking home, is redirected. A builder whose
        // object is inactive is replaced by a new spawn.
        if (builder != null && builder.gameObject.activeSelf)
        {
            builder.UpdateNewTarget(building, false);
            return;
        }
        // SpawnBuilder returns null when the pool yields no unit; the loops below skip null
        // builders.
        builders[hutIndex] = SpawnBuilder(hutIndex, building, isReload);
    }

    private UnitBasic SpawnBuilder(int hutIndex, TileObject building, bool isReload)
    {
        int unitType = (int)SoldierReference.UnitType.BUILDER;
        Transform unit = MyPoolManager.Spawn(SoldierReference.prefabNames[unitType]);
        if (unit == null)
        {
            return null;
        }
        unit.parent = transform;
        DortefenCharacter character = unit.GetComponent<DortefenCharacter>();
        if (character != null)
        {
            character.Init(unitType, 1);
        }
        UnitBuilder builder = unit.GetComponent<UnitBuilder>();
        if (builder == null)
        {
            builder = unit.gameObject.AddComponent<UnitBuilder>();
        }
        List<Vector3> standPos = building.GetStandPos();
        // A random stand position of the building, or its builder position when it has none.
        Vector3 addPos = standPos.Count > 0 ? standPos[Random.Range(0, standPos.Count)] : building.GetBuilderPos();
        // A new construction starts the builder inside its hut; on reload, its position is left to
        // BuilderInit.
        if (!isReload)
        {
            unit.position = builderHuts[hutIndex].GetInsideHousePos();
        }
        builder.BuilderInit(hutIndex, isReload, Vector3.zero, addPos, standPos, builderHuts[hutIndex], building, character);
        if (isHidden)
        {
            builder.HideAnimator(true);
        }
        return builder;
    }

    // The building is finished (or cancelled): its builder goes home and is free again.
    public void ItemFinishBuilding(GameObject gameObj)
    {
        // There is no break, so every slot holding this building is freed.
        for (int i = 0; i < workingBuildings.Count; i++)
        {
            if (workingBuildings[i] != null && workingBuildings[i].gameObject == gameObj)
            {
                workingBuildings[i] = null;
                if (builders[i] != null)
                {
                    builders[i].ItemFinishBuilding(gameObj);
                }
            }
        }
        // Also drops null pending entries along with the finished building.
        pendingBuildings.RemoveAll(b => b == null || b.gameObject == gameObj);
        UpdateBuilderCount();
    }

    // The HUD's free builders "n/m" of the home village.
    private void UpdateBuilderCount()
    {
        // The HUD count is updated only on the game screen and only when a UIManager exists.
        if (Director.Instance.IsGameScreen() && UIManager.Instance != null)
        {
            UIManager.Instance.UpdateNumBuilderUI();
        }
    }

    // The builder of one building goes over to another (a gem purchase finished the first).
    public void BuilderNewTarget(TileObject oldBuilding, TileObject newBuilding)
    {
        // If the old building has no builder, the new one is handled as a fresh construction.
        int index = workingBuildings.IndexOf(oldBuilding);
        if (index < 0)
        {
            ActiveBuilder(newBuilding);
            return;
        }
        workingBuildings[index] = newBuilding;
        if (builders[index] != null)
        {
            builders[index].UpdateNewTarget(newBuilding, false);
        }
    }
    #endregion

    #region Villagers, heroes, clan troops
    private void StartVillagers()
    {
        TileObject townHall = BaseStorage.townHall;
        if (townHall == null || objectManager == null)
        {
            return;
        }
        List<TileObject> targets = GetVillagerTargets();
        if (targets.Count == 0)
        {
            return;
        }
        // Two villagers start at the town hall, one of each villager type.
        SpawnVillager((int)SoldierReference.UnitType.VILLAGER_1, targets, townHall, true);
        SpawnVillager((int)SoldierReference.UnitType.VILLAGER_2, targets, townHall, true);
    }

    private List<TileObject> GetVillagerTargets()
    {
        List<TileObject> targets = new List<TileObject>();
        if (objectManager == null)
        {
            return targets;
        }
        for (int i = 0; i < objectManager.tileObjects.Count; i++)
        {
            TileObject tileObject = objectManager.tileObjects[i];
            // Villagers visit civil buildings only, skipping obstacles and decorations.
            if (tileObject.IsCivilClamp() && !tileObject.IsObstacle() && !tileObject.IsDecoration())
            {
                targets.Add(tileObject);
            }
        }
        return targets;
    }

    private void SpawnVillager(int unitType, List<TileObject> targets, TileObject home, bool isAtTownHall)
    {
        Transform unit = MyPoolManager.Spawn(SoldierReference.prefabNames[unitType]);
        if (unit == null)
        {
            return;
        }
        unit.parent = transform;
        DortefenCharacter character = unit.GetComponent<DortefenCharacter>();
        if (character != null)
        {
            character.Init(unitType, 1);
        }
        UnitCivilian civilian = unit.GetComponent<UnitCivilian>();
        if (civilian == null)
        {
            civilian = unit.gameObject.AddComponent<UnitCivilian>();
        }
        civilian.CivilInit(Vector3.zero, unitType, targets, home, character, isAtTownHall);
        if (isHidden)
        {
            civilian.HideAnimator(true);
        }
        units.Add(civilian);
    }

    // A villager of the opponent's village (or of a campaign map), already out among the buildings.
    public void StartVillagerAtBattle(int unitType)
    {
        List<TileObject> targets = GetVillagerTargets();
        if (targets.Count == 0)
        {
            return;
        }
        // Without a town hall, the first target building serves as home.
        TileObject home = BaseStorage.townHall != null ? BaseStorage.townHall : targets[0];
        SpawnVillager(unitType, targets, home, false);
    }

    // The fight begins: the villagers and builders run home.
    public void BattleStart()
    {
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i] != null)
            {
                // Builders are told to run back too, in the loop below.
                units[i].RunBack();
            }
        }
        for (int i = 0; i < builders.Count; i++)
        {
            if (builders[i] != null)
            {
                builders[i].RunBack();
            }
        }
    }

    public void AddHeroAltar(TileObject altar)
    {
        if (!heroAltars.Contains(altar))
        {
            heroAltars.Add(altar);
        }
    }

    public void AddClanCastle(TileObject clan)
    {
        // Only one clan castle is kept; a later call replaces it.
        clanCastle = clan;
    }

    // A donated troop walks in from the edge of the village to the clan castle.
    public void AddUnitToClan(int unitType, int unitLevel, Vector3 startPos)
    {
        if (clanCastle == null)
        {
            return;
        }
        Transform unit = MyPoolManager.Spawn(SoldierReference.prefabNames[unitType]);
        if (unit == null)
        {
            return;
        }
        unit.parent = transform;
        unit.position = startPos;
        DortefenCharacter character = unit.GetComponent<DortefenCharacter>();
        if (character != null)
        {
            character.Init(unitType, unitLevel);
        }
        UnitBasic troop = unit.GetComponent<UnitBasic>();
        if (troop == null)
        {
            troop = unit.gameObject.AddComponent<UnitBasic>();
        }
        // The troop is sent from its start position to the clan castle's stand tile.
        troop.ArmyInit(false, unitType, Vector3.zero, startPos, clanCastle.GetStandTile(), clanCastle, character, true);
        units.Add(troop);
    }

    public void UnitLevelUp(int unitType, int unitLevel)
    {
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i] != null && units[i].unitType == unitType)
            {
                units[i].LevelUp(unitLevel);
            }
        }
    }
    #endregion

    #region Frame and display
    public void DoUpdate()
    {
        // Iterates backwards so RemoveAt does not skip an entry. A unit is removed when it is null
        // or its DoUpdate returns false; inactive units stay in the list without being updated.
        for (int i = units.Count - 1; i >= 0; i--)
        {
            if (units[i] == null || (units[i].gameObject.activeSelf && units[i].DoUpdate() == false))
            {
                units.RemoveAt(i);
            }
        }
        for (int i = 0; i < builders.Count; i++)
        {
            if (builders[i] != null && builders[i].gameObject.activeSelf && builders[i].DoUpdate() == false)
            {
                // The slot is nulled rather than removed, so the list stays aligned with the huts;
                // the next ActiveBuilder for this hut spawns a new builder.
                builders[i] = null;
            }
        }
    }

    // A building moved: the walking units find their way again.
    public void ItemFinishMoving(GameObject gameObj)
    {
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i] != null)
            {
                units[i].ItemFinishMoving(gameObj);
            }
        }
        for (int i = 0; i < builders.Count; i++)
        {
            if (builders[i] != null)
            {
                builders[i].ItemFinishMoving(gameObj);
            }
        }
    }

    public void HideBuilderAndCivil(bool isHide)
    {
        isHidden = isHide;
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i] != null)
            {
                units[i].HideAnimator(isHide);
            }
        }
        for (int i = 0; i < builders.Count; i++)
        {
            if (builders[i] != null)
            {
                builders[i].HideAnimator(isHide);
            }
        }
    }

    // The replay's speed: the builders and villagers walk at it.
    public void PlayerFaster(float speed)
    {
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i] != null)
            {
                units[i].SetPlaySpeed(speed);
            }
        }
        for (int i = 0; i < builders.Count; i++)
        {
            if (builders[i] != null)
            {
                builders[i].SetPlaySpeed(speed);
            }
        }
    }

    public void Destroy()
    {
        builderHuts.Clear();
        workingBuildings.Clear();
        builders.Clear();
        units.Clear();
        heroAltars.Clear();
        pendingBuildings.Clear();
        clanCastle = null;
        // Destroys only this component; the GameObject and the spawned units under it are left to
        // their owners.
        Object.Destroy(this);
    }
    #endregion
}
