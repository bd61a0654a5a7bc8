// Replacement for GoKit's transform tween extension: moves a transform's position to a point over a time, advanced each frame.
using UnityEngine;

public static class GoKitTweenExtensions
{
	public static void positionTo(this Transform self, float duration, Vector3 endValue)
	{
		LeanTween.move(self.gameObject, endValue, duration);
	}
}
