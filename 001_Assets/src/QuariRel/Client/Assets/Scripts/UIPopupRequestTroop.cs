/*
 * Lets the user edit a troop request message and send it to the clan. The static
 * lastRequestMessage carries the last text between openings and falls back to the localized
 * default. On confirm, a clan castle that is not full records the next request time, sends the
 * message with a gem cost, refreshes the castle buttons and saves. ClosePopup undoes the pending
 * request start time whenever no request was sent.
 */
using UnityEngine;

public class UIPopupRequestTroop : UIPopupConfirm
{
	HUDUser.UseResource resourceType;
    /// <summary>
    /// An empty value means the next Open loads the localized default; ClosePopup empties it again
    /// when it still equals that default, so a language change is picked up.
    /// </summary>
    public static string lastRequestMessage = string.Empty;
    private bool sentRequest = false;

    public override void Open()
    {
        base.Open();
        lblCenterTitle.gameObject.SetActive(true);
        lblCenterTitle.text = Localization.instance.Get("UIPopupConfirm_Title_RequestTroop");
        lblText.gameObject.GetComponent<UILabel>().text = string.Empty;
        if(string.IsNullOrEmpty(lastRequestMessage))
        {
            lastRequestMessage = Localization.instance.Get("DefaultText_Help");
        }
        inputMsg.defaultText = string.Empty;
        inputMsg.value = Utils.ChatUnescape(lastRequestMessage);
        ShowRequestTroopsBox();
        // Cancel is rerouted to EventCancel, which also clears Global.openingPopup.
        btnCancel.functionName = "EventCancel";
        sentRequest = false;
    }

    public override void EventConfirm()
    {
        // When the castle is full, nothing is sent and sentRequest stays false, so ClosePopup
        // clears requestTroopStartTime.
        if (ClanCastle.IsFull()) 
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_ClanCasteFull"), Color.red, 2f, 1f, false, 1f, 0f, 0.5f, 0f, true);
        } else 
        {
            string msg = Utils.RemoveEmoji(inputMsg.value.Trim());
            // The cleaned text is stored before the default is substituted, so a blank input
            // leaves lastRequestMessage empty.
            lastRequestMessage = msg;
            if (string.IsNullOrEmpty(msg)) {
                msg = Localization.instance.Get("DefaultText_Help");
            }
            // Set before ClosePopup runs, so the start time of the sent request is kept.
            sentRequest = true;
            ObjectManager.Instance.clanCastle.SetNextRequestTime(SFSConnector.GetCurrentServerTime());
            // The gem value comes from the time left until the next request, which the line above
            // has just reset.
            SFSConnector.Self.RequestClanTroops(msg, UIShop.CalcTimeToGem(ClanCastle.GetRemainTimeToNextRequest()), SFSExtraCallbackHandler.Instance.gameObject, "RequestClanTroopsCallback", "RequestClanTroopsError");
            ObjectManager.Instance.clanCastle.SetButtonsInfo();
            Manager.gameData.Save(true, false);
        }
        ClosePopup();
    }

    public void EventCancel()
    {
        ClanCastle.requestTroopStartTime = default(System.DateTime?);
        ObjectManager.Instance.clanCastle.SetButtonsInfo();
        ClosePopup();
        Global.openingPopup = false;
    }

    public override void ClosePopup()
    {
        if(lastRequestMessage == Localization.instance.Get("DefaultText_Help"))
        {
            lastRequestMessage = string.Empty;
        }
        if (!sentRequest)
        {
            ClanCastle.requestTroopStartTime = default(System.DateTime?);
            Manager.gameData.SaveChangesOnly(true, false);
            ObjectManager.Instance.clanCastle.SetButtonsInfo();
        }
        base.ClosePopup();
    }
}
