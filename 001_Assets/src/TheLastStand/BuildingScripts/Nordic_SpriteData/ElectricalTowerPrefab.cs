/*
 * Animates a dart-blower unit popping up from a hidden tower. PopUp, given the owning HiddenTesla,
 * shows the assets and starts a chain of timed Invoke steps through a height table. The chain ends
 * in SetFrame6, which parks the unit at unitOffset and activates the owner. SetUnitType rearms the
 * sequence, and outside the fight screen it places the unit at once.
 */
using UnityEngine;

public class ElectricalTowerPrefab : SniperTowerPrefab
{
		Vector3 oldSpiteScale = new Vector3 (5.2f, 5.2f, 1);
		private bool poppedUp = false;
		private HiddenTesla parentObj;

		private Transform grassBottom;
		private Transform grassTop;
		private float oldZGrassBottom;
		private float oldZGrassTop;
		private GameObject hole;
		private Vector3 oldTowerPos;

		public GameObject towerSprite;

		private int currentFrame = 1;
		/// <summary>
		/// Z offsets for frames 1 to 7; index 0 is never read.
		/// </summary>
		private float[] dartBlowerHeights = new float[]{ 0,
	0f, -9.3f, -2.95f, 3.69f, 3.69f, 3.69f, 3.69f
		};

		public override void SubInit ()
		{
				base.SubInit ();
		}

		public override void ResetZdepth ()
		{
		}

		public override void SetZdepth (float offsetY = 0)
		{
		}

		public void Reset ()
		{
		}

		public void ShowInInfoPanel ()
		{
		}

		public override void SetUnitType ()
		{
				poppedUp = false;
				currentFrame = 1;
				unitOffset = new Vector3 (0, 5, 12f);
				unitType = (int)SoldierReference.UnitType.DART_BLOWER;
				if (!Director.Instance.IsFightScreen ()) {
						SetFrame6 ();
				}
		}

		public override void HideBuildingAsset ()
		{
				if (buildingAssets != null) {
						buildingAssets.gameObject.SetActive (false);
			
						if (unit != null) {
								unit.gameObject.SetActive (false);
						}
				}

				HideShadow ();
		}

		public void PopUp (HiddenTesla building)
		{
				parentObj = building;

				// Repeated calls start no second Invoke chain until SetUnitType clears poppedUp.
				if (!poppedUp) {
						buildingAssets.SetActive (true);
						unit.gameObject.SetActive (false);
						SetNextFrame ();
						PlayAnimators ();
						poppedUp = true;
				}
		}

		private void SetNextFrame ()
		{
				// The unit, hidden by PopUp, appears at frame 2 only if the owner has finished
				// construction.
				if (currentFrame == 2) {
						if (parentObj != null && !parentObj.IsUnderConstruction ()) {
								unit.position = new Vector3 (0f, 5f, dartBlowerHeights [currentFrame]);
								unit.gameObject.SetActive (true);
						}
				}

				unit.localPosition = new Vector3 (0f, 5f, dartBlowerHeights [currentFrame]);

				currentFrame++;

				if (currentFrame <= 7) {
						// Steps run 0.05 seconds apart: seven frames, then SetFrame6. Method names
						// are passed as strings, so renaming them breaks the chain.
						Invoke ("SetNextFrame", 0.05f);

				} else {
						Invoke ("SetFrame6", 0.05f);
				}
		}

		private void SetFrame6 ()
		{

				if (unit != null) {
						unit.position = thisTransform.position + unitOffset;
				}

				if (parentObj != null) {
						parentObj.BecomeActive ();
				}
		}	 
}
