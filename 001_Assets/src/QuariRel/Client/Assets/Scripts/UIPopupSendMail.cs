/*
 * Sends a message to the clan. The static lastMessage is shown as placeholder text and reused when
 * the input is blank.
 */
using UnityEngine;

public class UIPopupSendMail : UIPopupConfirm
{
	private static string lastMessage = string.Empty;

	public override void Open()
    {
        base.Open();
		lblCenterTitle.text = Localization.instance.Get("UIPopupConfirm_SendMail");
		if(string.IsNullOrEmpty(lastMessage))
		{
			lastMessage = Localization.instance.Get("DefaultText_SendMail");
		}
		inputMsg.defaultText = lastMessage;
		inputMsg.value = string.Empty;
        ShowSendMsgBox();
    }

    public override void EventConfirm()
    {
		// Chat filtering and trimming run before emoji removal; if the result is empty, the
		// previous message is sent again.
		string msg = Utils.RemoveEmoji(ChatFilter.Exec(inputMsg.value.Trim()).Trim());
		if(string.IsNullOrEmpty(msg))
		{
			msg = lastMessage;
		}
		lastMessage = msg;
        // The send time is recorded and saved before the message request goes out.
        ClanCastle.sendMailStartTime = SFSConnector.GetCurrentServerTime();
        Manager.gameData.Save(true, false);
        SFSConnector.Self.SendClanMessages(msg, SFSExtraCallbackHandler.Instance.gameObject, "SendLeaderClanMessageCallback", "SendLeaderClanMessageError");   
        ClosePopup();
    }

    public override void PreClosePopup()
    {
		// The stored default text is cleared, so the next Open loads it fresh in the current
		// language.
		if(lastMessage == Localization.instance.Get("DefaultText_SendMail"))
		{
			lastMessage = string.Empty;
		}
        base.PreClosePopup();
    }
}
