/*
 * Keeps a scrolling list of clan rows in step with a list of Clan records for a draggable camera.
 * On the first call it builds one row per clan under the grid. After that it diffs the requested
 * count against the count saved from the previous call, appends or destroys rows at the end, and
 * re-binds every row to its clan. Content children are created only for leading rows below
 * cachedRowNum and tracked in cacheRows so later calls reuse them, and grid.Reset runs last so the
 * layout picks up the changed rows.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System.Collections.Generic;
using System;

public class DraggableCameraTopClanExtend : DraggableCameraExtend
{
    public override void Init (int numRow, List<Clan> rowDatas, GameObject parent)
    {
        this.parent = parent;

        bool addRow = false;
        bool removeRow = false;
        draggableCamera.isNewDrag = true;

        int differ = 0;
        currentNumRow = numRow;

        // Existing rows switch to the incremental path; differ is positive when clans were added
        // and negative when some were dropped.
        if (listRowScripts != null && listRowScripts.Length > 0)
        {
            isNew = false;
            differ = numRow - prevNumRow;

            if (differ > 0)//AddNew
            {
                addRow = true;
            }

            if (differ < 0) //Remove
            {
                removeRow = true;
            }
        }
        else
        {
            isNew = true;
        }

        if (isNew)
        {
            listRowScripts = new DragRowExtend[numRow];
            cacheRows.Clear();

            for (int i = 0, total = listRowScripts.Length; i < total; i ++)
            {
                row = NGUITools.AddChild(grid.gameObject, parentRowPrefab);
                // Each row prefab carries its DragRowExtend script on a child named VisibleCheck,
                // and that script is what listRowScripts stores.
                rowScript = row.transform.Find("VisibleCheck").GetComponent<DragRowExtend>();
                listRowScripts[i] = rowScript;
                rowScript.Init(this, rowDatas[i]);
                row.name = Utils.GetSortCharacters3(i);
                row.transform.localScale = Vector3.one;
                row.transform.parent = grid.transform;

                if (i < cachedRowNum)
                {
                    GameObject child = NGUITools.AddChild(row, rowPrefab);
                    child.name = "child";
                    child.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;
                    rowScript.AddChild(child);
                    rowScript.UpdateRowData(i, parent);

                    cacheRows.Add(new RowChildData(i, child));
                    boundBottom = i;
                }

                // The last row's VisibleCheck widget is stored as entry 1 of the camera's
                // widgetsToCalculate, tying that entry to the end of the list.
                if (i == total - 1)
                {
                    draggableCamera.widgetsToCalculate[1] = row.transform.Find("VisibleCheck").GetComponent<UIWidget>();
                }
            }

        }
        else
        {
            if (addRow)
            {
                Array.Resize(ref listRowScripts, numRow);
                // New rows go at indices prevNumRow onward; going from 3 rows to 5, differ is 2
                // and rows 3 and 4 are created without content children, which the loop below
                // supplies when they fall under cachedRowNum.
                for (int i = 0; i < differ; i ++)
                {
                    row = NGUITools.AddChild(grid.gameObject, parentRowPrefab);
                    rowScript = row.transform.Find("VisibleCheck").GetComponent<DragRowExtend>();
                    listRowScripts[prevNumRow + i] = rowScript;
                    rowScript.Init(this, rowDatas[prevNumRow + i]);
                    row.name = Utils.GetSortCharacters3(prevNumRow + i);
                    row.transform.localScale = Vector3.one;
                    row.transform.parent = grid.transform;
                }
            }

            for (int i = 0; i < rowDatas.Count; i ++)
            {
                listRowScripts[i].Init(this, rowDatas[i]);

                // Leading rows under cachedRowNum keep content and move boundBottom to their
                // index; every other row has its child removed.
                if (i < cachedRowNum)
                {
                    boundBottom = i;
                    if (i > (cacheRows.Count - 1))
                    {
                        if (i < cachedRowNum)
                        {
                            GameObject child = NGUITools.AddChild(row, rowPrefab);
                            child.name = "child";
                            child.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;
                            listRowScripts[i].AddChild(child);
                            listRowScripts[i].UpdateRowData(i, parent);

                            cacheRows.Add(new RowChildData(i, child));
                        }
                    }
                    else
                    {
                        cacheRows[i].UpdateRowIndex(i);
                        listRowScripts[i].AddChild(cacheRows[i].childPrefab);
                        listRowScripts[i].UpdateRowData(i, parent);
                    }

                }
                else
                {
                    listRowScripts[i].RemoveChild();
                }

            }

            if (removeRow)
            {
                for (int i = 1; i <= -differ; i ++)
                {
                    // cacheRows is trimmed only while it is longer than numRow, and the row's
                    // parent object, not just the VisibleCheck child, is destroyed.
                    if (cacheRows.Count > numRow)
                        cacheRows.RemoveAt(cacheRows.Count - 1);
                    listRowScripts[listRowScripts.Length - i].RemoveChild();
                    GameObject.Destroy(listRowScripts[listRowScripts.Length - i].transform.parent.gameObject);
                    listRowScripts[listRowScripts.Length - i] = null;
                }
                Array.Resize(ref listRowScripts, numRow);
            }

            if (numRow > 0)
            {
                // After resizing, the new last row supplies the bounds widget; an empty list
                // leaves the previous entry in place.
                draggableCamera.widgetsToCalculate[1] = listRowScripts[numRow - 1].GetComponent<UIWidget>();
            }
        }

        // boundTop resets to the first row and prevNumRow records this count for the next diff.
        boundTop = 0;
        prevNumRow = rowDatas.Count;
        grid.Reset();
    }
}
