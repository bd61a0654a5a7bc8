/*
 * Barbarian king hero altar whose visuals live on a MonkeyAlterPrefab, with every tint and scale
 * tween aimed at that prefab's ActiveTransform. Selection and active highlights are colour tweens
 * that loop by naming the next method as their callback. The isAnimateSelecting and
 * isAnimateActive flags let the two loops share one sprite: the active pulse waits while selecting
 * runs and is restarted when selecting stops.
 */
using System.Collections;
using UnityEngine;

public class BarbarianKingAltar : BaseHeroAltar
{
    public override void Awake()
    {
        spriteScale = new Vector3(1.0f, 1.0f, 1.0f);
        spriteOffset = new Vector3(0f, 0.0f, 18f);
        base.Awake();
    }

    public override void SetInfoBarType()
    {
        infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE_PER_SEC);
        infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
        infoBarTypes.Add(UIPopupInfo.BarType.REGEN_TIME);
    }

    public override void SetSleepState(bool sleep)
    {
        // A running selection tint is stopped before the prefab switches sleep state and started
        // again afterwards, so it re-reads ActiveTransform.
        bool isPlay = isAnimateSelecting;
        if (isPlay) StopAnimateSelecting();
        (buildingPrefab as MonkeyAlterPrefab).SetSleepState(sleep);

        if (isPlay) AnimateSelecting();
    }

    protected override void AnimateScale()
    {
        if(buildingPrefab.buildingAssetsTransform != null)
        {
            // Cancels tweens on the target, resets it to minPosition and minScale, then ping-pongs
            // to maxScale twice; the same settings are passed to SubAnimateScale.
            LeanTween.cancel((buildingPrefab as MonkeyAlterPrefab).ActiveTransform.gameObject);

            Hashtable h = new Hashtable();
            h.Add("ease", LeanTweenType.linear);
            h.Add("loopType", LeanTweenType.pingPong);
            h.Add("repeat", 2);

            (buildingPrefab as MonkeyAlterPrefab).ActiveTransform.localPosition = minPosition;
            (buildingPrefab as MonkeyAlterPrefab).ActiveTransform.localScale = minScale;
            LeanTween.scale((buildingPrefab as MonkeyAlterPrefab).ActiveTransform.gameObject, maxScale, animateSeconds, h);

            buildingPrefab.SubAnimateScale(maxScale, animateSeconds, h);
        }
    }

	protected override void FadeinBuilding () 
	{
        SpriteManager.ColorTo((buildingPrefab as MonkeyAlterPrefab).ActiveTransform.gameObject, currentColor, colorAnimateSeconds);
	}

    protected override void AnimateSelecting()
    {
        // Does nothing until the texture is loaded. LEVEL1 and LEVEL2 backgrounds tint grey and
        // LEVEL3 a blue shade, keeping the current alpha; the fade-in callback then tints back and
        // calls this method again.
        if (!isLoadedTexture)
            return;

        isAnimateSelecting = true;

        switch (floor.GetCurrentBackgroundType())
        {
            case Floor.BG_Type.LEVEL1:
                SpriteManager.ColorTo((buildingPrefab as MonkeyAlterPrefab).ActiveTransform.gameObject, new Color(0.5f, 0.5f, 0.5f, currentColor.a), colorAnimateSeconds, gameObject, "AnimateSelectingFadeIn");
                break;
            case Floor.BG_Type.LEVEL2:
                SpriteManager.ColorTo((buildingPrefab as MonkeyAlterPrefab).ActiveTransform.gameObject, new Color(0.5f, 0.5f, 0.5f, currentColor.a), colorAnimateSeconds, gameObject, "AnimateSelectingFadeIn");
                break;
            case Floor.BG_Type.LEVEL3:
                SpriteManager.ColorTo((buildingPrefab as MonkeyAlterPrefab).ActiveTransform.gameObject, new Color(0.5215f, 0.619f, 1f, currentColor.a), colorAnimateSeconds, gameObject, "AnimateSelectingFadeIn");
                break;
        }
    }

    protected override void AnimateSelectingFadeIn()
    {
        SpriteManager.ColorTo((buildingPrefab as MonkeyAlterPrefab).ActiveTransform.gameObject, currentColor, colorAnimateSeconds, gameObject, "AnimateSelecting");
    }

    protected override void AnimateWhenActive()
    {
        isAnimateActive = true;
        // Pulse only starts when no selection tint runs; the flag is still set so
        // StopAnimateSelecting can start it later.
        if (!isAnimateSelecting)
            SpriteManager.ColorTo((buildingPrefab as MonkeyAlterPrefab).ActiveTransform.gameObject, new Color(0.75f, 0.75f, 0.75f, 1f), colorAnimateWhenActive, gameObject, "AnimateWhenActiveCallback");
    }

    protected override void AnimateWhenActiveCallback()
    {
        SpriteManager.ColorTo((buildingPrefab as MonkeyAlterPrefab).ActiveTransform.gameObject, currentColor, colorAnimateWhenActive, gameObject, "AnimateWhenActive");
    }

    protected override void StopAnimateWhenActive()
    {
        // While selecting, the active flag is kept so the pulse resumes when selection stops.
        if (!isAnimateSelecting)
        {
            isAnimateActive = false;
            SpriteManager.ColorTo((buildingPrefab as MonkeyAlterPrefab).ActiveTransform.gameObject, currentColor, 0f);
        }
    }

    protected override void StopAnimateSelecting()
    {
        if (isLoadedTexture && isAnimateSelecting == true)
        {
            SpriteManager.ColorTo((buildingPrefab as MonkeyAlterPrefab).ActiveTransform.gameObject, currentColor, 0f);

            isAnimateSelecting = false;

            // Re-anmiate for active state of this building when we finished animating for selecting if there is any
            if (isAnimateActive)
                AnimateWhenActive();
        }
    }

    public override void Destroy()
    {
        // Selection tint is stopped before the base teardown.
        StopAnimateSelecting();
        base.Destroy();
    }
}
