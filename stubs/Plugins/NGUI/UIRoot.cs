// Replacement for NGUI's UIRoot: the top of a UI hierarchy, scaled so that the screen is manualHeight units tall.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 768;

	public float pixelSizeAdjustment
	{
		get { return Screen.height > 0 ? (float)manualHeight / Screen.height : 1f; }
	}
}
