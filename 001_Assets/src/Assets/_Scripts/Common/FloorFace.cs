/*
 * Projects a floor renderer's world bounds to a screen rectangle as a touch area and forwards the
 * matched touch to the floor.
 */
using UnityEngine;

public class FloorFace : TouchableObject 
{
	Floor floor;

	Renderer bottomLeft;

	Renderer topRight;

	Renderer floorRenderer;  
	
	public override void SetTouchPosition ()
	{
		// The rectangle runs from projected min to max; e.g. min (100,50) and max (300,150) give
		// width 200, height 100.
		x = cameraUseToDetectTouch.WorldToScreenPoint (floorRenderer.bounds.min).x;
		y = cameraUseToDetectTouch.WorldToScreenPoint (floorRenderer.bounds.min).y;
		width = cameraUseToDetectTouch.WorldToScreenPoint (floorRenderer.bounds.max).x - x;
		height = cameraUseToDetectTouch.WorldToScreenPoint (floorRenderer.bounds.max).y - y;
	}
	
	/// <summary>
	/// Call before SetTouchPosition or DoUpdate, which read these fields.
	/// </summary>
	public void Init (Floor aFloor)
	{
		floor = aFloor;
		floorRenderer = aFloor.floorRenderer;
	}
	
	public override UniTouch DoUpdate (float elapsedTime, UniTouch[] touches, int numTouches, bool allowTouchMovement)
	{
		UniTouch correctTouch = base.DoUpdate (elapsedTime, touches, numTouches, allowTouchMovement);
		
		if (correctTouch != null) {
			floor.CalculateCurrentTouchInWorld (correctTouch);
		}
		
		return correctTouch;
	}
}
