/*
 * Shows a building under construction: a fence asset chosen by level and, on the first load of a
 * known building type, an overlay chosen by that type. SetLevel records its flags, unloads any
 * earlier assets and calls LoadPrefab, which spawns the fence and applies its atlas, then picks
 * and spawns the overlay with its own atlas. Both objects are parented under this transform, faded
 * together by Fadein and Fadeout, released together by UnLoad and placed at the same depth by
 * SetZdepth. The tex field is reused, so after a load with an overlay it holds the overlay's
 * atlas.
 */
using UnityEngine;
using System.Collections;

public class ConstructionLanrerix : BuildingPrefab
{
    /// <summary>
    /// Overlay sprite, asset and transform for the construction phase. They are only assigned when
    /// LoadPrefab reaches the overlay step.
    /// </summary>
    BuildingSprite constructionSprite;
    GameObject constructionAssets;
    Transform constructionAssetsTransform;
    private TileObject.Type type;

    public override void SetLevel(int buildingLevel, bool isCampaign = false, TileObject.Type type = TileObject.Type.NULL, bool isFirstInit = false, bool hideShadow = false)        {
        // LoadPrefab reads these fields, so they must be stored before it runs.
        this.type = type;
        isFading = false;
        this.isFirstInit = isFirstInit;
        this.hideShadow = hideShadow;
        level = buildingLevel;
        // Assets from an earlier call are released first, so the fence and overlay are not spawned
        // twice under this object.
        if (buildingAssets != null)         {
            UnLoad();
        }

        LoadPrefab();
    }

    public override void LoadPrefab()        {
        // The fence atlas path contains no level, so every fence level shares one atlas. The fence
        // prefab itself is picked by level, for example Construction_Fence_lvl2.
        texname = buildingName + "/Data/atlas0";
        tex = BundleManager.Load(texname, typeof(Texture2D)) as Texture2D;
        if (tex == null)         {
            Debug.Log(string.Format("Texture is not found {0}", texname));
        }

        if (reUseObject)         {
            buildingAssets = MyPoolManager.SpawnPrefab(prefabName, "Construction_Fence_lvl" + level, buildingName + "/Construction_Fence_lvl" + level, objectPreload, objectCullAbove, Vector3.zero).gameObject;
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
        DestroyWeapon();
        SetWeapon(false);
        // Unless this is a first load with a real type, only the fence is shown: no overlay, no
        // fade-in, no building notification and no shadow refresh happen.
        if (!isFirstInit || type == TileObject.Type.NULL)             return;
        string constructionPhaseType = string.Empty;
        string constructionPhaseAssetPath = buildingName + "/ConstructionSpecific2_Data/atlas0";
        // Each building type maps to one of five overlay prefabs. Only Construction4, used by
        // ARMY_CAMP and every unlisted type, draws with the ConstructionSpecific1 atlas; the
        // others keep ConstructionSpecific2. Example: GOLD_MINE gives Construction3 with
        // ConstructionSpecific2_Data/atlas0.
        switch (type)
        {
            // specific label per building types
            case TileObject.Type.CANNON:
            case TileObject.Type.MORTAR:
            case TileObject.Type.AIR_DEFENSE:
            case TileObject.Type.ELIXIR_COLLECTOR:
            case TileObject.Type.DARK_ELIXIR_DRILL:
                constructionPhaseType = "Construction1";
                break;
            case TileObject.Type.HIDDEN_TESLA:
            case TileObject.Type.INFERNO_TOWER:
                constructionPhaseType = "Construction2";
                break;
            case TileObject.Type.ARCHER_TOWER:
            case TileObject.Type.WIZARD_TOWER:
            case TileObject.Type.GOLD_MINE:
            case TileObject.Type.GOLD_STORAGE:
            case TileObject.Type.ELIXIR_STORAGE:
            case TileObject.Type.DARK_ELIXIR_STORAGE:
            case TileObject.Type.BARRACK:
            case TileObject.Type.DARK_BARRACK:
                constructionPhaseType = "Construction3";
                break;
            case TileObject.Type.ARMY_CAMP:
                constructionPhaseType = "Construction4";
                constructionPhaseAssetPath = buildingName + "/ConstructionSpecific1_Data/atlas0";
                break;
            case TileObject.Type.LABORATORY:
            case TileObject.Type.SPELL_FACTORY:
                constructionPhaseType = "Construction5";
                break;
            default:
                constructionPhaseType = "Construction4";
                constructionPhaseAssetPath = buildingName + "/ConstructionSpecific1_Data/atlas0";
                break;
        }
        // A pooled spawn uses the fence's pool name with the phase name as the item. Otherwise the
        // prefab is loaded from Resources by path.
        if (reUseObject)             constructionAssets = MyPoolManager.SpawnPrefab(prefabName, constructionPhaseType, buildingName + "/" + constructionPhaseType, objectPreload, objectCullAbove, Vector3.zero).gameObject;
        else
            constructionAssets = Instantiate(Resources.Load(buildingName + "/" + constructionPhaseType)) as GameObject;

        // If no overlay object came back, a fixed fallback prefab from Resources is instantiated,
        // so the parenting below has an object to work on.
        if (constructionAssets == null)  // check null for all GameObjects
            constructionAssets = Instantiate(Resources.Load("Prefabs/TileObjects/Buildings/AirBomb/lvl")) as GameObject;
        constructionAssetsTransform = constructionAssets.transform;
        constructionAssetsTransform.parent = thisTransform;
        constructionAssetsTransform.localPosition = Vector3.zero;
        constructionSprite = constructionAssets.GetComponentInChildren<BuildingSprite>();
        // A missing overlay material stops the load here, after the overlay has been parented but
        // before the fade-in and notification.
        if (constructionSprite.GetComponent<Renderer>().sharedMaterial == null)
        {
            Debug.LogError("null constructionSprite material " + buildingName);
            return;
        }

        tex = BundleManager.Load(constructionPhaseAssetPath, typeof(Texture2D)) as Texture2D;
        if (tex != null)
            constructionSprite.GetComponent<Renderer>().sharedMaterial.mainTexture = tex;
        currentColor = Manager.materialManager.GetCurrentColor();
        Manager.materialManager.Add(constructionSprite.GetComponent<Renderer>().sharedMaterial, false);
        // The fade-in starts from the current alpha of both objects, because this LoadPrefab does
        // not first set them to zero alpha.
        StartCoroutine(Fadein(0.5f, 0f));

        if (buildingObject != null && isFirstInit)
        {
            buildingObject.InitAfterLoadBuildingPrefab();
        }

        // Shadow clients are gathered after both asset trees are parented, so their children are
        // included.
        shadowClients = gameObject.GetComponentsInChildren<ShadowClient>();
        if (hideShadow)
        {
            HideAllShadow();
        }
    }

    /// <summary>
    /// Waits delaySecond, then tweens the fence and overlay to full alpha in the current tint over
    /// fadeoutSeconds.
    /// </summary>
    public override IEnumerator Fadein(float fadeoutSeconds, float delaySecond)
    {
        yield return new WaitForSeconds(delaySecond);
        SpriteManager.ColorTo(buildingAssets, new Color(currentColor.r, currentColor.g, currentColor.b, 1f), fadeoutSeconds);
        SpriteManager.ColorTo(constructionAssets, new Color(currentColor.r, currentColor.g, currentColor.b, 1f), fadeoutSeconds);
    }

    /// <summary>
    /// Switches the fence to the transparent shader before tweening both objects to zero alpha over
    /// the given time.
    /// </summary>
    public void Fadeout(float fadeoutSeconds)
    {
        Color oriColor = buildingSprite.GetComponent<Renderer>().material.color;
        Manager.materialManager.SetShader(buildingAssets, MaterialManager.ShaderType.TRANSPARENT);
        SpriteManager.ColorTo(buildingAssets, new Color(currentColor.r, currentColor.g, currentColor.b, 0f), fadeoutSeconds);
        SpriteManager.ColorTo(constructionAssets, new Color(currentColor.r, currentColor.g, currentColor.b, 0f), fadeoutSeconds);
    }

    public override void UnLoad()
    {
        // Stops the background load coroutine by name. A null building sprite means nothing was
        // loaded, so the method returns with nothing to release.
        StopCoroutine("LoadPrefabInBackground");
        if (buildingSprite == null)
            return;
        Manager.materialManager.Remove(buildingSprite.GetComponent<Renderer>().sharedMaterial, true);
        if (constructionSprite != null)
            Manager.materialManager.Remove(constructionSprite.GetComponent<Renderer>().sharedMaterial, true);
        // Pooled objects are returned under the fence's pool name, and only the fence reference is
        // cleared. Non-pooled objects are destroyed immediately.
        if (reUseObject)
        {
            MyPoolManager.DespawnPrefab(prefabName, buildingAssetsTransform, 0f);
            MyPoolManager.DespawnPrefab(prefabName, constructionAssetsTransform, 0f);
            buildingAssets = null;
        }
        else
        {
            DestroyImmediate(buildingAssets);
            DestroyImmediate(constructionAssets);
        }
    }
    /// <summary>
    /// Y is used as draw depth: the fence and overlay both sit at the army-camp depth plus offsetY,
    /// so they sort as one building.
    /// </summary>
    public override void SetZdepth(float offsetY=0f)
    {
        if (buildingAssets != null)
        {
            Utils.SetPositionY(buildingAssetsTransform, ZDepthMap.Get(ZDepthMap.Type.ARMY_CAMP) + offsetY);
            if (constructionAssetsTransform != null )
            {
                Utils.SetPositionY(constructionAssetsTransform, ZDepthMap.Get(ZDepthMap.Type.ARMY_CAMP) + offsetY);
            }
        }
    }
}
