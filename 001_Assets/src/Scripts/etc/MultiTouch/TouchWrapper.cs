/*
 * Holds one finger's slot: its fingerId, phase, position, per-frame delta and a visited flag that
 * TouchController uses to detect fingers that have lifted.
 */
using UnityEngine;

public class TouchWrapper {

	public int fingerId;
	public TouchPhase phase;
	public Vector2 position;
	public Vector2 deltaPosition;
	public bool visited;
	public bool debugTouch;

	public TouchWrapper()
	{
		this.visited = false;
		this.position = new Vector2();
		this.deltaPosition = new Vector2();
		this.phase = TouchPhase.Ended;
		// A fingerId of -1 marks the slot as free for TouchController.
		this.fingerId = -1;
	}

	public TouchWrapper(Vector2 position)
	{
		this.visited = true;
		this.position = position;
		this.deltaPosition = new Vector2();
		this.fingerId = 0;
		this.phase = TouchPhase.Began;
	}

	public TouchWrapper(Touch touch)
	{
		Set(touch);
	}

	public void Reset()
	{
		this.visited = false;
		this.position = Vector2.zero;
		this.deltaPosition = Vector2.zero;
		this.phase = TouchPhase.Ended;
		this.fingerId = -1;
		this.debugTouch = false;
	}

	public bool Active
	{
		get
		{
			// Ended and Canceled slots, including free ones, are not active.
			return phase == TouchPhase.Began || phase == TouchPhase.Moved || phase == TouchPhase.Stationary;
		}
	}

	public void Set(Touch touch)
	{
		this.visited = true;
		this.position = touch.position;
		this.deltaPosition = touch.deltaPosition;
		this.phase = touch.phase;
		this.fingerId = touch.fingerId;
	}
}
