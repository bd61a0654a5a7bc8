/*
 * Fades a color over time, either on the materials of every Renderer under an object (QuadColorTo)
 * or on its tk2d sprites (ColorTo). Each call takes its start color from the first element, and
 * Update then lerps toward the target every frame until the duration has passed. On completion the
 * component destroys itself and sends the named message to the handler object, so one instance
 * serves a single tween.
 */
using UnityEngine;

public class TweenSpriteColor : MonoBehaviour {

    float totalElapsedSeconds;
    float percent;
    float duration;

    Color startColor;
    Color endColor;
    Color tmpColor;

    tk2dBaseSprite[] sprites;
    Renderer[] mats;

    bool isBaseSprite;
    bool isTweeningQuad = false;

    bool start;

    GameObject completeHandler;
    GameObject currentObject;
    string onComplete;

    public void QuadColorTo(GameObject obj, float duration, Color color, GameObject completeHandler, string onComplete)
    {
        mats = obj.GetComponentsInChildren<Renderer>();

        isTweeningQuad = true; 
        // With no renderers the method returns without tweening and without sending the completion
        // message.
        if (mats.Length == 0)
        {
            return;
        }

        this.completeHandler = completeHandler;
        currentObject = obj;
        this.onComplete = onComplete;
        this.duration = duration;

        endColor = color;
        // Every renderer starts from the first one's color, whatever its own color is.
        startColor = mats[0].material.color;

        totalElapsedSeconds = 0.0f;
        percent = 0.0f;

        // A zero duration sets the color at once and completes within this call.
        if (duration == 0)
        {
            foreach (Renderer mat in mats)
            {
                mat.material.color = color;
            }
            OnComplete();
        }
        else
        {
            start = true;
        }
    }

    public void ColorTo(GameObject obj, float duration, Color color, GameObject completeHandler, string onComplete, bool isBSprite = false)
    {
        isBaseSprite = isBSprite;

        if (isBaseSprite)
        {
            // isBSprite selects tk2dBaseSprite, which covers any sprite type, instead of
            // tk2dSprite alone. Inactive children are included either way.
            sprites = obj.GetComponentsInChildren<tk2dBaseSprite>(true);
        }
        else
        {
            sprites = obj.GetComponentsInChildren<tk2dSprite>(true);
        }

        if (sprites.Length == 0)
        {
            return;
        }

        this.completeHandler = completeHandler;
        currentObject = obj;
        this.onComplete = onComplete;
        this.duration = duration;

        endColor = color;
        startColor = sprites[0].color;

        totalElapsedSeconds = 0.0f;
        percent = 0.0f;

        if (duration == 0)
        {
            if (isBaseSprite)
            {
                foreach (tk2dBaseSprite sprite in sprites)
                {
                    sprite.color = color;
                }
            }
            else
            {
                foreach (tk2dSprite sprite in sprites)
                {
                    sprite.color = color;
                }
            }
            OnComplete();
        }
        else
        {
            start = true;
        }
    }

    void OnComplete()
    {
        // Destroys this component first, then sends onComplete to the handler. A handler without a
        // receiver is ignored.
        DestroyImmediate(this);

        if (completeHandler != null)
        {
            completeHandler.SendMessage(onComplete, SendMessageOptions.DontRequireReceiver);
        }
    }

    void Update()
    {
        if (!start)
        {
            return;
        }

        totalElapsedSeconds += Time.deltaTime;
        // percent grows by this frame's share of the duration. With duration 0.5 and 0.1-second
        // frames it rises by 0.2 each frame, and Color.Lerp clamps it at 1.
        percent += Time.deltaTime / duration;

        tmpColor = Color.Lerp(startColor, endColor, percent);
        
        if (!isTweeningQuad)
        {
            if (isBaseSprite)
            {
                foreach (tk2dBaseSprite sprite in sprites)
                {
                    sprite.color = tmpColor;
                }
            }
            else
            {
                foreach (tk2dSprite sprite in sprites)
                {
                    sprite.color = tmpColor;
                }
            }
        }
        else
        {
            foreach (Renderer mat in mats)
            {
                mat.material.color = tmpColor;
            }
        }

        // Completion is judged on the summed time, so the final frame sets the color at or past
        // the target.
        if (totalElapsedSeconds >= duration)
        {
            start = false;
            OnComplete();
        }
    }
}
