// A chat list scrolled by a UIScrollView: one row per message, newest on top, shown through a few recycled row views that fade in.
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

public class DraggablePanelExtend : MonoBehaviour
{
	public UIScrollView draggablePanel;
	public UITable table;
	public GameObject rowPrefab;
	public GameObject parentRowPrefab;
	public int cachedRowNum = 10;
	public int maxRowNum = 100;

	public List<DragRowPanelExtend> listRows = new List<DragRowPanelExtend>();
	public List<RowChildDataPanel> cacheRows = new List<RowChildDataPanel>();
	public GameObject parent;
	public bool isIniting;

	// The rows of a list of messages (JSON objects), oldest first as the server sends them.
	public void Init(int numRow, JSONArray rowDatas, GameObject parent)
	{
		isIniting = true;
		this.parent = parent;
		ClearAll();
		for (int i = numRow - 1; i >= 0; i--)
		{
			AddRow(listRows.Count, rowDatas[i].Obj, false, false);
		}
		table.Reposition();
		isIniting = false;
	}

	// A new message goes on top.
	public void AddNewRow(bool atRealTime, JSONObject rowData)
	{
		AddRow(0, rowData, atRealTime, atRealTime);
		table.Reposition();
	}

	private void AddRow(int index, JSONObject rowData, bool atRealTime, bool shouldFadeIn)
	{
		GameObject row = NGUITools.AddChild(table.gameObject, parentRowPrefab);
		row.transform.localScale = Vector3.one;
		DragRowPanelExtend rowScript = row.transform.Find("VisibleCheck").GetComponent<DragRowPanelExtend>();
		listRows.Insert(index, rowScript);
		Reindex(index);
		rowScript.Init(this, rowData);

		if (index < cachedRowNum)
		{
			RowChildDataPanel cache;
			if (cacheRows.Count < cachedRowNum)
			{
				GameObject child = NGUITools.AddChild(row, rowPrefab);
				child.name = "child";
				cache = new RowChildDataPanel(index, child);
				cacheRows.Add(cache);
			}
			else
			{
				cache = TakeFarthestCache(index);
			}
			cache.UpdateRowIndex(index);
			rowScript.AddChild(cache.childPrefab, cache, shouldFadeIn);
			rowScript.UpdateRowData(index, parent, atRealTime);
		}
		else
		{
			rowScript.UpdateRowDataNotDisplaying(index, parent, atRealTime);
		}
	}

	// The row view of the row farthest from index, taken away from that row.
	private RowChildDataPanel TakeFarthestCache(int index)
	{
		RowChildDataPanel farthest = cacheRows[0];
		for (int i = 1; i < cacheRows.Count; i++)
		{
			if (Mathf.Abs(cacheRows[i].rowIndex - index) > Mathf.Abs(farthest.rowIndex - index))
			{
				farthest = cacheRows[i];
			}
		}
		for (int i = 0; i < listRows.Count; i++)
		{
			if (listRows[i].cacheRow == farthest)
			{
				listRows[i].RemoveChild();
				break;
			}
		}
		return farthest;
	}

	private void Reindex(int from)
	{
		for (int i = from; i < listRows.Count; i++)
		{
			listRows[i].Reindex(i);
		}
	}

	// A row came into sight without a view: it takes the view of the row farthest from it.
	public void MoveRow(int rowIndex, DragRowPanelExtend dragRow)
	{
		if (isIniting || dragRow.HasChild() || cacheRows.Count == 0)
		{
			return;
		}
		RowChildDataPanel cache = TakeFarthestCache(rowIndex);
		cache.UpdateRowIndex(rowIndex);
		dragRow.AddChild(cache.childPrefab, cache);
		dragRow.movedRow = rowIndex;
		dragRow.UpdateRowData(rowIndex, parent, false);
	}

	public DragRowPanelExtend FindRow(JSONObject rowData)
	{
		for (int i = 0; i < listRows.Count; i++)
		{
			if (listRows[i].IsThisRow(rowData))
			{
				return listRows[i];
			}
		}
		return null;
	}

	public DragRowPanelExtend FindRow(int mesType, string userId)
	{
		for (int i = 0; i < listRows.Count; i++)
		{
			if (listRows[i].IsThisRow(mesType, userId))
			{
				return listRows[i];
			}
		}
		return null;
	}

	// The rows on show (holding a row view) of one kind of message.
	public List<DragRowPanelExtend> FindInCacheRows(ClanMessage.Type type)
	{
		List<DragRowPanelExtend> result = new List<DragRowPanelExtend>();
		for (int i = 0; i < listRows.Count; i++)
		{
			if (listRows[i].HasChild() && listRows[i].rowData != null && listRows[i].rowData.GetInt("type") == (int)type)
			{
				result.Add(listRows[i]);
			}
		}
		return result;
	}

	public void RemoveRow(DragRowPanelExtend row, System.Action onRemoved = null)
	{
		int index = listRows.IndexOf(row);
		if (index < 0)
		{
			return;
		}
		RowChildDataPanel cache = row.cacheRow;
		row.RemoveChild();
		listRows.RemoveAt(index);
		if (cache != null)
		{
			// The view goes to the first row below that has none.
			cache.childPrefab.transform.parent = transform;
			for (int i = index; i < listRows.Count; i++)
			{
				if (!listRows[i].HasChild())
				{
					cache.UpdateRowIndex(i);
					listRows[i].AddChild(cache.childPrefab, cache);
					listRows[i].UpdateRowData(i, parent, false);
					cache = null;
					break;
				}
			}
			if (cache != null)
			{
				cacheRows.Remove(cache);
				Destroy(cache.childPrefab);
			}
		}
		row.Destroy();
		Reindex(index);
		table.Reposition();
		if (onRemoved != null)
		{
			onRemoved();
		}
	}

	// Keeps only the newest maxRowNum messages.
	public void RemoveCutOffMessages()
	{
		while (listRows.Count > maxRowNum)
		{
			RemoveRow(listRows[listRows.Count - 1]);
		}
	}

	public void ClearAll()
	{
		for (int i = 0; i < listRows.Count; i++)
		{
			listRows[i].RemoveChild();
			listRows[i].Destroy();
		}
		listRows.Clear();
		for (int i = 0; i < cacheRows.Count; i++)
		{
			Destroy(cacheRows[i].childPrefab);
		}
		cacheRows.Clear();
	}

	// Shows this list (its chat tab is chosen).
	public void Enable()
	{
		NGUITools.SetActive(draggablePanel.gameObject, true);
	}

	// Hides this list (the other chat tab is chosen).
	public void Disable()
	{
		NGUITools.SetActive(draggablePanel.gameObject, false);
	}

	public bool IsActive()
	{
		return draggablePanel.panel.enabled;
	}

	// Draws the list while the chat panel is slid open (the list of the chosen tab shows).
	public void EnablePanel()
	{
		NGUITools.SetActive(draggablePanel.gameObject, true);
		draggablePanel.panel.enabled = true;
	}

	public void DisablePanel()
	{
		draggablePanel.panel.enabled = false;
	}
}
