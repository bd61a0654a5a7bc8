/*
 * Loads and manages the level 1 homing missile building asset, which has a missile sprite and a
 * hatch under it. LoadPrefab spawns or reuses the asset, applies its texture, registers the
 * material and calls SubInit, which caches those child sprites and their starting pose.
 * ShowInInfoPanel and Reset move the sprites between an info-panel pose and that cached pose.
 * UnLoad restores the cached pose before the asset goes back to the pool or is destroyed.
 */
using System.Collections;
using UnityEngine;

public class HomingMissilePrefab:  BuildingPrefab
{
		private SpriteAnimator[] animators;

		GameObject missileSprite;
		GameObject hatch;
		Vector3 oldSpritePos;
		Vector3 oldSpiteScale = new Vector3 (5.2f, 5.2f, 1);

		public AnimationCurve bulletCurve;

		public override void SubInit ()
		{
				animators = buildingAssets.GetComponentsInChildren<SpriteAnimator> (); 
				missileSprite = buildingAssetsTransform.Find ("ElectricalTower").gameObject;
				hatch = buildingAssetsTransform.Find ("Hatch").gameObject;
				oldSpritePos = missileSprite.transform.localPosition;
				// Overwrites the field's default with the hatch's real scale, so Reset restores
				// what the asset was spawned with.
				oldSpiteScale = hatch.gameObject.GetComponent<tk2dBaseSprite> ().scale;
				missileSprite.transform.localRotation = Quaternion.Euler (0, 0, 0);
  
				missileSprite.gameObject.SetActive (true);
		}

		/// <summary>
		/// Waits delaySecond, then tints the whole asset to currentColor at full alpha over
		/// fadeoutSeconds; currentColor is read in LoadPrefab.
		/// </summary>
		public override IEnumerator Fadein (float fadeoutSeconds, float delaySecond)
		{
				yield return new WaitForSeconds (delaySecond);
				SpriteManager.ColorTo (buildingAssets, new Color (currentColor.r, currentColor.g, currentColor.b, 1f), fadeoutSeconds);
		}

		public void Reset ()
		{
				hatch.gameObject.GetComponent<tk2dBaseSprite> ().scale = oldSpiteScale;
				missileSprite.GetComponent<tk2dClippedSprite> ().ClipRect = new Rect (0f, 1f, 1f, 0f);
				missileSprite.transform.localPosition = oldSpritePos;
		}

		public void ShowInInfoPanel ()
		{
				// A zero scale hides the hatch; Reset puts back the scale cached in SubInit.
				hatch.gameObject.GetComponent<tk2dBaseSprite> ().scale = Vector3.zero;
				missileSprite.GetComponent<tk2dClippedSprite> ().ClipRect = new Rect (0f, 1f, 1f, -1f);
				missileSprite.transform.localPosition = Vector3.zero;
		}

		public override void ShowBuildingAsset ()
		{
				if (buildingAssets != null) {
						buildingAssets.gameObject.SetActive (true);
						missileSprite.gameObject.SetActive (true);
						StartCoroutine (Fadein (0.1f, 0));
				}
		}

		public void PlayVillageAnimation ()
		{
				if (buildingPrefabData.animations != null && buildingPrefabData.animations.Length > 0) {
						for (int ind = 0; ind < buildingPrefabData.animations.Length; ind++) {
								buildingPrefabData.animations [ind].Play ("HomingMissile_VillageView_anim");
						}
				}
		}

		public override void SetZdepth (float offsetY = 0)
		{
				if (buildingAssets != null) {
						// Depth is written to the Y axis, using the army camp depth plus offsetY.
						Utils.SetPositionY (buildingAssetsTransform, ZDepthMap.Get (ZDepthMap.Type.ARMY_CAMP) + offsetY);
				}
		}

		public void ResetAnimators ()
		{
				if (animators != null && animators.Length > 0) {
						for (int i = 0; i < animators.Length; i++) {
								animators [i].SetFrame (0);
						}
				}
		}

		public override void UnLoad ()
		{  
				// Stops any background load first. A null buildingSprite means nothing was loaded,
				// so there is nothing to undo.
				StopCoroutine ("LoadPrefabInBackground");
				if (buildingSprite == null) {
						return;
				}

				if (missileSprite != null) {
						// Reactivates the sprites so a pooled copy comes back with them visible.
						missileSprite.SetActive (true);
						hatch.SetActive (true);
				}

				Reset ();

				// remove the material from the material manager before destroying the prefab
				Manager.materialManager.Remove (buildingSprite.GetComponent<Renderer> ().sharedMaterial, true);

				if (reUseObject) {
						MyPoolManager.DespawnPrefab (prefabName, buildingAssetsTransform);
						// Cleared so this instance no longer refers to the pooled object.
						buildingAssets = null;
        
				} else {
						DestroyImmediate (buildingAssets);
				}
		}

		public override AnimationCurve GetBulletCurve ()
		{
				return bulletCurve;
		}
		public override void LoadPrefab ()
		{
				// Always loads level 1, whatever level was set.
				objName = "1";
				texname = buildingName + "/lvl" + objName + "/atlas0";

				tex = (Texture2D)BundleManager.Load (texname, typeof(Texture2D));

				if (tex == null) {
						Debug.Log (string.Format ("Texture is not found {0}", texname));
				}
				// Without pooling, buildingAssets must already be assigned, as the next lines
				// dereference it.
				if (reUseObject) {
						buildingAssets = MyPoolManager.SpawnPrefab (prefabName, "lvl1", buildingName + "/lvl1", objectPreload, objectCullAbove).gameObject;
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

				// SubInit runs after the parenting above because it reads buildingAssetsTransform.
				SubInit ();

				DestroyWeapon ();
				SetWeapon (false);
				SetZdepth ();

				if (buildingObject != null && isFirstInit) {
						buildingObject.InitAfterLoadBuildingPrefab ();
				}

				// Collected after the asset is parented here, so its shadow clients are included.
				shadowClients = gameObject.GetComponentsInChildren<ShadowClient> ();
				if (hideShadow) {
						HideAllShadow ();
				}
		}
}
