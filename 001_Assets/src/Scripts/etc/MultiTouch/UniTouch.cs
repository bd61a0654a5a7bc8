/*
 * Keeps per-finger tracking records in two static fixed-size pools: listInactive works as a stack
 * of free objects, and listActive holds numActive packed entries. Instance UpdateTouch only
 * records a new raw position. Static UpdateTouch then applies it once per frame, deriving the
 * per-frame delta, smoothed velocity, move detection and timeout. The static helpers work on any
 * caller-supplied array and count pair and return the new count where it changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class UniTouch
{
	/// <summary>
	/// Capacity of both pools. TouchController only admits fingerIds below this.
	/// </summary>
	public static int MAX_TOUCHES = 2;
	/// <summary>
	/// A touch with no recorded position for longer than this is flagged isEnded.
	/// </summary>
	public static float MAX_SECONDS_SINCE_LAST_CHANGE = 5;

	[HideInInspector]
	public static UniTouch[] listActive;
	public static int numActive;
	public static UniTouch[] listInactive;
	public static int numInactive;

	public int fingerId;
	public float x;
	public float y;
	public float startX;
	public float startY;
	public float offsetX;
	public float offsetY;
	public float averageVelocityX;
	public float averageVelocityY;
	public float immediateDeltaX;
	public float immediateDeltaY;
	public float previousX;
	public float previousY;
	public bool isCancelled = false;
	public bool isSwipeCancelled = false;
	public bool canScroll;
	public TouchWrapper uiTouch;
	public bool hasMoved = false;
	public float elapsedSeconds;
	public float secondsSinceLastChange;
	public bool hasBeenHandled = false;
	public bool isEnded = false;

	private float savedX;
	private float savedY;
	private float savedStartX;
	private float savedStartY;
	/// <summary>
	/// Latest raw position waiting for the next static UpdateTouch.
	/// </summary>
	private float recordedX;
	private float recordedY;
	/// <summary>
	/// Parallel windows of recent frame times and deltas, used for velocity.
	/// </summary>
	private List<float> previousDeltaXs = new List<float>();
	private List<float> previousDeltaYs = new List<float>();
	private List<float> previousSeconds = new List<float>();

	/// <summary>
	/// Movement threshold in pixels. It is shared by all touches and overwritten on Android.
	/// </summary>
	private static float offsetMove = 5;
	private static int maxListLength = 8;

	
	/// <summary>
	/// Replaces both arrays and fills the inactive stack with new objects, so earlier instances are
	/// no longer pooled.
	/// </summary>
	public static void Init()
	{
		listActive = new UniTouch[MAX_TOUCHES];
		numActive = 0;
		listInactive = new UniTouch[MAX_TOUCHES];
		numInactive = 0;
		
		numActive = 0;
		numInactive = 0;
		while (numInactive < MAX_TOUCHES) {
			listInactive[numInactive] = new UniTouch();
			numInactive++;
		}
	}
	
	/// <summary>
	/// Nulls the used entries and leaves the arrays allocated.
	/// </summary>
	public static void Destroy()
	{
		while (numActive > 0) {
			numActive--;
			listActive[numActive] = null;
		}
		while (numInactive > 0) {
			numInactive--;
			listInactive[numInactive] = null;
		}
	}



	/// <summary>
	/// Start, current, previous and recorded positions all start at the same point, so the first
	/// frame step yields a zero delta.
	/// </summary>
	public void Reset(float x, float y, TouchWrapper uiTouch)
	{
		fingerId = uiTouch.fingerId;
		startX = x;
		startY = y;
		this.x = x;
		this.y = y;
		offsetX = 0;
		offsetY = 0;
		averageVelocityX = 0;
		averageVelocityY = 0;
		immediateDeltaX = 0;
		immediateDeltaY = 0;
		previousX = x;
		previousY = y;
		recordedX = x;
		recordedY = y;
		isCancelled = false;
		isSwipeCancelled = false;
		canScroll = true;
		hasMoved = false;
		this.uiTouch = uiTouch;
		elapsedSeconds = 0;
		secondsSinceLastChange = 0;
		hasBeenHandled = false;
		isEnded = false;
		previousDeltaXs.Clear();
		previousDeltaYs.Clear();
		previousSeconds.Clear();
	}
	
	public bool StartedIn(float x, float y, float width, float height)
	{
		// Half-open test: with x=100 and width=80, startX 100 is inside but 180 is not.
		return startX >= x && startX < x + width && startY >= y && startY < y + height;
	}
	
	public bool IsIn(float x, float y, float width, float height)
	{
		return this.x >= x && this.x < x + width && this.y >= y && this.y < y + height;
	}

	public float DeltaX()
	{
		return x - startX;
	}
	
	public float DeltaY()
	{
		return y - startY;
	}

	public float DeltaSquared()
	{
		return DeltaX() * DeltaX() + DeltaY() * DeltaY();
	}
	
	public void PushState()
	{
		savedX = x;
		savedY = y;
		savedStartX = startX;
		savedStartY = startY;
	}
	
	public void PopState()
	{
		x = savedX;
		y = savedY;
		startX = savedStartX;
		startY = savedStartY;
	}
	
	public static UniTouch GetTouchStartedIn(UniTouch[] touches, int numTouches, float x, float y, float width, float height)
	{
		for (int i = 0; i < numTouches; i++) {
			if (touches[i].StartedIn(x, y, width, height)) {
				return touches[i];
			}
		}
		
		return null;
	}
	
	public static UniTouch GetActiveTouch(UniTouch[] touches, int numTouches, UniTouch touch)
	{
		for (int i = 0; i < numTouches; i++) {
			if (touches[i] == touch) {
				return touch;
			}
		}
		
		return null;
	}

	
	/// <summary>
	/// Silently ignores null or overflow, so callers must keep the returned count.
	/// </summary>
	public static int AddTouch(UniTouch[] touches, int numTouches, UniTouch touch)
	{
		if (touch != null && numTouches + 1 <= MAX_TOUCHES) {
			touches[numTouches++] = touch;
		}
		
		return numTouches;
	}
	
	/// <summary>
	/// After the shift, the old last slot still holds a reference beyond the new count.
	/// </summary>
	public static int RemoveTouch(UniTouch[] touches, int numTouches, UniTouch touch)
	{
		if (touch == null) {
			return numTouches;
		}
		
		for (int i = 0; i < numTouches; i++) {
			if (touches[i] == touch) {
				while (i < numTouches - 1) {
					touches[i] = touches[i + 1];
					i++;
				}
				return numTouches - 1;
			}
		}
		return numTouches;
	}
	
	/// <summary>
	/// Shifts start and current together, so DeltaX and DeltaY stay unchanged.
	/// </summary>
	public static void Translate(UniTouch[] touches, int numTouches, float DeltaX, float DeltaY)
	{
		for (int i = 0; i < numTouches; i++) {
			UniTouch touch = touches[i];
			
			touch.x += DeltaX;
			touch.y += DeltaY;
			touch.startX += DeltaX;
			touch.startY += DeltaY;
		}
	}
	
	public static void PushState(UniTouch[] touches, int numTouches)
	{
		for (int i = 0; i < numTouches; i++) {
			UniTouch touch = touches[i];
			touch.savedX = touch.x;
			touch.savedY = touch.y;
			touch.savedStartX = touch.startX;
			touch.savedStartY = touch.startY;
		}
	}
	
	public static void PopState(UniTouch[] touches, int numTouches)
	{
		for (int i = 0; i < numTouches; i++) {
			UniTouch touch = touches[i];
			touch.x = touch.savedX;
			touch.y = touch.savedY;
			touch.startX = touch.savedStartX;
			touch.startY = touch.savedStartY;
		}
	}

	public void UpdateTouch(float x, float y)
	{
		recordedX = x;
		recordedY = y;
		secondsSinceLastChange = 0;
	}
	
	public static void UpdateTouch(float elapsedSeconds, UniTouch[] touches, int numTouches)
	{
		for (int i = 0; i < numTouches; i++) {
			UniTouch touch = touches[i];
			touch.elapsedSeconds += elapsedSeconds;
			touch.secondsSinceLastChange += elapsedSeconds;
			if (touch.secondsSinceLastChange > MAX_SECONDS_SINCE_LAST_CHANGE) {
				touch.isEnded = true;
			}
			
			touch.previousX = touch.x;
			touch.previousY = touch.y;
			// The new position minus the previous position for this frame.
			touch.immediateDeltaX = touch.recordedX - touch.x;
			touch.immediateDeltaY = touch.recordedY - touch.y;
			touch.x = touch.recordedX;
			touch.y = touch.recordedY;
			// Keeps at most eight samples and drops the oldest first.
			if (touch.previousSeconds.Count == maxListLength) {
				touch.previousSeconds.RemoveAt(0);
				touch.previousDeltaXs.RemoveAt (0);
				touch.previousDeltaYs.RemoveAt (0);
			}
			touch.previousSeconds.Add(elapsedSeconds);
			touch.previousDeltaXs.Add (touch.immediateDeltaX);
			touch.previousDeltaYs.Add (touch.immediateDeltaY);
			
			float totalSeconds = 0;
			float totalDeltaX = 0;
			float totalDeltaY = 0;
			// Sums from the newest sample backwards until at least 0.12 s is covered. At 30 fps,
			// four samples give 0.133 s. At 60 fps, all eight give 0.133 s. The velocity is then
			// the summed delta divided by that time, in pixels per second.
			for (int j = touch.previousSeconds.Count - 1; j >= 0 && totalSeconds < 0.120f; j--) {
				totalSeconds += touch.previousSeconds[j];
				totalDeltaX += touch.previousDeltaXs[j];
				totalDeltaY += touch.previousDeltaYs[j];
			}
			
			touch.averageVelocityX = totalDeltaX / totalSeconds;
			touch.averageVelocityY = totalDeltaY / totalSeconds;
			touch.offsetX = 0;
			touch.offsetY = 0;

			// Scales the threshold with pixel density. For example, 420 dpi gives 15 pixels. Being
			// static, the value applies to every touch.
			if(Application.platform == RuntimePlatform.Android) {
				if(Screen.dpi > 500) {
					offsetMove = 40;
				} else if(Screen.dpi > 400) {
					offsetMove = 15;
				} else if(Screen.dpi > 300) {
					offsetMove = 10;
				} else {
					offsetMove = 5;
				}
			}

			// Latches once either axis strays beyond offsetMove from the start. Only Reset clears
			// it.
			if(!touch.hasMoved) {
				if(Mathf.Abs(touch.x-touch.startX) > offsetMove || Mathf.Abs(touch.y-touch.startY) > offsetMove) {
					touch.hasMoved = true;
				}
			}
		}
	}
}
