// Replacement for NGUI's UIPanel: a group of widgets with its own alpha and clip region.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public enum Clipping
	{
		None,
		SoftClip,
	}

	public float alpha = 1f;
	public int depth = 0;
	public Clipping clipping = Clipping.None;
	// Clip region: x, y centre and z, w size, in the panel's local space.
	public Vector4 baseClipRegion = new Vector4(0f, 0f, 300f, 200f);
	public Vector2 clipOffset = Vector2.zero;

	public float width { get { return baseClipRegion.z; } }
	public float height { get { return baseClipRegion.w; } }

	// The corners of the clip region in world space: bottom-left, top-left, top-right, bottom-right.
	public Vector3[] worldCorners
	{
		get
		{
			float x0 = clipOffset.x + baseClipRegion.x - 0.5f * baseClipRegion.z;
			float y0 = clipOffset.y + baseClipRegion.y - 0.5f * baseClipRegion.w;
			float x1 = x0 + baseClipRegion.z;
			float y1 = y0 + baseClipRegion.w;
			Transform t = transform;
			return new Vector3[]
			{
				t.TransformPoint(new Vector3(x0, y0, 0f)),
				t.TransformPoint(new Vector3(x0, y1, 0f)),
				t.TransformPoint(new Vector3(x1, y1, 0f)),
				t.TransformPoint(new Vector3(x1, y0, 0f)),
			};
		}
	}

	public void Refresh() { }

	public void ResetAndUpdateAnchors() { }
}
