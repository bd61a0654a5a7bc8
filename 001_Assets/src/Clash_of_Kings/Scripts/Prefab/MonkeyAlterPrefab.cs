/*
 * Shows a building as one of two assets under the same transform: the current level's asset while
 * sleeping, and the level-zero guard asset otherwise. LoadPrefab attaches and textures the level
 * asset, then calls SubInit to build the guard asset, which starts hidden. SetSleepState picks the
 * visible asset, and isSleeping drives ActiveTransform, which ShowAll and HideBuildingAsset use.
 */
using UnityEngine;

public class MonkeyAlterPrefab : BuildingPrefab
{
	/// <summary>
	/// Level-zero copy of the building, parented to thisTransform beside buildingAssets and rebuilt
	/// on every SubInit.
	/// </summary>
	private GameObject		guardStateAsset					= null;
	
	/// <summary>
	/// True shows the level asset and false shows the guard asset; it starts false.
	/// </summary>
	private bool			isSleeping						= false;

	public Transform		activeTransform					= null;
	
	public override void LoadPrefab ()
	{
		// For example, buildingName B at level 3 gives "B/lvl3/atlas0"; a missing texture is only
		// logged, and the asset keeps its own texture.
		texname = buildingName + "/lvl" + level + "/atlas0";
		tex = (Texture2D)BundleManager.Load(texname, typeof(Texture2D));
		
		if(tex == null)
		{
			Debug.Log(string.Format("Texture is not found {0}", texname));
		}
		
		if (reUseObject)
		{
			buildingAssets = MyPoolManager.SpawnPrefab(prefabName, "lvl" + level, buildingName + "/lvl" + level, objectPreload, objectCullAbove).gameObject;
		}
		
		buildingPrefabData = buildingAssets.GetComponent<BuildingPrefabData>();
		buildingSprite = buildingPrefabData.buildingSprite;
		buildingAssetsTransform = buildingAssets.transform;
		buildingAssetsTransform.parent = thisTransform;
		buildingAssetsTransform.localPosition = Vector3.zero;
		
		if(tex != null)
			buildingSprite.GetComponent<Renderer>().sharedMaterial.mainTexture = tex;
		
		AddToMaterialManager(buildingSprite.GetComponent<Renderer>().sharedMaterial);
		
		SubInit();
		
		// The shader is set on buildingAssets only; the guard asset is a separate child of
		// thisTransform and is not covered.
		Manager.materialManager.SetShader(buildingAssets, MaterialManager.ShaderType.TRANSPARENT);
		currentColor = Manager.materialManager.GetCurrentColor();
		
		DestroyWeapon();
		SetWeapon(false);
		
		SetZdepth(0);
		
		// Only the first load notifies the building object; later reloads skip it.
		if (buildingObject != null && isFirstInit)
		{
			buildingObject.InitAfterLoadBuildingPrefab();
		}
		
		shadowClients = gameObject.GetComponentsInChildren<ShadowClient>();
		
		if (hideShadow)
		{
			HideAllShadow();
		}
	}

	public override void SubInit()
	{
		string texname = buildingName + "/lvl0" + "/atlas0";
		Texture2D tex0 = (Texture2D)BundleManager.Load(texname, typeof(Texture2D));
		
		if(tex0 == null)
		{
			Debug.Log(string.Format("Texture is not found {0}", texname));
		}
		
		// Despawns any earlier guard asset first, so repeated loads do not leave a second copy
		// under this building.
		if(guardStateAsset != null)
		{
			MyPoolManager.DespawnPrefab(prefabName, guardStateAsset.transform, 0f);
			guardStateAsset = null;
		}
		
		if (reUseObject)
		{
			guardStateAsset = MyPoolManager.SpawnPrefab(prefabName, "lvl0", buildingName + "/lvl0", objectPreload, objectCullAbove).gameObject;
		}
		else
		{
			guardStateAsset = Instantiate(Resources.Load(buildingName + "/lvl0")) as GameObject;
		}
		
		guardStateAsset.transform.parent = thisTransform;
		guardStateAsset.transform.localPosition = Vector3.zero;
		
		// The first BuildingSprite in the guard asset gets the level-zero texture when it loaded.
		Material cachedMaterial = guardStateAsset.GetComponentInChildren<BuildingSprite>().GetComponent<Renderer>().sharedMaterial;
		if(tex0 != null)
			cachedMaterial.mainTexture = tex0;
		
		guardStateAsset.SetActive(false);
	}

	public void SetSleepState(bool sleep)
	{
		isSleeping = sleep;
		
		if(sleep)
		{
			buildingAssets.SetActive(true);
			// The ActiveTransform property recomputes from isSleeping and does not read this
			// field.
			activeTransform = buildingAssets.transform;
			
			if(guardStateAsset != null)
				guardStateAsset.SetActive(false);
		}
		else
		{
			buildingAssets.SetActive(false);
			
			if(guardStateAsset != null)
			{
				guardStateAsset.SetActive(true);
				activeTransform = guardStateAsset.transform;
			}
		}
	}
	
	override public void HideAll ()
	{
		if(buildingAssets != null)
		{
			buildingAssets.gameObject.SetActive(false);
		}
		
		if(guardStateAsset != null)
		{
			guardStateAsset.gameObject.SetActive(false);
		}
		
		HideAllShadow();
	}
	
	override public void ShowAll ()
	{
		// Reactivates only the asset chosen by isSleeping; shadows come back only in the guard
		// state.
		if (ActiveTransform != null)
		{
			ActiveTransform.gameObject.SetActive(true);
		}
		
		if(!isSleeping)
			ShowAllShadow();
	}
	
	public Transform ActiveTransform
	{
		get
		{
			if(isSleeping)
				return buildingAssets.transform;
			else
				return guardStateAsset.transform;
		}
	}
	
	public override void HideBuildingAsset()
	{
		if (buildingAssets != null)
		{
			ActiveTransform.gameObject.SetActive(false);
		}
		
		HideShadow();
	}

	override public void StopAllAnimation()
	{
		if(!isSleeping)
		{
			// Particles stop only in the guard state; animators and animations below stop in both,
			// all from the level asset's data.
			if (buildingPrefabData.particleSystems != null && 0 < buildingPrefabData.particleSystems.Length)
			{
				for (int i = 0; i < buildingPrefabData.particleSystems.Length; i++)
				{
					buildingPrefabData.particleSystems[i].Stop();
				}
			}
		}
			
		if (buildingPrefabData.spriteAnimators != null && 0 < buildingPrefabData.spriteAnimators.Length)
		{
			for (int i = 0; i < buildingPrefabData.spriteAnimators.Length; i++)
			{
				// Cleared before Stop so the animator does not start again by itself.
				buildingPrefabData.spriteAnimators[i].playAutomatically = false;
				
				buildingPrefabData.spriteAnimators[i].Stop();
			}
		}
		
		if (buildingPrefabData.animations != null && 0 < buildingPrefabData.animations.Length)
		{
			for (int i = 0; i < buildingPrefabData.animations.Length; i++)
			{
				buildingPrefabData.animations[i].Stop();
			}
		}
	}
}
