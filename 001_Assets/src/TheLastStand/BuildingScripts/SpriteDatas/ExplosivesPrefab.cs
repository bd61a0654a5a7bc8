/*
 * Explosives building prefab that always has a shadow and always loads its level 1 asset.
 */
using UnityEngine;

public class ExplosivesPrefab : BuildingPrefab
{
		public override void Init (string buildingName)
		{
				base.Init (buildingName);
				// Set after the base Init, so this value takes effect over anything the base
				// leaves.
				hasShadow = true; 
		}

		public override void LoadPrefab ()
		{
				tex = null;
				string levelString = "1";
				// Forces level 1, so any level set earlier is replaced and only the lvl1 texture
				// and prefab are used.
				level = 1;
				texname = buildingName + "/lvl" + levelString + "/atlas0";

				tex = (Texture2D)BundleManager.Load (texname, typeof(Texture2D));

				if (tex == null) {
						Debug.Log (string.Format ("Texture is not found {0}", texname));
				}
		
				if (reUseObject) {
						buildingAssets = MyPoolManager.SpawnPrefab (prefabName, "lvl" + levelString, buildingName + "/lvl" + levelString, objectPreload, objectCullAbove).gameObject;
				}

				buildingPrefabData = buildingAssets.GetComponent<BuildingPrefabData> ();
				buildingSprite = buildingPrefabData.buildingSprite;

				buildingAssetsTransform = buildingAssets.transform;
				buildingAssetsTransform.parent = thisTransform;
				buildingAssetsTransform.localPosition = Vector3.zero;

				if (tex != null) {
						buildingSprite.GetComponent<Renderer> ().sharedMaterial.mainTexture = tex;
				}

				AddToMaterialManager (buildingSprite.GetComponent<Renderer> ().sharedMaterial);
				currentColor = Manager.materialManager.GetCurrentColor ();
		
				SubInit ();

				DestroyWeapon ();
				SetWeapon (false);
				SetZdepth ();

				if (buildingObject != null && isFirstInit) {
						buildingObject.InitAfterLoadBuildingPrefab ();
				}
				// Shadow clients are gathered after the asset is parented, so its children count;
				// hideShadow then hides them all.
				shadowClients = gameObject.GetComponentsInChildren<ShadowClient> ();
				if (hideShadow) {
						HideAllShadow ();
				}
		}
}
