// Replacement for NGUI's UIDragScrollView: passes presses and drags on its object to a UIScrollView.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	void OnPress(bool pressed)
	{
		if (enabled && scrollView != null && gameObject.activeInHierarchy) scrollView.Press(pressed);
	}

	void OnDrag(Vector2 delta)
	{
		if (enabled && scrollView != null && gameObject.activeInHierarchy) scrollView.Drag(delta);
	}
}
