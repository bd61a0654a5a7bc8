/*
 * Places the barrack's sprite, and when viewing one's own base, picks its action buttons and info
 * bars.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class DarkBarrack : BaseBarrack
{
	int					levelToBoost = 1;
    
	public override void Awake()
    {
		spriteScale = new Vector3(1f, 1f, 1f);
        spriteOffset = new Vector3(0f, 0f, 18f);
		base.Awake();
    }
	
	
	
	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();
		if(!Global.isViewingOther)
		{
			// The boost button appears only once reference.level reaches levelToBoost (1);
			// IS_BOOSTING replaces BOOST while isBoost is set.
			if(reference.level >= levelToBoost)
				if(isBoost)
					uiObjectInfo.Add(UIObjectInfo.ButtonType.IS_BOOSTING);
				else
					uiObjectInfo.Add(UIObjectInfo.ButtonType.BOOST);
			// The upgrade button is dropped once level reaches reference.maxLevel.
			if(level < reference.maxLevel)
			uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_ELIXIR);
			uiObjectInfo.Add(UIObjectInfo.ButtonType.TRAIN_TROOPS);
		}
	}
	
	public override void SetInfoBarType ()
	{
		infoBarTypes.Add(UIPopupInfo.BarType.TRAINING_CAPACITY);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
}
