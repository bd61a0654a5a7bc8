/*
 * Loads Lanrerix decoration sprites, swapping level and texture by tile type and background.
 * SetLevel stores the tile type and raises the level on LEVEL2 or LEVEL3 backgrounds before the
 * base call. LoadPrefab then picks the texture, with some types at level 2 taking an obstacle
 * texture. It spawns the prefab for that level and fades it in from zero alpha.
 */
using System;
using UnityEngine;

public class DecorationPrefabLanrerix : BuildingPrefab
{
		private TileObject.Type type;

		/// <summary>
		/// Does not call the base Init; it builds the names and caches the transform, shadow depth
		/// and shadow clients itself.
		/// </summary>
		public override void Init (string buildingName)
		{
				prefabName = buildingName + "Prefab";
				// Example: name Torch gives prefab key TorchPrefab and a path ending in
				// Decorations_Lanrerix/Torch.
				this.buildingName = Global.prefabBuilding + "Decorations_Lanrerix/" + buildingName;
				thisTransform = transform;

				zDepthShadow = ZDepthMap.Get (ZDepthMap.Type.BUILDING_SHADOW);
				shadowClients = gameObject.GetComponentsInChildren<ShadowClient> ();
		}

		public override void SetLevel (int buildingLevel, bool isCampaign = false, TileObject.Type type = TileObject.Type.NULL, bool isFirstInit = false, bool hideShadow = false)
		{
				this.type = type;

				// Types not listed, and other backgrounds, keep the level passed in.
				switch (type) {
				case TileObject.Type.STATUE:
				case TileObject.Type.FLAG:
				case TileObject.Type.FLOWER_BED1:
				case TileObject.Type.FLOWER_BED2:
				case TileObject.Type.FLOWER_BED3:
				case TileObject.Type.PALM_TREE:
				case TileObject.Type.RALLY_FLAG:
						if (Floor.Instance.GetCurrentBackgroundType () == Floor.BG_Type.LEVEL2) {
								buildingLevel = 2;
						}
						break;
				// Only TORCH is moved to level 3, on the LEVEL3 background.
				case TileObject.Type.TORCH:
						if (Floor.Instance.GetCurrentBackgroundType () == Floor.BG_Type.LEVEL2) {
								buildingLevel = 2;
						} else if (Floor.Instance.GetCurrentBackgroundType () == Floor.BG_Type.LEVEL3) {
								buildingLevel = 3;
						}
						break;
				}   
   
				base.SetLevel (buildingLevel, isCampaign, type, isFirstInit, hideShadow);
		}

		public override void LoadPrefab ()
		{
				texname = buildingName + "/lvl" + level + "/atlas0";

				// At level 2 the texture comes from an Obstacles_Lanrerix folder, while the prefab
				// is still spawned from this decoration's lvl2 path. For example, FLOWER_BED1 at
				// level 2 loads Obstacles_Lanrerix/Tire/lvl2/atlas0.
				switch (type) {
				case TileObject.Type.FLOWER_BED2:
						if (level == 2) {
								texname = Global.prefabBuilding + "Obstacles_Lanrerix/BrokenCement/lvl" + level + "/atlas0";
						}
						break;
				case TileObject.Type.FLOWER_BED1:
						if (level == 2) {
								texname = Global.prefabBuilding + "Obstacles_Lanrerix/Tire/lvl" + level + "/atlas0";
						}
						break;
				case TileObject.Type.FLAG:
				case TileObject.Type.PALM_TREE:
				case TileObject.Type.RALLY_FLAG:
						if (level == 2) {
								texname = Global.prefabBuilding + "Obstacles_Lanrerix/Shrub/lvl" + level + "/atlas0";
						}
						break;
				case TileObject.Type.STATUE:
				case TileObject.Type.TORCH:
				case TileObject.Type.FLOWER_BED3:
						if (level == 2) {
								texname = Global.prefabBuilding + "Obstacles_Lanrerix/Kiddy/lvl" + level + "/atlas0";
						}
						break;
				}    

				tex = (Texture2D)BundleManager.Load (texname, typeof(Texture2D));

				if (tex == null) {
						Debug.Log (string.Format ("Texture is not found {0}", texname));
				}

				if (reUseObject) {
						buildingAssets = MyPoolManager.SpawnPrefab (prefabName, "lvl" + level, buildingName + "/lvl" + level, objectPreload, objectCullAbove).gameObject;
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

				Manager.materialManager.SetShader (buildingAssets, MaterialManager.ShaderType.TRANSPARENT);
				currentColor = Manager.materialManager.GetCurrentColor ();
				// Starts fully transparent so the Fadein below brings it in.
				SpriteManager.SetColor (buildingAssets, new Color (currentColor.r, currentColor.g, currentColor.b, 0f));

				DestroyWeapon ();
				SetWeapon (false);
				SetZdepth ();

				// Both branches start the same Fadein; only the first init with a building object
				// also calls InitAfterLoadBuildingPrefab.
				if (buildingObject != null && isFirstInit) {
						StartCoroutine (Fadein (0.5f, 0f));
						buildingObject.InitAfterLoadBuildingPrefab ();
				} else {
						StartCoroutine (Fadein (0.5f, 0f));
				}

				shadowClients = gameObject.GetComponentsInChildren<ShadowClient> ();
				if (hideShadow) {
						HideAllShadow ();
				}
		}
}
