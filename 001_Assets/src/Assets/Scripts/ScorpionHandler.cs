/*
 * Sets up an Archer subclass that fires animated "Kitty_" bullets under the character name
 * "KittyKid". GetBulletString caches the "BulletPos" child, and BulletEffect moves the bullet
 * there. GetBulletString must therefore run first, or bulletObj is null.
 */
using UnityEngine;

public class ScorpionHandler : Archer
{
    private GameObject bulletObj;

    private tk2dSpriteAnimator bulletAnimator;

    private string bulletAnimationName = string.Empty;

    public override void Substart()
    {
        base.Substart();

        characterName = "KittyKid";
        bulletName = characterName + "_Bullet";
        bulletPath = Global.prefabUnit + characterName + "/Kitty/Kitty_";
        bulletAnimationName = "Kitty_";
    }

    public override string GetBulletString()
    {
        bulletObj = animator.transform.Find("BulletPos").gameObject;

        return "Kitty_";
    }

    public override void BulletEffect(Vector3 effectPos)
    {
        bullet.transform.position = bulletObj.transform.position;

        bulletAnimator = bullet.GetComponentInChildren<tk2dSpriteAnimator>();

        // The clip name is "Kitty_" plus the direction suffix, and the sprite is flipped on X when
        // facing left.
        bulletAnimator.Play(bulletAnimationName + animationDirection);
        
        if (isFaceLeft)
        {
            bulletAnimator.Sprite.FlipX = true;
        } 
        else
        {
            bulletAnimator.Sprite.FlipX = false;
        }
    }
}
