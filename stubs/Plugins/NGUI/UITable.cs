// Replacement for NGUI's UITable: lays out its active children in rows and columns by their widgets' sizes, sorted by name.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
	public enum Direction
	{
		Down,
		Up,
	}

	// The game's own: children are always sorted by name, in this order.
	public enum Order
	{
		Ascending,
		Descending,
		AscendingWithChildren,
		DescendingWithChildren,
	}

	public int columns = 0;
	public Direction direction = Direction.Down;
	public Vector2 padding = Vector2.zero;
	public bool hideInactive = true;
	public Order order = Order.Ascending;
	public bool repositionNow = false;

	List<Transform> mChildren = new List<Transform>();

	// The children that take part in the layout, as of the last Reposition.
	public List<Transform> children
	{
		get
		{
			if (mChildren.Count == 0)
			{
				Transform myTrans = transform;
				for (int i = 0; i < myTrans.childCount; ++i)
				{
					Transform child = myTrans.GetChild(i);
					if (child != null && child.gameObject != null && (!hideInactive || child.gameObject.activeSelf)) mChildren.Add(child);
				}
				if (order == Order.Ascending || order == Order.AscendingWithChildren) mChildren.Sort(SortByName);
				else mChildren.Sort(SortByNameDescending);
			}
			return mChildren;
		}
	}

	static int SortByName(Transform a, Transform b) { return string.CompareOrdinal(a.name, b.name); }

	static int SortByNameDescending(Transform a, Transform b) { return string.CompareOrdinal(b.name, a.name); }

	void Start()
	{
		Reposition();
	}

	void LateUpdate()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	// The game's own: lays the table out again.
	public void Reset()
	{
		Reposition();
	}

	// The game's own: removes every child of the table.
	public void ClearChildren()
	{
		Transform myTrans = transform;
		while (myTrans.childCount > 0)
		{
			GameObject go = myTrans.GetChild(0).gameObject;
			go.transform.parent = null;
			Destroy(go);
		}
		mChildren.Clear();
	}

	public void Reposition()
	{
		mChildren.Clear();
		List<Transform> ch = children;
		if (ch.Count > 0) RepositionVariableSize(ch);
	}

	void RepositionVariableSize(List<Transform> ch)
	{
		float xOffset = 0f;
		float yOffset = 0f;
		int cols = columns > 0 ? ch.Count / columns + 1 : 1;
		int rows = columns > 0 ? columns : ch.Count;
		Bounds[,] bounds = new Bounds[cols, rows];
		Bounds[] boundsRows = new Bounds[rows];
		Bounds[] boundsCols = new Bounds[cols];
		int x = 0;
		int y = 0;

		for (int i = 0; i < ch.Count; ++i)
		{
			Transform t = ch[i];
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t, t);
			Vector3 scale = t.localScale;
			b.min = Vector3.Scale(b.min, scale);
			b.max = Vector3.Scale(b.max, scale);
			bounds[y, x] = b;
			boundsRows[x].Encapsulate(b);
			boundsCols[y].Encapsulate(b);
			if (++x >= columns && columns > 0)
			{
				x = 0;
				++y;
			}
		}

		x = 0;
		y = 0;

		for (int i = 0; i < ch.Count; ++i)
		{
			Transform t = ch[i];
			Bounds b = bounds[y, x];
			Bounds br = boundsRows[x];
			Bounds bc = boundsCols[y];
			Vector3 pos = t.localPosition;
			pos.x = xOffset + b.extents.x - b.center.x;
			pos.x += b.min.x - br.min.x + padding.x;

			if (direction == Direction.Down)
			{
				pos.y = -yOffset - b.extents.y - b.center.y;
				pos.y += (b.max.y - b.min.y - bc.max.y + bc.min.y) * 0.5f - padding.y;
			}
			else
			{
				pos.y = yOffset + b.extents.y - b.center.y;
				pos.y -= (b.max.y - b.min.y - bc.max.y + bc.min.y) * 0.5f - padding.y;
			}

			xOffset += br.max.x - br.min.x + padding.x * 2f;
			t.localPosition = pos;

			if (++x >= columns && columns > 0)
			{
				x = 0;
				++y;
				xOffset = 0f;
				yOffset += bc.size.y + padding.y * 2f;
			}
		}
	}
}
