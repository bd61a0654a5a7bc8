// The loading screen's panel: lays its anchored widgets out for the screen size.
using UnityEngine;

public class LoadingScript : MonoBehaviour
{
	public void Init()
	{
		foreach (UIAnchor anchor in GetComponentsInChildren<UIAnchor>(true))
		{
			anchor.Init();
		}
	}
}
