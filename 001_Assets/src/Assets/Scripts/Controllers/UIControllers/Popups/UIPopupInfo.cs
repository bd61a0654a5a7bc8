/*
 * Builds the building info and upgrade popup for the static selectedTile. Init caches child
 * widgets by hierarchy path, and SetContent then spawns a 3D building icon, fills the title,
 * description and defense-stat table, and adds one pooled bar row for each entry of
 * selectedTile.infoBarTypes. Army camps, clan castles and spell factories also list their units in
 * troopGrid, and upgrade panels can list what the next level unlocks. Labels are filled by adding
 * values to the shared UIVariables store before each StringProcessor.ProcessString call, and value
 * order is swapped depending on the language. Closing runs ClosePopup, then
 * HandleClosePopupCallback, which unloads the icon and destroys the popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ClientServerCommon;

/// <summary>
/// Popup subclass shown for one building at a time; selectedTile must be assigned before Init and
/// SetContent run, because both read it straight away.
/// </summary>
public class UIPopupInfo : Popup
{
	/// <summary>
	/// Each entry's numeric value indexes iconArray, so entries and icons must stay in the same
	/// order. Bar labels are looked up as "InfoBarRow_" plus the entry name upper-cased, so
	/// renaming an entry changes its localization key.
	/// </summary>
	public enum BarType
	{
		DAMAGE_PER_SEC,
		DAMAGE_BOOST,
		DARK_WATER_CAP,
		DARK_WARTER_PROD_RATE,
		DARK_WATER_STORAGE_CAPACITY,
		GOLD_CAP,
		GOLD_PROD_RATE,
		GOLD_STORAGE_CAPACITY,
		WATER_CAP,
		WATER_PROD_RATE,
		WATER_STORAGE_CAPACITY,
		SPELL_CAP,
		HEAL,
		HIT_POINT,
		REGEN_TIME,
		SPEED_BOOST,
		SIZE_LIMIT,
		TROOP_CAP,
		CLAN_TROOP_CAP,
		TOTAL_HEAL,
		TOTAL_DAMAGE,
		COST_GOLD,
		COST_WATER,
		COST_DARK_WATER,
		/// <summary>
		/// Upper-casing turns this name into the key suffix REGEN_TIME_SPELL.
		/// </summary>
		REGEN_TIME_spell,
		TRAINING_CAPACITY,
		LOADING_COST,
		DAMAGE,
		DAMAGE_AREA,
		REARM_COST,
		ABILITY_LEVEL,
		DAMAGE_INCREASE,
		HEALTH_RECOVERY,
		SPEED_INCREASE,
		SUMMON_UNIT,
		ABILITY_TIME,
		NUMBER_TARGET,
		SPELL_DURATION,
		MAX_SUMMONED_UNITS,
	};
	
	public enum ItemType 
	{
		BUILDING,
		UNIT,
		SPELL,
	};

	/// <summary>
	/// INFO shows the building's current stats; UPGRADE shows the upgrade panel, with bars that add
	/// the next level's increase on top of the current value.
	/// </summary>
	public enum PopupType
	{
		INFO, 
		UPGRADE,
	};

	/// <summary>
	/// Keys are the int value of TileObject.Type plus raw ints from 1000 up; values are sprite
	/// names. ShowUnlocksBuildingInfo reads this table for building icons. Several types share one
	/// sprite. The Hashtable indexer returns null for a missing key, so ToString on that lookup
	/// needs every type from the shop and other building lists to be present here.
	/// </summary>
	public static Hashtable buildingSpriteName = new Hashtable()
	{
		{(int)TileObject.Type.CANNON,"Cannon"},
		{(int)TileObject.Type.X_BOW, "SniperTower"},
		{(int)TileObject.Type.MORTAR, "Mortar"},
		{(int)TileObject.Type.INFERNO_TOWER,"FireworkLauncher"},
		{(int)TileObject.Type.AIR_DEFENSE,"MolotovTower"},
		{(int)TileObject.Type.TESLA, "ElectricalTower"},
		{(int)TileObject.Type.HIDDEN_TESLA,"LaserGun"},
		{(int)TileObject.Type.WALL,"Barrier"},
		{(int)TileObject.Type.BOMB,"Explosives"},
		{(int)TileObject.Type.SPRING_TRAP,"HydraulicTrap"},
		{(int)TileObject.Type.GIANT_BOMB,"CrateExplosives"},
		{(int)TileObject.Type.AIR_BOMB,"GroundToAirMissile"},
		{(int)TileObject.Type.SEEKING_AIR_MINE,"HomingMissile"},
		{(int)TileObject.Type.GOLD_MINE,"MoneyPrinter"},
		{(int)TileObject.Type.ELIXIR_COLLECTOR,"CoffeeMaker"},
		{(int)TileObject.Type.DARK_ELIXIR_DRILL,"CanningMachine"},
		{(int)TileObject.Type.GOLD_STORAGE,"Vault"},
		{(int)TileObject.Type.ELIXIR_STORAGE,"CoffeeStorage"},
		{(int)TileObject.Type.DARK_ELIXIR_STORAGE,"EnergyDrinkStorage"},
		{(int)TileObject.Type.ARMY_CAMP,"ToolShed"},
		{(int)TileObject.Type.BARRACK,"TrainingGround"},
		{(int)TileObject.Type.DARK_BARRACK,"AdvancedTrainingGround"},
		{(int)TileObject.Type.BARBARIAN_ALTAR,"MonkeyAltar"},
		{(int)TileObject.Type.ARCHER_ALTAR,"TankAltar"},
		{(int)TileObject.Type.CLAN_CASTLE,"Sandbox"},
		{(int)TileObject.Type.SPELL_FACTORY,"Laboratory"},
		{(int)TileObject.Type.WARDEN_ALTAR,"CommunicationCenter"},
		{(int)TileObject.Type.TOWN_HALL,"TownHall"},
		{(int)TileObject.Type.BUILDERS_HUT,"BuildersHut"},
		{(int)TileObject.Type.MAJLIS,"Majlis"},
		{(int)TileObject.Type.ARCHER_TOWER,"SniperTower"},
		{(int)TileObject.Type.WIZARD_TOWER,"MolotovTower"},
		{(int)TileObject.Type.LABORATORY,"Laboratory"},
		{(int)TileObject.Type.BARBARIAN_KING_ALTAR,"MonkeyAltar"},
		{(int)TileObject.Type.ARCHER_QUEEN_ALTAR,"TankAltar"},
		{1000,"PuppetShow"},
		{1001,"FlowerBed1"},
		{1002,"Tshirtpole"},
		{1020,"Flag_Folaim"},
		{1021,"Flag_JollyRoger"},
		{1022,"Flag_Khambala"},
		{1023,"Flag_LaYekthar"},
		{1024,"Flag_Telfaz"},
		{1025,"Hail"},
		{1026,"Hejaz"},
		{1027,"Jordan1"},
		{1028,"Jordan2"},
		{1029,"Kuwait1"},
		{1030,"Kuwait2"},
		{1031,"Oman"},
		{1032,"Qatar1"},
		{1033,"Qatar2"},
		{1034,"Saudi1"},
		{1035,"Saudi2"},
		{1036,"Saudi3"},
		{1037,"Saudi4"},
		{1038,"Saudi5"},
		{1039,"Syria"},
		{1040,"UAE"},
		{1041,"UmmAlQuwain"},
		{1003,"FlameVent"},
		{1004,"Topiary"},
		{1005,"Fountain"},
		{1006,"Flower"},
		{1007,"WeatherVane"},
		{1008,"NeonSign"},
		{1009,"RallyFlag"},
		{1010,"RallyFlag"},
		{1011,"RallyFlag"},
		{1012,"RallyFlag"},
		{1013,"RallyFlag"},
		{1014,"RallyFlag"},
		{1015,"RallyFlag"},
		{1016,"RallyFlag"},
		{1017,"RallyFlag"},
		{1018,"RallyFlag"},
		{1019,"RallyFlag"},
		{(int)TileObject.Type.BARBARIAN_ALTAR_FUNCTION,"TrainingGround"},
		{(int)TileObject.Type.ARCHER_ALTAR_FUNCTION,"TrainingGround"},
		{(int)TileObject.Type.INFERNO_TOWER_MULTI,"FireTowert"},
	};

	/// <summary>
	/// Set to the most recently initialised popup in Init.
	/// </summary>
	public static UIPopupInfo Instance {get; private set;}

	/// <summary>
	/// Parent that receives the spawned building prefab. SetContent destroys its first child before
	/// adding a new icon.
	/// </summary>
	public Transform buildingIcon;
	/// <summary>
	/// Scratch reference reused by the list builders for the row they last created or spawned.
	/// </summary>
	public Transform item;

	int numResourceToBuy;
	int gemPrice;

	/// <summary>
	/// Shared by GetUnitBarTypes and GetSpellBarTypes, which both clear and refill it and return
	/// this same instance. A caller that keeps a returned list will see it change on the next call
	/// to either method.
	/// </summary>
	static List<BarType> barTypes = new List<BarType>();

	public GameObject unitInfoPrefab;

	/// <summary>
	/// Static, so the selected building is visible to the whole class. Init, SetContent, the bar
	/// builders and the close handlers all dereference it without a null check.
	/// </summary>
	public static TileObject selectedTile;

	private PopupType popupType;
	private StringProcessor titleLabel;
	private Transform infoBarRow;
	private Transform backgroundBar;
	private UISlider progressBarAdd;
	private UISlider progressBar;
	private UISprite icon;
	private StringProcessor barLabel;
	private StringProcessor totalLabel;
	private UILocalize topBuildingInfo;
	private UILocalize bottomBuildingInfo;
	private BuildingReference nextLevelBuildingRef;
	private BuildingReference maxBuildingRef;
	private DefensiveBuildingReference defensiveBuildingRef;
	private SpellLevelReference spellLevelRef;
	private UITable barGroup;
	/// <summary>
	/// Read from selectedTile.reference in SetContent and again in each SetInfoBar call.
	/// SetUpgradeBar uses it as the bar maximum for SPELL_CAP.
	/// </summary>
	private int maxLevel;
	/// <summary>
	/// maxValue, currentValue and nextValue are scratch values overwritten by every bar. A bar type
	/// with no case in the bar switch keeps whatever the previous row left in them.
	/// </summary>
	private float maxValue;
	private float currentValue;
	private float nextValue;
	private float barWidth;
	private float upgradeBarWidth;
	/// <summary>
	/// Set in SetContent; SetBars uses it to choose SetUpgradeBar or SetInfoBar for each row.
	/// </summary>
	private bool isUpgrading;
	private GameObject itemIcon;
	private TownHallLevelReference townHallLevelRef;
	private UIDragCamera tempUIDragCamera;
	private UISprite tempSprite;
	/// <summary>
	/// These three are captured when a TROOP_CAP info bar is built, so that UpdateCampTroop can
	/// redraw that bar and its label later. They stay null until such a bar exists.
	/// </summary>
	private UISlider troopCapProgress;
	private StringProcessor troopCapLabel;
	private string troopStringInput;
	/// <summary>
	/// Bar rows that are looked up by name and moved to fixed heights when the inferno tower shows
	/// its multi-target bars.
	/// </summary>
	private Transform barRowDamagePerSecond;
	private Transform barRowNumberTarget;
	private Transform barRowLoadingCost;
	private Transform barRowHitPoint;

	/// <summary>
	/// Mirrors the inferno tower's attack state at Init. OpenMoreInfoInferno flips it, and the
	/// damage and loading-cost bars read it.
	/// </summary>
	private bool isSingleMode = false;

	public Transform unlockBuildingCamera;
	private UILocalize displayNameLabel;
	private UILabel priceLabel;
	private UILabel timeUpgradeLabel;
	private UILocalize unlocksLabel;
	private Transform upgradeInfo;
	private Transform unlocksInfo;
	private Transform listItemCamera;
	private UITable listItemGrid;
	private Transform upgradeBtn;
	private Transform noteInfo;
	private UITable unlocksBuilding;
	private Transform unlockItem;
	/// <summary>
	/// Captured from the HIT_POINT row by either bar builder, so that UpdateHealthProgress can
	/// redraw it.
	/// </summary>
	private StringProcessor hpLabel;
	private UISlider hpSlider;
	private UIButtonMessage btn;

	/// <summary>
	/// The defense table rows and their caption and value labels are assigned in the inspector.
	/// Which label of each pair gets the caption depends on the language code.
	/// </summary>
	public UITable defenseInfoTable;
	public Transform triggerRadius;
	public Transform damageRadius;
	public Transform range;
	public Transform damageType;
	public Transform targets;
	public Transform favoriteTarget;

	public UILabel triggerRadiusLabel;
	public UILabel damageRadiusLabel;
	public UILabel rangeLabel;
	public UILabel damageTypeLabel;
	public UILabel targetsLabel;
	public UILabel favoriteTargetsLabel;
	
	public UILabel triggerRadiusValue;
	public UILabel damageRadiusValue;
	public UILabel rangeValue;
	public UILabel damageTypeValue;
	public UILabel targetsValue;
	public UILabel favoriteTargetsValue;

	public UIGrid troopGrid;
	private BuildingPrefab buildingPrefab;

	private UIButtonMessage btnMoreInfo;

	/// <summary>
	/// Icon sprite names with one entry per BarType in enum order, indexed by (int)type in both bar
	/// builders. Adding a BarType without adding an icon here makes that index go out of range.
	/// </summary>
	public static string[] iconArray = new string[] {
		"Icon_Stat_Damage",
		"Icon_Stat_Damage",
		"Icon_Stat_DrinkCapacity",
		"Icon_Stat_DrinkCapacity",
		"Icon_Stat_DrinkCapacity",
		"Icon_Stat_CashCapacity",
		"Icon_Stat_CashCapacity",
		"Icon_Stat_CashCapacity",
		"Icon_Stat_Coffee",
		"Icon_Stat_Coffee",
		"Icon_Stat_Coffee",
		"Icon_Stat_AirSupport",
		"Icon_Stat_HP",
		"Icon_Stat_HP",
		"Store_Icon_Time",
		"Store_Icon_Time",
		"Icon_Stat_HP",
		"Icon_Stat_TroopCapacity",
		"Icon_Stat_TroopCapacity",
		"Icon_Stat_HP",
		"Icon_Stat_Damage",
		"Icon_Stat_CashCapacity",
		"Icon_Stat_Coffee",
		"Icon_Stat_DrinkCapacity",
		"Store_Icon_Time",
		"Icon_Stat_TroopCapacity",
		"Icon_Stat_Coffee",
		"Icon_Stat_Damage",
		"Icon_Stat_DamageArea",
		"Icon_Stat_CashCapacity",
		"Icon_Stat_HeroAbility",
		"Icon_Stat_Damage",
		"Icon_Stat_HP",
		"Icon_Stat_SpeedBoost",
		"Icon_Stat_UnitCapacity",
		"Store_Icon_Time",
		"Icon_Stat_DamageArea",
		"Store_Icon_Time",
		"Icon_SummonedUnits",
	};

	/// <summary>
	/// Icon scale factors indexed by (int)selectedTile.type, with sixty entries. A type value past
	/// the end throws inside SetContent's try block, and the exception is only logged.
	/// </summary>
	public static float[] buildingImageScaleArray = new float[] {
		3,2.8f,3,3,3,3,3,3,3,3,
		3,3,3,2.7f,3,3,2.5f,2.5f,3,3,
		2.8f,3,3,3,2f,3,3,2.2f,2.5f,3,
		2.8f,3,3,3,3,3,3,3,3,3,
		2,2,2,2,2,2,2,2,2,2,
		2,2,2,2,2,2,2,2,2,2,
	};

	/// <summary>
	/// Vertical icon offsets, indexed the same way as buildingImageScaleArray. The town hall
	/// ignores this table and uses a fixed position.
	/// </summary>
	public static int[] yArray = new int[] {
		30,10,10,40,10,10,10,10,10,10, //Iron Cannon
		40,40,40,30,0,30,30,0,30,-10,
		25,10,10,10,10,10,10,10,10,10,
		10,10,10,10,10,10,10,10,10,10,
		2,2,2,2,2,2,2,2,2,2,
		2,2,2,2,2,2,2,2,2,2,
	};

	/// <summary>
	/// Looks up every fixed child widget by path. Transform.Find returns null for a missing path,
	/// and the following GetComponent call then throws, so these paths must match the popup prefab.
	/// Init must run after selectedTile is set.
	/// </summary>
	public override void Init()
	{
		Instance = this;
		thisTransform = transform;
		// Fixed placement of the popup relative to its parent.
		thisTransform.localPosition = new Vector3(0, -30, 0);
		// UIButtonMessage calls the method whose name is in functionName on the target object, so
		// the methods CloseAll and UpgradeBuilding must keep these exact names.
		btn = thisTransform.Find("BtnClose").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "CloseAll";

		titleLabel = thisTransform.Find("TitleBackground/Title").gameObject.GetComponent<StringProcessor>();
		topBuildingInfo = thisTransform.Find("CommonInfo/Bottom/Building/TopInfoLabel").gameObject.GetComponent<UILocalize>();
		bottomBuildingInfo = thisTransform.Find("CommonInfo/Bottom/Building/BottomInfoLabel").gameObject.GetComponent<UILocalize>();
		btnMoreInfo = thisTransform.Find("BtnMoreInfo").GetComponent<UIButtonMessage>();
		barGroup = thisTransform.Find("CommonInfo/BarGroup").gameObject.GetComponent<UITable>();
		upgradeInfo = thisTransform.Find("UpgradeInfo");
		upgradeBtn = upgradeInfo.Find("UpgradeBtn");
		priceLabel = upgradeBtn.Find("Label").gameObject.GetComponent<UILabel>();
		// The btn field is reused for the upgrade button here. The close button keeps the wiring
		// it was already given.
		btn = upgradeBtn.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "UpgradeBuilding";
		displayNameLabel = upgradeInfo.Find("DisplayNameLabel").gameObject.GetComponent<UILocalize>();
		timeUpgradeLabel = upgradeInfo.Find("UpgradeTime/TimeUpgradeLabel").gameObject.GetComponent<UILabel>();
		listItemGrid = thisTransform.Find("ListInfo/ListItem").GetComponent<UITable>();
		totalLabel = thisTransform.Find("ListInfo/TotalLabel").gameObject.GetComponent<StringProcessor>();
		unlocksInfo = upgradeInfo.Find("UnlocksInfo");
		unlocksLabel = unlocksInfo.Find("UnlocksLabel").gameObject.GetComponent<UILocalize>();
		unlockItem = unlocksInfo.Find("UnlockItem");
		buildingIcon = thisTransform.Find("CommonInfo/ItemIconWrapper/Icon");
		noteInfo = upgradeInfo.Find("NoteInfo");
		unlockBuildingCamera = thisTransform.Find("CommonInfo/TopCamera");
		unlocksBuilding = unlocksInfo.Find("UnlocksBuilding").GetComponent<UITable>();
		
		// Reads the tower's attack mode before SetContent, so that the first SetBars call builds
		// bars for the mode the tower is actually in.
		if (selectedTile.type == TileObject.Type.INFERNO_TOWER)
		{
			FireTower tempTile = selectedTile as FireTower;

			if (tempTile.attackState == FireTower.AttackState.SINGLE_MODE)
			{
				isSingleMode = true;
			}
			else
			{
				isSingleMode = false;
			}
		}

		titleLabel.gameObject.GetComponent<UILabel>().autoFontSize = false;

		// The troop grid stays hidden until HandleOpenPopupCallback runs after the open animation,
		// which reactivates and repositions it.
		NGUITools.SetActive(troopGrid.gameObject, false);
	}

	/// <summary>
	/// Parameterless target of the close-button message. It delegates to the popup manager and is
	/// separate from the CloseAll(bool) override below.
	/// </summary>
	public void CloseAll()
	{
		UIPopup.Instance.CloseAll();
	}

	/// <summary>
	/// Forces the icon to full opacity before the base callback runs, then shows the troop grid and
	/// lays it out.
	/// </summary>
	public override void HandleOpenPopupCallback()
	{
		SpriteManager.SetColor(buildingIcon.gameObject, new Color(1,1,1,1), true);
		base.HandleOpenPopupCallback();

		NGUITools.SetActive(troopGrid.gameObject, true);
		troopGrid.Reposition();
	}

	/// <summary>
	/// Refreshes the title with the tile's new level. It acts only while an INFO popup is showing,
	/// because the UPGRADE title uses the next level instead.
	/// </summary>
	public void UpdateAfterFinishBuilding()
	{
		if (selectedTile != null && popupType == PopupType.INFO)
		{
			UIVariables.AddVar("buildingName",
			                   Localization.instance.Get(selectedTile.type.ToString().ToUpper() + "_NAME"));
			UIVariables.AddVar("level", selectedTile.level.ToString());
			titleLabel.ProcessString("PopupInfo_InfoTitle");
		}
	}
	
	/// <summary>
	/// Main fill routine, called after selectedTile is set. It opens the popup, builds the icon,
	/// fills text for the chosen mode, then the defense table, then the bars. The inferno rows are
	/// moved after SetBars because the rows only exist once SetBars has spawned them.
	/// </summary>
	public void SetContent(PopupType type)
	{
		Open();
		// The upgrade button is wired again on every call, so a reused popup still routes clicks
		// to UpgradeBuilding.
		btn = upgradeBtn.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "UpgradeBuilding";

		NGUITools.SetActive(totalLabel.gameObject, false);
		
		// The max-level reference supplies the bar denominators. nextLevelBuildingRef supplies the
		// upgrade title, build time, price and increase bars, and UPGRADE mode dereferences it
		// without a null check.
		maxLevel = selectedTile.reference.maxLevel;
		maxBuildingRef = BuildingReference.Get(selectedTile.type, selectedTile.listType, maxLevel);
		nextLevelBuildingRef = selectedTile.GetNextLevel();
		popupType = type;

		// Removes the previous icon so that reopening does not stack two prefabs. Only the first
		// child is removed.
		if (buildingIcon.childCount > 0)
		{
			DestroyImmediate(buildingIcon.GetChild(0).gameObject);
		}

		// Any exception while building the icon is logged, and SetContent continues with the text
		// and bars, so a failed icon leaves the rest of the panel working.
		try
		{
			itemIcon = ObjectManager.GetItemIconPrefab(selectedTile.type);
			buildingIcon.localRotation = Quaternion.Euler(-90, 0, 0);
			// The town hall uses a fixed offset. Every other type reads its y offset from yArray,
			// keeping the current x position.
			Vector3 tempVec = selectedTile.type == TileObject.Type.TOWN_HALL ? new Vector3(buildingIcon.localPosition.x, -50, -20)
				: new Vector3(buildingIcon.localPosition.x, yArray[(int)selectedTile.type], 0);
			
			buildingIcon.localPosition = tempVec;

			// The prefab's BuildingPrefab component is initialised with the prefab's own name
			// before its level is set.
			buildingPrefab = itemIcon.GetComponent<BuildingPrefab>();
			buildingPrefab.Init(itemIcon.name);

			// INFO draws the current level and UPGRADE draws the next level's model. The builders
			// hut is always drawn at level 1.
			if (type == PopupType.INFO)
			{
				if (selectedTile.type == TileObject.Type.BUILDERS_HUT) {
					buildingPrefab.SetLevel(1, false);
				}else
					buildingPrefab.SetLevel(selectedTile.level, false);
			}
			else
			{
				if (selectedTile.type == TileObject.Type.BUILDERS_HUT) {
					buildingPrefab.SetLevel(1, false);

				} else
					buildingPrefab.SetLevel(nextLevelBuildingRef.level, false);
			}
			buildingPrefab.HideAllShadow();

			// Puts certain prefabs into a display state. Each `as` cast gives null if the prefab
			// is a different class, and the resulting exception is caught and logged below.
			switch(selectedTile.type)
			{
			case TileObject.Type.GOLD_STORAGE:
				(buildingPrefab as VaultPrefab).SetResource(5, true);
				break;
			case TileObject.Type.ELIXIR_STORAGE:
				(buildingPrefab as CoffeeStoragePrefab).SetResource(5, true);
				break;
			case TileObject.Type.DARK_ELIXIR_STORAGE:
				(buildingPrefab as EnergyDrinkStoragePrefab).SetResource(5, true);
				break;
			case TileObject.Type.GOLD_MINE:
				(buildingPrefab as MoneyPrinterPrefab).SetResource(5, true);
				break;
			case TileObject.Type.ELIXIR_COLLECTOR:
				(buildingPrefab as CoffeeMakerPrefab).SetResource(5, true);
				break;
			case TileObject.Type.DARK_ELIXIR_DRILL:
				(buildingPrefab as CanningMachinePrefab).SetResource(5, true);
				break;
			case TileObject.Type.HIDDEN_TESLA:
				(buildingPrefab as ElectricalTowerPrefab).ShowInInfoPanel();
				break;
			case TileObject.Type.SEEKING_AIR_MINE:
				(buildingPrefab as HomingMissilePrefab).ShowInInfoPanel();
				break;
			case TileObject.Type.AIR_BOMB:
				(buildingPrefab as SurfaceToAirPrefab).ShowInInfoPanel();
				break;
			case TileObject.Type.SPRING_TRAP:
				(buildingPrefab as HydraulicTrapPrefab).PlayVillageAnimation();
				break;
			}

			// The army camp sprite gets the alpha-overlay shader and a sorting order of -1.
			if (selectedTile.type == TileObject.Type.ARMY_CAMP) {
				Manager.materialManager.SetShader(buildingPrefab.buildingSprite, MaterialManager.ShaderType.ALPHA_OVERLAY);
				buildingPrefab.buildingSprite.GetComponent<tk2dSprite>().SortingOrder = -1;
			}
			
			// Rotating defenses are stopped on a fixed rotation frame. Every other prefab has all
			// of its animations stopped.
			if (selectedTile.type == TileObject.Type.X_BOW || selectedTile.type == TileObject.Type.MORTAR || 
				selectedTile.type == TileObject.Type.CANNON || selectedTile.type == TileObject.Type.AIR_DEFENSE)
			{
				(buildingPrefab as RotatingPrefab).StopRotate();
				(buildingPrefab as RotatingPrefab).SetRotationFrame(7);
			}
			else
			{
				buildingPrefab.StopAllAnimation();
			}
			
			// Shows the inferno tower animation that matches its current attack mode.
			if (selectedTile.type == TileObject.Type.INFERNO_TOWER)
			{
				FireTower tempTile = selectedTile as FireTower;
				
				if (tempTile.attackState == FireTower.AttackState.SINGLE_MODE)
				{
					buildingPrefab.buildingPrefabData.spriteAnimators[0].Play("Single");
					(buildingPrefab as RotatingPrefab).StopRotate();
				}
				else
				{
					buildingPrefab.buildingPrefabData.spriteAnimators[0].Play("Multiple");
					(buildingPrefab as RotatingPrefab).StopRotate();
				}
			}
			buildingPrefab.ResetZdepth();

			// The icon is parented under buildingIcon and then scaled by the per-type factor. For
			// example, a prefab with scale 1 and a factor of 2.8 ends up at 2.8 on every axis.
			NGUITools.AddChildNoInstantiate(buildingIcon.gameObject, itemIcon);
			itemIcon.transform.localScale = new Vector3(itemIcon.transform.localScale.x, itemIcon.transform.localScale.y, itemIcon.transform.localScale.z) * buildingImageScaleArray[(int)selectedTile.type];
			buildingPrefab.transform.localPosition = new Vector3(0, 10, 0);
			
			buildingPrefab.ShowUnit(false);
			
			// The whole prefab is moved to the IconPopup layer, presumably so the popup camera
			// draws it.
			Utils.SetLayerRecursively(buildingPrefab.gameObject, "IconPopup");

			// Starts the icon transparent and fades it to opaque over 0.4 seconds.
			SpriteManager.SetColor(buildingIcon.gameObject, new Color(1,1,1,0), true);
			SpriteManager.ColorTo(buildingIcon.gameObject, new Color(1,1,1,1), 0.4f);
		}
		catch(System.ArgumentNullException e)
		{
			UnityEngine.Debug.LogError("ArgumentNullException " + e.ToString());
		}
		catch(System.Exception e){
			UnityEngine.Debug.LogError("Second ArgumentNullException " + e.ToString());
		}

		// INFO hides the upgrade panel and shows a description. UPGRADE shows price, time, unlocks
		// and the town hall requirement note.
		switch(type)
		{
		case PopupType.INFO:
			NGUITools.SetActive(upgradeInfo.gameObject, false);
			isUpgrading = false;
			// The builders hut and spring trap titles show only the name; every other building
			// shows its name and level through the title template.
			if (selectedTile.type != TileObject.Type.BUILDERS_HUT
				&& selectedTile.type != TileObject.Type.SPRING_TRAP)
			{
				UIVariables.AddVar("buildingName", 
				                   Localization.instance.Get(selectedTile.type.ToString().ToUpper() + "_NAME"));
				UIVariables.AddVar("level", selectedTile.level.ToString());
				titleLabel.ProcessString("PopupInfo_InfoTitle");
			}
			else
			{
				titleLabel.ProcessString(selectedTile.type.ToString().ToUpper() + "_NAME");
			}

			// Buildings with a unit list put their description in the bottom label. The default
			// branch uses the top label, which the defense section below may move to the bottom
			// again.
			switch(selectedTile.type)
			{
			case TileObject.Type.SPELL_FACTORY:
				LoadReadySpell();
				SetInfoLabel(false);

				break;
			case TileObject.Type.ARMY_CAMP:
				LoadCampTroop();
				SetInfoLabel(false);

				break;
			case TileObject.Type.CLAN_CASTLE:
				LoadClanTroop();
				SetInfoLabel(false);

				break;
			default: 
				SetInfoLabel (true);

				break;
			}
			break;
		
		case PopupType.UPGRADE:
			NGUITools.SetActive(upgradeInfo.gameObject, true);
			// Resets any grey state left by an earlier call. The check below may grey the button
			// again.
			GrayScale.SetNormal(upgradeBtn.gameObject, true);
			isUpgrading = true;
			
			UIVariables.AddVar("level", nextLevelBuildingRef.level.ToString());
			titleLabel.ProcessString("PopupInfo_UpgradeTitle");
			displayNameLabel.SetText(selectedTile.type.ToString().ToUpper() + "_NAME");
			// A build time of zero shows the localized "TextNone" string instead of a formatted
			// duration.
			if (nextLevelBuildingRef.buildTime != 0) {
				timeUpgradeLabel.text = Utils.GetTime(nextLevelBuildingRef.buildTime,2);
			}else
			{
				timeUpgradeLabel.text = Localization.instance.Get("TextNone");
			}
			// Only the spell factory, both barracks and the town hall show the unlocks panel.
			// Every other type hides it.
			switch (selectedTile.type)
			{
			case TileObject.Type.SPELL_FACTORY:
				ShowUnlocksSpellInfo();
				break;
			case TileObject.Type.BARRACK:
				ShowUnlocksUnitInfo();
				break;
			case TileObject.Type.DARK_BARRACK:
				ShowUnlocksUnitInfo();
				break;
			case TileObject.Type.TOWN_HALL:
				ShowUnlocksBuildingInfo();
				break;
			default: 
				NGUITools.SetActive(unlocksInfo.gameObject, false);
				break;
			}
			UIShop.SetCurrencyIcon(nextLevelBuildingRef, upgradeBtn.gameObject);
			
			UIShop.SetPriceLabel(priceLabel, nextLevelBuildingRef, true);
			
			// When the next level needs a higher town hall than the player has, a note naming the
			// required level is shown and the upgrade button is greyed.
			if(nextLevelBuildingRef.townHallRequire > HUDUser.Instance.GetTownHallLevel())
			{
				NGUITools.SetActive(noteInfo.gameObject, true);
				UIVariables.AddVar("name", Localization.instance.Get("TOWN_HALL_NAME"));
				UIVariables.AddVar("requiredLevel", nextLevelBuildingRef.townHallRequire.ToString());
				noteInfo.Find("NoteLabel").gameObject.GetComponent<StringProcessor>().ProcessString("PopupInfo_UpgradeInfo_NoteLabel");
				// Language code 1 pivots the note to the right; every other code pivots it to the
				// left.
				if(Localization.GetLanguageCode() != 1)
					noteInfo.Find("NoteLabel").GetComponent<UILabel>().pivot = UIWidget.Pivot.Left;
				else
					noteInfo.Find("NoteLabel").GetComponent<UILabel>().pivot = UIWidget.Pivot.Right;
				GrayScale.SetGrayScale(upgradeBtn.gameObject, true);
			}
			else
			{
				NGUITools.SetActive(noteInfo.gameObject, false);
			}
			// The upgrade panel shows no description text.
			HideAllInfoText();
			break;
		}

		// Only buildings whose level reference is a DefensiveBuildingLevelReference show the
		// defense table. Walls are excluded from the table.
		if(selectedTile.reference as DefensiveBuildingLevelReference != null)
		{
			if(selectedTile.type != TileObject.Type.WALL)
			{
				DefensiveBuildingLevelReference tempRef = selectedTile.reference as DefensiveBuildingLevelReference;
				NGUITools.SetActive(defenseInfoTable.gameObject, true);
				defensiveBuildingRef = tempRef.defensiveRef;

				// For any language code other than 1, captions go into the *Label widgets and
				// values into the *Value widgets. Code 1 swaps the two columns.
				// OpenMoreInfoInferno and OpenMoreInfoXBow follow the same swap.
				if(Localization.GetLanguageCode() != 1)
				{
					triggerRadiusLabel.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label5");
					rangeLabel.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label1");
					damageTypeLabel.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label2");
					targetsLabel.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label3");
					favoriteTargetsLabel.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label4");
					damageRadiusLabel.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label6");
					
					triggerRadiusValue.text = defensiveBuildingRef.GetTriggerRadius();
					damageRadiusValue.text = defensiveBuildingRef.GetDamageRadius();
					
					// The X_BOW range and targets depend on its attack mode. Single mode uses
					// GetRange(true) and ground targets, and the other mode uses GetRange(false)
					// and the total-targets text.
					if (selectedTile.type == TileObject.Type.X_BOW)
					{
						XBow tempTile = selectedTile as XBow;
						if(tempTile.attackState == XBow.AttackState.SINGLE_MODE)
						{
							rangeValue.text = defensiveBuildingRef.GetRange(true);
							targetsValue.text = Localization.instance.Get("TargetType_GROUND");
						}
						else
						{
							rangeValue.text = defensiveBuildingRef.GetRange(false);
							targetsValue.text = Localization.instance.Get("TargetType_TOTAL");
						}
					}
					else
					{
						rangeValue.text = defensiveBuildingRef.GetRange(false);
						targetsValue.text =  defensiveBuildingRef.GetTargets();
					}

					// The inferno tower's damage type text comes from its attack mode instead of
					// the reference.
					if (selectedTile.type == TileObject.Type.INFERNO_TOWER)
					{
						FireTower tempTile = selectedTile as FireTower;
						if (tempTile.attackState == FireTower.AttackState.SINGLE_MODE)
						{
							damageTypeValue.text = Localization.instance.Get("DamageType_SINGLE");
						}
						else
						{
							damageTypeValue.text = Localization.instance.Get ("DamageType_MULTI");
						}
					}
					else
					{
						damageTypeValue.text = defensiveBuildingRef.GetDamageType();
					}

					favoriteTargetsValue.text = defensiveBuildingRef.GetFavoriteTargets();
				}
				else
				{
					triggerRadiusValue.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label5");
					rangeValue.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label1");
					damageTypeValue.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label2");
					targetsValue.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label3");
					favoriteTargetsValue.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label4");
					damageRadiusValue.text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label6");
					
					triggerRadiusLabel.text = defensiveBuildingRef.GetTriggerRadius();
					damageRadiusLabel.text = defensiveBuildingRef.GetDamageRadius();
					
					if (selectedTile.type == TileObject.Type.X_BOW)
					{
						XBow tempTile = selectedTile as XBow;
						if(tempTile.attackState == XBow.AttackState.SINGLE_MODE)
						{
							rangeLabel.text = defensiveBuildingRef.GetRange(true);
							targetsLabel.text = Localization.instance.Get("TargetType_GROUND");
						}
						else
						{
							rangeLabel.text = defensiveBuildingRef.GetRange(false);
							targetsLabel.text = Localization.instance.Get("TargetType_TOTAL");
						}
					}
					else
					{
						rangeLabel.text = defensiveBuildingRef.GetRange(false);
						targetsLabel.text =  defensiveBuildingRef.GetTargets();
					}
					
					if (selectedTile.type == TileObject.Type.INFERNO_TOWER)
					{
						FireTower tempTile = selectedTile as FireTower;
						if (tempTile.attackState == FireTower.AttackState.SINGLE_MODE)
						{
							damageTypeLabel.text = Localization.instance.Get("DamageType_SINGLE");
						}
						else
						{
							damageTypeLabel.text = Localization.instance.Get("DamageType_MULTI");
						}
					}
					else
					{
						damageTypeLabel.text = defensiveBuildingRef.GetDamageType();
					}
					
					favoriteTargetsLabel.text = defensiveBuildingRef.GetFavoriteTargets();
				}

				// The spring trap hides both the range and trigger radius rows. Bombs and mines
				// show only the trigger radius, and other defenses show only the range. The damage
				// radius row is hidden in every case.
				if(selectedTile.type == TileObject.Type.SPRING_TRAP)
				{
					range.gameObject.SetActive(false);
					triggerRadius.gameObject.SetActive(false);
				}
				else if(selectedTile.type == TileObject.Type.BOMB
						|| selectedTile.type == TileObject.Type.SEEKING_AIR_MINE
						|| selectedTile.type == TileObject.Type.GIANT_BOMB
						|| selectedTile.type == TileObject.Type.AIR_BOMB)
				{
					range.gameObject.SetActive(false);
					triggerRadius.gameObject.SetActive(true);
				}
				else
				{
					range.gameObject.SetActive(true);
					triggerRadius.gameObject.SetActive(false);
				}

				damageRadius.gameObject.SetActive(false);
	
				// Repositions the table after changing row visibility, so the hidden rows leave no
				// gaps.
				defenseInfoTable.Reposition();
			}
			else
			{
				NGUITools.SetActive(defenseInfoTable.gameObject, false);
			}

			// In INFO mode every defensive building's description moves to the bottom label,
			// replacing what the type switch above wrote. Walls take the isWall path instead,
			// which uses the top label.
			if (type == PopupType.INFO)
			{
				if(selectedTile.type != TileObject.Type.WALL)
				{
					SetInfoLabel(false);
				}
				else
				{
					SetInfoLabel(false, true);
				}
			}
		}
		else
		{
			NGUITools.SetActive(defenseInfoTable.gameObject, false);
		}

		// The inferno tower gets a more-info button that toggles its mode. The current mode is
		// passed to the tower's SetInfoBar before SetBars reads the tile's bar list.
		if (selectedTile.type == TileObject.Type.INFERNO_TOWER)
		{
			NGUITools.SetActive(btnMoreInfo.gameObject, true);
			btnMoreInfo.target = gameObject;
			btnMoreInfo.functionName = "OpenMoreInfoInferno";
			FireTower tempFireTower = selectedTile as FireTower;
			tempFireTower.SetInfoBar(isSingleMode);
		}

		if (selectedTile.type == TileObject.Type.X_BOW)
		{
			NGUITools.SetActive(btnMoreInfo.gameObject, true);
			btnMoreInfo.target = gameObject;
			btnMoreInfo.functionName = "OpenMoreInfoXBow";
		}

		// Spawns and fills one row per entry in selectedTile.infoBarTypes.
		SetBars();

		// In multi mode the first four rows are placed 60 units apart, at y -5, -65, -125 and
		// -185. Each row takes the x and z of the first row. The lookups expect SetBars' row names
		// to start with 00 to 03, and a missing row makes Find return null.
		if (selectedTile.type == TileObject.Type.INFERNO_TOWER)
		{
			FireTower tempFireTower = selectedTile as FireTower;
			if(!isSingleMode)
			{
				barRowDamagePerSecond = barGroup.transform.Find("00_InfoBarRow").gameObject.GetComponent<Transform>();
				barRowNumberTarget = barGroup.transform.Find("01_InfoBarRow").gameObject.GetComponent<Transform>();
				barRowLoadingCost = barGroup.transform.Find("02_InfoBarRow").gameObject.GetComponent<Transform>();
				barRowHitPoint = barGroup.transform.Find("03_InfoBarRow").gameObject.GetComponent<Transform>();
				
				barRowDamagePerSecond.transform.localPosition = new Vector3(barRowDamagePerSecond.transform.localPosition.x,-5,barRowDamagePerSecond.transform.localPosition.z);
				barRowNumberTarget.transform.localPosition = new Vector3(barRowDamagePerSecond.transform.localPosition.x,-65,barRowDamagePerSecond.transform.localPosition.z);
				barRowLoadingCost.transform.localPosition = new Vector3(barRowDamagePerSecond.transform.localPosition.x,-125,barRowDamagePerSecond.transform.localPosition.z);
				barRowHitPoint.transform.localPosition = new Vector3(barRowDamagePerSecond.transform.localPosition.x,-185,barRowDamagePerSecond.transform.localPosition.z);
			}
		}

		// Marks the tile while an INFO popup shows it. ClosePopup and CloseAll(bool) clear the
		// flag.
		if(type == PopupType.INFO)
		{
			selectedTile.isPopupInfoOpen = true;
		}
		// Lets the running chapter sequence react to this popup. DontRequireReceiver avoids an
		// error when no method handles the message.
		if(ChapterManager.IsRunning){
			ChapterManager.Instance.SendMessage("OnShowUIPopupInfor",unlockBuildingCamera.gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Toggles the inferno tower between single and multi mode in the popup. It flips the
	/// damage-type text, flips isSingleMode, informs the tower, rebuilds the bars and plays the
	/// matching animation. The text is flipped by comparing it with the localized strings, so it
	/// has to start in the state SetContent wrote.
	/// </summary>
	void OpenMoreInfoInferno()
	{
		// Old rows are removed first; otherwise SetBars would add a second set of rows.
		barGroup.ClearChildren();

		FireTower tempTile = selectedTile as FireTower;
		if(Localization.GetLanguageCode() != 1)
		{
			if(damageTypeValue.text == Localization.instance.Get("DamageType_SINGLE"))
			{
				damageTypeValue.text = Localization.instance.Get("DamageType_MULTI");
			}
			else damageTypeValue.text = Localization.instance.Get("DamageType_SINGLE");
		}
		else
		{
			if(damageTypeLabel.text == Localization.instance.Get("DamageType_SINGLE"))
			{
				damageTypeLabel.text = Localization.instance.Get("DamageType_MULTI");
			}
			else damageTypeLabel.text = Localization.instance.Get("DamageType_SINGLE");
		}

		if (isSingleMode)
		{
			isSingleMode = false;
			tempTile.SetInfoBar(isSingleMode);
		}
		else
		{
			isSingleMode = true;
			tempTile.SetInfoBar(isSingleMode);
		}
		
		SetBars();

		// Both widgets are tested because, depending on the language code, either one holds the
		// damage type value.
		if(damageTypeValue.text == Localization.instance.Get("DamageType_MULTI") 
		   || damageTypeLabel.text == Localization.instance.Get("DamageType_MULTI"))
		{
			barRowDamagePerSecond = barGroup.transform.Find("00_InfoBarRow").gameObject.GetComponent<Transform>();
			barRowNumberTarget = barGroup.transform.Find("01_InfoBarRow").gameObject.GetComponent<Transform>();
			barRowLoadingCost = barGroup.transform.Find("02_InfoBarRow").gameObject.GetComponent<Transform>();
			barRowHitPoint = barGroup.transform.Find("03_InfoBarRow").gameObject.GetComponent<Transform>();

			barRowDamagePerSecond.transform.localPosition = new Vector3(barRowDamagePerSecond.transform.localPosition.x,-5,barRowDamagePerSecond.transform.localPosition.z);
			barRowNumberTarget.transform.localPosition = new Vector3(barRowDamagePerSecond.transform.localPosition.x,-65,barRowDamagePerSecond.transform.localPosition.z);
			barRowLoadingCost.transform.localPosition = new Vector3(barRowDamagePerSecond.transform.localPosition.x,-125,barRowDamagePerSecond.transform.localPosition.z);
			barRowHitPoint.transform.localPosition = new Vector3(barRowDamagePerSecond.transform.localPosition.x,-185,barRowDamagePerSecond.transform.localPosition.z);
		}
		
		if(damageTypeValue.text == Localization.instance.Get("DamageType_MULTI")
		   || damageTypeLabel.text == Localization.instance.Get("DamageType_MULTI"))
		{
			buildingPrefab.buildingPrefabData.spriteAnimators[0].Play("Multiple");
		}
		else
		{
			buildingPrefab.buildingPrefabData.spriteAnimators[0].Play("Single");
		}
	}
	
	/// <summary>
	/// Toggles the X_BOW display between its two ranges and target texts. The current text is
	/// compared with freshly computed values, and if neither matches it falls to the
	/// GetRange(false) and total-targets branches. Tile state and bars are not changed.
	/// </summary>
	void OpenMoreInfoXBow()
	{
		if(Localization.GetLanguageCode() != 1)
		{
			if(rangeValue.text == defensiveBuildingRef.GetRange(false))		rangeValue.text = defensiveBuildingRef.GetRange(true);
			else rangeValue.text = defensiveBuildingRef.GetRange(false);
			if(targetsValue.text == Localization.instance.Get("TargetType_TOTAL"))
			{
				targetsValue.text = Localization.instance.Get("TargetType_GROUND");
			}
			else targetsValue.text = Localization.instance.Get("TargetType_TOTAL");
		}
		else
		{
			if(rangeLabel.text == defensiveBuildingRef.GetRange(false))		rangeLabel.text = defensiveBuildingRef.GetRange(true);
			else rangeLabel.text = defensiveBuildingRef.GetRange(false);
			if(targetsLabel.text == Localization.instance.Get("TargetType_TOTAL"))
			{
				targetsLabel.text = Localization.instance.Get("TargetType_GROUND");
			}
			else targetsLabel.text = Localization.instance.Get("TargetType_TOTAL");
		}
	}

	/// <summary>
	/// Redraws the HIT_POINT row with a live value from the caller against the reference's full hit
	/// points. With English, 350 and 500 give first 350, connector and second 500; other languages
	/// put 500 first. It needs hpLabel and hpSlider, which are set when a HIT_POINT bar is built.
	/// </summary>
	public void UpdateHealthProgress(float sliderValue)
	{
		if(Localization.instance.currentLanguage.ToUpper() == "ENGLISH")
		{
			currentValue = selectedTile.reference.hitPoints;
			maxValue = selectedTile.reference.hitPoints;
			
			UIVariables.AddVar("firstValue",((int)sliderValue).ToString());
			UIVariables.AddVar("secondValue",selectedTile.reference.hitPoints.ToString());
			UIVariables.AddVar("connectCharacter", GetConnectCharacter());
		}
		else
		{
			UIVariables.AddVar("firstValue",selectedTile.reference.hitPoints.ToString());
			UIVariables.AddVar("connectCharacter", GetConnectCharacter());
			UIVariables.AddVar("secondValue",((int)sliderValue).ToString());
		}
		hpLabel.ProcessString("InfoBarRow_HIT_POINT");
		// The slider fraction comes from Utils.GetBarWidth; for the example above that is
		// GetBarWidth(350, 500).
		hpSlider.value = Utils.GetBarWidth((int)sliderValue, selectedTile.reference.hitPoints);
	}

	/// <summary>
	/// Target of the upgrade-button message; it hands the request to the tile with the argument
	/// false.
	/// </summary>
	public void UpgradeBuilding()
	{
		selectedTile.UpgradeBuilding(false);
	}

	/// <summary>
	/// Writes the type's _DESCRIPTION key into one of the two labels and clears the other. isWall
	/// forces the top label. With the bottom label, X_BOW in the "Arab" language gets font size 40,
	/// and every other case gets 50.
	/// </summary>
	private void SetInfoLabel(bool isTopLabel, bool isWall = false)
	{
		if (isWall)
		{
			topBuildingInfo.SetText(selectedTile.type.ToString().ToUpper()+"_DESCRIPTION");
			bottomBuildingInfo.SetText(string.Empty);
			return;
		}
		
		if (isTopLabel) 
		{
			topBuildingInfo.SetText(selectedTile.type.ToString().ToUpper()+"_DESCRIPTION");
			bottomBuildingInfo.SetText(string.Empty);
		}
		else
		{
			topBuildingInfo.SetText(string.Empty);
			bottomBuildingInfo.SetText(selectedTile.type.ToString().ToUpper()+"_DESCRIPTION");
			if(selectedTile.type == TileObject.Type.X_BOW && Localization.instance.currentLanguage == "Arab")
			{
				bottomBuildingInfo.gameObject.GetComponent<UILabel>().fontSize = 40;
			}
			else bottomBuildingInfo.gameObject.GetComponent<UILabel>().fontSize = 50;
		}		
	}

	private void HideAllInfoText()
	{
		topBuildingInfo.SetText(string.Empty);
		bottomBuildingInfo.SetText(string.Empty);
	}
	
	/// <summary>
	/// Hero altars get no bars. Each bar type spawns a pooled "InfoBarRow", names it so that
	/// UITable sorts it by index, parents it under barGroup and fills it for the current mode.
	/// </summary>
	private void SetBars()
	{
		if((selectedTile as BarbarianKingAltar) != null || (selectedTile as ArcherQueenAltar) != null)
		{
			return;
		}

		int index = 0;
		foreach(BarType type in selectedTile.infoBarTypes)
		{
			infoBarRow = MyPoolManager.Spawn("InfoBarRow").transform;
			// Utils.GetSortCharacters(index) prefixes the name so that the table keeps rows in
			// list order. The inferno code looks rows up by these names.
			infoBarRow.gameObject.name = Utils.GetSortCharacters(index) + "_InfoBarRow";
			NGUITools.AddChildNoInstantiate(barGroup.gameObject, infoBarRow.gameObject);
			
			if(isUpgrading)
			{
				SetUpgradeBar(type, infoBarRow);
			}
			else
			{					
				SetInfoBar(type, infoBarRow);
			}
			index++;
		}
		// Activates the popup and lays out all new rows once the loop has finished.
		thisTransform.gameObject.SetActive(true);
		barGroup.Reposition();
	}
	
	/// <summary>
	/// Fills one INFO-mode row. The additive bar is hidden and the main bar shows current over max.
	/// The label variables are cleared first, so values from the previous row cannot leak into this
	/// label.
	/// </summary>
	private void SetInfoBar(BarType type, Transform infoBarRow)
	{
		backgroundBar = infoBarRow.Find("Background");
		progressBarAdd = infoBarRow.Find("ProgressBarAdd").GetComponent<UISlider>();
		NGUITools.SetActive(progressBarAdd.gameObject, false);
		progressBar = infoBarRow.Find("ProgressBar").GetComponent<UISlider>();
		icon = infoBarRow.Find("Icon").GetComponent<UISprite>();
		barLabel = infoBarRow.Find("Label").gameObject.GetComponent<StringProcessor>();
	
		icon.spriteName = iconArray[(int)type];
		maxLevel = selectedTile.reference.maxLevel;

		FireTower fireTower = selectedTile as FireTower;
		
		UIVariables.AddVar("firstValue",string.Empty);
		UIVariables.AddVar("secondValue",string.Empty);
		UIVariables.AddVar("connectCharacter",string.Empty);
		// True shows two values joined by a connector; false shows only the current value, as
		// firstValue in English and secondValue otherwise.
		bool isReverse = true;

		switch(type)
		{
			// In single mode the inferno tower uses damagePerSecond and keeps isReverse true, so
			// the block below can replace the second value with damage2nd. Multi mode uses
			// damageMultiTargets and a single value.
			case BarType.DAMAGE_PER_SEC:
				if (selectedTile.type == TileObject.Type.INFERNO_TOWER)
				{
					if (isSingleMode)
					{
						currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).damagePerSecond;
						maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).damagePerSecond;
						isReverse = true;
					}
					else
					{
						currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).damageMultiTargets;
						maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).damageMultiTargets;
						isReverse = false;
					}
				}
				else
				{
					currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).damagePerSecond;
					maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).damagePerSecond;
					isReverse = false;
				}
				break;
			case BarType.NUMBER_TARGET:
				currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).numbMultiTarget;
				maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).numbMultiTarget;
				isReverse = false;
				break;
			// The bar and label are handed to the tile's SetPopupInfo; ClosePopup later hands it
			// nulls. Current fill comes from the BaseResourceBuilding's currentCapacity and the
			// maximum from its reference capacity, so both values are shown.
			case BarType.DARK_WATER_CAP:
			case BarType.GOLD_CAP:
			case BarType.WATER_CAP:
				selectedTile.SetPopupInfo(progressBar, barLabel, "InfoBarRow_" + type.ToString().ToUpper());
				currentValue = (selectedTile as BaseResourceBuilding).currentCapacity;
				maxValue = (selectedTile as BaseResourceBuilding).reference.capacity;
				isReverse = true;
				break;
			case BarType.DARK_WARTER_PROD_RATE:
			case BarType.GOLD_PROD_RATE:
			case BarType.WATER_PROD_RATE:	
				// Replaces the shared maxBuildingRef with the RESOURCES-list reference at
				// maxLevel. Rows built after this one read that replacement.
				maxBuildingRef = BuildingReference.Get(selectedTile.type, BuildingReference.ListType.RESOURCES, maxLevel);
				currentValue = selectedTile.reference.productionRate;
				maxValue = maxBuildingRef.productionRate;
				break;
			// Current and max are both the full hit points, so the bar starts full. The row is
			// captured for UpdateHealthProgress.
			case BarType.HIT_POINT:
				currentValue = selectedTile.reference.hitPoints;
				maxValue = selectedTile.reference.hitPoints;
				hpLabel = barLabel;
				hpSlider = progressBar;
				break;
			// Captured for UpdateCampTroop. The values come from the current screen's occupied and
			// total army camp space.
			case BarType.TROOP_CAP:
				troopCapProgress = progressBar;
				troopCapLabel = barLabel;
				troopStringInput = "InfoBarRow_" + type.ToString().ToUpper();
				
				selectedTile.SetPopupInfo(progressBar, barLabel, "InfoBarRow_" + type.ToString().ToUpper());
				currentValue = Director.Instance.CurrentScreen.OcuppiedArmyCampSpace();
				maxValue = Director.Instance.CurrentScreen.TotalArmyCampSpace();
				break;
			case BarType.CLAN_TROOP_CAP:
				currentValue = ClanCastle.occupiedCapacity;
				maxValue = selectedTile.reference.capacity;
				break;
			// The maximum is the factory level. For example, a level 3 factory with one spell
			// ready and one in creation gives 2 out of 3.
			case BarType.SPELL_CAP:
				SpellFactory tempSpellFactory = selectedTile as SpellFactory;
				currentValue = tempSpellFactory.CountReadySpell() + tempSpellFactory.CountCreatingSpell();
				maxValue = tempSpellFactory.level;
				break;
			case BarType.GOLD_STORAGE_CAPACITY:
				currentValue = selectedTile.currentCapacity;
				// For a town hall the stored gold comes from the TownHall field instead of
				// currentCapacity.
				if(selectedTile.type == TileObject.Type.TOWN_HALL)
				{
					currentValue = (selectedTile as TownHall).currentGoldCap;
				}
				maxValue = selectedTile.reference.capacity;
				break;
			case BarType.WATER_STORAGE_CAPACITY:
				currentValue = selectedTile.currentCapacity;
				if(selectedTile.type == TileObject.Type.TOWN_HALL)
				{
					currentValue = (selectedTile as TownHall).currentWaterCap;
				}
				maxValue = selectedTile.reference.capacity;
				break;
			case BarType.DARK_WATER_STORAGE_CAPACITY:
				currentValue = selectedTile.currentCapacity;
				maxValue = selectedTile.reference.capacity;
				break;
			case BarType.TRAINING_CAPACITY:
				currentValue = (selectedTile as BaseBarrack).crtCapacity;
				maxValue = selectedTile.reference.maxUnitQueue;
				break;
			// The inferno tower's loading-cost icon is changed by row name, not through the icon
			// field. It is row 01 in single mode and row 02 in multi mode.
			case BarType.LOADING_COST:
				if (selectedTile.type == TileObject.Type.INFERNO_TOWER)
				{
					if (isSingleMode)
						barGroup.transform.Find("01_InfoBarRow/Icon").GetComponent<UISprite>().spriteName = "Icon_Stat_DrinkCapacity";
					else
						barGroup.transform.Find("02_InfoBarRow/Icon").GetComponent<UISprite>().spriteName = "Icon_Stat_DrinkCapacity";
				}
				currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).costToLoad;
				maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).costToLoad;
				isReverse = false; 
				break;	
			case BarType.DAMAGE:
				currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).damagePerSecond;
				maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).damagePerSecond;
				isReverse = false; 
				break;
			case BarType.DAMAGE_AREA:
				if(selectedTile.type == TileObject.Type.GIANT_BOMB)
				{
					currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).damageRadius;
					maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).damageRadius;
					isReverse = false; 
				}else {
					currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).defensiveRef.damageRadius;
					maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).defensiveRef.damageRadius;
					isReverse = false; 
				}
				break;
			case BarType.REARM_COST:
				currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).costToLoad; 
				maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).costToLoad;
				isReverse = false; 
				break;
		}


		// English puts the current value first and the max second. Other languages put the max
		// first, then the connector, then the current value. When isReverse is false only the
		// current value is set.
		if(Localization.instance.currentLanguage.ToUpper() == "ENGLISH")
		{
			UIVariables.AddVar("firstValue", currentValue.ToString());
			if(isReverse)
			{
				UIVariables.AddVar("secondValue", maxValue.ToString());
				UIVariables.AddVar("connectCharacter", GetConnectCharacter());
			}
		}
		else
		{
			if(isReverse)
			{
				UIVariables.AddVar("firstValue", maxValue.ToString());
				UIVariables.AddVar("connectCharacter", GetConnectCharacter());
			}
			UIVariables.AddVar("secondValue", currentValue.ToString());
		}
		// For single-mode inferno damage, secondValue becomes the reference's damage2nd and the
		// connector becomes a dash instead of a slash.
		if (selectedTile.type == TileObject.Type.INFERNO_TOWER && isSingleMode && isReverse == true && type == BarType.DAMAGE_PER_SEC)
		{
			UIVariables.AddVar("secondValue", (selectedTile.reference as DefensiveBuildingLevelReference).damage2nd.ToString());
			UIVariables.AddVar("connectCharacter", GetConnectCharacter(false));
		}
		// The inferno tower's loading cost uses a dedicated label key; every other row uses its
		// BarType key.
		if (selectedTile.type == TileObject.Type.INFERNO_TOWER && type == BarType.LOADING_COST)
		{
			barLabel.ProcessString("InfoBarRow_LOADING_COST_OIL");
		}
		else
		{
			barLabel.ProcessString("InfoBarRow_" + type.ToString().ToUpper());
		}
		// The fill fraction is Utils.GetBarWidth(current, max).
		barWidth = Utils.GetBarWidth(currentValue, maxValue);
		progressBar.value = barWidth;
		barGroup.Reposition();
	}
	
	/// <summary>
	/// Fills one UPGRADE-mode row. The main bar shows the current level and the additive bar the
	/// next level, both relative to the max level. The label shows current "+" increase. For
	/// example, 400 now, 450 next and 600 max give "400+50" and bars of 400/600 and 450/600.
	/// </summary>
	private void SetUpgradeBar(BarType type, Transform infoBarRow)
	{
		backgroundBar = infoBarRow.Find("Background");
		progressBarAdd = infoBarRow.Find("ProgressBarAdd").GetComponent<UISlider>();
		NGUITools.SetActive(progressBarAdd.gameObject, true);
		progressBar = infoBarRow.Find("ProgressBar").GetComponent<UISlider>();
		icon = infoBarRow.Find("Icon").GetComponent<UISprite>();
		barLabel = infoBarRow.Find("Label").gameObject.GetComponent<StringProcessor>();
		
		icon.spriteName = iconArray[(int)type];

		FireTower fireTower = selectedTile as FireTower;
		bool isDamageAreaType = false;
		switch(type)
		{
			case BarType.DAMAGE_PER_SEC:
				if (selectedTile.type == TileObject.Type.INFERNO_TOWER)
				{
					if (isSingleMode)
					{
						maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).damage2nd;
						currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).damage2nd;
						nextValue = (nextLevelBuildingRef as DefensiveBuildingLevelReference).damage2nd;
					}
					else
					{
						maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).damageMultiTargets;
						currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).damageMultiTargets;
						nextValue = (nextLevelBuildingRef as DefensiveBuildingLevelReference).damageMultiTargets;
					}
				}
				else
				{
					maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).damagePerSecond;
					currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).damagePerSecond;
					nextValue = (nextLevelBuildingRef as DefensiveBuildingLevelReference).damagePerSecond;
				}
				break;
			case BarType.NUMBER_TARGET:
				maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).numbMultiTarget;
				currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).numbMultiTarget;
				nextValue = (nextLevelBuildingRef as DefensiveBuildingLevelReference).numbMultiTarget;
				break;
			case BarType.DARK_WATER_CAP:
			case BarType.GOLD_CAP:
			case BarType.WATER_CAP:
				maxValue = maxBuildingRef.capacity;
				currentValue = selectedTile.reference.capacity;
				nextValue = nextLevelBuildingRef.capacity;
				break;
			case BarType.DARK_WARTER_PROD_RATE:
			case BarType.GOLD_PROD_RATE:
			case BarType.WATER_PROD_RATE:	
				maxValue = maxBuildingRef.productionRate;
				currentValue = selectedTile.reference.productionRate;
				nextValue = nextLevelBuildingRef.productionRate;
				// Adds the per-hour suffix for production-rate labels.
				UIVariables.AddVar("textPerHour", Localization.instance.Get("TextPerHour"));
				break;
			case BarType.HIT_POINT:
				maxValue = maxBuildingRef.hitPoints;
				currentValue = selectedTile.reference.hitPoints;
				nextValue = nextLevelBuildingRef.hitPoints;
				hpLabel = barLabel;
				hpSlider = progressBar;
				break;
			case BarType.TROOP_CAP:
				maxValue = maxBuildingRef.capacity;
				currentValue = selectedTile.reference.capacity;
				nextValue = nextLevelBuildingRef.capacity;
				break;
			case BarType.CLAN_TROOP_CAP:
				maxValue = maxBuildingRef.capacity;
				currentValue = selectedTile.reference.capacity;
				nextValue = nextLevelBuildingRef.capacity;
				break;
			// The spell factory's spell capacity bar uses levels: level 2 of 5 gives current 2,
			// next 3 and max 5.
			case BarType.SPELL_CAP:
				maxValue = maxLevel;
				currentValue = (selectedTile.level);
				nextValue = currentValue + 1;
				break;
			case BarType.DARK_WATER_STORAGE_CAPACITY:
			case BarType.GOLD_STORAGE_CAPACITY:
			case BarType.WATER_STORAGE_CAPACITY:
				maxValue = maxBuildingRef.capacity;
				currentValue = selectedTile.reference.capacity;
				nextValue = nextLevelBuildingRef.capacity;
				// For a town hall, the storage label shows only the current capacity while both
				// bars still show the next level. It returns early and skips the "+" formatting
				// below.
				if(selectedTile.type == TileObject.Type.TOWN_HALL)
				{
					UIVariables.AddVar("firstValue", currentValue.ToString());
					UIVariables.AddVar("secondValue", string.Empty);
					UIVariables.AddVar("connectCharacter", string.Empty);
					barLabel.ProcessString("InfoBarRow_" + type.ToString().ToUpper());
					progressBar.value = Utils.GetBarWidth(currentValue, maxValue);
					progressBarAdd.value = Utils.GetBarWidth(nextValue, maxValue);
					barGroup.Reposition();
					return;
				}
				break;
			case BarType.TRAINING_CAPACITY:
				maxValue = maxBuildingRef.maxUnitQueue;
				currentValue = selectedTile.reference.maxUnitQueue;
				nextValue = nextLevelBuildingRef.maxUnitQueue;
				break;
			case BarType.LOADING_COST:
				if (selectedTile.type == TileObject.Type.INFERNO_TOWER)
				{
					if (isSingleMode)
						barGroup.transform.Find("01_InfoBarRow/Icon").GetComponent<UISprite>().spriteName = "Icon_Stat_DrinkCapacity";
					else
						barGroup.transform.Find("02_InfoBarRow/Icon").GetComponent<UISprite>().spriteName = "Icon_Stat_DrinkCapacity";
				}
				maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).costToLoad;
				currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).costToLoad;
				nextValue = (nextLevelBuildingRef as DefensiveBuildingLevelReference).costToLoad;
				break;	
			case BarType.DAMAGE:
				maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).damagePerSecond;
				currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).damagePerSecond;
				nextValue = (nextLevelBuildingRef as DefensiveBuildingLevelReference).damagePerSecond;
				break;
			case BarType.DAMAGE_AREA:
				if(selectedTile.type == TileObject.Type.GIANT_BOMB)
				{
					maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).damageRadius;
					currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).damageRadius;
					nextValue = (nextLevelBuildingRef as DefensiveBuildingLevelReference).damageRadius;
					isDamageAreaType = true;
				}else{
					maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).defensiveRef.damageRadius;
					currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).defensiveRef.damageRadius;
					nextValue = (nextLevelBuildingRef as DefensiveBuildingLevelReference).defensiveRef.damageRadius;
				}
				break;
			case BarType.REARM_COST:
				maxValue = (maxBuildingRef as DefensiveBuildingLevelReference).costToLoad;
				currentValue = (selectedTile.reference as DefensiveBuildingLevelReference).costToLoad;
				nextValue = (nextLevelBuildingRef as DefensiveBuildingLevelReference).costToLoad;
				break;

		}

		// Values are rounded except for the giant bomb's damage radius, which keeps its fraction.
		// For example, 2.5 to 3 gives "2.5+0.5". Language code 1 puts the increase first.
		if(Localization.GetLanguageCode() != 1)
		{
			if(isDamageAreaType)
			{
				UIVariables.AddVar("firstValue", currentValue.ToString());
				UIVariables.AddVar("secondValue", (nextValue - currentValue).ToString());
			}
			else
			{
				UIVariables.AddVar("firstValue", System.Math.Round(currentValue).ToString());
				UIVariables.AddVar("secondValue", System.Math.Round(nextValue - currentValue).ToString());
			}
			UIVariables.AddVar("connectCharacter", "+");
			
			// When the next level brings no increase, the "+0" part is dropped and only the
			// current value shows.
			if(nextValue - currentValue == 0)
			{
				UIVariables.AddVar("secondValue", string.Empty);
				UIVariables.AddVar("connectCharacter", string.Empty);
			}
		}
		else
		{
			if(isDamageAreaType)
			{
				UIVariables.AddVar("firstValue", (nextValue - currentValue).ToString());
				UIVariables.AddVar("secondValue", currentValue.ToString());
			}
			else
			{
				UIVariables.AddVar("firstValue", System.Math.Round(nextValue - currentValue).ToString());
				UIVariables.AddVar("secondValue", System.Math.Round(currentValue).ToString());
			}
			UIVariables.AddVar("connectCharacter", "+");

			// Same as above for the reversed order: the increase slot and connector are blanked.
			if(nextValue - currentValue == 0)
			{
				UIVariables.AddVar("firstValue", string.Empty); 
				UIVariables.AddVar("connectCharacter", string.Empty);
			}
		}

		if (selectedTile.type == TileObject.Type.INFERNO_TOWER && type == BarType.LOADING_COST)
		{
			barLabel.ProcessString("InfoBarRow_LOADING_COST_OIL");
		}
		else
		{
			barLabel.ProcessString("InfoBarRow_" + type.ToString().ToUpper());
		}

		// Both bars use the same max, so the gap between them is the upgrade's gain.
		progressBar.value = Utils.GetBarWidth(currentValue, maxValue);
		progressBarAdd.value = Utils.GetBarWidth(nextValue, maxValue);

		barGroup.Reposition();
	}

	// This function is put here as it is not part of the TileObject
	public static List<BarType> GetUnitBarTypes(int unitType, bool isSkillInfoPopup = false)
	{
		// Fills the shared list with a unit's bars. Heroes get their skill bars when
		// isSkillInfoPopup is true and their combat bars otherwise. WITCH also gets a
		// summoned-units bar.
		barTypes.Clear();
		
		switch((SoldierReference.UnitType)unitType)
		{
			case SoldierReference.UnitType.HEALER:
				barTypes.Add(BarType.HEAL);
				barTypes.Add(BarType.HIT_POINT);
				barTypes.Add(BarType.COST_WATER);
				break;
			case SoldierReference.UnitType.BARBARIAN_KING: case SoldierReference.UnitType.ARCHER_QUEEN:
				if (isSkillInfoPopup) {
					barTypes.Add(BarType.DAMAGE_INCREASE);
					barTypes.Add(BarType.HEALTH_RECOVERY);
					// A unitType of 14 gets SPEED_INCREASE; any other value reaching this case
					// gets ABILITY_TIME.
					if (unitType == 14) {
						barTypes.Add(BarType.SPEED_INCREASE);
					}
					else {
						barTypes.Add(BarType.ABILITY_TIME);
					}
					barTypes.Add(BarType.SUMMON_UNIT);
				}
				else {
					barTypes.Add(BarType.DAMAGE_PER_SEC);
					barTypes.Add(BarType.HIT_POINT);
					barTypes.Add(BarType.REGEN_TIME);
					barTypes.Add(BarType.ABILITY_LEVEL);
				}
				break;
			case SoldierReference.UnitType.MINION: case SoldierReference.UnitType.VALKYRIE: 
			case SoldierReference.UnitType.HOG_RIDER: case SoldierReference.UnitType.GOLEM: case SoldierReference.UnitType.WITCH:
				barTypes.Add(BarType.DAMAGE_PER_SEC);
				barTypes.Add(BarType.HIT_POINT);
				barTypes.Add(BarType.COST_DARK_WATER);
				if (unitType == (int)SoldierReference.UnitType.WITCH) {
					barTypes.Add(BarType.MAX_SUMMONED_UNITS);
				}
				break;
			// These two unit types get damage and hit-point bars with no cost bar.
			case SoldierReference.UnitType.GOLEMITE:
			case SoldierReference.UnitType.SCORPION:
				barTypes.Add(BarType.DAMAGE_PER_SEC);
				barTypes.Add(BarType.HIT_POINT);
				break;
			// Every other unit type gets damage, hit points and a water cost.
			default:
				barTypes.Add(BarType.DAMAGE_PER_SEC);
				barTypes.Add(BarType.HIT_POINT);
				barTypes.Add(BarType.COST_WATER);
				break;
		}
		
		return barTypes;
	}

	public static List<BarType> GetSpellBarTypes(int spellType)
	{
		// There is no default case, so any spell type not listed returns an empty list.
		barTypes.Clear();
		switch((SpellReference.Type)spellType)
		{
			case SpellReference.Type.LIGHTNING:
				barTypes.Add(BarType.TOTAL_DAMAGE);
				barTypes.Add(BarType.COST_WATER);
				break;
			case SpellReference.Type.HEALING:
				barTypes.Add(BarType.TOTAL_HEAL);
				barTypes.Add(BarType.COST_WATER);
				break;
			case SpellReference.Type.RAGE:
				barTypes.Add(BarType.DAMAGE_BOOST);
				barTypes.Add(BarType.SPEED_BOOST);
				barTypes.Add(BarType.COST_WATER);
				break;
			case SpellReference.Type.JUMP:
				barTypes.Add(BarType.REGEN_TIME_spell);
				barTypes.Add(BarType.COST_WATER);
				break;
			case SpellReference.Type.FREEZE:
				barTypes.Add(BarType.SPELL_DURATION);
				barTypes.Add(BarType.COST_WATER);
				break;
		}
		
		return barTypes;
	}

	/// <summary>
	/// Lists ready spells in the troop grid and shows the ready count over the factory level. The
	/// clearing loop always destroys child 0; DestroyImmediate detaches it at once, so the count
	/// drops each pass. Ids 16 to 20 are read as spell ids.
	/// </summary>
	public void LoadReadySpell()
	{
		while (troopGrid.transform.childCount > 0)
		{	
			DestroyImmediate(troopGrid.transform.GetChild(0).gameObject);
		}		
		listItemGrid.Reposition();
		
		SpellFactory tempSpellFactory = selectedTile as SpellFactory;

		NGUITools.SetActive(totalLabel.gameObject, true);
		UIVariables.AddVar("currentSpell", tempSpellFactory.CountReadySpell().ToString());
		UIVariables.AddVar("totalSpell", tempSpellFactory.level.ToString());
		totalLabel.ProcessString("PopupInfo_ListInfo_TotalSpell");
		
		int index = 1;
		int unitLevel = 0;
		for(int i = 16; i < 21; i++)
		{
			if (UnitTrainingManager.GetUnit(i) > 0)
			{
				// Looks up the spell's level reference for its trained level and uses its type for
				// the row name and sprite.
				spellLevelRef = SpellLevelReference.Get(i, 
				                                        UnitTrainingManager.GetUnitLevel(i));
				string tempStr = ((SpellReference.Type)spellLevelRef.type).ToString();
	
				item = NGUITools.AddChild(troopGrid.gameObject, unitInfoPrefab).transform;
				// Rows are named by running index and spell name, so UIGrid keeps them in scan
				// order.
				item.name = index + "_" + tempStr;
				NGUITools.SetActive(item.Find("UnitIcon").gameObject, true);
				item.Find("UnitIcon").GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[spellLevelRef.type];
				NGUITools.SetActive(item.Find("BuildingIcon").gameObject, false);
				item.Find("NumLabel").GetComponent<UILabel>().text = "x" + UnitTrainingManager.GetUnit(i);
				unitLevel = UnitTrainingManager.GetUnitLevel(spellLevelRef.type);
				item.Find("StarIcons").gameObject.SetActive(true);
				Transform starContainer = item.Find("StarIcons");	
				// Stars below the unit level are shown and the rest hidden. The loop stops before
				// the last child. Level 2 with five children shows children 0 and 1, hides 2 and
				// 3, and leaves 4 untouched.
				for(int j = 0; j < starContainer.childCount-1; j++)
				{
					if(j < unitLevel)
						NGUITools.SetActive(starContainer.GetChild(j).gameObject, true);
					else NGUITools.SetActive(starContainer.GetChild(j).gameObject, false);
				}
				index++;
			}
		}

		// Ten grey placeholder boxes are appended, whatever the number of spell rows.
		for(int i = 0; i < (10); i++)
		{
			item = MyPoolManager.Spawn("EmptyItem").transform;
			
			NGUITools.AddChildNoInstantiate(troopGrid.gameObject, item.gameObject);
			item.gameObject.name = "Box";
			GrayScale.SetGrayScale(item.gameObject, true);
		}
		
		troopGrid.Reposition();
	}
	
	/// <summary>
	/// Lists clan castle units with a quantity above zero. Rows are added on the player's own game
	/// screen, or when viewing a same-clan base. The grid is padded with grey boxes to fifteen
	/// entries.
	/// </summary>
	public void LoadClanTroop()
	{
		while (troopGrid.transform.childCount > 0)
		{
			DestroyImmediate(troopGrid.transform.GetChild(0).gameObject);
		}
		troopGrid.Reposition();

		NGUITools.SetActive(totalLabel.gameObject, true);
		totalLabel.ProcessString("PopupInfo_ListInfo_ClanTroop");
		
		int unit = 0;
		string strUnitName = string.Empty;
		int unitLevel = 0;
		for(int i = 0; i < ClanCastle.units.Count; i++)
		{
			unit = ClanCastle.units[i].unitType;
			strUnitName = ((SoldierReference.UnitType)unit).ToString();
			
			if(ClanCastle.units[i].quantity > 0)
			{
				if(Global.isOnGameScreen || (Global.isViewingOther && ViewOtherScreen.IsSameClan()))
				{
					item = NGUITools.AddChild(troopGrid.gameObject, unitInfoPrefab).transform;
					// Rows are named by SoldierReference.unitListOrder, so the grid sorts them in
					// that fixed order instead of storage order.
					item.gameObject.name = Utils.GetSortCharacters(SoldierReference.unitListOrder[unit]) + "_" + strUnitName;
					NGUITools.SetActive(item.Find("UnitIcon").gameObject, true);
					item.Find("UnitIcon").gameObject.GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[unit];
					NGUITools.SetActive(item.Find("BuildingIcon").gameObject, false);
					item.Find("NumLabel").gameObject.GetComponent<UILabel>().text = "x" + ClanCastle.units[i].quantity;
					unitLevel = ClanCastle.units[i].unitLevel;

					// Stars are shown only above level 1; a level 1 unit has its star row hidden.
					if (unitLevel > 1)
					{
						item.Find("StarIcons").gameObject.SetActive(true);
					
						for(int j = 0; j < item.Find("StarIcons").childCount-1; j++)
						{
							if(j < unitLevel)
								NGUITools.SetActive(item.Find("StarIcons").GetChild(j).gameObject, true);
							else NGUITools.SetActive(item.Find("StarIcons").GetChild(j).gameObject, false);
						}
					}
					else
					{
						item.Find("StarIcons").gameObject.SetActive(false);
					}
				}
			}
		}
		
		// childCount is read once, so adding boxes does not move the bound. Four unit rows give
		// eleven boxes, and fifteen or more rows give none.
		for(int i = 0, childCount = troopGrid.transform.childCount; i < (15 - childCount); i++)
		{
			item = MyPoolManager.Spawn("EmptyItem").transform;
			
			NGUITools.AddChildNoInstantiate(troopGrid.gameObject, item.gameObject);
			item.gameObject.name = "Box";
			GrayScale.SetGrayScale(item.gameObject, true);
		}
		
		troopGrid.Reposition();
	}

	/// <summary>
	/// Linear search of the grid by exact child name; returns null when no child matches.
	/// </summary>
	private Transform FindUnitPrefab(string name)
	{
		for (int i = 0; i < troopGrid.GetChildList().Count; i++)
		{
			if (troopGrid.GetChild(i).name == name)
			{
				return troopGrid.GetChild(i);
			}
		}
		
		return null;	
	}

	/// <summary>
	/// Refreshes an open army camp list after training. Existing rows get new counts, and units
	/// that are not yet listed get new rows. A row whose count drops to zero keeps its old text. It
	/// then redraws the troop capacity bar, which needs a TROOP_CAP bar to have been built.
	/// </summary>
	public void UpdateCampTroop()
	{
		if (selectedTile == null || selectedTile.type != TileObject.Type.ARMY_CAMP)
		{
			return;
		}

		int unit = 0;
		string strUnitName = string.Empty;

		List<SoldierReference.UnitType> listUnitReference = new List<SoldierReference.UnitType>();
		for (int i = 0; i < SoldierReference.barrackUnits.Length; i++)
			listUnitReference.Add(SoldierReference.barrackUnits[i]);
		for (int i = 0; i < SoldierReference.darkBarrackUnits.Length; i++)
			listUnitReference.Add(SoldierReference.darkBarrackUnits[i]);

		Transform unitItem = null;
		for(int i = 0; i < listUnitReference.Count; i++)
		{
			unit = UnitTrainingManager.GetUnit((int)listUnitReference[i]);
			if(Global.isOnGameScreen || (Global.isViewingOther && ViewOtherScreen.IsSameClan()))
			{
				// Rows are named by the unit's int value, an underscore and its enum name, the
				// same scheme LoadCampTroop uses, so existing rows are found by name.
				unitItem = FindUnitPrefab(((int)listUnitReference[i]) + "_" + listUnitReference[i].ToString());
				if (unitItem != null)
				{
					if (unit > 0)
					{	
						unitItem.Find("NumLabel").gameObject.GetComponent<UILabel>().text = "x" + unit;
					}
				}
				else
				{
					if (unit > 0)
					{
						item = NGUITools.AddChild(troopGrid.gameObject, unitInfoPrefab).transform;
						NGUITools.SetActive(item.Find("BuildingIcon").gameObject, false);
						strUnitName = listUnitReference[i].ToString();
						item.gameObject.name = ((int)listUnitReference[i]) + "_" + strUnitName;
						NGUITools.SetActive(item.Find("UnitIcon").gameObject, true);
						item.Find("UnitIcon").gameObject.GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[(int)listUnitReference[i]];
						NGUITools.SetActive(item.Find("BuildingIcon").gameObject, false);
						item.Find("NumLabel").gameObject.GetComponent<UILabel>().text = "x" + unit;
						
						int unitLevel = UnitTrainingManager.GetUnitLevel((int)listUnitReference[i]);
					
						UITable tableStarIcons = item.Find("StarIcons").GetComponent<UITable>();
						tableStarIcons.gameObject.SetActive(true);
						
						Transform tempTran;
						for(int j = 0; j < tableStarIcons.transform.childCount-1; j++)
						{
							tempTran = tableStarIcons.transform.GetChild(j);
							// A star is shown only when its index is within the unit's max level
							// and below its trained level.
							if(j <= SoldierReference.Get((int)listUnitReference[i]).maxLevel)
							{
								if(j < unitLevel)
									tempTran.gameObject.SetActive(true);
								else tempTran.gameObject.SetActive(false);
							}else
							{
								tempTran.gameObject.SetActive(false);
							}
						}
					}
				}
			}
		}
		
		troopGrid.Reposition();

		int curTroops = Director.Instance.CurrentScreen.OcuppiedArmyCampSpace();
		int totalTroops = Director.Instance.CurrentScreen.TotalArmyCampSpace();
		troopCapProgress.sliderValue = Utils.GetBarWidth(curTroops, totalTroops);

		string[] tempArray;
		// English passes used then total; other languages pass total then used. The connector is
		// always third.
		if(Localization.instance.currentLanguage.ToUpper() == "ENGLISH")
		{
			tempArray = new string[3]{curTroops.ToString(), totalTroops.ToString(), GetConnectCharacter()};
		}
		else
		{
			tempArray = new string[3]{totalTroops.ToString(), curTroops.ToString(), GetConnectCharacter()};
		}
		// Values go to ProcessString as an array here, not through UIVariables.
		troopCapLabel.ProcessString(troopStringInput, tempArray);
	}
	
	/// <summary>
	/// Runs DestroyImmediate over the grid's child list, then adds a row for each barrack or dark
	/// barrack unit with a count above zero. Adding rows has the same screen condition as
	/// LoadClanTroop, and the grid is padded with grey boxes to fifteen entries.
	/// </summary>
	public void LoadCampTroop()
	{
		for(int i = 0; i < troopGrid.GetChildList().Count; i++)
		{
			DestroyImmediate(troopGrid.GetChild(i).gameObject);
		}

		NGUITools.SetActive(totalLabel.gameObject, true);
		totalLabel.ProcessString("PopupInfo_ListInfo_TotalTroop");
		
		int unit = 0;
		string strUnitName = string.Empty;

		List<SoldierReference.UnitType> listUnitReference = new List<SoldierReference.UnitType>();
		for (int i = 0; i < SoldierReference.barrackUnits.Length; i++)
			listUnitReference.Add(SoldierReference.barrackUnits[i]);
		for (int i = 0; i < SoldierReference.darkBarrackUnits.Length; i++)
			listUnitReference.Add(SoldierReference.darkBarrackUnits[i]);
		
		for(int i = 0; i < listUnitReference.Count; i++)
		{
			unit = UnitTrainingManager.GetUnit((int)listUnitReference[i]);
			if(unit > 0)
			{
				if(Global.isOnGameScreen || (Global.isViewingOther && ViewOtherScreen.IsSameClan()))
				{
					item = NGUITools.AddChild(troopGrid.gameObject, unitInfoPrefab).transform;
					NGUITools.SetActive(item.Find("BuildingIcon").gameObject, false);
					strUnitName = listUnitReference[i].ToString();
					item.gameObject.name = ((int)listUnitReference[i]) + "_" + strUnitName;
					NGUITools.SetActive(item.Find("UnitIcon").gameObject, true);
					item.Find("UnitIcon").gameObject.GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[(int)listUnitReference[i]];
					NGUITools.SetActive(item.Find("BuildingIcon").gameObject, false);
					item.Find("NumLabel").gameObject.GetComponent<UILabel>().text = "x" + unit;
					
					int unitLevel = UnitTrainingManager.GetUnitLevel((int)listUnitReference[i]);
				
					UITable tableStarIcons = item.Find("StarIcons").GetComponent<UITable>();
					tableStarIcons.gameObject.SetActive(true);
					
					Transform tempTran;
					for(int j = 0; j < tableStarIcons.transform.childCount-1; j++)
					{
						tempTran = tableStarIcons.transform.GetChild(j);
						if(j <= SoldierReference.Get((int)listUnitReference[i]).maxLevel)
						{
							if(j < unitLevel)
								tempTran.gameObject.SetActive(true);
							else tempTran.gameObject.SetActive(false);
						}else
						{
							tempTran.gameObject.SetActive(false);
						}
					}
				}
			}
		}
		
		// childCount is captured once; for example, six unit rows give nine boxes.
		for(int i = 0, childCount = troopGrid.transform.childCount; i < (15 - childCount); i++)
		{
			item = MyPoolManager.Spawn("EmptyItem").transform;		

			NGUITools.AddChildNoInstantiate(troopGrid.gameObject, item.gameObject);
			item.gameObject.name = "Box";
			GrayScale.SetGrayScale(item.gameObject, true);
		}

		troopGrid.Reposition();
	}

	/// <summary>
	/// Shows the spell that the next factory level unlocks. It scans ids 16 to 20 for a
	/// spellFactoryReq equal to level + 1. If several match, the last one sets the icon; if none
	/// match, the icon keeps its previous sprite.
	/// </summary>
	public void ShowUnlocksSpellInfo()
	{
		NGUITools.SetActive(unlocksInfo.gameObject, true);
		NGUITools.SetActive(unlockItem.gameObject, true);
		unlocksLabel.SetText("PopupInfo_UpgradeInfo_UnlocksSpell");
		SpellFactory tempBarrack = selectedTile as SpellFactory;
		
		int currentSize = tempBarrack.level;
		spellLevelRef = null;
		for(int i = 16; i < 21; i++)
		{
			spellLevelRef = SpellLevelReference.Get(i, 1);
			if(currentSize + 1 == spellLevelRef.spellRef.spellFactoryReq)
			{
				unlockItem.Find("UnlockIcon").gameObject.GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[spellLevelRef.type];
			}
		}
	}
	
	/// <summary>
	/// Shows the unit that the next barrack level unlocks. A tile that does not cast to Barrack
	/// uses the dark barrack list. The first unit whose barracksRequireLevel equals level + 1 wins.
	/// </summary>
	public void ShowUnlocksUnitInfo()
	{
		NGUITools.SetActive(unlocksInfo.gameObject, true);
		NGUITools.SetActive(unlockItem.gameObject, true);
		unlocksLabel.SetText("PopupInfo_UpgradeInfo_UnlocksUnit");

		int currentSize = selectedTile.level;
		SoldierLevelReference levelRef = null;
		Barrack tempBarrack = selectedTile as Barrack;
		// Array.Copy into this fixed array of 24 needs each unit list to have at most 24 entries.
		// Only the first unitLength slots are read.
		var unitList = new SoldierReference.UnitType[24];
		System.Array.Copy(SoldierReference.barrackUnits, unitList, SoldierReference.barrackUnits.Length);
		int unitLength = SoldierReference.barrackUnits.Length;
		if (tempBarrack == null)
		{
			System.Array.Copy(SoldierReference.darkBarrackUnits, unitList, SoldierReference.darkBarrackUnits.Length);
			unitLength = SoldierReference.darkBarrackUnits.Length;
		}
		for(int i = 0; i < unitLength; i++)
		{
			levelRef = SoldierLevelReference.Get((int)unitList[i], 1);
			if(currentSize + 1 == levelRef.soldierRef.barracksRequireLevel)
			{
				unlockItem.Find("UnlockIcon").gameObject.GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[(int)unitList[i]];
				break;
			}
		}
	}
	
	/// <summary>
	/// Lists buildings that the next town hall level adds. The four building lists are
	/// concatenated, and each type's town hall table is compared at the current and next level. It
	/// needs level ≥ 1 and a table longer than the level.
	/// </summary>
	public void ShowUnlocksBuildingInfo()
	{
		NGUITools.SetActive(unlocksInfo.gameObject, true);
		NGUITools.SetActive(unlockItem.gameObject, false);
		unlocksLabel.SetText("PopupInfo_UpgradeInfo_UnlocksBuildings");

		int resourceCount = BuildingReference.shopResourceBuildings.Length;
		int defenseCount = BuildingReference.shopDefenseBuildings.Length;
		int armyCount = BuildingReference.shopArmyBuildings.Length;
		int totalTile = resourceCount + defenseCount + armyCount + BuildingReference.otherBuildings.Length;
		TileObject.Type[] allTiles = new TileObject.Type[totalTile];

		BuildingReference.shopResourceBuildings.CopyTo(allTiles, 0);
		BuildingReference.shopDefenseBuildings.CopyTo(allTiles, resourceCount);
		BuildingReference.shopArmyBuildings.CopyTo(allTiles, resourceCount + defenseCount);
		BuildingReference.otherBuildings.CopyTo(allTiles, resourceCount + defenseCount + armyCount);

		int currentSize = selectedTile.level;

		for (int i = 0; i < totalTile; i++)
		{
			townHallLevelRef = TownHallLevelReference.Get(allTiles[i]);

			// numBuilding is indexed from zero by level, so level 3 compares entries 2 and 3.
			int curNum = townHallLevelRef.numBuilding[currentSize-1];
			int townHallSizeReq = townHallLevelRef.numBuilding[currentSize];
			string tempStr = string.Empty;

			// A count going from zero to a positive value shows the localized "new" text.
			// Otherwise a rise from 2 to 3 shows "x1", and no rise adds no row.
			if(curNum == 0 && townHallSizeReq > 0)
			{
				 tempStr = Localization.instance.Get("TextNew"); 
			}
			else if(townHallSizeReq - curNum > 0)
			{
				tempStr = "x" + (townHallSizeReq - curNum);
			}

			if(tempStr != string.Empty)
			{
				// Rows go into troopGrid with the building frame and building sprite; index-based
				// names keep the list order.
				item = NGUITools.AddChild(troopGrid.gameObject, unitInfoPrefab).transform;
				item.gameObject.name = Utils.GetSortCharacters(i) + "_" + "UnitInfo";
				item.Find("Background").GetComponent<UISprite>().spriteName = "Upgrade_BuildingFrame";
				NGUITools.SetActive(item.Find("UnitIcon").gameObject, false);
				NGUITools.SetActive(item.Find("BuildingIcon").gameObject, true);
				tempSprite = item.Find("BuildingIcon").GetComponent<UISprite>();
				tempSprite.spriteName = buildingSpriteName[(int)allTiles[i]].ToString();
				item.Find("StarIcons").gameObject.SetActive(false);
				item.Find("NumLabel").gameObject.GetComponent<UILabel>().text = tempStr;
			}
		}
		troopGrid.Reposition();
	}

	/// <summary>
	/// Destroys the popup object immediately instead of using base cleanup.
	/// </summary>
	public override void Destroy()
	{
		if(thisTransform != null)
		{
			DestroyImmediate(thisTransform.gameObject);
		}
	}

	/// <summary>
	/// Destroys the children of the unlocksBuilding table, then lays out that table and the bar
	/// group.
	/// </summary>
	void UnloadObjects()
	{
		for (int i = 0; i < unlocksBuilding.children.Count; i++)
		{
			DestroyImmediate(unlocksBuilding.children[i].gameObject);
		}		
		unlocksBuilding.Reposition();
		barGroup.Reposition();
	}

	/// <summary>
	/// Resets prefabs that were put into a display state in SetContent. Except for the air bomb and
	/// seeking air mine, it sets the icon shader to transparent and removes the icon's material
	/// from the material manager. Any exception is logged.
	/// </summary>
	void UnloadBuildingObject()
	{
		try
		{
			if (selectedTile.type == TileObject.Type.HIDDEN_TESLA)
			{
				(buildingPrefab as ElectricalTowerPrefab).Reset();
			}

			if (selectedTile.type == TileObject.Type.AIR_BOMB)
			{
				(buildingPrefab as SurfaceToAirPrefab).Reset();
			}

			if (selectedTile.type == TileObject.Type.SEEKING_AIR_MINE)
			{
				(buildingPrefab as HomingMissilePrefab).Reset();
			}
			
			if (selectedTile.type != TileObject.Type.AIR_BOMB
			    && selectedTile.type != TileObject.Type.SEEKING_AIR_MINE)
			{
				Manager.materialManager.SetShader(buildingIcon.gameObject, MaterialManager.ShaderType.TRANSPARENT);
				Manager.materialManager.Remove(buildingIcon.GetComponentInChildren<BuildingSprite>().GetComponent<Renderer>().sharedMaterial, true);
			}
		}
		catch(System.ArgumentNullException e)
		{
			Debug.LogError("ArgumentNullException "+e.ToString());
		}
		catch(System.Exception e)
		{
			Debug.LogError("Second ArgumentNullException " + e.ToString());
		}
	}

	/// <summary>
	/// Runs after the close animation. The unload steps come before Destroy because they still use
	/// buildingPrefab and buildingIcon. popupInfo is cleared so the next open creates a new popup.
	/// </summary>
	public override void HandleClosePopupCallback()
	{
		UnloadObjects();
		UnloadBuildingObject();
		base.HandleClosePopupCallback();
		
		Destroy(gameObject);
		UIPopup.Instance.popupInfo = null;		
	}

	
	/// <summary>
	/// Hides the grid, clears the tile's flag and bar references, and fades the icon out over 0.4
	/// seconds before the base close runs. The air bomb and seeking air mine skip the shader
	/// change, as in UnloadBuildingObject.
	/// </summary>
	public override void ClosePopup()
	{
		NGUITools.SetActive(troopGrid.gameObject, false);
		selectedTile.isPopupInfoOpen = false;
		selectedTile.SetPopupInfo(null, null, string.Empty);
		if(selectedTile.type != TileObject.Type.AIR_BOMB
		   && selectedTile.type != TileObject.Type.SEEKING_AIR_MINE)
		{
			Manager.materialManager.SetShader(buildingIcon.gameObject, MaterialManager.ShaderType.TRANSPARENT);
		}
		SpriteManager.ColorTo(buildingIcon.gameObject, new Color(1,1,1,0), 0.4f);
		base.ClosePopup();
	}
	
	/// <summary>
	/// Clears the tile's open flag before the base class closes every popup.
	/// </summary>
	public override void CloseAll(bool noAnimation = false)
	{
		selectedTile.isPopupInfoOpen = false;
		base.CloseAll(noAnimation);
	}

	/// <summary>
	/// Returns "/" unless the language code is 1, which gets a backslash. With useDash false it
	/// returns "-" for every language.
	/// </summary>
	public string GetConnectCharacter(bool useDash = true)
	{
		if (useDash)
		{
			if (Localization.GetLanguageCode() != 1) return "/";
			else  return "\\";
		}
		else return "-";
	}
}
