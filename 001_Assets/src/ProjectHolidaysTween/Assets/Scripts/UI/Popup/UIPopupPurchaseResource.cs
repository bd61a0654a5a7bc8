/*
 * Offers to buy a missing resource with gems. When the purchase succeeds, the popup finishes the
 * action that was blocked, chosen by the purchase type. Open reads the type, price, quantity and
 * any target object from popupData and fills the labels. EventConfirm checks gems and storage,
 * swaps the gems for the resource, logs the spend, and then runs the matching follow-up. Some
 * follow-ups close the popup at once, and others defer the work to a coroutine that waits one
 * frame.
 */
using System.Collections;
using UnityEngine;

public class UIPopupPurchaseResource : UIPopupNotEnough
{
    /// <summary>
    /// Selects which follow-up EventConfirm runs after the gems have been spent.
    /// </summary>
    public enum Type { RESOURCE, UPGRADE, UNIT, NEW_BUILDING, UPGRADE_ITEM, REMOVE_OBSTACLE, FIND_A_MATCH, CREATE_SPELL, RELOAD_XBOW, CREATE_CLAN, REARM, REARM_ALL, UPGRADE_WALLS, RELOAD_INFERNO_TOWER };

    private Type purchaseType;
    private GameObject unit;
    private BaseBarrack selectedBarrack;
    private int mQuantity;

    private SoldierLevelReference selectedSoldie;
    private SpellLevelReference selectedSpell;
    private SpellFactory spellFactory;

    /// <summary>
    /// Stays -1 unless the purchase type is UNIT.
    /// </summary>
    private int unitType = -1;

    UIButtonMessage btn;

    /// <summary>
    /// The quantity is kept XOR-masked with BuildingReference.random. For example, with random = 5,
    /// setting 100 stores 97, and reading XORs it back to 100. This round trip holds only while
    /// random does not change between the set and the get.
    /// </summary>
    private int quantity {
        get { return mQuantity ^ BuildingReference.random; }
        set { mQuantity = value ^ BuildingReference.random; }
    }

    public override void Open()
    {
		btn = thisTransform.Find("Camera/BtnClose").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "DoClosePopup";

        base.Open();

        // popupData layout: [0] purchase type, [1] target object, [2] resource type, [3] gem
        // price, [4] quantity, and [5] and [6] extra references that depend on the type.
        purchaseType = (Type)(int)popupData[0];
        price = (int)popupData[3];
        quantity = (int)popupData[4];
        switch (purchaseType) {
            case Type.UPGRADE:
            case Type.NEW_BUILDING:
            case Type.REMOVE_OBSTACLE:
            case Type.RELOAD_XBOW:
            case Type.REARM:
            case Type.RELOAD_INFERNO_TOWER:
                currentObj = (TileObject)popupData[1];
                break;
            case Type.UNIT:
                unit = (GameObject)popupData[1];
                selectedBarrack = (BaseBarrack)popupData[5];
                // The unit's name, after RemoveSortCharacters, must parse as an int, or int.Parse
                // throws.
                unitType = int.Parse(unit.name.RemoveSortCharacters());
                break;
            case Type.UPGRADE_ITEM:
                selectedSoldie = (SoldierLevelReference)popupData[5];
                selectedSpell = (SpellLevelReference)popupData[6];
                break;
            case Type.CREATE_SPELL:
                spellFactory = (SpellFactory)popupData[5];
                selectedSpell = (SpellLevelReference)popupData[6];
                break;
        }

        NGUITools.SetActive(openShopTreasure.gameObject, false);
        NGUITools.SetActive(finishNowPanel.gameObject, true);

        resourceType = (HUDUser.UseResource)(int)popupData[2];

        UIVariables.AddVar("resourceType", HUDUser.Instance.GetResourceName(resourceType, false));
        title.ProcessString("NotEnough_Title_PurchaseResource");

        UIVariables.AddVar("quantity", quantity.ToString("N0"));
        // resourceType is added again before the second label is processed, using the same value
        // as before the title.
        UIVariables.AddVar("resourceType", HUDUser.Instance.GetResourceName(resourceType, false));
        finishNowLabel.ProcessString("NotEnough_Label_PurchaseResource");

        finishNowBtnLabel.text = price.ToString();

        // The fight's unit list camera is turned off while the popup is open and turned back on in
        // HandleClosePopupCallback.
        if (FightUIManager.Instance != null)
        {
            FightUIManager.Instance.SetUnitListCamera(false);
        }
    }

    public override void EventConfirm()
    {
        // Taps made while a popup animation is running are ignored.
        if (Global.isAnimatingPopup)
            return;

        if (HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, price)) {
            // Storage is checked before any gems are taken, so a player who cannot store the
            // quantity loses nothing and only sees a warning.
            if (!HUDUser.Instance.CheckEnoughStorage(resourceType, quantity)) {
                UIVariables.AddVar("resourceType", HUDUser.Instance.GetResourceName(resourceType, false));
                HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_UpgradeResourceStorage", true), Color.red, 1f, 2f);
                ClosePopup();
                return;
            }

            // A zero or negative price closes the popup without charging and without running any
            // follow-up.
            if(price <= 0)
            {
                ClosePopup();
                return;
            }

            HUDUser.Instance.DeductResource(HUDUser.UseResource.GEM, price);
            HUDUser.Instance.AddResource(resourceType, quantity);

            // A tracking failure is only logged. The gems and the resource have already changed by
            // this point.
            try
            {
                GemTracking.AddGemUsed(GemTracking.BUY_RESOURCES, price, HUDUser.Instance.GetGem(), "resourceType: " + resourceType + " | quantity:" + quantity);
            }
            catch (System.ArgumentNullException argEx)
            {
                Debug.LogError("ArgumentNullException " + argEx.ToString());
            }
            catch(System.Exception ex)
            {
                Debug.LogError("Second ArgumentNullException " + ex.ToString());
            }
            switch (purchaseType) {
                case Type.CREATE_CLAN:
                    UIClanContent.Instance.EventCreate();
                    ClosePopup();
                    break;
                case Type.NEW_BUILDING:
                    // The builder check is deferred to a coroutine that closes the popup itself.
                    StartCoroutine(CheckFreeBuilder(Type.NEW_BUILDING));
                    break;
                case Type.UPGRADE:
                    StartCoroutine(CheckFreeBuilder(Type.UPGRADE));
                    break;
                case Type.UNIT:
                    bool canPurchase = true;
                    // If the barrack shown in the object info is the one selected, the unit is
                    // bought through the train-troops popup, which may refuse and leave this popup
                    // open. Otherwise the purchase goes through DoPurchaseUnit and the popup
                    // always closes.
                    if (UIObjectInfo.Instance.currentObj == selectedBarrack) {
                        if (unit == null) unit = UIPopup.Instance.popupTrainTroops.GetUnitGameObject(unitType);
                        canPurchase = UIPopup.Instance.popupTrainTroops.PurchaseUnit(unit, 1);
                    } else {
                        UIPopup.Instance.popupTrainTroops.DoPurchaseUnit(selectedBarrack, unitType, 1);
                    }
                    if (canPurchase) {
                        ClosePopup();
                    }
                    break;
                case Type.UPGRADE_ITEM:
                    UIPopupResearch.Instance.DoUpgradeItem(selectedSoldie, selectedSpell);
                    ClosePopup();
                    break;
                case Type.RESOURCE:
                    UIPopup.Instance.CloseAll();
                    UIManager.Instance.HidePopup();
                    // Buying only the resource closes every popup and saves just the changes.
                    Manager.gameData.SaveChangesOnly();
                    break;
                case Type.REMOVE_OBSTACLE:
                    StartCoroutine(CheckFreeBuilder(Type.REMOVE_OBSTACLE));
                    break;
                case Type.FIND_A_MATCH:
                    // On the fight screen the gem price is passed to the attack screen, and
                    // elsewhere zero is passed.
                    if (Director.Instance.IsFightScreen())
                    {
                        UICampaign.Instance.DoOpenAttackScreen(false, true, true, price);
                    }
                    else
                    {
                        UICampaign.Instance.DoOpenAttackScreen(false, false, false, 0);
                    }
                    break;
                case Type.CREATE_SPELL:

                    // If the factory is full, only a warning is shown. If the spell popup is open,
                    // the spell joins its creating list. Otherwise the elixir cost is taken here
                    // and the spell goes straight into the factory queue. The popup closes in all
                    // three cases.
                    if (UIPopupCreateSpells.Instance.HerbalistShopIsFull())
                    {
                        HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_SpellFactoryFull"), Color.red, 0f, 2.5f);
                    }
                    else if (UIPopupCreateSpells.Instance.gameObject.active)
                    {
                        UIPopupCreateSpells.Instance.AddSpellToCreatingList(selectedSpell);
                    }
                    else
                    {
                        HUDUser.Instance.DeductResource(HUDUser.UseResource.WATER, selectedSpell.buildCostElixir);
                        spellFactory.AddSpellToQueue(selectedSpell);
                    }
                    ClosePopup();
                    break;
                case Type.RELOAD_XBOW:
                    (currentObj as XBow).Reload();
                    ClosePopup();
                    break;
                case Type.RELOAD_INFERNO_TOWER:
                    (currentObj as FireTower).Reload();
                    ClosePopup();
                    break;
                case Type.REARM:
                    currentObj.Rearm();
                    ClosePopup();
                    break;
                case Type.REARM_ALL:
                    ObjectManager.Instance.RearmAll();
                    ClosePopup();
                    break;
                case Type.UPGRADE_WALLS:
                    StartCoroutine(CheckUpgradeWalls());
                    break;
            }
        } else {
            // Special case for FindAMatch
            if (purchaseType == Type.FIND_A_MATCH && Director.Instance.currentScreen as FightScreen != null) {
                HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_NotEnoughGem"), Color.red);
                UIPopup.Instance.CloseAll();
            } else {
                UIPopup.Instance.CloseAllNoAnimation();
                UIPopup.Instance.SetContent(UIPopup.PopupType.OPEN_SHOP_TREASURE, null, null);
            }
        }
    }

    IEnumerator CheckUpgradeWalls() {
        // Waiting one frame lets the confirm handler finish before the popup closes and the walls
        // are checked.
        yield return null;
        CloseNoAnimation(true, true, false);
        ObjectManager.Instance.wallMover.CheckUpgradeWalls();
    }

    IEnumerator CheckFreeBuilder(Type purchaseType) {
        yield return null;
        CloseNoAnimation(true, true, false);
        // The builder check runs only if the target is not already under construction. The
        // parameter shadows the purchaseType field.
        if (!currentObj.IsInConstruction) {
            currentObj.CheckFreeBuilder(purchaseType);
        }
    }

    private void DoClosePopup()
    {
        // A running chapter is told about the close before the popup actually closes.
        if (ChapterManager.IsRunning) ChapterManager.Instance.ClosePopupPurchaseResource();
        ClosePopup();
    }

    public override void HandleClosePopupCallback()
    {
        if (FightUIManager.Instance != null)
        {
            FightUIManager.Instance.SetUnitListCamera(true);
        }
        base.HandleClosePopupCallback();
    }
}
