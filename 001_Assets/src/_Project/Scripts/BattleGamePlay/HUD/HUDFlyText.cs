/*
 * Shows floating text labels from a pool of NGUI labels. Add and AddDev take a pooled entry or
 * create one, style its label, map a world position into the UI camera's space, and start an alpha
 * tween. Fly texts rise at speed once their stay time has passed. Jump texts do not move on their
 * own, but each new one pushes every live jump text up by jumpOffset. Update advances each entry's
 * timer and returns expired entries to the pool with their labels deactivated. Init must run
 * before Add, because Add uses both cameras.
 */
using UnityEngine;
using System.Collections.Generic;

public class HUDFlyTextManager : MonoBehaviour
{
	// Font used by the labels
	public UIFont font;
	
    /// <summary>
    /// Upward speed of fly texts in UI world units per second, applied only after their stay time.
    /// </summary>
    float speed = 0.3f;
    /// <summary>
    /// Step that moves every live jump text up when a new one is created; on non-tablets
    /// SetPositionForJumpTexts raises it to 0.09.
    /// </summary>
    float jumpOffset = 0.05f;
    /// <summary>
    /// Scratch vector shared by Add, AddDev, SetPositionForJumpTexts and Update.
    /// </summary>
    Vector3 pos;
    TweenAlpha tweenAlpha;
    Camera mainCamera;
    Camera uiCamera;

    public void Init()
    {
        mainCamera = Director.Instance.currentScreen.screenCamera;
        // The UI camera is expected on the object four levels above this one.
        uiCamera = gameObject.transform.parent.parent.parent.parent.GetComponent<Camera>();
    }

    /// <summary>
    /// Add a new fly text entry. Entries with lower depth are used as starting positions for new ones.
    /// </summary>
    public void Add(
        object obj,
        Vector3 position,
        Color c,
        float stayDuration,
        float duration,
        bool isFlyText = false,
        float aSize = .6f,
        float alphaFrom = 1,
        float alphaTo = 0,
        float keepAlphaDuration = 0,
        bool hasBackground = false)
    {
        // Nothing is created while this component is disabled.
        if (!enabled) return;
        
        // Create has already added the entry to its list and shifted the older jump texts, so the
        // new entry itself is not moved.
        Entry ent = Create(isFlyText);
        // Pooled entries keep old values, so the timer is reset here.
        ent.totalSeconds = 0;
        ent.stay = stayDuration;
        ent.duration = duration;

        ent.label.color = c;
		
		// the text is small so we want to make it bigger
		if (!Global.isTablet)
		{
			// For example, the default 0.6 becomes 0.8 on non-tablets.
			aSize += 0.2f;
		}
		ent.label.cachedTransform.localScale = new Vector3(aSize, aSize, aSize);
		ent.label.effectStyle = UILabel.Effect.OutlineAndShadow;
        ent.label.effectDistance = new Vector2(1,1);
        ent.label.shadowDistance = new Vector2(-2,2);
		
        // Red text gets a white outline; every other colour gets black.
        if (c == Color.red)
        {
            ent.label.effectColor = Color.white;
        }
        else {
            ent.label.effectColor = Color.black;
        }
        ent.label.text = obj.ToString();
        if (Localization.instance.currentLanguage == "English")
        {
            ent.label.alreadyPatch = true;
        }

		// The world position goes to viewport coordinates on the main camera, then to world space
		// on the UI camera; z is then zeroed and local z set to -1.
		Vector3 temp = mainCamera.WorldToViewportPoint(position);
        pos = uiCamera.ViewportToWorldPoint(temp);
        pos.z = 0;
		ent.thisTransform.position = pos;
        ent.thisTransform.localPosition = new Vector3(ent.thisTransform.localPosition.x, ent.thisTransform.localPosition.y, -1);

        // Example with stay 0.5 and duration 1: the fade runs from 0.5 s to 1.5 s, and Update
        // recycles the entry at 1.5 s. With keepAlphaDuration 0.3, the fade runs from 0.3 s to 1.0
        // s instead, but the entry is still recycled at stay plus duration.
        tweenAlpha = TweenAlpha.Begin(ent.label.gameObject,
                                    keepAlphaDuration > 0 ? duration - keepAlphaDuration : duration, alphaTo);
        tweenAlpha.from = alphaFrom;
        tweenAlpha.delay = (keepAlphaDuration > 0) ? keepAlphaDuration : stayDuration;
    }

    // Same as Add, but keeps the given size and clamps the label to twice the screen width
    public void AddDev(
        object obj,
        Vector3 position,
        Color c,
        float stayDuration,
        float duration,
        bool isFlyText = false,
        float aSize = .6f,
        float alphaFrom = 1,
        float alphaTo = 0,
        float keepAlphaDuration = 0)
	{
		if (!enabled) return;
		
		Entry ent = Create(isFlyText);
		ent.totalSeconds = 0;
		ent.stay = stayDuration;
		ent.duration = duration;

		ent.label.color = c;
        ent.label.cachedTransform.localScale = new Vector3(aSize, aSize, aSize);
		ent.label.effectStyle = UILabel.Effect.OutlineAndShadow;
        ent.label.effectDistance = new Vector2(1,1);
        ent.label.shadowDistance = new Vector2(-2,2);
		
        if (c == Color.red)
        {
            ent.label.effectColor = Color.white;
        }
        else {
            ent.label.effectColor = Color.black;
        }
		ent.label.text = obj.ToString();
        // The label is clamped to a width of twice the screen width, and the size is not enlarged
        // on non-tablets.
        ent.label.overflowMethod = UILabel.Overflow.ClampContent;
        ent.label.width = Screen.width * 2;
        if (Localization.instance.currentLanguage == "English")
        {
            ent.label.alreadyPatch = true;
        }

        Vector3 temp = mainCamera.WorldToViewportPoint(position);
        pos = uiCamera.ViewportToWorldPoint(temp);
        pos.z = 0;
        ent.thisTransform.position = pos;
        ent.thisTransform.localPosition = new Vector3(ent.thisTransform.localPosition.x, ent.thisTransform.localPosition.y, -1);

        tweenAlpha = TweenAlpha.Begin(ent.label.gameObject,
                                    keepAlphaDuration > 0 ? duration - keepAlphaDuration : duration, alphaTo);
        tweenAlpha.from = alphaFrom;
        tweenAlpha.delay = (keepAlphaDuration > 0) ? keepAlphaDuration : stayDuration;
	}

	//---------------------------------------/ Internal class
	protected class Entry
	{
		public float totalSeconds;
		public float stay;
		public float duration;
		public UILabel label;
		public Transform thisTransform;
	}

    List<Entry> mFlyTextList = new List<Entry>();
    List<Entry> mJumpTextList = new List<Entry>();
    /// <summary>
    /// Pool of inactive entries; Delete adds to it and Create takes from its end.
    /// </summary>
    List<Entry> mUnused = new List<Entry>();

	Entry Create(bool isFlyText = false)
	{
		// A reused label gets the next free depth, so it draws above the widgets already there.
		if (mUnused.Count > 0)
		{
			Entry ent = mUnused[mUnused.Count-1];
            mUnused.RemoveAt(mUnused.Count-1);
            ent.label.depth = NGUITools.CalculateNextDepth(gameObject);
            NGUITools.SetActive(ent.label.gameObject, true);
            ent.thisTransform = ent.label.transform;
            if (isFlyText)
            {
                mFlyTextList.Add(ent);
            }
            else
            {
                SetPositionForJumpTexts();
                mJumpTextList.Add(ent);
            }
			return ent;

		}

		// Create a new label
		Entry ent2 = new Entry();
        // New labels use ResizeFreely; AddDev changes this to ClampContent.
        ent2.label = NGUITools.AddWidget<global::UILabel>(gameObject);
        ent2.label.font = font;
        ent2.label.effectStyle = UILabel.Effect.Outline;
		ent2.label.overflowMethod = UILabel.Overflow.ResizeFreely;
        ent2.thisTransform = ent2.label.transform;
        if (isFlyText)
        {
            mFlyTextList.Add(ent2);
        }
        else
        {
            SetPositionForJumpTexts();
            mJumpTextList.Add(ent2);
        }

		return ent2;
	}
    void SetPositionForJumpTexts()
    {
        if (!Global.isTablet)
        {
            jumpOffset = 0.09f;
        }
        // Moves every live jump text up in world space before the new one is added.
        for (int i = mJumpTextList.Count - 1; i >= 0; i--)
        {
            pos = mJumpTextList[i].thisTransform.position;
            pos.Set(pos.x, pos.y + jumpOffset, pos.z);
            mJumpTextList[i].thisTransform.position = pos;
        }
    }
	/// <summary>
	/// Delete the specified entry, sending it to the unused list.
	/// </summary>

	void Delete (int index, Entry ent, bool isFlyText = false)
	{
        // index must be the position of ent in the list chosen by isFlyText.
        mUnused.Add(ent);
        if (isFlyText)
        {
            mFlyTextList.RemoveAt(index);
        }
        else
        {
            mJumpTextList.RemoveAt(index);
        }
		NGUITools.SetActive (ent.label.gameObject, false);
	}

	/// <summary>
	/// Update all active entries, making them fly upwards and fade alpha.
	/// </summary>
	void Update () 
	{
        // Both loops run backwards, so Delete's RemoveAt does not skip the next entry.
        for (int i = mFlyTextList.Count - 1; i >= 0; i--)
        {
            mFlyTextList[i].totalSeconds += Time.deltaTime;
            if(mFlyTextList[i].totalSeconds > mFlyTextList[i].stay)
            {
                pos = mFlyTextList[i].thisTransform.position;
                pos.Set(pos.x,pos.y+speed*Time.deltaTime, pos.z);
                mFlyTextList[i].thisTransform.position=pos;
            }
            if (mFlyTextList[i].totalSeconds >= mFlyTextList[i].stay + mFlyTextList[i].duration)
            {
                Delete(i, mFlyTextList[i], true);
		    }
        }// end for fly text


        for (int i = mJumpTextList.Count - 1; i >= 0; i--)
        {
            mJumpTextList[i].totalSeconds += Time.deltaTime;
            // Jump texts are only timed here; they move only when a new jump text is created.
            if (mJumpTextList[i].totalSeconds >= mJumpTextList[i].stay + mJumpTextList[i].duration)
            {
                Delete(i, mJumpTextList[i], false);
            }
        }//end of for jump text
		
	}
}
