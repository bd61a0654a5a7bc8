/*
 * Fills one global chat row from a JSON message and keeps its elapsed-time label current. Init
 * stores the data, decodes the message type and server timestamp, and restarts a repeating timer.
 * UpdateRowData binds the UIClanChatData on the row's child, lays out the sender, clan and league
 * parts, and sizes the row. The timer reads the component cached by UpdateRowData, so it does
 * nothing until the row has been bound.
 */
using UnityEngine;
using System;
using Boomlagoon.JSON;

public class DragRowGlobalChatExtend : DragRowPanelExtend
{
    /// <summary>
    /// UpdateRowData passes CHAT or DEFAULT_MESSAGE, and DisplayCorrectPart treats every value
    /// other than CHAT as the default message view.
    /// </summary>
    public enum Type
    {
        CHAT,
        REQUEST_TROOPS,
        ASK_TO_JOIN,
        DEFAULT_MESSAGE
    }
    
    public JSONObject rowData;

    UIClanChatData clanChatDataScript;
    ClanMessage.Type msgType;
    Type chatType;

    int textColorIndex = -1;
    Color[] colorsArr = new Color[]{new Color(250/255f, 120/255f, 120/255f), new Color(66/255f, 171/255f, 66/255f)};
    int tempSeconds;
    System.DateTime chatServerTime;
    
    /// <summary>
    /// Top padding of the chat background: 60 when a clan row is shown, 30 without one.
    /// </summary>
    int noClanTopPadding = 30;
    int hasClanTopPadding = 60;

    public override void Init(DraggablePanelExtend draggablePanelExtend, JSONObject rowData)
    {
        base.Init(draggablePanelExtend, rowData);
        this.rowData = rowData;
        msgType = (ClanMessage.Type)rowData.GetInt("type");
        // If the string can't be converted, GetValueOrDefault falls back to default(DateTime),
        // which makes the elapsed time very large.
        chatServerTime = Utils.ConvertStringToTime(rowData.GetString("serverTime")).GetValueOrDefault();
        
        // Rows can be re-initialised with new data, so the old timer is cancelled first; otherwise
        // each Init would add another repeating call. The label refreshes after 5 seconds, then
        // every 30.
        CancelInvoke("UpdateChatTime");
        InvokeRepeating("UpdateChatTime", 5, 30);
    }

    void OnDestroy()
    {
        CancelInvoke("UpdateChatTime");
    }

    /// <summary>
    /// Refreshes only CHAT messages, and only once UpdateRowData has cached the chat component.
    /// </summary>
    void UpdateChatTime()
    {
        if (child != null)
        {
            if (clanChatDataScript != null)
            {
                if (msgType == ClanMessage.Type.CHAT)
                    clanChatDataScript.timeLineLabel.text = GetMessageTimeString(chatServerTime);
            }
        }
    }

    void DisplayCorrectPart(Type type)
    { 
        switch (type)
        {
            case Type.CHAT:
                clanChatDataScript.globalNormalMessage.SetActive(true);
                clanChatDataScript.globalDefaultMessage.SetActive(false);
                clanChatDataScript.bottomWidgetsChat.Init();
                clanChatDataScript.timeLineLabel.text = GetMessageTimeString(chatServerTime);
                break;
            default:
                clanChatDataScript.globalNormalMessage.SetActive(false);
                clanChatDataScript.globalDefaultMessage.SetActive(true);
                break;
        }

        // The league badge comes from the trophy count under cL. A positive count picks the sprite
        // and level text through HUDUser, while zero, a negative count or a missing key shows the
        // blank badge with no level.
        if(rowData.ContainsKey("cL"))
        {
            var trophies = rowData.GetInt("cL");

            if(trophies > 0)
            {
                clanChatDataScript.leagueIcon.spriteName = UIMyLeagueContent.leagueSpriteNames[HUDUser.Instance.GetLeagueType(trophies)];
                clanChatDataScript.leagueLevelLabel.text = HUDUser.Instance.GetLeagueLevelString(trophies);
            }
            else
            {
                clanChatDataScript.leagueIcon.spriteName = "LeagueBadge_Blank";
                clanChatDataScript.leagueLevelLabel.text = string.Empty;
            }
            
        }
        else
        {
            clanChatDataScript.leagueIcon.spriteName = "LeagueBadge_Blank";
            clanChatDataScript.leagueLevelLabel.text = string.Empty;
        }
    }

    public override void UpdateRowData(int rowIndex, GameObject parent, bool atRealTime = true)
    {
        // Expects child to be assigned before this runs; the component cached here is also read by
        // the repeating time update.
        clanChatDataScript = child.GetComponent<UIClanChatData>();
        clanChatDataScript.Init(rowData);
        clanChatDataScript.messageLabel.text = rowData.GetString("text");
        clanChatDataScript.username.text = Utils.ChatUnescape(FilterUsername(rowData.GetString("senderId"), rowData.GetString("senderName")));
        clanChatDataScript.clanPosition.text = string.Empty;

        if(!string.IsNullOrEmpty(rowData.GetString("clanId")))
        {
            clanChatDataScript.rowClanName.SetActive(true);
            clanChatDataScript.rowClanIcon.SetActive(true);
            clanChatDataScript.clanName.text = Utils.ChatUnescape(rowData.GetString("clanName"));
            clanChatDataScript.clanSymbol.spriteName = UIClanContent.GetFlagSpriteName(rowData.GetInt("clanSymbol"));

            // With a clan row shown, the message label moves down to y -52 to sit below it;
            // without one it sits at -22.
            clanChatDataScript.messageLabel.transform.localPosition = new Vector3(clanChatDataScript.messageLabel.transform.localPosition.x, -52, clanChatDataScript.messageLabel.transform.localPosition.z);
        }
        else
        {
            clanChatDataScript.messageLabel.transform.localPosition = new Vector3(clanChatDataScript.messageLabel.transform.localPosition.x, -22, clanChatDataScript.messageLabel.transform.localPosition.z);
            clanChatDataScript.rowClanName.SetActive(false);
            clanChatDataScript.rowClanIcon.SetActive(false);
        }
        
        switch (msgType)
        {
            case ClanMessage.Type.CHAT:
                DisplayCorrectPart(Type.CHAT);
                clanChatDataScript.rowBtnMessage.target = draggablePanelExtend.parent;
                clanChatDataScript.rowBtnMessage.functionName = "ShowTipbox";
                // Tapping a chat row calls ShowTipbox on the panel's parent with sender id, sender
                // name, server time and clan id, in that order.
                clanChatDataScript.rowBtnMessage.inputParams = new object[] { rowData.GetString("senderId"), rowData.GetString("senderName"), rowData.GetString("serverTime"), rowData.GetString("clanId") };

                if(!string.IsNullOrEmpty(rowData.GetString("clanId")))
                {
                    clanChatDataScript.rowClanName.SetActive(true);
                    clanChatDataScript.rowClanIcon.SetActive(true);
                    clanChatDataScript.clanName.text = rowData.GetString("clanName");
                    clanChatDataScript.clanSymbol.spriteName = UIClanContent.GetFlagSpriteName(rowData.GetInt("clanSymbol"));
                    clanChatDataScript.messageLabel.transform.localPosition = new Vector3(clanChatDataScript.messageLabel.transform.localPosition.x, -52, clanChatDataScript.messageLabel.transform.localPosition.z);

                    clanChatDataScript.backgroundEnvelop.padTop = hasClanTopPadding;
                }
                else
                {
                    clanChatDataScript.rowClanName.SetActive(false);
                    clanChatDataScript.rowClanIcon.SetActive(false);
                    clanChatDataScript.backgroundEnvelop.padTop = noClanTopPadding;
                }

                break;
            default:
                DisplayCorrectPart(Type.DEFAULT_MESSAGE);
                break;
        }
        // Order matters: the background is fitted to the new content, then the collider is
        // refitted, and only then is its height copied to the visibility sprite.
        clanChatDataScript.backgroundEnvelop.Execute();
        NGUITools.UpdateWidgetCollider(child.gameObject);
        visibleCheckSprite.height = (int)clanChatDataScript.boxCollider.size.y;

        // The info button appears only on other players' messages and is grayed out during a
        // replay on the fight screen.
        if(rowData.GetString("senderId") != AccountManager.userId) 
        {
            clanChatDataScript.btnInfo.SetActive(true);
            
            if(Global.isOnFightScreen && FightScreen.isReplay)
            {
                GrayScale.SetGrayScale(clanChatDataScript.btnInfo, true);
            }
        }
        else
        {
            clanChatDataScript.btnInfo.SetActive(false);
        }

        if(UIClanChat.Instance.currentChat == UIClanChat.Type.GLOBAL_CHAT)
        {
            Disable();
        }
    }

    string FilterUsername(string userId, string username)
    {
        return (userId == AccountManager.userId) ? Localization.instance.Get("ChatPanel_You") : username;
    }

    string GetMessageTimeString(System.DateTime timeFromServer)
    {
        // Whole seconds between current server time and the message time, truncated by the cast. A
        // message sent at 10:00:00 and read at 10:05:00 gives 300, which Utils.GetChatTime turns
        // into the label text.
        tempSeconds = (int)SFSConnector.GetCurrentServerTime().Subtract(timeFromServer).TotalSeconds;
        
        return Utils.GetChatTime(tempSeconds);
    }
}
