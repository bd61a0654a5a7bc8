/*
 * Touch handler on a hero that toggles selection and shows pooled circles for its attack range.
 * Init, called from UnitHero.Substart, caches the hero and its targetObj, so the target must
 * already be set. Selecting puts the target tile object into SELECTING; UnSelect ignores calls
 * made in the same frame as the selecting press. Circles scale up from their spawn scale with
 * LeanTween, then shrink, fade and despawn through an onComplete callback.
 */
using System.Collections;
using UnityEngine;

public class UnitSelector : TouchableObject
{
	public void Init(float endRange)
	{
		thisTransform = base.transform;
		cameraUseToDetectTouch = Director.Instance.currentScreen.screenCamera;
		rangeEnd = endRange;
		unitHero = base.GetComponent<UnitHero>();
		unitTransform = unitHero.targetObj.transform;
		shouldCalculateTouchPosition = true;
	}

	protected override void HandleButtonPress(UniTouch touch)
	{
		// Presses are ignored while the target is moving, in edit mode, or while the hero sleeps.
		if (unitHero.targetObj.IsMoving() || Global.isEditMode || unitHero.IsSleeping())
		{
			return;
		}
		isSelected = !isSelected;
		if (isSelected)
		{
			// The frame is recorded so an UnSelect in this same frame does nothing.
			markedFrameId = Global.frameId;
			ShowAttackRange();
			unitHero.targetObj.forcedRecalculatePath = true;
            unitHero.targetObj.UnSelect(false, false, false, false);
            unitHero.targetObj.StoreOldTile();
            unitHero.targetObj.SetState(TileObject.State.SELECTING);
		}
		else
		{
			HideAttackRange();
            unitHero.targetObj.UnSelect(false, true, false, false);
		}
	}

	public bool IsSelected()
	{
		return isSelected;
	}

	/// <summary>
	/// Returns true only when a visible selection was actually cleared.
	/// </summary>
	public bool UnSelect()
	{
		if (Global.frameId == markedFrameId)
		{
			return false;
		}
		bool result = false;
		if (isSelected)
		{
			HideAttackRange();
			result = true;
		}
		isSelected = false;
		return result;
	}

	/// <summary>
	/// Builds the screen-space touch rectangle from a point half a tile left of the unit to a point
	/// half a tile right and two tile heights deep, with width and height taken as their screen
	/// differences.
	/// </summary>
	public override void SetTouchPosition()
	{
		if (cameraUseToDetectTouch != null)
		{
			Vector3 position = base.transform.position + new Vector3(-Floor.tileWidth * 0.5f, 0f, 0f);
			Vector3 vector = cameraUseToDetectTouch.WorldToScreenPoint(position);
			x = vector.x;
			y = vector.y;
			position = base.transform.position + new Vector3(Floor.tileWidth * 0.5f, 0f, 2f * Floor.tileHeight);
			vector = cameraUseToDetectTouch.WorldToScreenPoint(position);
			width = vector.x - x;
			height = vector.y - y;
		}
	}

	public void ShowAttackRange()
	{
		if (rangeEnd >= 0f)
		{
			ShowEndRange(rangeEnd, Color.white);
		}
		if (rangeStart >= 0f)
		{
			ShowStartRange(rangeStart, Color.red);
		}
	}

	public void HideAttackRange()
	{
		if (rangeEnd >= 0f)
		{
			DisableEndRange();
		}
		if (rangeStart >= 0f)
		{
			DisableStartRange();
		}
	}

	public void ShowEndRange(float numTiles, Color aColor)
	{
		// The circle is scaled by range + 1, so a range of 5 gives 6x the spawn scale, and a range
		// of 0 stays at scale 0.
		numTiles = ((numTiles != 0f) ? (numTiles + 1f) : 0f);
		// Any existing circle is despawned first, so oldScale is read from a freshly spawned one.
		if (endRangeCircle != null)
		{
			DespawnEndRange();
		}
		if (endRangeCircle == null)
		{
			endRangeCircle = MyPoolManager.Spawn("Circle", false, true, default(Vector3));
			endRangeCircle.parent = thisTransform;
			Utils.SetParent(thisTransform, endRangeCircle);
			Utils.SetPositionY(endRangeCircle, zDepthShadow);
			oldScaleOfEndRangeCircle = endRangeCircle.localScale;
			SpriteManager.ColorTo(endRangeCircle.gameObject, aColor, TIME_SCALE, null, string.Empty, false);
		}
		// Cancelling first stops a pending hide tween, and its despawn callback, from overriding
		// this show.
		LeanTween.cancel(endRangeCircle.gameObject);
		LeanTween.scale(endRangeCircle.gameObject, oldScaleOfEndRangeCircle * numTiles, TIME_SCALE);
	}

	public void DisableEndRange()
	{
		if (endRangeCircle != null)
		{
			LeanTween.cancel(endRangeCircle.gameObject);
			Hashtable hashtable = new Hashtable();
			hashtable.Add("onComplete", "DespawnEndRange");
			hashtable.Add("onCompleteTarget", base.gameObject);
			hashtable.Add("ease", LeanTweenType.easeInQuint);
			// Shrinks back to the spawn scale in half the show time with easeInQuint while fading
			// alpha to 0, then calls DespawnEndRange by name on this object.
			LeanTween.scale(endRangeCircle.gameObject, oldScaleOfEndRangeCircle, TIME_SCALE / 2f, hashtable);
			SpriteManager.ColorTo(endRangeCircle.gameObject, new Color(1f, 1f, 1f, 0f), TIME_SCALE / 2f, null, string.Empty, false);
		}
	}

	/// <summary>
	/// Same as ShowEndRange, for the inner circle.
	/// </summary>
	public void ShowStartRange(float numTiles, Color aColor)
	{
		numTiles = ((numTiles != 0f) ? (numTiles + 1f) : 0f);
		if (startRangeCircle != null)
		{
			DespawnStartRange();
		}
		if (startRangeCircle == null)
		{
			startRangeCircle = MyPoolManager.Spawn("Circle", false, true, default(Vector3));
			Utils.SetParent(thisTransform, startRangeCircle);
			Utils.SetPositionY(startRangeCircle, zDepthShadow);
			oldScaleOfStartRangeCircle = startRangeCircle.localScale;
			SpriteManager.ColorTo(startRangeCircle.gameObject, aColor, TIME_SCALE, null, string.Empty, false);
		}
		LeanTween.cancel(startRangeCircle.gameObject);
		LeanTween.scale(startRangeCircle.gameObject, oldScaleOfStartRangeCircle * numTiles, TIME_SCALE);
	}

	public void DisableStartRange()
	{
		if (startRangeCircle != null)
		{
			LeanTween.cancel(startRangeCircle.gameObject);
			Hashtable hashtable = new Hashtable();
			hashtable.Add("onComplete", "DespawnStartRange");
			hashtable.Add("onCompleteTarget", base.gameObject);
			hashtable.Add("ease", LeanTweenType.easeInQuint);
			LeanTween.scale(startRangeCircle.gameObject, oldScaleOfStartRangeCircle, TIME_SCALE / 2f, hashtable);
			SpriteManager.ColorTo(startRangeCircle.gameObject, new Color(1f, 1f, 1f, 0f), TIME_SCALE / 2f, null, string.Empty, false);
		}
	}

	private void DespawnStartRange()
	{
		if (startRangeCircle != null)
		{
			MyPoolManager.Despawn(startRangeCircle, 0f);
			startRangeCircle = null;
		}
	}

	private void DespawnEndRange()
	{
		if (endRangeCircle != null)
		{
			MyPoolManager.Despawn(endRangeCircle, 0f);
			endRangeCircle = null;
		}
	}

	private bool isSelected;

	/// <summary>
	/// A negative range disables that circle in both Show and Hide.
	/// </summary>
	public float rangeStart;

	public float rangeEnd;

	private int markedFrameId;

	private Transform thisTransform;

	private Transform endRangeCircle;

	private Vector3 oldScaleOfEndRangeCircle;

	private Transform startRangeCircle;

	private Vector3 oldScaleOfStartRangeCircle;

	private UnitHero unitHero;

	public Transform unitTransform;

	/// <summary>
	/// Show tween length in seconds; hide tweens use half of it.
	/// </summary>
	private float TIME_SCALE = 0.3f;

	private float zDepthShadow = ZDepthMap.Get(ZDepthMap.Type.UNIT_SHADOW);
}
