/*
 * Loads Lanrerix flag decorations whose prefab and texture are chosen by tile type rather than by
 * level. SetLevel stores the type, and LoadPrefab maps it through GetFlagPrefabName to a folder
 * name. That name is used for both the texture and the pooled prefab, and the asset starts at zero
 * alpha before it fades in.
 */
using System;
using UnityEngine;

public class FlagLanrerixPrefab : BuildingPrefab
{
		private TileObject.Type type;

		/// <summary>
		/// Skips the base Init and sets up names, transform, shadow depth and shadow clients
		/// directly, the same way as the Lanrerix decoration prefab.
		/// </summary>
		public override void Init (string buildingName)
		{
				prefabName = buildingName + "Prefab";
				this.buildingName = Global.prefabBuilding + "Decorations_Lanrerix/" + buildingName;
				thisTransform = transform;

				zDepthShadow = ZDepthMap.Get (ZDepthMap.Type.BUILDING_SHADOW);
				shadowClients = gameObject.GetComponentsInChildren<ShadowClient> ();
		}

		public override void SetLevel (int buildingLevel, bool isCampaign = false, TileObject.Type type = TileObject.Type.NULL, bool isFirstInit = false, bool hideShadow = false)
		{
				// Stored for LoadPrefab; the level passes to the base unchanged.
				this.type = type;
				base.SetLevel (buildingLevel, isCampaign, type, isFirstInit, hideShadow);
		}

		public override void LoadPrefab ()
		{
				tex = null;

				objName = GetFlagPrefabName (type);

				// Example: FLAG_OMAN gives objName Oman, texture buildingName/Oman/atlas0 and
				// pooled prefab buildingName/Oman.
				texname = buildingName + "/" + objName + "/atlas0";

				tex = (Texture2D)BundleManager.Load (texname, typeof(Texture2D));
	
				if (tex == null) {
						Debug.Log (string.Format ("Texture is not found {0}", texname));
				}
		
				if (reUseObject) {
						buildingAssets = MyPoolManager.SpawnPrefab (prefabName, objName, buildingName + "/" + objName, objectPreload, objectCullAbove).gameObject;
				}
				
				// Without pooling, buildingAssets must already be set, since it is read here.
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
				if (buildingAssets != null) {
						// Zero alpha so the fade below starts from invisible.
						SpriteManager.SetColor (buildingAssets, new Color (currentColor.r, currentColor.g, currentColor.b, 0f));
				}

				DestroyWeapon ();
				SetWeapon (false);
				SetZdepth ();

				// A fade starts on first init with a building object, or when there is no building
				// object. When a building object exists but this is not the first init, this
				// method starts none.
				if (buildingObject != null && isFirstInit) {
						StartCoroutine (Fadein (0.5f, 0f));
						buildingObject.InitAfterLoadBuildingPrefab ();
				} else if (buildingObject == null) {
						StartCoroutine (Fadein (0.5f, 0f));
				}

				shadowClients = gameObject.GetComponentsInChildren<ShadowClient> ();
				if (hideShadow) {
						HideAllShadow ();
				}
		}

		/// <summary>
		/// Static so other code can resolve a flag's folder name without an instance; FLAG and any
		/// unlisted type fall back to DecoFlag.
		/// </summary>
		public static string GetFlagPrefabName (TileObject.Type flagType)
		{
				switch (flagType) {
				case TileObject.Type.FLAG:
						return "DecoFlag";
				case TileObject.Type.FLAG_FOLAIM:
						return "Flag_Folaim";
				case TileObject.Type.FLAG_JOLLY_ROGER:
						return "Flag_JollyRoger";
				case TileObject.Type.FLAG_KHAMBALA:
						return "Flag_Khambala";
				case TileObject.Type.FLAG_LAYEKTHAR:
						return "Flag_LaYekthar";
				case TileObject.Type.FLAG_TELFAZ:
						return "Flag_Telfaz";
				case TileObject.Type.FLAG_HAIL:
						return "Hail";
				case TileObject.Type.FLAG_HEJAZ:
						return "Hejaz";
				case TileObject.Type.FLAG_JORDAN1:
						return "Jordan1";
				case TileObject.Type.FLAG_JORDAN2:
						return "Jordan2";
				case TileObject.Type.FLAG_KUWAIT1:
						return "Kuwait1";
				case TileObject.Type.FLAG_KUWAIT2:
						return "Kuwait2";
				case TileObject.Type.FLAG_OMAN:
						return "Oman";
				case TileObject.Type.FLAG_QATAR1:
						return "Qatar1";
				case TileObject.Type.FLAG_QATAR2:
						return "Qatar2";
				case TileObject.Type.FLAG_SAUDI1:
						return "Saudi1";
				case TileObject.Type.FLAG_SAUDI2:
						return "Saudi2";
				case TileObject.Type.FLAG_SAUDI3:
						return "Saudi3";
				case TileObject.Type.FLAG_SAUDI4:
						return "Saudi4";
				case TileObject.Type.FLAG_SAUDI5:
						return "Saudi5";
				case TileObject.Type.FLAG_SYRIA:
						return "Syria";
				case TileObject.Type.FLAG_UAE:
						return "UAE";
				case TileObject.Type.FLAG_UMMALQUWAIN:
						return "UmmAlQuwain";
				default:
						return "DecoFlag";
				}
		}
}
