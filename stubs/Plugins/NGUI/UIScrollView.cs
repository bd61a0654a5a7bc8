// Replacement for NGUI's UIScrollView: moves its content (its own transform and its panel's clip offset) by drags and calls.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
	}

	// The game's own: which way the list is being moved (set by the game).
	public enum MoveDirection
	{
		UP,
		DOWN,
	}

	public delegate void OnDragNotification();

	public Movement movement = Movement.Vertical;
	public Vector2 customMovement = Vector2.one;
	public MoveDirection direction = MoveDirection.UP;
	public OnDragNotification onDragStarted;
	public OnDragNotification onStoppedMoving;
	public OnDragNotification onDragFinished;

	UIPanel mPanel;
	bool mPressed = false;
	bool mDragged = false;
	bool mStarted = false;
	Vector3 mStartPos;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	void Awake()
	{
		if (mStarted) return;
		mStarted = true;
		mStartPos = transform.localPosition;
	}

	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		if (panel != null)
		{
			Vector2 co = panel.clipOffset;
			co.x -= relative.x;
			co.y -= relative.y;
			panel.clipOffset = co;
		}
	}

	// Puts the content back where it started.
	public void ResetPosition()
	{
		Awake();
		MoveRelative(mStartPos - transform.localPosition);
	}

	// Moves the content back inside the panel's clip region; the answer says whether it had to move.
	public bool RestrictWithinBounds(bool instant)
	{
		if (panel == null) return false;
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(panel.transform, transform);
		if (b.size == Vector3.zero) return false;
		Vector4 cr = panel.baseClipRegion;
		Vector2 co = panel.clipOffset;
		float minX = cr.x + co.x - cr.z * 0.5f;
		float maxX = cr.x + co.x + cr.z * 0.5f;
		float minY = cr.y + co.y - cr.w * 0.5f;
		float maxY = cr.y + co.y + cr.w * 0.5f;
		Vector3 offset = Vector3.zero;
		if (movement != Movement.Vertical) offset.x = ConstrainAxis(b.min.x, b.max.x, minX, maxX, true);
		if (movement != Movement.Horizontal) offset.y = ConstrainAxis(b.min.y, b.max.y, minY, maxY, false);
		if (offset == Vector3.zero) return false;
		MoveRelative(offset);
		return true;
	}

	// How far content from min to max moves to sit inside the view from viewMin to viewMax;
	// content smaller than the view keeps to the view's left or top edge.
	static float ConstrainAxis(float min, float max, float viewMin, float viewMax, bool horizontal)
	{
		if (max - min <= viewMax - viewMin) return horizontal ? viewMin - min : viewMax - max;
		if (min > viewMin) return viewMin - min;
		if (max < viewMax) return viewMax - max;
		return 0f;
	}

	public void StopMoving() { }

	public void Press(bool pressed)
	{
		if (!enabled) return;
		if (pressed)
		{
			mPressed = true;
			mDragged = false;
		}
		else if (mPressed)
		{
			mPressed = false;
			RestrictWithinBounds(false);
			if (mDragged && onDragFinished != null) onDragFinished();
			if (mDragged && onStoppedMoving != null) onStoppedMoving();
		}
	}

	public void Drag(Vector2 delta)
	{
		if (!enabled) return;
		if (!mDragged)
		{
			mDragged = true;
			if (onDragStarted != null) onDragStarted();
		}
		Vector3 offset = Vector3.zero;
		if (movement != Movement.Vertical) offset.x = delta.x;
		if (movement != Movement.Horizontal) offset.y = delta.y;
		MoveRelative(offset);
	}

	// The game's own: moves the content by relative, keeps it inside the panel, then sends callback to target.
	public void MoveToRow(Vector3 relative, GameObject target, string callback)
	{
		MoveRelative(relative);
		RestrictWithinBounds(true);
		if (onStoppedMoving != null) onStoppedMoving();
		if (target != null && !string.IsNullOrEmpty(callback)) target.SendMessage(callback, SendMessageOptions.DontRequireReceiver);
	}
}
