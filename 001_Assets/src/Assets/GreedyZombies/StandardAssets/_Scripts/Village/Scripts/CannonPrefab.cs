/*
 * Rotating prefab that, in SubStart, sets its speed multiplier to 0.002.
 */
using UnityEngine;

public class CannonPrefab : RotatingPrefab
{
    public override void SubStart()
    {
        this.multiplySpeed = 0.002f;
    }
}
