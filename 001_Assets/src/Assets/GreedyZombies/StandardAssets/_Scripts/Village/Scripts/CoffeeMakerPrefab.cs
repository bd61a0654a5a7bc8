/*
 * Resource building that plays the coffee maker collect effect at its assets' position.
 */
using UnityEngine;

public class CoffeeMakerPrefab : ResourceBuildingPrefab
{
	#region Override
	public override void EmitResource(int size)
	{
		EffectManager.Instance.Add(EffectReference.Type.CoffeeMakerCollect, buildingAssetsTransform.position, 4, ZDepthMap.GetFloorZ(ZDepthMap.Type.EFFECT), size);
	}
	#endregion
}
