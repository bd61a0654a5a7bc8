/*
 * Holds four diagonal arrow sprites; Reset reactivates any that are inactive, so all four show
 * again.
 */
using UnityEngine;

public class DirectionArrows : MyMonoBehaviour
{
	public tk2dSprite spriteNE;
	public tk2dSprite spriteNW;
	public tk2dSprite spriteSE;
	public tk2dSprite spriteSW;
	
	public void Reset()
	{
		// Checking activeSelf first skips SetActive on objects already active.
		if(!spriteNE.gameObject.activeSelf)
		  spriteNE.gameObject.SetActive(true);
		 
		if(!spriteNW.gameObject.activeSelf)
		  spriteNW.gameObject.SetActive(true);
		 
		if(!spriteSE.gameObject.activeSelf)
		  spriteSE.gameObject.SetActive(true);
		  
		if(!spriteSW.gameObject.activeSelf)
		  spriteSW.gameObject.SetActive(true);
	}
}
