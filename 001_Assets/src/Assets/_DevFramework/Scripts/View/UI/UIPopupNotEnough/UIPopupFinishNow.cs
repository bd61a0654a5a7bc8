/*
 * Popup that charges gems to finish a building's construction or a laboratory unit upgrade at
 * once. Open reads popupData as [TileObject, int price, Type] and fills the title, name, price and
 * plural resource label. EventConfirm recomputes the price, sends the player to the shop if they
 * are short of gems, deducts the gems and then finishes the building or upgrade. Each step's
 * exceptions are logged rather than thrown, and the popup always closes at the end.
 */
using UnityEngine;

public class UIPopupFinishNow : UIPopupNotEnough
{
    private Type eventType;

    public enum Type
    {
        BUILDING,
        UPGRADE_UNIT
    }

    public UIPopupFinishNow() { }

    /// <summary>
    /// Reset to false on every Open and set to true only after the gem check passes, so other code
    /// can tell whether the last finish-now was confirmed.
    /// </summary>
    public static bool isEventConfirm { get; private set; }

    public override void Open()
    {
        base.Open();

        currentObj = (TileObject)popupData[0];
        price = (int)popupData[1];
        eventType = (Type)popupData[2];

        resourceType = HUDUser.UseResource.GEM;

        title.ProcessString("NotEnough_Title_FinishNow");

        if (eventType == Type.BUILDING)
        {
            // The localization key is the object's type name plus "_NAME".
            UIVariables.AddVar("name", Localization.instance.Get(currentObj.type.ToString() + "_NAME"));

        }
        else
        {
            var laboratory = (currentObj as Laboratory);
            UIVariables.AddVar("name", laboratory.GetCurrentUpgradingUnitName());
        }

        UIVariables.AddVar("price", price.ToString("N0"));
        // The plural resource name is used only when price is above 1.
        UIVariables.AddVar("resourceType", price > 1 ? HUDUser.Instance.GetResourceName(resourceType, true) : HUDUser.Instance.GetResourceName(resourceType, false));

        // An upgrade in progress and a brand-new building use different label text.
        if (currentObj.isUpgrading)
        {
            finishNowLabel.ProcessString("NotEnough_Label_FinishNow");
        }
        else
        {
            finishNowLabel.ProcessString("NotEnough_Label_FinishNewBuildingNow");
        }
		
        finishNowBtnLabel.text = price.ToString();

        NGUITools.SetActive(openShopTreasure.gameObject, false);
        NGUITools.SetActive(finishNowPanel.gameObject, true);

        isEventConfirm = false;
    }

    public override void EventConfirm()
    {
        try
        {
            // The price is recomputed when confirmed rather than reused from Open, since the
            // remaining time keeps changing. Upgrades read the price from
            // UIPopupResearch.laboratory, not from currentObj.
            if (eventType == Type.BUILDING)
                price = UIShop.CalcTimeToGem(currentObj.GetBuildTimeLeftInt());
            else
                price = UIPopupResearch.laboratory.GetFinishNowPrice();

            if (!HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, price))
            {
                CloseNoAnimation(false, true, false);
                UIPopup.Instance.SetContent(UIPopup.PopupType.OPEN_SHOP_TREASURE);
                return;
            }

            isEventConfirm = true;
            // A zero price charges nothing, but the finish below still runs.
            if (price > 0)
            {
                HUDUser.Instance.DeductResource(HUDUser.UseResource.GEM, price);
            }
        }
        catch(System.ArgumentNullException e1)
        {
            Debug.LogError("ArgumentNullException " + e1.ToString());
        }
        catch (System.Exception e2)
        {
            Debug.LogError("Second ArgumentNullException " + e2.ToString());
        }

        try
        {
            switch (eventType)
            {
                case Type.BUILDING:
                    currentObj.FinishBuilding(false);
                    GemTracking.AddGemUsed(GemTracking.FINISH_BUILDING, price, HUDUser.Instance.GetGem(), "building: " + currentObj.type.ToString() + " | level:" + currentObj.level);
                    break;
                case Type.UPGRADE_UNIT:
                    // Tracking runs in its own try block, so a tracking failure doesn't skip
                    // FinishUpgrade.
                    try
                    {
                        GemTracking.AddGemUsed(GemTracking.UPGRATE_UNITS, price, HUDUser.Instance.GetGem(), (currentObj as Laboratory).GetCurrentUpgrateInfo());
                    }
                    catch(System.ArgumentNullException e1)
                    {
                        Debug.LogError("ArgumentNullException " + e1.ToString());
                    }
                    catch (System.Exception e2)
                    {
                        Debug.LogError("Second ArgumentNullException " + e2.ToString());
                    }
                    (currentObj as Laboratory).FinishUpgrade();
                    break;
            }
        }
        catch(System.ArgumentNullException e1)
        {
            Debug.LogError("ArgumentNullException " + e1.ToString());
        }
        catch (System.Exception e2)
        {
            Debug.LogError("Second ArgumentNullException " + e2.ToString());
        }

        ClosePopup();
    }
}
