/*
 * Clears Global.shouldUpdateTouch while this object is pressed or dragged and sets it again on
 * release; press events also hide the chat tipbox.
 */
using UnityEngine;

public class DisableUpdateTouchNGUI : MonoBehaviour {

	private void OnDrag(Vector2 delta)
	{
		if (!enabled)
		{
			return;
		}
		Global.shouldUpdateTouch = false;
	}

	void OnPress(bool isPressed)
	{
		if (!enabled)
		{
			return;
		}
		UIClanChat.Instance.HideTipbox();
		Global.shouldUpdateTouch = isPressed ? false : true;
	}
}
