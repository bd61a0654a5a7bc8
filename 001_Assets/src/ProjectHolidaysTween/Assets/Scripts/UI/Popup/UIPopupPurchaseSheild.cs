/*
 * Asks the player to confirm buying the current shop shield with gems, or explains that there are
 * not enough gems. Open reads the resource type and price from popupData and fills the labels
 * according to whether the player can afford it. EventConfirm checks again, takes the gems, logs
 * the spend and lets the shield shop grant the shield. If the player can no longer pay, it opens
 * the gem shop instead.
 */
using UnityEngine;

public class UIPopupPurchaseSheild : UIPopupNotEnough
{
    public override void Open()
    {
        base.Open();

        // popupData[0] is the resource type and popupData[1] is the gem price.
        resourceType = (HUDUser.UseResource)(int)popupData[0];
        price = (int)popupData[1];

        if (HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, price)) {

            // The shield name key is built from the shield type in upper case with "_NAME" added.
            UIVariables.AddVar("name", Localization.instance.Get(UIShopShield.Instance.shieldInfo.type.ToString().ToUpper() + "_NAME"));
            title.ProcessString("NotEnough_Title_PurchaseShield");
            finishNowLabel.ProcessString("NotEnough_Label_PurchaseShield");

        } else {
            UIVariables.AddVar("resourceType", HUDUser.Instance.GetResourceName(HUDUser.UseResource.GEM, false));
            title.ProcessString("NotEnough_Title_PurchaseResource");

            UIVariables.AddVar("quantity", price.ToString("N0"));
            // The plural resource name is used only when the price is more than 1.
            UIVariables.AddVar("resourceType", (price > 1) ? HUDUser.Instance.GetResourceName(HUDUser.UseResource.GEM, true) : HUDUser.Instance.GetResourceName(HUDUser.UseResource.GEM, false));
            finishNowLabel.ProcessString("NotEnough_Label_PurchaseResource");
        }

        finishNowBtnLabel.text = price.ToString();

        NGUITools.SetActive(openShopTreasure.gameObject, false);
        NGUITools.SetActive(finishNowPanel.gameObject, true);
    }

    public override void EventConfirm()
    {
        // Affordability is checked again here because the gem count may have changed since Open.
        if (HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, price)) {
            HUDUser.Instance.DeductResource(HUDUser.UseResource.GEM, price);
            
            try
            {
                GemTracking.AddGemUsed(GemTracking.BUY_SHIELDS, price, HUDUser.Instance.GetGem());
            }
            catch (System.ArgumentNullException argEx)
            {
                Debug.LogError("ArgumentNullException " + argEx.ToString());
            }
            catch(System.Exception ex)
            {
                Debug.LogError("Second ArgumentNullException " + ex.ToString());
            }

            UIShopShield.Instance.DoPurchaseShield();
            UIManager.Instance.HidePopup();            
        } else {
            CloseNoAnimation(false, true, false);
            UIPopup.Instance.SetContent(UIPopup.PopupType.OPEN_SHOP_TREASURE, null, null);
        }
    }
}
