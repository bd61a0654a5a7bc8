/*
 * Drives a "Thief" character's attack visuals on top of DortefenCharacter. The first attack
 * switches the name prefix from "_Empty" to "_Full", and it stays that way until Substart runs
 * again. AttackPrepare stamps the time and picks an effect offset from the substate.
 * AddShootEffect then spawns a money-stealing effect at most once per attack animation duration.
 */
using UnityEngine;

public class Saluki : DortefenCharacter
{
    private string currentStatePrefix;
    private bool isFirstAttack;
    private float lastEffectTime;
    private Vector3 attackEffectOffset;

    public override void Substart()
    {
        characterName = "Thief";
        currentStatePrefix = "_Empty";
        isFirstAttack = false;
    }

    public override string GetPrefixName()
    {
        return characterName + currentStatePrefix;
    }

    /// <summary>
    /// Only the first call changes the prefix; every call returns "Attack1".
    /// </summary>
    public override string GetAttackAnimation()
    {
        if (!this.isFirstAttack)
        {
            this.isFirstAttack = true;
            this.currentStatePrefix = "_Full";
        }
        return "Attack1";
    }

    public override void AttackPrepare(Vector3 tPos, float hitDamage, SoldierBaseObject tObject, TileObject bObject, bool isUpdatePos = false) {
        // Setting this to now lets the next AddShootEffect pass its time check at once.
        lastEffectTime = Time.time;

        SetBulletOffset();
    }

    public override void SetBulletOffset() {
        // Only x is mirrored by facing: CENTER facing left gives (-10.82, -1, -1.5). A substate
        // not listed here leaves the previous offset in place.
        int direction = isFaceLeft ? -1 : 1;

        switch (substate) {
            case Substate.CENTER: attackEffectOffset = new Vector3(10.82f*direction, -1, -1.5f); break;
            case Substate.DOWN: attackEffectOffset = new Vector3(8.2f*direction, -1, -5.4f); break;
            case Substate.UP: attackEffectOffset = new Vector3(8.37f*direction, -1, 3.34f); break;
            case Substate.BOTTOM: attackEffectOffset = new Vector3(-0.16f*direction, -1, -8.06f); break;
            case Substate.TOP: attackEffectOffset = new Vector3(0.58f*direction, -1, 9.97f); break;
        }
    }

    public override void AddShootEffect() {
       // After a spawn, lastEffectTime moves one animation duration ahead, so calls in between do
       // nothing.
       if (Time.time >= lastEffectTime) {
            lastEffectTime = Time.time + attackAnimationDuration;
            EffectManager.Instance.AddAndLimit(EffectReference.Type.ThiefStealingMoney, thisTransform.position + attackEffectOffset, attackAnimationDuration);
        }
    }
}
