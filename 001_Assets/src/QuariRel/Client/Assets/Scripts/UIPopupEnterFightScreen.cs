// Confirm box: attacking ends the player's shield (ENTER_FIGHT_SCREEN); yes goes on to find a match.
using UnityEngine;

public class UIPopupEnterFightScreen : UIPopupConfirm
{
	public override void Open()
	{
		base.Open();
		lblTitle.SetText("UIPopupConfirm_Title_ShieldActive");
		lblText.ProcessString("UIPopupConfirm_EnterFightScreen");
		ShowNormalBox();
	}

	public override void EventConfirm()
	{
		CloseNoAnimation(true, true, false);
		UICampaign.Instance.SendMessage("OpenAttackScreen", true, SendMessageOptions.DontRequireReceiver);
	}
}
