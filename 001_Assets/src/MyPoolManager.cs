/*
 * Builds and uses PathologicalGames spawn pools so that game objects, UI pieces and effects are
 * reused rather than created each time they are needed. Awake records this object's transform, and
 * every pool created here is then parented beneath it. Init and the Add/Common methods create
 * pools and register prefabs in them through CreatePrefab. The Spawn methods then take instances
 * out, creating a missing prefab pool on demand, and the Despawn methods put them back. Pools and
 * prefabs are looked up by name, and most paths use one name for both, so an instance's name
 * decides which pool it returns to.
 */
using UnityEngine;
using System.Collections.Generic;
using PathologicalGames;

public class MyPoolManager : MonoBehaviour {

	/// <summary>
	/// Receives the output of every TryGetValue pool lookup in this class. A pool created in the
	/// same step goes into a block-local variable of the same name instead.
	/// </summary>
	static SpawnPool spawnPool;
	/// <summary>
	/// Public and static, so it can be read or reset from outside; Init does its work only while it
	/// is false.
	/// </summary>
	public static bool alreadyInit = false;

	/// <summary>
	/// Every prefab registered by CommonPrefab goes into this one pool, which must already exist
	/// when that method runs.
	/// </summary>
	static string poolName = "ObjectsGame";
	/// <summary>
	/// Scratch holders shared by all static calls (trans, prefabReference, str); each call
	/// overwrites them, so they carry no meaning between calls.
	/// </summary>
	static Transform trans;
	/// <summary>
	/// Set in Awake; pools created before this object wakes are not parented under it.
	/// </summary>
	static Transform thisTransform;
	static PrefabReference prefabReference;
	static string str;

	void Awake() {
		// Must run before Init, AddComicPrefab or SpawnPrefab create pools, because they parent
		// new pools under this transform.
		thisTransform = transform;
		// Adds a UIPanel to the object that all pools created here are parented under.
		gameObject.AddComponent<UIPanel>();
	}

	/// <summary>
	/// Creates one pool for each entry in PrefabReference.listPrefab, named by its prefabName. Pool
	/// names that already exist are skipped, so duplicates in the list produce one pool. After the
	/// first call, later calls return at once until alreadyInit is set back to false.
	/// </summary>
	public static void Init() {

		if (!alreadyInit) {
			
			List<PrefabReference> listPrefab = PrefabReference.listPrefab;
			int count = listPrefab.Count;
			for(int i=0; i<count; i++) {
				// The TryGetValue check keeps an existing pool, so a name shared with a pool
				// created elsewhere is never created twice.
				if(!PoolManager.Pools.TryGetValue(listPrefab [i].prefabName, out spawnPool)) {
					SpawnPool spawnPool = PoolManager.Pools.Create(listPrefab[i].prefabName);
					spawnPool.transform.parent = thisTransform;
				}
			}

			// Set only after the loop finishes, so an exception partway through leaves the flag
			// false and the next call retries.
			alreadyInit = true;
		}
	}

	/// <summary>
	/// Ensures the "Comic" pool exists, then registers five prefabs in it. Two are page prefabs
	/// with a cull limit of 20; three are tutorial objects with a limit of 1.
	/// </summary>
	public static void AddComicPrefab() {
		//tao pool
			if(!PoolManager.Pools.TryGetValue("Comic", out spawnPool)) {
			SpawnPool spawnPool = PoolManager.Pools.Create("Comic");
			spawnPool.transform.parent = thisTransform;
		}

		//tao cac item
		CreatePrefab("Comic", "Comic/ComicPage", 15, 20);
		// This call and the ones after it all use the "Comic" pool, which the check above
		// guarantees exists.
		CreatePrefab("Comic", "Comic/TextPage", 15, 20);
		CreatePrefab("Comic", "Prefabs/TileObjects/Misc/Tutorial/Swipe_Left", 1, 1);
		CreatePrefab("Comic", "Prefabs/TileObjects/Misc/Tutorial/Swipe_Right", 1, 1);
		CreatePrefab("Comic", "Prefabs/TileObjects/Misc/Tutorial/HintArrow", 1, 1);
	}
	
	/// <summary>
	/// Each prefab is registered in a pool with the same name as the prefab. None of these pools
	/// are created here, so they must already exist, for example from Init when listPrefab holds
	/// those names.
	/// </summary>
	public static void AddUIPrefab() {
		CreatePrefab("TrainingList", "Prefabs/Screens/UI/TrainingList", 1, 1);
		// A cullAbove of 18 lets up to 18 despawned icons stay pooled; the popups below keep 1
		// each.
		CreatePrefab("UpgradeUnitIcon", "Prefabs/Screens/UI/UpgradeUnitIcon", 1, 18);
		CreatePrefab("InfoBarRow", "Prefabs/Screens/UI/InfoBarRow", 1, 3);
		CreatePrefab("SpellReadyItem", "Prefabs/Screens/UI/SpellReadyItem", 1, 5);
		CreatePrefab("EmptyItem", "Prefabs/Screens/UI/EmptyItem", 1, 30);
		CreatePrefab("UnitTraining", "Prefabs/Screens/UI/UnitTraining", 1, 5);
		CreatePrefab("UnitInfo", "Prefabs/Screens/UI/UnitInfo", 5, 10);

		// The three popups share one folder but each gets its own pool, named the same as its
		// prefab.
		CreatePrefab("PopupResearch", "Prefabs/Screens/UI/Popup/PopupResearch", 1, 1);
		CreatePrefab("PopupInfo", "Prefabs/Screens/UI/Popup/PopupInfo", 1, 1);
		CreatePrefab("PopupTraining", "Prefabs/Screens/UI/Popup/PopupTraining", 1, 1);
	}

	/// <summary>
	/// Like AddUIPrefab, this expects a pool named after each effect to exist already. Most effects
	/// keep up to 10 despawned instances. The two TNT explosions keep 3, and the two air-bomb
	/// effects keep 6.
	/// </summary>
	public static void AddEffectPrefab() {
		CreatePrefab("AnimSplat", "Prefabs/Effects/Particle System/AnimSplat", 1, 10);
		CreatePrefab("AnimSplat_big", "Prefabs/Effects/Particle System/AnimSplat_big", 1, 10);
		CreatePrefab("AnimSplat_dark", "Prefabs/Effects/Particle System/AnimSplat_dark", 1, 10);
		CreatePrefab("ArcherQueenHit", "Prefabs/Effects/Particle System/ArcherQueenHit", 1, 10);
		CreatePrefab("BarbarianKingHit", "Prefabs/Effects/Particle System/BarbarianKingHit", 1, 10);
		CreatePrefab("BuildingsDestroyed", "Prefabs/Effects/Particle System/BuildingsDestroyed", 1, 10);
		CreatePrefab("CannonShoot", "Prefabs/Effects/Particle System/CannonShoot", 1, 10);
		CreatePrefab("CircleTarget", "Prefabs/Effects/Particle System/CircleTarget", 1, 10);
		CreatePrefab("CompleteBD", "Prefabs/Effects/Particle System/CompleteBD", 1, 10);
		CreatePrefab("OilParticleSystem", "Prefabs/Effects/Particle System/OilParticleSystem", 1, 10);
		CreatePrefab("Deploy", "Prefabs/Effects/Particle System/Deploy", 1, 10);
		CreatePrefab("WaterParticleSystem", "Prefabs/Effects/Particle System/WaterParticleSystem", 1, 10);
		CreatePrefab("TNT_BigExplosion", "Prefabs/Effects/Particle System/TNT_BigExplosion", 1, 3);
		CreatePrefab("TNT_SmallExplosion", "Prefabs/Effects/Particle System/TNT_SmallExplosion", 1, 3);
		CreatePrefab("FlashSmoke", "Prefabs/Effects/Particle System/FlashSmoke", 1, 10);
		CreatePrefab("GhostEffect", "Prefabs/Effects/Particle System/GhostEffect", 1, 10);
		CreatePrefab("GoldParticleSystem", "Prefabs/Effects/Particle System/GoldParticleSystem", 1, 10);
		// The pool name is the last segment of the path; subfolders such as TouchObstacle or
		// Dortalor do not become part of it.
		CreatePrefab("Grass", "Prefabs/Effects/Particle System/TouchObstacle/Grass", 1, 10);
		CreatePrefab("HeroDie", "Prefabs/Effects/Particle System/HeroDie", 1, 10);
		CreatePrefab("Hit", "Prefabs/Effects/Particle System/Hit", 1, 10);
		CreatePrefab("MortarExplosion", "Prefabs/Effects/Particle System/MortarExplosion", 1, 10);
		CreatePrefab("MovebuildingParticle", "Prefabs/Effects/Particle System/MovebuildingParticle", 1, 10);
		CreatePrefab("Rock", "Prefabs/Effects/Particle System/TouchObstacle/Rock", 1, 10);
		CreatePrefab("DamagedBuildingsfx", "Prefabs/Effects/Particle System/DamagedBuildingsfx", 1, 10);
		// The pool name contains spaces and must match the name used at spawn time exactly.
		CreatePrefab("White Smoke Particle System", "Prefabs/Effects/Particle System/White Smoke Particle System", 1, 10);
		CreatePrefab("Wood", "Prefabs/Effects/Particle System/TouchObstacle/Wood", 1, 10);
		CreatePrefab("Pigeon_Bomb_Effect", "Prefabs/Effects/Particle System/Dortalor/Pigeon_Bomb_Effect", 1, 6);
		CreatePrefab("Master_AirBombExplosion_02", "Prefabs/Effects/Particle System/Master_AirBombExplosion_02", 1, 6);
		CreatePrefab("CannonFire", "Prefabs/Effects/Particle System/CannonFire", 1, 10);
		CreatePrefab("BulletHitSmoke", "Prefabs/Effects/Particle System/BulletHitSmoke", 1, 10);
		CreatePrefab("Leaves", "Prefabs/Effects/Particle System/Leaves", 1, 10);
		CreatePrefab("GerbilExplode", "Prefabs/Effects/Particle System/GerbilExplode", 1, 10);
		CreatePrefab("DeadTreeDestroyed", "Prefabs/Effects/Particle System/DeadTreeDestroyed", 1, 10);
		CreatePrefab("FlowerPlantDestroyed", "Prefabs/Effects/Particle System/FlowerPlantDestroyed", 1, 10);
		CreatePrefab("RockDestroyed", "Prefabs/Effects/Particle System/RockDestroyed", 1, 10);
		CreatePrefab("TreeDestroyed", "Prefabs/Effects/Particle System/TreeDestroyed", 1, 10);
		CreatePrefab("CamelMilk_Unit", "Prefabs/Effects/Particle System/Dortalor/CamelMilk_Unit", 1, 10);
		CreatePrefab("HealingHerbs_Unit", "Prefabs/Effects/Particle System/Dortalor/HealingHerbs_Unit", 1, 10);
		CreatePrefab("SmokeTrail", "Prefabs/Effects/Particle System/SmokeTrail", 1, 10);
		CreatePrefab("DirtSaluki", "Prefabs/Effects/Particle System/DirtSaluki", 1, 10);
		CreatePrefab("FalconDust", "Prefabs/Effects/Particle System/FalconDust", 1, 10);
		CreatePrefab("ArrowTrail", "Prefabs/Effects/Particle System/ArrowTrail", 1, 10);
		CreatePrefab("JavelinHit", "Prefabs/Effects/Particle System/JavelinHit", 1, 10);
		CreatePrefab("JavelinWhiteDust", "Prefabs/Effects/Particle System/JavelinWhiteDust", 1, 10);
		CreatePrefab("CatapultRockHit", "Prefabs/Effects/Particle System/CatapultRockHit", 1, 10);
		CreatePrefab("CatapultRockThrower_trail", "Prefabs/Effects/Particle System/CatapultRockThrower_trail", 1, 10);
		CreatePrefab("AutoCannonHit", "Prefabs/Effects/Particle System/AutoCannonHit", 1, 10);
		CreatePrefab("CatapulShoot", "Prefabs/Effects/Particle System/CatapulShoot", 1, 10);
		CreatePrefab("SanStorm_Effect_Light", "Prefabs/Effects/Particle System/Dortalor/SanStorm_Effect_Light", 1, 10);
		CreatePrefab("HealingHerbs_Effect", "Prefabs/Effects/Particle System/Dortalor/HealingHerbs_Effect", 1, 10);
		CreatePrefab("Coffee_Effect", "Prefabs/Effects/Particle System/Dortalor/Coffee_Effect", 1, 10);
		CreatePrefab("CamelMilk_Effect", "Prefabs/Effects/Particle System/Dortalor/CamelMilk_Effect", 1, 10);
	}

	/// <summary>
	/// Registers units, buildings, obstacles, misc objects, bullets and fight-screen pieces, all in
	/// the single poolName pool. The last argument sets how many despawned copies of each are kept,
	/// for example 50 for each border highlight and 1 for the town hall.
	/// </summary>
	public static void CommonPrefab() {

		//units
		CreatePrefab(poolName, "Prefabs/Screens/Common/Characters/Archer", 1, 10);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Characters/ArcherQueen", 1, 10);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Characters/Balloon", 1, 10);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Characters/Barbarian", 1, 10);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Characters/BarbarianKing", 1, 10);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Characters/Builder", 1, 5);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Characters/Civilian", 1, 5);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Characters/Dragon", 1, 10);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Characters/Giant", 1, 10);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Characters/Goblin", 1, 10);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Characters/Healer", 1, 10);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Characters/HogRider", 1, 10);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Characters/Minion", 1, 10);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Characters/Pekka", 1, 10);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Characters/Valkyrie", 1, 10);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Characters/WallBreaker", 1, 10);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Characters/Wizard", 1, 10);

		//resources
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Resources/TownHall", 1, 1);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Resources/ClanCastle", 1, 1);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Resources/ElixirCollector", 1, 3);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Resources/ElixirStorage", 1, 3);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Resources/GoldMine", 1, 3);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Resources/GoldStorage", 1, 3);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Resources/DarkElixirDrill", 1, 3);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Resources/DarkElixirStorage", 1, 3);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Resources/BuildersHut", 1, 3);
		
		//army
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Army/ArcherQueenAltar", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Army/ArmyCamp", 1, 4);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Army/BarbarianKingAltar", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Army/Barrack", 1, 4);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Army/DarkBarrack", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Army/Laboratory", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Army/SpellFactory", 1, 2);

		//defenses
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Defenses/ArcherTower", 1, 4);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Defenses/AirBomb", 1, 4);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Defenses/AirDefense", 1, 4);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Defenses/Bomb", 1, 4);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Defenses/Cannon", 1, 4);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Defenses/GiantBomb", 1, 4);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Defenses/HiddenTesla", 1, 4);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Defenses/Mortar", 1, 4);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Defenses/SeekingAirBomb", 1, 4);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Defenses/SpringTrap", 1, 4);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Defenses/Wall", 1, 4);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Defenses/WallLeft", 1, 4);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Defenses/WallRight", 1, 4);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Defenses/WizardTower", 1, 4);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Defenses/XBow", 1, 4);

		//decors
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Decorations/Flag", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Decorations/Flower", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Decorations/Statue", 1, 2);

		//obstacles
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Obstacles/Mushroom", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Obstacles/Bush", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Obstacles/Trunk1", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Obstacles/Trunk2", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Obstacles/Trunk_fallen", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Obstacles/TreeSmall", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Obstacles/TreeMedium", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Obstacles/TreeLarge", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Obstacles/StoneSmall1", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Obstacles/StoneSmall2", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Obstacles/StoneSmall3", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Obstacles/StoneSmall4", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Obstacles/StonePillar", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Obstacles/StoneLarge", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Obstacles/TombStone", 1, 2);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Obstacles/DarkTombStone", 1, 2);

		//misc
		CreatePrefab(poolName, "Prefabs/Screens/Common/Misc/UnitShadow", 1, 5);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Grass1", 1, 5);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Grass2", 1, 5);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Grass3", 1, 5);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Construction/ConstructionFence", 1, 5);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Construction/ConstructionRopeLeft", 1, 5);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/Construction/ConstructionRopeRight", 1, 5);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/FloorHightLight", 1, 1);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/BorderHighLight", 1, 50);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Objects/BorderHighLight2", 1, 50);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Misc/TextMessage", 1, 1);
		CreatePrefab(poolName, "Prefabs/Screens/Common/Misc/Circle", 1, 1);

		//effect
		CreatePrefab(poolName, "Prefabs/Screens/FightScreen/Bullets/BulletGreen", 2, 40);
		CreatePrefab(poolName, "Prefabs/Screens/FightScreen/Bullets/BulletArcher", 2, 20);

		//fight screen
		CreatePrefab(poolName, "Prefabs/Screens/FightScreen/SpawnUnit", 1, 11);
		// Registers the floor and screen UI prefabs; with a cullAbove of 1, at most one despawned
		// copy of each is kept.
		CreatePrefab(poolName, "Prefabs/Screens/Common/Misc/Floor", 1, 1);
		CreatePrefab(poolName, "Prefabs/Screens/FightScreen/FightScreenUI", 1, 1);
		CreatePrefab(poolName, "Prefabs/Screens/UI/GameScreenUI", 1, 1);

	}


	/// <summary>
	/// Loads the prefab from a Resources path and registers it in the named pool. If nothing loads,
	/// or the asset is not a GameObject, the cast yields null and reading .transform throws. The
	/// pool must already exist, because the Pools indexer is used directly.
	/// </summary>
	public static void CreatePrefab(string poolName, string prefabPath, int preload, int cullAbove) {
		PrefabPool prefabPool = new PrefabPool((Resources.Load(prefabPath) as GameObject).transform);
		// Always 1, whatever preload value the caller passes.
		prefabPool.preloadAmount = 1;
		// With culling on, despawned instances beyond cullAbove are destroyed, and cullDelay of 1
		// sets the delay the library waits before culling.
		prefabPool.cullDespawned = true;
		prefabPool.cullAbove = cullAbove;
		prefabPool.cullDelay = 1;
		PoolManager.Pools[poolName].CreatePrefabPool(prefabPool);
	}

	/// <summary>
	/// Same settings as the path overload, but takes an already loaded transform, so no Resources
	/// lookup is done.
	/// </summary>
	public static void CreatePrefab(string poolName, Transform obj, int preload, int cullAbove) {
		PrefabPool prefabPool = new PrefabPool(obj);
		prefabPool.preloadAmount = 1;
		prefabPool.cullDespawned = true;
		prefabPool.cullAbove = cullAbove;
		prefabPool.cullDelay = 1;
		PoolManager.Pools[poolName].CreatePrefabPool(prefabPool);
	}

	/// <summary>
	/// On a tablet the name is used as is; otherwise "Phone" is appended, so "PopupInfo" becomes
	/// "PopupInfoPhone". Spawn uses that name as the pool name too, so each phone variant needs its
	/// own pool.
	/// </summary>
	public static Transform SpawnBaseOnDevice(string prefabName) {
		if(Global.isTablet) {
			return Spawn(prefabName);
		} else {
			return Spawn(prefabName + "Phone");
		}
	}

	//Spawn prefab trong pool
	public static Transform SpawnPrefab(string poolName, string prefabName, string prefabPath = "", int preload = 1, int cullAbove = 2, Vector3 pos = default(Vector3)) {

		// Creates the pool on first use, so, unlike Spawn, this method accepts pool names that do
		// not exist yet.
		if(!PoolManager.Pools.TryGetValue(poolName, out spawnPool)) {
			SpawnPool spawnPool = PoolManager.Pools.Create(poolName);
			spawnPool.transform.parent = thisTransform;
		}

		// A prefab that is not yet registered is loaded from prefabPath, which must name the same
		// prefab as prefabName for the Spawn call below to find it.
		if(PoolManager.Pools[poolName].prefabs[prefabName] == null) {	//prefab chua don->Create
			CreatePrefab(poolName, prefabPath, preload, cullAbove);
		}

		// Rotation is passed as default(Quaternion) rather than taken from the prefab.
		trans = PoolManager.Pools[poolName].Spawn(prefabName, pos, default(Quaternion));
		// Renaming the instance to prefabName removes the pool's own naming, so name-based
		// despawning can find the pool.
		trans.name = prefabName;
		return trans;
	}

	/// <summary>
	/// Reparents the object under the pool's group before despawning. A delay of exactly 0 despawns
	/// at once; any other value is handed to the pool as a delay.
	/// </summary>
	public static void DespawnPrefab(string poolName, Transform objTransform, float delayTime = 0.0f) {
		objTransform.parent = PoolManager.Pools[poolName].group;
		if(delayTime == 0.0f) {
			PoolManager.Pools[poolName].Despawn(objTransform);
		}
		else {
			PoolManager.Pools[poolName].Despawn(objTransform, delayTime);
		}
	}

	//Spawn prefab
	public static Transform Spawn(string prefabName, bool keepPrefabPosition = false, bool setActive = true, Vector3 pos = default(Vector3)) {

		// Uses prefabName as both the pool name and the prefab name. The pool must exist, and
		// PrefabReference.Get must return an entry for a prefab not yet registered, or the lookup
		// of its path fails.
		if(PoolManager.Pools[prefabName].prefabs[prefabName] == null) {	//prefab chua don -> Create
			prefabReference = PrefabReference.Get(prefabName);
			CreatePrefab(prefabName, prefabReference.prefabPath, prefabReference.preload, prefabReference.cullAbove);
		}

		trans = null;
		// By default the instance is placed at pos, which is the origin unless given, and keeps
		// the prefab's rotation. With keepPrefabPosition, the prefab's own position is used and
		// pos is ignored.
		if(!keepPrefabPosition) {
			trans = PoolManager.Pools[prefabName].Spawn(PoolManager.Pools[prefabName].prefabs[prefabName], pos, PoolManager.Pools[prefabName].prefabs[prefabName].rotation);
		}
		else {
			trans = PoolManager.Pools[prefabName].Spawn(PoolManager.Pools[prefabName].prefabs[prefabName], PoolManager.Pools[prefabName].prefabs[prefabName].position, PoolManager.Pools[prefabName].prefabs[prefabName].rotation);
		}
		// The name is reset to prefabName so DespawnPrefab and Despawn can map it back to its
		// pool.
		trans.name = prefabName;
		return trans;
	}

	//Spawn prefab trong Pool voi parent
	public static Transform Spawn2(string prefabName, Transform parent = null, Vector3 pos = default(Vector3), Quaternion rot = default(Quaternion)) {
		
		// Same registration step as Spawn: the pool named prefabName must exist, and missing
		// prefabs are built from PrefabReference data.
		if(PoolManager.Pools[prefabName].prefabs[prefabName] == null) {	//prefab chua don -> Create
			prefabReference = PrefabReference.Get(prefabName);
			CreatePrefab(prefabName, prefabReference.prefabPath, prefabReference.preload, prefabReference.cullAbove);
		}

		trans = null;
		// A position equal to Vector3.zero counts as not given. So a parent with pos (0,0,0) takes
		// the second branch, which ignores rot.
		if(parent != null && pos != default(Vector3)) {
			trans = PoolManager.Pools[prefabName].Spawn(prefabName, pos, rot, parent);
		}	
		else {
			// Without a parent, pos and rot are both ignored and the pool's plain Spawn is used.
			if(parent != null && pos == default(Vector3)) {
				trans = PoolManager.Pools[prefabName].Spawn(prefabName, parent);
			}
			else {
				trans = PoolManager.Pools[prefabName].Spawn(prefabName);
			}
		}

		// The instance is not renamed here, unlike in Spawn.
		return trans;
	}

	/// <summary>
	/// Uses the object's current name as the pool name, which matches only when the name equals the
	/// pool's name, as after Spawn or SpawnPrefab into a pool of the same name.
	/// </summary>
	public static void DespawnPrefab(Transform objTransform, float delayTime = 0.0f) {
		objTransform.parent = PoolManager.Pools[objTransform.name].group;

		if(delayTime == 0.0f) {
			PoolManager.Pools[objTransform.name].Despawn(objTransform);
		}
		else {
			PoolManager.Pools[objTransform.name].Despawn(objTransform, delayTime);
		}
	}

	/// <summary>
	/// Same despawn steps, but always into the "Comic" pool whatever the object is named, so comic
	/// instances need no particular name.
	/// </summary>
	public static void DespawnComic(Transform objTransform, float delayTime = 0.0f) {
		objTransform.parent = PoolManager.Pools["Comic"].group;

		if(delayTime == 0.0f) {
			PoolManager.Pools["Comic"].Despawn(objTransform);
		}
		else {
			PoolManager.Pools["Comic"].Despawn(objTransform, delayTime);
		}
	}

	/// <summary>
	/// The pool name comes from passing the object's name through Utils.RemoveSortCharacters, so a
	/// renamed instance can still find its pool if that call gives back the original name.
	/// </summary>
	public static void Despawn(Transform objTransform, float delayTime = 0.0f) {
		str = Utils.RemoveSortCharacters(objTransform.name);
		objTransform.parent = PoolManager.Pools[str].group;
		// As in the other despawn methods, only a delay of exactly 0 despawns at once; any other
		// value is passed to the pool as a delay.
		if(delayTime == 0.0f) {
			PoolManager.Pools[str].Despawn(objTransform);
		}
		else {
			PoolManager.Pools[str].Despawn(objTransform, delayTime);
		}
	}
}
