/*
 * Offers to skip the clan troop request cooldown for gems. The price is paid on the server, and
 * the result comes back through the named success or failure callbacks. On success, the local gems
 * are reduced and logged, the request timer is cleared, the game is saved and the request-troops
 * popup opens again.
 */
using UnityEngine;

public class UIPopupRequestNow : UIPopupNotEnough
{
    /// <summary>
    /// Set while a server call is pending, so repeated taps do not send duplicate payments.
    /// </summary>
    private bool isSendingData = false;

    public override void Open()
    {
        base.Open();
        price = (int)popupData[0];

        title.ProcessString("NotEnough_Title_RequestNow");
        finishNowLabel.ProcessString("NotEnough_Label_RequestNow");
        finishNowBtnLabel.text = price.ToString();

        NGUITools.SetActive(openShopTreasure.gameObject, false);
        NGUITools.SetActive(finishNowPanel.gameObject, true);
    }

    public override void EventConfirm()
    {
        // The price is recalculated from the remaining cooldown, so it may be lower than the price
        // shown in Open.
        price = UIShop.CalcTimeToGem(ClanCastle.GetRemainTimeToNextRequest());
        if (HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, price)) {
            if (!isSendingData) {
                isSendingData = true;
                SFSConnector.Self.PayRequestClanTroopsNow(price, gameObject, "PayRequestSuccess", "PayRequestFail");
            }
        } else {
            CloseNoAnimation(false, true, false);
            UIPopup.Instance.SetContent(UIPopup.PopupType.OPEN_SHOP_TREASURE, null, null);
        }
    }

    void PayRequestSuccess(int gem)
    {
        isSendingData = false;
        // The server returns the amount charged, and gems are deducted locally only when it is
        // positive.
        if (gem > 0) {
            HUDUser.Instance.DeductResource(HUDUser.UseResource.GEM, gem);
            
            try
            {
                GemTracking.AddGemUsed(GemTracking.REQUEST_TROOP_INSTANT, gem, HUDUser.Instance.GetGem());
            }
            catch (System.ArgumentNullException argEx)
            {
                Debug.LogError("ArgumentNullException " + argEx.ToString());
            }
            catch(System.Exception ex)
            {
                Debug.LogError("Second ArgumentNullException " + ex.ToString());
            }
        }

        // Btn in Army Campaign should be then fully charged
        ClanCastle.requestTroopStartTime = null;
        Manager.gameData.Save();
        CloseNoAnimation(false, true, false);
        // The request popup is reopened so the player can send the request right away.
        UIPopup.Instance.SetContent(UIPopup.PopupType.REQUEST_TROOPS, null, null);
        
        ObjectManager.Instance.clanCastle.SetButtonsInfo();
    }

    void PayRequestFail(int errorCode)
    {
        isSendingData = false;
        ClosePopup();
        // The error code is turned into fly text after the popup closes.
        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(errorCode), Color.red, 0f, 3f);
    }
}
