/*
 * Static helpers that drive tk2d animation and sprite colour on a given GameObject. Each one does
 * nothing when the object is null, except Cancel. Play, pause and resume go to the object's
 * tk2dSpriteAnimator if it has one. Colour changes are either applied at once to child sprites or
 * handed to a TweenSpriteColor component, which is reused or added as needed. Awake publishes
 * Instance.
 */
using UnityEngine;

public class SpriteManager : MonoBehaviour
{
    public static SpriteManager Instance { get; private set; }
    /// <summary>
    /// Shared buffer that holds the last child-sprite search made by SetColor.
    /// </summary>
    static tk2dBaseSprite[] sprites;

   public void Awake()
   {
      SpriteManager.Instance = this;
   }

    public static void Play(GameObject obj)
    {
        if (obj == null) return;
        if (obj.GetComponent<tk2dSpriteAnimator>() != null)
        {
            obj.GetComponent<tk2dSpriteAnimator>().Play();
        }
    }

    public static void PlayClip(GameObject obj, tk2dSpriteAnimationClip clip)
    {
        if (obj == null) return;
        if (obj.GetComponent<tk2dSpriteAnimator>() != null)
        {
            obj.GetComponent<tk2dSpriteAnimator>().Play(clip);
        }
    }

    public static void Pause(GameObject obj)
    {
        if (obj == null) return;
        if (obj.GetComponent<tk2dSpriteAnimator>() != null)
        {
            obj.GetComponent<tk2dSpriteAnimator>().Pause();
        }
    }

    public static void Resume(GameObject obj)
    {
        if (obj == null) return;
        if (obj.GetComponent<tk2dSpriteAnimator>() != null)
        {
            obj.GetComponent<tk2dSpriteAnimator>().Resume();
        }
    }

    public static void SetColor(GameObject obj, Color color, bool isBaseSprite = true)
    {
        if (obj == null) return;

        if (isBaseSprite)
        {
            // Without the true argument, inactive children are skipped; the other branch includes
            // them but finds only tk2dSprite.
            sprites = obj.GetComponentsInChildren<tk2dBaseSprite>();
            for (int i = 0; i < sprites.Length; i++)
            {
                sprites[i].color = color;
            }
        }
        else
        {
            // The tk2dSprite[] result fits the tk2dBaseSprite[] field through array covariance.
            sprites = obj.GetComponentsInChildren<tk2dSprite>(true);
            for (int i = 0; i < sprites.Length; i++)
            {
                sprites[i].color = color;
            }
        }
    }

    public static void ColorTo(GameObject obj, Color color, float duration = 0f, GameObject onCompleteTarget = null, string onComplete = "", bool isBSprite = false)
    {
        if (obj == null) return;

        // Reusing an existing tween component keeps one tween component per object.
        if (obj.GetComponent<TweenSpriteColor>() != null)
        {
            obj.GetComponent<TweenSpriteColor>().ColorTo(obj, duration, color, onCompleteTarget, onComplete, isBSprite);
        }
        else
        {
            obj.AddComponent<TweenSpriteColor>().ColorTo(obj, duration, color, onCompleteTarget, onComplete, isBSprite);
        }
    }

    public static void QuadColorTo(GameObject obj, Color color, float duration, GameObject onCompleteTarget = null, string onComplete = "")
    {
        if (obj == null) return;

        if (obj.GetComponent<TweenSpriteColor>() != null)
        {
            obj.GetComponent<TweenSpriteColor>().QuadColorTo(obj, duration, color, onCompleteTarget, onComplete);
        }
        else
        {
            obj.AddComponent<TweenSpriteColor>().QuadColorTo(obj, duration, color, onCompleteTarget, onComplete);
        }
    }

    public static void Cancel(GameObject obj)
    {
        if (obj.GetComponent<TweenSpriteColor>() != null)
        {
            // DestroyImmediate removes the component at once, so a ColorTo call later in the same
            // frame adds a new one.
            DestroyImmediate(obj.GetComponent<TweenSpriteColor>());
        }
    }

}
