/*
 * Loads a barrier's level art. It fetches the level's atlas texture from the bundle and, when
 * reuse is on, spawns the level object from the pool. It parents that object under this transform,
 * applies the texture and a transparent shader, and starts it fully transparent. It then removes
 * any weapon and fades the barrier in.
 */
using UnityEngine;

public class BarrierPrefab : BuildingPrefab
{
    public override void LoadPrefab()
    {
        tex = null;
        string name;

        name = buildingName + "/lvl" + level;
        // For example, buildingName "Wall" at level 2 gives "Wall/lvl2/atlas0".
        texname = buildingName + "/lvl" + level + "/atlas0";
        tex = BundleManager.Load(texname, typeof(Texture2D)) as Texture2D;
        // A missing texture is only logged, and the material keeps its current texture.
        if (tex == null)
        {
            Debug.Log(string.Format("Texture is not found {0}", texname));
        }


        if (reUseObject)
        {
            this.buildingAssets = MyPoolManager.SpawnPrefab(prefabName, "lvl" + level, name , objectPreload, objectCullAbove).gameObject;
        }
        
        // When reUseObject is false, buildingAssets must already be assigned before this call.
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
            // Alpha 0 lets the Fadein coroutine bring the barrier up from invisible.
            SpriteManager.SetColor(buildingAssets, new Color(currentColor.r, currentColor.g, currentColor.b, 0f));
        }

        DestroyWeapon();
        SetWeapon(false);
        SetZdepth(0);       //barrier는 zDepth를 0으로 고정한다.

        // On a reload after the first init, neither the fade nor InitAfterLoadBuildingPrefab runs.
        if (buildingObject != null && isFirstInit == true)
        {
            StartCoroutine(Fadein(0.5f));
            buildingObject.InitAfterLoadBuildingPrefab();
        } 
        else if(buildingObject == null)
        {
            StartCoroutine(Fadein(0.5f));
        }

        shadowClients = gameObject.GetComponentsInChildren<ShadowClient>();

        if (hideShadow)
        {
            HideAllShadow();
        }
    }
}
