/*
 * Runs the laboratory research popup. Init spawns one icon per barrack unit, spell and
 * dark-barrack unit into a scroll grid. Open and UpdateOnOpen refresh each icon's lock state,
 * stars and price, and the panel for research in progress. Clicking an icon goes through
 * OpenInfoPanel into UpdateInfoPanel, which fills a lazily created unit-info panel with stat bars.
 * UpgradeItem checks that the lab is idle, the lab level and the player's resources, then
 * DoUpgradeItem starts research, deducts the cost and saves. The static laboratory and building
 * must be set before opening, and many instance fields are shared scratch state read by later
 * handlers, so call order matters.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Button callbacks are bound by method name through UIButtonMessage.functionName, so renaming a
/// handler such as OpenInfoPanel, UpgradeItem or OpenSkillInfo silently breaks the string bindings
/// set in Init, UpdateInfoPanel and the skill views.
/// </summary>
public class UIPopupResearch : Popup
{
    /// <summary>
    /// The laboratory.
    /// </summary>
    public static Laboratory laboratory;

    /// <summary>
    /// Static hero-altar target. When non-null, UpdateInfoPanelSoldier shows the altar's next build
    /// time, and the hero branches for types 14 and 15 read its nextLevelReference. ClosePopup
    /// resets it to null, so callers must assign it again before each OpenUpgradeUnit.
    /// </summary>
    public static TileObject building;

    /// <summary>
    /// Assigned in Init. HandleClosePopupCallback clears UIPopup.popupResearch but leaves this
    /// property as it is.
    /// </summary>
    public static UIPopupResearch Instance { get; private set; }

    /// <summary>
    /// Every widget is found by its hierarchy path. If a child in the prefab is renamed or moved,
    /// Find returns null and the GetComponent call after it throws. The popup is activated during
    /// setup and deactivated at the end, so it stays hidden until Open activates it.
    /// </summary>
    public override void Init()
    {
        Instance = this;

        thisTransform = transform;
        thisTransform.localPosition = new Vector3(0, -28f, -14f);

        NGUITools.SetActive(this.gameObject, true);

        btn = thisTransform.Find("BtnClose").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        // CloseAll is resolved by name when the close button is clicked.
        btn.functionName = "CloseAll";

        //Upgrade Lists
        upgradeListPanel = thisTransform.Find("UpgradeList");
        upgradingPanel = upgradeListPanel.Find("Top/Upgrading");
        upgradingUnitIcon = upgradingPanel.Find("UnitIcon").gameObject.GetComponent<UISprite>();
        upgradingUnitName = upgradingPanel.Find("UnitName").gameObject.GetComponent<UILabel>();
        upgradingTotalTime = upgradingPanel.Find("TotalTimeCount").gameObject.GetComponent<UILabel>();
        finishUpgradeLabel = upgradingPanel.Find("BtnFinishUpgrade/Label").gameObject.GetComponent<UILabel>();
        noUpgradingPanel = upgradeListPanel.Find("Top/NoUpgrading");
        finishUpgradeMsg = upgradingPanel.Find("BtnFinishUpgrade").gameObject.GetComponent<UIButtonMessage>();
        finishUpgradeMsg.target = gameObject;
        // Clicking finish-now sends to OpenFinishUpgradeConfirm on this object, which prices the
        // instant finish.
        finishUpgradeMsg.functionName = "OpenFinishUpgradeConfirm";

        researchItemList = upgradeListPanel.Find("Bottom/ResearchItemList").gameObject.GetComponent<UITable>();
        // Half the total item count, rounded up. With 10 barrack units, 5 spells and 5 dark units,
        // ceil(20 / 2f) gives 10 columns. That value also goes to CalcItemPos when each icon is
        // named below.
        researchItemList.columns = (int)Mathf.Ceil((barrackUnits.Length + spellList.Length + darkBarrackUnits.Length) / 2f);

        title = thisTransform.Find("TitleBackground/Title").gameObject.GetComponent<StringProcessor>();
        title.gameObject.GetComponent<UILabel>().autoFontSize = false;
        title.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        title.ProcessString("PopupResearch_Title1");

        NGUITools.SetActive(this.gameObject, true);

        int counter = 0;

        // Icons are spawned only while the table reports no children, which keeps a repeated Init
        // from spawning a second set.
        if (researchItemList.children.Count == 0)
        {
            for (int i = 0; i < barrackUnits.Length; i++)
            {
                // Icons come from the pool rather than Instantiate. AddChildNoInstantiate only
                // reparents the pooled transform under the grid, and UIDragScrollView lets a drag
                // that starts on an icon scroll the list.
                unitPrefab = MyPoolManager.Spawn("UpgradeUnitIcon", false, true, Vector3.zero);
                NGUITools.AddChildNoInstantiate(upgradeGrid.gameObject, unitPrefab.gameObject);
                unitPrefab.gameObject.AddComponent<UIDragScrollView>();

                // The name is a grid position, an underscore and the integer unit type.
                // OpenInfoPanel and UpdateOnOpen parse the type back out of it, so the suffix must
                // stay a plain integer.
                unitPrefab.name = Utils.CalcItemPos(counter, researchItemList.columns) + "_" + (int)barrackUnits[i];

                upgradeUnitIconScript = unitPrefab.GetComponent<UpgradeUnitIconScript>();
                upgradeUnitIconScript.itemBtnMessage.target = gameObject;
                // UIButtonMessage sends the clicked icon's GameObject as the argument, which
                // OpenInfoPanel takes as its parameter.
                upgradeUnitIconScript.itemBtnMessage.functionName = "OpenInfoPanel";

                // Barrack icons index the sprite table by loop position, while spells and dark
                // units below index it by their type value.
                upgradeUnitIconScript.unitIcon.spriteName = SoldierReference.unitSpriteNames[i];

                counter++;
            }

            for (int i = 0; i < spellList.Length; i++)
            {
                unitPrefab = MyPoolManager.Spawn("UpgradeUnitIcon", false, true, Vector3.zero);
                NGUITools.AddChildNoInstantiate(upgradeGrid.gameObject, unitPrefab.gameObject);

                unitPrefab.gameObject.AddComponent<UIDragScrollView>();

                // counter keeps running across all three loops. Spells therefore take positions 10
                // to 14 after the ten barrack slots, and dark units take 15 to 19.
                unitPrefab.name = Utils.CalcItemPos(counter, researchItemList.columns) + "_" + (int)spellList[i];

                upgradeUnitIconScript = unitPrefab.GetComponent<UpgradeUnitIconScript>();
                upgradeUnitIconScript.itemBtnMessage.target = gameObject;
                upgradeUnitIconScript.itemBtnMessage.functionName = "OpenInfoPanel";

                upgradeUnitIconScript.unitIcon.spriteName = SoldierReference.unitSpriteNames[(int)spellList[i]];

                counter++;
            }

            for (int i = 0; i < darkBarrackUnits.Length; i++)
            {
                unitPrefab = MyPoolManager.Spawn("UpgradeUnitIcon", false, true, Vector3.zero);
                NGUITools.AddChildNoInstantiate(upgradeGrid.gameObject, unitPrefab.gameObject).gameObject.AddComponent<UIDragScrollView>();
                NGUITools.AddChildNoInstantiate(upgradeGrid.gameObject, unitPrefab.gameObject).name = Utils.CalcItemPos(counter, researchItemList.columns) + "_" + (int)darkBarrackUnits[i];

                btn = unitPrefab.gameObject.GetComponent<UIButtonMessage>();
                btn.target = gameObject;
                btn.functionName = "OpenInfoPanel";

                unitIcon = unitPrefab.Find("UnitIcon").gameObject.GetComponent<UISprite>();
                unitIcon.spriteName = SoldierReference.unitSpriteNames[(int)darkBarrackUnits[i]];

                UISprite unitIconTemp = unitPrefab.Find("Unlocked/MatchRequire/CurrencyIcon").gameObject.GetComponent<UISprite>();
                // Dark units show the energy-drink currency sprite at 23x31 in place of the
                // prefab's default currency icon.
                unitIconTemp.spriteName = "Main_Icon_EnergyDrink";
                unitIconTemp.width = 23;
                unitIconTemp.height = 31;

                counter++;
            }
            
        }

        // These rows are cached from the popup's own hierarchy at setup. UpdateInfoPanel and the
        // skill views later reassign them from the instantiated info panel, and the show and hide
        // calls act on whatever they point to at that moment.
        favoriteTarget = base.transform.Find("UnitInfo/DetailTable/UnitDetailArab/01_FavoriteTarget");
        damageType = base.transform.Find("UnitInfo/DetailTable/UnitDetailArab/02_DamageType");
        targets = base.transform.Find("UnitInfo/DetailTable/UnitDetailArab/03_Targets");
        movementSpeed = base.transform.Find("UnitInfo/DetailTable/UnitDetailArab/06_MovementSpeed");
        summonUnit = base.transform.Find("UnitInfo/DetailTable/UnitDetailArab/07_SummonUnit");
        abilityDuration = base.transform.Find("UnitInfo/DetailTable/UnitDetailArab/08_AbilityDuration");

        // The grid is laid out once every icon has been parented under it.
        upgradeGrid.Reposition();

        NGUITools.SetActive(this.gameObject, false);
    }
    /// <summary>
    /// Delegates to UIPopup, which closes every open popup, not only this one.
    /// </summary>
    public void CloseAll()
    {
        UIPopup.Instance.CloseAll();
    }
    /// <summary>
    /// Opens the finish-now confirmation for the running research. The gem price comes from the
    /// laboratory's GetFinishNowPrice, and the UPGRADE_UNIT type tells the confirmation what is
    /// being finished.
    /// </summary>
    void OpenFinishUpgradeConfirm()
    {
        UIPopup.Instance.SetContent(UIPopup.PopupType.FINISH_BUILDING_NOW, null, laboratory, laboratory.GetFinishNowPrice(), UIPopupFinishNow.Type.UPGRADE_UNIT);
    }

    /// <summary>
    /// Bound to the info panel's upgrade button. It refuses while the laboratory has a start time.
    /// Otherwise it looks up the next level of the selected item, rejects it if the lab level is
    /// too low, and picks the price and currency. HUDUser.CanPurchase then decides, and only a true
    /// result goes on to DoUpgradeItem.
    /// </summary>
    void UpgradeItem()
    {
        if (laboratory.startTime.HasValue)
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_UpgradeInProgress"), Color.red);
            return;
        }
        else
        {
            int upgradeItemNeeded = 0;
            int upgradePrice = 0;
            bool isDarkItem = false;
            object[] extraParamsArray;

            // selectedSpell and selectedSoldier come from UpdateInfoPanel, and selectedItemType
            // from OpenInfoPanel. This method assumes both ran for the same item.
            if (selectedSpell != null)
            {
                // The +1 is needed because the requirement and cost belong to the level being
                // researched, not the level the unit has now.
                spellLevelRef = SpellLevelReference.Get(selectedItemType, UnitTrainingManager.GetUnitLevel(selectedItemType) + 1);

                if (!spellLevelRef.CanUpgrade(laboratory.reference.level))
                {
                    // The level variable must be registered before GetProcessString, so the fly
                    // text can substitute the required lab level into its template.
                    UIVariables.AddVar("level", spellLevelRef.labLevelReq.ToString());
                    HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_Laboratory_LevelRequired"), Color.red);

                    return;
                }

                upgradePrice = spellLevelRef.upgradeCostElixir;
            }
            else
            {
                soldierLevelRef = SoldierLevelReference.Get(selectedItemType, UnitTrainingManager.GetUnitLevel(selectedItemType) + 1);
               
                if (!soldierLevelRef.CanUpgrade(laboratory.reference.level))
                {
                    UIVariables.AddVar("level", soldierLevelRef.labLevelRequire.ToString());
                    HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_Laboratory_LevelRequired"), Color.red);

                    return;
                }

                // Soldier types of 10 or more count as dark items and are priced in the dark
                // currency. Spells never take this branch, so isDarkItem stays false for them.
                isDarkItem = (soldierLevelRef.type >= 10);

                if (!isDarkItem)
                {
                    upgradePrice = soldierLevelRef.upgradeCostElixir;
                }
                else
                {
                    upgradePrice = soldierLevelRef.upgradeCostDarkElixir;
                }
            }

            if (!isDarkItem)
            {
                // Shortfall between price and stock. For example, price 5000 with 3000 held gives
                // 2000, which is converted to a gem cost for the purchase offer. When the player
                // holds enough, this is zero or negative.
                upgradeItemNeeded = upgradePrice - HUDUser.Instance.GetWater();

                // This array holds the purchase type, the resource kind, the gem cost, the
                // shortfall and both selections. It goes to CanPurchase together with the full
                // price.
                extraParamsArray = new object[]
                    {
                        UIPopupPurchaseResource.Type.UPGRADE_ITEM, 
                        null,
                        HUDUser.UseResource.WATER,
                        UIShop.CalcResourceToGem(HUDUser.UseResource.WATER, upgradeItemNeeded),
                        upgradeItemNeeded,
                        selectedSoldier,
                        selectedSpell
                    };
            }
            else
            {
                upgradeItemNeeded = upgradePrice - HUDUser.Instance.GetDarkWater();

                extraParamsArray = new object[]
                    {
                        UIPopupPurchaseResource.Type.UPGRADE_ITEM, 
                        null,
                        HUDUser.UseResource.DARK_WATER,
                        UIShop.CalcResourceToGem(HUDUser.UseResource.DARK_WATER, upgradeItemNeeded),
                        upgradeItemNeeded,
                        selectedSoldier,
                        selectedSpell
                    };
            }

            // If CanPurchase returns false, this method does nothing more. Any follow-up is left
            // to CanPurchase and the parameters it received.
            if (!isDarkItem)
            {
                if (HUDUser.Instance.CanPurchase(HUDUser.UseResource.WATER, upgradePrice, extraParamsArray))
                {
                    DoUpgradeItem(selectedSoldier, selectedSpell);
                    return;
                }
            }
            else
            {
                if (HUDUser.Instance.CanPurchase(HUDUser.UseResource.DARK_WATER, upgradePrice, extraParamsArray))
                {
                    DoUpgradeItem(selectedSoldier, selectedSpell);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Laboratory state changes first. If laboratory.UpgradeItem refuses, nothing is deducted and
    /// nothing is redrawn. Otherwise it deducts the cost, fills the in-progress panel, closes any
    /// open purchase-resource popup, returns to the list, refreshes the icons and saves the game
    /// data.
    /// </summary>
    public void DoUpgradeItem(SoldierLevelReference selectedSoldier, SpellLevelReference selectedSpell)
    {
        if (!laboratory.UpgradeItem(selectedSoldier, selectedSpell))
            return;

        title.ProcessString("PopupResearch_Title3");

        if (selectedSpell != null)
        {
            // The cost is looked up again from the item's type and its current unit level plus
            // one, rather than read from the reference passed in.
            spellLevelRef = SpellLevelReference.Get(selectedSpell.type, UnitTrainingManager.GetUnitLevel(selectedSpell.type) + 1);

            HUDUser.Instance.DeductResource(HUDUser.UseResource.WATER, spellLevelRef.upgradeCostElixir);
        }
        else
        {
            soldierLevelRef = SoldierLevelReference.Get(selectedSoldier.type, UnitTrainingManager.GetUnitLevel(selectedSoldier.type) + 1);
         
            // Same threshold of 10 as in UpgradeItem, so the currency charged matches the one that
            // was checked.
            bool isDarkSoldier = soldierLevelRef.type >= 10;

            if (!isDarkSoldier)
            {
                HUDUser.Instance.DeductResource(HUDUser.UseResource.WATER, soldierLevelRef.upgradeCostElixir);
            }
            else
            {
                HUDUser.Instance.DeductResource(HUDUser.UseResource.DARK_WATER, soldierLevelRef.upgradeCostDarkElixir);
            }
        }

        if (selectedSpell != null)
        {
            
            // The label joins the localized type-name key with a level suffix, shaped like "Name
            // <Level 3>". The level comes from the laboratory's upgrading entry rather than from
            // selectedSpell.
            upgradingUnitName.gameObject.GetComponent<UILabel>().text =  Localization.instance.Get(((SpellReference.Type)laboratory.upgradingSpell.spellRef.type).ToString().ToUpper() + "_NAME") + " <" + Localization.instance.Get("TextLevel") + " " + laboratory.upgradingSpell.level + ">";
            
			upgradingUnitIcon.spriteName = SoldierReference.unitFullSpriteName[selectedSpell.type];

            // upgradeTimeHours times 3600 gives seconds. For example, 2 hours becomes 7200 seconds
            // for both the time text and the gem price.
            upgradingTotalTime.text = Utils.GetTime(selectedSpell.upgradeTimeHours * 3600);
            finishUpgradeLabel.text = UIShop.CalcTimeToGem(selectedSpell.upgradeTimeHours * 3600).ToString();
        }
        else
        {
			upgradingUnitIcon.spriteName = SoldierReference.unitFullSpriteName[selectedSoldier.type];
			// Soldier sprites are forced to 160x160, while spell sprites keep whatever size the
			// widget last had.
			upgradingUnitIcon.width = 160;
			upgradingUnitIcon.height = 160;


            upgradingUnitName.gameObject.GetComponent<UILabel>().text =  Localization.instance.Get("Soldier_" + ((SoldierReference.UnitType)laboratory.upgradingSoldier.type).ToString().ToUpper() + "_NAME") + " <" + Localization.instance.Get("TextLevel") + " " + laboratory.upgradingSoldier.level + ">";
          

            upgradingTotalTime.text = Utils.GetTime(selectedSoldier.upgradeTimeHours * 3600);
            finishUpgradeLabel.text = UIShop.CalcTimeToGem(selectedSoldier.upgradeTimeHours * 3600).ToString();
        }

        // The resource has just been spent, so any purchase-resource popup still open is closed.
        Popup resourceView = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.PURCHASE_RESOURCE);

        if (resourceView != null)
        {
            resourceView.ClosePopup();
        }

        NGUITools.SetActive(upgradingPanel.gameObject, true);
        NGUITools.SetActive(noUpgradingPanel.gameObject, false);

        // ShowUpgradeList itself ends with UpdateOnOpen, so the icons are refreshed twice on this
        // path.
        this.ShowUpgradeList();
        this.UpdateOnOpen();

        // Save(true) persists the started research and the deducted resource together.
        Manager.gameData.Save(true);
    }

	/// <summary>
	/// UpdateInfoPanel binds this in place of UpgradeItem for hero types 14 and 15. It upgrades the
	/// static building, so building must be non-null when the button is pressed.
	/// </summary>
	private void UpgradeHeroAltar()
	{
		building.UpgradeBuilding();
	}

    /// <summary>
    /// Switches from the info panel back to the list. It reads unitInfoPanel and
    /// unitInfoPanelScript, so it can run only after UpdateInfoPanel has created the info panel. It
    /// leaves skill mode, hides the skill button, and restores the upgrade button and time row that
    /// skill views hide. The title depends on whether the laboratory has both a start and an end
    /// time.
    /// </summary>
    void ShowUpgradeList()
    {
        isSkillInfoPopup = false;
        btnSkillInfo = unitInfoPanel.Find("SkillInfoButton").gameObject.GetComponent<UIButtonMessage>();
        NGUITools.SetActive(btnSkillInfo.gameObject, false);

        NGUITools.SetActive(unitInfoPanel.gameObject, false);

        NGUITools.SetActive(upgradeListPanel.gameObject, true);

        NGUITools.SetActive(unitInfoPanelScript.transform.Find("BtnUpgrade").gameObject, true);
        NGUITools.SetActive(unitInfoPanelScript.transform.Find("UpgradeTime").gameObject, true);

        if (laboratory.startTime != null && laboratory.endTime != null)
        {
            title.ProcessString("PopupResearch_Title3");
        }
        else
        {
            title.ProcessString("PopupResearch_Title1");
        }
        this.UpdateOnOpen();
    }
    /// <summary>
    /// Click handler for a grid icon. It remembers the icon so UpdateOnOpen can reopen it. It then
    /// rejects items already at max level, and items whose next level needs a higher lab, falling
    /// back to the list if the info panel is showing. Otherwise it hands the next-level reference
    /// to UpdateInfoPanel.
    /// </summary>
    void OpenInfoPanel(GameObject selectedUnit)
    {
		// RemoveSortCharacters must leave only the integer Init appended after the underscore;
		// anything else makes int.Parse throw.
		selectedItemType = int.Parse(Utils.RemoveSortCharacters(selectedUnit.name));
        this.selectedUnit = selectedUnit;

        if (!SoldierReference.IsSoldier(selectedItemType))
        {
			spellLevelRef = SpellLevelReference.Get(selectedItemType, UnitTrainingManager.GetUnitLevel(selectedItemType));

            // The max check uses the current level, and the lab check below uses current + 1. With
            // a max of 5, a unit at level 5 stops here, while a unit at level 4 goes on to check
            // level 5.
            if (spellLevelRef.level == spellLevelRef.spellRef.maxLevel)
            {
                HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_UnitMaximumLevel"), Color.red);
                return;
            }

            spellLevelRef = SpellLevelReference.Get(selectedItemType, UnitTrainingManager.GetUnitLevel(selectedItemType) + 1);

            if (!spellLevelRef.CanUpgrade(laboratory.reference.level))
            {
                UIVariables.AddVar("level", spellLevelRef.labLevelReq.ToString());
                HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_Laboratory_LevelRequired"), Color.red);

                // This returns to the list only when the info panel is visible. From the list
                // view, only the fly text appears.
                if (unitInfoPanel != null && unitInfoPanel.gameObject.active)
                {
                    ShowUpgradeList();
                }

                return;
            }

            this.UpdateInfoPanel(null, spellLevelRef);
        }
        else
        {
			soldierLevelRef = SoldierLevelReference.Get(selectedItemType, UnitTrainingManager.GetUnitLevel(selectedItemType));

            if (soldierLevelRef.level == soldierLevelRef.soldierRef.maxLevel)
            {
                HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_UnitMaximumLevel"), Color.red);
                return;
            }

            soldierLevelRef = SoldierLevelReference.Get(selectedItemType, UnitTrainingManager.GetUnitLevel(selectedItemType) + 1);

            if (!soldierLevelRef.CanUpgrade(laboratory.reference.level))
            {
                UIVariables.AddVar("level", soldierLevelRef.labLevelRequire.ToString());
                HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_Laboratory_LevelRequired"), Color.red);

                if (unitInfoPanel != null && unitInfoPanel.gameObject.active)
                {
                    ShowUpgradeList();
                }

                return;
            }

            this.UpdateInfoPanel(soldierLevelRef, null);
        }
    }

    /// <summary>
    /// UpdateInfoPanel binds this to the skill button for types 22 and 23. It maps 22 to 21 and 23
    /// to 24, then loads that type at the level held in the button's first input parameter. It
    /// hides the upgrade controls and housing and training rows, writes type-specific values, and
    /// redraws through UpdateInfoPanelSoldier with skill mode on. It reads soldierLevelRef, so that
    /// field must still describe the unit on screen.
    /// </summary>
    void OpenSkillGolemAndWitch(UIButtonMessage btnMes)
    {
        isSkillInfoPopup = true;
        unitInfoPanelScript.infoBarTable.ClearChildren();

        int itemType = soldierLevelRef.soldierRef.unitType;

        if(itemType == 22 || itemType == 23)
        {
            if(itemType == 22)
            {
                itemType = 21; // Golem
            }
            else
            {
                itemType = 24;
            }
        }

        // inputParams[0] is set by UpdateInfoPanel: the soldierLevelRef level when the selected
        // type is 22, and 1 otherwise. The value is unboxed as int, so it must be stored as an
        // int.
        SoldierLevelReference soldierLvlRef = SoldierLevelReference.Get(itemType, (int)btnMes.inputParams[0]); // Golem current level
        SoldierReference soldierRef = soldierLvlRef.soldierRef;

        btnSkillInfo = unitInfoPanel.Find("SkillInfoButton").gameObject.GetComponent<UIButtonMessage>();
        btnSkillInfo.functionName = "CloseSkillGolemAndWitch";

        btnBack = unitInfoPanel.Find("BtnBack").gameObject.GetComponent<UIButtonMessage>();
        btnBack.functionName = "ShowUpgradeList";

        unitDetail = unitInfoPanelScript.unitDetailArab;
        Utils.SetActive(unitDetail.gameObject, true);

        favoriteTarget = unitDetail.Find("01_FavoriteTarget");
        damageType = unitDetail.Find("02_DamageType");
        targets = unitDetail.Find("03_Targets");
        housingSpace = unitDetail.Find("04_HousingSpace");
        trainingTime = unitDetail.Find("05_TrainingTime");
        movementSpeed = unitDetail.Find("06_MovementSpeed");

        NGUITools.SetActive(unitInfoPanelScript.transform.Find("UpgradeTime").gameObject, false);
        NGUITools.SetActive(unitInfoPanelScript.btnUpgrade.gameObject, false);

        NGUITools.SetActive(favoriteTarget.gameObject, true);
        NGUITools.SetActive(damageType.gameObject, true);
        NGUITools.SetActive(targets.gameObject, true);
        NGUITools.SetActive(housingSpace.gameObject, false);
        NGUITools.SetActive(trainingTime.gameObject, false);
        NGUITools.SetActive(movementSpeed.gameObject, true);

        // Language code 1 swaps the label roles. For other codes, values go into the Title
        // children and captions into Info; for code 1, values go into Info.
        if (Localization.GetLanguageCode() != 1)
        {

            if(itemType == 21 || itemType == 24)
            {
                movementSpeed.Find("Title").GetComponent<UILabel>().text = soldierRef.moveSpeed.ToString();

                if (itemType == 24)
                {
                    damageType.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("DamageType_SINGLE");
                    targets.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("BtnGround");
                }
            }
        }
        else
        {
            if (itemType == 21 || itemType == 24)
            {
                movementSpeed.Find("Info").GetComponent<UILabel>().text = soldierRef.moveSpeed.ToString();

                if (itemType == 24)
                {
                    damageType.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("DamageType_SINGLE");
                    targets.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("BtnGround");
                }
            }
        }


        unitDetail.GetComponent<UITable>().repositionNow = true;

        UpdateInfoPanelSoldier(soldierLvlRef);
    }

    /// <summary>
    /// Reverses OpenSkillGolemAndWitch. It maps 21 back to 22 and 24 back to 23, and reloads at the
    /// current unit level plus one so the panel shows the next research level again. It restores
    /// the upgrade controls and all detail rows, and rebinds the skill button to open the skill
    /// view.
    /// </summary>
    void CloseSkillGolemAndWitch()
    {
        isSkillInfoPopup = false;
        unitInfoPanelScript.infoBarTable.ClearChildren();

        int itemType = soldierLevelRef.soldierRef.unitType;

        if (itemType == 21 || itemType == 24)
        {
            if (itemType == 21)
            {
                itemType = 22;
            }
            else
            {
                itemType = 23;
            }
        }

        // For example, if type 22 is at level 3, this loads its level-4 reference.
        SoldierLevelReference soldierLvlRef = SoldierLevelReference.Get(itemType, UnitTrainingManager.GetUnitLevel(itemType) + 1);
        SoldierReference soldierRef = soldierLvlRef.soldierRef;

        btnSkillInfo = unitInfoPanel.Find("SkillInfoButton").gameObject.GetComponent<UIButtonMessage>();
        btnSkillInfo.functionName = "OpenSkillGolemAndWitch";

        btnBack = unitInfoPanel.Find("BtnBack").gameObject.GetComponent<UIButtonMessage>();
        btnBack.functionName = "ShowUpgradeList";

        unitDetail = unitInfoPanelScript.unitDetailArab;
        Utils.SetActive(unitDetail.gameObject, true);

        favoriteTarget = unitDetail.Find("01_FavoriteTarget");
        damageType = unitDetail.Find("02_DamageType");
        targets = unitDetail.Find("03_Targets");
        housingSpace = unitDetail.Find("04_HousingSpace");
        trainingTime = unitDetail.Find("05_TrainingTime");
        movementSpeed = unitDetail.Find("06_MovementSpeed");

        NGUITools.SetActive(unitInfoPanelScript.transform.Find("UpgradeTime").gameObject, true);
        NGUITools.SetActive(unitInfoPanelScript.btnUpgrade.gameObject, true);

        NGUITools.SetActive(favoriteTarget.gameObject, true);
        NGUITools.SetActive(damageType.gameObject, true);
        NGUITools.SetActive(targets.gameObject, true);
        NGUITools.SetActive(housingSpace.gameObject, true);
        NGUITools.SetActive(trainingTime.gameObject, true);
        NGUITools.SetActive(movementSpeed.gameObject, true);

        if (Localization.GetLanguageCode() != 1)
        {
            if(itemType == 22 || itemType == 23)
            {
                movementSpeed.Find("Title").GetComponent<UILabel>().text = soldierRef.moveSpeed.ToString();

                if (itemType == 23)
                {
                    damageType.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("DamageType_SPLASH");
                    targets.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("BtnGroundAir");
                }
            }
        }
        else
        {
            if (itemType == 22 || itemType == 23)
            {
                movementSpeed.Find("Info").GetComponent<UILabel>().text = soldierRef.moveSpeed.ToString();

                if (itemType == 23)
                {
                    damageType.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("DamageType_SPLASH");
                    targets.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("BtnGroundAir");
                }
            }
        }

        unitDetail.GetComponent<UITable>().repositionNow = true;

        UpdateInfoPanelSoldier(soldierLvlRef);
    }
    /// <summary>
    /// Creates the info panel from unitInfoPrefab on first use and only reactivates it afterwards.
    /// Exactly one reference is expected to be non-null. A soldier reference drives the currency,
    /// the skill button and the hero-altar wiring; otherwise the spell branch runs. The back and
    /// upgrade buttons are rebound on every call because the skill views reassign them.
    /// </summary>
    public void UpdateInfoPanel(SoldierLevelReference soldierLvlRef, SpellLevelReference spellLvlRef)
    {
        if (unitInfoPanel == null)
        {
            unitInfoPanel = NGUITools.AddChild(gameObject, unitInfoPrefab).transform;
            unitInfoPanel.name = "UnitInfo";

            unitInfoPanelScript = unitInfoPanel.GetComponent<UnitInfoScript>();
        }
        else
        {
            NGUITools.SetActive(unitInfoPanel.gameObject, true);
        }

        // The Arab-suffixed detail objects are the ones that get filled. The plain spellDetail and
        // unitDetail are hidden on every call.
        spellDetail = unitInfoPanelScript.spellDetailArab;
        unitDetail = unitInfoPanelScript.unitDetailArab;
        unitDetailTable = unitInfoPanelScript.unitDetailTableArab;

        NGUITools.SetActive(unitInfoPanelScript.spellDetail.gameObject, false);
        NGUITools.SetActive(unitInfoPanelScript.unitDetail.gameObject, false);

        favoriteTarget = unitDetail.Find("01_FavoriteTarget");
        damageType = unitDetail.Find("02_DamageType");
        targets = unitDetail.Find("03_Targets");
        housingSpace = unitDetail.Find("04_HousingSpace");
        trainingTime = unitDetail.Find("05_TrainingTime");
        movementSpeed = unitDetail.Find("06_MovementSpeed");
        summonUnit = unitDetail.Find("07_SummonUnit");
        abilityDuration = unitDetail.Find("08_AbilityDuration");

        NGUITools.SetActive(upgradeListPanel.gameObject, false);

        NGUITools.SetActive(unitInfoPanelScript.btnBack.gameObject, true);

        // Existing bar rows are hidden here; the per-type update methods then spawn fresh rows
        // through SetInfoBar.
        HideAllInfoBar();

        unitInfoPanelScript.btnBack.target = gameObject;
        unitInfoPanelScript.btnBack.functionName = "ShowUpgradeList";
        unitInfoPanelScript.btnUpgradeMsg.target = gameObject;
        unitInfoPanelScript.btnUpgradeMsg.functionName = "UpgradeItem";

        // Clears any gray state left by a previously shown item before the hero check below
        // decides again.
        GrayScaleNGUI.SetNormal(unitInfoPanelScript.btnUpgrade.gameObject, true);

        bool isEnoughResource = false;

        if (soldierLvlRef != null)
        {
            selectedSpell = null;
            selectedSoldier = soldierLvlRef;

            // Same threshold as elsewhere: types 10 and above are dark units, with a dark-currency
            // price and the skill-button logic below.
            isDarkBarrack = (soldierLvlRef.type >= 10);

            if (isDarkBarrack)
            {
                btnSkillInfo = unitInfoPanelScript.transform.Find("SkillInfoButton").GetComponent<UIButtonMessage>();

                //OpenSkillInfoForTownHall
                if (soldierLvlRef.type == 14 || soldierLvlRef.type == 15)
                {
                    // Types 14 and 15 show the skill button, hide the back button and upgrade
                    // through UpgradeHeroAltar. building must be set for this branch, because its
                    // next level is checked immediately after.
                    NGUITools.SetActive(btnSkillInfo.gameObject, true);
                    NGUITools.SetActive(unitInfoPanelScript.btnBack.gameObject, false);
                    unitInfoPanelScript.btnUpgradeMsg.functionName = "UpgradeHeroAltar";

					//OpenSkillInfoForTownHall
					if (!building.nextLevelReference.PassTownHallRequireToUpgrade())
					{
                        // Only the look changes; the UpgradeHeroAltar binding stays in place.
                        GrayScaleNGUI.SetGrayScale(unitInfoPanelScript.btnUpgrade.gameObject, true);
					}
				}

                // For types 22 and 23, the skill button moves to a fixed spot and carries the
                // level that OpenSkillGolemAndWitch will load.
                if(soldierLvlRef.type == 22 || soldierLvlRef.type == 23) // Golem and Witch
                {
                
                    NGUITools.SetActive(btnSkillInfo.gameObject, true);
                    btnSkillInfo.transform.localPosition = new Vector3(405, 35, 0);

                    btnSkillInfo.target = gameObject;
                    btnSkillInfo.functionName = "OpenSkillGolemAndWitch";

                    if (selectedItemType == 22)
                    {
                        // When reached from OpenInfoPanel, the field soldierLevelRef is the same
                        // next-level reference as the parameter soldierLvlRef.
                        btnSkillInfo.inputParams = new object[] { soldierLevelRef.level };
                    }
                    else
                    {
                        btnSkillInfo.inputParams = new object[] { 1 };
                    }
                }
                else
                {
                    NGUITools.SetActive(btnSkillInfo.gameObject, false);
                }

                // Dark units show the dark-currency cost with the energy-drink sprite at 21x28.
                unitInfoPanelScript.btnUpgradeLabel.text = soldierLvlRef.upgradeCostDarkElixir.ToString();
                unitInfoPanelScript.btnUpgradeCurrencyIcon.spriteName = "Main_Icon_EnergyDrink";
                unitInfoPanelScript.btnUpgradeCurrencyIcon.width = 21;
                unitInfoPanelScript.btnUpgradeCurrencyIcon.height = 28;

                // Enough Elixir?
                if (HUDUser.Instance.CanPurchase(HUDUser.UseResource.DARK_WATER, (soldierLvlRef.upgradeCostDarkElixir)))
                {
                    isEnoughResource = true;
                }
            }
            else
            {
                unitInfoPanelScript.btnUpgradeMsg.functionName = "UpgradeItem";
                unitInfoPanelScript.btnUpgradeLabel.text = soldierLvlRef.upgradeCostElixir.ToString();
                unitInfoPanelScript.btnUpgradeCurrencyIcon.spriteName = "Main_Icon_Coffee";
                unitInfoPanelScript.btnUpgradeCurrencyIcon.width = 32;
                unitInfoPanelScript.btnUpgradeCurrencyIcon.height = 28;

                // Enough Elixir?
                if (HUDUser.Instance.CanPurchase(HUDUser.UseResource.WATER, (soldierLvlRef.upgradeCostElixir)))
                {
                    isEnoughResource = true;
                }
            }

            UpdateInfoPanelSoldier(soldierLvlRef);
        }
        else
        {
            selectedSpell = spellLvlRef;
            selectedSoldier = null;

            // Spells always cost the normal currency. The icon size is not reset here, so it keeps
            // whatever size the last soldier left.
            unitInfoPanelScript.btnUpgradeLabel.text = spellLvlRef.upgradeCostElixir.ToString();
            unitInfoPanelScript.btnUpgradeCurrencyIcon.spriteName = "Main_Icon_Coffee";

            // Enough Elixir?
            if (HUDUser.Instance.CanPurchase(HUDUser.UseResource.WATER, (spellLvlRef.upgradeCostElixir)))
            {
                isEnoughResource = true;
            }

            UpdateInfoPanelSpell(spellLvlRef);
        }

        if (isEnoughResource)
        {
            unitInfoPanelScript.btnUpgradeLabel.color = Color.white;
        }
        else
        {
            // Light red (250, 120, 120 out of 255) marks a cost the player cannot cover; white
            // means affordable.
            unitInfoPanelScript.btnUpgradeLabel.color = new Color(250f / 255f, 120f / 255f, 120f / 255f);
        }

        NGUITools.SetActive(this.gameObject, true);
        unitInfoPanelScript.infoBarTable.Reposition();

        // Applies only outside the hero-altar flow. The button is gray while the laboratory has a
        // start time and normal otherwise.
        if (building == null)
        {
            if (laboratory.startTime != null)
            {
                GrayScale.SetGrayScale(unitInfoPanelScript.btnUpgrade.gameObject, true);
            }
            else
            {
                GrayScale.SetNormal(unitInfoPanelScript.btnUpgrade.gameObject, true);
            }
        }
    }

    /// <summary>
    /// Fills the info panel for one spell level. Each bar treats the previous level as current and
    /// this level as next, scaled against the max level, so the "+" shows the gain from
    /// researching. Bars appear in the order that GetSpellBarTypes returns.
    /// </summary>
    void UpdateInfoPanelSpell(SpellLevelReference spellLvlRef)
    {
        NGUITools.SetActive(unitInfoPanelScript.noteInfo.gameObject, false);
        UIVariables.AddVar("level", spellLvlRef.level.ToString());

        title.ProcessString("PopupResearch_Title2");
        NGUITools.SetActive(unitInfoPanelScript.spellFullSprite.gameObject, true);
        NGUITools.SetActive(unitInfoPanelScript.unitFullSprite.gameObject, false);
		unitInfoPanelScript.spellFullSprite.spriteName = SoldierReference.unitFullSpriteName[spellLvlRef.type];
        unitInfoPanelScript.upgradeTimeLabel.text = Utils.GetTime(spellLvlRef.upgradeTimeHours * 3600);

        barTypes = UIPopupInfo.GetSpellBarTypes(spellLvlRef.type);
        // The previous reference is one level below the shown level; for example, showing level 3
        // compares against level 2.
        spellLevelPrevRef = SpellLevelReference.Get(spellLvlRef.type, spellLvlRef.level - 1);
        spellMaxLevelRef = SpellLevelReference.Get(spellLvlRef.type, spellLvlRef.spellRef.maxLevel);

        // The table's child list is emptied and laid out before the loop. Each SetInfoBar call
        // then adds its row and repositions again.
        unitInfoPanelScript.infoBarTable.children.Clear();
        unitInfoPanelScript.infoBarTable.Reposition();

        for (int i = 0; i < barTypes.Count; i++)
        {
            switch (barTypes[i])
            {
                case UIPopupInfo.BarType.COST_WATER:
                    {
                        SetInfoBar(false, i, barTypes[i], spellLevelPrevRef.buildCostElixir, spellLvlRef.buildCostElixir, spellMaxLevelRef.buildCostElixir);
                    }
                    break;
                case UIPopupInfo.BarType.DAMAGE_BOOST:
                    {
                        SetInfoBar(false, i, barTypes[i], spellLevelPrevRef.damageBoost, spellLvlRef.damageBoost, spellMaxLevelRef.damageBoost);
                    }
                    break;
                case UIPopupInfo.BarType.SPEED_BOOST:
                    {
                        SetInfoBar(false, i, barTypes[i], spellLevelPrevRef.speedBoost, spellLvlRef.speedBoost, spellMaxLevelRef.speedBoost);
                    }
                    break;
                case UIPopupInfo.BarType.SIZE_LIMIT:
                    {
                        SetInfoBar(false, i, barTypes[i], spellLevelPrevRef.sizeLimit, spellLvlRef.sizeLimit, spellMaxLevelRef.sizeLimit);
                    }
                    break;
                // Several bar types share one source value. Both time types read duration, and the
                // three effect types read totalEffect.
                case UIPopupInfo.BarType.REGEN_TIME_spell:
                case UIPopupInfo.BarType.SPELL_DURATION:
                    {
                        SetInfoBar(false, i, barTypes[i], spellLevelPrevRef.duration, spellLvlRef.duration, spellMaxLevelRef.duration);
                    }
                    break;
                case UIPopupInfo.BarType.TOTAL_HEAL:
                case UIPopupInfo.BarType.TOTAL_DAMAGE:
                case UIPopupInfo.BarType.DAMAGE_PER_SEC:
                    {
                        SetInfoBar(false, i, barTypes[i], spellLevelPrevRef.totalEffect, spellLvlRef.totalEffect, spellMaxLevelRef.totalEffect);
                    }
                    break;
            }
        }

        NGUITools.SetActive(unitDetail.gameObject, false);
        NGUITools.SetActive(spellDetail.gameObject, true);

		string spellTypeInfo = Localization.instance.Get("PopupCreateSpell_SpellInfo_EffectTypeLabel");

		// Types 16 and 17 replace the generic effect caption with the damage or heal caption.
		// Every other spell keeps the effect caption.
		if (spellLvlRef.type == 16) //Damage Spells
		{
			spellTypeInfo = Localization.instance.Get("PopupCreateSpell_SpellInfo_DamageTypeLabel");
		}
		else if (spellLvlRef.type == 17) //Healing Spells
		{
			spellTypeInfo = Localization.instance.Get("PopupCreateSpell_SpellInfo_HealTypeLabel");
		}

		// Reads the spellLevelRef field, not the parameter; both refer to the same spell when
		// reached from OpenInfoPanel.
		SpellReference currentSpellRef = spellLevelRef.spellRef;

        if (Localization.GetLanguageCode() != 1)
        {
            spellDetail.Find("TypeInfo").GetComponent<UILabel>().text = spellTypeInfo;
            spellDetail.Find("TimeInfo").GetComponent<UILabel>().text = Localization.instance.Get("PopupCreateSpell_SpellInfo_TimeToCreate");
            spellDetail.Find("TargetInfo").GetComponent<UILabel>().text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label3");

            spellDetail.Find("Type").GetComponent<UILabel>().text = Localization.instance.Get("DamageType_AREA_SPLASH");
            spellDetail.Find("Time").GetComponent<UILabel>().text = currentSpellRef.createTimeMin + Localization.instance.Get("Time_Minute");
            spellDetail.Find("Target").GetComponent<UILabel>().text = Localization.instance.Get("TargetType_TOTAL");

            //Only For Poison Spell
            if(spellLvlRef.type == 19){
                // Type 19 overwrites the target text with the ground target string, after the
                // generic one was written.
                spellDetail.Find("Target").GetComponent<UILabel>().text = Localization.instance.Get("TargetType_GROUND");
            }
        }
        else
        {
            spellDetail.Find("Type").GetComponent<UILabel>().text = spellTypeInfo;
            spellDetail.Find("Time").GetComponent<UILabel>().text = Localization.instance.Get("PopupCreateSpell_SpellInfo_TimeToCreate");
            spellDetail.Find("Target").GetComponent<UILabel>().text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label3");

            spellDetail.Find("TypeInfo").GetComponent<UILabel>().text = Localization.instance.Get("DamageType_AREA_SPLASH"); 
            spellDetail.Find("TimeInfo").GetComponent<UILabel>().text = currentSpellRef.createTimeMin + Localization.instance.Get("Time_Minute");
            spellDetail.Find("TargetInfo").GetComponent<UILabel>().text = Localization.instance.Get("TargetType_TOTAL");

            //Only For Poison Spell
            if(spellLvlRef.type == 19){
                spellDetail.Find("TargetInfo").GetComponent<UILabel>().text = Localization.instance.Get("TargetType_GROUND");
            }
        }
    }
    /// <summary>
    /// Fills the info panel for one soldier level: title, sprite, time, stat bars and detail rows.
    /// It then adds the hero extras for types 14 and 15, or adjusts row visibility for 21 and 24.
    /// The skill views reuse it, and isSkillInfoPopup picks which bar set GetUnitBarTypes returns.
    /// </summary>
    void UpdateInfoPanelSoldier(SoldierLevelReference soldierLvlRef)
    {
        isDarkBarrack = (soldierLvlRef.type >= 10);
        // Type 24 displays one more than its stored level. This pairs with the rule below, where
        // type 24 always compares against level 1.
        UIVariables.AddVar("level", soldierLvlRef.type == 24 ? (soldierLvlRef.level + 1).ToString() : soldierLvlRef.level.ToString());

        title.ProcessString("PopupResearch_Title2");
        NGUITools.SetActive(unitInfoPanelScript.spellFullSprite.gameObject, false);
        NGUITools.SetActive(unitInfoPanelScript.unitFullSprite.gameObject, true);
        unitInfoPanelScript.unitFullSprite.spriteName = SoldierReference.unitFullSpriteName[soldierLvlRef.type];

        // OpenSkillInfoForTownHall
        // In the case of the Hero Altars, display 'Production Time' = upgrade time of the building instead of actually training time
        if (building != null && isDarkBarrack)
        {
            // building == null - SoldierReference menus
            // building != null - building menu (Hero Altars)
            unitInfoPanelScript.upgradeTimeLabel.text = Utils.GetTime(building.nextLevelReference.buildTime);
        }
        else
        {
            unitInfoPanelScript.upgradeTimeLabel.text = Utils.GetTime(soldierLvlRef.upgradeTimeHours * 3600);
        }

        barTypes = UIPopupInfo.GetUnitBarTypes(soldierLvlRef.type, isSkillInfoPopup);
        // Type 24 always compares against level 1. Other types compare against one level below;
        // for example, level 4 compares with level 3.
        if (soldierLvlRef.type == 24)
        {
            soldierLevelPrevRef = SoldierLevelReference.Get(soldierLvlRef.type, 1);
        }
        else
        {
            soldierLevelPrevRef = SoldierLevelReference.Get(soldierLvlRef.type, soldierLvlRef.level - 1);
        }
        soldierMaxLevelRef = SoldierLevelReference.Get(soldierLvlRef.type, soldierLvlRef.soldierRef.maxLevel);

        // OpenSkillInfoForTownHall
        // Save a soldier's KING or QUEEN highest level reference
        SoldierLevelReference soldierLvlRefMax = SoldierLevelReference.Get(soldierLvlRef.type, soldierLvlRef.soldierRef.maxLevel); // 14 = King, 15 = Queen

        // OpenSkillInfoForTownHall
        // Get the skill's power & level
        HeroSkillReference heroSkillRef = HeroSkillReference.Get((soldierLvlRef.type == 14 ? 0 : 1), (soldierLvlRef.skillLevel == 0 ? 1 : soldierLvlRef.skillLevel));
        // Hero skill data is keyed by 0 for type 14 and by 1 for every other type, with a skill
        // level of 0 read as 1. For ordinary soldiers these rows are looked up, but they are used
        // only if GetUnitBarTypes lists hero-skill bars.
        HeroSkillReference heroSkillRefPrev = HeroSkillReference.Get((soldierLvlRef.type == 14 ? 0 : 1), (soldierLevelPrevRef.skillLevel == 0 ? 1 : soldierLevelPrevRef.skillLevel));
        // The max reference takes the raw skill level, without the 0-to-1 substitution used above.
        HeroSkillReference heroSkillRefMax = HeroSkillReference.Get((soldierLvlRef.type == 14 ? 0 : 1), soldierMaxLevelRef.skillLevel);

        for (int i = 0; i < barTypes.Count; i++)
        {
            switch (barTypes[i])
            {
                case UIPopupInfo.BarType.HIT_POINT:
                    {
                        SetInfoBar(false, i, barTypes[i], soldierLevelPrevRef.hitPoints, soldierLvlRef.hitPoints, soldierMaxLevelRef.hitPoints);
                    }
                    break;
                case UIPopupInfo.BarType.COST_WATER:
                    {
                        SetInfoBar(false, i, barTypes[i], soldierLevelPrevRef.trainingCostElixir, soldierLvlRef.trainingCostElixir, soldierMaxLevelRef.trainingCostElixir);
                    }
                    break;
                case UIPopupInfo.BarType.COST_DARK_WATER:
                    {
                        SetInfoBar(false, i, barTypes[i], soldierLevelPrevRef.trainingCostDarkElixir, soldierLvlRef.trainingCostDarkElixir, soldierMaxLevelRef.trainingCostDarkElixir);
                    }
                    break;
                case UIPopupInfo.BarType.REGEN_TIME:
                    {
                        SetInfoBar(false, i, barTypes[i], soldierLevelPrevRef.regenTimeMins, soldierLvlRef.regenTimeMins, soldierMaxLevelRef.regenTimeMins);
                    }
                    break;
                // The heal bar and both damage bars all read damagePerSec.
                case UIPopupInfo.BarType.HEAL:
                case UIPopupInfo.BarType.TOTAL_DAMAGE:
                case UIPopupInfo.BarType.DAMAGE_PER_SEC:
                    {
                        SetInfoBar(false, i, barTypes[i], soldierLevelPrevRef.damagePerSec, soldierLvlRef.damagePerSec, soldierMaxLevelRef.damagePerSec);
                    }
                    break;
                case UIPopupInfo.BarType.MAX_SUMMONED_UNITS:
                    {
                        SetInfoBar(false, i, barTypes[i], soldierLevelPrevRef.maxNumUnitSummoned, soldierLvlRef.maxNumUnitSummoned, soldierMaxLevelRef.maxNumUnitSummoned);
                    }
                    break;
                case UIPopupInfo.BarType.ABILITY_LEVEL:
                    {
                        SetInfoBar(false, i, barTypes[i], soldierLevelPrevRef.skillLevel, soldierLvlRef.skillLevel, soldierMaxLevelRef.skillLevel);
                    }
                    break;
                case UIPopupInfo.BarType.DAMAGE_INCREASE:
                    { SetInfoBar(false, i, barTypes[i], heroSkillRefPrev.damageIncrease, heroSkillRef.damageIncrease, heroSkillRefMax.damageIncrease); }
                    break;
                case UIPopupInfo.BarType.HEALTH_RECOVERY:
                    { SetInfoBar(false, i, barTypes[i], heroSkillRefPrev.healthRecovery, heroSkillRef.healthRecovery, heroSkillRefMax.healthRecovery); }
                    break;
                case UIPopupInfo.BarType.SPEED_INCREASE:
                    { SetInfoBar(false, i, barTypes[i], heroSkillRefPrev.speedIncrease, heroSkillRef.speedIncrease, heroSkillRefMax.speedIncrease); }
                    break;
                case UIPopupInfo.BarType.SUMMON_UNIT:
                    { SetInfoBar(false, i, barTypes[i], heroSkillRefPrev.numbSummonedUnit, heroSkillRef.numbSummonedUnit, heroSkillRefMax.numbSummonedUnit); }
                    break;
                case UIPopupInfo.BarType.ABILITY_TIME:
                    { SetInfoBar(false, i, barTypes[i], heroSkillRefPrev.duration, heroSkillRef.duration, heroSkillRefMax.duration); }
                    break;
                }
        }

        NGUITools.SetActive(spellDetail.gameObject, false);
        NGUITools.SetActive(unitDetail.gameObject, true);

        if (Localization.GetLanguageCode() != 1)
        {
            favoriteTarget.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_FavoriteTarget");
            damageType.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_DamageType");

            // An attackTarget of 2 gets its own caption key; any other value uses the generic
            // target caption.
            if(soldierLvlRef.soldierRef.attackTarget == 2)
            {
                targets.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_Targets");
            }
            else
            {
                targets.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("TextTarget");
            }

            housingSpace.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_HousingSpace");
            trainingTime.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_TrainingTime");
            movementSpeed.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_MovementSpeed");

            favoriteTarget.Find("Title").GetComponent<UILabel>().text = SoldierReference.GetPreferredTarget(soldierLvlRef.soldierRef);
            damageType.Find("Title").GetComponent<UILabel>().text = SoldierReference.GetDamageType(soldierLvlRef.soldierRef.damageType);
            targets.Find("Title").GetComponent<UILabel>().text = SoldierReference.GetTargets(soldierLvlRef.soldierRef.attackTarget);
            housingSpace.Find("Title").GetComponent<UILabel>().text = soldierLvlRef.soldierRef.housingSpace.ToString();
            trainingTime.Find("Title").GetComponent<UILabel>().text = Utils.GetTime(soldierLvlRef.soldierRef.trainingTimeSeconds);
            movementSpeed.Find("Title").GetComponent<UILabel>().text = soldierLvlRef.soldierRef.moveSpeed.ToString();

            // Note alignment and text variant also follow the language code. Other codes use
            // left-pivoted standard text, while code 1 uses right-pivoted alternate text.
            unitInfoPanelScript.noteLabel.GetComponent<UILabel>().pivot = UIWidget.Pivot.Left;
            unitInfoPanelScript.noteText.gameObject.SetActive(true);
            unitInfoPanelScript.noteTextArabic.gameObject.SetActive(false);
        }
        else
        {
            favoriteTarget.Find("Info").GetComponent<UILabel>().text = SoldierReference.GetPreferredTarget(soldierLvlRef.soldierRef);
            damageType.Find("Info").GetComponent<UILabel>().text = SoldierReference.GetDamageType(soldierLvlRef.soldierRef.damageType);
            targets.Find("Info").GetComponent<UILabel>().text = SoldierReference.GetTargets(soldierLvlRef.soldierRef.attackTarget);
            housingSpace.Find("Info").GetComponent<UILabel>().text = soldierLvlRef.soldierRef.housingSpace.ToString();
            trainingTime.Find("Info").GetComponent<UILabel>().text = Utils.GetTime(soldierLvlRef.soldierRef.trainingTimeSeconds);
            movementSpeed.Find("Info").GetComponent<UILabel>().text = soldierLvlRef.soldierRef.moveSpeed.ToString();

            favoriteTarget.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_FavoriteTarget");
            damageType.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_DamageType");

            if (soldierLvlRef.soldierRef.attackTarget == 2)
            {
                targets.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_Targets");
            }
            else
            {
                targets.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("TextTarget");
            }

            housingSpace.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_HousingSpace");
            trainingTime.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_TrainingTime");
            movementSpeed.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_MovementSpeed");

            unitInfoPanelScript.noteLabel.GetComponent<UILabel>().pivot = UIWidget.Pivot.Right;
            unitInfoPanelScript.noteText.gameObject.SetActive(false);
            unitInfoPanelScript.noteTextArabic.gameObject.SetActive(true);
        }

        // Hero types 14 and 15 hide training time and housing, show a town-hall note when the
        // altar cannot upgrade yet, and wire the skill button. building must be non-null here,
        // because its next level is read.
        if (soldierLvlRef.soldierRef.unitType == 14 || soldierLvlRef.soldierRef.unitType == 15)
        {
			//OpenSkillInfoForTownHall
			trainingTime.gameObject.SetActive(false);
			housingSpace.gameObject.SetActive(false);

            //OpenSkillInfoForTownHall
            if (!building.nextLevelReference.PassTownHallRequireToUpgrade())
            {
                //InformLableSetting	
                unitInfoPanelScript.noteInfo.gameObject.SetActive(true);
                // name and requiredLevel are registered before ProcessString so the note template
                // can substitute them.
                UIVariables.AddVar("name", Localization.instance.Get("TOWN_HALL_NAME"));
                UIVariables.AddVar("requiredLevel", building.nextLevelReference.townHallRequire + "");

                unitInfoPanelScript.noteLabel.ProcessString("PopupInfo_UpgradeInfo_NoteLabel");
            }
            else
            {
                unitInfoPanelScript.noteInfo.gameObject.SetActive(false);
            }

            // At level 5 or below, outside skill mode, the ability bar is replaced by an unlock
            // description. The row is found by the name SetInfoBar gives it, index plus type, so
            // the lookup works only when ABILITY_LEVEL is the fourth bar type.
            if (!isSkillInfoPopup && soldierLvlRef.level <= 5)
            {
                abilityProgressBar = unitInfoPanelScript.infoBarTable.transform.Find("3_ABILITY_LEVEL/ProgressBar");
                abilityProgressBarAdd = unitInfoPanelScript.infoBarTable.transform.Find("3_ABILITY_LEVEL/ProgressBarAdd");
                abilityLabel = unitInfoPanelScript.infoBarTable.transform.Find("3_ABILITY_LEVEL/Label").GetComponent<UILabel>();
                underlineSprite = unitInfoPanelScript.infoBarTable.transform.Find("3_ABILITY_LEVEL/Underline").GetComponent<UISprite>();

                underlineSprite.transform.localPosition = new Vector3(174f, -20f, 0f);
                underlineSprite.width = 320;
                abilityLabel.transform.localPosition = new Vector3(18f, -10f, 0f);

                NGUITools.SetActive(abilityProgressBar.gameObject, false);
                NGUITools.SetActive(abilityProgressBarAdd.gameObject, false);
                NGUITools.SetActive(underlineSprite.gameObject, true);

                abilityLabel.text = Localization.instance.Get("Ability_Unlock_Description");
            }

            btnSkillInfo = unitInfoPanelScript.transform.Find("SkillInfoButton").GetComponent<UIButtonMessage>();
            btnSkillInfo.target = gameObject;

            // In skill mode, the button closes the skill view and the note is hidden; otherwise
            // the button opens the skill view.
            if (isSkillInfoPopup)
            {
                btnSkillInfo.functionName = "CloseSkillInfo";
                NGUITools.SetActive(unitInfoPanelScript.noteInfo.gameObject, false);
            }
            else
            {
                btnSkillInfo.functionName = "OpenSkillInfo";
            }

            NGUITools.SetActive(btnSkillInfo.gameObject, true);
        }
        else
        {
            unitInfoPanelScript.noteInfo.gameObject.SetActive(false);

			// Types 21 and 24, the ones OpenSkillGolemAndWitch displays, hide training time and
			// housing. Every other soldier shows both rows.
			if(soldierLvlRef.type  == 21 || soldierLvlRef.type == 24) // Golem and Witch
			{
				trainingTime.gameObject.SetActive(false);
				housingSpace.gameObject.SetActive(false);
			}
			else
			{
				trainingTime.gameObject.SetActive(true);
				housingSpace.gameObject.SetActive(true);
			}
        }

        unitDetailTable.Reposition();
    }

    /// <summary>
    /// Skill view for hero types 14 and 15, bound by name from UpdateInfoPanelSoldier. It turns
    /// skill mode on, clears the bars, rebinds the back and skill buttons to CloseSkillInfo, and
    /// fills the summon and duration rows. It hides the upgrade button, shows the direction and
    /// inform labels, redraws and swaps the sprite. It works from soldierLevelRef and
    /// soldierLevelPrevRef as the last UpdateInfoPanelSoldier call left them.
    /// </summary>
    void OpenSkillInfo()
    {
        isSkillInfoPopup = true;
        unitInfoPanelScript.infoBarTable.ClearChildren();

        int itemType = soldierLevelRef.soldierRef.unitType;
        // Keyed by 0 for type 14 and by 1 otherwise, as in UpdateInfoPanelSoldier.
        HeroSkillReference heroSkillRef = HeroSkillReference.Get((itemType == 14 ? 0 : 1), (soldierLevelPrevRef.skillLevel == 0 ? 1 : soldierLevelRef.skillLevel));

        btnBack = unitInfoPanel.Find("BtnBack").gameObject.GetComponent<UIButtonMessage>();
        btnBack.target = gameObject;
        btnBack.functionName = "CloseSkillInfo";
        NGUITools.SetActive(btnBack.gameObject, true);

        btnSkillInfo = unitInfoPanelScript.transform.Find("SkillInfoButton").GetComponent<UIButtonMessage>();
        btnSkillInfo.target = gameObject;
        btnSkillInfo.functionName = "CloseSkillInfo";

        if (Localization.GetLanguageCode() != 1)
        {
            unitInfoPanelScript.transform.Find("DetailTable/UnitDetailArab/07_SummonUnit/Info").GetComponent<UILabel>().text = Localization.instance.Get("Summon_Unit");
            unitInfoPanelScript.transform.Find("DetailTable/UnitDetailArab/07_SummonUnit/Title").GetComponent<UILabel>().text = itemType == 14 ? Localization.instance.Get("Soldier_BARBARIAN_NAME") : Localization.instance.Get("Soldier_ARCHER_NAME");

            unitInfoPanelScript.transform.Find("DetailTable/UnitDetailArab/08_AbilityDuration/Info").GetComponent<UILabel>().text = Localization.instance.Get("Ability_Duration_Label");

            if (itemType == 14)
            {
                NGUITools.SetActive(abilityDuration.gameObject, true);
                // The duration is divided by 1000 and registered as firstValue for the
                // ABILITY_DURATION template, before ProcessString reads it.
                UIVariables.AddVar("firstValue", (heroSkillRef.duration / 1000).ToString());
                unitInfoPanelScript.transform.Find("DetailTable/UnitDetailArab/08_AbilityDuration/Title").GetComponent<StringProcessor>().ProcessString("ABILITY_DURATION");
            }
            else
            {
                NGUITools.SetActive(abilityDuration.gameObject, false);
            }
        }
        else
        {
            unitInfoPanelScript.transform.Find("DetailTable/UnitDetailArab/07_SummonUnit/Title").GetComponent<UILabel>().text = Localization.instance.Get("Summon_Unit");
            unitInfoPanelScript.transform.Find("DetailTable/UnitDetailArab/07_SummonUnit/Info").GetComponent<UILabel>().text = itemType == 14 ? Localization.instance.Get("Soldier_BARBARIAN_NAME") : Localization.instance.Get("Soldier_ARCHER_NAME");

            unitInfoPanelScript.transform.Find("DetailTable/UnitDetailArab/08_AbilityDuration/Title").GetComponent<UILabel>().text = Localization.instance.Get("Ability_Duration_Label");

            if (itemType == 14)
            {
                NGUITools.SetActive(abilityDuration.gameObject, true);
                UIVariables.AddVar("firstValue", (heroSkillRef.duration / 1000).ToString());
                unitInfoPanelScript.transform.Find("DetailTable/UnitDetailArab/08_AbilityDuration/Info").GetComponent<StringProcessor>().ProcessString("ABILITY_DURATION");
            }
            else
            {
                NGUITools.SetActive(abilityDuration.gameObject, false);
            }
        }

        NGUITools.SetActive(unitInfoPanelScript.transform.Find("BtnUpgrade").gameObject, false);
        NGUITools.SetActive(unitInfoPanelScript.transform.Find("DirectionLabel").gameObject, true);

        if (itemType == 14)
        {
            unitInfoPanelScript.transform.Find("DirectionLabel").gameObject.GetComponent<StringProcessor>().ProcessString("Direction_Upgrade_King");
        }
        else
        {
            unitInfoPanelScript.transform.Find("DirectionLabel").gameObject.GetComponent<StringProcessor>().ProcessString("Direction_Upgrade_Queen");
        }

        NGUITools.SetActive(unitInfoPanelScript.transform.Find("InformLabel").gameObject, true);

        // A skill level of 0 or below asks the player to upgrade. A unit level that is a multiple
        // of 5 names that level. Otherwise the label names (skill level + 1) * 5; for example,
        // skill level 2 gives 15.
        if (soldierLevelRef.skillLevel <= 0)
        {
            unitInfoPanelScript.transform.Find("InformLabel").gameObject.GetComponent<UILabel>().text = Localization.instance.Get("Upgrade_To_Unlock_Ability");
        }
        else if (soldierLevelRef.level % 5 == 0)
        {
            unitInfoPanelScript.transform.Find("InformLabel").gameObject.GetComponent<UILabel>().text = StringProcessor.GetProcessString("PopupTraining_InformLevelLabel", new string[]{"unitLevel"},  new string[]{soldierLevelRef.level.ToString()});
        }
        else
        {
            unitInfoPanelScript.transform.Find("InformLabel").gameObject.GetComponent<UILabel>().text = StringProcessor.GetProcessString("PopupTraining_InformLevelLabel", new string[]{ "unitLevel"}, new string[]{ ((soldierLevelRef.skillLevel + 1) * 5).ToString()});
        }

        // Hides the stat rows the fields currently point to and shows the summon row in their
        // place.
        NGUITools.SetActive(favoriteTarget.gameObject, false);
        NGUITools.SetActive(damageType.gameObject, false);
        NGUITools.SetActive(targets.gameObject, false);
        NGUITools.SetActive(movementSpeed.gameObject, false);
        NGUITools.SetActive(summonUnit.gameObject, true);

        UpdateInfoPanelSoldier(soldierLevelRef);
        unitDetailTable.Reposition();
        if (unitInfoPanelScript.unitFullSprite != null)
            unitInfoPanelScript.unitFullSprite.spriteName = itemType == 14 ? "Training_Info_MonkeySkill" : "Training_Info_LanrerixTankSkill";
    }

    /// <summary>
    /// Undoes OpenSkillInfo. It leaves skill mode, hides the back button, rebinds the skill button
    /// to OpenSkillInfo, and restores the upgrade button and stat rows. It hides the summon and
    /// duration rows, redraws, and restores the unit's normal sprite for its type.
    /// </summary>
    void CloseSkillInfo()
    {
        isSkillInfoPopup = false;
        unitInfoPanelScript.infoBarTable.ClearChildren();
        int itemType = soldierLevelRef.soldierRef.unitType;

        btnBack = unitInfoPanel.Find("BtnBack").gameObject.GetComponent<UIButtonMessage>();
        NGUITools.SetActive(btnBack.gameObject, false);

        btnSkillInfo = unitInfoPanelScript.transform.Find("SkillInfoButton").GetComponent<UIButtonMessage>();
        btnSkillInfo.target = gameObject;
        btnSkillInfo.functionName = "OpenSkillInfo";

        NGUITools.SetActive(unitInfoPanelScript.transform.Find("BtnUpgrade").gameObject, true);
        NGUITools.SetActive(unitInfoPanelScript.transform.Find("DirectionLabel").gameObject, false);
        NGUITools.SetActive(unitInfoPanelScript.transform.Find("InformLabel").gameObject, false);

        NGUITools.SetActive(favoriteTarget.gameObject, true);
        NGUITools.SetActive(damageType.gameObject, true);
        NGUITools.SetActive(targets.gameObject, true);
        NGUITools.SetActive(movementSpeed.gameObject, true);
        NGUITools.SetActive(summonUnit.gameObject, false);
        NGUITools.SetActive(abilityDuration.gameObject, false);

        UpdateInfoPanelSoldier(soldierLevelRef);
        unitDetailTable.Reposition();
        if (unitInfoPanelScript.unitFullSprite != null)
            unitInfoPanelScript.unitFullSprite.spriteName = SoldierReference.unitFullSpriteName[itemType];
    }
    /// <summary>
    /// Spawns one pooled row named index_type under the info table and sets its icon from the type.
    /// The label template receives the current value, the gain and a "+" joiner. Two sliders show
    /// the bar: the base at current/max and the overlay at next/max, so the visible difference is
    /// the gain from researching.
    /// </summary>
    void SetInfoBar(bool isSoldier, int i, UIPopupInfo.BarType type, float currentValue, float nextValue, float maxValue)
    {
        UnityEngine.Transform infoBarRow = MyPoolManager.Spawn("InfoBarRow", false, true, Vector3.zero);
        infoBarRow.name = i + "_" + type;
        NGUITools.AddChildNoInstantiate(unitInfoPanelScript.infoBarTable.gameObject, infoBarRow.gameObject);

		UISlider progressBarAdd = infoBarRow.Find("ProgressBarAdd").GetComponent<UISlider>();
		NGUITools.SetActive(progressBarAdd.gameObject, true);
		UISlider progressBar = infoBarRow.Find("ProgressBar").GetComponent<UISlider>();
        UISprite icon = infoBarRow.Find("Icon").GetComponent<UISprite>();
        UILabel barLabel = infoBarRow.Find("Label").gameObject.GetComponent<UILabel>();

        icon.spriteName = UIPopupInfo.iconArray[(int)type];
        // ABILITY_TIME values are divided by 1000 for both the text and the bars, and are not
        // rounded.
        if (type == UIPopupInfo.BarType.ABILITY_TIME)
        {
            UIVariables.AddVar("firstValue", (currentValue / 1000).ToString());
            if ((nextValue - currentValue) != 0)
            {
                UIVariables.AddVar("secondValue", ((nextValue - currentValue) / 1000).ToString());
            }
            else
            {
                UIVariables.AddVar("secondValue", string.Empty);
            }

            if ((nextValue - currentValue) != 0)
            {
                UIVariables.AddVar("connectCharacter", "+");
            }
            else
            {
                UIVariables.AddVar("connectCharacter", string.Empty);
            }

            // The template key is InfoBarRow_ plus the upper-cased type name, so each bar type
            // needs a matching localized string.
            barLabel.gameObject.GetComponent<StringProcessor>().ProcessString("InfoBarRow_" + type.ToString().ToUpper());

            progressBar.sliderValue = Utils.GetBarWidth(currentValue / 1000, maxValue / 1000);
            progressBarAdd.sliderValue = Utils.GetBarWidth(nextValue / 1000, maxValue / 1000);
        }
        else
        {
            // Other types are rounded for display. For example, current 10.4 and next 13.2 show 10
            // with "+" and 3. When the values are equal, the gain and the joiner are both left
            // empty.
            UIVariables.AddVar("firstValue", Mathf.Round(currentValue).ToString());
            if ((nextValue - currentValue) != 0)
            {
                UIVariables.AddVar("secondValue", Mathf.Round(nextValue - currentValue).ToString());
            }
            else
            {
                UIVariables.AddVar("secondValue", string.Empty);
            }

            if ((nextValue - currentValue) != 0)
            {
                UIVariables.AddVar("connectCharacter", "+");
            }
            else
            {
                UIVariables.AddVar("connectCharacter", string.Empty);
            }


            barLabel.gameObject.GetComponent<StringProcessor>().ProcessString("InfoBarRow_" + type.ToString().ToUpper());

            progressBar.sliderValue = Utils.GetBarWidth(currentValue, maxValue);
            progressBarAdd.sliderValue = Utils.GetBarWidth(nextValue, maxValue);
        }

        unitInfoPanelScript.infoBarTable.Reposition();
    }
    /// <summary>
    /// Deactivates every row currently under the info table; it does not despawn or destroy them.
    /// </summary>
    private void HideAllInfoBar()
    {
        foreach (Transform child in unitInfoPanelScript.infoBarTable.transform)
        {
            NGUITools.SetActive(child.gameObject, false);
        }
    }
    /// <summary>
    /// DestroyImmediate removes each child at once rather than at the end of the frame.
    /// </summary>
    void ClearChildren(Transform target)
    {
        foreach (Transform child in target)
        {
            UnityEngine.Object.DestroyImmediate(child.gameObject);
        }
    }

    /// <summary>
    /// Walks every child of the star table except the last. Indexes below both maxLevel and
    /// currentLevel stay active, and all others are hidden. For example, with 8 children, max 5 and
    /// current 3, children 0 to 2 show, 3 to 6 hide, and child 7 is untouched.
    /// </summary>
    void DisplayStarLevel(UITable tempStarTable, int currentLevel, int maxLevel)
    {
        for (int i = 0; i < tempStarTable.transform.childCount - 1; i++)
        {
            if (i < maxLevel)
            {
                NGUITools.SetActive(tempStarTable.transform.GetChild(i).gameObject, true);

                if (i < currentLevel)
                {
                    NGUITools.SetActive(tempStarTable.transform.GetChild(i).gameObject, true);
                }
                else
                {
                    NGUITools.SetActive(tempStarTable.transform.GetChild(i).gameObject, false);
                }
            }
            else
            {
                NGUITools.SetActive(tempStarTable.transform.GetChild(i).gameObject, false);
            }
        }
    }

    public UIPopupResearch()
    {
    }

    /// <summary>
    /// Refreshes one grid icon. At max level it shows the max badge and stars, and grays the icon
    /// once, using isGrayScaled to avoid graying it again. Otherwise it hides the badge and hands
    /// off to the soldier or spell variant. Exactly one reference should be non-null.
    /// </summary>
    void ChangeItemInfo(Transform item, SoldierLevelReference soldierLvlRef, SpellLevelReference spellLvlRef, bool isMaxLevel = false)
    {
        upgradeUnitIconScript = item.GetComponent<UpgradeUnitIconScript>();

        if (isMaxLevel)
        {
            NGUITools.SetActive(upgradeUnitIconScript.maxLevel, true);
            NGUITools.SetActive(upgradeUnitIconScript.matchRequire, false);
            NGUITools.SetActive(upgradeUnitIconScript.notMatchRequire, false);

            int currentLevel;
            if (soldierLvlRef != null)
            {
                currentLevel = UnitTrainingManager.GetUnitLevel(soldierLvlRef.type);
            }
            else
            {
                currentLevel = UnitTrainingManager.GetUnitLevel(spellLvlRef.type);
            }

            if (soldierLvlRef != null)
            {
                DisplayStarLevel(upgradeUnitIconScript.starIcons, currentLevel, soldierLvlRef.soldierRef.maxLevel);
            }
            else
            {
                DisplayStarLevel(upgradeUnitIconScript.starIcons, currentLevel, spellLvlRef.spellRef.maxLevel);
            }

            if (!upgradeUnitIconScript.isGrayScaled)
            {
                GrayScale.SetGrayScale(item.gameObject, true);
                upgradeUnitIconScript.isGrayScaled = true;
            }
        }
        else
        {
            NGUITools.SetActive(upgradeUnitIconScript.maxLevel, false);

            if (soldierLvlRef != null)
            {
                ChangeItemInfoSoldier(item, soldierLvlRef);
            }
            else
            {
                this.ChangeItemInfoSpell(item, spellLvlRef);
            }
        }
    }

    /// <summary>
    /// The icon is locked when there is no spell factory or the factory is still in its first
    /// build. Otherwise the factory level decides unlocking, and the lab level decides whether the
    /// price or a level requirement is shown. The isGrayScaled flags track the visual state, so
    /// SetNormal runs only on widgets that were grayed before.
    /// </summary>
    void ChangeItemInfoSpell(Transform item, SpellLevelReference spellLvlRef)
    {
        upgradeUnitIconScript = item.GetComponent<UpgradeUnitIconScript>();
        tempBuilding = ObjectManager.Instance.GetBuilding(TileObject.Type.SPELL_FACTORY);

        if (tempBuilding == null || tempBuilding.UnderConstructionFirstBuild())
        {
            NGUITools.SetActive(upgradeUnitIconScript.unlockedPanel, false);
            upgradeUnitIconScript.itemBtnMessage.enabled = false;
            upgradeUnitIconScript.itemBtnScale.enabled = false;

            GrayScale.SetGrayScale(upgradeUnitIconScript.unitIcon.gameObject, true);
            upgradeUnitIconScript.isGrayScaled = true;
        }
        else if (spellLvlRef.Unlocked(tempBuilding.reference.level))
        {
            NGUITools.SetActive(upgradeUnitIconScript.unlockedPanel, true);
            upgradeUnitIconScript.itemBtnMessage.enabled = true;
            upgradeUnitIconScript.itemBtnScale.enabled = true;

            int currentLevel = UnitTrainingManager.GetUnitLevel(spellLvlRef.type);
            DisplayStarLevel(upgradeUnitIconScript.starIcons, currentLevel, spellLvlRef.spellRef.maxLevel);

            // The price is black by default and turns red when the player cannot pay it.
            upgradeUnitIconScript.priceLabel.color = Color.black;
            if (!HUDUser.Instance.CanPurchase(HUDUser.UseResource.WATER, spellLvlRef.upgradeCostElixir))
            {
                upgradeUnitIconScript.priceLabel.color = Color.red;
            }

            if (spellLvlRef.CanUpgrade(laboratory.reference.level))
            {
                NGUITools.SetActive(upgradeUnitIconScript.matchRequire.gameObject, true);
                NGUITools.SetActive(upgradeUnitIconScript.notMatchRequire.gameObject, false);
                // N0 formats with group separators and no decimals, so 12500 becomes 12,500 in an
                // English culture.
                upgradeUnitIconScript.priceLabel.text = spellLvlRef.upgradeCostElixir.ToString("N0");

                // Icons are grayed only while research is running and belongs to a different item;
                // the item in progress stays normal.
                if (laboratory.startTime != null && laboratory.endTime != null && !laboratory.IsUpgradingThis(spellLvlRef.type))
                {
                    GrayScale.SetGrayScale(upgradeUnitIconScript.unlockedPanel.gameObject, true);
                    upgradeUnitIconScript.isGrayScaledUnlockedPanel = true;

                    GrayScale.SetGrayScale(upgradeUnitIconScript.unitIcon.gameObject, true);
                    upgradeUnitIconScript.isGrayScaled = true;
                }
                else
                {
                    if (upgradeUnitIconScript.isGrayScaledUnlockedPanel)
                    {
                        GrayScale.SetNormal(upgradeUnitIconScript.unlockedPanel.gameObject, true);
                        upgradeUnitIconScript.isGrayScaledUnlockedPanel = false;
                    }
                    if (upgradeUnitIconScript.isGrayScaled)
                    {
                        GrayScale.SetNormal(upgradeUnitIconScript.unitIcon.gameObject, true);
                        upgradeUnitIconScript.isGrayScaled = false;
                    }
                }
            }
            else
            {
                NGUITools.SetActive(upgradeUnitIconScript.matchRequire.gameObject, false);
                NGUITools.SetActive(upgradeUnitIconScript.notMatchRequire.gameObject, true);
                UIVariables.AddVar("level", spellLvlRef.labLevelReq.ToString());
                upgradeUnitIconScript.levelReqLabel.text = StringProcessor.GetProcessString("FlyText_Laboratory_LevelRequired");

                GrayScale.SetGrayScale(upgradeUnitIconScript.unlockedPanel.gameObject, true);
                upgradeUnitIconScript.isGrayScaledUnlockedPanel = true;

                GrayScale.SetGrayScale(upgradeUnitIconScript.unitIcon.gameObject, true);
                upgradeUnitIconScript.isGrayScaled = true;
            }
        }
        else
        {
            NGUITools.SetActive(upgradeUnitIconScript.unlockedPanel.gameObject, false);
            upgradeUnitIconScript.itemBtnMessage.enabled = false;
            upgradeUnitIconScript.itemBtnScale.enabled = false;

            GrayScale.SetGrayScale(upgradeUnitIconScript.unitIcon.gameObject, true);
            upgradeUnitIconScript.isGrayScaled = true;
        }
    }

    /// <summary>
    /// Unlike the spell variant, this uses the highest-level barrack or dark barrack. A building in
    /// its first construction counts as level 0 for the unlock check rather than locking the icon
    /// outright.
    /// </summary>
    void ChangeItemInfoSoldier(Transform item, SoldierLevelReference soldierLvlRef)
    {
        //This function is for Barrack
        upgradeUnitIconScript = item.GetComponent<UpgradeUnitIconScript>();

        // OpenSkillInfoForTownHall
        // The difference between dark barrack and barrack is
        // that the dark barrack is upgraded when the appropriate hero altar is upgraded
        // To check whether dark barrack is unlocked,
        // get highest level building instead of the first built building via ObjectManager.Instance.GetBuilding
        if (soldierLvlRef.type >= 10)
        {
            isDarkBarrack = true;
            // Dark types read the dark barrack, other types the normal barrack. isDarkBarrack, set
            // here, picks the currency below.
            tempBuilding = ObjectManager.Instance.GetHighestLevelBuilding(TileObject.Type.DARK_BARRACK);
        }
        else
        {
            isDarkBarrack = false;
            tempBuilding = ObjectManager.Instance.GetHighestLevelBuilding(TileObject.Type.BARRACK);
        }

        //INFO: RESEARCH - if player doesn't have a barrack this if else condition gonna work
        if (tempBuilding == null)
        {
            NGUITools.SetActive(upgradeUnitIconScript.unlockedPanel.gameObject, false);
            upgradeUnitIconScript.itemBtnMessage.enabled = false;
            upgradeUnitIconScript.itemBtnScale.enabled = false;

            GrayScale.SetGrayScale(upgradeUnitIconScript.unitIcon.gameObject, true);
            upgradeUnitIconScript.isGrayScaled = true;
        }
        else if (soldierLvlRef.Unlocked(tempBuilding.UnderConstructionFirstBuild() ? 0 : tempBuilding.reference.level))
        {
            NGUITools.SetActive(upgradeUnitIconScript.unlockedPanel.gameObject, true);
            upgradeUnitIconScript.itemBtnMessage.enabled = true;
            upgradeUnitIconScript.itemBtnScale.enabled = true;

            int currentLevel = UnitTrainingManager.GetUnitLevel(soldierLvlRef.type);
            DisplayStarLevel(upgradeUnitIconScript.starIcons, currentLevel, soldierLvlRef.soldierRef.maxLevel);
            if (soldierLvlRef.CanUpgrade(laboratory.reference.level))
            {
                NGUITools.SetActive(upgradeUnitIconScript.matchRequire, true);
                NGUITools.SetActive(upgradeUnitIconScript.notMatchRequire, false);

                upgradeUnitIconScript.priceLabel.color = Color.black;
                // Only the check for the matching currency can fire, and both paint the same red.
                if (!isDarkBarrack && !HUDUser.Instance.CanPurchase(HUDUser.UseResource.WATER, soldierLvlRef.upgradeCostElixir))
                {
                    upgradeUnitIconScript.priceLabel.color = new Color(1f, 0, 0, 1);
                }
                if (isDarkBarrack && !HUDUser.Instance.CanPurchase(HUDUser.UseResource.DARK_WATER, soldierLvlRef.upgradeCostDarkElixir))
                {
                    upgradeUnitIconScript.priceLabel.color = new Color(1f, 0, 0, 1);
                }

                if (isDarkBarrack)
                {
                    upgradeUnitIconScript.priceLabel.text = soldierLvlRef.upgradeCostDarkElixir.ToString("N0");
                }
                else
                {
                    upgradeUnitIconScript.priceLabel.text = soldierLvlRef.upgradeCostElixir.ToString("N0");
                }

                if (laboratory.startTime != null && laboratory.endTime != null && !laboratory.IsUpgradingThis(soldierLvlRef.type))
                {
                    GrayScale.SetGrayScale(upgradeUnitIconScript.unlockedPanel.gameObject, true);
                    upgradeUnitIconScript.isGrayScaledUnlockedPanel = true;

                    GrayScale.SetGrayScale(upgradeUnitIconScript.unitIcon.gameObject, true);
                    upgradeUnitIconScript.isGrayScaled = true;
                }
                else
                {
                    if (upgradeUnitIconScript.isGrayScaledUnlockedPanel)
                    {
                        GrayScale.SetNormal(upgradeUnitIconScript.unlockedPanel.gameObject, true);
                        upgradeUnitIconScript.isGrayScaledUnlockedPanel = false;
                    }

                    if (upgradeUnitIconScript.isGrayScaled)
                    {
                        GrayScale.SetNormal(upgradeUnitIconScript.unitIcon.gameObject, true);
                        upgradeUnitIconScript.isGrayScaled = false;
                    }
                }

            }
            else
            {
                NGUITools.SetActive(upgradeUnitIconScript.matchRequire, false);
                NGUITools.SetActive(upgradeUnitIconScript.notMatchRequire, true);
                UIVariables.AddVar("level", soldierLvlRef.labLevelRequire.ToString());
                upgradeUnitIconScript.levelReqLabel.text = StringProcessor.GetProcessString("FlyText_Laboratory_LevelRequired");

                GrayScale.SetGrayScale(upgradeUnitIconScript.unlockedPanel.gameObject, true);
                upgradeUnitIconScript.isGrayScaledUnlockedPanel = true;

                GrayScale.SetGrayScale(upgradeUnitIconScript.unitIcon.gameObject, true);
                upgradeUnitIconScript.isGrayScaled = true;
            }
        }
        else
        {
            NGUITools.SetActive(upgradeUnitIconScript.unlockedPanel, false);
            upgradeUnitIconScript.itemBtnMessage.enabled = false;
            upgradeUnitIconScript.itemBtnScale.enabled = false;

            GrayScale.SetGrayScale(upgradeUnitIconScript.unitIcon.gameObject, true);
            upgradeUnitIconScript.isGrayScaled = true;
        }
    }

    /// <summary>
    /// Main refresh. When the list is visible, it updates the title and in-progress panel from the
    /// laboratory and rebuilds every icon from current unit levels. Otherwise, if an icon was
    /// selected earlier, it reopens that item's info panel so costs and affordability are
    /// recomputed.
    /// </summary>
    public void UpdateOnOpen()
    {
        NGUITools.SetActive(thisTransform.gameObject, true);

        if (upgradeListPanel.gameObject.active)
        {
            this.researchItemList.repositionNow = true;

            // Research counts as running only when both startTime and endTime are set, the same
            // test used by ShowUpgradeList and the icon graying.
            if (laboratory.startTime != null && laboratory.endTime != null)
            {
                title.ProcessString("PopupResearch_Title3");

                if (laboratory.isSpell)
                {
					upgradingUnitIcon.spriteName = SoldierReference.unitFullSpriteName[laboratory.upgradingSpell.type];

                    upgradingUnitName.gameObject.GetComponent<UILabel>().text =  Localization.instance.Get(((SpellReference.Type)laboratory.upgradingSpell.spellRef.type).ToString().ToUpper() + "_NAME") + " <" + Localization.instance.Get("TextLevel") + " " + laboratory.upgradingSpell.level + ">";
                }
                else
                {
                    upgradingUnitIcon.spriteName = SoldierReference.unitFullSpriteName[laboratory.upgradingSoldier.type];
					upgradingUnitIcon.width = 160;
					upgradingUnitIcon.height = 160;

                    upgradingUnitName.gameObject.GetComponent<UILabel>().text =  Localization.instance.Get("Soldier_" + ((SoldierReference.UnitType)laboratory.upgradingSoldier.type).ToString().ToUpper() + "_NAME") + " <" + Localization.instance.Get("TextLevel") + " " + laboratory.upgradingSoldier.level + ">";
                }

                // The time text comes from the laboratory. The laboratory also holds this same
                // label through totalTimeLabel, which Open assigned.
                upgradingTotalTime.text = laboratory.GetUpgradingTimeLeft(4);
                laboratory.UpdatePopupUpgradingTime();

                NGUITools.SetActive(upgradingPanel.gameObject, true);
                NGUITools.SetActive(noUpgradingPanel.gameObject, false);
                NGUITools.SetActive(noUpgradingPanel.gameObject, false);
            }
            else
            {
                title.ProcessString("PopupResearch_Title1");

                NGUITools.SetActive(upgradingPanel.gameObject, false);
                NGUITools.SetActive(noUpgradingPanel.gameObject, true);
            }

            for (int i = 0; i < upgradeGrid.GetChildList().Count; i++)
            {
				// Each name is parsed back to its type as in OpenInfoPanel. The loop leaves
				// spellLevelRef and soldierLevelRef holding the last grid entries, which replaces
				// any earlier selection held in those fields.
				itemType = int.Parse(Utils.RemoveSortCharacters(upgradeGrid.GetChild(i).name));

                if (!SoldierReference.IsSoldier(itemType))
                {
					spellLevelRef = SpellLevelReference.Get(itemType, UnitTrainingManager.GetUnitLevel(itemType));

                    if (spellLevelRef.level == spellLevelRef.spellRef.maxLevel)
                    {
                        ChangeItemInfo(upgradeGrid.GetChild(i), null, spellLevelRef, true);
                    }
                    else
                    {
                        ChangeItemInfo(upgradeGrid.GetChild(i), null, SpellLevelReference.Get(itemType, UnitTrainingManager.GetUnitLevel(itemType) + 1));
                    }
                }
                else
                {
					soldierLevelRef = SoldierLevelReference.Get(itemType, UnitTrainingManager.GetUnitLevel(itemType));

                    if (soldierLevelRef.level == soldierLevelRef.soldierRef.maxLevel)
                    {
                        ChangeItemInfo(upgradeGrid.GetChild(i), soldierLevelRef, null, true);
                    }
                    else
                    {
                        ChangeItemInfo(upgradeGrid.GetChild(i), SoldierLevelReference.Get(itemType, UnitTrainingManager.GetUnitLevel(itemType) + 1), null);
                    }
                }
            }

            // Refreshes the panel so the icon and label changes above are redrawn.
            this.thisTransform.GetComponent<UIPanel>().Refresh();
			
        }
        else if (selectedUnit != null)
        {
            OpenInfoPanel(selectedUnit);
        }
    }

    /// <summary>
    /// laboratory must be set before this call. It receives the time and gem labels so it can
    /// update them while the popup is open, and ClosePopup takes them back.
    /// </summary>
    public override void Open()
    {
        base.Open();

        NGUITools.SetActive(upgradeListPanel.gameObject, true);

        laboratory.totalTimeLabel = upgradingTotalTime;
        laboratory.finishNowGemLabel = finishUpgradeLabel;

        this.UpdateOnOpen();
    }

    public void OpenUpgradeUnit()
    {
        base.Open();

		// building must be a BaseHeroAltar, because the cast result is used directly. This loads
		// the next level of the altar's unit and opens the info panel straight away, without going
		// through the list.
		soldierLevelRef = SoldierLevelReference.Get(((object)building as BaseHeroAltar).soldierLevelRef.type, ((object)building as BaseHeroAltar).soldierLevelRef.level + 1);
        UpdateInfoPanel(soldierLevelRef, null);
    }

    /// <summary>
    /// Destroys the popup object and clears UIPopup's reference to it after the base callback runs.
    /// </summary>
    public override void HandleClosePopupCallback()
    {
        base.HandleClosePopupCallback();

        Destroy(gameObject);
		UIPopup.Instance.popupResearch = null;
    }

    /// <summary>
    /// Clears the label references given to the laboratory in Open, and clears building, before
    /// base closing runs.
    /// </summary>
    public override void ClosePopup()
    {
        if (laboratory != null)
        {
            laboratory.totalTimeLabel = null;
            laboratory.finishNowGemLabel = null;
        }
        building = null;

        base.ClosePopup();
    }

    /// <summary>
    /// Handles the back key. From an info panel outside the hero-altar flow it returns to the list,
    /// and from the hero skill view it closes that view. Otherwise it closes the popup. The as-cast
    /// makes a null building and a non-altar building both count as outside the altar flow.
    /// </summary>
    public override void ClosePopupByBtnBack()
    {
        if (unitInfoPanel != null && unitInfoPanel.gameObject.activeSelf && ((object)building as BaseHeroAltar) == null)
        {
            ShowUpgradeList();
        }
        // OpenSkillInfoForTownHall
        // Open upgrade list when a back button is pressed at skill info of the Altar
        else if (btnBack != null && btnBack.gameObject.activeSelf && btnBack.functionName == "CloseSkillInfo")
        {
            CloseSkillInfo();
        }
        else
        {
            ClosePopup();
        }
    }

    /// <summary>
    /// Destroy this instance.
    /// </summary>
    public override void Destroy()
    {
        // Destroys the object only once thisTransform has been assigned, which Init does.
        if (thisTransform != null)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Fixed grid order that Init iterates: ten barrack units, then five spells, then five dark
    /// units.
    /// </summary>
    static SoldierReference.UnitType[] barrackUnits = new SoldierReference.UnitType[10] { SoldierReference.UnitType.BARBARIAN, SoldierReference.UnitType.ARCHER, SoldierReference.UnitType.GOBLIN, SoldierReference.UnitType.GIANT, SoldierReference.UnitType.WALL_BREAKER, SoldierReference.UnitType.BALLOON, SoldierReference.UnitType.WIZARD, SoldierReference.UnitType.HEALER, SoldierReference.UnitType.DRAGON, SoldierReference.UnitType.PEKKA };
    static SoldierReference.UnitType[] darkBarrackUnits = new SoldierReference.UnitType[5] { SoldierReference.UnitType.MINION, SoldierReference.UnitType.VALKYRIE, SoldierReference.UnitType.HOG_RIDER, SoldierReference.UnitType.GOLEM, SoldierReference.UnitType.WITCH };
    static SpellReference.Type[] spellList = new SpellReference.Type[5] { SpellReference.Type.LIGHTNING, SpellReference.Type.HEALING, SpellReference.Type.RAGE, SpellReference.Type.JUMP, SpellReference.Type.FREEZE };

    /// <summary>
    /// The last clicked icon. UpdateOnOpen reopens its info panel when the list is hidden.
    /// </summary>
    GameObject selectedUnit;
    Transform unitPrefab;

    UIButtonMessage btn;

    UITable researchItemList;
    UITable starTable;

    Transform upgradeListPanel;
    Transform upgradingPanel;
    Transform noUpgradingPanel;
    UISprite upgradingUnitIcon;
    UILabel upgradingUnitName;
    UILabel upgradingTotalTime;
    UIButtonMessage finishUpgradeMsg;
    UILabel finishUpgradeLabel;
    UILabel priceLabel;
    UIButtonMessage btnBack;

    Transform unitInfoPanel;
    Transform spellDetail;
    Transform unitDetail;
    UITable unitDetailTable;

    UISprite unitIcon;
    Transform favoriteTarget;
    Transform damageType;
    Transform targets;
    Transform housingSpace;
    Transform trainingTime;
    Transform movementSpeed;
    Transform summonUnit;
    Transform abilityDuration;
    Transform summonUnitTitle;
    Transform abilityDurationTitle;

    /// <summary>
    /// Scratch state shared across handlers. selectedItemType is set by OpenInfoPanel.
    /// spellLevelRef and soldierLevelRef are overwritten by OpenInfoPanel, DoUpgradeItem and the
    /// UpdateOnOpen loop, and later read by the skill views.
    /// </summary>
    int itemType;
    int selectedItemType;
    SpellLevelReference spellLevelRef;
    SoldierLevelReference soldierLevelRef;

    UIDraggableCamera draggableCamera;

    /// <summary>
    /// The temporary building tho check if unlocked.
    /// </summary>
    TileObject tempBuilding;
    UnityEngine.Transform unlockedPanel;
    UnityEngine.Transform matchRequirePanel;
    UnityEngine.Transform notMatchRequirePanel;

    UpgradeUnitIconScript upgradeUnitIconScript;

    bool isDarkBarrack;

    StringProcessor title;
	UIButtonMessage btnSkillInfo;
	bool isKingOrQueen;
    
	//OpenSkillInfoForTownHall
	Transform abilityProgressBar;
	Transform abilityProgressBarAdd;
	UILabel abilityLabel;
	UISprite underlineSprite;
    /// <summary>
    /// True while a skill view is shown. It changes which bars GetUnitBarTypes returns and
    /// suppresses the ability-unlock row.
    /// </summary>
    bool isSkillInfoPopup;

    List<UIPopupInfo.BarType> barTypes;

    /// <summary>
    /// Filled by the latest UpdateInfoPanelSpell or UpdateInfoPanelSoldier call; OpenSkillInfo
    /// reads soldierLevelPrevRef.
    /// </summary>
    SpellLevelReference spellLevelPrevRef;
    SoldierLevelReference soldierLevelPrevRef;
    SpellLevelReference spellMaxLevelRef;
    SoldierLevelReference soldierMaxLevelRef;

    Transform tempSprite;

    Vector3 barMaxSize;

    /// <summary>
    /// After UpdateInfoPanel, exactly one of these is non-null, and UpgradeItem branches on
    /// selectedSpell.
    /// </summary>
    SpellLevelReference selectedSpell;
    SoldierLevelReference selectedSoldier;

    /// <summary>
    /// Instantiated once by UpdateInfoPanel into unitInfoPanel, then reused.
    /// </summary>
    public GameObject unitInfoPrefab;
    UnitInfoScript unitInfoPanelScript;

    /// <summary>
    /// Parent of the spawned icons. UpdateOnOpen walks its children in order and parses each
    /// child's name.
    /// </summary>
    public UIGrid upgradeGrid;
}
