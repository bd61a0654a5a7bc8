/*
 * Drives one layout slot in the village layout editing popup: it shows the slot's screenshot, its
 * selected, active, empty and locked states, and warning icons for unplaced or obstacle-blocked
 * buildings. Init fills in the flags and picks the locked or normal path from the town hall level.
 * The popup then uses the public methods to load screenshots, switch copy mode on and off, and
 * refresh after an edit. The notAllBuildingPlaced, isEmpty and hasBuildingBlockedByObstacle flags
 * are shared by CanSetActive, StopCopyAction and the icon toggles, so each state change must keep
 * them in step with the visible icons.
 */
using UnityEngine;
using System.Collections.Generic;

public class LayoutScreenShotScrip : MonoBehaviour {
	[HideInInspector]
	public bool notAllBuildingPlaced;

	[HideInInspector]
	public bool isEmpty;
	[HideInInspector]
	public bool hasBuildingBlockedByObstacle;

	public UIButtonMessage btnMessage;
	public UILabel activeLabel;
	public GameObject selectedBackground;
	public UITexture screenShotTexture;

	public UILabel townHallRequireLabel;

	public GameObject allBuildingNotPlacedIcon;
	public GameObject blockedByObstacleIcon;

	public GameObject emptyLabel;

	public Texture2D emptyFloorImage;

	public GameObject hintArrow;

	public GameObject ScreenShot;

	public GameObject MeshBackground;

	/// <summary>
	/// Text colours for the label: the first is used while it reads as the active label, the second
	/// while it reads as the copy button.
	/// </summary>
	private Color activeTextColor = new Color(0.15686275f, 0.5422222f, 0.78039217f);
	private Color copyTextColor = new Color(0/(float)255, 62/(float)255, 122/(float)255);

	private int mIndex;

	[HideInInspector]
	public int index {
		get {
			return mIndex;
		}
		// Values above 3 wrap to 1, so 4 becomes slot 1. The slot is 1-based everywhere below,
		// since array lookups use index - 1.
		set {
			if (value > 3) {
				mIndex = 1;
			} else {
				mIndex = value;
			}
		}
	}

	private int mNumbMoveableBuilding;

	[HideInInspector]
	public int numbMoveableBuilding {
		get {
			return mNumbMoveableBuilding ^ BuildingReference.random;
		}
		set {
			mNumbMoveableBuilding = value ^ BuildingReference.random;
		}
	}

	private int buildingCount;

	private UIPopupEditVillage popupEditVillage;

	/// <summary>
	/// Order matters. The lock check runs first. The texture is then reset to the empty floor
	/// image, so any screenshot must be loaded after Init. SetEmpty runs last so its state wins. If
	/// SetLocked ran, it clears isEmpty, so a locked slot never shows as empty.
	/// </summary>
	public void Init(UIPopupEditVillage popupEditVillage, bool isSelected, bool isEmpty, int index, int numbMoveableBuilding, bool hasBuildingBlockedByObstacle) {
		this.isEmpty = isEmpty;
		this.popupEditVillage = popupEditVillage;
		this.index = index;
		this.numbMoveableBuilding = numbMoveableBuilding;
		this.hasBuildingBlockedByObstacle = hasBuildingBlockedByObstacle;

		// The button calls EventSelectThis on this object by name when clicked.
		btnMessage.target = gameObject;
		btnMessage.functionName = "EventSelectThis";

		if (PassLevelRequired ()) {
			NGUITools.SetActive (townHallRequireLabel.gameObject, false);
			// This check can set isEmpty when no moveable building matches, and then the SetEmpty
			// call below applies.
			CheckAllBuildingPlacedAndBlockedObstacle ();
			SetNormalShaderAll ();
		} else {
			SetLocked ();
		}
		screenShotTexture.width = 265;
		screenShotTexture.height = 220;
		screenShotTexture.mainTexture = emptyFloorImage;
		NGUITools.SetActive(emptyLabel, false);
		if (isSelected) {
			SetSelected();
		} else {
			SetDeselected();
		}

		if (this.isEmpty) {
			SetEmpty ();
		}

		SetActive ();
		activeLabel.text = Localization.instance.Get ("PopupEditLayout_ActiveText");
		hintArrow.SetActive (false);
	}

	void SetLocked () {
		isEmpty = false;
		NGUITools.SetActive (townHallRequireLabel.gameObject, true);
		NGUITools.SetActive(emptyLabel, false);
		NGUITools.SetActive (allBuildingNotPlacedIcon, false);
		NGUITools.SetActive (blockedByObstacleIcon, false);
		screenShotTexture.mainTexture = emptyFloorImage;
		// The required level comes from the array entry for this slot, for example entry 1 for
		// slot 2.
		townHallRequireLabel.text = StringProcessor.GetProcessString ("PopupEditLayout_LayoutTownHallRequire", new string[]{ "level" }, new string[]{GameConstants.LAYOUT_OPEN_BY_TOWN_HALL_LEVEL[index - 1].ToString () });
		SetGrayScaleAll ();
	}

	Vector3 GetCenterPos(VillageLayout.BuildingPosition building) {
		// Averages the world positions of the footprint's first and last tiles. A 3-tile building
		// at x 5 spans tiles 5 to 7, so it is centred over tile 6.
		return (Floor.Instance.TileToWorld (building.xPos, building.yPos) + Floor.Instance.TileToWorld (building.xPos + building.numbTiles - 1, building.yPos + building.numbTiles - 1)) * .5f;
	}

	void SetGrayScaleAll() {
		var grayShader = Shader.Find("RGB -> Grey Texture/Alpha Blended");
		screenShotTexture.shader = grayShader;
		MeshBackground.GetComponent<Renderer>().material.shader = grayShader;
	}

	void SetNormalShaderAll() {
		var normalShader = Shader.Find("Unlit/Transparent Colored");
		screenShotTexture.shader = normalShader;
		MeshBackground.GetComponent<Renderer>().material.shader = normalShader;
	}

	public bool PassLevelRequired () {
		// A slot past the end of the level table is treated as unlocked. For example, with 3
		// entries, slot 3 compares against entry 2, but slot 4 cannot occur because the setter
		// wraps it.
		if (GameConstants.LAYOUT_OPEN_BY_TOWN_HALL_LEVEL.Length > index - 1) {
			return HUDUser.Instance.GetTownHallLevel () >= GameConstants.LAYOUT_OPEN_BY_TOWN_HALL_LEVEL [index - 1];
		}
		return true;
	}

	public bool CanSetActive () {
		// Each condition must hold: nothing flagged missing or blocked, and a stored layout with
		// at least one building.
		return !notAllBuildingPlaced && !hasBuildingBlockedByObstacle && UIPopupEditVillage.GetLayoutByIndex (index) != null && UIPopupEditVillage.GetLayoutByIndex (index).Count > 0;
	}

	public bool IsActiveLayout () {
		return index == HUDUser.Instance.layout;
	}

	/// <summary>
	/// Counts every moveable tile object found in the layout into buildingCount. It keeps counting
	/// after a miss, so the count stays complete even when the result is false.
	/// </summary>
	bool AllBuildingExist (Dictionary<string, VillageLayout.BuildingPosition> tempLayout) {
		buildingCount = 0;
		TileObject tileObj;
		bool res = true;
		for (int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++) {
			tileObj = ObjectManager.Instance.tileObjects [i];
			if (tileObj.CanMoveInEditMode()) {
				if (!tempLayout.ContainsKey (tileObj.uId)) {
					res = false;
				} else {
					buildingCount++;
				}
			}
		}
		tileObj = null;
		return res;
	}

	void CheckAllBuildingPlacedAndBlockedObstacle () {
		// The layout currently in use is taken as complete, so its warnings are cleared without
		// checking.
		if (IsActiveLayout ()) {
			NGUITools.SetActive (allBuildingNotPlacedIcon, false);
			NGUITools.SetActive (blockedByObstacleIcon, false);
			notAllBuildingPlaced = false;
			hasBuildingBlockedByObstacle = false;
		} else {
			if (!isEmpty) {
				var tempLayout = UIPopupEditVillage.GetLayoutByIndex (index);
				var allThere = tempLayout != null && AllBuildingExist (tempLayout);
				// A missing layout, fewer entries than moveable buildings (for example 10 against
				// 8), or any moveable building absent from the layout marks the slot as
				// incomplete.
				if ((tempLayout == null) || numbMoveableBuilding > tempLayout.Count || !allThere) {
					NGUITools.SetActive (allBuildingNotPlacedIcon, true);
					notAllBuildingPlaced = true;
				} else {
					NGUITools.SetActive (allBuildingNotPlacedIcon, false);
					notAllBuildingPlaced = false;
				}
				// buildingCount is only reset inside AllBuildingExist. When the layout is null,
				// the count from the previous check is used here.
				if (buildingCount == 0) {
					isEmpty = true;
				}
				NGUITools.SetActive (blockedByObstacleIcon, hasBuildingBlockedByObstacle);
			}
		}
	}

	public void LoadScreenshot (Texture2D screenShot) {
		if (!isEmpty && PassLevelRequired()) {
			if (screenShot != null) {
				screenShotTexture.mainTexture = screenShot;
			} else {
				// With no texture passed in, the popup's cached screenshot for this slot is shown.
				screenShotTexture.mainTexture = UIPopupEditVillage.screenShots[index - 1];
			}
		}
	}

	public void SetupDataAfterEditLayout () {
		hasBuildingBlockedByObstacle = false;
		var tempLayout = UIPopupEditVillage.GetLayoutByIndex (index);
		// The slot is empty only when a layout exists and has zero entries. A null layout is
		// instead caught as incomplete by the check that follows.
		isEmpty = tempLayout != null && tempLayout.Count == 0;
		CheckAllBuildingPlacedAndBlockedObstacle ();
		NGUITools.SetActive(emptyLabel, false);
	}

	void GetScreenShotCallback (Texture2D texture) {
		screenShotTexture.mainTexture = texture;
	}

	void EventSelectThis () {
		if (PassLevelRequired ()) {
			popupEditVillage.SetSelectedLayout (this);
		} else {
			// Locked slots cannot be selected. A red floating message names the town hall level
			// needed.
			HUDRoot.Instance.AddFlyText (Vector3.zero, StringProcessor.GetProcessString ("PopupInfo_UpgradeInfo_NoteLabel", new string[]{ "name", "requiredLevel" }, new string[]{ Localization.instance.Get ("TOWN_HALL_NAME"), GameConstants.LAYOUT_OPEN_BY_TOWN_HALL_LEVEL [index - 1].ToString () }), Color.red);
		}
	}

	public void SetSelected () {
		NGUITools.SetActive (selectedBackground, true);
	}

	public void SetDeselected () {
		NGUITools.SetActive (selectedBackground, false);
	}

	public void SetEmpty () {
		NGUITools.SetActive (activeLabel.gameObject, false);
		NGUITools.SetActive (allBuildingNotPlacedIcon, false);
		NGUITools.SetActive (blockedByObstacleIcon, false);
		NGUITools.SetActive(emptyLabel, true);
		// Marking an empty slot as incomplete keeps CanSetActive false for it.
		notAllBuildingPlaced = true;
		screenShotTexture.mainTexture = emptyFloorImage;
		isEmpty = true;
	}

	/// <summary>
	/// Turns the active label into the copy label and greys the slot to mark it as the copy source.
	/// </summary>
	public void SetMainCopyLayout () {
		NGUITools.SetActive (activeLabel.gameObject, true);
		activeLabel.text = Localization.instance.Get ("PopupEditLayout_BtnCopyLayout");
		activeLabel.color = copyTextColor;
		NGUITools.SetActive (allBuildingNotPlacedIcon, false);
		NGUITools.SetActive (blockedByObstacleIcon, false);
		NGUITools.SetActive (emptyLabel, false);
		SetGrayScaleAll ();
	}

	public void SetTargetCopyLayout () {
		if (PassLevelRequired ()) {
			hintArrow.SetActive (true);
			NGUITools.SetActive (allBuildingNotPlacedIcon, false);
			NGUITools.SetActive (blockedByObstacleIcon, false);
			NGUITools.SetActive(emptyLabel, false);
		}
	}

	/// <summary>
	/// Restores the normal look after copy mode. The source slot hides its label unless it is the
	/// active layout. The target slot hides its arrow. Icons are rebuilt from the stored flags, and
	/// only unlocked slots get their colour shader back.
	/// </summary>
	public void StopCopyAction (bool isMainCopy) {
		if (isMainCopy) {
			activeLabel.text = Localization.instance.Get ("PopupEditLayout_ActiveText");
			activeLabel.color = activeTextColor;
			if (!IsActiveLayout ()) {
				NGUITools.SetActive (activeLabel.gameObject, false);
			}
		} else {
			hintArrow.SetActive (false);
		}
		if (IsActiveLayout ()) {
			activeLabel.text = Localization.instance.Get ("PopupEditLayout_ActiveText");
			activeLabel.color = activeTextColor;
		}
		if (isEmpty) {
			NGUITools.SetActive (emptyLabel, isEmpty);
		} else {
			NGUITools.SetActive (allBuildingNotPlacedIcon, notAllBuildingPlaced);
			NGUITools.SetActive (blockedByObstacleIcon, hasBuildingBlockedByObstacle);
		}
		if (PassLevelRequired ()) {
			SetNormalShaderAll ();
		}
	}

	public void SetActive () {
		NGUITools.SetActive (activeLabel.gameObject, IsActiveLayout ());
		activeLabel.text = Localization.instance.Get ("PopupEditLayout_ActiveText");
		activeLabel.color = activeTextColor;
	}

	public void Destroy () {
		// Textures named EmptyFloor are kept. Any other screenshot texture is destroyed before the
		// reference is cleared.
		if (screenShotTexture.mainTexture != null && screenShotTexture.mainTexture.name != "EmptyFloor") {
			Destroy (screenShotTexture.mainTexture);
		}
		screenShotTexture.mainTexture = null;
	}
}
