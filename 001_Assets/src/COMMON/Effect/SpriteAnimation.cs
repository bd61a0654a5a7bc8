/*
 * Steps a tk2dSprite through frames named spriteName plus a number, one frame per Update, either
 * once before despawning or in a loop; a Play method must run first to fetch the sprite and set
 * the start frame.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SpriteAnimation: MonoBehaviour
{
		public enum Type
		{
				ONCE,
				LOOP
		}
		
		private int index = 0;
		public int minIndex = 0;
		public int totalSprites = 0;
		public string spriteName;
		private int type = 0; //0: once, 1: loop
		private tk2dSprite sprite;
		
		private bool paused = false;
	
		
		public void PlayOnce ()
		{
				type = 0;
				index = minIndex; 
				sprite = gameObject.GetComponent<tk2dSprite> ();
		}
		
		public void PlayLoop ()
		{
				type = 1;
				index = minIndex; 
				sprite = gameObject.GetComponent<tk2dSprite> ();
		}
	
		public void PlayLoopRandom ()
		{
				type = 1; 
				sprite = gameObject.GetComponent<tk2dSprite> ();
				// Random.Range with ints excludes its max, so the start frame lies in minIndex to
				// minIndex + totalSprites - 1.
				index = Random.Range (minIndex, totalSprites + minIndex);
		}
	
		public void Stop ()
		{
				MyPoolManager.Despawn (transform, 0);
		}
	
		public void Pause ()
		{
				paused = true;
		}
		
		public void Resume ()
		{
				paused = false;
		}
		
		void Update ()
		{
				if (paused)
						return;
				switch (type) {
				case 0:
						// After totalSprites frames have been shown, the object goes back to the
						// pool instead of drawing.
						if (index == minIndex + totalSprites) {
								MyPoolManager.Despawn (transform, 0);
								return;
						}
						if (sprite != null) {
								sprite.SetSprite (spriteName + index);
						}
						
						index++;
						break;
				case 1:
						// Advances before drawing and wraps: with minIndex 3 and totalSprites 4,
						// index 6 becomes 3 + (4 % 4) = 3.
						index = minIndex + ((index + 1 - minIndex) % totalSprites);
						if (sprite != null) {
								sprite.SetSprite (spriteName + index);
						}
						break;
				}
		}
}
