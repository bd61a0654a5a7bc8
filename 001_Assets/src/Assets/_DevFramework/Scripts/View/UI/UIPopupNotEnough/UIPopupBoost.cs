/*
 * Asks the player to confirm a gem-priced boost of a building's production. Open reads the
 * TileObject from popupData[0] and picks a label key, speed multiplier and duration based on the
 * object's subclass. It then fills the shared UIVariables used by the popup text. EventConfirm
 * plays a sound, calls EnableBoost on the object and closes.
 */
using UnityEngine;

public class UIPopupBoost : UIPopupNotEnough
{
    public UIPopupBoost()
    {
    }
    
    public override void Open()
    {
        base.Open();

        currentObj = (TileObject)popupData[0];

        var _name = string.Empty;
        var cost = currentObj.reference.boostCost;
        var time = string.Empty;
        var speed = 0;

        // The checks run in order: SpellFactory, then BaseBarrack, then everything else. Anything
        // reaching the else branch must be a BaseResourceBuilding, because a failed `as` gives
        // null and boostMultiplier would then throw.
        if (currentObj as SpellFactory)
        {
            _name = "TextCreating";
            speed = (currentObj as SpellFactory).boostMultiplier;
            time = Utils.GetTime(GameConstants.ARMY_BUILDING_BOOST_SECONDS, 2);
        }
        else if (currentObj as BaseBarrack)
        {
            _name = "TextTraining";
            speed = (currentObj as BaseBarrack).boostMultiplier;
            time = Utils.GetTime(GameConstants.ARMY_BUILDING_BOOST_SECONDS, 2);
        }
        else
        {
            _name = "TextProducing";
            speed = (currentObj as BaseResourceBuilding).boostMultiplier;
            time = Utils.GetTime(GameConstants.RESOUCE_BUILDING_BOOST_SECONDS, 2);
        }

        // name, speed and time are added before finishNowLabel is processed; keep that order when
        // editing.
        resourceType = HUDUser.UseResource.GEM;
        title.ProcessString("NotEnough_Title_Boost");
        UIVariables.AddVar("name", Localization.instance.Get(_name));
        UIVariables.AddVar("speed", speed.ToString());
        UIVariables.AddVar("time", time.Trim());
        finishNowLabel.ProcessString("NotEnough_Label_Boost");
        // The button shows the reference boostCost, not the base price property.
        finishNowBtnLabel.text = cost.ToString();

        NGUITools.SetActive(openShopTreasure.gameObject, false);
        NGUITools.SetActive(finishNowPanel.gameObject, true);
    }

    public override void EventConfirm()
    {
        AudioManager.Instance.PlayOtherSound(3005);
        currentObj.EnableBoost();
        ClosePopup();
    }
}
