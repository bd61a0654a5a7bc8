// The ARCHER_TOWER defence: a shooting tower that hits ground and air troops in range.
using UnityEngine;

public class ArcherTower : DefensiveBuilding
{
	public override void Awake()
	{
		spriteScale = new Vector3(1f, 1f, 1f);
		spriteOffset = new Vector3(0f, 0f, 33f);
		base.Awake();
	}

	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();
		if (!Global.isViewingOther && level < reference.maxLevel)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_GOLD);
		}
	}

	public override void SetInfoBarType()
	{
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE_PER_SEC);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
}
