/*
 * Crate-of-explosives building that always loads its level-1 art and casts a shadow. Init defers
 * to the base setup and turns on hasShadow. LoadPrefab ignores the requested level, spawns the
 * level-1 asset, applies its atlas and registers its material. It then resets the weapon and
 * depth, and notifies the building on a first load. ShowBuildingAsset reactivates the asset
 * object.
 */
using UnityEngine;

public class CrateOfExplosivesPrefab : BuildingPrefab
{
    public override void Init(string buildingName)
    {
        base.Init(buildingName);
        hasShadow = true;
    }
    public override void LoadPrefab()
    {
        // Level is forced to 1 whatever was requested, so both the atlas and the pooled prefab use
        // lvl1.
        tex = null;
                level = 1;
                string levelstr = "1";
        {
            texname = buildingName + "/lvl" + levelstr + "/atlas0";
            tex = BundleManager.Load(texname, typeof(Texture2D)) as Texture2D;
            if (tex == null)
            {
                Debug.Log(string.Format("Texture is not found {0}", texname));
            }
        }

        if (reUseObject)
        {
            buildingAssets = MyPoolManager.SpawnPrefab(prefabName, "lvl" + level, buildingName + "/lvl" + level, objectPreload, objectCullAbove, Vector3.zero).gameObject;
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
        currentColor = Manager.materialManager.GetCurrentColor();
        AddToMaterialManager(buildingSprite.GetComponent<Renderer>().sharedMaterial);
        SubInit();

        // reset weapon
        DestroyWeapon();
        SetWeapon(false);
        SetZdepth(0f);
        if (buildingObject != null && isFirstInit)
        {
            buildingObject.InitAfterLoadBuildingPrefab();
        }

        // Shadow clients are refreshed after the asset has been parented under this object.
        shadowClients = gameObject.GetComponentsInChildren<ShadowClient>();
        if (hideShadow)
        {
            HideAllShadow();
        }
    }
    /// <summary>
    /// Does nothing until LoadPrefab has created the asset.
    /// </summary>
    public override void ShowBuildingAsset()
    {
        if (buildingAssets != null)
        {
            buildingAssets.gameObject.SetActive(true);
        }
    }

}
