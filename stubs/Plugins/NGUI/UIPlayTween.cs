// Replacement for NGUI's UIPlayTween: plays the tweens of a target (and its children) together and reports when all have finished.
using System.Collections.Generic;
using AnimationOrTween;
using UnityEngine;

public class UIPlayTween : MonoBehaviour
{
	public GameObject tweenTarget;
	public int tweenGroup = 0;
	public Trigger trigger = Trigger.OnClick;
	public Direction playDirection = Direction.Forward;
	public bool resetOnPlay = false;
	public bool resetIfDisabled = false;
	public EnableCondition ifDisabledOnPlay = EnableCondition.DoNothing;
	public DisableCondition disableWhenFinished = DisableCondition.DoNotDisable;
	public bool includeChildren = false;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	UITweener[] mTweens;
	int mActive = 0;

	/// <summary>
	/// Only click and press triggers play in this stub; NGUI's hover and select triggers are never
	/// handled here.
	/// </summary>
	void OnClick()
	{
		if (enabled && trigger == Trigger.OnClick) Play(true);
	}

	void OnPress(bool isPressed)
	{
		if (!enabled) return;
		if (trigger == Trigger.OnPress || trigger == (isPressed ? Trigger.OnPressTrue : Trigger.OnPressFalse)) Play(isPressed);
	}

	public void Play(bool forward)
	{
		mActive = 0;
		GameObject go = tweenTarget == null ? gameObject : tweenTarget;

		if (!go.activeInHierarchy)
		{
			if (ifDisabledOnPlay != EnableCondition.EnableThenPlay) return;
			go.SetActive(true);
		}

		mTweens = includeChildren ? go.GetComponentsInChildren<UITweener>(true) : go.GetComponents<UITweener>();

		if (mTweens.Length == 0)
		{
			if (disableWhenFinished != DisableCondition.DoNotDisable) go.SetActive(false);
			return;
		}

		if (playDirection == Direction.Reverse) forward = !forward;

		for (int i = 0; i < mTweens.Length; ++i)
		{
			UITweener tw = mTweens[i];
			if (tw.tweenGroup != tweenGroup) continue;
			if (!tw.gameObject.activeInHierarchy && ifDisabledOnPlay != EnableCondition.EnableThenPlay) continue;

			++mActive;
			if (playDirection == Direction.Toggle)
			{
				EventDelegate.Add(tw.onFinished, OnFinished, true);
				tw.Toggle();
			}
			else
			{
				if (resetOnPlay || (resetIfDisabled && !tw.enabled))
				{
					tw.Play(forward);
					tw.ResetToBeginning();
				}
				EventDelegate.Add(tw.onFinished, OnFinished, true);
				tw.Play(forward);
			}
		}
	}

	void OnFinished()
	{
		if (--mActive != 0) return;

		UITweener tw = UITweener.current;
		if (tw != null && disableWhenFinished != DisableCondition.DoNotDisable)
		{
			Direction dir = tw.direction;
			if ((int)dir == (int)disableWhenFinished)
			{
				GameObject go = tweenTarget == null ? gameObject : tweenTarget;
				go.SetActive(false);
			}
		}

		// Unlike NGUI, this stub sets no UIPlayTween.current while onFinished runs.
		EventDelegate.Execute(onFinished);
	}
}
