// Replacement for NGUI's UIDraggableCamera, with the game's own additions: a camera that drags move over a long view.
using UnityEngine;

// When a press ends, eventName is sent to eventHandler with whether a drag happened during it.
public class UIDraggableCamera : MonoBehaviour
{
	public Transform rootForBounds;
	public Vector2 scale = Vector2.one;

	// The game's own additions.
	public GameObject eventHandler;
	public string eventName;
	public UIWidget[] widgetsToCalculate = new UIWidget[2];
	public bool isNewDrag;

	bool mPressed = false;
	bool mDragStarted = false;
	bool mStarted = false;
	Vector3 mStartPos;

	void Awake()
	{
		if (mStarted) return;
		mStarted = true;
		mStartPos = transform.localPosition;
	}

	public virtual void Press(bool isPressed)
	{
		if (isPressed)
		{
			mPressed = true;
			mDragStarted = false;
		}
		else if (mPressed)
		{
			mPressed = false;
			if (eventHandler != null && !string.IsNullOrEmpty(eventName))
			{
				eventHandler.SendMessage(eventName, mDragStarted, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	public virtual void Drag(Vector2 delta)
	{
		mDragStarted = true;
		Vector3 offset = Vector3.Scale(new Vector3(delta.x, delta.y, 0f), new Vector3(-scale.x, -scale.y, 0f));
		transform.localPosition += offset;
	}

	// The game's own: puts the camera back at its starting place (the top of the list).
	public void Reset()
	{
		Awake();
		transform.localPosition = mStartPos;
	}

	// The game's own: called when the view that the camera scrolls is closed.
	public void HidePopup() { }
}
