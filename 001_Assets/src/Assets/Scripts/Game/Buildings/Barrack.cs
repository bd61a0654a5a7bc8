/*
 * Configures a barrack building: its sprite scale and offset, the action buttons and info bars its
 * popup shows, and achievement 4 progress when construction finishes.
 */
using UnityEngine;

public class Barrack : BaseBarrack
{
	
	public Barrack() {}
	
	private int levelToBoost = 4;
	
	#region Code moved from Game.Building
	
	public override void Awake()
	{
		spriteScale = new Vector3(1, 1, 1);
		spriteOffset = new Vector3(2f, 0, 19f);		
		base.Awake();
	}
	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();
		
		if (!Global.isViewingOther)
		{
			// Boost buttons appear only when the reference level is at least levelToBoost (4), and
			// IS_BOOSTING takes BOOST's place while a boost runs.
			if (reference.level >= levelToBoost) {
				if (isBoost) {
					uiObjectInfo.Add(UIObjectInfo.ButtonType.IS_BOOSTING);
				}
				else {
					uiObjectInfo.Add(UIObjectInfo.ButtonType.BOOST);
				}
			}	
			
			if (level < reference.maxLevel) {
				uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_ELIXIR);
			}
				
			uiObjectInfo.Add(UIObjectInfo.ButtonType.TRAIN_TROOPS);	
		}
	}
		
	public override void SetInfoBarType()
	{			  
		infoBarTypes.Add(UIPopupInfo.BarType.TRAINING_CAPACITY);
		infoBarTypes.Add (UIPopupInfo.BarType.HIT_POINT); 
	}
	
	public override void FinishBuildingCallback()
	{
		// Levels 2, 5 and 9 each advance achievement 4 by one while its level is at most 1, 2 or
		// 3; e.g. level 5 with achievement level 2 advances it.
		if ((level >= 2 && UIAchievements.GetAchievement(4).level <= 1) ||
				(level >= 5 && UIAchievements.GetAchievement(4).level <= 2) ||
				(level >= 9 && UIAchievements.GetAchievement(4).level <= 3))
			{
				UIAchievements.UpdateAchievement(4, 1);
		}

		base.FinishBuildingCallback();
	}
	
	#endregion
	
}
