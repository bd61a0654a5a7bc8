// The loading circle of the loading screen: its fill and percent follow the loading progress.
using UnityEngine;

public class LoadingBomb : MonoBehaviour
{
	public UISprite foreground;
	public UILabel percentLabel;

	public float percentage;

	public void Init()
	{
		if (foreground == null)
		{
			foreground = GetComponentInChildren<UISprite>();
		}
		if (percentLabel == null)
		{
			percentLabel = GetComponentInChildren<UILabel>();
		}
		SetPercentage(0f);
	}

	public void SetPercentage(float value)
	{
		percentage = Mathf.Clamp01(value);
		if (foreground != null)
		{
			foreground.fillAmount = percentage;
		}
		if (percentLabel != null)
		{
			percentLabel.text = (int)(percentage * 100) + "%";
		}
	}
}
