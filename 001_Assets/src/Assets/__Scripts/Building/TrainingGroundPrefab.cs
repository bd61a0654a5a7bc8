/*
 * Manages a building whose DoorGlow child is kept outside the pooled asset while loaded. SubInit
 * hides the glow and reparents it beside the asset. HideAll and ShowAll toggle it with the asset,
 * but ShowAll shows it only while the barrack is training. UnLoad moves it back inside the asset
 * and re-enables it before despawning, so the next SubInit can find it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrainingGroundPrefab : BuildingPrefab
{
	public Transform light;

	public override void SubInit()
	{
		light = buildingAssetsTransform.Find("DoorGlow");
		NGUITools.SetActive(light.gameObject, false);
		light.parent = buildingAssetsTransform.parent.transform;
	}

	/// <summary>
	/// Empty override, so calls do nothing for this building.
	/// </summary>
	public override void SubAnimateScale(Vector3 maxScaleValue, float animateSecondsValue, Hashtable optional)
	{
	}

	public override void UnLoad()
	{
		StopCoroutine("LoadPrefabInBackground");
		if (!(buildingSprite == null))
		{
			Manager.materialManager.Remove(buildingSprite.GetComponent<Renderer>().sharedMaterial);
			if (reUseObject)
			{
				if (light != null)
				{
					light.parent = buildingAssetsTransform;
					light.gameObject.SetActive(true);
				}
				MyPoolManager.DespawnPrefab(prefabName, buildingAssetsTransform);
				buildingAssets = null;
				buildingAssetsTransform = null;
				buildingSprite = null;
			}
			else
			{
				UnityEngine.Object.DestroyImmediate(buildingAssets);
			}
		}
	}

	public override void HideAll()
	{
		if (buildingAssets != null)
		{
			buildingAssets.gameObject.SetActive(false);
			HideAllShadow();
			if (light != null)
			{
				light.gameObject.SetActive(false);
			}
		}
	}

	public override void ShowAll()
	{
		if (buildingAssets != null)
		{
			buildingAssets.gameObject.SetActive(true);
			ShowAllShadow();
			// Requires buildingObject to be a BaseBarrack for the IsTraining check.
			if (light != null && (buildingObject as BaseBarrack).IsTraining)
			{
				light.gameObject.SetActive(true);
			}
		}
	}
}
