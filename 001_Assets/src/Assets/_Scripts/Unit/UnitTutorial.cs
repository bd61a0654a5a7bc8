// A scripted enemy of the first-battle tutorial: it marches on the cannon and attacks it until the cannon shoots it, then reports its death to ChapterManager.
using UnityEngine;

public class UnitTutorial : SoldierBaseObject
{
    private Cannon targetCannon;
    private ChapterManager chapterManager;
    private float speedScale = 1f;

    public void Init(Vector3 addPos, Cannon cannon, DortefenCharacter character, ChapterManager manager, float speed)
    {
        transform.position = addPos;
        targetCannon = cannon;
        chapterManager = manager;
        speedScale = speed;
        Init(Vector3.zero, (int)SoldierReference.UnitType.BLACK_ARMY_MINION, 1, character);
    }

    // no troop manager runs in the village: the unit updates itself
    void Update()
    {
        DoUpdate();
    }

    public override void Substart()
    {
        moveSpeed *= speedScale;
        isShowAttackCircle = false;
    }

    // straight at the cannon
    public override void SearchPath()
    {
        isSearching = false;
        movePath.Clear();
        wallPath.Clear();
        if (targetCannon == null)
        {
            return;
        }
        targetObj = targetCannon;
        movePath.Add(targetCannon.GetCenterTilePos());
        pathCount = 1;
        isGetPos = false;
        UpdateMoveDirection(movePath[0]);
        SetState(State.RUN, spriteDirection);
    }

    // stop in front of the cannon
    public override void SpecialCheckTarget()
    {
        if (targetCannon != null && Utils.VectorDistance(GetCurrentOffsetPos(), targetCannon.GetCenterTilePos()) <= attackDistance + FightScreen.FLOOR_HEIGHT * 1.5f)
        {
            pathCount = 0;
            movePath.Clear();
        }
    }

    public override void ReachDestination()
    {
        if (IsDie() || state == State.ATTACK)
        {
            return;
        }
        isReachDestination = true;
        if (targetCannon != null)
        {
            UpdateMoveDirection(targetCannon.GetCenterTilePos());
        }
        lastAttackTime = Time.time + animationDelay;
        SetState(State.ATTACK, spriteDirection);
        PlaySound(GetAttackString());
    }

    // the attack is for show: the tutorial cannon cannot fall
    public override void AttackObject()
    {
        if (Time.time > lastAttackTime)
        {
            lastAttackTime = Time.time + attackSpeed;
            characterControl.RepeatAttackAnimation();
            PlaySound(GetAttackString());
        }
    }

    public override void DieEvent()
    {
        base.DieEvent();
        if (chapterManager != null)
        {
            chapterManager.UnitDie();
        }
    }

    public override bool IsTutorialUnit()
    {
        return true;
    }
}
