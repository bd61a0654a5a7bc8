/*
 * Decoration prefab for the SP asset set, following the same flow as the obstacle prefab. SetLevel
 * maps some camp types to level 2 or 3 from the background and forwards the level, zero included.
 * LoadPrefab chooses the atlas path, loads and tints the assets transparent, and always starts a
 * fade-in.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class SPDecorationPrefab : BuildingPrefab
{
	TileObject.Type	type;
	
	public override void Init (string buildingName)
	{
		prefabName = buildingName + "Prefab";
		this.buildingName = Global.prefabBuilding + "SP_Assets_Lanrerix/" + buildingName;
		
		thisTransform = transform;
		
		// The building shadow depth is cached here at init.
		zDepthShadow = ZDepthMap.Get(ZDepthMap.Type.BUILDING_SHADOW);
		
		shadowClients = gameObject.GetComponentsInChildren<ShadowClient>();
	}
	
	public override void SetLevel (int buildingLevel, [Optional, DefaultParameterValue(false)] bool isCampaign, [Optional, DefaultParameterValue(TileObject.Type.NULL)] TileObject.Type type, bool isFirstInit = false, bool hideShadow = false)
	{
		this.type = type;
		
		// Flags and the small and group rocks change only on LEVEL2. The other listed types also
		// change on LEVEL3. Any other type or background keeps the level passed in.
		switch(type)
		{
		case TileObject.Type.CAMP_FLAG:
		case TileObject.Type.CAMP_RALLY_FLAG:
		case TileObject.Type.CAMP_ROCK_GROUP:
		case TileObject.Type.CAMP_ROCK_SMALL:
			{
				if(Floor.Instance.GetCurrentBackgroundType() == Floor.BG_Type.LEVEL2)
				{
					buildingLevel = 2;
				}
			}
			break;
		case TileObject.Type.CAMP_DEAD_PALM:
		case TileObject.Type.CAMP_ROCK_LARGE:
		case TileObject.Type.CAMP_ROCK_MEDIUM:
		case TileObject.Type.CAMP_SKULL:
		case TileObject.Type.SMALL_TENT:
		case TileObject.Type.COLONIAL_TENT:
			{
				if(Floor.Instance.GetCurrentBackgroundType() == Floor.BG_Type.LEVEL2)
				{
					buildingLevel = 2;
				}
				else if(Floor.Instance.GetCurrentBackgroundType() == Floor.BG_Type.LEVEL3)
				{
					buildingLevel = 3;
				}
			}
			break;
		}

		base.SetLevel (buildingLevel, isCampaign, type, isFirstInit, hideShadow);
	}
	
	public override void LoadPrefab ()
	{
		texname = buildingName + "/lvl" + level + "/atlas0";
		
		switch(type)
		{
		case TileObject.Type.CAMP_ROCK_MEDIUM:
			{
				if(level == 2)
				{
					texname = Global.prefabBuilding+"Obstacles_Lanrerix/BrokenCement/" + "lvl" + level + "/atlas0";
				}
			}
			break;
		case TileObject.Type.CAMP_ROCK_GROUP:
			{
				if(level == 2)
				{
					texname = Global.prefabBuilding+"Obstacles_Lanrerix/Tire/" + "lvl" + level + "/atlas0";
				}
			}
			break;
		case TileObject.Type.SMALL_TENT:
			{
				// At level 2 SMALL_TENT loads the ColonialTent atlas, and at level 3 COLONIAL_TENT
				// loads the SmallTent atlas, so the two tent types swap textures.
				if(level == 2)
				{
					texname = Global.prefabBuilding+"SP_Assets_Lanrerix/ColonialTent/" + "lvl" + level + "/atlas0";
				}
			}
			break;
		case TileObject.Type.COLONIAL_TENT:
			{
				if(level == 3)
				{
					texname = Global.prefabBuilding+"SP_Assets_Lanrerix/SmallTent/" + "lvl" + level + "/atlas0";
				}
			}
			break;
		case TileObject.Type.CAMP_DEAD_PALM:
		case TileObject.Type.CAMP_FLAG:
		case TileObject.Type.CAMP_RALLY_FLAG:
		case TileObject.Type.CAMP_ROCK_LARGE:
		case TileObject.Type.CAMP_ROCK_SMALL:
		case TileObject.Type.CAMP_SKULL:
			{
				if(level == 2)
				{
					texname = Global.prefabBuilding+"Obstacles_Lanrerix/Kiddy/" + "lvl" + level + "/atlas0";
				}
			}
			break;
		}
		
		tex = (Texture2D)BundleManager.Load(texname, typeof(Texture2D));
		
		// A missing texture is only logged, and the shared material keeps its current texture.
		if(tex == null)
		{
			Debug.Log(string.Format("Texture is not found {0}", texname));
		}
		
		if (reUseObject)
		{
			// Without reUseObject, buildingAssets must already be set before this point.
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
		
		SpriteManager.SetColor(buildingAssets, new Color(currentColor.r, currentColor.g, currentColor.b, 0));
		
		DestroyWeapon();
		SetWeapon(false);
		
		SetZdepth(0);
		
		// Both branches fade in. Only a building object on its first init also gets
		// InitAfterLoadBuildingPrefab.
		if (buildingObject != null && isFirstInit)
		{
			StartCoroutine(Fadein(0.5f, 0f));
			
			buildingObject.InitAfterLoadBuildingPrefab();
		}
		else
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
