/*
 * A language-choice popup. Init points the Arabic and English buttons of both the tablet and phone
 * layouts at ChangeLanguage, fades the popup in and shows only the layout for the device type. A
 * button press sets, logs and saves the language, fades out and notifies an optional handler. When
 * the fade ends, the splash screen is told the language is chosen and the popup hides.
 */
using UnityEngine;
using GameAnalyticsSDK;

public class UIPopupLanguage : MonoBehaviour {
	
	private UIButtonMessage  btn;
	
	public Transform thisTransform;
	
	public GameObject onLanguageSelectedHandler;
	public string	  onLanguageSelectedFunction;

	public UIFont arabicFont;
	public UIFont englishFont;
	public UIFont fontReference;

	public void Init(){
		thisTransform = transform;

		// The button's object name becomes the language name, so these children must be named as
		// Localization languages.
		btn = thisTransform.Find("LanguageList/Arab").gameObject.GetComponent<UIButtonMessage>();
		btn.target = this.gameObject;
		btn.functionName = "ChangeLanguage";
		
		
		btn = thisTransform.Find("LanguageList/English").gameObject.GetComponent<UIButtonMessage>();
		btn.target = this.gameObject;
		btn.functionName = "ChangeLanguage";
		
		
		btn = thisTransform.Find("LanguageListIphone/Arab").gameObject.GetComponent<UIButtonMessage>();
		btn.target = this.gameObject;
		btn.functionName = "ChangeLanguage";
		
		
		btn = thisTransform.Find("LanguageListIphone/English").gameObject.GetComponent<UIButtonMessage>();
		btn.target = this.gameObject;
		btn.functionName = "ChangeLanguage";
		
		
		NGUITools.SetActive( this.gameObject, true);
		
		// Setting from after Begin makes the 0.2s fade start fully transparent.
		TweenAlpha tweenAlpha = TweenAlpha.Begin( this.gameObject, 0.2f, 1.0f);
		tweenAlpha.from = 0.0f;
		
		GameObject langhuageListObj = thisTransform.Find("LanguageList").gameObject;
		GameObject langhuageListIphoneObj = thisTransform.Find("LanguageListIphone").gameObject;
		
		if( Global.isTablet)
		{
			langhuageListObj.SetActive( true);
			langhuageListIphoneObj.SetActive( false);
		}
		else
		{
			langhuageListObj.SetActive( false);
			langhuageListIphoneObj.SetActive( true);
		}
	}

	void ChangeLanguage( GameObject obj)
	{
		Localization.instance.currentLanguage = obj.name;

		// Any name other than "English" is logged as Arabic.
		if( Localization.instance.currentLanguage == "English")
		{
			GameAnalytics.NewDesignEvent("First Game English Selected");
		}
		else
		{
			GameAnalytics.NewDesignEvent("First Game Arabic Selected");
		}

		AccountManager.SaveSelectedLanguage(true);

		PlayerPrefs.SetString("Language", obj.name);
		AccountManager.SavedLanguage = obj.name;
		
		TweenAlpha tweenAlpha = TweenAlpha.Begin( this.gameObject, 0.2f, 0.0f);
		tweenAlpha.from = 1.0f;
		
		EventDelegate.Add( tweenAlpha.onFinished, FinishedChooseLanguage);
		
		if(onLanguageSelectedHandler != null && !string.IsNullOrEmpty(onLanguageSelectedFunction))
		{
			// The handler gets this popup's transform, and DontRequireReceiver allows a handler
			// without that method.
			onLanguageSelectedHandler.SendMessage(onLanguageSelectedFunction, transform, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Runs only after the fade-out and requires the current screen to be a SplashScreen.
	/// </summary>
	void FinishedChooseLanguage()
	{
		(Director.Instance.currentScreen as SplashScreen).selectedLanguage = true;
		(Director.Instance.currentScreen as SplashScreen).ChangeLoadingBackground();	//Reload the background sprite
		NGUITools.SetActive( this.gameObject, false);
	}

}
