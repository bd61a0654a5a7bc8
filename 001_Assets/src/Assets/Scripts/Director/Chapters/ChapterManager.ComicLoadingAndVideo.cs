/*
 * Builds and runs a swipeable comic reader plus a skip sequence and a video step for the chapter
 * flow. _LoadComic(0), when the comic panel is still empty, lays out one comic page for each
 * "Page" key in CurrentActionParams and one text page for each text entry. It sizes them from the
 * reader's background widget and places the cameras, skip button and progress bar. It then
 * textures page 00, starts itself again for page 01, and starts the opening tweens, music and
 * character. _DoSkipAction plays close and move-out clips picked from the current action's
 * exit-state keys, waits for them, then calls FinishedAction. PlayVideo fades the screen, finishes
 * the action, plays a full-screen movie and fades back in.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// ChapterManager is responsible for creating various chapter-type GameObjects 
/// that display some game narrative or world exposition using animations, sound, or text
/// </summary>
public sealed partial class ChapterManager : MonoBehaviour
{
	/// <summary>
	/// Loads textures and animations for ComicPresentation screen
	/// </summary>
	private IEnumerator _LoadComic(int comicid)
	{
		// 150416 dreamn child pack parse issue
		if (CurrentActionParams.ContainsKey("reader"))
		{
			// When a pack name is given, the bundle load is awaited before anything below runs, so
			// the texture lookups further down only happen after it completes.
			if (CurrentActionParams.ContainsKey("pack-name"))
			{
				string packname = (string)CurrentActionParams["pack-name"];
				yield return BundleManager.LoadBundle(packname, ThreadPriority.Normal);
				Handheld.StopActivityIndicator();
			}

			// The reader object is found by name; if it is not found, nothing else happens beyond
			// the optional bundle load.
			string readername = (string)CurrentActionParams["reader"];
			GameObject reader = Find(readername);
			if (reader != null)
			{
				Transform trans = null;
				Transform comicparent = ComicPanel;
				Transform textparent = TextPanel;
				GameObject prefab = null;
				ComicInfor comicinfor = null;
				// Layout is built only for page 0 and only while the comic panel has no children.
				// A later call with id 0 skips straight to texturing page 00 and replaying the
				// opening steps.
				if (comicid == 0 && comicparent.childCount == 0)
				{
					// The main game camera is switched off so only the reader's cameras render
					// while the comic is shown.
					MainCamera = GameObject.Find("MiscObjects/Director/Container/GameScreen/MainCamera");
					if (MainCamera != null && MainCamera.GetComponent<Camera>() != null)
					{
						MainCamera.GetComponent<Camera>().enabled = false;
					}

					ComicBasePath = "Comic/UHD/";

					ComicCamera = reader.transform.Find("Comic/Camera");
					TextCamera = reader.transform.Find("Text/Camera");
					DraggableTextCamera = TextCamera != null ? TextCamera.GetComponent<UIDraggableCamera>() : null;

					// The background widget only supplies the reader's width and height and is
					// hidden right after being measured.
					trans = reader.transform.Find("Comic/Background");
					UIWidget widget = trans.GetComponent<UIWidget>();
					this.CameraWidth = widget.width;
					this.CameraHeight = widget.height;
					trans.gameObject.SetActive(false);

					// The image keeps a 1024x576 aspect at full camera width. Example: width 1280
					// gives height 576 * 1.25 = 720, and with a camera height of 800 the head
					// margin is (800 - 720) / 2 = 40.
					this.ImageWidth = this.CameraWidth;
					this.ImageHeight = (int)(576 * (this.CameraWidth / 1024f));

					this.HeadSize = (this.CameraHeight - this.ImageHeight) / 2;
					// border keeps the unclamped margin for two choices: the text bar is shown
					// only when the margin is under 10, and the image is moved up when it is 70 or
					// less. After that, both HeadSize and border are raised to at least 100, so a
					// margin of 40 becomes 100.
					float border = this.HeadSize;
					bool showTextBar = border < 10;

					bool isMoveImageUp = this.HeadSize <= 70;

					if (this.HeadSize <= 100) 
					{
						this.HeadSize = 100;
					}

					if (border < 100) 
					{
						border = 100;
					}

					// On the game screen the UI atlases are unloaded before the comic resources
					// are instantiated.
					if (Director.Instance.IsGameScreen())
					{
						AtlasManager.Instance.UnloadUI();
					}

					// Each key starting with "Page" becomes one comic page, named by the
					// characters after "Page". For example, "Page03" yields "03_ComicPage". The
					// UITable reposition at the end lays the pages out.
					var pagenames = CurrentActionParams.Keys.Where(key => key.StartsWith("Page")).ToList();
					foreach (var pagename in pagenames) 
					{
						string pageindex = pagename.Remove(0, 4);
						prefab = NGUITools.AddChild(comicparent.gameObject, Resources.Load("Comic/ComicPage") as GameObject);
						prefab.name = pageindex + "_ComicPage";

						trans = prefab.transform.Find("TransparentBg");
						if (trans != null)
						{
							trans.GetComponent<UIStretch>().Reset();
						}

						trans = prefab.transform.Find("Background");
						if (trans != null)
						{
							// A moved-up image is shifted by half the spare height. With a camera
							// height of 800 and an image height of 720, that is 40 units.
							trans.localPosition = isMoveImageUp ? new Vector3(0, (this.CameraHeight - this.ImageHeight) / 2, 0) : Vector3.zero;
						}

						trans = prefab.transform.Find("TextBar");
						if (trans != null)
						{
							trans.gameObject.SetActive(showTextBar);
							// The text bar is centred in the bottom strip of height border, spans
							// the full camera width and is 6 units taller than the strip.
							trans.transform.localPosition = new Vector3(trans.transform.localPosition.x, -this.CameraHeight / 2f + border / 2f + 3, trans.transform.localPosition.z);
							trans.transform.localScale = new Vector3(this.CameraWidth, border + 6, 0);
						}

						// Every text entry of a page becomes its own text page named index.NN, so
						// the second text of page "03" is "03.01_TextPage". This keeps the texts
						// of one page grouped next to each other.
						comicinfor = CurrentActionParams[pagename] as ComicInfor;
						if (comicinfor != null && comicinfor.Texts != null && comicinfor.Texts.Count > 0)
						{
							int i = 0, c = comicinfor.Texts.Count;
							while (i < c)
							{
								TextInfor textinfor = comicinfor.Texts[i];
								var text = textinfor.Text;
								prefab = NGUITools.AddChild(textparent.gameObject, Resources.Load("Comic/TextPage") as GameObject);
								prefab.name = pageindex + "." + i.ToString("00") + "_TextPage";

								// The background collider covers the whole camera area, so a drag
								// anywhere moves the text camera and forwarded events reach this
								// manager.
								trans = prefab.transform.Find("Background");
								trans.GetComponent<UIStretch>().Reset();
								BoxCollider collider = trans != null ? trans.GetComponent<BoxCollider>() : null;
								if (collider != null)
								{
									collider.size = new Vector3(this.CameraWidth, this.CameraHeight, 1f);
								}
								UIDragCamera dragcamera = trans != null ? trans.GetComponent<UIDragCamera>() : null;
								if (dragcamera != null)
								{
									dragcamera.draggableCamera = DraggableTextCamera;
									// The drag scale's y component is zero, so only horizontal
									// drags move the text camera.
									DraggableTextCamera.scale = new Vector2(uiRoot.pixelSizeAdjustment, 0f);
								}
								UIForwardEvents forward = trans != null ? trans.GetComponent<UIForwardEvents>() : null;
								if (forward != null)
								{
									forward.target = this.gameObject;
								}
								trans = prefab.transform.Find("BottomPanel/Head");
								if (trans != null)
								{
									// The portrait comes from Resources using the entry's Head
									// path and falls back to the transparent texture. It sits 7/16
									// of the width from the centre, on the right when text is
									// reversed and on the left otherwise.
									trans.GetComponent<Renderer>().material.mainTexture = Resources.Load(textinfor.Head) as Texture2D;

									if (trans.GetComponent<Renderer>().material.mainTexture == null)
									{
										trans.GetComponent<Renderer>().material.mainTexture = Resources.Load("Comic/transparent") as Texture2D;
									}

									// 130222 ANIMATION: reverse effect
									if (this.IsReversedText)
									{
										trans.localPosition = new Vector3(this.CameraWidth * 7f / 16f, -this.CameraHeight / 2f + this.HeadSize / 2 + 3, trans.localPosition.z);
									}
									else 
									{
										trans.localPosition = new Vector3(-this.CameraWidth * 7f / 16f, -this.CameraHeight / 2f + this.HeadSize / 2 + 3, trans.localPosition.z);
									}
								}

								trans = prefab.transform.Find("BottomPanel/Text");
								if (trans != null)
								{
									if (Global.isTablet) 
									{
										// 130222 ANIMATION: reverse effect
										trans.localScale = this.IsReversedText ? new Vector3(0.55f, 0.55f, 1) : new Vector3(0.45f, 0.45f, 1);
									}
									else
									{
										// 130222 ANIMATION: reverse effect
										trans.localScale = this.IsReversedText ? new Vector3(0.6f, 0.6f, 1) : new Vector3(0.5f, 0.5f, 1);
									}

									// An empty text or "comic_blank" (any case) shows nothing. Any
									// other value is treated as a localization key and then passed
									// through ProcessEnvironmentParams. If the Text child is
									// missing, the raw Text value is passed on unchanged.
									if (string.IsNullOrEmpty(textinfor.Text) || string.Compare(textinfor.Text, "comic_blank", true) == 0)
									{
										text = string.Empty;
									}
									else
									{
										text = Localization.instance.Get(textinfor.Text, false);
										text = this.ProcessEnvironmentParams(text);
									}
								}

								// Page "00" without a texture is treated as a text-only intro: its
								// text is centred and, on the first entry only, a swipe hint is
								// spawned under BottomPanel. trans here is the BottomPanel/Text
								// transform found above.
								if (pageindex == "00" && string.IsNullOrEmpty(comicinfor.Texture)) 
								{
									trans.localPosition = Vector3.zero;

									if (i == 0) 
									{
										GameObject swipe = UnityEngine.Object.Instantiate(Resources.Load(this.IsReversedText ? "Prefabs/TileObjects/Misc/Tutorial/Swipe_Right" : "Prefabs/TileObjects/Misc/Tutorial/Swipe_Left")) as GameObject;
										Transform transmat = swipe.transform.Find("Swipe/Swipe");
										if (transmat != null && transmat.GetComponent<Renderer>() != null)
										{
											Material mat = transmat.GetComponent<Renderer>().sharedMaterial;
											if (mat != null)
											{
												mat.mainTexture = Resources.Load("Prefabs/TileObjects/Misc/Tutorial/TalkingCharacter/atlas0") as Texture2D;
											}
										}
										swipe.name = "Swipe";
										swipe.transform.parent = prefab.transform.Find("BottomPanel");
										// The swipe hint's x offset depends on whether a localized
										// "Tutorial_swipe" string exists, and it is mirrored when
										// the text is reversed.
										string swipetext = Localization.instance != null ? Localization.instance.Get("Tutorial_swipe", false) : null;
										if(string.IsNullOrEmpty(swipetext))
										{
											swipe.transform.localPosition = new Vector3(this.IsReversedText ? -30 : 25, -this.CameraHeight / 2f + this.HeadSize / 2 + 20, 0);
										}
										else
										{
											swipe.transform.localPosition = new Vector3(this.IsReversedText ? 50 : -70, -this.CameraHeight / 2f + this.HeadSize / 2 + 20, 0);
										}
										swipe.transform.localScale = new Vector3 (1f,1f,1f);
										// The hint is first coloured black with a zero duration
										// argument and then coloured white with a duration
										// argument of 2.
										SpriteManager.ColorTo(swipe, new Color(0, 0, 0, 1f), 0, null, string.Empty, false);
										SpriteManager.ColorTo(swipe, new Color(1, 1, 1, 1f), 2f, null, string.Empty, false);
									}
								}
								else
								{
									// 130222 ANIMATION: reverse effect
									if (this.IsReversedText)
									{
										// Both branches set the same y, placing the text in the
										// middle of the bottom strip.
										trans.localPosition = new Vector3(trans.localPosition.x, -this.CameraHeight / 2f + border / 2f + 3, trans.localPosition.z);
									}
									else
									{
										trans.localPosition = new Vector3(trans.localPosition.x, -this.CameraHeight / 2f + border / 2f + 3, trans.localPosition.z);
									}

								}

								// The text box width is a fraction of the camera width scaled by
								// 1.95, and the height is fixed at 150. Example: a phone with
								// width 1280 and no reversal gives 1280 * 6.3 / 8 * 1.95 = 1965.6,
								// which is truncated to 1965.
								int textwidth = 0;
								int textheight = 0;

								if (Global.isTablet) 
								{
									// 130222 ANIMATION: reverse effect
									textwidth = this.IsReversedText ? (int)(this.CameraWidth * 6.5f / 8 * 1.95f) : (int)(this.CameraWidth * 7f / 8 * 1.95f);
									textheight = 150;
								}
								else
								{
									// 130222 ANIMATION: reverse effect
									textwidth = this.IsReversedText ? (int)(this.CameraWidth * 5.2f / 8 * 1.95f) : (int)(this.CameraWidth * 6.3f / 8 * 1.95f);
									textheight = 150;
								}

								// The text page, its Background and BottomPanel, the localized
								// text, the box size and the colour parsed from the entry's Color
								// string are handed to VisibleManager.
								VisibleManager.Instance.AddComic(prefab.transform, prefab.transform.Find("Background").gameObject, prefab.transform.Find("BottomPanel").gameObject,
								                                 text, textwidth, textheight, ColorFromString(textinfor.Color), true);
								i++;
							}
						}
					}

					// Both tables use descending order when text is reversed and ascending order
					// otherwise, and are repositioned before any page positions are read below.
					UITable table = comicparent.GetComponent<UITable>();
					if (table != null)
					{
						table.order = this.IsReversedText ? UITable.Order.DescendingWithChildren : UITable.Order.AscendingWithChildren;
						table.Reposition();
					}

					table = textparent.GetComponent<UITable>();
					if (table != null)
					{
						table.order = this.IsReversedText ? UITable.Order.DescendingWithChildren : UITable.Order.AscendingWithChildren;
						table.Reposition();
					}

					Transform page00 = reader.transform.Find("Comic/Anchor/Container/Panel/00_ComicPage");
					Transform text00 = reader.transform.Find("Text/Anchor/Container/Panel/00.00_TextPage");

					// ComicDistance is the x gap between pages 00 and 01 after repositioning. Both
					// pages and text page 00.00 are used without null checks, so at least those
					// three must exist.
					this.ComicDistance = Math.Abs(page00.position.x - reader.transform.Find("Comic/Anchor/Container/Panel/01_ComicPage").position.x);

					ComicCamera.position = new Vector3(page00.position.x, page00.position.y, page00.position.z);
					TextCamera.position = new Vector3(text00.position.x, text00.position.y, text00.position.z);

					trans = reader.transform.Find("Text/Anchor/Container/Panel");
					if (trans != null)
					{
						// TextCount is the number of text pages and serves as the progress bar's
						// denominator.
						this.TextCount = trans.childCount;
					}

					trans = reader.transform.Find("Text/Camera/BtnSkip");
					if (trans != null)
					{
						this.btnSkip = trans.gameObject;
						// The skip button is placed in the top-right corner, inset by half the
						// border, and its click calls CloseComic on this object. It is hidden when
						// the chapter's ComicIndex is 1.
						trans.localPosition = new Vector3(this.CameraWidth / 2 - border / 2.0f, this.CameraHeight / 2 - border / 2.0f, 0);
						UIButtonMessage closecomic = trans.GetComponent<UIButtonMessage>();
						if (closecomic != null)
						{
							closecomic.target = this.gameObject;
							closecomic.functionName = "CloseComic";
						}
						trans.gameObject.SetActive(this.CurrentChapter.ComicIndex != 1);
					}

					trans = reader.transform.Find("Text/Camera/ProgressBar");
					if (trans != null)
					{
						// The progress bar mirrors the skip button in the top-left corner.
						trans.localPosition = new Vector3(-this.CameraWidth / 2 + border / 2.0f, this.CameraHeight / 2 - border / 2.0f, 0);
						trans.gameObject.SetActive(true);
					}

					trans = reader.transform.Find("Text/Camera/ProgressBar/Foreground");
					if (trans != null)
					{
						this.ComicProgressBar = trans.GetComponent<UISprite>();
					}

					// Progress starts at the first text; with 8 text pages the fill is 1 / 8 =
					// 0.125.
					this.OverallTextIndex = 1;
					if (this.ComicProgressBar != null && this.TextCount > 0)
					{
						this.ComicProgressBar.fillAmount = (float)this.OverallTextIndex / (float) this.TextCount;
					}
				}

				// This step runs on every call. An id of 1 looks up "01_ComicPage" and "Page01",
				// and comicinfor is dereferenced whenever the page object is found.
				trans = reader.transform.Find("Comic/Anchor/Container/Panel/" + comicid.ToString("00") + "_ComicPage");
				string pagename2 = "Page" + comicid.ToString("00");
				comicinfor = CurrentActionParams.ContainsKey(pagename2) ? CurrentActionParams[pagename2] as ComicInfor : null;
				if (trans != null)
				{
					prefab = trans.gameObject;

					trans = prefab.transform.Find("Background");

					// An empty texture name gives a transparent page; otherwise the texture is
					// loaded from ComicBasePath plus the name. In both cases the page is scaled to
					// the image size.
					if (string.IsNullOrEmpty(comicinfor.Texture))
					{
						trans.GetComponent<Renderer>().material.mainTexture = Resources.Load("Comic/transparent") as Texture2D;
					}
					else
					{
						trans.GetComponent<Renderer>().material.mainTexture = BundleManager.Load(ComicBasePath + comicinfor.Texture) as Texture2D;
					}

					trans.localScale = new Vector3(this.ImageWidth, this.ImageHeight, 1);
				}

				// Only the call for id 0 chains to id 1 and starts the opening tweens of page 00
				// and text 00.00. If the first text has music it switches tracks and records the
				// index in CurrentMusic, and if a character is set it shows the character.
				if (comicid == 0) 
				{
					// inorder to load image smoothly, load it one by one
					StartCoroutine(_LoadComic(1));

					trans = reader.transform.Find("Text/Anchor/Container/Panel/00.00_TextPage");
					if (trans != null)
					{
						trans.GetComponent<UIPlayTween>().Play(true);
					}

					trans = reader.transform.Find("Comic/Anchor/Container/Panel/00_ComicPage");
					if (trans != null)
					{
						trans.GetComponent<UIPlayTween>().Play(true);
					}

					if (comicinfor != null && comicinfor.Texts != null && comicinfor.Texts.Count > 0 && !string.IsNullOrEmpty(comicinfor.Texts [0].Music)) 
					{
						StartCoroutine(_SwitchMusic(comicinfor.Texts [0].Music, true, comicinfor.Texts [0].Transition));
						CurrentMusic = this.OverallTextIndex;
					}

					if (comicinfor != null && !string.IsNullOrEmpty(comicinfor.Character))
					{
						this.IsCharacter = true;
						StartCoroutine(_ShowComicCharacter(true));
					}
				}
			}
		}
	}

	/// <summary>
	/// Process skip button pressed
	/// </summary>
	private IEnumerator _DoSkipAction() 
	{
		// The character and bubble objects are looked up once, while leftCharacter is still null,
		// and reused on later skips.
		lock(this) {
			if (this.leftCharacter == null) {
				this.leftCharacter = Find("Left/Character");
				this.leftCharacter2 = Find("Left/Character2");
				this.leftCharacter3 = Find("Left/Character3");
				this.leftCharacter4 = Find("Left/Character4");
				this.leftBubble = Find("Left/Bubble");
				this.leftBubbleTall = Find("Left/BubbleTall");
				this.leftBubbleWhite = Find("Left/BubbleWhite");
				this.leftBubbleTallWhite = Find("Left/BubbleTallWhite");
				this.rightCharacter = Find("Right/Character");
				this.rightCharacter2 = Find("Right/Character2");
				this.rightCharacter3 = Find("Right/Character3");
				this.rightBubble = Find("Right/Bubble");
				this.rightBubbleTall = Find("Right/BubbleTall");
				this.rightBubbleWhite = Find("Right/BubbleWhite");
				this.rightBubbleTallWhite = Find("Right/BubbleTallWhite");
			}

			// playingAnimation stays true until FinishedAction has run. CancelInvoke stops all
			// pending Invoke calls on this behaviour, including a LoadVideo queued by PlayVideo.
			playingAnimation = true;

			this.CancelInvoke();

			GameObject character = null;
			GameObject bubble = null;
			string characterAnim = String.Empty;
			string bubbleAnim = String.Empty;
			Dictionary<string, bool> keys = null;
			// When a lose state exists and an "action-test" parameter is present, ActionTest
			// chooses between ExitState on success and LoseExitState on failure. Every other case
			// uses ExitState.
			if (Actions [this.CurrentAction].LoseExitState != null) 
			{
				if (CurrentActionParams.ContainsKey("action-test"))
				{
					string test = (string)CurrentActionParams["action-test"];
					if (ActionTest(test))
					{
						if (Actions [this.CurrentAction].ExitState != null) 
						{
							keys = Actions [this.CurrentAction].ExitState;
						}
					}
					else 
					{
						keys = Actions [this.CurrentAction].LoseExitState;
					}
				}
				else 
				{
					if (Actions [this.CurrentAction].ExitState != null) 
					{
						keys = Actions [this.CurrentAction].ExitState;
					}
				}
			} 
			else 
			{
				if (Actions [this.CurrentAction].ExitState != null) 
				{
					keys = Actions [this.CurrentAction].ExitState;
				}
			}

			// The loop stops at the first key naming a bubble. The checks overwrite each other, so
			// "Left/BubbleTallWhite" matches all four and ends on the tall white bubble.
			bool foundBubble = false;
			foreach (var key in keys.Keys) 
			{
				if (key.Contains ("Left")) 
				{
					if (key.Contains ("Bubble"))
					{
						bubble = this.leftBubble;
						foundBubble = true;
					}
					if (key.Contains ("BubbleTall"))
					{
						bubble = this.leftBubbleTall;
						foundBubble = true;
					}
					if (key.Contains ("BubbleWhite"))
					{
						bubble = this.leftBubbleWhite;
						foundBubble = true;
					}
					if (key.Contains ("BubbleTallWhite"))
					{
						bubble = this.leftBubbleTallWhite;
						foundBubble = true;
					}

					bubbleAnim = "BubbleLeft_anim_Close";
				}
				else 
				{
					if (key.Contains ("Bubble")) 
					{
						bubble = this.rightBubble;
						foundBubble = true;
					}
					if (key.Contains ("BubbleTall")) 
					{
						bubble = this.rightBubbleTall;
						foundBubble = true;
					}
					if (key.Contains ("BubbleWhite")) 
					{
						bubble = this.rightBubbleWhite;
						foundBubble = true;
					}
					if (key.Contains ("BubbleTallWhite")) 
					{
						bubble = this.rightBubbleTallWhite;
						foundBubble = true;
					}

					bubbleAnim = "BubbleLeft_anim_Close";
				}

				if (foundBubble) 
				{
					this.bubbleWaitTime = bubble.GetComponent<Animation>() [bubbleAnim].length;
					bubble.gameObject.GetComponent<Animation>().Play(bubbleAnim, PlayMode.StopAll);
					break;
				}
			}

			if (foundBubble) 
			{
				// The wait is the close clip's length minus 0.06 seconds before the characters
				// move out.
				yield return new WaitForSeconds(this.bubbleWaitTime - .06f);
			}

			bool foundCharacter = false;
			// Every key is checked, and the more specific names are tested first so "Character4"
			// doesn't fall through to "Character". All matched characters play together, and the
			// wait uses the clip length of the last one matched.
			foreach (var key in keys.Keys) 
			{
				character = null;
				if (key.Contains ("Left"))
				{
					if (key.Contains ("Character4"))
					{
						character = this.leftCharacter4;
						foundCharacter = true;
					}
					else if (key.Contains ("Character3"))
					{
						character = this.leftCharacter3;
						foundCharacter = true;
					}
					else if (key.Contains ("Character2"))
					{
						character = this.leftCharacter2;
						foundCharacter = true;
					}
					else if (key.Contains ("Character"))
					{
						character = this.leftCharacter;
						foundCharacter = true;
					}

					characterAnim = "BackdropLeft_anim_MoveOut";
				}
				else
				{
					if (key.Contains ("Character3"))
					{
						character = this.rightCharacter3;
						foundCharacter = true;
					}
					else if (key.Contains ("Character2"))
					{
						character = this.rightCharacter2;
						foundCharacter = true;
					}
					else if (key.Contains ("Character"))
					{
						character = this.rightCharacter;
						foundCharacter = true;
					}

					characterAnim = "BackdropRight_anim_MoveOut";
				}

				if (character != null) 
				{
					this.characterWaitTime = character.GetComponent<Animation>() [characterAnim].length;
					character.GetComponent<Animation>().Play(characterAnim, PlayMode.StopAll);
				}
			}

			if (foundCharacter) 
			{
				yield return new WaitForSeconds(this.characterWaitTime);
			}

			// The action is finished only after both waits, and playingAnimation is cleared
			// afterwards.
			FinishedAction();
			playingAnimation = false;
		}
	}

	private IEnumerator _ShowBarrackHighlightArrow()
	{
		// The half-second wait happens only when a UIManager exists; the message is sent without
		// requiring any receiver.
		if (UIManager.Instance != null)
		{
			yield return new WaitForSeconds(0.5f);

			UIManager.Instance.SendMessage ("ShowBarrackHighlightArrow",SendMessageOptions.DontRequireReceiver);
		}
	}

    public void RemoveArrow(string name)
    {
        // Removes the cached object under this name; unknown names are ignored.
        if (GOCached.ContainsKey(name))
        {
            GOCached.Remove(name);
        }
    }

    public void PlayVideo()
    {
        // LoadVideo is delayed by the same 2 seconds as the screen fade, so playback starts once
        // the screen is dimmed and the music has stopped.
        this.Invoke("LoadVideo", 2f);

        Director.Instance.screenDim.FadeIn(2f, false, true);
        GameMusicManager.Instance.StopMusic(true);
    }

    private void LoadVideo()
    {
        // The current action finishes before the movie coroutine starts.
        this.FinishedAction();
        StartCoroutine(PlayVideoAndroid());
    }

    private IEnumerator PlayVideoAndroid()
    {
        // English selects the subtitled movie file; every other language uses the plain file.
        if (Localization.instance.currentLanguage == "English")
        {
            Handheld.PlayFullScreenMovie("alligator_sub.mp4", Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFit);
        } else {
            Handheld.PlayFullScreenMovie("alligator.mp4", Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFit);
        }

        // Handheld.PlayFullScreenMovie pauses Unity while the movie plays, so this wait and
        // FadeInScreen run after playback ends.
        yield return new WaitForEndOfFrame();

        this.FadeInScreen();
    }

    private void FadeInScreen()
    {
        // Music restarts and the screen dim fades out, undoing what PlayVideo set up.
        GameMusicManager.Instance.StartMusic ();
        Director.Instance.screenDim.FadeOut(2, 0.5f);
    }

    // fade for movie player
    private void FadeInVideo()
    {
    }
}
