/*
 * Shows a coffee building's stored amount by choosing a child sprite frame and turning particle
 * effects on or off to match.
 */
using UnityEngine;

public class CoffeeStoragePrefab : BuildingPrefab
{
    private int resourceLevel;
    SpriteAnimator resourceSprite;
    public override void LoadPrefab()
    {
        base.LoadPrefab();
        // Reapplies any level cached while no child animator was found.
        SetResource(resourceLevel);
    }

    public override void EmitResource(int size)
    {
    }

    public override void SetResource(int resourceValue, bool playAnimation = true)
    {
        // The animator is looked up again on each call, so a level of 3 selects frame "Coffee_3"
        // once the child exists; until then only the value is kept.
        resourceSprite = gameObject.GetComponentInChildren<SpriteAnimator>();
        if (resourceSprite != null)
            resourceSprite.SetFrame("Coffee_" + resourceValue);
        else
            resourceLevel = resourceValue;
        // A level of 0 stops particles even when playAnimation is false.
        if (resourceValue == 0)
            StopParticalSystems();
        else if(playAnimation)
            PlayParticalSystems();
    }
}
