/*
 * Turns Unity's raw touch input, or mouse button 0 when no finger is down, into a fixed pool of
 * two TouchWrapper slots, and mirrors those slots into UniTouch's static active and inactive
 * pools. Each DoUpdate call matches fingers to slots by fingerId, where -1 marks a free slot. It
 * then passes every slot to UpdateTouches and resets any slot that was not visited this frame.
 * ActiveTouches is cached until the next DoUpdate. Awake must run before DoUpdate, because it sets
 * Instance, builds the UniTouch pools and creates the slots.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TouchController : MonoBehaviour
{
	/// <summary>
	/// Pool size. The mouse fallback writes to index 1, so it needs at least two slots.
	/// </summary>
	private const int kMaxTouches = 2;

	public static TouchController Instance { get; private set; }

	public static void ResetInstance ()
	{
		Instance = null;
	}

	public bool multitouch = true;
	public bool ignoreMultitouchErrorMovement;
	/// <summary>
	/// This is compared with a squared screen distance, so 1000 allows a jump of about 31.6 pixels
	/// per frame.
	/// </summary>
	public float multiTouchErrorSqrMagnitudeMax = 1000;

	/// <summary>
	/// Scratch flag, meaningful only during one UpdateTouches call.
	/// </summary>
	private bool isNewTouch = true;

	[HideInInspector]

	public List<TouchWrapper> touches;

	/// <summary>
	/// Null means stale. The ActiveTouches getter rebuilds it on the next read.
	/// </summary>
	private List<TouchWrapper> activeTouchesCache;
	
	void Awake ()
	{
		useGUILayout = false;
		if (Instance != null) {
			Utils.DestroyWithError (gameObject, "Only one TouchController can be in a scene!\tDestroying the gameObject with this component.");
			return;
		}
		
		Instance = this;
		UniTouch.Init();
		Input.multiTouchEnabled = multitouch;
		touches = new List<TouchWrapper>();
		
		for(int i = 0; i < kMaxTouches; i++)
		{
			touches.Add(new TouchWrapper());
		}
	}
	
	/// <summary>
	/// Rebuilds the UniTouch pools and the empty slots in place. Instance stays set.
	/// </summary>
	public void Destroy ()
	{
		UniTouch.Init();
		Input.multiTouchEnabled = multitouch;
		touches.Clear();
		
		for(int i = 0; i < kMaxTouches; i++)
		{
			touches.Add(new TouchWrapper());
		}
	}

	public void DoUpdate()
	{
		// A known fingerId updates its slot, and a new one takes the first free slot. If both
		// slots are taken, any extra finger is ignored for this frame.
		foreach(Touch touch in Input.touches)
		{
			TouchWrapper existingTouch = touches.FirstOrDefault(x => x.fingerId == touch.fingerId);
			
			if(existingTouch == null)
			{
				TouchWrapper firstAvailableTouch = touches.FirstOrDefault(x => x.fingerId == -1);
				
				if(firstAvailableTouch == null)
				{

				}
				else
				{
					firstAvailableTouch.Set(touch);
				}
			} 
			else
			{
				// Marked before the jump filter below, so a skipped sample still keeps its slot
				// alive in the end-of-frame sweep.
				existingTouch.visited = true;

				if(ignoreMultitouchErrorMovement && Input.touchCount > 1)
				{
					var delta = existingTouch.position - touch.position;

					if(delta.sqrMagnitude > multiTouchErrorSqrMagnitudeMax)
					{
						// The slot keeps last frame's position, delta and phase. For example, a
						// jump from (0,0) to (40,0) has a squared length of 1600, which exceeds
						// 1000, so it is dropped.
						continue;
					}
				}

				existingTouch.deltaPosition = touch.position - existingTouch.position;
				existingTouch.position = touch.position;
				existingTouch.phase = touch.phase;
			}
		}

		// The mouse is treated as finger 1 in slot 1. Began and Ended carry a zero delta. Moved
		// computes its delta from the position stored in the previous frame.
		if(Input.touchCount == 0)
		{
			if(Input.GetMouseButtonDown(0))
			{
				touches[1].phase = TouchPhase.Began;
				touches[1].fingerId = 1;
				touches[1].deltaPosition.x = 0;
				touches[1].deltaPosition.y = 0;
				touches[1].position.x = Input.mousePosition.x;
				touches[1].position.y = Input.mousePosition.y;
				touches[1].visited = true;
			}
			else if(Input.GetMouseButton(0))
			{
				touches[1].phase = TouchPhase.Moved;
				touches[1].deltaPosition.x = Input.mousePosition.x - touches[1].position.x;
				touches[1].deltaPosition.y = Input.mousePosition.y - touches[1].position.y;
				touches[1].position.x = Input.mousePosition.x;
				touches[1].position.y = Input.mousePosition.y;
				touches[1].visited = true;
			}
			else if (Input.GetMouseButtonUp(0))
			{
				touches[1].phase = TouchPhase.Ended;
				touches[1].deltaPosition.x = 0;
				touches[1].deltaPosition.y = 0;
				touches[1].position.x = Input.mousePosition.x;
				touches[1].position.y = Input.mousePosition.y;
				touches[1].visited = true;
			}
		}

		if(touches != null)
		{
			// UpdateTouches runs before Reset, so a finger that ended is reported to it twice:
			// once in the frame it ends, and once in the next frame before its slot is freed.
			// Clearing visited forces each slot to be re-confirmed every frame.
			foreach(TouchWrapper touch in touches)
			{
				if(touch != null)
				{
					this.UpdateTouches(touch);

					if(!touch.visited)
					{
						touch.Reset();
					}
					else
					{
						touch.visited = false;
					}
				}
			}
		}

		activeTouchesCache = null;
	}
	
	/// <summary>
	/// For a live slot, passes the position to the UniTouch with the same fingerId, or claims a new
	/// UniTouch if none has that fingerId. For an ended slot, releases the matching UniTouch if it
	/// was already handled, or only flags it isEnded otherwise.
	/// </summary>
	public void UpdateTouches(TouchWrapper touch)
	{
		if (touch.phase != TouchPhase.Ended && touch.fingerId != -1)
		{
			isNewTouch = true;
			int i;
			for (i = 0; i < UniTouch.numActive; i++)
			{
				if (UniTouch.listActive[i].fingerId == touch.fingerId && touch.phase != TouchPhase.Canceled)
				{
					UniTouch.listActive[i].UpdateTouch(touch.position.x, touch.position.y);
					isNewTouch = false;
					
				} else if (UniTouch.listActive[i].fingerId == touch.fingerId)
				{
					isNewTouch = false;
				}
			}
			
			if (isNewTouch  && touch.fingerId != -1 && touch.fingerId < UniTouch.MAX_TOUCHES)
			{
				// Pops the top of the inactive stack and appends it to the packed active array.
				UniTouch uniTouch = UniTouch.listInactive[--UniTouch.numInactive];
				uniTouch.Reset(touch.position.x, touch.position.y, touch);
				
				UniTouch.listActive[UniTouch.numActive++] = uniTouch;
			}
		} else if (touch.phase == TouchPhase.Ended && touch.fingerId != -1)
		{
			for (int j = 0; j < UniTouch.numActive; j++)
			{
				if (UniTouch.listActive[j].fingerId == touch.fingerId)
				{
					if (UniTouch.listActive[j].hasBeenHandled)
					{
						// Returns the touch to the inactive stack, then closes the gap by shifting
						// later active entries down one place.
						UniTouch.listInactive[UniTouch.numInactive++] = UniTouch.listActive[j];
						for (int k = 0; k < UniTouch.numActive; k++)
						{
							if (UniTouch.listActive[k] == UniTouch.listActive[j])
							{
								while (k < UniTouch.numActive - 1)
								{
									UniTouch.listActive[k] = UniTouch.listActive[k + 1];
									k++;
								}
								
								UniTouch.numActive--;
								break;
							}
						}
					}
					else
					{
						UniTouch.listActive[j].isEnded = true;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Sets hasBeenHandled on every active touch, ended or not. The actual removal happens in a
	/// later UpdateTouches call for an Ended slot.
	/// </summary>
	public void HandleAndRemoveEndedTouches()
	{
		for (int i = 0; i < UniTouch.numActive; i++)
		{
			UniTouch uniTouch = UniTouch.listActive[i];
			if (uniTouch.isEnded)
			{
				uniTouch.hasBeenHandled = true;
			}
			else
			{
				uniTouch.hasBeenHandled = true;
			}
		}
	}

	public List<TouchWrapper> ActiveTouches
	{
		get
		{
			if(activeTouchesCache == null)
			{
				activeTouchesCache = touches.Where(x => x.Active).ToList();
			}

			return activeTouchesCache;
		}
	}

	public TouchWrapper GetTouch(int fingerId)
	{
		return touches.FirstOrDefault(x => x.fingerId == fingerId);
	}

	/// <summary>
	/// Always slot 0, whether or not it currently holds a touch.
	/// </summary>
	public TouchWrapper GetFirstTouch()
	{
		return touches.First();
	}
}
