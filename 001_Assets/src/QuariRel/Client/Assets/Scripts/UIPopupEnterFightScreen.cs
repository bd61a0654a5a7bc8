// Confirm box: attacking ends the player's shield (ENTER_FIGHT_SCREEN); yes goes on to the attack.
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
		// objectData[0]: true for an attack on one's own village, false for a match.
		UICampaign.Instance.DoOpenAttackScreen((bool)objectData[0]);
	}
}
