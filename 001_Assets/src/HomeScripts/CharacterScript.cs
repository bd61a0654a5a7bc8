/*
 * Shows the assigned sprite by enabling it when SetActive is called.
 */
using UnityEngine;

public class CharacterScript : MonoBehaviour {

	public UISprite sprite;
	
	/// <summary>
	/// Only enables the sprite; it does not change this GameObject's own active state.
	/// </summary>
	public void SetActive()
	{
		sprite.enabled = true;
	}

}
