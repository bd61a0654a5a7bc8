// Replacement for NGUI's NGUITools: activation, adding children and widgets, layers, depth and camera sides.
using UnityEngine;

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	public static void SetActiveSelf(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	public static void SetActiveChildren(GameObject go, bool state)
	{
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; ++i) t.GetChild(i).gameObject.SetActive(state);
	}

	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	public static bool GetActive(Behaviour mb)
	{
		return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	// A new empty child of parent, on the parent's layer.
	public static GameObject AddChild(GameObject parent)
	{
		GameObject go = new GameObject();
		if (parent != null) Attach(parent, go, false);
		return go;
	}

	// A copy of prefab made a child of parent, with its local transform reset and the parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		if (go != null && parent != null) Attach(parent, go, false);
		return go;
	}

	// A new child of parent holding a component of type T.
	public static T AddChild<T>(GameObject parent) where T : Component
	{
		GameObject go = AddChild(parent);
		go.name = typeof(T).Name;
		return go.AddComponent<T>();
	}

	// The game's own: makes an existing object (a pooled one) a child of parent, as AddChild does with a copy,
	// and gives it back. keepPosition keeps the object's local position instead of moving it to the parent's origin.
	public static GameObject AddChildNoInstantiate(GameObject parent, GameObject child)
	{
		return AddChildNoInstantiate(parent, child, false);
	}

	public static GameObject AddChildNoInstantiate(GameObject parent, GameObject child, bool keepPosition)
	{
		if (parent != null && child != null) Attach(parent, child, keepPosition);
		return child;
	}

	static void Attach(GameObject parent, GameObject go, bool keepPosition)
	{
		Transform t = go.transform;
		Vector3 pos = t.localPosition;
		t.parent = parent.transform;
		t.localPosition = keepPosition ? pos : Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	// A new child object holding a widget of type T, drawn above the widgets already under go.
	public static T AddWidget<T>(GameObject go) where T : UIWidget
	{
		int depth = CalculateNextDepth(go);
		T widget = AddChild<T>(go);
		widget.depth = depth;
		return widget;
	}

	public static int CalculateNextDepth(GameObject go)
	{
		int depth = -1;
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
		for (int i = 0; i < widgets.Length; ++i) depth = Mathf.Max(depth, widgets[i].depth);
		return depth + 1;
	}

	public static void MarkParentAsChanged(GameObject go) { }

	public static void UpdateWidgetCollider(GameObject go) { }

	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		SetChildLayer(go.transform, layer);
	}

	public static void SetChildLayer(Transform t, int layer)
	{
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			child.gameObject.layer = layer;
			SetChildLayer(child, layer);
		}
	}

	// The middle of the left, top, right and bottom edges of what an orthographic camera sees, in world space.
	public static Vector3[] GetSides(Camera cam)
	{
		float depth = Mathf.Lerp(cam.nearClipPlane, cam.farClipPlane, 0.5f);
		float os = cam.orthographicSize;
		float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
		float x = os * aspect;
		Transform t = cam.transform;
		Quaternion rot = t.rotation;
		Vector3 pos = t.position;
		return new Vector3[]
		{
			rot * new Vector3(-x, 0f, depth) + pos,
			rot * new Vector3(0f, os, depth) + pos,
			rot * new Vector3(x, 0f, depth) + pos,
			rot * new Vector3(0f, -os, depth) + pos,
		};
	}
}
