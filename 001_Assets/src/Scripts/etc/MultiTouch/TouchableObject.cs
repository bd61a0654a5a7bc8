/*
 * Acts as a screen-space button whose rectangle is the renderer's bounds projected through a
 * camera. Each DoUpdate call either follows the UniTouch it has captured or captures the first
 * touch that both started and currently lies inside the rectangle. It reports down, hold and press
 * to handlerEvent through SendMessage, and it cancels the press when the touch leaves the
 * rectangle, or moves at all when movement is disallowed. Subclasses hook in through the virtual
 * Handle methods and the per-frame DoUpdate(float).
 */
using UnityEngine;

public class TouchableObject: MyMonoBehaviour {	
	[HideInInspector]
	public Bounds thisBounds;
	public Camera cameraUseToDetectTouch;
	public GameObject handlerEvent;
	protected UniTouch activeTouch;
	protected UniTouch currentTouch;
	protected bool shouldCalculateTouchPosition = false;
	protected bool shouldFireEvent;
	protected bool hasCancelled;
	protected bool isTouching;
	protected float x;
	protected float y;
	protected float width;
	protected float height;
	protected float holdTime;
	
	void Start()
	{
		Init();
	}
	
	protected virtual void Init()
	{
		// With no renderer, thisBounds keeps its zero size, so width and height are 0.
		// IsTouchingButton then always fails unless a subclass supplies bounds or overrides the
		// test.
		if(GetComponent<Renderer>() == null)
		{
		} else 
		{
			thisBounds = GetComponent<Renderer>().bounds;
		}
		if(cameraUseToDetectTouch == null) {
			cameraUseToDetectTouch = Camera.main;
		}
		SetTouchPosition();
		InitProperties();
	}
	
	public virtual void InitProperties(){
		
	}

	/// <summary>
	/// Projects the bounds' min and max corners. For example, if min maps to (100,200) and max to
	/// (180,260), the rectangle is x=100, y=200, width=80, height=60.
	/// </summary>
	public virtual void SetTouchPosition()
	{
		if(cameraUseToDetectTouch != null){
			x = cameraUseToDetectTouch.WorldToScreenPoint(thisBounds.min).x;
			y = cameraUseToDetectTouch.WorldToScreenPoint(thisBounds.min).y;
			width = cameraUseToDetectTouch.WorldToScreenPoint(thisBounds.max).x - x;
			height = cameraUseToDetectTouch.WorldToScreenPoint(thisBounds.max).y - y;
		}
	}
	
	public Vector3 GetCurrentTouchInWorld(UniTouch touch)
	{
		return cameraUseToDetectTouch.ScreenToWorldPoint(new Vector3(touch.x, touch.y, cameraUseToDetectTouch.transform.position.y));
	}

	public virtual UniTouch DoUpdate (float elapsedTime, UniTouch[] touches, int numTouches, bool allowTouchMovement)
	{
		// Recomputes the rectangle only when the flag is set and touches exist, for example for a
		// moving object.
		if (shouldCalculateTouchPosition && numTouches > 0) {
						SetTouchPosition ();
				}
		if (activeTouch != null) {
			isTouching = true;
			// Returns null once the captured touch has left the active list, which is the lift-off
			// signal.
			activeTouch = UniTouch.GetActiveTouch(touches, numTouches, activeTouch);
			if(activeTouch != null)
			{
			HandleButtonHold(activeTouch);
			if (shouldFireEvent)
			{
				if(allowTouchMovement)
				{
					// With movement allowed, the press stays valid while the finger remains
					// inside. Otherwise, passing UniTouch's hasMoved threshold cancels it.
					shouldFireEvent = IsTouchingButton(activeTouch) && !activeTouch.isCancelled;
				}
				else
				{
					shouldFireEvent = !activeTouch.hasMoved && !activeTouch.isCancelled;
				}

				if (!shouldFireEvent)
				{
					HandleButtonCancel();
					hasCancelled = true;
				}
			}
			}
			else if (shouldFireEvent && Global.shouldUpdateTouch)
			{
				HandleButtonPress(activeTouch); // once it gets here button will be set to null
				isTouching = false;
			}
			else if (!hasCancelled)
			{
				HandleButtonCancel();
				hasCancelled = true;
			}
		}
		else
		{
			// Runs on the first frame with no captured touch after a touching frame.
			if (isTouching)
			{
				HandleButtonLiftOff();
			}
			isTouching = false;
			for (int i = 0; i < numTouches; i++)
			{
				UniTouch touch = touches[i];
				
				if (IsTouchingButton(touch) && !touch.isCancelled)
				{
					activeTouch = touch;
					HandleButtonDown(touch);
					holdTime = 0;
					
					// A touch that has already moved when it is captured is cancelled at once if
					// movement is not allowed.
					shouldFireEvent = allowTouchMovement || !touch.hasMoved;
					if (shouldFireEvent)
					{
						hasCancelled = false;
					}
					// to handle the early cancel
					else
					{
						HandleButtonCancel();
						hasCancelled = true;
					}
					break;
				}
			}
		}
		DoUpdate(elapsedTime);

		return activeTouch;
	}
	
	protected virtual void DoUpdate(float elapsedTime)
	{
		
	}

	protected virtual void HandleButtonDown(UniTouch touch)
	{
		if(handlerEvent != null)
		{
			handlerEvent.SendMessage("OnPressDown", touch, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	protected virtual void HandleButtonCancel()
	{
	}
	
	protected virtual void HandleButtonLiftOff()
	{
	}
	
	protected virtual void HandleButtonHold(UniTouch touch)
	{
		if(handlerEvent != null) {
			handlerEvent.SendMessage("OnPressHold", touch, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	protected virtual void HandleButtonPress(UniTouch touch)
	{
		if(handlerEvent != null) {
			handlerEvent.SendMessage("OnPress", touch, SendMessageOptions.DontRequireReceiver);
		}
	}

	public virtual bool IsTouchingButton(UniTouch touch)
	{
		// Both the start and the current point must be inside the half-open rectangle.
		return (touch.StartedIn(x, y, width, height) && touch.IsIn(x, y, width, height));
	}

}
