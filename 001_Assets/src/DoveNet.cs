/*
 * Medic that heals instead of shooting: DoUpdate, SetWeapon and SetBulletProperties are empty, so
 * Archer's firing loop never runs. AttackPrepare picks a herb point 40 units above this unit in z,
 * a heal point 25 units above the target in z, a random offset of up to 8 in x and z, and a
 * two-point path between them. AddShootEffect, at most once per eight attack durations, spawns a
 * healing effect, tweens it along that path for 1.5 s, returns it to the pool after 1.5 s, and
 * starts AttackEffect, which shows the hit effect at the heal point 0.45 s later.
 */
using UnityEngine;
using System.Collections;

public class DoveNet : Archer
{
    private Vector3 herbPos;
    private Vector3 healPos;
    private Vector3[] leavePath = new Vector3[2];
    private float lastEffectTime;
    private Transform effectTrans;
    private Vector3 randomOffset;
    private Texture2D tex2;

    public override void Substart()
    {
        characterName = "Medic";
    }

    public override void SubstartAfterSetLevel()
    {
        // Raises the animator 60 units in z once the level has been applied.
        this.animator.transform.localPosition = new Vector3(0f, 0f, 60f);
    }

    public override string GetLevel()
    {
        // Level 2 gives "Character_2".
        return "Character_" + level;
    }

    public override string GetAttackAnimation()
    {
        return "Idle";
    }

    public override void SetWeapon() { }

    public void SetAttackSpeed(float attackSpeed)
    {
        // Also sets the spacing of heal effects, which is eight times this value.
        attackAnimationDuration = attackSpeed;
    }

    public override void SetBulletProperties(UnitManager uManager, SoldierBaseObject manager, int dType, float dRadius, int unitType) { }

    public override void DoUpdate() { }

    override protected IEnumerator Attack()
    {
        yield return new WaitForSeconds(attackAnimationDuration);
    }

    public override void AttackPrepare(Vector3 targetPos, float hitDamage, SoldierBaseObject tObject, TileObject bObject, bool isUpdatePos = false)
    {
        // Setting this to now lets the next AddShootEffect pass its time check immediately.
        lastEffectTime = Time.time;
        randomOffset = new Vector3(Random.Range(-8f, 8f), 0f, Random.Range(-8f, 8f));
        healPos = new Vector3(targetPos.x, targetPos.y, targetPos.z + 25f);
        herbPos = new Vector3(thisTransform.position.x, thisTransform.position.y, thisTransform.position.z + 40f);
        // The path starts 15 units below the herb point, shifted by the same random x, and ends at
        // the heal point.
        leavePath[0] = new Vector3(herbPos.x + randomOffset.x, herbPos.y, herbPos.z - 15f);
        leavePath[1] = healPos;
    }

    public IEnumerator AttackEffect()
    {
        yield return new WaitForSeconds(0.45f);

        EffectManager.Instance.AddAndLimit(EffectReference.Type.MedicProjectileHits, healPos, 1.19f);
    }

    public override void AddShootEffect()
    {
        if (Time.time >= lastEffectTime)
        {
            // With an attack duration of 0.5 s the next heal effect waits 4 s.
            lastEffectTime = Time.time + attackAnimationDuration * 8f;
            effectTrans = EffectManager.Instance.AddAndReturn(EffectReference.Type.MedicHealingEffect, herbPos + randomOffset);
            // A linear two-point path of 1.5 s with EaseOutQuad, so the effect moves fast at first
            // and slows near the target.
            Holoville.HOTween.HOTween.To(effectTrans, 1.5f, new Holoville.HOTween.TweenParms().Prop("position", new Holoville.HOTween.Plugins.PlugVector3Path(leavePath, Holoville.HOTween.PathType.Linear)).Ease(Holoville.HOTween.EaseType.EaseOutQuad));

            effectTrans.name = "01_" + effectTrans.name;

            // Returned to the pool when the 1.5 s tween ends.
            MyPoolManager.Despawn(effectTrans, 1.5f);

            StartCoroutine(AttackEffect());
        }
    }
}
