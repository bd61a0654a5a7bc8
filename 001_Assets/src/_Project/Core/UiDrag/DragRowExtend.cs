/*
 * Row behaviour for a list driven by DraggableCameraExtend. When the row becomes visible, it
 * parses its parent's name as an integer index and passes that index and itself to MoveRow.
 * AddChild places a content object under the same parent at local origin, and RemoveChild drops
 * that reference and resets movedRow to -1.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class DragRowExtend : MonoBehaviour {

	public DraggableCameraExtend draggableCameraExtend;
	public GameObject child;
	public int movedRow = -1;

	public virtual void Init(DraggableCameraExtend draggableCameraExtend, JSONObject rowData)
	{
		this.draggableCameraExtend = draggableCameraExtend;
	}

	public virtual void Init (DraggableCameraExtend draggableCameraExtend, Clan rowData)
	{
		this.draggableCameraExtend = draggableCameraExtend;
	}

	public GameObject ParentObject()
	{
		return transform.parent.gameObject;
	}

	void OnBecameVisible()
	{
		draggableCameraExtend.MoveRow (int.Parse (transform.parent.name), this);
	}

	public void AddChild(GameObject child)
	{
		this.child = child;
		this.child.transform.parent = transform.parent;
		this.child.transform.localPosition = Vector3.zero;
	}

	public bool HasChild()
	{
		return this.child != null;
	}

	public void RemoveChild()
	{
		child = null;
		movedRow = -1;
	}

	public virtual void UpdateRowData(int rowIndex, GameObject parent)
	{

	}

}
