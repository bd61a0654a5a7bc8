using UnityEngine;

public class BackgroundPrefab : BuildingPrefab
{
    public override void Init(string buildingName)
    {
        prefabName = buildingName + "Prefab";
        this.buildingName = Global.prefabBuilding + buildingName;

        thisTransform = transform;

        zDepthShadow = ZDepthMap.Get(ZDepthMap.Type.BUILDING_SHADOW);

        shadowClients = gameObject.GetComponentsInChildren<ShadowClient>();
    }

    public override void SetLevel(int buildingLevel, bool isCampaign = false, TileObject.Type type = TileObject.Type.NULL, bool isFirstInit = false, bool hideShadow = false)
    {
        isFading = false;
        this.hideShadow = hideShadow;
        this.isFirstInit = isFirstInit;
        // Level is always stored as 1, whatever buildingLevel is passed.
        level = 1;

        // Drops the assets from an earlier SetLevel before new ones replace the reference.
        if (buildingAssets != null)
        {
            UnLoad();
        }

        bool result = true;

        string textureUrl = buildingName + "/Main/atlas0";
        var level2Host = "";
        switch (buildingLevel)
        {
            case (int)BuildingLevel.MAIN:
                level2Host = "Main";
                break;
            case (int)BuildingLevel.PARKING_LOT:
                textureUrl = buildingName + "/ParkingLot/atlas0";
                level2Host = "ParkingLot";
                break;
            case (int)BuildingLevel.MOVIE_SET:
                textureUrl = buildingName + "/MovieSet/atlas0";

                level2Host = "MovieSet";
                break;
            case (int)BuildingLevel.GARDEN:
                textureUrl = buildingName + "/Garden/atlas0";
                level2Host = "Garden";
                break;
        }

        // An unmatched buildingLevel leaves level2Host empty, giving a path of buildingName + "/"
        // and the Main atlas.
        string assetPath = buildingName + "/" + level2Host;

        //Load Prefabs
        if (reUseObject)
        {
            this.buildingAssets = MyPoolManager.SpawnPrefab(prefabName, level2Host, assetPath , objectPreload, objectCullAbove).gameObject;
        }
        else
        {

            buildingAssets = Instantiate(Resources.Load(assetPath)) as GameObject;
        }


        

        if (result == true)
        {
            tex = BundleManager.Load(textureUrl, typeof(Texture2D)) as Texture2D;
            if (tex == null)
            {
                Debug.Log(string.Format("Texture is not found {0}", textureUrl));
            }
        }

        // Fallback prefab when neither pooling nor Resources produced an object, so the transform
        // setup below has something to parent.
        if (buildingAssets == null)
        {
            buildingAssets = Instantiate(Resources.Load("Prefabs/TileObjects/Buildings/AirBomb/lvl")) as GameObject;
        }
       



        buildingAssetsTransform = buildingAssets.transform;
        buildingAssetsTransform.parent = thisTransform;
        buildingAssetsTransform.localPosition = Vector3.zero;

        // y stays 0 from the reset above; only x and z are offset, to 17 and 20.
        Vector3 localPosition = buildingAssetsTransform.localPosition; 
        localPosition.x = 17; 
        localPosition.z = 20; 
        buildingAssetsTransform.localPosition = localPosition;

        

        buildingAssetsTransform.localScale = new Vector3(1.003f,1.065f,1.065f);

        buildingSprite = buildingAssets.GetComponentInChildren<BuildingSprite>();
        // Without a material, the texture and the unchanged-color registration are both skipped.
        if (buildingSprite.GetComponent<Renderer>().sharedMaterial == null)
        {
            Debug.LogError("null material " + buildingName);
            return;
        }

        if (tex != null)
        {
            // This writes to the shared material, so every renderer using it gets the new texture.
            buildingSprite.GetComponent<Renderer>().sharedMaterial.mainTexture = tex;
        }

        Manager.materialManager.AddToUnchangeColorList(buildingSprite.GetComponent<Renderer>().sharedMaterial, false);
    }
}
