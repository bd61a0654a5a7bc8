/*
 * Confirms selling a selected tile object and refunds part of its build cost in the object's cost
 * resource. Gem refunds are also added to the static listSoldItems, and SaveSoldItems turns that
 * list into a JSON array and empties it. PreClosePopup always leaves the object in SELECTING
 * state.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class UIPopupSell : UIPopupConfirm
{
    /// <summary>
    /// Shared by all instances; it grows with each gem sale until SaveSoldItems drains it.
    /// </summary>
    public static List<SoldItem> listSoldItems = new List<SoldItem>();
	HUDUser.UseResource resourceType;
    private int price;

    /// <summary>
    /// The JSON record holds the object's uId and the gems refunded.
    /// </summary>
    public struct SoldItem
    {
        private string uId;
        public int gem;

        public SoldItem(string uId, int gem)
        {
            this.uId = uId;
            this.gem = gem;
        }

        public JSONObject ToJsonObject()
        {
            JSONObject result = new JSONObject();
            result.Add("uId", uId);
            result.Add("gem", gem);
            return result;
        }
    }

    public override void Open()
    {
        base.Open();
        lblTitle.SetText("UIPopupConfirm_Title_AreYouSure");
        selectedObj = (TileObject)objectData[0];
		resourceType = selectedObj.reference.costType;
        if(selectedObj.reference is DecorationReference)
        {
            // Integer division: a build cost of 1000 refunds 100 for a decoration and 200
            // otherwise, and a cost of 7 refunds 0 for a decoration.
            price = HUDUser.Instance.GetBuildCost(selectedObj) / 10;
        }else
        {
            price = HUDUser.Instance.GetBuildCost(selectedObj) / 5;
        }
        UIVariables.AddVar("name", Localization.instance.Get(selectedObj.reference.type.ToString().ToUpper() + "_NAME"));
        UIVariables.AddVar("price", price.ToString());
        // A price above 1 uses the default form of the resource name; 0 or 1 passes false.
        UIVariables.AddVar("resourceType", (price > 1) ? HUDUser.Instance.GetResourceName(resourceType) : HUDUser.Instance.GetResourceName(resourceType, false));
        lblText.ProcessString("UIPopupConfirm_Sell");
        ShowNormalBox();
    }

    public override void EventConfirm()
    {
        AudioManager.Instance.PlayOtherSound(3004);
        HUDUser.Instance.AddResource(resourceType, price);
        if (resourceType == HUDUser.UseResource.GEM)
        {
            // Only gem refunds are recorded for saving.
            listSoldItems.Add(new SoldItem(selectedObj.uId, price));
        }
        // The object leaves ObjectManager before its component is destroyed.
        ObjectManager.Instance.Remove(selectedObj, false, true);
        DestroyImmediate(selectedObj);
        ClosePopup();
    }

    public override void PreClosePopup()
    {
        // On an invalid tile the object is unselected first; either way it ends in SELECTING.
        if (selectedObj.IsInValidTile())
        {
            selectedObj.SetState(TileObject.State.SELECTING);
        }
        else
        {
            selectedObj.UnSelect();
            selectedObj.SetState(TileObject.State.SELECTING);
        }
        base.PreClosePopup();
    }

    public static JSONArray SaveSoldItems()
    {
        JSONArray result = new JSONArray();
        for (int i = 0; i < listSoldItems.Count; i++)
        {
            result.Add(listSoldItems[i].ToJsonObject());
        }
        // The list is cleared after it is serialized, so each sale appears in exactly one saved
        // array.
        listSoldItems.Clear();
        return result;
    }
}
