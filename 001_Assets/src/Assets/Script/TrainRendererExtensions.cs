/*
 * Resets a trail by setting its time to zero for one frame in a coroutine run on the given
 * behaviour, then restoring the saved time.
 */
using UnityEngine;
using System.Collections;

public static class TrainRendererExtensions
{
    public static void Reset(this TrailRenderer trail, MonoBehaviour instance)
    {
        instance.StartCoroutine(ResetTrail(trail));
    }

    private static IEnumerator ResetTrail(TrailRenderer trail)
    {
        float trailTime = trail.time;
        trail.time = 0;
        yield return 0;
        trail.time = trailTime;
    }
}
