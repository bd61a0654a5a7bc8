/*
 * Confirms upgrading the selected walls and shows the cost in gold or water, depending on the
 * resource passed in objectData.
 */
using UnityEngine;

public class UIPopupUpgradeMultiWall : UIPopupConfirm
{
	HUDUser.UseResource resourceType;

    public override void Open()
    {
        base.Open();
        lblTitle.SetText("UIPopupConfirm_Title_UpgradeWalls");
		// objectData[0] must be a boxed int, which is cast to the resource enum and stored on the
		// wall mover.
		ObjectManager.Instance.wallMover.selectedUpgradeResource = (HUDUser.UseResource)(int)objectData[0];
		// Any resource other than GOLD takes the water cost.
		if(ObjectManager.Instance.wallMover.selectedUpgradeResource == HUDUser.UseResource.GOLD)
		{
			UIVariables.AddVar("price", ObjectManager.Instance.wallMover.GetUpgradeGoldCost().ToString("N0"));
        	UIVariables.AddVar("resourceType", HUDUser.Instance.GetResourceName(HUDUser.UseResource.GOLD, false));
		}else
		{
			UIVariables.AddVar("price", ObjectManager.Instance.wallMover.GetUpgradeWaterCost().ToString("N0"));
        	UIVariables.AddVar("resourceType", HUDUser.Instance.GetResourceName(HUDUser.UseResource.WATER, false));
		}
        lblText.ProcessString("UIPopupConfirm_UpgradeWalls");
        ShowNormalBox();
    }

    public override void EventConfirm()
    {
        ObjectManager.Instance.wallMover.CheckUpgradeWalls();
        ClosePopup();
    }
}
