/*
 * Collects from its own children what a rotating building reads in SetWeapon: one clip per drawn
 * frame from the first Animation found, the MirrorObject transform with its BulletPos and
 * EffectPos children, and the tk2dSpriteAnimators. Init fills these public fields.
 */
using UnityEngine;

public class RotatingPrefabAnimationClips : MonoBehaviour
{
	public AnimationClip[] clipAnimations;
	public Transform mirrorTransform;
	public Transform bulletStartPosTransform;
	public Transform effectStartPosTransform;
	public tk2dSpriteAnimator[] tk2dObjectsToRotate;
    public Animation fireAnimation;
	/// <summary>
	/// The default of 9 covers frames 0 to 8, which is what 16 frames need when drawn with
	/// mirroring.
	/// </summary>
	public int numClips = 9;

	public void Init(){
		fireAnimation = gameObject.GetComponentInChildren<Animation>();
		clipAnimations = new AnimationClip[numClips];
		for (int i = 0; i < numClips; i++)
		{
			// Without an Animation the loop stops at once and every entry stays null.
			if (fireAnimation == null)
			{
				break;
			}
			// Clips are fetched by the names "1" to numClips, so entry i holds clip i + 1.
			clipAnimations[i] = fireAnimation.GetClip((i + 1).ToString());
		}
		
		mirrorTransform = transform.Find("MirrorObject");
		bulletStartPosTransform = transform.Find("MirrorObject/BulletPos");
		effectStartPosTransform = transform.Find("MirrorObject/EffectPos");
		// Without an argument this skips animators on inactive children.
		tk2dObjectsToRotate = GetComponentsInChildren<tk2dSpriteAnimator>();
	}
}
