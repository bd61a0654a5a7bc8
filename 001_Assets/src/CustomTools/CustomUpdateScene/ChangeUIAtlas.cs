/*
 * When startNow is ticked, the next LateUpdate moves every active UISprite under this object onto
 * uhdAtlas, and startNow then clears itself.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ChangeUIAtlas : MonoBehaviour 
{
	public UIAtlas uhdAtlas;

	public bool startNow = false;

	void LateUpdate ()
	{
		if(startNow)
		{
			ChageAtlas();
			startNow = false;
		}
	}

	void ChageAtlas()
	{
		UISprite[] sprites = gameObject.GetComponentsInChildren<UISprite>();

		foreach(UISprite sprite in sprites)
		{
			sprite.atlas = uhdAtlas;
		}
	}
}
