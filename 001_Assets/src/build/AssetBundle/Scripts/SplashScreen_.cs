/*
 * Runs the startup loading screen. Awake sets up server config, shared objects and references, and
 * Init loads the Loading prefab, either starts the logo animation chain or skips it, and registers
 * with the bundle manager. When the logo chain reaches EventFadeOutLogoAnimation, GetResourceFiles
 * asks the server for resource data with a timeout and handles maintenance, invalid-version or
 * update replies. FinishedLoginSfs then waits for login before opening the language popup or
 * calling ChangeLoadingBackground, which starts bundle download and the loading tween. Update
 * polls bundle, chapter, animation, server-time, account and language flags, and once all of them
 * hold it tweens the bar and switches to the game screen.
 */
using System;
using UnityEngine;
using System.Collections;
using Proxy;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GameAnalyticsSDK;

public class SplashScreen : BaseScreen
{	
	/// <summary>
	/// Given in seconds and compared against Time.time in GetResourceFiles.
	/// </summary>
	private const float BALANCER_TIMEOUT = 60f;
	private UnityEngine.AsyncOperation async;
	private UISprite progressBar;
	private UILabel percentLabel;
	public UILabel loadingLabel;
	/// <summary>
	/// Static so it can be set before this screen is created. Init reads it and clears it, so it
	/// skips the logo only once.
	/// </summary>
	public static bool SkipDortefenScreen;
	public bool isFinishedLogoAnimation;
	private bool shouldSkipLogoAnimation;
	/// <summary>
	/// Cleared in Update as soon as the final tween starts, so the switch to the game screen begins
	/// only once.
	/// </summary>
	private bool shouldSwitchScene = true;
	private UIPopupLanguage popupLanguage;
	private Transform loadingTransform;
	private Transform logoTransform;
	private UIPlayTween loadingPlayTween;
	private GameObject logoBackground;
	private UITexture loadingBackground;
	private UITexture loadingBackgroundTitle;
	private UITexture logo;
	public bool isFinishedLoadingAnimation;
	private ChapterManager chapterManager;
	private float resourcesRequestStartAt;
	private GameObject loadingComicText;
	private UIAnchor percentLabelAnchor;
	private UIAnchor progressBarAnchor;
	private UIAnchor loadingBackgroundAnchor;
	private UIAnchor loadingBackgroundTextAnchor;
	public UILabel downloadingBarText;
	public UILabel notEnoughSpaceLabel;
	private GameObject dortefenLogoAnimation;
	public LoadingBomb loadingBomb;
	public bool selectedLanguage = true;
	private int? runningScene;
	/// <summary>
	/// Holds the last bar value reported, so the final tween in Update starts from where the bar
	/// already is.
	/// </summary>
	private float tempCount = 0;
	private GameObject solberenAnimation;

	public override void Awake()
	{
		base.Awake();
		
		ServerConfig.Init();

		Global.isTablet = Utils.IsTablet();

		// Common is instantiated only if no object of that name exists yet.
		if(GameObject.Find("Common") == null)
		{
			GameObject commonGameObject = (GameObject) Instantiate(Resources.Load (prefabPath +"Engine/Common"));
			commonGameObject.name = "Common";
		}
		
		// An AudioListener is created only when none is found.
		AudioListener al = FindObjectOfType (typeof(AudioListener)) as AudioListener;
		if(al == null) {
			new GameObject("Listener", typeof(AudioListener));
		}	

		PrefabReference.Init();
		EffectReference.Init();
		AudioReference.Init();
	}

	public override void Init (params object[] inputs)
	{
		Global.shouldPlayComic = false;
		MyAdjust.Instance.EventLogin();
		GameAnalytics.NewDesignEvent("Game Start");
			
		base.Init(inputs);

		MyPoolManager.Init();

		FightScreen.ResetStaticVars();

		Global.backFromFight = false;
		
		child = (GameObject) Instantiate(Resources.Load (prefabPath +"Loading"));
		child.name = "Loading";

		chapterManager = child.GetComponent<ChapterManager>();
		loadingTransform = child.transform.Find("Camera/Anchor/Panel/Bottom");
		loadingBackground = loadingTransform.Find("LoadingBarBackground").GetComponent<UITexture>();
		loadingBackgroundTitle = loadingTransform.Find("LoadingBackgroundTitle").GetComponent<UITexture>();
		loadingPlayTween = loadingTransform.GetComponent<UIPlayTween>();
		logoTransform = child.transform.Find("Camera/Anchor/Panel/MasterLogo");
		dortefenLogoAnimation = child.transform.Find("Camera/Anchor/Panel/MasterLogo/LogoAnimation").gameObject;
		solberenAnimation = child.transform.Find("Camera/Anchor/Panel/MasterLogo/SolberenAnimation").gameObject;
		logoBackground = logoTransform.Find ("Background").gameObject;

		// The logo background is black when the logo is skipped and white otherwise.
		if(SkipDortefenScreen)
		{
			logoBackground.GetComponent<UISprite>().color = Color.black;
		}
		else
		{
			logoBackground.GetComponent<UISprite>().color = Color.white;
		}

		popupLanguage = child.transform.Find("Camera/Anchor/PopupLanguage").GetComponent<UIPopupLanguage>();
		loadingBomb = child.transform.Find("Camera/Anchor/Panel/Bottom/LoadingBomb").GetComponent<LoadingBomb>();
		loadingBomb.Init();

		loadingLabel = child.transform.Find("Camera/Anchor/Panel/Label").GetComponent<UILabel>();
		notEnoughSpaceLabel = child.transform.Find("Camera/Anchor/Panel/NotEnoughSpaceLabel").GetComponent<UILabel>();
		notEnoughSpaceLabel.gameObject.SetActive(false);
		downloadingBarText = child.transform.Find("Camera/Anchor/Panel/Bottom/TextAnchor/Label").GetComponent<UILabel>();

		Utils.SetParent(thisTransform, child.transform);
		
		child.transform.Find("Camera/Anchor/Panel").GetComponent<LoadingScript>().Init();
		loadingComicText = child.transform.Find("Camera/Anchor/Panel/LoadingComicText").gameObject;
		
		NGUITools.SetActive(loadingLabel.gameObject, false);
		// On the skip path the resource request starts at once, and shouldSkipLogoAnimation makes
		// FinishedLoginSfs go straight to the language or background step. Otherwise TweenLogo
		// runs after 0.5 s, StartSolberenAnimation after another 1.2 s, and
		// EventFadeOutLogoAnimation 1.2 s after that, about 2.9 s after Init.
		if(SkipDortefenScreen)
		{
			SkipDortefenScreen = false;
			shouldSkipLogoAnimation = true;
			EventFadeOutLogoAnimation();
			loadingComicText.SetActive(true);
		}
		else
		{
			loadingComicText.SetActive(false);
			Invoke("TweenLogo", 0.5f);
		}
			

		// When the source file has changed, the popup is shown and the app quits after 3 s. The
		// return skips bundle setup and the audio settings.
		if(Global.sourceFileChanged)
		{
			DisplaySourceFileChanged();
			return;
		}
		else
		{
			BundleManager.Init();
			// HandleOnCompleteBundle unsubscribes itself when it fires.
			BundleManager.OnComplete += HandleOnCompleteBundle;
		}

		try
		{
			// Missing sound or music preferences default to full volume, 1.0.
			if (PlayerPrefs.HasKey("sound"))
			{
				AudioManager.Instance.sound = PlayerPrefs.GetFloat("sound");
			}
			else
			{
				AudioManager.Instance.sound = 1.0f;
			}
			if (PlayerPrefs.HasKey("music"))
			{
				AudioManager.Instance.music  = PlayerPrefs.GetFloat("music");
			}
			else
			{
				AudioManager.Instance.music = 1.0f;
			}

			Singleton<LogManager>.Instance.SendLog();
		}
		catch (ArgumentNullException ex)
		{
			Debug.LogError("ArgumentNullException " + ex.ToString());
		}
		catch (Exception ex)
		{
			Debug.LogError("Second ArgumentNullException " + ex.ToString());
		}
	}

	

	IEnumerator GetResourceFiles()
	{
		// The clean check only runs when the stored version differs from the server's version.
		if(String.Compare(ChapterManager.LastVersion, ServerConfig.Instance.Version) != 0)
		{
			Match m = Regex.Match (ChapterManager.LastVersion, @"^(?<year>\d+)\.(?<month>\d+)\.(?<day>\d+)(\.(?<server>\w+))?$");

			int forceClean = 20140325;
			int year = 2014;
			int month = 3;
			int day = 25;
			// int.TryParse writes 0 when it fails, so the defaults above are overwritten. A
			// LastVersion that does not match the pattern gives version 0, which is at or below
			// forceClean.
			int.TryParse(m.Groups["year"].Value, out year);
			int.TryParse(m.Groups["month"].Value, out month);
			int.TryParse(m.Groups["day"].Value, out day);
			// For example, "1.2.3" gives (1*100+2)*100+3 = 10203. Any ".server" suffix is ignored.
			int version = (year*100+month)*100+day;    // yyyymmdd

			// The new version is stored before the comparison, so the cache clean runs at most
			// once per version change.
			ChapterManager.LastVersion = ServerConfig.Instance.Version;

			if(version <= forceClean)
			{
				Caching.CleanCache();
			}
		}

		WWW www = WebBrowser.SendRequest(new Games.Web.RequestInfor
		                                 {
			url = ServerConfig.Instance.GetResourcesRequestUrl(TextFileManager.GetAssetChecksum().ToString()),
			method = Games.Web.HttpRequestMethod.Get
		},
		                                 null);
		
		resourcesRequestStartAt = Time.time;
		// The request is polled once per frame. After BALANCER_TIMEOUT seconds both
		// connection-failure handlers run and the coroutine ends.
		while(!www.isDone)
		{
			if(Time.time - resourcesRequestStartAt > BALANCER_TIMEOUT)
			{
				SFSConnector.Self.ForceHandleConnectionFailed();
				SFSConnector.Self.HandleConnectionFailed();
				yield break;
			}
			yield return null;
		}
		
		if(www.isDone && string.IsNullOrEmpty(www.error))
		{
			try
			{
				string decryptedData = StringCompressor.Decompress(www.text);
				
				Boomlagoon.JSON.JSONObject json;
				json = Boomlagoon.JSON.JSONObject.Parse(decryptedData);
				
				// Error code 101 shows the maintenance text, 22 stores the app URL and reports an
				// invalid version, and any other code applies the returned resources.
				int errorCode = json.GetInt("errorCode");
				if(errorCode == 101)
				{
					Localization.instance.Init();
					loadingLabel.gameObject.SetActive(true);
	                loadingLabel.color = Color.black;
	                loadingLabel.effectStyle = UILabel.Effect.None;
					
					string maintainTimeString = json.GetString("maintainTime");
					string sTimeString = json.ContainsKey("st") ? json.GetString("st") : string.Empty;

					// If either time string is missing, the generic maintenance text is shown
					// without a countdown.
					if (maintainTimeString == string.Empty || maintainTimeString == string.Empty || sTimeString == string.Empty)
					{
						loadingLabel.text = Localization.instance.Get("SERVER_UNDER_MAINTAINANCE");
					}
					else

					{
						System.DateTime currentUTCtime = Convert.ToDateTime(sTimeString);
						System.DateTime maintainTime = Convert.ToDateTime(maintainTimeString);
						
						
						TimeSpan ts = maintainTime.Subtract (currentUTCtime);
						// The remaining time is rounded up, so 4.2 minutes shows as 5.
						int maintainMinutes = (int) Math.Ceiling(ts.TotalMinutes);
						
						Debug.Log("## " + currentUTCtime + " " + maintainTime + " |||||||| " + maintainMinutes);
						
						string timeText = StringProcessor.GetProcessString("SERVER_UNDER_MAINTAINANCE_WITH_TIME",
						                                                   new string[] { "time" },
						                                                   new string[] { maintainMinutes.ToString() } 
						                                                   );
						// The generic text is used when the processed string comes back equal to
						// its key, or when the time has already passed.
						if(timeText == "SERVER_UNDER_MAINTAINANCE_WITH_TIME" || maintainMinutes <= 0)
						{
							timeText = Localization.instance.Get("SERVER_UNDER_MAINTAINANCE");
						}
	                
						loadingLabel.text = timeText;
					}
				}
				else if(errorCode == 22)
				{
					loadingLabel.gameObject.SetActive(false);
					//Update server app url

					ServerConfig.Instance.SetAppStoreUrl(json.GetString("appUrl"));
					
					Localization.instance.Init();

					SFSConnector.Self.HandleInvalidVersion();
				}
				else
				{
					loadingLabel.gameObject.SetActive(false);
					// A false result from UpdateAsset takes the same connection-failure path as a
					// timeout.
					if(TextFileManager.UpdateAsset(json.GetObject ("resources")))
					{
						SFSConnector.Self.Init();
						
						Localization.instance.Init();
					}
					else
					{
						SFSConnector.Self.ForceHandleConnectionFailed();
						SFSConnector.Self.HandleConnectionFailed();
						yield break;
					}
				}

				// Reached after the 101 and 22 branches as well as after a successful update, so
				// in each of them the bundle info loads and the login wait starts.
				BundleManager.LoadBundleInfor();
				
				notEnoughSpaceLabel.gameObject.SetActive(false);

				StartCoroutine(FinishedLoginSfs());
			}
			catch (Exception e)
			{
				Debug.Log(String.Format ("Failed to update resource files: '{0}'", e.Message));

				SFSConnector.Self.ForceHandleConnectionFailed();
				SFSConnector.Self.HandleConnectionFailed();
				yield break;
			}

		}
		else
		{
			SFSConnector.Self.ForceHandleConnectionFailed();
			SFSConnector.Self.HandleConnectionFailed();
			yield break;
		}
	}
	
	private void TweenLogo()
	{
		AudioManager.Instance.PlaySound("logoSound", 1.0f);

		NGUITools.SetActive(dortefenLogoAnimation, true);
		
		Invoke("StartSolberenAnimation", 1.2f);
		Invoke("HideDortefenLogo", 1.0f);
	}	

	private void HideDortefenLogo()
	{
		// Fades three parts of the first logo to alpha 0 over 0.1 s, just before
		// StartSolberenAnimation hides the whole animation.
		TweenAlpha a = TweenAlpha.Begin(logoTransform.Find ("LogoAnimation/Dortefen").gameObject, 0.1f, 0f);
		TweenAlpha b = TweenAlpha.Begin(logoTransform.Find ("LogoAnimation/Moving/Bulb").gameObject, 0.1f, 0f);
		TweenAlpha c = TweenAlpha.Begin(logoTransform.Find ("LogoAnimation/Moving/Mask").gameObject, 0.1f, 0f);
	}


	private void StartSolberenAnimation()
	{
		NGUITools.SetActive(dortefenLogoAnimation, false);

		NGUITools.SetActive(solberenAnimation, true);


		AudioManager.Instance.PlaySound("solberenLogoSound", 1.0f);


		Invoke("EventFadeOutLogoAnimation", 1.2f);
	}

	public void ChangeLoadingBackground()
	{
		AtlasManager.Instance.InitLoadingBackground();

		// Language is English == text image always on screen.
		if(Localization.instance.currentLanguage == "English")
		{
			NGUITools.SetActive(loadingBackgroundTitle.gameObject, true);
			NGUITools.SetActive(Director.Instance.screenDim.loadingBackgroundTitle.gameObject, true);
		}
		else
		{
			NGUITools.SetActive(loadingBackgroundTitle.gameObject, false);
			NGUITools.SetActive(Director.Instance.screenDim.loadingBackgroundTitle.gameObject, false);
		}
		// Language is English == text image always on screen.

		loadingBackground.mainTexture = AtlasManager.Instance.splashBackground;
		Director.Instance.screenDim.loadingBackground.mainTexture = AtlasManager.Instance.splashBackground;
		
		BundleManager.StartupDownload();
		// Bundle download starts here. If a chapter is still running, the loading tween waits for
		// onChapterCompleted, and the server is pinged every 90 s while logged in.
		BundleManager.OnComplete += (sender, e) => {if(BundleManager.IsLoaded)
			{
			}
		};

		chapterManager.Init();
		if(ChapterManager.IsRunning == false)
		{
			StartDownloadBundle();
		}
		else
		{
			loadingComicText.SetActive(false);
			// The delegate is set to null before adding, so StartDownloadBundle ends up as its
			// only handler.
			ChapterManager.onChapterCompleted = null;
			ChapterManager.onChapterCompleted += StartDownloadBundle;
			InvokeRepeating("Ping", 90f, 90f);
		}
	}

	void Ping()
	{
		if(SFSConnector.Self != null && SFSConnector.Self.IsLoggedIn())
		{
			SFSConnector.Self.Ping();
		}
	}
	
	public void StartDownloadBundle()
	{
		// Unsubscribes so a later chapter completion does not start the loading tween again.
		ChapterManager.onChapterCompleted -=  StartDownloadBundle;
		GameAnalytics.NewDesignEvent("Loading Screen Started");
		EventDelegate.Add(loadingPlayTween.onFinished, new EventDelegate.Callback(EventFinishLoadingAnimation));
		loadingPlayTween.Play(true);

		loadingBomb.Init();
		downloadingBarText.text = Localization.instance.Get("Connecting_To_Server");

		EventDelegate.Add(loadingPlayTween.onFinished, new EventDelegate.Callback(EventFinishLoadingAnimation));
		
		AudioManager.Instance.PlayLoading("loadingMusic");
	}

	private void EventFinishLoadingAnimation()
	{
		isFinishedLoadingAnimation = true;
	}
	
	private void EventFadeOutLogoAnimation()
	{
		// The guard lets only the first call start the resource request, whichever path reaches
		// it.
		if(isFinishedLogoAnimation == false)
		{
			isFinishedLogoAnimation = true;
			StartCoroutine(GetResourceFiles());
		}
	}

	private void EventFadeOutLogoAnimationCallback()
	{
		// Fades the logo background and five animation parts to black in 0.2 s. Only tween a's
		// completion continues the chain.
		TweenColor a = TweenColor.Begin(logoBackground, 0.2f, Color.black);
		TweenColor b = TweenColor.Begin(solberenAnimation.transform.Find("FullLogo").gameObject, 0.2f, Color.black);
		TweenColor c = TweenColor.Begin(solberenAnimation.transform.Find("LeftCover").gameObject, 0.2f, Color.black);
		TweenColor d = TweenColor.Begin(solberenAnimation.transform.Find("RightCover").gameObject, 0.2f, Color.black);
		TweenColor e = TweenColor.Begin(solberenAnimation.transform.Find("TextImage").gameObject, 0.2f, Color.black);
		TweenColor g = TweenColor.Begin(solberenAnimation.transform.Find("SmallLogo").gameObject, 0.2f, Color.black);

		EventDelegate.Add(a.onFinished, new EventDelegate.Callback(EventFinishLogoAnimation));
	}

	private void EventFinishLogoAnimation()
	{
		NGUITools.SetActive(logoTransform.gameObject, false);
		Invoke("EventFinishLogoAnimationCallback", 0.1f);
	}

	public override void UpdateLoadingBombProgress (float val)
	{
		// tempCount keeps the value so the final tween in Update can start from it.
		tempCount = val;
		loadingBomb.SetPercentage(val);
	}

	private void EventFinishLogoAnimationCallback()
	{
		// The language popup opens for a new game or when no language has been chosen. Otherwise
		// the loading background and download start.
		if(SFSConnector.Self.IsNewGame())
		{
			OpenPopupLanguage();
		}
		else
		{
			if(AccountManager.IsSelectedLanguage() == false)
			{
				OpenPopupLanguage();
			}
			else
			{
				ChangeLoadingBackground();
			}
		}
	}

	IEnumerator FinishedLoginSfs()
	{
		// Checks the login once per frame and does not time out.
		while(!SFSConnector.Self.IsLoggedIn())
		{
			yield return null;
		}
		
		if (shouldSkipLogoAnimation)
		{
			EventFinishLogoAnimationCallback();
		}
		else
		{
			EventFadeOutLogoAnimationCallback();
		}
	}
	
	private void HandleOnCompleteBundle(object obj, EventArgs e)
	{
		// Unsubscribes so this handler runs once. If the connection is gone by then, a restart is
		// requested.
		BundleManager.OnComplete -= HandleOnCompleteBundle;
		BundleManager.downloadingBundles = false;

		if(SFSConnector.Self.IsConnected() == false)
		{
			SFSConnector.Self.RestartGame(Localization.instance.Get("TextYes"));
			SFSConnector.Self.WaitForRestart();
		}
	}

	public void OpenPopupLanguage()
	{
		popupLanguage.Init();
	}

	void OnApplicationPause(bool pause) {
		if(pause){
			// Only records the scene index on pause, and nothing in this class reads it back.
			runningScene = Application.loadedLevel;
			Debug.Log("============Pause==========1============");
		}else{
			Debug.Log("============Resume===========1===========");
		}
	}
	
	public void DisplaySourceFileChanged()
	{
		NGUITools.SetActive(child.transform.Find("Camera/Anchor/Panel/Bottom/PopupDataChanged").gameObject, true);
		if(progressBar != null)
			NGUITools.SetActive(progressBar.gameObject, false);	
		StartCoroutine(ForceQuit());
	}
	
	IEnumerator ForceQuit()
	{
		yield return new WaitForSeconds(3f);
		Application.Quit();
	}
	
	IEnumerator SwitchToGameScreen()
	{
		// Stops the repeating ping before leaving the splash screen.
		if(IsInvoking("Ping"))
			CancelInvoke("Ping");

		yield return new WaitForSeconds (0.1f);

		AudioManager.Instance.FadeOutLoadingMusic();

		Director.Instance.SwitchToGameScreen();
	}

	private void DoUpdateProgress(float amount)
	{
		loadingBomb.SetPercentage(amount);
	}

	private void EventFinishFadeOutLoading(string data)
	{
		// Unsubscribes so the screen dim callback triggers the switch only once.
		Director.Instance.screenDim.callbackEvent -= EventFinishFadeOutLoading;
		StartCoroutine(SwitchToGameScreen ());
	}

	private void DoUpdateProgressComplete()
	{
		loadingBomb.SetPercentage(0.8f); // Force print the last line to bar
		Director.Instance.screenDim.ShowLoadingPanel();
		StartCoroutine(SwitchToGameScreen ());
	}

	void Update()
	{
		if(shouldSwitchScene)
		{
			// Loading moves on only when bundles are loaded, no chapter is running, the loading
			// tween has finished, server time and account data are present, and a language is
			// selected.
			if(BundleManager.IsLoaded && ChapterManager.IsRunning == false && isFinishedLoadingAnimation)
			{
				if(SFSConnector.serverTime != null && AccountManager.isDataLoaded && selectedLanguage)
				{
					shouldSwitchScene = false;
					downloadingBarText.text = Localization.instance.Get("LoadingBarText_loadingData");
					// Tweens the bar from its last value to 0.8 over 0.2 s, then shows the loading
					// panel and switches screens.
					LeanTween.value(this.gameObject, DoUpdateProgress, tempCount, 0.8f, 0.2f).setOnComplete(DoUpdateProgressComplete);
				}
			}
		}

		if(async != null)
		{
			// At 0.9 or more the bar is filled and activation is allowed. Below that, progress is
			// mapped to the upper half, so 0.4 gives a fill of 0.7 and "70%".
			if(async.progress >= 0.9f)
			{
				progressBar.fillAmount = 1;
				async.allowSceneActivation = true;
			}
			else
			{
				progressBar.fillAmount = async.progress * 0.5f + 0.5f;
				percentLabel.text = (int)(async.progress * 50) + 50 + "%";
			}
		}
	}
}
