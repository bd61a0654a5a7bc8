/*
 * Shows rubble for destroyed buildings and spent traps. SetLevel maps a building type to one of
 * five rubble prefabs, all drawn with a shared Data atlas. SetReArmTrapsLevel does the same but
 * adds trap types, each with its own prefab and atlas, and picks the spring-trap look from the
 * floor background. Both methods unload earlier assets, spawn from one pool named
 * DestructionBuildings and instantiate a fixed fallback prefab if nothing is returned. They then
 * apply the atlas, register the material, reset weapon and depth, and start a zero-length fade-in.
 * SetZdepth puts rubble at the army-camp depth, except for spring traps.
 */
using UnityEngine;

public class DestructionBuildingsPrefab : BuildingPrefab
{
    /// <summary>
    /// Stored by both level methods so that SetZdepth can leave spring traps where they are.
    /// </summary>
    private TileObject.Type type;
    public override void Init(string buildingName)
    {
        prefabName = buildingName + "Prefab";
        this.buildingName = Global.prefabBuilding + buildingName;
        thisTransform = transform;
        // Rubble shadows are drawn at grass depth rather than at the building-shadow depth.
        zDepthShadow = ZDepthMap.Get(ZDepthMap.Type.GRASS);
        shadowClients = gameObject.GetComponentsInChildren<ShadowClient>();
    }

    /// <summary>
    /// Rubble always sits at this object's origin, with no offset per type.
    /// </summary>
    public override void SubInit()
    {
        buildingAssetsTransform.localPosition = new Vector3(0f, 0f, 0f);
    }

    public override void SetLevel(int buildingLevel, bool isCampaign = false, TileObject.Type type = TileObject.Type.NULL, bool isFirstInit = false, bool hideShadow = false)        {
        this.isFirstInit = isFirstInit;
        this.hideShadow = hideShadow;
        level = buildingLevel;
        this.type = type;
        // Earlier rubble is released so that only one asset hangs under this object.
        if (buildingAssets != null)         {
            UnLoad();
        }
        string constructionAssetPath = buildingName + "/Destruction_1x1_Stone/lvl1";
        texname = constructionAssetPath;
        objName = string.Empty;
        // All rubble shares one pool name, whatever the building's own prefab name; objName
        // selects the item within that pool.
        string genericPrefabName = "DestructionBuildings";
        // Type picks the rubble size: walls get Destruction_lvl1 at any level, huts and tents get
        // lvl2, town hall and clan castle get lvl4, army camp gets lvl5, and every other type gets
        // lvl3. Example: CLAN_CASTLE spawns item Destruction_lvl4 from
        // buildingName/Destruction_lvl4.
        switch (type)
        {
            case TileObject.Type.WALL:
                if (buildingLevel <= 4)                                      
                {
                    objName = "Destruction_lvl1";
                }
                else
                {
                    objName = "Destruction_lvl1";
                }

                break;
            case TileObject.Type.BUILDERS_HUT:
            case TileObject.Type.SMALL_TENT:
            case TileObject.Type.COLONIAL_TENT:
                objName = "Destruction_lvl2";
                break;
            case TileObject.Type.ELIXIR_STORAGE: // destruction sprite is same with barrack
                objName = "Destruction_lvl3";
                break;
            case TileObject.Type.LABORATORY:
                objName = "Destruction_lvl3";
                break;
            case TileObject.Type.TOWN_HALL:
            case TileObject.Type.CLAN_CASTLE:
                objName = "Destruction_lvl4";
                break;
            case TileObject.Type.ARMY_CAMP:
                objName = "Destruction_lvl5";
                break;
            case TileObject.Type.WIZARD_TOWER:
            case TileObject.Type.GOLD_MINE:
            case TileObject.Type.ELIXIR_COLLECTOR:
            case TileObject.Type.BARRACK:
            case TileObject.Type.SPELL_FACTORY:
                objName = "Destruction_lvl3";
                break;
            default:
                objName = "Destruction_lvl3";
                break;
        }
        constructionAssetPath = buildingName + "/" + objName;
        // Every rubble variant in SetLevel draws with the same Data atlas.
        texname = buildingName + "/Data/atlas0";
        tex = BundleManager.Load(texname, typeof(Texture2D)) as Texture2D;
        if (tex == null)         {
            Debug.Log(string.Format("Texture is not found {0}", texname));
        }

        // Without pooling, the rubble is loaded from Resources by its path.
        if (reUseObject)             buildingAssets = MyPoolManager.SpawnPrefab(genericPrefabName, objName, constructionAssetPath, objectPreload, objectCullAbove, Vector3.zero).gameObject;
        else        {
            buildingAssets = Instantiate(Resources.Load(constructionAssetPath)) as GameObject;
        }
        // If nothing was obtained, a fixed fallback prefab from Resources is instantiated instead,
        // so the steps below have an object to work on.
        if (buildingAssets == null)
        {
            buildingAssets = Instantiate(Resources.Load("Prefabs/TileObjects/Buildings/AirBomb/lvl")) as GameObject; 
        }
        buildingAssetsTransform = buildingAssets.transform;
        buildingAssetsTransform.parent = thisTransform;
        buildingAssetsTransform.localPosition = Vector3.zero;
        // The sprite is found by searching the children rather than through BuildingPrefabData.
        buildingSprite = buildingAssets.GetComponentInChildren<BuildingSprite>();
        // A missing material stops the load before the color, fade-in and notification steps.
        if (buildingSprite.GetComponent<Renderer>().sharedMaterial == null)
        {
            Debug.LogError("null material " + buildingName);
            return;
        }

        if (tex != null)
        {
            buildingSprite.GetComponent<Renderer>().sharedMaterial.mainTexture = tex;
        }
        AddToMaterialManager(buildingSprite.GetComponent<Renderer>().sharedMaterial);
        SubInit();
        DestroyWeapon();
        SetWeapon(false);
        SetZdepth(0f);
        currentColor = Manager.materialManager.GetCurrentColor();
        // Rubble is set to zero alpha in the current tint before Fadein is started with zero
        // duration and zero delay.
        if ( buildingAssets != null)
        {
            SpriteManager.SetColor(buildingAssets , new Color(currentColor.r, currentColor.g, currentColor.b, 0f), true);
        }
        
        // A first load with a building object fades in and notifies that object; with no building
        // object it only fades in. A later load that has a building object starts no fade-in here.
        if (buildingObject != null && isFirstInit)
        {
            StartCoroutine(Fadein(0f, 0f));
            buildingObject.InitAfterLoadBuildingPrefab();
        }
        else if (buildingObject == null)        {
            StartCoroutine(Fadein(0f, 0f));
        }
    }

    /// <summary>
    /// Same flow as SetLevel, but it also covers traps, does not store hideShadow and skips the
    /// zero-alpha reset before the fade-in.
    /// </summary>
    public override void SetReArmTrapsLevel(int buildingLevel, bool isCampaign = false, TileObject.Type type = TileObject.Type.NULL, bool isFirstInit = false)  
          {
            this.isFirstInit = isFirstInit;
            level = buildingLevel;
            this.type = type;
            if (buildingAssets != null)
            {
                UnLoad();
            }
            string constructionAssetPath = buildingName + "/Destruction_1x1_Stone/lvl1";
            texname = constructionAssetPath;
            objName = string.Empty;
            string genericPrefabName = "DestructionBuildings";

            // Non-trap types keep the shared Data atlas. Each trap case below replaces it with its
            // own Destruction_<name>/lvl1 atlas.
            texname = buildingName + "/Data/atlas0";
            switch (type)
            {
                case TileObject.Type.WALL:
                    if (buildingLevel <= 4)                                      
                    {
                        objName = "Destruction_lvl1";
                    }
                    else
                    {
                        objName = "Destruction_lvl1";
                    }
                    constructionAssetPath = buildingName + "/" + objName;
                    break;            
                case TileObject.Type.BUILDERS_HUT:
                case TileObject.Type.SMALL_TENT:
                case TileObject.Type.COLONIAL_TENT:
                    objName = "Destruction_lvl2";
                    constructionAssetPath = buildingName + "/" + objName;
                    break;
                case TileObject.Type.ELIXIR_STORAGE: // destruction sprite is same with barrack
                    objName = "Destruction_lvl3";
                    constructionAssetPath = buildingName + "/" + objName;
                    break;
                case TileObject.Type.LABORATORY:
                    objName = "Destruction_lvl3";
                    constructionAssetPath = buildingName + "/" + objName;
                    break;
                case TileObject.Type.TOWN_HALL:
                case TileObject.Type.CLAN_CASTLE:
                    objName = "Destruction_lvl4";
                    constructionAssetPath = buildingName + "/" + objName;
                    break;
                case TileObject.Type.ARMY_CAMP:
                    objName = "Destruction_lvl5";
                    constructionAssetPath = buildingName + "/" + objName;
                    break;
                case TileObject.Type.BOMB:
                    objName = "Explosives_lvl1";
                    texname = buildingName + "/Destruction_Explosives/lvl1/atlas0";
                    constructionAssetPath = buildingName + "/Explosives_lvl1";
                    break;      
                // Spring-trap rubble follows the floor background: LEVEL2 uses the MovieSet
                // variant, LEVEL3 the ParkingLot variant and any other background the plain one,
                // all drawn with the same HydraulicTrap atlas. Example: LEVEL3 gives item
                // HydraulicTrap_lvl1_ParkingLot from buildingName/HydraulicTrap_lvl1_ParkingLot.
                case TileObject.Type.SPRING_TRAP:
                    if (Floor.Instance.GetCurrentBackgroundType() == Floor.BG_Type.LEVEL2)
                    {
                        objName = "HydraulicTrap_lvl1_MovieSet" ;                            
                        texname = buildingName + "/Destruction_HydraulicTrap/lvl1/atlas0";
                        constructionAssetPath = buildingName + "/HydraulicTrap_lvl1_MovieSet"; ;
                    }
                    else if (Floor.Instance.GetCurrentBackgroundType() == Floor.BG_Type.LEVEL3)
                    {
                        objName =  "HydraulicTrap_lvl1_ParkingLot";                             
                        texname = buildingName + "/Destruction_HydraulicTrap/lvl1/atlas0";
                        constructionAssetPath =buildingName + "/HydraulicTrap_lvl1_ParkingLot";
                    }
                    else
                    {
                        objName = "HydraulicTrap_lvl1";                                      
                        texname = buildingName + "/Destruction_HydraulicTrap/lvl1/atlas0";
                        constructionAssetPath = buildingName + "/HydraulicTrap_lvl1";
                    }
                    break;
                // Trap rubble is always level 1, whatever buildingLevel was passed.
                case TileObject.Type.GIANT_BOMB:
                    objName = "CrateOfExplosives_lvl1";
                     texname = buildingName + "/Destruction_CrateOfExplosives/lvl1/atlas0";
                    constructionAssetPath = buildingName + "/CrateOfExplosives_lvl1";
                    break;
                case TileObject.Type.AIR_BOMB:
                    objName = "SurfaceToAir_lvl1";
                    texname = buildingName + "/Destruction_SurfaceToAir/lvl1/atlas0";
                    constructionAssetPath = buildingName + "/SurfaceToAir_lvl1";
                    break;
                case TileObject.Type.SEEKING_AIR_MINE:
                    objName = "HomingMissile_lvl1";
                    texname = buildingName + "/Destruction_HomingMissile/lvl1/atlas0";
                    constructionAssetPath = buildingName + "/HomingMissile_lvl1";
                    break;
                case TileObject.Type.WIZARD_TOWER:
                case TileObject.Type.GOLD_MINE:
                case TileObject.Type.ELIXIR_COLLECTOR:
                case TileObject.Type.BARRACK:
                case TileObject.Type.SPELL_FACTORY:
                    objName = "Destruction_lvl3";
                    constructionAssetPath = buildingName + "/" + objName;
                    break;
                default:
                    objName = "Destruction_lvl3";
                    constructionAssetPath = buildingName + "/" + objName;
                    break;            }
            tex = BundleManager.Load(texname, typeof(Texture2D)) as Texture2D;
            if (tex == null)
            {
                Debug.Log(string.Format("Texture is not found {0}", texname));
            }

            // The pool, fallback, parenting and material steps match SetLevel.
            if (reUseObject)
                buildingAssets = MyPoolManager.SpawnPrefab(genericPrefabName, objName, constructionAssetPath, objectPreload, objectCullAbove, Vector3.zero).gameObject;
            else
            {
                buildingAssets = Instantiate(Resources.Load(constructionAssetPath)) as GameObject;
            }
            if (buildingAssets == null)
            {
                buildingAssets = Instantiate(Resources.Load("Prefabs/TileObjects/Buildings/AirBomb/lvl")) as GameObject; 
            }
            buildingAssetsTransform = buildingAssets.transform;
            buildingAssetsTransform.parent = thisTransform;
            buildingAssetsTransform.localPosition = Vector3.zero;
            buildingSprite = buildingAssets.GetComponentInChildren<BuildingSprite>();
            if (buildingSprite.GetComponent<Renderer>().sharedMaterial == null)
            {
                Debug.LogError("null material " + buildingName);
                return;
            }

            if (tex != null)
            {
                buildingSprite.GetComponent<Renderer>().sharedMaterial.mainTexture = tex;
            }
            AddToMaterialManager(buildingSprite.GetComponent<Renderer>().sharedMaterial);
            SubInit();
            DestroyWeapon();
            SetWeapon(false);
            SetZdepth(0f);
            currentColor = Manager.materialManager.GetCurrentColor();

            if (buildingObject != null && isFirstInit)
            {
                StartCoroutine(Fadein(0f, 0f));
                buildingObject.InitAfterLoadBuildingPrefab();
            }
            else if (buildingObject == null)        {
                StartCoroutine(Fadein(0f, 0f));
            }
    }
    /// <summary>
    /// Spring-trap rubble is not moved, so it keeps the Y it got from its zero local position under
    /// this object. All other rubble sits at the army-camp depth plus offsetY.
    /// </summary>
    public override void SetZdepth(float offsetY = 0f)
    {
        if (buildingAssets != null && type != TileObject.Type.SPRING_TRAP)
        {
            Utils.SetPositionY(buildingAssetsTransform, ZDepthMap.Get(ZDepthMap.Type.ARMY_CAMP) + offsetY);
        }
    }
}
