/*
 * Shows the stored resource level by setting each child sprite animator to a frame named from the
 * animator's name and the level, and keeps that level so a building level change can apply it
 * again.
 */
using System;
using UnityEngine;

public class EnergyDrinkStoragePrefab : BuildingPrefab
{
		private SpriteAnimator[] resourceSprite;
		private int resourceLevel = 0;

		public override void SetLevel (int buildingLevel, bool isCampaign = false, TileObject.Type type = TileObject.Type.NULL, bool isFirstInit = false, bool hideShadow = false)
		{
				base.SetLevel (buildingLevel, isCampaign, type, isFirstInit, hideShadow);
				// Applies the last stored resource level again after the base level update.
				SetResource (resourceLevel);
		}
	

		public override void EmitResource (int size)
		{
		}

		public override void SetResource (int resourceValue, bool playAnimation = true)
		{
				resourceLevel = resourceValue;
				resourceSprite = GetComponentsInChildren<SpriteAnimator> ();
				for (int i = 0; i < resourceSprite.Length; i++) {
						if (resourceSprite [i] != null) {
								// For example, an animator named Crate at level 3 is set to frame
								// "Crate_3".
								resourceSprite [i].SetFrame (resourceSprite [i].name + "_" + resourceValue);
						} else {
								resourceLevel = resourceValue;
						}
				}
		}
}
