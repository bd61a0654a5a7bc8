/*
 * Loads and displays the hydraulic trap building. Its pooled prefab is chosen by the current
 * background, while the texture comes from the building's level. SubInit finds the TrapPlatform
 * child, and Fadein tints only that child. In the pooled case UnLoad clears the asset references,
 * so a later UnLoad returns early.
 */
using System.Collections;
using UnityEngine;

public class HydraulicTrapPrefab : BuildingPrefab
{
        public GameObject mainSprite;
		/// <summary>
		/// Overrides the base depth handling with a body that changes nothing.
		/// </summary>
		public override void SetZdepth (float offsetY = 0)
		{
				if (buildingAssets != null) {
				}
		}

		public override void SubInit ()
		{
				base.SubInit ();
				// Replaces any value assigned to the public field with the spawned asset's child;
				// Fadein depends on this.
				mainSprite = buildingAssetsTransform.Find("TrapPlatform").gameObject;
		}

		public override void AddToMaterialManager (Material mat)
		{
                Manager.materialManager.Add(mat, false);
		}
		
		public void ResetAnimations ()
		{
		}
		
		public void PlayVillageAnimation ()
		{
				if (buildingPrefabData.animations != null && buildingPrefabData.animations.Length > 0) {
						for (int i = 0; i < buildingPrefabData.animations.Length; i++) {
								buildingPrefabData.animations [i].Play ("HydraulicTrap_VillageView_anim");
						}
				}	
				SetZdepth ();
		}

		public override IEnumerator Fadein (float fadeoutSeconds, float delaySecond)
		{
				yield return new WaitForSeconds (delaySecond);

				// The flag is checked only after the delay. Once any call has set it, later calls
				// return here without fading.
				if (isFading) {
						yield break;
				}
				isFading = true;
    
				SpriteManager.ColorTo (mainSprite, new Color (currentColor.r, currentColor.g, currentColor.b, 1f), fadeoutSeconds);
		}

		public override void UnLoad ()
		{
      StopCoroutine("LoadPrefabInBackground");  
        if (buildingSprite == null) {
                return;
        }
      
        ResetAnimations();
      
      // remove the material from the material manager before destroying the prefab
      Manager.materialManager.Remove(buildingSprite.GetComponent<Renderer>().sharedMaterial, true);

        if (reUseObject) {
                MyPoolManager.DespawnPrefab(prefabName, buildingAssetsTransform);
                // Cleared so a later UnLoad sees a null buildingSprite and returns early, and this
                // instance no longer points at the pooled object.
                buildingAssets = null;
                buildingAssetsTransform = null;
                buildingSprite = null;
        } else {
                DestroyImmediate(buildingAssets);
        }
		}

		public override void LoadPrefab ()
		{
				texname = buildingName + "/lvl" + level + "/atlas0";
				// Every branch below overwrites this initial value.
				string reuseName =  buildingName + "/Destruction_1x1_Stone/lvl1";  

				objName = string.Empty;

				// Example: with buildingName X and background LEVEL3, the pool key is
				// lvl1_ParkingLot and the path is X/lvl1_ParkingLot. Backgrounds other than LEVEL2
				// and LEVEL3 use lvl1.
				if (Floor.Instance.GetCurrentBackgroundType () == Floor.BG_Type.LEVEL2) {
						objName = "lvl1_MovieSet";
						reuseName = buildingName + "/lvl1_MovieSet"; 
				} else if (Floor.Instance.GetCurrentBackgroundType () == Floor.BG_Type.LEVEL3) {
						objName = "lvl1_ParkingLot";
						reuseName =  buildingName + "/lvl1_ParkingLot";
				} else {
						objName = "lvl1";
						reuseName = buildingName + "/lvl1";
				}
		
				tex = (Texture2D)BundleManager.Load (texname, typeof(Texture2D));

				if (tex == null) {
						Debug.Log (string.Format ("Texture is not found {0}", texname));
				}

				if (reUseObject) {
						buildingAssets = MyPoolManager.SpawnPrefab (prefabName, objName, reuseName, objectPreload, objectCullAbove).gameObject;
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

				SubInit ();

				// Switches the asset to the transparent shader after SubInit and before
				// currentColor is read for later fades.
				Manager.materialManager.SetShader (buildingAssets, MaterialManager.ShaderType.TRANSPARENT);
				currentColor = Manager.materialManager.GetCurrentColor ();

				DestroyWeapon ();
				SetWeapon (false);
				SetZdepth ();

				if (buildingObject != null && isFirstInit) {
						buildingObject.InitAfterLoadBuildingPrefab ();
				}

				shadowClients = gameObject.GetComponentsInChildren<ShadowClient> ();
				if (hideShadow) {
						HideAllShadow ();
				}
		}

}
