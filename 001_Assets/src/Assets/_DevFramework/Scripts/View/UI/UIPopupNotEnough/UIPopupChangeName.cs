/*
 * Popup that charges gems to rename the account, with the cost rising each time. Open reads the
 * new name from popupData[0] and shows how many renames have been made so far. EventConfirm checks
 * the price and balance, applies the name, charges the gems, increments the rename count, logs gem
 * use and saves.
 */
using UnityEngine;

public class UIPopupChangeName : UIPopupNotEnough
{
    private string username;

    public UIPopupChangeName()
    {
    }
    
    public override void Open()
    {
        base.Open();
        username = popupData[0].ToString();
        title.ProcessString("NotEnough_Title_ChangeName");
        UIVariables.AddVar("changedNumber", AccountManager.changeNameTime.ToString());
        finishNowLabel.ProcessString("NotEnough_Label_ChangeName");
        finishNowBtnLabel.text = GetChangeNamePrice() + string.Empty;
        resourceType = HUDUser.UseResource.GEM;
        NGUITools.SetActive(openShopTreasure.gameObject, false);
        NGUITools.SetActive(finishNowPanel.gameObject, true);
    }

    int GetChangeNamePrice()
    {
        // (changeNameTime + 1) × CHANGE_NAME_PRICE. For example, after 2 earlier renames with a
        // constant of P, the price is 3P.
        return AccountManager.changeNameTime * GameConstants.CHANGE_NAME_PRICE + GameConstants.CHANGE_NAME_PRICE;
    }

    public override void EventConfirm()
    {
        var changeNamePrice = GetChangeNamePrice();
        // A non-positive price exits without renaming or closing.
        if (changeNamePrice <= 0)
        {
            return;
        }
        
        // If the player lacks gems, this popup is swapped for the shop popup and nothing changes.
        if(!HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, changeNamePrice))
        {
            CloseNoAnimation(false, true, false);
            UIPopup.Instance.SetContent(UIPopup.PopupType.OPEN_SHOP_TREASURE);
            return;
        }
        
        AccountManager.SetUsername(username);

        // Update variable for HUD UI
        UIManager.Instance.UpdateUsername(username);

        HUDUser.Instance.DeductResource(HUDUser.UseResource.GEM, changeNamePrice);
        // Incremented after the charge, so the next rename costs one more CHANGE_NAME_PRICE.
        AccountManager.changeNameTime++;

        // Tracking errors are only logged, so the save and close below still run.
        try
        {
            GemTracking.AddGemUsed(GemTracking.BUY_USERNAME, changeNamePrice, HUDUser.Instance.GetGem());
        }
        catch(System.ArgumentNullException e1)
        {
            Debug.LogError("ArgumentNullException " + e1.ToString());
        }
        catch (System.Exception e2)
        {
            Debug.LogError("Second ArgumentNullException " + e2.ToString());
        }

        Manager.gameData.Save(true);
        UIPopup.Instance.CloseAll();
    }
}
