/*
 * Caches the animators, renderers and sprites under a unit's object so other code can swap
 * animation libraries, play a clip on every kept animator, toggle renderers and tint sprites.
 * FindAnimators must run first, because every other method reads the arrays it fills. A tint runs
 * as a LeanTween value tween that starts from the last completed color. An optional coroutine
 * counts the shared freezeDuration down and then tweens back to white. OnDisable resets the tint
 * to white when the last change asked for it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class SpriteAnimationCache : MyMonoBehaviour
{
    public tk2dSpriteAnimator[] animators = null;
    public ClippingAnimator clippingAnimator = null;
    tk2dSpriteAnimationClip clip = null;
    public Renderer spriteRenderer = null;
    public Renderer[] spriteRenderers = null;
    public Animation animation;
    public bool hasQuicksandAnim = false;
    public tk2dClippedSprite clippedSprite = null;
    public Transform bulletPosTransform = null;
    public tk2dBaseSprite[] spriteImages;
    /// <summary>
    /// Color the last tint tween finished on. New tweens start from here, so a tween cut short
    /// leaves this at the older color.
    /// </summary>
    private Color currentColor = Color.white;
    private bool changedColor;

    /// <summary>
    /// Seconds left before the tint goes back to white. ChangeColorTo and the ChangeBackColor
    /// coroutine both read and write it.
    /// </summary>
    private float freezeDuration = 0;

    public void FindAnimators(GameObject go)
    {
        bulletPosTransform = go.transform.Find("BulletPos");
        animators = go.GetComponentsInChildren<tk2dSpriteAnimator>();

        List<tk2dSpriteAnimator> list = new List<tk2dSpriteAnimator>();
		int max = animators.Length;
		for (int i = 0; i < max; i++)
		{
			// Animators on children named Herbs or Net are dropped, so library swaps and
			// PlayAnimator leave them alone.
			if (animators[i].name != "Herbs" && animators[i].name != "Net")
			{
				list.Add(animators[i]);
			}			
		}

        animators = list.ToArray();

        clippingAnimator  = go.GetComponent<ClippingAnimator>();
        spriteRenderer = go.GetComponent<Renderer>();
        clippedSprite = go.GetComponent<tk2dClippedSprite>();

        animation = go.GetComponent<Animation>();
        // hasQuicksandAnim is only updated when an Animation component exists; otherwise it keeps
        // its earlier value.
        if (animation != null)
        {
            if (animation.clip.name.IndexOf("QuickSand") != -1)
            {
                hasQuicksandAnim = true;
            }
            else
            {
                hasQuicksandAnim = false;
            }
        }

        // Renderers are gathered under this object, not under go. go's own renderer is put first
        // and duplicates are skipped, so it appears once even when it lies in this hierarchy.
        spriteRenderers = this.gameObject.GetComponentsInChildren<Renderer>();
        List<Renderer> listRenderer = new List<Renderer>();
        
        listRenderer.Add(spriteRenderer);
        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            if (!listRenderer.Contains(spriteRenderers[i]))
            {
                listRenderer.Add(spriteRenderers[i]);
            }
        }

        spriteRenderers = listRenderer.ToArray();

        // Passing true includes sprites on inactive children, so tints reach them too.
        spriteImages = this.gameObject.GetComponentsInChildren<tk2dBaseSprite>(true);
    }

    public void ChangeAnimationLib(SpriteAnimationInfo info)
    {
        int count = animators.Length;
        // Returns early when the first animator already uses the library; the other animators are
        // not checked.
        if (count > 0 && animators[0].Library == info.animLib)
        {
            return;
        }

        for (int i = 0; i < count; i++)
        {
            int index = -1;
            if (animators[i].CurrentClip != null)
            {
                // The playing clip carries over by id: if clip 3 plays in the old library, clip 3
                // of the new one is played. Both libraries therefore need the same clip order.
                index = animators[i].Library.GetClipIdByName(animators[i].CurrentClip);
            }

            animators[i].Library = info.animLib;

            if (index != -1)
            {
                clip = info.animLib.GetClipById(index);
                if (clip != null)
                {
                    animators[i].Play(clip);
                }
            }
        }
    }

    public void PlayAnimator(string playAnimation)
    {
        int max = animators.Length;
        for (int i = 0; i < max; i++)
        {
            animators[i].Play(playAnimation);
        }
    }

    public void HideAllRenderers(bool shouldHide = true)
    {
        Renderer[] all = spriteRenderers;

        foreach (Renderer renderer in all)
        {
            // Renderers are enabled when shouldHide is true, so the default call turns them on and
            // passing false turns them off.
            renderer.enabled = shouldHide;
        }
    }

    public void ChangeColorTo(Color color, float duration = 0.0f, bool setOldColor = true, int changeBackTime = 0, float changeBackDuration = 0.0f)
    {
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }

        LeanTween.value(this.gameObject, 
                        (float value) => {
                            ChangeColorAllBuilding(Color.Lerp(currentColor, color, value));
                        }, 
                        0.0f, 
                        1.0f, 
                        duration)
                        .setUseEstimatedTime(true)
                        .setOnComplete(()=>{currentColor = color;});

        // Records whether OnDisable must restore white; the change-back call passes false.
        changedColor = setOldColor;

        // A change-back coroutine starts only when none is counting down; otherwise the new time
        // just resets the shared countdown. Example: changeBackTime 2, then a call with 3 one
        // second later, turns the tint white about four seconds after the first call.
        if (changeBackTime != 0 && freezeDuration <= 0)
        {
            StartCoroutine(ChangeBackColor(changeBackTime, Color.white, changeBackDuration));
        }

        freezeDuration = changeBackTime;
    }

    private IEnumerator ChangeBackColor(int _changeBackTime, Color _oldColor, float _changeBackDuration)
    {
        while (true)
        {
            yield return null;
            // Counts down by frame time. Once it reaches zero, the tint tweens back to white over
            // the given duration.
            freezeDuration -= Time.deltaTime;

            if (freezeDuration <= 0)
            {
                break;
            }
        }

        ChangeColorTo(_oldColor, _changeBackDuration, false);
    }

    public void ChangeColorAllBuilding(Color color)
    {
        int max = spriteImages.Length;
        for (int i = 0; i < max; i++)
        {
            spriteImages[i].color = color;
        }
    }

    void OnDisable()
    {
        if (changedColor)
        {
            ChangeColorAllBuilding(Color.white);
            changedColor = false;
        }
    }
}
