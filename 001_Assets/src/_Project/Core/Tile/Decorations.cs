// Every decoration of the village (statues, flowers, flags, lanterns, the camp props, types 1000-1046): a movable
// object that only decorates: it does not fight, nor block the dropping of troops.
using UnityEngine;

public class Decorations : TileObject
{
	public override void Awake()
	{
		spriteScale = new Vector3(1f, 1f, 1f);
		addToTileBlock = false;
		base.Awake();
	}

	public TileObject SetType(TileObject.Type aType)
	{
		type = aType;
		return this;
	}

	// a decoration of one's own is sold from its bar
	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();
		if (!Global.isViewingOther)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.SELL);
		}
	}

	public override bool IsDecoration()
	{
		return true;
	}
}
