/*
 * Runs the main shop popup. Init wires the close button and the six category buttons. Open
 * refreshes the currency panel, the per-category "New" badges and the gem sale tag, and a category
 * button goes through OpenChosenShop to a sub-shop that is spawned on first use. Static helpers
 * used by those sub-shops set price labels and currency icons, check whether the player can afford
 * an item, turn remaining seconds or missing resources into gems through piecewise linear tables
 * in GameConstants, and start placing a bought building. Init must run before Open or
 * OpenChosenShop, because both use the popup and badge transforms it caches.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

public class UIShop : MonoBehaviour
{
	public enum ShopType
	{
		GOLD
	}
	public Transform thisTransform;
	public GameObject shopPopup;
	
	/// <summary>
	/// Sub-shop controllers. Each starts null unless set in the inspector, and OpenChosenShop fills
	/// it the first time its category button is pressed.
	/// </summary>
	public UIShopTreasure uiShopTreasure;
	public UIShopResources uiShopResources;
	public UIShopShield uiShopShield;
	public UIShopBuilder uiShopBuilder;
	public UIShopArmy uiShopArmy;
	public UIShopDefenses uiShopDefenses;
	public UIShopDecorations uiShopDecorations;
	
	/// <summary>
	/// SetCurrencyIconShop overwrites this each time it runs, so it only holds the sprite from the
	/// most recent item it handled.
	/// </summary>
	public static UISprite iconGoldSprite;
	/// <summary>
	/// SetCurrencyIcon reassigns these four on every call, so they always point into the holder it
	/// was last given.
	/// </summary>
	public static GameObject iconGold;
	public static GameObject iconGem;
	public static GameObject iconWater;
	public static GameObject iconDarkWater;
	
	/// <summary>
	/// When true, DisplayUserInfo shows the dark water panel and its amount, and shifts the bottom
	/// panel.
	/// </summary>
	public static bool showingDarkWaterResource = false;   
	/// <summary>
	/// Static scratch state for PurchaseItem, shared by every caller and overwritten on each
	/// purchase attempt.
	/// </summary>
	private static BuildingReference itemInfo;
	private static int nextLevelToBuild;
	/// <summary>
	/// Cap for dark water in CalcResourceToGem. Amounts above it are split into whole multiples of
	/// this cap plus a remainder.
	/// </summary>
	public static int storagemax = 250000;
	/// <summary>
	/// The matching cap for gold and water in CalcResourceToGem.
	/// </summary>
	public static int goldStoragemax = 10001250;
	
	private Transform tempUIPrefab;
	
	private float duration = 0.1f;

	private static float flipDuration = 0.2f;
	
	private TownHallLevelReference townHallLevelRef;
	private int curBuildingNum;
	private int oldBuildingNum;
	private bool displayNewBuilding;
	/// <summary>
	/// Badge objects named "New" under four category buttons, found once in Init. Shield and
	/// treasure have no badge.
	/// </summary>
	private Transform newResourceBuilding;
	private Transform newDecorationBuilding;
	private Transform newArmyBuilding;
	private Transform newDefenseBuilding;
	private int newBuildingsNum;	
	public static int totalNewBuildingsNum;

	private static Dictionary<string, int> buildingCountByName;
	
	/// <summary>
	/// The popup is switched on while it is wired and switched off again before Init returns, so it
	/// stays hidden until Open. UIButtonMessage calls the named method on this component by name,
	/// so a renamed method would silently stop responding.
	/// </summary>
	public void Init(GameObject popup) {

		NGUITools.SetActive(popup, true);

		shopPopup = popup;
		thisTransform = shopPopup.transform;

		UIButtonMessage backButton = shopPopup.transform.Find("UICamera/Anchor/Panel/TopPanel/BtnClose/Btn").gameObject.GetComponent<UIButtonMessage>();
		backButton.target = base.gameObject;
		backButton.functionName = "HidePopup";

		// Every category button sends itself to OpenChosenShop, which picks the sub-shop from the
		// button object's name. Renaming a button in the prefab therefore breaks its case.
		backButton = shopPopup.transform.Find("Anchor/Container/Panel/01_BtnArmy").gameObject.GetComponent<UIButtonMessage>();
		backButton.target = base.gameObject;
		backButton.functionName = "OpenChosenShop";

		backButton = shopPopup.transform.Find("Anchor/Container/Panel/02_BtnDefenses").gameObject.GetComponent<UIButtonMessage>();
		backButton.target = base.gameObject;
		backButton.functionName = "OpenChosenShop";

		backButton = shopPopup.transform.Find("Anchor/Container/Panel/03_BtnShield").gameObject.GetComponent<UIButtonMessage>();
		backButton.target = base.gameObject;
		backButton.functionName = "OpenChosenShop";

		backButton = shopPopup.transform.Find("Anchor/Container/Panel/04_BtnTreasure").gameObject.GetComponent<UIButtonMessage>();
		backButton.target = base.gameObject;
		backButton.functionName = "OpenChosenShop";

		backButton = shopPopup.transform.Find("Anchor/Container/Panel/05_BtnResources").gameObject.GetComponent<UIButtonMessage>();
		backButton.target = base.gameObject;
		backButton.functionName = "OpenChosenShop";

		backButton = shopPopup.transform.Find("Anchor/Container/Panel/06_BtnDecoration").gameObject.GetComponent<UIButtonMessage>();
		backButton.target = base.gameObject;
		backButton.functionName = "OpenChosenShop";

		NGUITools.SetActive(popup, false);

		UILabel title_label = thisTransform.Find ("UICamera/Anchor/Panel/TopPanel/TitleLabel").GetComponent<UILabel>();
		title_label.autoFontSize = false;

		// These Find calls need the exact hierarchy paths. A missing "New" child makes the lines
		// below throw.
		newResourceBuilding = shopPopup.transform.Find("Anchor/Container/Panel/05_BtnResources/New");
		newDecorationBuilding = shopPopup.transform.Find("Anchor/Container/Panel/06_BtnDecoration/New");
		newArmyBuilding = shopPopup.transform.Find("Anchor/Container/Panel/01_BtnArmy/New");
		newDefenseBuilding = shopPopup.transform.Find("Anchor/Container/Panel/02_BtnDefenses/New");
		
		newResourceBuilding.gameObject.active = false;
		newDecorationBuilding.gameObject.active = false;
		newArmyBuilding.gameObject.active = false;
		newDefenseBuilding.gameObject.active = false;
	}
	
	/// <summary>
	/// Static so other shop screens can fill their own bottom panel with the same path layout. The
	/// panels are located relative to the transform that is passed in.
	/// </summary>
	public static void DisplayUserInfo(Transform currentTransform) {
		Transform goldPanel = currentTransform.Find ("UICamera/Anchor/Panel/BottomPanel/GoldPanel");
		Transform liquidPanel = currentTransform.Find ("UICamera/Anchor/Panel/BottomPanel/LiquidPanel");
		Transform gemPanel = currentTransform.Find ("UICamera/Anchor/Panel/BottomPanel/GemPanel");
        Transform dw_Panel = currentTransform.Find("UICamera/Anchor/Panel/BottomPanel/DarkWaterPanel");
        Transform bottom = currentTransform.Find("UICamera/Anchor/Panel/BottomPanel");
        if (showingDarkWaterResource)
        {
            NGUITools.SetActive(dw_Panel.gameObject, true);
            // The x offset is only applied when dark water is shown, and only here.
            bottom.localPosition = new Vector3(100f, bottom.localPosition.y, bottom.localPosition.z);
        }
        else {
            NGUITools.SetActive(dw_Panel.gameObject, false);
        }
		// With no user loaded, the labels keep their previous text.
		if (GameData.user != null) {
			// The "N0" format prints whole numbers with group separators, so 1234567 becomes
			// "1,234,567" under an English culture.
			goldPanel.Find ("Label").gameObject.GetComponent<UILabel>().text = HUDUser.Instance.GetGold().ToString("N0");
			liquidPanel.Find ("Label").gameObject.GetComponent<UILabel>().text = HUDUser.Instance.GetWater().ToString("N0");
			gemPanel.Find ("Label").gameObject.GetComponent<UILabel>().text = HUDUser.Instance.GetGem().ToString("N0");
            if (showingDarkWaterResource)
            {
                 dw_Panel.Find("Label").gameObject.GetComponent<UILabel>().text = HUDUser.Instance.GetDarkWater().ToString("N0");
            }
		}
	}
	
	/// <summary>
	/// Open only refreshes state. Init must already have cached shopPopup, thisTransform and the
	/// badge transforms.
	/// </summary>
	public void Open()
	{
		Popup.HideUnnecessaryObjectsWhenOpenPopup();
		UIManager.Instance.isShopOpening = true;
        NGUITools.SetActive(shopPopup, true);
		// The currency panel is refreshed here only on tablets.
		if (Global.isTablet)
        {
            DisplayUserInfo(thisTransform);
		}
		UIManager.Instance.DisableUI();
		
		// Each badge appears only if the sub-shop's static showNewBuilding flag is positive and
		// TownHallLevelReference still reports at least one new building for that list. Otherwise
		// it is hidden, so a stale count from an earlier Open never stays visible.
		if (UIShopResources.showNewBuilding>0)
        {
            newBuildingsNum = TownHallLevelReference.GetNewBuildingsNum(BuildingReference.ListType.RESOURCES);
			if (newBuildingsNum > 0) {
				newResourceBuilding.gameObject.SetActive(true);
				newResourceBuilding.Find("BuildNumber").GetComponent<UILabel>().text = newBuildingsNum.ToString();
			} else {
				newResourceBuilding.gameObject.SetActive(false);
			}
		}
		else
		{
			newResourceBuilding.gameObject.SetActive(false);			
		}
		
		if (UIShopDecorations.showNewBuilding>0)
        {
             newBuildingsNum = TownHallLevelReference.GetNewBuildingsNum(BuildingReference.ListType.DECORATIONS);
			if (newBuildingsNum > 0) {
				newDecorationBuilding.gameObject.SetActive(true);
				newDecorationBuilding.Find("BuildNumber").GetComponent<UILabel>().text = newBuildingsNum.ToString();
			} else {
				newDecorationBuilding.gameObject.SetActive(false);
			}
		}
		else
		{
			newDecorationBuilding.gameObject.SetActive(false);
		}
		
		if (UIShopArmy.showNewBuilding>0)
        {
            newBuildingsNum = TownHallLevelReference.GetNewBuildingsNum(BuildingReference.ListType.ARMY);
			if (newBuildingsNum > 0) {
				newArmyBuilding.gameObject.SetActive(true);
				newArmyBuilding.Find("BuildNumber").GetComponent<UILabel>().text = newBuildingsNum.ToString();
			} else {
				newArmyBuilding.gameObject.SetActive(false);
			}
		}
		else
		{
			newArmyBuilding.gameObject.SetActive(false);					
		}
		
		if (UIShopDefenses.showNewBuilding>0)
        {
			newBuildingsNum = TownHallLevelReference.GetNewBuildingsNum(BuildingReference.ListType.DEFENSES);
			if (newBuildingsNum > 0) {
				newDefenseBuilding.gameObject.SetActive(true);
				newDefenseBuilding.Find("BuildNumber").GetComponent<UILabel>().text = newBuildingsNum.ToString();
			} else {
				newDefenseBuilding.gameObject.SetActive(false);
			}
		}
		else
		{
			newDefenseBuilding.gameObject.SetActive(false);		
		}
		
		// The sale icon always follows Global.isGemOnSale on every open. DisplayGemSaleTag can
		// also change it while the popup is open.
		if (Global.isGemOnSale)
		{
			NGUITools.SetActive(shopPopup.transform.Find("Anchor/Container/Panel/04_BtnTreasure/SaleIcon").gameObject, true);
		}
		else
		{
			NGUITools.SetActive(shopPopup.transform.Find("Anchor/Container/Panel/04_BtnTreasure/SaleIcon").gameObject, false);
		}
		
	}
	
	public void DisplayGemSaleTag (bool isShow)
	{
		NGUITools.SetActive(shopPopup.transform.Find("Anchor/Container/Panel/04_BtnTreasure/SaleIcon").gameObject, isShow);
	}
	
	/// <summary>
	/// The switch keys are the button object names wired in Init. An unknown name does nothing
	/// beyond the HideUnnecessaryObjectsWhenOpenPopup call.
	/// </summary>
	private void OpenChosenShop(GameObject obj)
	{
		Popup.HideUnnecessaryObjectsWhenOpenPopup();
		switch(obj.name)
		{
		case "04_BtnTreasure":
            if (uiShopTreasure == null) {
				// Each sub-shop is spawned from the pool the first time only and parented under
				// the UI panel. It is renamed to its plain prefab name, and Init runs only if the
				// instance has no popup yet, so a pooled instance that was already set up is not
				// wired twice.
				tempUIPrefab = MyPoolManager.Spawn("UIShopTreasure");
				NGUITools.AddChildNoInstantiate(UIManager.Instance.uiPanel.gameObject, tempUIPrefab.gameObject);
				tempUIPrefab.name = "UIShopTreasure";
				uiShopTreasure = tempUIPrefab.GetComponent<UIShopTreasure>();
				if (uiShopTreasure.shopPopup == null)
				{					
					uiShopTreasure.Init(tempUIPrefab.gameObject);
				}
			}
			uiShopTreasure.Open();
			break;
		case "05_BtnResources":
            if (uiShopResources == null) {
				tempUIPrefab = MyPoolManager.Spawn("UIShopResources");
				NGUITools.AddChildNoInstantiate(UIManager.Instance.uiPanel.gameObject, tempUIPrefab.gameObject);
				tempUIPrefab.name = "UIShopResources";
				uiShopResources = tempUIPrefab.GetComponent<UIShopResources>();
				if (uiShopResources.shopPopup == null)
				{					
					uiShopResources.Init(tempUIPrefab.gameObject);
				}
			}
			uiShopResources.Open();
			// Opening a category clears its "New" badge until the next Open works out the badge
			// again.
			newResourceBuilding.gameObject.SetActive(false);
			break;
		case "03_BtnShield":
            if (uiShopShield == null) {
				tempUIPrefab = MyPoolManager.Spawn("UIShopShield");
				NGUITools.AddChildNoInstantiate(UIManager.Instance.uiPanel.gameObject, tempUIPrefab.gameObject);
				tempUIPrefab.name = "UIShopShield";
				uiShopShield = tempUIPrefab.GetComponent<UIShopShield>();
				if (uiShopShield.shopPopup == null)
				{					
					uiShopShield.Init(tempUIPrefab.gameObject);
				}
			}
			uiShopShield.Open();
			break;
		case "01_BtnArmy":
            if (uiShopArmy == null) {
				tempUIPrefab = MyPoolManager.Spawn("UIShopArmy");
				NGUITools.AddChildNoInstantiate(UIManager.Instance.uiPanel.gameObject, tempUIPrefab.gameObject);
				tempUIPrefab.name = "UIShopArmy";
				uiShopArmy = tempUIPrefab.GetComponent<UIShopArmy>();
				if (uiShopArmy.shopPopup == null)
				{					
					uiShopArmy.Init(tempUIPrefab.gameObject);
				}
			}
			
			uiShopArmy.Open();
			newArmyBuilding.gameObject.SetActive(false);
			break;
		case "02_BtnDefenses":
            if (uiShopDefenses == null) {
				tempUIPrefab = MyPoolManager.Spawn("UIShopDefenses");
				NGUITools.AddChildNoInstantiate(UIManager.Instance.uiPanel.gameObject, tempUIPrefab.gameObject);
				tempUIPrefab.name = "UIShopDefenses";
				uiShopDefenses = tempUIPrefab.GetComponent<UIShopDefenses>();
				if (uiShopDefenses.shopPopup == null)
				{					
					uiShopDefenses.Init(tempUIPrefab.gameObject);
				}
			}
			uiShopDefenses.Open();
			newDefenseBuilding.gameObject.SetActive(false);
			break;
		case "06_BtnDecoration":
            if (uiShopDecorations == null) {
				tempUIPrefab = MyPoolManager.Spawn("UIShopDecorations");
				NGUITools.AddChildNoInstantiate(UIManager.Instance.uiPanel.gameObject, tempUIPrefab.gameObject);
				tempUIPrefab.name = "UIShopDecorations";
				uiShopDecorations = tempUIPrefab.GetComponent<UIShopDecorations>();
				if (uiShopDecorations.shopPopup == null)
				{					
					uiShopDecorations.Init(tempUIPrefab.gameObject);
				}
			}
			
			uiShopDecorations.Open();
			newDecorationBuilding.gameObject.SetActive(false);
			break;
		}
		
	}
	
	
	/// <summary>
	/// Disabling SpringPosition comes first. Otherwise an active spring could keep moving the
	/// camera after x is reset to 0. Only x changes; y and z are kept.
	/// </summary>
	public static void ResetCameraPos(Transform dragableCamera) {
		var springPosition = dragableCamera.gameObject.GetComponent<SpringPosition>();
		if (springPosition) {
			springPosition.enabled = false;
		}
		dragableCamera.localPosition = new Vector3(0, dragableCamera.localPosition.y, dragableCamera.localPosition.z);
	}
	
	/// <summary>
	/// Piecewise linear cost with breakpoints at one minute, one hour, one day and one week, and
	/// gem values GameConstants.gemValues[0..3]. Each segment divides the time spent in the segment
	/// by the seconds per gem of that segment, then adds the segment's starting gem value. For
	/// example, with gemValues[0]=1 and gemValues[1]=21, 1830 seconds gives (1830-60)/(3540/20)+1 =
	/// 1770/177+1 = 11 before the rate is applied.
	/// </summary>
	public static int CalcTimeToGem(int seconds) {
		int gem = 0;

		// Zero or negative time costs nothing. Any time up to a minute costs exactly 1 before the
		// rate is applied.
		if (seconds <= 0) {
			gem = 0;
		} else if (seconds <= 60) {
			gem = 1;
		} else if (seconds <= 3600) {
			gem = (int) Mathf.Floor((seconds - 60) / ((3600 - 60) / (GameConstants.gemValues[1] - GameConstants.gemValues[0])) + GameConstants.gemValues[0]);
		} else if (seconds <= 86400) {
			gem = (int) Mathf.Floor((seconds - 3600) / ((86400 - 3600) / (GameConstants.gemValues[2] - GameConstants.gemValues[1])) + GameConstants.gemValues[1]);
		} else {
			// Beyond a week, this last branch keeps using the slope of the day-to-week segment.
			// The result can therefore exceed gemValues[3].
			gem = (int) Mathf.Floor((seconds - 86400) / ((604800 - 86400) / (GameConstants.gemValues[3] - GameConstants.gemValues[2])) + GameConstants.gemValues[2]);
		}
        // The whole result is scaled by TIME_TO_PEARL_RATE and rounded up, so any positive
        // fraction becomes at least one more gem.
        return Mathf.CeilToInt(gem * GameConstants.TIME_TO_PEARL_RATE);
	}

	/// <summary>
	/// Converts a resource shortfall to gems by linear interpolation between GameConstants range
	/// breakpoints and the matching resourceGemRange values. Dark water uses its own breakpoints
	/// but the same gem table. Any other resource type returns 0.
	/// </summary>
	public static int CalcResourceToGem(HUDUser.UseResource type, int resourceValue) {
		int gem = 0;
		
		switch (type) {
		case HUDUser.UseResource.GOLD:
		case HUDUser.UseResource.WATER:
			// Zero costs nothing. Any amount up to the first breakpoint costs the flat first gem
			// value.
			if (resourceValue == 0) {
				gem = 0;
			} else if (resourceValue <= GameConstants.resourceRange[0]) {
				gem = (int) GameConstants.resourceGemRange[0];
			} else {
				// The loop breaks at the first breakpoint i that covers the amount. An earlier
				// non-matching iteration may fill gem from the final segment or by recursion, but
				// a later matching iteration overwrites that value. Only when no breakpoint covers
				// the amount does the value from the last iteration remain.
				for (int i=1; i<GameConstants.resourceRange.Length; i++) {
					if (resourceValue <= GameConstants.resourceRange[i]) {
						gem = (int) Mathf.Round(
							(resourceValue - GameConstants.resourceRange[i-1]) / 
							((GameConstants.resourceRange[i] - GameConstants.resourceRange[i-1]) / (GameConstants.resourceGemRange[i] - GameConstants.resourceGemRange[i-1])) +
							GameConstants.resourceGemRange[i-1]
							);

						break;
					} else if (resourceValue <= goldStoragemax) {
						gem = (int) Mathf.Round(
							(resourceValue - GameConstants.resourceRange[GameConstants.resourceRange.Length-2]) / 
							((GameConstants.resourceRange[GameConstants.resourceRange.Length-1] - GameConstants.resourceRange[GameConstants.resourceRange.Length-2]) / (GameConstants.resourceGemRange[GameConstants.resourceGemRange.Length-1] - GameConstants.resourceGemRange[GameConstants.resourceGemRange.Length-2])) +
							GameConstants.resourceGemRange[GameConstants.resourceGemRange.Length-2]
							);
					} else {
						// Amounts over the cap are split up. For example, 2*goldStoragemax+5 costs
						// CalcResourceToGem(5) plus 2 times CalcResourceToGem(goldStoragemax). The
						// remainder is below the cap and the cap itself is not above it, so the
						// recursion takes no further split steps. An exact multiple gives a
						// remainder of 0, which costs nothing.
						gem = (int) (CalcResourceToGem(type, resourceValue % goldStoragemax) + Math.Floor((double)(resourceValue / goldStoragemax)) * CalcResourceToGem(type, goldStoragemax));
					}
				}
			}
			break;
		case HUDUser.UseResource.DARK_WATER:
			if (resourceValue == 0) {
				gem = 0;
			} else if (resourceValue <= GameConstants.darkWaterRange[0]) {
				gem = (int)GameConstants.resourceGemRange[0];
			} else {
				// This loop stops one index before the end, so the last dark water breakpoint is
				// only reached through the final-segment branch below.
				for (int i = 1; i < GameConstants.darkWaterRange.Length - 1; i++) {
					if (resourceValue <= GameConstants.darkWaterRange[i]) {
						gem = (int)Mathf.Round(
							(resourceValue - GameConstants.darkWaterRange[i - 1]) /
							((GameConstants.darkWaterRange[i] - GameConstants.darkWaterRange[i - 1]) / (GameConstants.resourceGemRange[i] - GameConstants.resourceGemRange[i - 1])) +
							GameConstants.resourceGemRange[i - 1]
							);

						break;
					}
					else if (resourceValue <= storagemax) {
						gem = (int)Mathf.Round(
							(resourceValue - GameConstants.darkWaterRange[GameConstants.darkWaterRange.Length - 2]) /
							((GameConstants.darkWaterRange[GameConstants.darkWaterRange.Length - 1] - GameConstants.darkWaterRange[GameConstants.darkWaterRange.Length - 2]) / (GameConstants.resourceGemRange[GameConstants.resourceGemRange.Length - 1] - GameConstants.resourceGemRange[GameConstants.resourceGemRange.Length - 2])) +
							GameConstants.resourceGemRange[GameConstants.resourceGemRange.Length - 2]
							);
					}
					else {
						gem = (int)(CalcResourceToGem(type, resourceValue % storagemax) + Math.Floor((double)(resourceValue / storagemax)) * CalcResourceToGem(type, storagemax));
					}
				}
			}
			break;
		}
		return gem;
	}
	
	/// <summary>
	/// The building type is read from the shop item's GameObject name after
	/// Utils.RemoveSortCharacters. Item names must therefore match TileObject type names once those
	/// characters are removed.
	/// </summary>
	public static void PurchaseItem(GameObject item, GameObject parent, BuildingReference.ListType listType) {
		itemInfo = BuildingReference.Get(TileObject.StringToEnumType(Utils.RemoveSortCharacters(item.name)), listType);
		
		// While a chapter limits the shop to one type, any other item is ignored and no
		// OnPurchaseItem message is sent.
		if (ChapterManager.shopFilter != null && ChapterManager.shopFilter != itemInfo.type) {
			return;
		}

		// When the town hall allows another copy, the shop closes, any selected object is
		// deselected, and a new object descriptor is handed to the object manager in the SELECTING
		// state. Otherwise nothing is built and only a red fly text explains why.
		if (itemInfo.PassTownHallRequireToBuild()) {
			UIManager.Instance.HidePopup();

			//if currentObject is selected then unselect it
			JSONObject obj = new JSONObject ();
            obj.Add("ty", (double)itemInfo.type);
			
			JSONArray position = new JSONArray();
			if (ObjectManager.Instance.currentObject != null) {
				UIManager.Instance.HideButtonsInfoImmediately(ObjectManager.Instance.currentObject);
				// The object's name and level labels are hidden only when the wall mover is
				// inactive. In both branches the object is deselected and the selection is
				// cleared.
				if (!ObjectManager.Instance.wallMover.isActive) {
					ObjectManager.Instance.currentObject.UnSelect (true);
					ObjectManager.Instance.currentObject.NameLabel.Hide();
					ObjectManager.Instance.currentObject.LevelLabel.Hide();
					ObjectManager.Instance.currentObject = null;
				} else {
					ObjectManager.Instance.currentObject.UnSelect(true);
					ObjectManager.Instance.currentObject = null;
				}
			}
			
			if (itemInfo.type == TileObject.Type.BUILDERS_HUT) {
				// The "ti" array holds six entries in this order: two -1 values, the list type, a
				// count, false, and the current server time as "yyyy/MM/dd HH:mm:ss". Only the
				// count differs between the two branches.
				position.Add((double)-1);
				position.Add((double)-1);
				position.Add((double)listType);
				// A builder's hut gets one more than the screen's current MaxBuilder() in the
				// fourth entry. Every other type gets 1.
				position.Add((double)(Director.Instance.currentScreen.MaxBuilder() + 1));
				position.Add(false);
                position.Add(SFSConnector.GetCurrentServerTime().ToString("yyyy/MM/dd HH:mm:ss"));
                obj.Add("ti", position);
				(Director.Instance.currentScreen as GameScreen).objectManager.Add(obj, TileObject.State.SELECTING, ObjectManager.Instance.gameObject);
			}
			else{
				position.Add((double)-1);
				position.Add((double)-1);
				position.Add((double)listType);
				position.Add((double)1);
				position.Add(false);
                position.Add(SFSConnector.GetCurrentServerTime().ToString("yyyy/MM/dd HH:mm:ss"));
                obj.Add("ti", position);
				(Director.Instance.currentScreen as GameScreen).objectManager.Add(obj, TileObject.State.SELECTING, ObjectManager.Instance.gameObject);
			}
		}
		else
		{
			// With none of this type owned, the message names the town hall level the item first
			// requires. Otherwise it names the next level that allows more, or says the maximum is
			// reached when GetNextTownHalLevelToBuildMore returns -1.
			if (ObjectManager.GetNumbObject((int) itemInfo.type) == 0)
			{				
				// The "level" variable must be set before GetProcessString builds the text,
				// because the processed string reads it.
				UIVariables.AddVar("level", itemInfo.townHallRequire.ToString());
				HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_UpgradeTownHallToUnlock"), Color.red, 0.0f, 2.0f, false, 1.0f, 0.0f, 0.5f, 0.0f);
			}
			else {
				nextLevelToBuild = itemInfo.GetNextTownHalLevelToBuildMore(false);
				if (nextLevelToBuild == -1) {
					HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_MaximumBuilding"), Color.red, 0.0f, 2.0f, false, 1.0f, 0.0f, 0.5f, 0.0f);	
				} else {
					UIVariables.AddVar("level", nextLevelToBuild.ToString());
					HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_UpgradeTownHallToBuildMore"), Color.red, 0.0f, 2.0f, false, 1.0f, 0.0f, 0.5f, 0.0f);
				}
			}
		}
		
		// The chapter is notified after every attempt that gets past the filter, including failed
		// ones. DontRequireReceiver avoids an error if nothing handles the message.
		if (ChapterManager.IsRunning) {
			ChapterManager.Instance.SendMessage("OnPurchaseItem", UIManager.Instance != null ? UIManager.Instance.transform : null, SendMessageOptions.DontRequireReceiver);
		}
		
	}

	/// <summary>
	/// Checks only the cost field that matches costType. A cost type not listed here yields false.
	/// </summary>
	public static bool CanPurchase(BuildingReference item) {
		bool canPurchase = false;
		switch (item.costType) {
			case HUDUser.UseResource.GOLD:
				canPurchase = HUDUser.Instance.CanPurchase(HUDUser.UseResource.GOLD, item.buildCostGold);
				break;
			case HUDUser.UseResource.WATER:
				canPurchase = HUDUser.Instance.CanPurchase (HUDUser.UseResource.WATER, item.buildCostElixir);
				break;
			case HUDUser.UseResource.GEM:
				canPurchase = HUDUser.Instance.CanPurchase (HUDUser.UseResource.GEM, item.buildCostGem);
				break;
            case HUDUser.UseResource.DARK_WATER:
                canPurchase = HUDUser.Instance.CanPurchase(HUDUser.UseResource.DARK_WATER, item.buildCostDarkElixir);
                break;
		}
		
		return canPurchase;
	}
	
	/// <summary>
	/// The sprite name is chosen by cost type. MakePixelPerfect then resizes the sprite to that
	/// artwork's native size. A cost type not listed keeps whatever sprite name was there before.
	/// </summary>
	public static void SetCurrencyIconShop(BuildingReference item, Transform holder)
	{
		iconGoldSprite = holder.Find("Display/FrontDisplay/PriceTag/IconWrapper/IconGold").GetComponent<UISprite>();
		switch (item.costType) {
			case HUDUser.UseResource.GOLD:
				iconGoldSprite.spriteName = "Main_Icon_Cash";
				break;
			case HUDUser.UseResource.WATER:
				iconGoldSprite.spriteName = "Main_Icon_Coffee";
				break;
			case HUDUser.UseResource.DARK_WATER:
				iconGoldSprite.spriteName = "Main_Icon_EnergyDrink";
				break;
			case HUDUser.UseResource.GEM:
				iconGoldSprite.spriteName = "Main_Icon_Rubies";
				break;
		}
		iconGoldSprite.MakePixelPerfect();
	}
	
	/// <summary>
	/// For the four listed cost types, exactly one of the four icons is left active. Any other cost
	/// type leaves all four as they were.
	/// </summary>
	public static void SetCurrencyIcon(BuildingReference item, GameObject holder)
	{
		iconGold = holder.transform.Find("IconGold").gameObject;
		iconGem = holder.transform.Find("IconGem").gameObject;
		iconWater = holder.transform.Find("IconWater").gameObject;
		iconDarkWater = holder.transform.Find("IconDarkWater").gameObject;
		
		switch (item.costType) {
		case HUDUser.UseResource.GOLD:
			NGUITools.SetActive(iconGold, true);
			NGUITools.SetActive(iconGem, false);
			NGUITools.SetActive(iconWater, false);
			NGUITools.SetActive(iconDarkWater, false);
			break;
		case HUDUser.UseResource.WATER:
			NGUITools.SetActive(iconGold, false);
			NGUITools.SetActive(iconGem, false);
			NGUITools.SetActive(iconWater, true);
			NGUITools.SetActive(iconDarkWater, false);
			break;
		case HUDUser.UseResource.DARK_WATER:
			NGUITools.SetActive(iconGold, false);
			NGUITools.SetActive(iconGem, false);
			NGUITools.SetActive(iconWater, false);
			NGUITools.SetActive(iconDarkWater, true);
			break;
		case HUDUser.UseResource.GEM:
			NGUITools.SetActive(iconGold, false);
			NGUITools.SetActive(iconGem, true);
			NGUITools.SetActive(iconWater, false);
			NGUITools.SetActive(iconDarkWater, false);
			break;
		}
		
		
		
	}
	
	/// <summary>
	/// The label shows the price for the item's cost type, in red when the player cannot afford it
	/// and in white when they can.
	/// </summary>
	public static void SetPriceLabel(UILabel priceLabel, BuildingReference buildingInfo, bool isPopupInfo = false) {
		switch (buildingInfo.costType) {
		case HUDUser.UseResource.GOLD:
			priceLabel.text = buildingInfo.buildCostGold.ToString("N0");
			if (!HUDUser.Instance.CanPurchase(HUDUser.UseResource.GOLD, buildingInfo.buildCostGold)) {
				priceLabel.color = Color.red;
			}
			else
			{
				priceLabel.color = Color.white;
			}
			break;
		case HUDUser.UseResource.WATER:
			priceLabel.text = buildingInfo.buildCostElixir.ToString("N0");
			if (!HUDUser.Instance.CanPurchase(HUDUser.UseResource.WATER, buildingInfo.buildCostElixir)) {
				priceLabel.color = Color.red;
			}
			else
			{
				priceLabel.color = Color.white;
			}
			break;
		case HUDUser.UseResource.DARK_WATER:
			priceLabel.text = buildingInfo.buildCostDarkElixir.ToString("N0");
			if (!HUDUser.Instance.CanPurchase(HUDUser.UseResource.DARK_WATER, buildingInfo.buildCostDarkElixir)) {
				priceLabel.color = Color.red;
			}
			else
			{
				priceLabel.color = Color.white;
			}
			break;
		case HUDUser.UseResource.GEM:
			priceLabel.text = buildingInfo.buildCostGem.ToString("N0");
			if (!HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, buildingInfo.buildCostGem))
            {
                // During a chapter, a gem price the player cannot afford stays white instead of
                // red.
                if (ChapterManager.IsRunning)
                {
                    priceLabel.color = Color.white;
                }
                else
                {
				    priceLabel.color = Color.red;
                }
			}
			else
			{
				priceLabel.color = Color.white;
			}
			break;
		}
		// Outside the info popup, an item still locked by the town hall requirement is always
		// shown in white, which overrides any red set above.
		if (!isPopupInfo)
		{
			if (!buildingInfo.PassTownHallRequireToBuild()) {
				priceLabel.color = Color.white;
			}
		}		
	}
	
	/// <summary>
	/// Returns this popup to the pool first. It then calls Destroy on each sub-shop that exists,
	/// including uiShopBuilder, which OpenChosenShop never creates.
	/// </summary>
	public void Destroy() {
		if (shopPopup != null)
			MyPoolManager.Despawn(shopPopup.transform);
		
		if (uiShopTreasure != null) {
			uiShopTreasure.Destroy();
		}
		
		if (uiShopResources != null)
		{
			uiShopResources.Destroy();
		}
		
		if (uiShopBuilder != null)
		{
			uiShopBuilder.Destroy();
		}
		
		if (uiShopArmy != null)
		{
			uiShopArmy.Destroy();
		}
		
		if (uiShopDefenses != null)
		{
			uiShopDefenses.Destroy();
		}
		
		if (uiShopDecorations != null)
		{
			uiShopDecorations.Destroy();
		}
	
	}
}
