// Replacement for NGUI's EnvelopContent: resizes its widget to cover the widgets under targetRoot, plus padding.
using UnityEngine;

public class EnvelopContent : MonoBehaviour
{
	public Transform targetRoot;
	public int padLeft = 0;
	public int padRight = 0;
	public int padBottom = 0;
	public int padTop = 0;

	void Start()
	{
		Execute();
	}

	public void Execute()
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w == null || targetRoot == null || targetRoot == transform) return;
		Transform parent = transform.parent != null ? transform.parent : transform;
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(parent, targetRoot);
		float x0 = b.min.x - padLeft;
		float y0 = b.min.y - padBottom;
		float x1 = b.max.x + padRight;
		float y1 = b.max.y + padTop;
		w.width = Mathf.RoundToInt(x1 - x0);
		w.height = Mathf.RoundToInt(y1 - y0);
		Vector2 po = w.pivotOffset;
		Vector3 pos = transform.localPosition;
		transform.localPosition = new Vector3(x0 + po.x * (x1 - x0), y0 + po.y * (y1 - y0), pos.z);
	}
}
