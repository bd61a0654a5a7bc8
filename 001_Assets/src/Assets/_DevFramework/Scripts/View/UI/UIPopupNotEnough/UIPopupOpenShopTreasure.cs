/*
 * Popup that tells the player they need more gems and offers the shop. Open shows the shop panel,
 * hides the finish-now panel and closes any open shop or campaign. The shop button closes every
 * popup and opens the treasure shop unless edit mode is on.
 */
using UnityEngine;

public class UIPopupOpenShopTreasure : UIPopupNotEnough
{
    public UIPopupOpenShopTreasure()
    {
    }

    public override void Open()
    {
        base.Open();

        title.ProcessString("NotEnough_Title_OpenShopTreasure");

        NGUITools.SetActive(openShopTreasure.gameObject, true);
        NGUITools.SetActive(finishNowPanel.gameObject, false);
        
        // Closes an already open shop or campaign before this popup is shown.
        if(Global.openingShopOrCampaign)
            UIManager.Instance.CloseShopOrCampaign();
    }

    public override void OpenShopTreasure()
    {
        UIPopup.Instance.CloseAll();
        // In edit mode the popups still close, but the shop does not open.
        if (Global.isEditMode)
            return;

        UIManager.Instance.OpenShopTreasureNotFromMain();
    }
}
