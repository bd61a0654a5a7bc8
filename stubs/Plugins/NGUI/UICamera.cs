// Replacement for NGUI's UICamera: the camera that UI events come through, and the host's way to click and type.
using UnityEngine;

// Click and Type are the host's entries (launcher and tests): they deliver an event as NGUI would after a touch.
public class UICamera : MonoBehaviour
{
	// The camera of the last UI event.
	public static Camera currentCamera;

	// Screen position of the last touch or click.
	public static Vector2 lastTouchPosition = Vector2.zero;

	// The object that the last event went to.
	public static GameObject hoveredObject;
	public static GameObject selectedObject;

	// Delivers a click to go as NGUI does: OnPress(true), OnPress(false) and OnClick to its components.
	// Nothing happens when go is inactive or a UIButton on it is disabled; the answer says whether the click was delivered.
	public static bool Click(GameObject go)
	{
		Camera cam = CameraOf(go);
		if (go == null || cam == null) return Click(go, lastTouchPosition);
		Vector3 sp = cam.WorldToScreenPoint(go.transform.position);
		return Click(go, new Vector2(sp.x, sp.y));
	}

	// The camera that draws go: the one its view holds above it, else the main camera.
	public static Camera CameraOf(GameObject go)
	{
		Camera cam = go == null ? null : go.GetComponentInParent<Camera>();
		return cam != null ? cam : Camera.main;
	}

	// The same click, pressed at that screen point (a tap on one part of a large widget, such as the right half of a page).
	public static bool Click(GameObject go, Vector2 point)
	{
		if (go == null || !go.activeInHierarchy) return false;
		UIButton button = go.GetComponent<UIButton>();
		if (button != null && !button.isEnabled) return false;

		Touching(go);
		lastTouchPosition = point;
		go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		return true;
	}

	// The object that a finger at that screen point touches: of the active objects with an enabled collider, the one
	// whose point on the screen (where Click presses it) is nearest, within a finger's width (40 pixels); of objects at
	// the same point, the one drawn last (a child over its parent, a later popup over an earlier one). Null if none.
	public static GameObject Hit(Vector2 point)
	{
		GameObject hit = null;
		float nearest = 40f;
		foreach (GameObject root in EngineHost.Roots())
		{
			foreach (Collider collider in root.GetComponentsInChildren<Collider>())
			{
				Camera cam = CameraOf(collider.gameObject);
				if (!collider.enabled || cam == null) continue;
				Vector3 sp = cam.WorldToScreenPoint(collider.transform.position);
				float distance = Vector2.Distance(point, new Vector2(sp.x, sp.y));
				if (distance <= nearest)
				{
					nearest = distance;
					hit = collider.gameObject;
				}
			}
		}
		return hit;
	}

	// The finger is on go: events go through the camera that draws it, and go is the object hovered and selected.
	static void Touching(GameObject go)
	{
		Camera cam = CameraOf(go);
		if (cam != null) currentCamera = cam;
		hoveredObject = go;
		selectedObject = go;
	}

	// A finger pressed on go, moved by delta (screen pixels) in even steps, one a frame, and lifted, as NGUI delivers it:
	// OnPress(true), OnDrag with each step, OnPress(false).
	public static bool Drag(GameObject go, Vector2 delta, int frames)
	{
		if (go == null || !go.activeInHierarchy) return false;
		Touching(go);
		frames = Mathf.Max(frames, 1);
		go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		for (int i = 0; i < frames; i++)
		{
			go.SendMessage("OnDrag", delta / frames, SendMessageOptions.DontRequireReceiver);
			EngineHost.Frame();
		}
		go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		return true;
	}

	// Types text into the UIInput on go (or under it) and submits it, as a player does with the keyboard.
	public static bool Type(GameObject go, string text)
	{
		if (go == null || !go.activeInHierarchy) return false;
		UIInput input = go.GetComponent<UIInput>();
		if (input == null) input = go.GetComponentInChildren<UIInput>();
		if (input == null) return false;
		selectedObject = input.gameObject;
		input.value = text;
		input.Submit();
		return true;
	}
}
