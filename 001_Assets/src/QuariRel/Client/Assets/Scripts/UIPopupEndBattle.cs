// Confirm box of a battle: end it now (END_BATTLE_CONFIRM).
using UnityEngine;

/// <summary>
/// Confirming stops the battle through FightUIManager and closes the box.
/// </summary>
public class UIPopupEndBattle : UIPopupConfirm
{
	public override void Open()
	{
		// The unit list camera is off while the box is open and back on in
		// HandleClosePopupCallback; both sides skip it when there is no FightUIManager.
		if (FightUIManager.Instance != null)
		{
			FightUIManager.Instance.SetUnitListCamera(false);
		}
		base.Open();
		lblTitle.SetText("UIPopupConfirm_Title_EndBattle");
		lblText.ProcessString("UIPopupConfirm_EndBattle");
		ShowNormalBox();
	}

	public override void HandleClosePopupCallback()
	{
		if (FightUIManager.Instance != null)
		{
			FightUIManager.Instance.SetUnitListCamera(true);
		}
		base.HandleClosePopupCallback();
	}

	public override void EventConfirm()
	{
		FightUIManager.Instance.StopBattle(false);
		ClosePopup();
	}
}
