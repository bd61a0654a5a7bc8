/*
 * Grays out or restores a GameObject by forwarding each call to the NGUI and 2D-sprite handlers in
 * turn.
 */
using UnityEngine;

public class GrayScale : MonoBehaviour {

    static Component[] components;

    public static void SetGrayScale(GameObject obj, bool includeChildren = true)
    {
        GrayScaleNGUI.SetGrayScale(obj, includeChildren);
		GrayScale2dSprite.SetGrayScale (obj, includeChildren);
    }

	public static void SetNormal(GameObject obj, bool includeChildren = true) {
		GrayScaleNGUI.SetNormal (obj, includeChildren);
		GrayScale2dSprite.SetNormal(obj, includeChildren);
	}

	public static void Destroy() {
		GrayScaleNGUI.Destroy ();
		GrayScale2dSprite.Destroy ();
	}

	/// <summary>
	/// Only the NGUI side has a DestroyAll; the sprite cache is left as it is.
	/// </summary>
	public static void DestroyAll() {
		GrayScaleNGUI.DestroyAll ();
	}
}
