/*
 * Lets the player open and close the clan chat side panel by tapping or dragging, moving the
 * parent transform between a closed x (its start position) and an open x further left. OnDrag
 * moves the panel with the finger within those limits. On release, OnPress either toggles the
 * panel with a LeanTween move or, after a drag, decides by distance whether to finish the move or
 * snap back. isOpening records the state last chosen.
 */
using UnityEngine;

public class UIDraggableChatPanel : MonoBehaviour 
{
	public static UIDraggableChatPanel Instance { get; private set; }
	
	private Vector3 minimumDragPosition;
	private Vector3 maximumDragPosition;
	private Vector3 pos, leftEdge;
	private bool isDragged;
	private bool isOpening;
	private Transform panelTransform;
	private Transform thisTransform;
	private UIPanel panel;
	private float timeToOpen = 0.2f;
	
	public UIRoot uiRoot;
	public bool isAnimating;
	void Awake()
	{
		thisTransform = transform;
		Instance = this;
		panelTransform = transform.parent.transform;
		maximumDragPosition = panelTransform.localPosition;
		// The open position lies 408 units left of the closed one; for example, a closed x of 600
		// gives an open x of 192.
		minimumDragPosition = maximumDragPosition + Vector3.right * -408f;
		panel = GameObject.Find("PanelChat/LeftCenter/Container/Panel").GetComponent<UIPanel>();
		leftEdge = panelTransform.TransformPoint(minimumDragPosition - panelTransform.localPosition * 2);
	}
	
	void OnDrag(Vector2 delta)
	{
		if(!enabled || UIClanChat.Instance != null && UIClanChat.Instance.isMovingToRequest) return;
		if(UIClanChat.Instance.IsShowingTipBox()) 
		{
			UIClanChat.Instance.HideTipbox();
		}
	
		Global.shouldUpdateTouch = false;
		// The first drag event of a gesture only marks it as a drag, and its delta is not applied.
		if(!isDragged)
		{
			isDragged = true;
		}
		else if(delta.x < 0 || delta.x > 0 && UICamera.lastTouchPosition.x > UICamera.currentCamera.WorldToScreenPoint(thisTransform.position).x - 40)
		{
			// Leftward moves are always applied, but rightward ones only while the touch is right
			// of a point 40 pixels left of this object on screen. The delta is scaled to UI units,
			// added to the current x and clamped, with y and z forced to 0.
			pos = delta;
			pos.Set(pos.x * uiRoot.pixelSizeAdjustment, 0f, 0f);
			pos += panelTransform.localPosition;
			pos.Set(Mathf.Clamp(pos.x, minimumDragPosition.x, maximumDragPosition.x) ,0f, 0f);
			if(pos == minimumDragPosition) 
				UIClanChat.Instance.isOpen = true;
			panelTransform.localPosition = pos;
		}
	}
	
	void HideContent()
	{
		UIClanChat.Instance.isOpen = false;
		isAnimating = false;
		UIClanChat.Instance.EventCloseClanChat();
	}
	
	void ShowContent()
	{
		isAnimating = false;
		UIClanChat.Instance.EventOpenClanChat();
	}
	
	void OnOpenUpdate(float val, object obj)
	{
		UIClanChat.Instance.EventOnUpdateOpenClanChat();
	}
	
	public void CloseChatPanel()
	{
		if(isOpening)
		{
			isOpening = false;
			LeanTween.moveLocal(panelTransform.gameObject, maximumDragPosition, timeToOpen).setOnUpdate(OnOpenUpdate).setOnComplete(HideContent);
			UIClanChat.Instance.HideTipbox();
		}
	}
	
	void OnPress(bool isPressed)
	{
		// Presses are ignored while a tween started here runs, because isAnimating is cleared only
		// in HideContent or ShowContent.
		if(!enabled || isAnimating || UIClanChat.Instance != null && UIClanChat.Instance.isMovingToRequest) return;
		if(!isPressed)
		{
			if(!isDragged)
			{
				// A tap with no drag toggles the panel: an open one slides back to closed and a
				// closed one slides open.
				if(isOpening)
				{
					isOpening = false;
					isAnimating = true;
					LeanTween.moveLocal(panelTransform.gameObject, maximumDragPosition, timeToOpen).setOnUpdate(OnOpenUpdate).setOnComplete(HideContent);
				}
				else
				{
					isOpening = true;
					UIClanChat.Instance.isOpen = true;
					if(UIClanChat.Instance.currentChat == UIClanChat.Type.TRIBE_CHAT)
						UIClanChat.Instance.ClearNotification();
					isAnimating = true;
					LeanTween.moveLocal(panelTransform.gameObject, minimumDragPosition, timeToOpen).setOnUpdate(OnOpenUpdate).setOnComplete(ShowContent);
				}
			}
			else
			{
				if(isOpening)
				{
					// With a max x of 600 and a min x of 192, the threshold is 200. Released at x
					// 400 the panel closes (208 > 200); released at x 350 it snaps back open.
					if(pos.x - minimumDragPosition.x > maximumDragPosition.x / 3)
					{
						isOpening = false;
						isAnimating = true;
						LeanTween.moveLocal(panelTransform.gameObject, maximumDragPosition, timeToOpen).setOnComplete(HideContent);
					}
					else
					{
						LeanTween.moveLocal(panelTransform.gameObject, minimumDragPosition, timeToOpen / 2);
					}
				}
				else
				{
					if(maximumDragPosition.x - pos.x > maximumDragPosition.x / 3)
					{
						isOpening = true;
						UIClanChat.Instance.isOpen = true;
						UIClanChat.Instance.ClearNotification();
						isAnimating = true;
						LeanTween.moveLocal(panelTransform.gameObject, minimumDragPosition, timeToOpen).setOnComplete(ShowContent);
					}
					else
					{
						LeanTween.moveLocal(panelTransform.gameObject, maximumDragPosition, timeToOpen / 2);
					}
				}
				isDragged = false;
			}
		}
	}
}
