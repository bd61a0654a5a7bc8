/*
 * KittyKid is an archer whose bullet takes its name, prefab path and fly animation from its
 * character name. GetBulletString caches the "BulletPos" child. BulletEffect then moves the bullet
 * to that child and plays a directional animation mirrored to the facing side.
 */
using UnityEngine;

public class KittyKid:Archer
{
	public override void Substart ()
	{
		// The base setup runs first, so the values below override whatever it assigns.
		base.Substart ();
		
		characterName = "KittyKid";
		bulletName = characterName + "_Bullet" ;
		bulletPath = Global.prefabUnit + characterName + "/Bullet/Kitty_";
		bulletAnimationName = "Kitty_Fly_";
	}

	tk2dSpriteAnimator bulletAnimator;
	GameObject bulletObj;
	string bulletAnimationName = string.Empty;

	public override string GetBulletString ()
	{
		// BulletEffect reads this cached object, so this method must run before it.
		bulletObj = animator.transform.Find ("BulletPos").gameObject;
		return "Kitty_";
	}

	public override void BulletEffect (Vector3 effectPos)
	{
		bullet.transform.position = bulletObj.transform.position;
		bulletAnimator = bullet.GetComponentInChildren<tk2dSpriteAnimator> ();
		// The clip name is the fly prefix followed by the current animation direction.
		bulletAnimator.Play (bulletAnimationName + animationDirection);

		if (isFaceLeft) {
			bulletAnimator.Sprite.FlipX = true;
		} else {
			bulletAnimator.Sprite.FlipX = false;
		}
	}

}
