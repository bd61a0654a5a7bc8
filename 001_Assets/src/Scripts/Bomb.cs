// The hidden bomb trap: unseen by the attacker until a troop comes in range, then it shows, explodes with area damage and stays broken until rearmed.
using UnityEngine;

public class Bomb : DefensiveBuilding
{
	public override void Awake()
	{
		spriteScale = new Vector3(1f, 1f, 1f);
		spriteOffset = new Vector3(0, 0, 6f);
		addToTileBlock = false;
		base.Awake();
	}

	// a trap that went off is rearmed from its bar, with every broken trap at once when there are more
	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();
		if (!Global.isViewingOther && CanRearm())
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.REARM);
			if (ObjectManager.Instance.brokenBombs.Count > 1)
			{
				uiObjectInfo.Add(UIObjectInfo.ButtonType.REARM_ALL);
			}
		}
	}

	// rearmed, the bar no longer offers it
	public override void Rearm(bool isRearmAll = false, bool isFree = false)
	{
		base.Rearm(isRearmAll, isFree);
		SetButtonsInfo();
	}

	public override void SetInfoBarType()
	{
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE);
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE_AREA);
		infoBarTypes.Add(UIPopupInfo.BarType.REARM_COST);
	}

	public override bool IsBomb()
	{
		return true;
	}

	public override bool IsTrap()
	{
		return true;
	}

	public override bool IsShowScreenShake()
	{
		return true;
	}

	// a trap that went off can be rearmed until it is
	public override bool CanRearm()
	{
		return isBroken;
	}

	// a trap has no gun
	public override void PrepareGun()
	{
	}

	// hidden from the attacker
	public override void PrepareSubStart()
	{
		if (ShouldHideObject())
			Hide(true);
	}

	// a troop stepped in range: show and explode
	public override void PrepareFight()
	{
		CancelInvoke("GetSoldier");
		Show(false);
		BattleEvent.BuildingShow(objectIndex);

		StartCoroutine(Attack());
	}
}
