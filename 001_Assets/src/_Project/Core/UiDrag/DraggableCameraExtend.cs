// A long list scrolled by a UIDraggableCamera (league, top players, top clans, battle log) that shows its rows through a few recycled row views.
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

public class DraggableCameraExtend : MonoBehaviour
{
	public UIDraggableCamera draggableCamera;
	public UIGrid grid;
	public GameObject rowPrefab;
	public GameObject parentRowPrefab;
	/// <summary>
	/// The number of row views shared by all the rows.
	/// </summary>
	public int cachedRowNum = 10;

	protected GameObject row;
	protected DragRowExtend rowScript;
	public DragRowExtend[] listRowScripts;
	public List<RowChildData> cacheRows = new List<RowChildData>();

	public int currentNumRow;
	public int prevNumRow;
	public int boundTop;
	public int boundBottom;
	public bool isNew = true;
	public GameObject parent;

	protected bool isIniting;

	public bool IsIniting
	{
		get { return isIniting; }
	}

	public bool HasChild()
	{
		if (listRowScripts == null)
		{
			return false;
		}
		for (int i = 0; i < listRowScripts.Length; i++)
		{
			if (listRowScripts[i] != null && listRowScripts[i].HasChild())
			{
				return true;
			}
		}
		return false;
	}

	public virtual void Init(int numRow, List<JSONObject> rowDatas, GameObject parent)
	{
		// numRow must equal rowDatas.Count: prevNumRow is taken from the data count, and both
		// paths index one list by the other.
		InitRows(numRow, rowDatas, parent, (script, data) => script.Init(this, data));
	}

	public virtual void Init(int numRow, List<Clan> rowDatas, GameObject parent)
	{
		InitRows(numRow, rowDatas, parent, (script, data) => script.Init(this, data));
	}

	// Makes one row per data (reusing the rows of the last list), and gives the first cachedRowNum rows a view.
	protected void InitRows<T>(int numRow, List<T> rowDatas, GameObject parent, Action<DragRowExtend, T> initRow)
	{
		isIniting = true;
		this.parent = parent;
		currentNumRow = numRow;

		// the rows of the last list are reused while they stay; a list whose rows were cleared away starts anew
		int differ = 0;
		// The rows are reused only when the first row is still under the grid.
		if (listRowScripts != null && listRowScripts.Length > 0 && listRowScripts[0] != null && listRowScripts[0].ParentObject().transform.parent == grid.transform)
		{
			isNew = false;
			// The change in row count, e.g. 12 rows after 10 gives 2.
			differ = numRow - prevNumRow;
		}
		else
		{
			isNew = true;
		}

		if (isNew)
		{
			listRowScripts = new DragRowExtend[numRow];
			cacheRows.Clear();
			for (int i = 0; i < numRow; i++)
			{
				AddRow(i);
				initRow(listRowScripts[i], rowDatas[i]);
				if (i < cachedRowNum)
				{
					GameObject child = NewChild(row);
					listRowScripts[i].AddChild(child);
					listRowScripts[i].UpdateRowData(i, parent);
					cacheRows.Add(new RowChildData(i, child));
					boundBottom = i;
				}
				if (i == numRow - 1 && draggableCamera != null)
				{
					// widgetsToCalculate[1] is the last row, so the camera's drag bounds reach the
					// end of the list.
					draggableCamera.widgetsToCalculate[1] = row.transform.Find("VisibleCheck").GetComponent<UIWidget>();
				}
			}
		}
		else
		{
			if (differ > 0)
			{
				Array.Resize(ref listRowScripts, numRow);
				for (int i = prevNumRow; i < numRow; i++)
				{
					AddRow(i);
				}
			}

			for (int i = 0; i < rowDatas.Count; i++)
			{
				initRow(listRowScripts[i], rowDatas[i]);
				if (i < cachedRowNum)
				{
					boundBottom = i;
					if (i >= cacheRows.Count)
					{
						GameObject child = NewChild(listRowScripts[i].ParentObject());
						listRowScripts[i].AddChild(child);
						cacheRows.Add(new RowChildData(i, child));
					}
					else
					{
						cacheRows[i].UpdateRowIndex(i);
						listRowScripts[i].AddChild(cacheRows[i].childPrefab);
					}
					listRowScripts[i].UpdateRowData(i, parent);
				}
				else
				{
					// Rows past cachedRowNum lose their view; MoveRow gives them one when they
					// come into sight.
					listRowScripts[i].RemoveChild();
				}
			}

			if (differ < 0)
			{
				for (int i = 1; i <= -differ; i++)
				{
					int last = listRowScripts.Length - i;
					// Views are destroyed only while there are more views than rows. With 10
					// views, shrinking from 10 to 6 rows destroys 4; shrinking from 20 to 15
					// destroys none.
					if (cacheRows.Count > numRow)
					{
						GameObject.Destroy(cacheRows[cacheRows.Count - 1].childPrefab);
						cacheRows.RemoveAt(cacheRows.Count - 1);
					}
					listRowScripts[last].RemoveChild();
					// The script sits on the row's "VisibleCheck" child, so its parent is the row
					// object AddRow made.
					GameObject.Destroy(listRowScripts[last].transform.parent.gameObject);
					listRowScripts[last] = null;
				}
				Array.Resize(ref listRowScripts, numRow);
			}

			if (numRow > 0 && draggableCamera != null)
			{
				draggableCamera.widgetsToCalculate[1] = listRowScripts[numRow - 1].GetComponent<UIWidget>();
			}
		}

		// The window of rows with views starts again at the top.
		boundTop = 0;
		prevNumRow = rowDatas.Count;
		if (grid != null)
		{
			grid.Reset();
		}
		isIniting = false;
	}

	protected void AddRow(int index)
	{
		row = NGUITools.AddChild(grid.gameObject, parentRowPrefab);
		rowScript = row.transform.Find("VisibleCheck").GetComponent<DragRowExtend>();
		listRowScripts[index] = rowScript;
		row.name = Utils.GetSortCharacters3(index);
		row.transform.localScale = Vector3.one;
		row.transform.parent = grid.transform;
	}

	protected GameObject NewChild(GameObject rowObject)
	{
		GameObject child = NGUITools.AddChild(rowObject, rowPrefab);
		child.name = "child";
		UIDragCamera dragCamera = child.GetComponent<UIDragCamera>();
		if (dragCamera != null)
		{
			dragCamera.draggableCamera = draggableCamera;
		}
		return child;
	}

	// A row came into sight without a view: it takes the view of the row farthest from it.
	public void MoveRow(int rowIndex, DragRowExtend dragRow)
	{
		// Skipped while the rows are being built, or when the row already shows a view.
		if (isIniting || dragRow.HasChild() || cacheRows.Count == 0 || listRowScripts == null)
		{
			return;
		}

		// E.g. with views on rows 0-9, row 10 coming into sight takes the view of row 0.
		RowChildData farthest = cacheRows[0];
		for (int i = 1; i < cacheRows.Count; i++)
		{
			if (Mathf.Abs(cacheRows[i].rowIndex - rowIndex) > Mathf.Abs(farthest.rowIndex - rowIndex))
			{
				farthest = cacheRows[i];
			}
		}

		// The old row is cleared only if it still holds that view.
		if (farthest.rowIndex >= 0 && farthest.rowIndex < listRowScripts.Length && listRowScripts[farthest.rowIndex] != null
			&& listRowScripts[farthest.rowIndex].child == farthest.childPrefab)
		{
			listRowScripts[farthest.rowIndex].RemoveChild();
		}

		farthest.UpdateRowIndex(rowIndex);
		dragRow.AddChild(farthest.childPrefab);
		dragRow.movedRow = rowIndex;
		dragRow.UpdateRowData(rowIndex, parent);

		// boundTop and boundBottom become the lowest and highest rows that hold a view.
		boundTop = rowIndex;
		boundBottom = rowIndex;
		for (int i = 0; i < cacheRows.Count; i++)
		{
			boundTop = Mathf.Min(boundTop, cacheRows[i].rowIndex);
			boundBottom = Mathf.Max(boundBottom, cacheRows[i].rowIndex);
		}
	}
}
