// Replacement for NGUI's UISprite: a widget that shows one sprite of an atlas by name, with fill amount.
using UnityEngine;

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName = "";
	public float fillAmount = 1f;
}
