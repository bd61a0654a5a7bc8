// Replacement for NGUI's TweenColor: changes the colour of the widget on its object.
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	UIWidget mWidget;
	bool mCached = false;

	public Color color
	{
		get
		{
			if (!mCached) { mCached = true; mWidget = GetComponent<UIWidget>(); }
			return mWidget != null ? mWidget.color : Color.black;
		}
		set
		{
			if (!mCached) { mCached = true; mWidget = GetComponent<UIWidget>(); }
			if (mWidget != null) mWidget.color = value;
		}
	}

	public Color value
	{
		get { return color; }
		set { color = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		color = Color.Lerp(from, to, factor);
	}

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = UITweener.Begin<TweenColor>(go, duration);
		comp.from = comp.color;
		comp.to = color;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
