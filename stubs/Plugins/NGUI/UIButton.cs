// Replacement for NGUI's UIButton: a button that can be disabled; a disabled button takes no clicks and shows disabledColor.
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	public float duration = 0.2f;

	bool mEnabled = true;
	bool mHasDefault = false;
	Color mDefaultColor;

	public bool isEnabled
	{
		get { return enabled && mEnabled; }
		set
		{
			if (mEnabled == value) return;
			mEnabled = value;
			UIWidget w = Target();
			if (w == null) return;
			if (!mHasDefault)
			{
				mHasDefault = true;
				mDefaultColor = w.color;
			}
			w.color = value ? mDefaultColor : disabledColor;
		}
	}

	UIWidget Target()
	{
		GameObject go = tweenTarget != null ? tweenTarget : gameObject;
		return go.GetComponent<UIWidget>();
	}
}
