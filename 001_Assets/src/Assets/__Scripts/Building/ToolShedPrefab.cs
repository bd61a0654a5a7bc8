/*
 * Loads a level-specific atlas and pooled asset, attaches the asset under this transform and makes
 * it fully transparent before rebuilding the weapon and depth. A 0.5-second fade-in starts on a
 * first init with a building object, or whenever no building object is attached.
 */
using UnityEngine;

public class ToolShedPrefab : BuildingPrefab
{
	public override void LoadPrefab()
	{
		// For level 3 the texture path ends in /lvl3/atlas0, and the pool is asked for lvl3 as
		// well.
		texname = buildingName + "/lvl" + level + "/atlas0";
		tex = (Texture2D)BundleManager.Load(texname, typeof(Texture2D));
		if (tex == null)
		{
			UnityEngine.Debug.Log($"Texture is not found {texname}");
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
		if (tex != null)
		{
			buildingSprite.GetComponent<Renderer>().sharedMaterial.mainTexture = tex;
		}
		AddToMaterialManager(buildingSprite.GetComponent<Renderer>().sharedMaterial);
		SubInit();
		Manager.materialManager.SetShader(buildingAssets, MaterialManager.ShaderType.TRANSPARENT);
		currentColor = Manager.materialManager.GetCurrentColor();
		if (buildingAssets != null)
		{
			// Alpha starts at 0 so the Fadein coroutine below can raise it.
			SpriteManager.SetColor(buildingAssets, new Color(currentColor.r, currentColor.g, currentColor.b, 0f));
		}
		DestroyWeapon();
		SetWeapon();
		SetZdepth();
		if (buildingObject != null && isFirstInit)
		{
			StartCoroutine(Fadein(0.5f, 0f));
			buildingObject.InitAfterLoadBuildingPrefab();
		}
		else if (buildingObject == null)
		{
			StartCoroutine(Fadein(0.5f, 0f));
		}
		shadowClients = base.gameObject.GetComponentsInChildren<ShadowClient>();
		if (hideShadow)
		{
			HideAllShadow();
		}
	}
}
