// Replacement for NGUI's UIWidget: the base of every drawn element; keeps colour, alpha, depth, size and pivot.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	public Color color = Color.white;
	public Pivot pivot = Pivot.Center;
	public int depth = 0;
	public int width = 100;
	public int height = 100;
	public Material material;

	public float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}

	public Transform cachedTransform { get { return transform; } }

	public Vector2 localSize { get { return new Vector2(width, height); } }

	public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(pivot); } }

	// The four corners in local space: bottom-left, top-left, top-right, bottom-right.
	public Vector3[] localCorners
	{
		get
		{
			Vector2 offset = pivotOffset;
			float x0 = -offset.x * width;
			float y0 = -offset.y * height;
			float x1 = x0 + width;
			float y1 = y0 + height;
			return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
		}
	}

	// The four corners in world space, in the same order as localCorners.
	public Vector3[] worldCorners
	{
		get
		{
			Vector3[] corners = localCorners;
			Transform t = transform;
			for (int i = 0; i < 4; ++i) corners[i] = t.TransformPoint(corners[i]);
			return corners;
		}
	}

	public bool isVisible { get { return enabled && gameObject.activeInHierarchy && color.a > 0.001f; } }

	public virtual void MakePixelPerfect() { }

	public void SetDirty() { }

	public void MarkAsChanged() { }

	public void ResetAnchors() { }

	public void UpdateAnchors() { }

	public void ResetAndUpdateAnchors() { }
}
