// Confirm box: take a spell off the creation queue and get its cost back (CANCEL_SPELL); objectData holds the queued spell's button and its level reference.
using UnityEngine;

public class UIPopupCancelSpell : UIPopupConfirm
{
	public override void Open()
	{
		base.Open();
		lblTitle.SetText("UIPopupConfirm_Title_AreYouSure");
		lblText.ProcessString("UIPopupConfirm_CancelSpell");
		ShowNormalBox();
	}

	public override void EventConfirm()
	{
		if (UIPopup.Instance.popupCreateSpells != null)
		{
			UIPopup.Instance.popupCreateSpells.DoCancelPurchase((GameObject)objectData[0], (SpellLevelReference)objectData[1]);
		}
		ClosePopup();
	}
}
