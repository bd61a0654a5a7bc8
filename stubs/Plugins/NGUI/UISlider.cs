// Replacement for NGUI's UISlider: keeps a value from 0 to 1 and reports changes.
using System.Collections.Generic;
using UnityEngine;

public class UISlider : MonoBehaviour
{
	public UIWidget foregroundWidget;
	public UIWidget backgroundWidget;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	// The slider whose onChange is running.
	public static UISlider current;

	float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mValue == v) return;
			mValue = v;
			UISlider before = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = before;
		}
	}

	// NGUI's older name of value.
	public float sliderValue
	{
		get { return value; }
		set { this.value = value; }
	}

	public float alpha
	{
		get
		{
			if (foregroundWidget != null) return foregroundWidget.alpha;
			if (backgroundWidget != null) return backgroundWidget.alpha;
			return 1f;
		}
		set
		{
			if (foregroundWidget != null) foregroundWidget.alpha = value;
			if (backgroundWidget != null) backgroundWidget.alpha = value;
		}
	}
}
