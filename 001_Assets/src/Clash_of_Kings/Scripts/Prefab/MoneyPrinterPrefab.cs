/*
 * Resource building that plays a cash-collect effect when it emits and loads its level texture and
 * pooled assets. LoadPrefab puts the atlas into the sprite's shared material, registers that
 * material and runs SubInit. It then makes the assets fully transparent so Fadein can reveal them.
 */
using UnityEngine;

public class MoneyPrinterPrefab : ResourceBuildingPrefab
{
	override public void EmitResource (int size)
	{
		// The effect appears at the building assets, on the floor z depth used for effects. size
		// is passed through unchanged.
		EffectManager.Instance.Add(EffectReference.Type.MoneyPrinterCollectCash,
		                           buildingAssetsTransform.position,
		                           4f,
		                           ZDepthMap.GetFloorZ(ZDepthMap.Type.EFFECT),
		                           size);	
	}
	
	public override void LoadPrefab ()
	{
		texname = buildingName + "/lvl" + level + "/atlas0";
		tex = (Texture2D)BundleManager.Load(texname, typeof(Texture2D));
		
		if(tex == null)
		{
			Debug.Log(string.Format("Texture is not found {0}", texname));
		}
		
		if (reUseObject)
		{
			// Without reUseObject nothing is spawned here, so buildingAssets must already be set,
			// because the next line reads a component from it.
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
		
		Manager.materialManager.SetShader(buildingAssets, MaterialManager.ShaderType.TRANSPARENT);
		currentColor = Manager.materialManager.GetCurrentColor();
		
		if (buildingAssets != null)
		{
			SpriteManager.SetColor(buildingAssets, new Color(currentColor.r, currentColor.g, currentColor.b, 0));
		}
		
		DestroyWeapon();
		SetWeapon(false);
		
		SetZdepth(0);
		
		// On first init with a building object, the prefab fades in and the building object gets
		// InitAfterLoadBuildingPrefab. With no building object it only fades in. Otherwise it
		// stays at alpha 0 here.
		if (buildingObject != null && isFirstInit)
		{
			StartCoroutine(Fadein(0.5f, 0f));
			
			buildingObject.InitAfterLoadBuildingPrefab();
		}
		else if(buildingObject == null)
		{
			StartCoroutine(Fadein(0.5f, 0f));
		}
		
		shadowClients = gameObject.GetComponentsInChildren<ShadowClient>();
		
		if (hideShadow)
		{
			HideAllShadow();
		}
	}
}
