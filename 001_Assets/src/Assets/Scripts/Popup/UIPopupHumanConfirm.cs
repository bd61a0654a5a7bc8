using UnityEngine;

public class UIPopupHumanConfirm : Popup {
	public UISprite pearlSprite;
	public UIButtonMessage btnPearl;
	public UIButtonMessage btnStretchBackground;
	public UILabel clickNumber;
	public UIStretch stretchBackground;
	public UISprite countDownIconSprite;
	public UILabel clickOutMessage;

	private float x;
	private float y;
	private float idleTime;
	private float startTime;
	private int successClickNumb = 0;
	private int failClickNumb = 0;
	private int totalClick = 0;
	private bool clickable = false;
	private bool shouldCheckIdle = false;
	private bool isActive = false;
	private bool doingFadeOut = false;
	private float fadeTime = 0.3f;

	public void Init()
	{
		transform.localPosition = new Vector3(45000f, 0 , 0);
		pearlSprite.transform.localPosition = RandomPearlPosition ();
		btnPearl.target = gameObject;
		btnPearl.functionName = "EventPearlClick";
		btnStretchBackground.target = gameObject;
		btnStretchBackground.functionName = "EventClickOut";
		clickable = true;
		stretchBackground.Reset ();
		startTime = Time.realtimeSinceStartup;
		HideClickOutMessage ();
		shouldCheckIdle = true;
		Open ();
	}

	void Update () {
		if (shouldCheckIdle) {
			CheckIdleTime ();
			CountDown ();
		}
	}

	private Vector3 RandomPearlPosition () {
		x = Random.Range (-315f, 315f);
		y = Random.Range (-196f, 58f);
		return new Vector3(x, y, 0);
	}

	private void EventPearlClick () {
		if (clickable) {
			clickable = false;
			Click (true);
		}
	}

	private void EventClickOut () {
		clickable = false;
		Click (false);
	}

	private void Click (bool isPearl) {
		if (isPearl) {
			pearlSprite.transform.localPosition = RandomPearlPosition ();
			successClickNumb += 1;
			clickNumber.text = (successClickNumb + 1) + "/3";
		} else {
			FadeInClickOutMessage ();
			failClickNumb += 1;
		}

		totalClick = successClickNumb + failClickNumb;

		if (successClickNumb == GameConstants.AUTO_TAP_CLICK_PASS_NUMB) {
			AccountManager.AUTOTAP_CLICK_PEARL_SUCCESS_NUMB += 1;
			UIManager.CONTINUE_AUTO_TAP_CHECK = true;
			HUDUser.Instance.AddResource (HUDUser.UseResource.GEM, GameConstants.PEARL_REWARD_AUTOTAP_CHECK);
			AccountManager.SetLastRewardOnlineTime (SFSConnector.GetCurrentServerTime ());
			AccountManager.SetCheckOnlinePoint (SFSConnector.GetCurrentServerTime ());
			AccountManager.justAddPearlForPassedTest = true;
			try {
				if (HUDUser.Instance.isAnimateLevelUp) {
					UIManager.Instance.InvokeGainPearlAnimation ();
				} else {
					UIManager.Instance.GainPearlAnimation ();
				}
				GemTracking.AddGemUsed (GemTracking.ADD_PEARL_FROM_AUTOTAP, -GameConstants.PEARL_REWARD_AUTOTAP_CHECK,
				                        HUDUser.Instance.GetGem (), "");
			} catch (System.ArgumentNullException ex) {
				Debug.LogError ("ArgumentNullException " + ex);
			} catch (System.Exception ex2) {
				Debug.LogError ("Second ArgumentNullException " + ex2);
			}
			CloseNoAnimation (false, true, false);
			UIPopup.Instance.SetContent (UIPopup.PopupType.CLICK_PEARL_SUCCESS, null, null);
		} else if (totalClick >= GameConstants.AUTO_TAP_MAX_CLICK_NUMB) {
			FailTestAction ();
		}
		clickable = true;
	}

	private void CheckIdleTime () {
		idleTime = Time.realtimeSinceStartup - startTime;
		if (idleTime > GameConstants.MAX_IDLE_TIME_AUTO_TAP_CHECK) {
			FailTestAction();
		}
	}

	private void FailTestAction () {
		AccountManager.AUTOTAP_CLICK_PEARL_FAIL_NUMB += 1;
		try {
			Singleton<LogManager>.Instance.WriteLog ((int)LogManager.LogType.Auto_Tap, SFSConnector.GetCurrentServerTime (),
			                                         "pass: " + AccountManager.AUTOTAP_CLICK_PEARL_SUCCESS_NUMB + " | fail: " 
			                                         + AccountManager.AUTOTAP_CLICK_PEARL_FAIL_NUMB);
		} catch (System.ArgumentNullException ex) {
			Debug.LogError ("FailTestAction ArgumentNullException " + ex);
		} catch (System.Exception ex2) {
			Debug.LogError ("FailTestAction ArgumentNullException " + ex2);
		}
		AccountManager.AUTOTAP_CLICK_PEARL_SUCCESS_NUMB = 0;
		UIManager.CONTINUE_AUTO_TAP_CHECK = true;
		shouldCheckIdle = false;
		Debug.Log ("click failed, user got kick");
		CloseNoAnimation (false, true, false);
		AccountManager.kickOnlineTooLong = true;
		AccountManager.SetCheckOnlinePoint (SFSConnector.GetCurrentServerTime ());
		if (Global.isEditMode || Global.isViewingOther || FightScreen.isReplay) {
			SFSConnector.Self.PingKickOnlineTooLong (this.gameObject, "SaveAndKickCallback", "SaveAndKickCallback");
		} else {
			Manager.gameData.SaveWithCallback (this.gameObject, "SaveAndKickCallback", "SaveAndKickCallback");
		}
	}

	private void SaveAndKickCallback () {
		AccountManager.kickOnlineTooLong = false;
		if (SFSConnector.Self.IsWaitingForRestart () == true || SFSConnector.Self.IsRestarting () == true) {
			return;
		}			
		
		SFSConnector.Self.WaitForRestart ();
		SFSConnector.Self.Disconnect ();
#if UNITY_ANDROID
		if (Application.platform == RuntimePlatform.Android) {
			CustomAlertManager.alertButtonClickedEvent += Director.Instance.ScheduleRestartGame;
			MyAndroidPlugins.ShowAlert (
				Localization.instance.Get ("TextTakeBreak"),
				Localization.instance.Get ("TextOnlineTooLongFailTest"),
				Localization.instance.Get ("BtnReload")
				);
		}
#endif
	}

	private void CountDown () {
		if (countDownIconSprite.fillAmount > 0) {
			countDownIconSprite.fillAmount -= 1f/GameConstants.MAX_IDLE_TIME_AUTO_TAP_CHECK * Time.deltaTime;
		}
	}

	private void FadeInClickOutMessage () {
		if (!isActive) {
			if (doingFadeOut) {
				doingFadeOut = false;
				CancelInvoke("HideClickOutMessage");
			}
			
			Show();
			isActive = true;
			
			clickOutMessage.alpha = 0;
			TweenAlpha alpha = TweenAlpha.Begin(clickOutMessage.gameObject, fadeTime, 1f);
			alpha.from = 0;
			
			CancelInvoke("FadeOutClickOutMessage");
			Invoke("FadeOutClickOutMessage", 3);
		}
	}

	private void FadeOutClickOutMessage () {
		doingFadeOut = true;
		isActive = false;
		TweenAlpha alpha = TweenAlpha.Begin(clickOutMessage.gameObject, fadeTime, 0f);
		alpha.from = 1;
	}

	private void Show () {
		clickOutMessage.enabled = true;
		isActive = true;
	}

	private void HideClickOutMessage () {
		CancelInvoke("HideClickOutMessage");
		doingFadeOut = false;
		clickOutMessage.enabled = false;
		isActive = false;
	}

	public override void HandleClosePopupCallback ()
	{		
		UIPopup.Instance.EnableDimFunction ();
		shouldCheckIdle = false;
		base.HandleClosePopupCallback ();	
		GameObject.Destroy (this.gameObject);
		UIPopup.Instance.popupHumanConfirm = null;
	}
	
	public override void ClosePopupByBtnBack ()
	{
	}
}
