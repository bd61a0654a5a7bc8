/*
 * Resource building whose collect effect is the energy drink machine effect, placed at the effect
 * floor depth.
 */
using UnityEngine;

public class CanningMachinePrefab : ResourceBuildingPrefab
{
	#region Override
	public override void EmitResource(int size)
	{
		EffectManager.Instance.Add(EffectReference.Type.EnergyDrinkMachineCollect, buildingAssetsTransform.position, 4, ZDepthMap.GetFloorZ(ZDepthMap.Type.EFFECT), size);
	}
	#endregion
}
