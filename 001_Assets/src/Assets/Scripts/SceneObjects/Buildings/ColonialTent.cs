/*
 * Assigns the tent's sprite scale and depth offset first, then runs the base building Awake.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class ColonialTent : BuildingAnimation
{
    public override void Awake()
    {
		spriteScale = new Vector3(1f, 1f, 1f);
        spriteOffset = new Vector3(0f, 0f, 19f);
		base.Awake();
    }
}
