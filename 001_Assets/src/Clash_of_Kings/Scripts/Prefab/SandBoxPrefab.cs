/*
 * Building prefab with fire, torch and ground child pieces. SubInit finds the pieces and records
 * their starting local z. SetZdepth then stacks them above the army camp depth, and ResetZdepth
 * restores the recorded values in edit mode.
 */
using UnityEngine;

public class SandBoxPrefab : BuildingPrefab 
{
	private Transform		fire = null;
	private Transform		fire1 = null;
	private Transform		torch = null;
	private Transform		groundTrans = null;
	
	private float			initPos = 0;
	private float			localYPosFire = 0;
	private float			localYPosFire1 = 0;
	private float			localYPosTorch = 0;

	public override void SubInit()
	{
		if(buildingAssets != null)
		{
			fire = buildingAssetsTransform.Find("Fire0");
			
			if(fire != null)
			{
				// The stored local z is what ResetZdepth restores.
				localYPosFire = fire.localPosition.z;
			}
			
			fire1 = buildingAssetsTransform.Find("Fire1");
			if(fire1 != null)
			{
				localYPosFire1 = fire1.localPosition.z;
			}
			
			
			groundTrans = buildingAssetsTransform.Find("Ground");
			torch = buildingAssetsTransform.Find("Torch");
			
			if(torch != null)
			{
				localYPosTorch = torch.localPosition.z;
			}
		}
	}
	
	override public void SetZdepth (float offsetY = 0)
	{
		if(buildingAssets != null)
		{
			Utils.SetPositionY(buildingAssetsTransform, ZDepthMap.Get(ZDepthMap.Type.ARMY_CAMP) + offsetY);
			
			// The pieces are layered from the assets' local y. If initPos is 10, fire1 is set to
			// 10, the torch to 11 and fire to 12.
			initPos = buildingAssetsTransform.localPosition.y;
			
			if(fire1 != null)
			{
				Utils.SetLocalPositionZ(fire1, initPos);
			}
			
			if(torch != null)
			{
				Utils.SetLocalPositionZ(torch, initPos + 1);
			}
			
			if(fire != null)
			{
				Utils.SetLocalPositionZ(fire, initPos + 2);
			}
		}
	}

	public override void ResetZdepth ()
	{
		// Restores only happen in edit mode. Outside it, the layered values from SetZdepth stay in
		// place.
		if(buildingAssets != null && Global.isEditMode)
		{
			if(fire != null)
			{
				Utils.SetLocalPositionZ(fire, localYPosFire);
			}
			
			if(fire1 != null)
			{
				Utils.SetLocalPositionZ(fire1, localYPosFire1);
			}
			
			if(torch != null)
			{
				Utils.SetLocalPositionZ(torch, localYPosTorch);
			}
		}
	}
}
