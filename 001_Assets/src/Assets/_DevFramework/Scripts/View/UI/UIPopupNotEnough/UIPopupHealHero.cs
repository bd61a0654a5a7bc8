/*
 * Popup that offers to finish a hero's regeneration for gems. Open reads [TileObject, int price]
 * from popupData and shows the hero's name and the price. EventConfirm calls FinishRegenNow on the
 * object if the gem check passes.
 */
using UnityEngine;

public class UIPopupHealHero : UIPopupNotEnough
{
    public UIPopupHealHero()
    {
    }
    
    public override void Open()
    {
        base.Open();

        currentObj = (TileObject)popupData[0];
        price = (int)popupData[1];

        title.ProcessString("NotEnough_Title_HealHero");
        UIVariables.AddVar("price", price.ToString("N0"));

        // Any type other than BARBARIAN_KING_ALTAR gets the archer queen's name.
        if (currentObj.type == TileObject.Type.BARBARIAN_KING_ALTAR)
        {
            UIVariables.AddVar("hero", Localization.instance.Get("Soldier_BARBARIAN_KING_NAME"));
        }
        else
        {
            UIVariables.AddVar("hero", Localization.instance.Get("Soldier_ARCHER_QUEEN_NAME"));
        }

        finishNowLabel.ProcessString("NotEnough_Label_HealHero");
        finishNowBtnLabel.text = price.ToString();

        NGUITools.SetActive(openShopTreasure.gameObject, false);
        NGUITools.SetActive(finishNowPanel.gameObject, true);
    }

    public override void EventConfirm()
    {
        if (!HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, price))
        {
            // Opens the shop popup without first closing this one.
            UIPopup.Instance.SetContent(UIPopup.PopupType.OPEN_SHOP_TREASURE);
            return;
        }

        currentObj.FinishRegenNow();
        ClosePopup();
    }
}
