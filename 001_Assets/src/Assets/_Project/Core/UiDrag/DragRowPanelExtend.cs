/*
 * Base row behaviour for a list scrolled by DraggablePanelExtend; the row sits under a parent
 * whose name is its integer index. When the row becomes visible it reports that index and itself
 * to MoveRow. AddChild moves a content object under the same parent and keeps its
 * RowChildDataPanel, and Reindex renames the parent and passes the new index on to that panel. The
 * IsThisRow, GetClanChatData and UpdateRowData virtuals return false, return null or do nothing
 * here, and subclasses can override them.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class DragRowPanelExtend : MonoBehaviour {

	public UISprite visibleCheckSprite;
	public DraggablePanelExtend draggablePanelExtend;
	public GameObject child;
	public int movedRow = -1;

	public bool shouldReposition;
	public JSONObject rowData;

	public RowChildDataPanel cacheRow;

	public bool isVisible;

	public virtual void Init(DraggablePanelExtend draggablePanelExtend, JSONObject rowData)
	{
		this.draggablePanelExtend = draggablePanelExtend;
	}

	public GameObject ParentObject()
	{
		return transform.parent.gameObject;
	}

	public virtual void OnBecameVisible()
	{
		// Visibility events during popup animation or closing are ignored, which leaves isVisible
		// unchanged and MoveRow uncalled.
		if(!Global.isAnimatingPopup && !Global.isClosingPopup)
		{
			isVisible = true;
			// int.Parse throws if the parent's name is not an integer string.
			draggablePanelExtend.MoveRow (int.Parse (transform.parent.name), this);
		}
	}

	public virtual void OnBecameInvisible()
	{
		if(!Global.isAnimatingPopup && !Global.isClosingPopup)
			isVisible = false;
	}

	public bool HasChild()
	{
		return this.child != null;
	}

	public virtual bool IsThisRow(JSONObject rowData)
	{
		return false;
	}

	public virtual bool IsThisRow(int mesType, string userId)
	{
		return false;
	}

	public virtual bool IsThisRow(string userId)
	{
		return false;
	}

	public virtual UIClanChatData GetClanChatData ()
	{
		return null;
	}

	public void AddChild(GameObject child, RowChildDataPanel cacheRow, bool shouldFadeIn = false)
	{
		this.child = child;
		this.child.transform.parent = transform.parent;
		this.child.transform.localPosition = Vector3.zero;
		this.cacheRow = cacheRow;

		if(shouldFadeIn && UIClanChat.Instance.isOpen)
			FadeInChild();
	}

	public void FadeInChild()
	{
		if(cacheRow != null)
		{
			if(!cacheRow.playTween.enabled)
				cacheRow.playTween.enabled = true;
			
			cacheRow.playTween.resetOnPlay = true;
			cacheRow.playTween.Play(true);
		}
	}

	public virtual void RemoveChild()
	{
		child = null;
		movedRow = -1;
		cacheRow = null;
	}

	public void Reindex(int index)
	{
		transform.parent.name =  Utils.GetSortCharacters3(index);
		movedRow = -1;

		if(HasChild())
		{
			cacheRow.UpdateRowIndex(index);
		}
	}

	public void Disable()
	{
		if(HasChild())
		{
			Utils.DisableBoxCollider(child);
		}
	}

	public void Destroy()
	{
		// Destroying the parent also removes the child, because AddChild placed it under that same
		// parent.
		DestroyImmediate(transform.parent.gameObject);
	}

	public virtual void UpdateRowData(int rowIndex, GameObject parent, bool atRealTime = true)
	{

	}

	public virtual void UpdateRowDataNotDisplaying(int rowIndex, GameObject parent, bool atRealTime = true)
	{

	}

	public virtual void UpdateRowData(JSONObject rowData)
	{
		
	}

}
