/*
 * Drives a full-screen dim overlay, a loading panel with a bomb-shaped progress indicator, and a
 * weak-connection indicator. ShowLoadingPanel starts the bomb at 80% and ticks it upward on a
 * repeating invoke. The ticks stop counting once UpdateFullLoadingCircle sets 100%, and
 * HideLoadingPanel cancels them. The fades tween the color of dimBackground. When a tween
 * finishes, callbackEvent is raised with null, and a fade-out also hides the overlay and loading
 * text.
 */
using UnityEngine;
using System.Collections;
using System;

public class ScreenDim : MonoBehaviour 
{
	public GameObject dimBackground;
	public GameObject loadingText;	
	
	public GameObject loadingPanel;
	public UILabel percentLabel;
	public UITexture loadingBackground;
	public UITexture loadingBackgroundTitle;
	public UIAnchor loadingTextAnchor;	
	public UIAnchor progressBarAnchor;
	public UIAnchor loadingBackgroundAnchor;	
	public UIAnchor loadingBackgroundTitleAnchor;	
	public UIAnchor textAnchor;
	public UIAnchor textLabelAnchor;
	public UILabel textLabel;
	
	public UISprite loadingForeground;
	public LoadingBomb loadingBomb;
	
	private float fadeTime = 0.4f;
	
	public GameObject weakConnectionIndicator;
	private bool isShowingWeakConnection = false;
	private int countPercent;
	private bool fulledCircle = false;
	
	public event Action<string> callbackEvent;
	public void ShowLoadingPanel()
	{
		loadingPanel.SetActive(true);
		
		textAnchor.Init();
		textLabelAnchor.Init();
		loadingBomb.Init();
		
		loadingBomb.SetPercentage(.8f);
		
		countPercent = 0;
		fulledCircle = false;
		// The first tick comes after 0.5 s, and each tick adds 1%, so the bomb shows 90% after 5 s
		// and 100% after 10 s.
		InvokeRepeating("UpdateLoadingCircle",0.5f, 0.5f);
	}
	
	private void UpdateLoadingCircle()
	{
		if(!fulledCircle)
		{
			countPercent++;
			int newPercent = 80 + countPercent;
			loadingBomb.SetPercentage(newPercent/100f);
		}
	}
	
	public void UpdateFullLoadingCircle()
	{
		// Setting this flag makes later ticks skip their update, so the full circle is not
		// overwritten.
		fulledCircle = true;
		loadingBomb.SetPercentage(1f);
	}
	
	public void UpdateLoadingText(string text)
	{
		textLabel.text = text;
	}
	
	public void HideLoadingPanel()
	{
		CancelInvoke("UpdateLoadingCircle");
		
		// percentLabel and loadingForeground are reset to 80% separately from loadingBomb before
		// the panel is hidden.
		percentLabel.text = "80%";
		loadingForeground.fillAmount = .80f;
		
		loadingPanel.SetActive(false);
		
		StartCoroutine(UnloadResources());
	}
	
	private IEnumerator UnloadResources()
	{
		// The splash atlas and both background textures are unloaded only after a 2-second wait.
		yield return new WaitForSeconds(2f);
		AtlasManager.Instance.UnloadSplashScreen();
		Resources.UnloadAsset(loadingBackground.mainTexture);
		Resources.UnloadAsset(loadingBackgroundTitle.mainTexture);
	}
	
	public void ShowWeakConnection()
	{
		// The flag turns repeated calls into no-ops while the indicator is already showing.
		if(!isShowingWeakConnection)
		{
			isShowingWeakConnection = true;
			NGUITools.SetActive(weakConnectionIndicator, true);
		}
	}
	
	public void HideWeakConnection()
	{
		isShowingWeakConnection = false;
		NGUITools.SetActive(weakConnectionIndicator, false);
	}
	
	public void FadeIn(bool showLoading = false)
	{
		dimBackground.SetActive(true);
		
		if (showLoading)
		{
			UIManager.Instance.ShowLoadingIndicator();
			loadingText.SetActive(true);
		}
		else
		{
			loadingText.SetActive(false);
		}
		
		// This fades from clear to white over the default 0.4 s, while the overload below fades to
		// black unless isBlack is false.
		TweenColor tweenTarget = TweenColor.Begin(dimBackground, fadeTime, Color.white);
		tweenTarget.from = Color.clear;
		// Set replaces any earlier finish handlers on this tween, so only the fade-in callback
		// fires.
		EventDelegate.Set(tweenTarget.onFinished, EventFadeInCallback);
	}
	
	public void FadeIn(float afadeTime, bool showLoading = false, bool isBlack = true)
	{
		dimBackground.SetActive(true);
		
		if (showLoading)
		{
			UIManager.Instance.ShowLoadingIndicator();
			loadingText.SetActive(true);
		}
		else
		{
			loadingText.SetActive(false);
		}
		
		TweenColor tweenTarget = TweenColor.Begin(dimBackground, afadeTime, (isBlack ? Color.black : Color.white));
		tweenTarget.from = Color.clear;
		EventDelegate.Set(tweenTarget.onFinished, EventFadeInCallback);
	}
	
	private void EventFadeInCallback()
	{
		// Subscribers get null and are not removed here, so one handler fires after every fade-in
		// and fade-out.
		if (callbackEvent != null)
			callbackEvent(null);
	}
	
	private void EventFadeOutCallback()
	{
		// The overlay and loading text are deactivated only after the fade to clear has finished.
		dimBackground.SetActive(false);
		loadingText.SetActive(false);
		if (callbackEvent != null)
			callbackEvent(null);
	}
	
	public void FadeOut()
	{
		dimBackground.SetActive(true);
		
		// No from color is given, so the tween starts from the overlay's current color.
		TweenColor tweenTarget = TweenColor.Begin(dimBackground, fadeTime, Color.clear);
		EventDelegate.Set(tweenTarget.onFinished, EventFadeOutCallback);
	}
	
	public void FadeOut(float afadeTime)
	{
		dimBackground.SetActive(true);
		
		TweenColor tweenTarget = TweenColor.Begin(dimBackground, afadeTime, Color.clear);
		EventDelegate.Set(tweenTarget.onFinished, EventFadeOutCallback);
	}
	
	public void FadeOut(float afadeTime, float delay)
	{
		dimBackground.SetActive(true);
		
		TweenColor tweenTarget = TweenColor.Begin(dimBackground, afadeTime, Color.clear);
		// The fade waits for delay seconds before it starts, and the callback fires after the
		// delay plus afadeTime.
		tweenTarget.delay = delay;
		EventDelegate.Set(tweenTarget.onFinished, EventFadeOutCallback);
	}
}
