/*
 * Loads the command-center building, switching to campaign town-hall art when a campaign fight is
 * running. Init chooses the prefab name and asset folder, either from the campaign's town-hall
 * type or from the passed name. SetLevel may replace the level based on the floor background, then
 * hands off to the base class. LoadPrefab builds the atlas and prefab paths from the stored name
 * and level, spawns the assets from the pool, applies the atlas and makes them fully transparent.
 * It then starts a half-second Fadein and refreshes the shadow clients.
 */
using UnityEngine;

public class CommandCenterPrefab : BuildingPrefab
{

    private TileObject.Type type;

    public override void Init(string buildingName)
    {
        // In a campaign the passed name is ignored: the prefab name is the town-hall type name
        // with no "Prefab" suffix, and assets come from the SP_Assets_Lanrerix folder.
        if (FightScreen.isCampaign)
        {
            prefabName = CampaignReference.Get(FightScreen.campType).townHallType.ToString();
            this.buildingName = Global.prefabBuilding + "SP_Assets_Lanrerix/"+ CampaignReference.Get(FightScreen.campType).townHallType.ToString();
        }
        else
        {
            prefabName = buildingName + "Prefab";
            this.buildingName = Global.prefabBuilding + buildingName;
        }
        thisTransform = transform;
        // Shadows of this building are layered at the building-shadow depth.
        zDepthShadow = ZDepthMap.Get(ZDepthMap.Type.BUILDING_SHADOW);
        shadowClients = gameObject.GetComponentsInChildren<ShadowClient>();
    }

    public override void SetLevel(int buildingLevel, bool isCampaign = false, TileObject.Type type = TileObject.Type.NULL, bool isFirstInit = false, bool hideShadow = false)
    {
        // Only the two campaign town-hall types tie their level to the floor background: LEVEL2
        // forces level 2, LEVEL3 forces level 3, and any other background keeps the requested
        // level.
        if(FightScreen.isCampaign)
        {
            switch (CampaignReference.Get(FightScreen.campType).townHallType)
            {
                case CampaignReference.TownHallType.ColonialBarracks:
                case CampaignReference.TownHallType.LargeTent:
                    if (Floor.Instance.GetCurrentBackgroundType() == Floor.BG_Type.LEVEL2)
                    {
                        buildingLevel = 2;
                    }
                    else if (Floor.Instance.GetCurrentBackgroundType() == Floor.BG_Type.LEVEL3)
                    {    
                        buildingLevel = 3;
                    }
                    
                    break;

            }
        }

        base.SetLevel(buildingLevel, isCampaign, type, isFirstInit, hideShadow);
    }

    public override void LoadPrefab()
    {
        texname = buildingName + "/lvl" + level + "/atlas0";

        // The two town-hall types swap atlases on some backgrounds: ColonialBarracks on LEVEL3
        // draws with the LargeTent atlas, and LargeTent on LEVEL2 with the ColonialBarracks atlas.
        // Example: a LargeTent at level 2 on LEVEL2 gets a texname ending in
        // ColonialBarracks/lvl2/atlas0, while its prefab still comes from the LargeTent folder.
        if (FightScreen.isCampaign)
        {
            switch (CampaignReference.Get(FightScreen.campType).townHallType)
            {
                case CampaignReference.TownHallType.ColonialBarracks:
                    if (Floor.Instance.GetCurrentBackgroundType() == Floor.BG_Type.LEVEL3)
                    {
                        texname = Global.prefabBuilding + "SP_Assets_Lanrerix/LargeTent/lvl" + level + "/atlas0";
                    }
                    break;
                case CampaignReference.TownHallType.LargeTent:
                    if (Floor.Instance.GetCurrentBackgroundType() == Floor.BG_Type.LEVEL2)
                    {
                        texname = Global.prefabBuilding + "SP_Assets_Lanrerix/ColonialBarracks/lvl" + level + "/atlas0";
                    }
                    break;
            }
        }

        tex = BundleManager.Load(texname, typeof(Texture2D)) as Texture2D;

        // A missing atlas is only logged. The sprite then keeps whatever texture its shared
        // material already has.
        if (tex == null)         {
            Debug.Log(string.Format("Texture is not found {0}", texname));
        }

        if (reUseObject)         {
            buildingAssets = MyPoolManager.SpawnPrefab(prefabName, "lvl" + level, buildingName + "/lvl" + level, objectPreload, objectCullAbove, Vector3.zero).gameObject;
        }
        
        buildingPrefabData = buildingAssets.GetComponent<BuildingPrefabData>();
        buildingSprite = buildingPrefabData.buildingSprite;
        buildingAssetsTransform = buildingAssets.transform;
        buildingAssetsTransform.parent = thisTransform;
        buildingAssetsTransform.localPosition = Vector3.zero;

        if (tex != null)         {
            buildingSprite.GetComponent<Renderer>().sharedMaterial.mainTexture = tex;
        }
        
        AddToMaterialManager(buildingSprite.GetComponent<Renderer>().sharedMaterial);
        SubInit();
        Manager.materialManager.SetShader(buildingAssets, MaterialManager.ShaderType.TRANSPARENT);
        currentColor = Manager.materialManager.GetCurrentColor();
        // Assets are set to zero alpha in the scene's current tint, so the Fadein coroutine
        // started below begins from fully transparent.
        SpriteManager.SetColor(buildingAssets, new Color(currentColor.r, currentColor.g, currentColor.b, 0f), true);
        DestroyWeapon();
        SetWeapon(false);
        SetZdepth(0f);

        // Both branches start the fade-in; only a first load that has a building object also calls
        // InitAfterLoadBuildingPrefab.
        if (buildingObject != null && isFirstInit)         {
            StartCoroutine(Fadein(0.5f, 0f));
            buildingObject.InitAfterLoadBuildingPrefab();
        }
        else
        {
            StartCoroutine(Fadein(0.5f, 0f));
        }

        // Shadow clients are collected again because the newly parented assets add children that
        // Init could not see.
        shadowClients = gameObject.GetComponentsInChildren<ShadowClient>();
        if (hideShadow)
        {
            HideAllShadow();
        }
    }
}
