/*
 * Hero is the "Monkey" character. SetLevel records the hero's presence and level in Global while
 * on the game screen, and UnLoad reads those values back to choose how the material is unloaded.
 * AttackPrepare only stores the target position, and RepeatAttackAnimation later spawns a delayed
 * hit effect there. The ability tween sets the sprite to half alpha and pulses the shared
 * material's additive value until EndTweenHeroAbility restores both.
 */
using UnityEngine;
using System.Collections;

public class Hero : DortefenCharacter
{
	Vector3 targetPos;

	public override void Substart ()
	{
		characterName = "Monkey";
	}

	public override void SetLevel (int unitLevel, bool isUpgrade)
	{
		changeShaderOnCameraSizeChange = false;
		base.SetLevel (unitLevel, isUpgrade);

		// The hero level is stored globally only on the game screen, so UnLoad compares against it
		// there.
		if (Global.isOnGameScreen) {
			Global.hasHero = true;
			Global.heroLevel = unitLevel;
		}
	}

	public override void UnLoad (bool isForce = false)
	{
		try
		{
			if (animator != null) {

				animator.Stop ();

				// The extra argument is passed only when this unit's level differs from the
				// recorded hero level.
				if (Global.hasHero && Global.heroLevel == unitLevel) {
					SpriteAnimationManager.Instance.UnloadUnitMaterial (oldMat);
				} else {
					SpriteAnimationManager.Instance.UnloadUnitMaterial (oldMat, !Global.isOnGameScreen);
				}
				MyPoolManager.DespawnPrefab (prefabName, animator.transform, 0);

				animator = null;
			}
		}
		catch(System.Exception)
		{
			// Clearing the animator here stops a later UnLoad from retrying the same failed
			// teardown.
			animator = null;
			Utils.Log("---------can not unload");
		}
	}

	public override void AttackPrepare (Vector3 tPos, float hitDamage, SoldierBaseObject tObject, TileObject bObject, bool isUpdatePos = false)
	{
		// The position is stored because AttackEffect reads it after its delay, not at prepare
		// time.
		targetPos = tPos;
	}

	public override void RepeatAttackAnimation ()
	{
		StartCoroutine (AttackEffect ());
		base.RepeatAttackAnimation ();
	}

	public IEnumerator AttackEffect ()
	{
		// The 0.65 second wait offsets the effect from the start of the repeated animation.
		yield return new WaitForSeconds (0.65f);

		EffectManager.Instance.AddAndLimit (EffectReference.Type.MonkeyAttack, targetPos, 0.43f);
	}

	public override void Hide (bool isHide)
	{
		base.Hide (isHide);

		for (int i = 0; i < shadows.Length; i++) {
			// The active check comes after base.Hide, so shadows are destroyed only if hiding
			// actually deactivated the object.
			if (gameObject.activeSelf == false) {
				shadows [i].Destroy ();
			}
		}
	}

	public override void TweenHeroAbility(tk2dBaseSprite animatorSprite = null)
	{
		if(animatorSprite == null && animator != null) animatorSprite = animator.Sprite;
		if(animatorSprite != null)
		{
			// Cancelling first keeps a repeated call from stacking a second looping tween on the
			// same sprite.
			LeanTween.cancel(animatorSprite.gameObject);
			c = Manager.materialManager.GetCurrentColor();
			c = new Color(c.r, c.g, c.b, 0.5f);

			animatorSprite.color = c;

			// The value pulses between 0.9 and 1.4 every half second and loops until cancelled.
			// Estimated time keeps it running when the time scale changes.
			LeanTween.value(animatorSprite.gameObject, (float value)=>{
				animatorRenderer.sharedMaterial.SetFloat("_AdditiveValue", value);
			}, 0.9f, 1.4f, 0.5f).setUseEstimatedTime(true).setLoopPingPong();
		}
	}

	public override void EndTweenHeroAbility(tk2dBaseSprite animatorSprite = null)
	{
		if(animatorSprite == null && animator != null) animatorSprite = animator.Sprite;
		Debug.Log("EndTweenHeroAbility");
		if(animatorSprite != null)
		{
			animatorSprite.color = Manager.materialManager.GetCurrentColor();
			// Setting the value to 1 resets the shared material that the tween was changing.
			animatorRenderer.sharedMaterial.SetFloat("_AdditiveValue", 1);
			LeanTween.cancel(animatorSprite.gameObject);
		}
	}	
}
