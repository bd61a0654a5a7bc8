/*
 * Confirms a revenge attack on the opponent whose id is given in objectData and starts loading
 * that user on confirm.
 */
using UnityEngine;

public class UIPopupRevenge : UIPopupConfirm
{
	private string opponentId = string.Empty;
	private bool isSelfAttack;
	
	public override void Open()
    {
        base.Open();
        lblTitle.SetText("UIPopupConfirm_Title_ShieldActive");
        lblText.ProcessString("UIPopupConfirm_Revenge");
		// objectData[0] must be a string, or the cast throws.
		opponentId = (string)objectData[0];
        ShowNormalBox();
    }

    public override void EventConfirm()
    {
        UIInbox.Instance.LoadUserForRevenge(opponentId);
        ClosePopup();
    }
}
