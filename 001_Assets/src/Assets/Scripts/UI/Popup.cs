// The base of every popup: its open and close animations and callbacks, its place in UIPopup's open and queued lists, and the dim.
using UnityEngine;

public class Popup : MonoBehaviour
{
	public Transform thisTransform;
	public UIPanel thisPanel;
	public UITexture topMiddle;

	protected float openDuration = 0.2f;
	protected float closeDuration = 0.15f;
	private static Vector3 closedScale = new Vector3(0.5f, 0.5f, 1f);

	// UIPopup replays a queued popup through Init: it opens now.
	public virtual void Init()
	{
		thisTransform = transform;
		if (UIPopup.listQueuePopup.Contains(this))
		{
			Open();
		}
	}

	public virtual void Init(object[] data)
	{
		Init();
	}

	public virtual bool ShouldShowDim()
	{
		return true;
	}

	public virtual void Open()
	{
		if (thisTransform == null)
		{
			thisTransform = transform;
		}

		// Another popup is still playing its opening animation: this one opens (through Init) when that one has finished.
		if (UIPopup.isOpeningPopup && !UIPopup.listOpeningPopup.Contains(this))
		{
			if (!UIPopup.listQueuePopup.Contains(this))
			{
				UIPopup.listQueuePopup.Add(this);
			}
			return;
		}

		Show();

		UIPopup.isOpeningPopup = true;
		Global.isAnimatingPopup = true;
		LeanTween.cancel(gameObject);
		thisTransform.localScale = closedScale;
		LeanTween.scale(gameObject, Vector3.one, openDuration).setEase(LeanTweenType.easeOutBack).setOnComplete(HandleOpenPopupCallback);
	}

	public virtual void OpenNoAnimation()
	{
		if (thisTransform == null)
		{
			thisTransform = transform;
		}
		Show();
		LeanTween.cancel(gameObject);
		thisTransform.localScale = Vector3.one;
		HandleOpenPopupCallback();
	}

	private void Show()
	{
		UIPopup.listQueuePopup.Remove(this);
		NGUITools.SetActive(gameObject, true);
		if (!UIPopup.listOpeningPopup.Contains(this))
		{
			UIPopup.listOpeningPopup.Add(this);
		}
		HideUnnecessaryObjectsWhenOpenPopup();
		if (ShouldShowDim() && UIPopup.Instance != null)
		{
			UIPopup.Instance.ShowDim();
		}
		Global.openingPopup = true;
	}

	public virtual void HandleOpenPopupCallback()
	{
		Global.isAnimatingPopup = false;
		if (UIPopup.Instance != null)
		{
			UIPopup.Instance.HandleOpenPopupCallback(this);
		}
		else
		{
			thisTransform.localScale = Vector3.one;
			UIPopup.isOpeningPopup = false;
		}
	}

	public virtual void ClosePopup()
	{
		// A popup no longer open leaves its view alone: it is shut already, or another popup now uses it.
		if (!UIPopup.listOpeningPopup.Remove(this) && (!gameObject.activeSelf || UIPopup.listOpeningPopup.Exists(p => p.gameObject == gameObject)))
		{
			return;
		}
		if (UIPopup.listOpeningPopup.Count == 0)
		{
			Global.openingPopup = false;
			if (UIPopup.Instance != null)
			{
				UIPopup.Instance.HideDim();
			}
		}
		CloseWithAnimation();
	}

	public virtual void ClosePopupByBtnBack()
	{
		ClosePopup();
	}

	// The close button of a popup: closes every open popup.
	public void CloseAll()
	{
		UIPopup.Instance.CloseAll();
	}

	// Called by UIPopup.CloseAll, which empties the list of open popups and hides the dim itself; a popup that closes
	// itself this way leaves the list as CloseNoAnimation does.
	public virtual void CloseAll(bool noAnimation = false)
	{
		if (UIPopup.Instance == null || !UIPopup.Instance.isCloseAll)
		{
			UIPopup.listOpeningPopup.Remove(this);
			UIPopup.listQueuePopup.Remove(this);
			if (UIPopup.listOpeningPopup.Count == 0)
			{
				Global.openingPopup = false;
				if (UIPopup.Instance != null)
				{
					UIPopup.Instance.HideDim();
				}
			}
		}
		else
		{
			// every popup closes: the village takes touches again
			Global.openingPopup = false;
		}
		if (noAnimation)
		{
			LeanTween.cancel(gameObject);
			if (thisTransform != null)
			{
				thisTransform.localScale = Vector3.one;
			}
			HandleClosePopupCallback();
		}
		else
		{
			CloseWithAnimation();
		}
	}

	// biHide: the dim goes at once instead of fading; biDim: the dim goes when no other popup stays open; hideRoot: the popup root goes too.
	public virtual void CloseNoAnimation(bool biHide = false, bool biDim = true, bool hideRoot = false)
	{
		UIPopup.listOpeningPopup.Remove(this);
		UIPopup.listQueuePopup.Remove(this);
		if (UIPopup.listOpeningPopup.Count == 0)
		{
			Global.openingPopup = false;
			if (biDim && UIPopup.Instance != null)
			{
				if (biHide)
				{
					UIPopup.Instance.HideDimImmediate();
				}
				else
				{
					UIPopup.Instance.HideDim();
				}
			}
		}
		LeanTween.cancel(gameObject);
		if (thisTransform == null)
		{
			thisTransform = transform;
		}
		thisTransform.localScale = Vector3.one;
		UIPopup.isOpeningPopup = false;
		Global.isAnimatingPopup = false;
		HandleClosePopupCallback();
		if (hideRoot && UIPopup.Instance != null && UIPopup.listOpeningPopup.Count == 0)
		{
			NGUITools.SetActive(UIPopup.Instance.gameObject, false);
		}
	}

	private void CloseWithAnimation()
	{
		if (thisTransform == null)
		{
			thisTransform = transform;
		}
		Global.isClosingPopup = true;
		Global.isAnimatingPopup = true;
		LeanTween.cancel(gameObject);
		LeanTween.scale(gameObject, closedScale, closeDuration).setEase(LeanTweenType.easeInQuint).setOnComplete(HandleClosePopupCallback);
	}

	public virtual void HandleClosePopupCallback()
	{
		Global.isAnimatingPopup = false;
		if (UIPopup.Instance != null)
		{
			UIPopup.Instance.HandleClosePopupCallback(this);
		}
		else
		{
			NGUITools.SetActive(gameObject, false);
			Global.isClosingPopup = false;
		}
		if (thisTransform != null)
		{
			thisTransform.localScale = Vector3.one;
		}
	}

	public virtual void EventConfirm()
	{
		ClosePopup();
	}

	public virtual void OpenShopTreasure()
	{
		UIPopup.Instance.CloseAll();
		UIManager.Instance.OpenShopTreasureNotFromMain();
	}

	public virtual void Destroy()
	{
		if (thisTransform != null)
		{
			Destroy(thisTransform.gameObject);
		}
	}

	// The Settings help page's back button is aimed at the popup itself.
	public void BackToPopupSettings()
	{
		CloseNoAnimation(false, true, false);
		UIPopup.Instance.BackToPopupSettings();
	}

	// What stays on screen over the village while a popup or the shop is open: the building's button bar and the chat panel.
	public static void HideUnnecessaryObjectsWhenOpenPopup()
	{
		if (ObjectManager.Instance != null && ObjectManager.Instance.currentObject != null && UIObjectInfo.Instance != null)
		{
			UIObjectInfo.Instance.HideImmediately(ObjectManager.Instance.currentObject);
		}
		if (UIDraggableChatPanel.Instance != null)
		{
			UIDraggableChatPanel.Instance.CloseChatPanel();
		}
	}
}
