/*
 * Drives the comic reader of a chapter and its start and end. Touches move a text camera and a
 * comic camera between pages with LeanTween. OnPress(true) records where the gesture starts,
 * OnDrag tracks its direction and drags the cameras, and OnPress(false) picks a tap, swipe, cancel
 * or end-of-comic fade. Completion handlers are scheduled with Invoke; they clear IsTransition,
 * stream comic textures in and out, and update the progress bar. Music runs through the
 * chapterSoundResults list, and _OnFadeOutComplete tears the reader down before calling
 * FinishedAction.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using TNetworkProtoV3;
using MTools;
using JsonFx.Json;
using CustomLog;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public sealed partial class ChapterManager : MonoBehaviour {
	#region Touch
	/// <summary>
	/// Handles press and release. A press records the start values that OnDrag and the release
	/// branch compare against. A release chooses among snapping back, advancing a page, or fading
	/// out the whole comic.
	/// </summary>
	private void OnPress(bool pressed) {
		this.lastDelta = Vector2.zero;
		// While a tween is running, touches are ignored, and a zero scale stops the draggable
		// camera from following the finger.
		if (IsTransition) {
			IsDragging = false;
			this.DraggableTextCamera.scale = Vector2.zero;
		}
		else if (pressed) {
			// A non-zero x scale with zero y lets the draggable text camera follow horizontal
			// movement only.
			this.DraggableTextCamera.scale = new Vector2(1f * uiRoot.pixelSizeAdjustment, 0);
			IsDragging = true;
			IsTapping = true;
			ComputeComicPage ();
			// LastTouchX of -1 tells OnDrag that no earlier sample exists for detecting a change
			// of direction.
			LastTouchX = -1;
			LastDeltaX = 0;
			BeginTouchX = UICamera.lastTouchPosition.x;
			LastPressed = Time.realtimeSinceStartup;
		}
		else {
			(this.DraggableTextCamera as DraggableCameraStoryText).canDrag = false;
			// A release after movement that never registered a forward drag clears the flag and
			// returns without any page decision.
			if (!hasDraggedToNextComic && hasMoved) {
				hasMoved = false;
				return;
			}
			hasMoved = false;
			hasDraggedToNextComic = false;
			if (IsDragging) {
				float deltaX = UICamera.lastTouchPosition.x - BeginTouchX;
				bool transition = false;
				bool cancelTransit = false;
				// BeginTouchX is -1 when no press start is recorded, for example after
				// OnTextTransitionComplete reset it, so the pages snap back.
				if (BeginTouchX >= 0) {
					if (IsTapping) {	//Process Tapping Events
						// Tap zones leave a 100 px dead band around the screen centre. On a 1080
						// px screen, taps below x=490 are left, taps above 590 are right, and taps
						// in between cancel. Reversed text advances on left taps, normal text on
						// right taps.
						if (UICamera.lastTouchPosition.x < Screen.width / 2 - 50) {
							transition = (IsReversedText == true);
						}
						else if (UICamera.lastTouchPosition.x > Screen.width / 2 + 50) {
							transition = (IsReversedText != true);
						}
						else {
							cancelTransit = true;
						}
					}
					else {	//Process Swiping Event
						this.DraggableTextCamera.scale = new Vector2(1f * uiRoot.pixelSizeAdjustment, 0);

						// deltaX is measured from BeginTouchX, which OnDrag may have moved to the
						// point where the finger turned. A swipe shorter than minSwipe either way
						// still sets transition.
						if (deltaX > minSwipe) {
							transition = (IsReversedText == true);
						}
						else if (deltaX < -minSwipe) {
							transition = (IsReversedText != true);
						}
						else {
							transition = true;
						}

						IsDragging = false;
						BeginTextCameraX = 0;
						BeginComicCameraX = 0;
						BeginTouchX = -1;
					}
				}
				else {
					cancelTransit = true;
				}
				
				// Eases both cameras back to their current pages. OnTextTransitionComplete is
				// invoked after ComicTimes + ComicDelay to clear the drag state.
				if (cancelTransit) {
					if (CurrentTextPage != null) {
						IsTransition = true;
						Invoke("OnTextTransitionComplete", ComicTimes + ComicDelay);
						LeanTween.moveX(TextCamera.gameObject, CurrentTextPage.position.x, ComicTimes, new Hashtable { { "ease", LeanTweenType.easeOutQuad } });
					}
					if (CurrentComicPage != null) {
						LeanTween.moveX(ComicCamera.gameObject, CurrentComicPage.position.x, ComicTimes, new Hashtable { { "ease", LeanTweenType.easeOutQuad } });
					}
				}
				else if (transition) {
					// A missing NextComicPage means the last page was reached, so the else branch
					// fades out the whole comic.
					if (NextComicPage != null) {
						// Builds keys such as "Page03" for NextComic 3.
						string index = "Page" + NextComic.ToString("00");
						ComicInfor comicinfo = CurrentActionParams.ContainsKey(index) ? CurrentActionParams[index] as ComicInfor : null;
						// Music switches only when OverallTextIndex has passed the index of the
						// last switch, so each text position triggers at most one change. The
						// index checks keep NextText inside Texts.
						if (OverallTextIndex > CurrentMusic && comicinfo != null && comicinfo.Texts != null && comicinfo.Texts.Count > 0 && NextText >= 0 && NextText < comicinfo.Texts.Count && !string.IsNullOrEmpty(comicinfo.Texts[NextText].Music)) {
							StartCoroutine(_SwitchMusic(comicinfo.Texts[NextText].Music, true, comicinfo.Texts[NextText].Transition));
							CurrentMusic = OverallTextIndex;
						}
						
						if (NextTextPage != null) {
							IsTransition = true;
							// OverallTextIndex is clamped to TextCount because
							// OnTextTransitionComplete divides it by TextCount to fill the
							// progress bar.
							OverallTextIndex++;
							if (OverallTextIndex > TextCount)
								OverallTextIndex = TextCount;
							Invoke("OnTextTransitionComplete", ComicTimes + ComicDelay);
							LeanTween.moveX(TextCamera.gameObject, NextTextPage.position.x, ComicTimes, new Hashtable { { "ease", LeanTweenType.easeOutQuad } });
							CurrentText = NextText;
						}

						// When the comic page changes, OnNextPageTransitionComplete later preloads
						// the following page and unloads an old one. Leaving page 0 also sends the
						// comic character off.
						if (CurrentComic != NextComic) {
							if (CurrentComic == 0)
								StartCoroutine(_ShowComicCharacter(false));

							Invoke("OnNextPageTransitionComplete", ComicTimes + ComicDelay);

							LeanTween.moveX(ComicCamera.gameObject, NextComicPage.position.x, ComicTimes, new Hashtable { { "ease", LeanTweenType.easeOutQuad } });

							CurrentComic = NextComic;
						}
						else {
							LeanTween.moveX(ComicCamera.gameObject, CurrentComicPage.position.x, ComicTimes);
						}
					}
					else {
						// IsTransition stays true here, so touches are ignored until the chapter
						// is torn down.
						IsTransition = true;

						if (Director.Instance.IsGameScreen())
							AtlasManager.Instance.LoadUI();

						//Animate stuff here
						FadeOutMusic();

						Transform trans = null;
						trans = TextCamera.Find("Left/Character");
						if (trans != null) {
							SpriteManager.ColorTo(trans.gameObject, new Color(0, 0, 0, 0), 1, null, string.Empty, false);
						}

						if (CurrentTextPage != null) {
							LeanTween.moveX(TextCamera.gameObject, CurrentTextPage.position.x, ComicTimes);

							trans = CurrentTextPage.Find("BottomPanel/Text/Label");
							if (trans != null) {
								global::TweenAlpha.Begin(trans.gameObject, 1, 0.5f).to = 0;
							}

							trans = CurrentTextPage.Find("BottomPanel/Head");
							if (trans != null) {
								SpriteManager.QuadColorTo(trans.parent.gameObject, new Color(0, 0, 0, 0), 1, null, string.Empty);
							}
						}

						if (CurrentComicPage != null) {
							LeanTween.moveX(ComicCamera.gameObject, CurrentComicPage.position.x, ComicTimes);

							if (MainCamera != null && MainCamera.GetComponent<Camera>() != null) {
								MainCamera.GetComponent<Camera>().enabled = true;
							}

							SpriteManager.QuadColorTo(CurrentComicPage.transform.Find("Background").gameObject, new Color(0, 0, 0, 0), 1, null, string.Empty);
							// The teardown in OnFadeOutComplete is scheduled only when a current
							// comic page exists.
							Invoke("OnFadeOutComplete", 1f);
						}
						
						if (ComicProgressBar != null) {
							LeanTween.moveX(ComicProgressBar.gameObject, ComicProgressBar.transform.position.x, ComicTimes);
							if (MainCamera != null && MainCamera.GetComponent<Camera>() != null) {
								MainCamera.GetComponent<Camera>().enabled = true;
							}
							global::TweenAlpha.Begin(ComicProgressBar.gameObject, 1, 0.5f).to = 0f;

							LeanTween.moveX(ComicProgressBar.transform.parent.Find("Background").gameObject, ComicProgressBar.transform.parent.Find("Background").position.x, ComicTimes);
							if (MainCamera != null && MainCamera.GetComponent<Camera>() != null) {
								MainCamera.GetComponent<Camera>().enabled = true;
							}
							global::TweenAlpha.Begin(ComicProgressBar.transform.parent.Find("Background").gameObject, 1, 0.5f).to = 0f;
						}

						if (btnSkip != null) {
							LeanTween.moveX(btnSkip, btnSkip.transform.position.x, ComicTimes);
							if (MainCamera != null && MainCamera.GetComponent<Camera>() != null) {
								MainCamera.GetComponent<Camera>().enabled = true;
							}
							var buttonMessage = btnSkip.GetComponent<UIButtonMessage>();
							if (buttonMessage != null)
								buttonMessage.enabled = false;

							// The skip button's message is always disabled, but it fades only when
							// ComicIndex is not 1.
							if (CurrentChapter.ComicIndex != 1)
								global::TweenAlpha.Begin(btnSkip, 1, 0.5f).to = 0f;
						}
					}
				}
				else {
					//Nothing Happen. Stay put
				}
			}
			else {
				// A release with no drag resets the start values so the next press begins fresh.
				IsTransition = false;
				LastPressed = 0f;
				BeginTouchX = -1;
				BeginTextCameraX = 0;
				BeginComicCameraX = 0;
				this.DraggableTextCamera.scale = Vector2.zero;
			}
		}
	}
	#endregion

	#region Functions
	/// <summary>
	/// Stops an earlier entry with the same name if it reports ShouldStop, then always adds a new
	/// entry. Entries leave the list only through a forced StopMusic.
	/// </summary>
	public void PlayCutscene(string music) {
		for (var i = 0; i < chapterSoundResults.Count; i++) {
			if (chapterSoundResults [i].soundName == music) {
				if (chapterSoundResults [i].ShouldStop ())
					chapterSoundResults [i].Stop ();
				break;
			}
		}

		chapterSoundResults.Add(new ChapterSoundResult(AudioManager.Instance.PlayCutscene(music), music));
	}

	/// <summary>
	/// Fades only the most recently added entry; the parameter is used as the fade duration.
	/// </summary>
	public void FadeOutMusic(float fadeInTime = 1f) {
		if (this.chapterSoundResults.Count > 0) {
			ChapterSoundResult result = this.chapterSoundResults[this.chapterSoundResults.Count - 1];
			result.FadeOut(fadeInTime);
		}
	}

	/// <summary>
	/// Cancelling first keeps at most one pending call. Unless forced, it calls itself again every
	/// second while IsRunning, stopping entries as they report ShouldStop.
	/// </summary>
	public void StopMusic() {
		this.CancelInvoke("StopMusic");

		//Only stop the ones that should stop
		for (var i=0;i<chapterSoundResults.Count;i++){
			if (forcedStopMusic || chapterSoundResults[i].ShouldStop ())
				chapterSoundResults[i].Stop ();
		}

		if (forcedStopMusic)
			this.chapterSoundResults.Clear();
		else if (IsRunning)
			this.Invoke("StopMusic", 1f);
	}

	#endregion

	#region MonoBehaviour
	/// <summary>
	/// Runs only while the draggable camera allows dragging. Language code 1 flips which horizontal
	/// direction counts as going back.
	/// </summary>
	private void OnDrag(Vector2 delta) {
		if (!(this.DraggableTextCamera as DraggableCameraStoryText).canDrag) {
			return;
		}
		hasMoved = true;
		// A back swipe after at least one forward delta ends the gesture by calling OnPress(false)
		// itself.
		if ((Localization.GetLanguageCode() != 1 && delta.x > 0) || (Localization.GetLanguageCode() == 1 && delta.x < 0)) {
			//swipe back
			if (this.lastDelta != Vector2.zero) {
				(this.DraggableTextCamera as DraggableCameraStoryText).canDrag = false;
				this.OnPress(false);
				this.hasDraggedToNextComic = false;
			}
		}
		else {
			//swipe to next
			hasDraggedToNextComic = true;
			this.lastDelta = delta;
			if (this.IsTransition) {
				this.IsDragging = false;
			}
			else {
				if (!this.IsDragging) {
					this.IsDragging = true;
					this.ComputeComicPage();
				} 

				// Moving further than maxTouch from the start turns a tap into a swipe for the
				// release logic.
				if (this.IsTapping && Math.Abs(UICamera.lastTouchPosition.x - this.BeginTouchX) > this.maxTouch) {
					this.IsTapping = false;
				}

				// offsetX is how far the text camera has moved since the drag began.
				float offsetX = this.TextCamera.localPosition.x - this.BeginTextCameraX;
				if (this.LastTouchX < 0)
				{
					this.LastTouchX = UICamera.lastTouchPosition.x;
					this.LastDeltaX = 0;
				}
				else
				{
					// LastDeltaX keeps the first step's direction. When a later step points the
					// other way, for example +5 then -3 giving a product of -15, BeginTouchX moves
					// to the turning point, so the release measures deltaX from there.
					float tmpDeltaX = UICamera.lastTouchPosition.x - this.LastTouchX;
					if (this.LastDeltaX == 0)
					{
						this.LastDeltaX = tmpDeltaX;
					}
					else if (this.LastDeltaX * tmpDeltaX <= 0) 
					{
						this.BeginTouchX = this.LastTouchX;
					}
					this.LastTouchX = UICamera.lastTouchPosition.x;
				}

				// The comic camera follows the text camera only when the drag heads toward a
				// different comic page. Example: normal text, offsetX 40, CurrentComic 2 and
				// NextComic 3, so it follows. Text pages inside one comic keep the comic camera at
				// its start.
				bool areReversed = false;
				if (this.IsReversedText == true) {
					if (offsetX < 0)
						areReversed = !(this.CurrentComic == this.NextComic);
					else
						areReversed = !(this.CurrentComic == this.PreviousComic);
				}
				else {
					if (offsetX > 0)
						areReversed = !(this.CurrentComic == this.NextComic);
					else
						areReversed = !(this.CurrentComic == this.PreviousComic);
				}

				if (areReversed) {
					this.ComicCamera.localPosition = new Vector3(this.BeginComicCameraX + offsetX, this.ComicCamera.localPosition.y, this.ComicCamera.localPosition.z);
					this.IsComicCameraChanged = true;
				}
				else {
					this.ComicCamera.localPosition = new Vector3(this.BeginComicCameraX, this.ComicCamera.localPosition.y, this.ComicCamera.localPosition.z);
					this.IsComicCameraChanged = false;
				}
			}
		}
	}
	#endregion

	#region IEnumerators
	#region Transitions
	private void OnFadeOutComplete() {
		Global.openingShopOrCampaign = false;
		this.StartCoroutine(this._OnFadeOutComplete());
	}

	/// <summary>
	/// CurrentComic was already advanced in OnPress. The handler loads the following page and
	/// unloads the background two pages back: at CurrentComic 5 it loads 6 and unloads
	/// 03_ComicPage. The IsRunning check drops callbacks that arrive after the chapter stopped.
	/// </summary>
	private void OnNextPageTransitionComplete() {
		lock(this) {
			if (!IsRunning) return;
			if (ComicCamera != null) LeanTween.cancel(ComicCamera.gameObject);
			this.StartCoroutine(_LoadComic(CurrentComic + 1));
			if (CurrentComic > 2) {
				string name = (CurrentComic - 2).ToString("00") + "_ComicPage";
				Transform trans = ComicPanel.Find(name + "/Background");
				if (trans != null) UnloadTexture(trans.GetComponent<Renderer>().material);
			}
			IsTransition = false;
		}
	}

	/// <summary>
	/// Mirrors the forward case. At CurrentComic 4 it loads page 3, unloads 06_ComicPage and
	/// reassigns page 3's texture from the bundle.
	/// </summary>
	private void OnPreviousPageTransitionComplete() {
		lock(this) {
			if (!IsRunning) return;
			if (CurrentComic - 1 > 0) {
				this.StartCoroutine(_LoadComic(CurrentComic - 1));
			}

			string name = (CurrentComic + 2).ToString("00") + "_ComicPage";
			Transform trans = ComicPanel.Find(name + "/Background");
			if (trans != null) UnloadTexture(trans.GetComponent<Renderer>().material);

			if (CurrentComic > 1) {
				name = "Page" + (CurrentComic - 1).ToString("00");
				var comicInfo = CurrentActionParams[name] as ComicInfor;
				trans = ComicPanel.Find((CurrentComic - 1).ToString("00") + "_ComicPage/Background");
				if (trans != null) {
					trans.GetComponent<Renderer>().material.mainTexture = (Texture2D)BundleManager.Load(ComicBasePath + comicInfo.Texture);
				}
			}

			IsTransition = false;
		}
	}

	/// <summary>
	/// The material's reference is cleared after unloading so it no longer points at the unloaded
	/// texture.
	/// </summary>
	void UnloadTexture(Material mat) {
		if (mat.HasProperty("_MainTex")) {
			Resources.UnloadAsset(mat.GetTexture("_MainTex"));
			mat.mainTexture = null;
		}
	}

	/// <summary>
	/// Ends a text tween. With OverallTextIndex 3 of 12 the bar fills to 0.25; the TextCount check
	/// avoids dividing by zero. It also resets the start values that the next press rebuilds.
	/// </summary>
	private void OnTextTransitionComplete() {
		lock(this) {
			if (!IsRunning) return;
			if (TextCamera != null) LeanTween.cancel(TextCamera.gameObject);

			if (ComicProgressBar != null && TextCount > 0) {
				ComicProgressBar.fillAmount = (float)OverallTextIndex / (float)TextCount;
			}

			IsTransition = false;
			IsDragging = false;
			LastPressed = 0f;
			BeginTouchX = -1;
			BeginTextCameraX = 0;
			BeginComicCameraX = 0;
		}
	}
	#endregion

	private IEnumerator _StartChapter() {
		lock(this) {
			if (ChapterName == null) yield break;

			GameObject mainUI = null;
			mainUI = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI");
			if (mainUI != null) {
				mainUI.layer = (int)Layer.UITutorial;
			}

			// Any earlier chapter instance is destroyed first, so only one exists under this
			// transform.
			if (ChapterGameObject != null) Object.DestroyImmediate(ChapterGameObject);

			ChapterGameObject = (GameObject)Object.Instantiate(Resources.Load(PrefabPath + ChapterName));

			GameObject gomat = Find("Left/Character/Character");
			if (gomat != null && gomat.GetComponent<Renderer>() != null) {
				Material mat = gomat.GetComponent<Renderer>().sharedMaterial;
				if (mat != null) {
					mat.mainTexture = Resources.Load("Prefabs/TileObjects/Misc/Tutorial/TalkingCharacter/atlas0") as Texture2D;
				}
			}

    		Transform tmpTrans = ChapterGameObject.transform;
    		ChapterGameObject.name = ChapterName;
    		tmpTrans.parent = this.transform;
    		tmpTrans.localPosition = new Vector3(0, 0, 0);
    		tmpTrans.eulerAngles = new Vector3(0, 0, 0);
    		tmpTrans.localScale = new Vector3(1, 1, 1);

    		Environments["username"] = AccountManager.username;
    		Environments["villagename"] = this.ProcessEnvironmentParams(Localization.instance.Get("Tutorial_villagename", false));
			// InitState is applied only when ResumeChapter + 1 falls outside Actions.
			if (this.ResumeChapter + 1 < 0 || this.ResumeChapter + 1 >= this.Actions.Count) {
				if (this.CurrentChapter.InitState != null) {
    			    this.ResetState(this.CurrentChapter.InitState);
    			}
			}

			GameObject goPanelChat = null;
			goPanelChat = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat");
			if (goPanelChat != null) {
				goPanelChat.layer = (int)Layer.UITutorial;
			}

			buttonFilter = null;
			FunctionTable = TUTORIAL_FUNCTIONS;
			// A resume index past the last action ends the chapter at once and restores the UI
			// layers.
			if(ResumeChapter>=CurrentChapter.Actions.Count){
				CurrentChapter = null;
				IsRunning = false;
				if (mainUI!=null) {
					mainUI.layer = (int)Layer.UI;
				}
				if (goPanelChat!=null) {
					NGUITools.SetLayer(goPanelChat, (int)Layer.UI);
				}
				yield break;
			}

			DisableMoveTile();
			// The extension pack download runs only on the first tutorial start, with the name
			// compared ignoring case.
			if (ChapterName.Equals("tutorial",StringComparison.InvariantCultureIgnoreCase)&&IsFirstStart)
				{
				IsFirstStart = false;
				BundleManager.DownloadExtensionPack();	
			}

			CurrentAction = 0;
			DisableShop = true;

			if (ChapterName == "Comic01" || ChapterName=="Tutorial") yield return new WaitForEndOfFrame();

			NextAction ();
		}
	}

	/// <summary>
	/// Runs once the fade-out ends. It drops the page and camera references, unloads the pack
	/// bundle, empties both panels, force-stops all music and then finishes the action.
	/// </summary>
	private IEnumerator _OnFadeOutComplete() {
		if (!IsRunning) yield break;

		yield return new WaitForEndOfFrame();

		if (CurrentChapter.ComicIndex == 1) {
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("First Loading Screen");
		}

		ComicProgressBar = null;
		this.btnSkip = null;
		NextTextPage = null;
		CurrentTextPage = null;
		PreviousTextPage = null;
		NextComicPage = null;
		CurrentComicPage = null;
		PreviousComicPage = null;
		ComicCamera = null;
		TextCamera = null;
		DraggableTextCamera = null;
		if (CurrentActionParams.ContainsKey("pack-name")) {
			string packname = (string)CurrentActionParams["pack-name"];
			if (!string.IsNullOrEmpty(packname)) {
				BundleManager.UnloadBundle(packname);
			}
		}

		Transform trans = ComicPanel;
		// Detaching each child takes it out of the panel at once, so GetChild(0) reaches the next
		// child on every pass.
		while (trans.childCount > 0) {
			Transform child = trans.GetChild(0);

			Transform background = child.Find("Background");
			if (background != null) {
				UnloadTexture(background.GetComponent<Renderer>().material);
			}

			child.parent = null;
			Object.DestroyImmediate(child.gameObject, true);
		}

		trans = TextPanel;
		while (trans.childCount > 0) {
			Transform child = trans.GetChild(0);
			// Text pages get their head texture unloaded, their label emptied and any alpha tween
			// removed before being destroyed.
			Transform background = child.Find("BottomPanel/Head");
			if (background != null) {
				UnloadTexture(background.GetComponent<Renderer>().material);
			}
			background = child.Find("BottomPanel/Text");
			if (background != null) {
				UILabel label = background.GetComponent<UILabel>();
				if (label != null) label.text = string.Empty;
			}
			background = child.Find("Background");
			if (background != null) {
				TweenAlpha tween = background.GetComponent<TweenAlpha>();
				if (tween != null) Object.Destroy(tween);
			}
			child.parent = null;
			Object.DestroyImmediate(child.gameObject, true);
		}

		// Forcing the stop ends every entry and clears the list instead of scheduling another
		// poll.
		forcedStopMusic = true;
		StopMusic();

		FinishedAction();
	}

	/// <summary>
	/// Fades out the current entry and the themes, waits a second and releases the themes. It then
	/// plays the optional transition and, after 0.1 s, the new music. Exceptions from either play
	/// are swallowed; a failed transition skips the short wait.
	/// </summary>
	private IEnumerator _SwitchMusic(string music, bool fade = true, string transition = null) {
		FadeOutMusic();
		AudioManager.Instance.FadeOutThemes(1f);

		yield return new WaitForSeconds(1);

		AudioManager.Instance.ReleaseThemes();

		float times = Time.realtimeSinceStartup;

		bool isplaytransition = false;
    	try {
    	    if (!string.IsNullOrEmpty(transition))
			{
				AudioManager.Instance.PlayCutscene(transition);
				isplaytransition = true;
			}
    	}
    	catch {
    		isplaytransition = false;
    	}
		if (isplaytransition)
			yield return new WaitForSeconds(0.1f);

    	try {
    	    if (!string.IsNullOrEmpty (music)) {
    	        PlayCutscene(music);
    	    }
    	}
    	catch {
    	}
	}

	private IEnumerator _CloseCampaign(float time = 10) {
		lock (this) {
			
			// Times outside 0 to 60 seconds become 5, so 90 waits 5 seconds.
			if (time < 0 || time > 60) {
				time = 5f;
			}

			yield return new WaitForSeconds(time);

			UIManager.Instance.SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
			FinishedAction();
		}
	}

	private IEnumerator _WaitSoldier() {
		yield return new WaitForSeconds(0.05f);
		Follow(units[0].transform);

		// Polls every 0.1 s until the launcher is within 150 units of the first unit, then targets
		// that unit.
		while (Utils.VectorDistance(javelineLauncher.transform.position, units[0].transform.position) > 150f) {
			yield return new WaitForSeconds(0.1f);
		}

		this.StartCoroutine(javelineLauncher.SetTargetSoldier(units[0], 0.05f));
	}

	/// <summary>
	/// The character named by Page00 is activated for true. For false, its child plays the move-out
	/// clip, waits the clip length plus 0.1 s, then is deactivated.
	/// </summary>
	private IEnumerator _ShowComicCharacter(bool state) {
		if (IsCharacter && ComicReader != null) {
			ComicInfor comicinfor = CurrentActionParams["Page00"] as ComicInfor;
			GameObject go = Find(comicinfor.Character);
			if (go != null) {
				if (state) NGUITools.SetActive(go,true);
				else {
					Transform trans = go.transform.Find("Character");
					if (trans != null) {
						go = trans.gameObject;
						string clip = "BackdropLeft_anim_MoveOut";
						float wait = go.GetComponent<Animation>()[clip].length;
						go.GetComponent<Animation>().Play(clip, PlayMode.StopAll);
						yield return new WaitForSeconds(wait + 0.1f);
						go.SetActive(false);
					}
				}
			}
		}
	}
	#endregion
}
