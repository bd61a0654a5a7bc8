/*
 * Drives a building whose asset holds a missile sprite, the child named ElectricalTower, and a
 * hatch sprite. SubInit captures the missile's local position and the hatch's scale. Reset
 * restores those values, while ShowInInfoPanel collapses the hatch and moves the missile to the
 * origin. LoadPrefab always uses the lvl1 atlas and pooled lvl1 asset, whatever the level. UnLoad
 * re-enables and resets both sprites before pooling or destroying the asset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SurfaceToAirPrefab : BuildingPrefab
{
	private SpriteAnimator[] animators;

	public GameObject missileSprite;

	private GameObject hatch;

	private Vector3 oldSpritePos;

	/// <summary>
	/// SubInit replaces this default with the hatch sprite's own scale.
	/// </summary>
	private Vector3 oldSpiteScale = new Vector3(5.2f, 5.2f, 1f);

	public override void SubInit()
	{
		animators = buildingAssets.GetComponentsInChildren<SpriteAnimator>();
		missileSprite = buildingAssetsTransform.Find("ElectricalTower").gameObject;
		hatch = buildingAssetsTransform.Find("Hatch").gameObject;
		oldSpritePos = missileSprite.transform.localPosition;
		oldSpiteScale = hatch.gameObject.GetComponent<tk2dBaseSprite>().scale;
		missileSprite.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
		missileSprite.gameObject.SetActive(true);
	}

	public override IEnumerator Fadein(float fadeoutSeconds, float delaySecond)
	{
		// Waits delaySecond, then fades the whole asset to the current material colour at full
		// alpha over fadeoutSeconds.
		yield return new WaitForSeconds(delaySecond);
		SpriteManager.ColorTo(buildingAssets, new Color(currentColor.r, currentColor.g, currentColor.b, 1f), fadeoutSeconds);
	}

	public void Reset()
	{
		// Restores the values SubInit captured; hatch and missileSprite must already have been
		// found by SubInit or ShowBuildingAsset.
		hatch.gameObject.GetComponent<tk2dBaseSprite>().scale = oldSpiteScale;
		missileSprite.GetComponent<tk2dClippedSprite>().ClipRect = new Rect(0f, 1f, 1f, 0f);
		missileSprite.transform.localPosition = oldSpritePos;
	}

	public void ShowInInfoPanel()
	{
		hatch.gameObject.GetComponent<tk2dBaseSprite>().scale = Vector3.zero;
		missileSprite.GetComponent<tk2dClippedSprite>().ClipRect = new Rect(0f, 1f, 1f, -1f);
		missileSprite.transform.localPosition = Vector3.zero;
	}

	public void PlayVillageAnimation()
	{
		// Plays the village-view clip on each animation in the prefab data; a null or empty array
		// does nothing.
		if (buildingPrefabData.animations != null && buildingPrefabData.animations.Length > 0)
		{
			for (int i = 0; i < buildingPrefabData.animations.Length; i++)
			{
				buildingPrefabData.animations[i].Play("HomingMissile_VillageView_anim");
			}
		}
	}

	public override void LoadPrefab()
	{
		// The path is fixed to lvl1, so every level of this building loads the same texture and
		// pooled asset.
		texname = Global.prefabBuilding + "SurfaceToAir/lvl1/atlas0";
		tex = (Texture2D)BundleManager.Load(texname, typeof(Texture2D));
		if (tex == null)
		{
			UnityEngine.Debug.Log($"Texture is not found {texname}");
		}
		if (reUseObject)
		{
			// When reUseObject is false, buildingAssets must already be assigned, because the next
			// line reads it.
			buildingAssets = MyPoolManager.SpawnPrefab(prefabName, "lvl1", buildingName + "/lvl1", objectPreload, objectCullAbove).gameObject;
		}
		buildingPrefabData = buildingAssets.GetComponent<BuildingPrefabData>();
		buildingSprite = buildingPrefabData.buildingSprite;
		buildingAssetsTransform = buildingAssets.transform;
		buildingAssetsTransform.parent = thisTransform;
		buildingAssetsTransform.localPosition = Vector3.zero;
		if (tex != null)
		{
			buildingSprite.GetComponent<Renderer>().sharedMaterial.mainTexture = tex;
		}
		AddToMaterialManager(buildingSprite.GetComponent<Renderer>().sharedMaterial);
		SubInit();
		Manager.materialManager.SetShader(buildingAssets, MaterialManager.ShaderType.TRANSPARENT);
		currentColor = Manager.materialManager.GetCurrentColor();
		DestroyWeapon();
		SetWeapon();
		SetZdepth();
		if (buildingObject != null && isFirstInit)
		{
			buildingObject.InitAfterLoadBuildingPrefab();
		}
		shadowClients = base.gameObject.GetComponentsInChildren<ShadowClient>();
		if (hideShadow)
		{
			HideAllShadow();
		}
	}

	public override void ShowBuildingAsset()
	{
		if (buildingAssets != null)
		{
			buildingAssets.gameObject.SetActive(true);
			// When missileSprite is null, both children are looked up again before being shown.
			if (missileSprite == null)
			{
				missileSprite = buildingAssets.transform.Find("ElectricalTower").gameObject;
				hatch = buildingAssets.transform.Find("Hatch").gameObject;
			}
			missileSprite.gameObject.SetActive(true);
			StartCoroutine(Fadein(0.1f, 0f));
		}
	}

	public override void SetZdepth(float offsetY = 0f)
	{
		if (buildingAssets != null)
		{
			// Uses the ARMY_CAMP depth for this building and ignores offsetY.
			Utils.SetPositionY(buildingAssetsTransform, ZDepthMap.Get(ZDepthMap.Type.ARMY_CAMP));
		}
	}

	public void ResetAnimators()
	{
		if (animators != null && animators.Length > 0)
		{
			for (int i = 0; i < animators.Length; i++)
			{
				// Rewinds each SpriteAnimator collected in SubInit to frame 0; before SubInit the
				// array is null and nothing happens.
				animators[i].SetFrame(0);
			}
		}
	}

	public override void UnLoad()
	{
		// Both sprites are switched back on before the asset goes back to the pool or is
		// destroyed.
		if (missileSprite != null)
		{
			missileSprite.SetActive(true);
			hatch.SetActive(true);
		}
		StopCoroutine("LoadPrefabInBackground");
		if (!(buildingSprite == null))
		{
			Reset();
			Manager.materialManager.Remove(buildingSprite.GetComponent<Renderer>().sharedMaterial);
			if (reUseObject)
			{
				MyPoolManager.DespawnPrefab(prefabName, buildingAssetsTransform);
				buildingAssets = null;
			}
			else
			{
				UnityEngine.Object.DestroyImmediate(buildingAssets);
			}
		}
	}
}
