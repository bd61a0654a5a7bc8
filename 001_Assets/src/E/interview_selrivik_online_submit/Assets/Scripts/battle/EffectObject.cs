/*
 * Returns a spawned effect to the pool once its duration has passed on the Network.time clock.
 * Init schedules a check every 0.01 s, beginning after the duration. AdjustTime rescales the
 * remaining time, and BattleEnd despawns at once. isDespawn limits it to one despawn per Init.
 */
using UnityEngine;

public class EffectObject : MonoBehaviour
{
    private float startTime;

    private bool isDespawn;

    public void Init(float effectDuration)
    {
        isDespawn = false;
        startTime = (float)Network.time + effectDuration;
        InvokeRepeating("CheckExpire", effectDuration, 0.01f);
    }

    public void CheckExpire()
    {
        if (!isDespawn && (float)Network.time > startTime)
        {
            isDespawn = true;
            CancelInvoke("CheckExpire");
            MyPoolManager.Despawn(base.transform, 0f);
        }
    }

    public void AdjustTime(float fasterFactor)
    {
        float num = startTime - (float)Network.time;
        // Scales the remaining time: 2 s left with a factor of 0.5 leaves 1 s.
        num *= fasterFactor;
        startTime = (float)Network.time + num;
    }

    public void BattleEnd()
    {
        if (!isDespawn)
        {
            isDespawn = true;
            CancelInvoke("CheckExpire");
            MyPoolManager.Despawn(base.transform, 0f);
        }
    }
}
