/*
 * Places a bomb's sprite, keeps it off the tile block, and lists its damage, damage area and rearm
 * cost in the info popup.
 */
using UnityEngine;

public class GiantBomb : Bomb 
{
	public override void Awake()
	{
		base.Awake();
		spriteScale = new Vector3(1f, 1f, 1f);
		spriteOffset = new Vector3(0, 0, 28f);
		addToTileBlock = false;
	}
	
	public override void SetInfoBarType()
	{
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE);
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE_AREA);
		infoBarTypes.Add(UIPopupInfo.BarType.REARM_COST);
	}
}
