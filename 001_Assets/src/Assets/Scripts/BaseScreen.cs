// Base of the four screens (splash, village, fight, view other): their shared parts and the calls the Director and the game make on the current screen.
using UnityEngine;
using System.Collections;

public class BaseScreen : MonoBehaviour
{
	/// <summary>
	/// Set again in Init when it is still null, so the field holds the screen's transform even if
	/// Init runs before Awake has.
	/// </summary>
	public Transform thisTransform;
	public GameObject child;
	public Floor floor;
	public GameCamera gameCamera;
	public Camera screenCamera;
	/// <summary>
	/// Init resets it to 0 and SetState overwrites it; this class never reads it, so its values
	/// mean only what the subclasses make of them.
	/// </summary>
	public int state;
	public string commonPrefabPath;
	public string prefabPath;
	public BuilderManager builderManager;
	public DijkstraFinder pathFinder;
	public BaseStorage baseStorage;
	public ObstacleManager obstacleManager;
	public CampaignManager campaignManager;

	/// <summary>
	/// The inputs Director.SetScreen passed to Init.
	/// </summary>
	protected object[] initInputs;

	public BuilderManager BuilderManager
	{
		get { return builderManager; }
	}

	public virtual void Awake()
	{
		thisTransform = transform;
		commonPrefabPath = Global.commonPrefabPath;
		// Built from the runtime type, so each subclass gets its own folder: a GameScreen loads
		// from Global.prefabPath + "Screens/GameScreen/".
		prefabPath = Global.prefabPath + "Screens/" + GetType().Name + "/";
	}

	/// <summary>
	/// A subclass that overrides Init without calling base leaves initInputs and state as they
	/// were.
	/// </summary>
	public virtual void Init(params object[] inputs)
	{
		if (thisTransform == null)
		{
			thisTransform = transform;
		}
		initInputs = inputs;
		state = 0;
	}

	public virtual void InitAfterLoadPrefab()
	{
	}

	/// <summary>
	/// Called by Director.Update every frame with Time.deltaTime; only the first numTouches entries
	/// of touches are valid, and the rest are null.
	/// </summary>
	public virtual void DoUpdate(float elapsedSeconds, UniTouch[] touches, int numTouches)
	{
	}

	/// <summary>
	/// Called by Director.FixedUpdate with Time.fixedDeltaTime and the same touches array as
	/// DoUpdate; here only the first numTouches entries count, since the tail is not cleared.
	/// </summary>
	public virtual void DoFixedUpdate(float elapsedSeconds, UniTouch[] touches, int numTouches)
	{
	}

	/// <summary>
	/// Returning false means the screen did not handle the event.
	/// </summary>
	public virtual bool HandleEvent(int action, params object[] inputs)
	{
		return false;
	}

	public virtual void SetState(int inputState)
	{
		state = inputState;
	}

	/// <summary>
	/// Director calls this just before it destroys the screen's GameObject, both when switching
	/// screens and in Director.Destroy.
	/// </summary>
	public virtual void Destroy()
	{
	}

	/// <summary>
	/// Called when the app goes to the background; on return, SetTimePaused gets the real seconds
	/// spent away.
	/// </summary>
	public virtual void Pause()
	{
	}

	public virtual void Save()
	{
	}

	public virtual void Load()
	{
	}

	public virtual void SetTimePaused(float appTimePaused)
	{
	}

	public DijkstraFinder GetFinder()
	{
		return pathFinder;
	}

	#region Village
	public virtual void RegisterArmyCamp(TileObject armyCamp)
	{
	}

	public virtual void UnregisterArmyCamp(TileObject armyCamp)
	{
	}

	public virtual void RegisterClanCastle(TileObject clan)
	{
	}

	public virtual void RegisterHeroAltar(TileObject altar)
	{
	}

	/// <summary>
	/// This and the next two helpers forward to builderManager and silently do nothing while it is
	/// unset, which is the case on any screen that never assigns it.
	/// </summary>
	public void RegisterBuilderHut(TileObject builderHut)
	{
		if (builderManager != null)
		{
			builderManager.AddBuilderHut(builderHut);
		}
	}

	public void ActiveBuilder(TileObject tileObject, bool isReload = false)
	{
		if (builderManager != null)
		{
			builderManager.ActiveBuilder(tileObject, isReload);
		}
	}

	public void ItemFinishBuilding(GameObject gameObj)
	{
		if (builderManager != null)
		{
			builderManager.ItemFinishBuilding(gameObj);
		}
	}

	/// <summary>
	/// Like the other virtual queries, this answers 0, null or false on a screen that does not
	/// override it, as if the screen had no camps, builders or troops.
	/// </summary>
	public virtual int FreeArmyCampSpace()
	{
		return 0;
	}

	public virtual int TotalArmyCampSpace()
	{
		return 0;
	}

	public virtual int OcuppiedArmyCampSpace()
	{
		return 0;
	}

	public virtual void AddTroop(int unitType, int addIndex, Vector3 initPos, Vector3 addPos, bool isReload = false, bool isNewUnit = false)
	{
	}

	public virtual void AddTroopCoroutine(int unitType, Vector3 initPos, Vector3 addPos, bool isReload, bool isNewUnit = false)
	{
	}

	public virtual void AddSpell(int spellType)
	{
	}

	public virtual int CurrentNumSpell()
	{
		return 0;
	}

	public virtual void DonateUnit(int unitType)
	{
	}

	public virtual void GetDonateUnit(int unitType, int unitLevel)
	{
	}

	public virtual void UnitLevelUp(int unitType, int unitLevel)
	{
	}

	public virtual void ItemToNewPlace(Tile oldTile, Tile newTile, int numTilesOneSideOccupied, TileObject tileObject)
	{
	}

	public virtual void ItemFinishMoving(GameObject gameObj)
	{
	}

	public virtual void BuilderNewTarget(TileObject oldBuilding, TileObject newBuilding)
	{
	}

	public virtual TileObject GetMostFinishBuilding()
	{
		return null;
	}

	public virtual int NumFreeBuilder()
	{
		return 0;
	}

	public virtual int MaxBuilder()
	{
		return 0;
	}

	public virtual bool IsFreeBuilder()
	{
		return false;
	}
	#endregion

	#region Fight
	/// <summary>
	/// Returning false means the touch on the tile was not used.
	/// </summary>
	public virtual bool TouchFloor(Tile tile)
	{
		return false;
	}

	public virtual bool HoldFloor(Tile tile, bool isTouchHolding = false)
	{
		return false;
	}

	public virtual SoldierManager GetSoldierManager()
	{
		return null;
	}

	public virtual DefendUnitManager GetDefendUnitManager()
	{
		return null;
	}

	public virtual void ChangeLootableGold(int amount)
	{
	}

	public virtual void ChangeLootableWater(int amount)
	{
	}

	public virtual void ChangeLootableDarkWater(int amount)
	{
	}

	public virtual void ChangeTownObject(float strength, bool isTownHall)
	{
	}

	public virtual int TownDamagePercentage()
	{
		return 0;
	}

	public virtual bool IsStopBattle()
	{
		return false;
	}

	public virtual void HiddenDartBlowerShow()
	{
	}

	public virtual void ItemDestroy(Tile tile, int numTilesOneSideOccupied, int objectIndex, bool isWallObject)
	{
	}

	public virtual void UpdateTroopText(int soldierIndex)
	{
	}

	// Replay speed: the builders and villagers of the screen follow the replay's speed change.
	public void PlayerFaster(float speed)
	{
		// Without a builder manager the speed change has no effect on this screen.
		if (builderManager != null)
		{
			builderManager.PlayerFaster(speed);
		}
	}
	#endregion

	#region Tutorial
	// Where the scripted enemies of the first battle come in: the top corner of the floor.
	public Vector3 GetUnitTutorialPos()
	{
		// Needs floor to be assigned: Floor.GetTop gives a tile, and this screen's floor turns it
		// into a world position.
		return floor.TileToWorld(Floor.GetTop());
	}

	// The villagers run home when the first battle starts...
	public void RunBackVillager()
	{
		if (builderManager != null)
		{
			builderManager.HideBuilderAndCivil(true);
		}
	}

	// ...and come back out when it is over.
	public void FinishTutorialFight()
	{
		if (builderManager != null)
		{
			builderManager.HideBuilderAndCivil(false);
		}
	}
	#endregion

	#region Splash
	/// <summary>
	/// Only the splash screen has a loading bar to move; the other screens ignore this call.
	/// </summary>
	public virtual void UpdateLoadingBombProgress(float val)
	{
	}
	#endregion
}
