/*
 * Hosts the game's modal popups. Init caches the popup parent, the dim sprite and two shared
 * containers, and publishes the object as Instance, so it must run before anything else.
 * SetContent maps a PopupType to a popup in one of two ways: it creates a dedicated prefab once
 * and caches its script, or it swaps the script on the shared confirm or not-enough container by
 * destroying the old component and adding the requested one. The static listOpeningPopup is the
 * shared record of open popups; IsPopupOpen and GetOpeningPopup search it by concrete script type,
 * and CloseAll empties it. A full-screen dim fades in and out with LeanTween, and its click is
 * wired to CloseAll only when a fade-in finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

public class UIPopup : MonoBehaviour 
{
	/// <summary>
	/// Set by Init to the instance that ran it last. Static helpers such as SetCloseButton, and
	/// also BackToPopupSettings, reach the host through it, so they need Init to have run first.
	/// </summary>
	public static UIPopup Instance
	{
		get;
		private set;
	}

	private Transform thisTransform;
	
	/// <summary>
	/// Static, so it is shared across every host and reachable by the popups. This class only
	/// reads, searches and clears it and never adds to it. Every lookup walks it front to back and
	/// returns the first match.
	/// </summary>
	public static List<Popup> listOpeningPopup = new List<Popup>();
	/// <summary>
	/// Holds popups waiting to open. HandleOpenPopupCallback starts only the first entry and then
	/// drops the rest.
	/// </summary>
	public static List<Popup> listQueuePopup = new List<Popup>();
	/// <summary>
	/// Set to false by Init, Clear, HandleOpenPopupCallback and HandleClosePopupCallback. No code
	/// in this class sets it to true.
	/// </summary>
	public static bool isOpeningPopup = false;
	
	private float offset = 0.15f;
	private Bounds childBounds;
	/// <summary>
	/// True from ShowDim until HideDim or HideDimImmediate. Only ShowDim reads it, so repeated
	/// ShowDim calls while the dim is up do nothing and stacked popups share one dim.
	/// </summary>
	private bool dimOpened = false;
	private TweenScale tempScale;
	/// <summary>
	/// True only while CloseAll or CloseAllNoAnimation walks the opening list, and false again
	/// before either returns. It is public so other code can read it during that window.
	/// </summary>
	public bool isCloseAll = false;

	/// <summary>
	/// When true, ShowDimCallback leaves the dim with no click action, so tapping outside a popup
	/// does not close everything. It is read only when a fade-in ends, so a change made while the
	/// dim is already up takes effect at the next ShowDim.
	/// </summary>
	public bool DisableDim2Close = false;

	/// <summary>
	/// Holds the last type passed to SetContent. The switch there and its IsPopupOpen and
	/// GetOpeningPopup checks read this copy, not the parameter.
	/// </summary>
	private UIPopup.PopupType type;
	
	/// <summary>
	/// Resets the shared static state without needing an instance. Unlike Init, it touches no
	/// GameObject, so a dim or popup still on screen stays visible even though the lists no longer
	/// know about it.
	/// </summary>
	public static void Clear()
	{
		if(listOpeningPopup != null) {
			listOpeningPopup.Clear();
		}
		if(listQueuePopup != null) {
			listQueuePopup.Clear();
		}
		isOpeningPopup = false;
	}

	/// <summary>
	/// Text shown by the ERROR popup. Callers set it before calling SetContent(ERROR), which copies
	/// it into the popup on every open.
	/// </summary>
	public string errorContent = string.Empty;

	/// <summary>
	/// Both tutorial dims are optional children of DimPanel. Init leaves these fields null when the
	/// children are missing.
	/// </summary>
	private GameObject tutorialDim;
	private GameObject tutorialDimWhite;
	/// <summary>
	/// These flags record the wanted state, not the visible one: they flip at the start of a fade,
	/// and the finish callbacks compare against them.
	/// </summary>
	public bool showingTutorialDim = false;
	public bool showingTutorialDimWhite = false;

	private float showDimDuration = 0.3f;
	private float hideDimDuration = 0.5f;
	
	/// <summary>
	/// Fades the dark tutorial dim from alpha 0 to 0.85 over 0.3 seconds. A second call while it is
	/// already shown returns at once, so a running fade is not restarted.
	/// </summary>
	public void ShowTutorialDim()
	{
		if(showingTutorialDim)
		{
			return;
		}
		
		showingTutorialDim = true;
		
		// Setting from to 0 makes the fade start at 0 even if an earlier fade-out left the widget
		// partly visible; for example, an alpha of 0.4 drops to 0 and then rises to 0.85.
		TweenAlpha.Begin(tutorialDim, 0.3f, 0.85f).from = 0;
		
		tutorialDim.SetActive(true);
	}

	/// <summary>
	/// Fades the tutorial dim to alpha 0 over 0.3 seconds. The object is deactivated only when the
	/// fade finishes, in HideTutorialDimFinished.
	/// </summary>
	public void HideTutorialDim()
	{
		if(!showingTutorialDim)
		{
			return;
		}
		// Cleared before the fade starts. If ShowTutorialDim runs during the fade-out it sets the
		// flag back to true, and HideTutorialDimFinished then leaves the object active.
		showingTutorialDim = false;
		
		TweenAlpha tween = TweenAlpha.Begin(tutorialDim, 0.3f, 0f);
		EventDelegate.Add(tween.onFinished, new EventDelegate.Callback(HideTutorialDimFinished));
	}
	
	/// <summary>
	/// Unlike the dark dim, the white dim is switched on at once with no fade-in.
	/// </summary>
	public void ShowTutorialDimWhite()
	{
		if(showingTutorialDimWhite)
		{
			return;
		}
		
		showingTutorialDimWhite = true;
		
		tutorialDimWhite.SetActive(true);
	}

	/// <summary>
	/// Mirrors HideTutorialDim for the white dim: a 0.3 second fade to alpha 0, with deactivation
	/// left to HideTutorialDimWhiteFinished.
	/// </summary>
	public void HideTutorialDimWhite()
	{
		if(!showingTutorialDimWhite)
		{
			return;
		}
		showingTutorialDimWhite = false;
		TweenAlpha tween = TweenAlpha.Begin(tutorialDimWhite, 0.3f, 0f);
		EventDelegate.Add(tween.onFinished, new EventDelegate.Callback(HideTutorialDimWhiteFinished));
	}
	
	/// <summary>
	/// Runs when the fade-out tween ends. The flag check skips deactivation if ShowTutorialDimWhite
	/// was called while the fade was running.
	/// </summary>
	void HideTutorialDimWhiteFinished()
	{
		if(!showingTutorialDimWhite)
			tutorialDimWhite.SetActive(false);
	}
	
	/// <summary>
	/// Same guard as the white variant: the dark dim is switched off only if nothing asked to show
	/// it again during the fade.
	/// </summary>
	void HideTutorialDimFinished()
	{
		if(!showingTutorialDim)
		{
			tutorialDim.SetActive(false);
		}
	}

	/// <summary>
	/// Must run before any other instance method. It caches the transform, the popup parent, the
	/// dim sprite and the two shared popup containers, and publishes this object as Instance.
	/// Calling it again empties both static lists without closing any popup.
	/// </summary>
	public void Init () 
	{
		listOpeningPopup.Clear();
		listQueuePopup.Clear();

		isOpeningPopup = false;
		thisTransform = transform;
		Instance = this;
		
		// Uses the legacy active property to switch the host's own GameObject on.
		thisTransform.gameObject.active = true;

		// The child named UIPopup parents every popup. DimPanel is looked up under this object's
		// parent, not under this object.
		popupParent = thisTransform.Find("UIPopup").gameObject;
		dimBackground = thisTransform.parent.transform.Find("DimPanel/DimBg").gameObject;

		Transform tempTransform = thisTransform.parent.transform.Find("DimPanel/TutorialDimBg");
		if(tempTransform != null)
		{
			tutorialDim = tempTransform.gameObject;
		}

		tempTransform = thisTransform.parent.transform.Find("DimPanel/TutorialDimBgWhite");
		if(tempTransform != null)
		{
			tutorialDimWhite = tempTransform.gameObject;
		}

		dimBackgroundSprite = dimBackground.GetComponent<UISprite>();

		// The dim starts hidden; only ShowDim turns it on.
		NGUITools.SetActive(dimBackground, false);
		
		// Once the tutorial is complete, the dark tutorial dim is hidden from the start.
		if (ChapterManager.IsTutorialCompleted)
		{
			NGUITools.SetActive(tutorialDim, false);
		}
		
		// Clicking the dim sends the CloseAll message to this object. HideDim, ShowDimCallback and
		// the Enable/Disable helpers later switch the message name between CloseAll and empty.
		UIButtonMessage UIButton = dimBackground.GetComponent<UIButtonMessage>();
		UIButton.target = gameObject;
		UIButton.functionName = "CloseAll";
		
		// These two transforms are shared by many popup types. SetContent removes the script on
		// them and adds the script for the requested type.
		popupConfirm = thisTransform.Find("UIPopup/PopupConfirm");
		popupNotEnough = thisTransform.Find("UIPopup/PopupNotEnough");
		
		// Switches off each child of the popup parent, so no popup object placed in the scene is
		// visible at start.
		NGUITools.SetActiveChildren(popupParent, false);
	}

	/// <summary>
	/// Wired as the dim's click action. It does nothing when no popup is listed. Otherwise it calls
	/// CloseAll(false) on each listed popup, empties the list, fades the dim out and hides the
	/// loading indicator.
	/// </summary>
	public void CloseAll() 
	{
		if(listOpeningPopup.Count > 0) {
			isCloseAll = true;
			foreach(Popup popup in listOpeningPopup) {
				popup.CloseAll(false);
			}
			// The list is emptied after the loop, so IsPopupOpen and GetOpeningPopup report
			// nothing open once this returns.
			listOpeningPopup.Clear();
			HideDim();
			isCloseAll = false;
			UIManager.Instance.HideLoadingIndicator();
		}
	}
	
	/// <summary>
	/// Same mass close, but it passes true to each popup and leaves the dim alone. It also resets
	/// Global.isAnimatingPopup and Global.openingPopup to false. Callers that need the dim gone
	/// must also call HideDim or HideDimImmediate.
	/// </summary>
	public void CloseAllNoAnimation()
	{
		if(listOpeningPopup.Count > 0)
		{
			isCloseAll = true;
			foreach(Popup popup in listOpeningPopup) {
				popup.CloseAll(true);
			}
			listOpeningPopup.Clear();
			isCloseAll = false;
			Global.isAnimatingPopup = false;
			Global.openingPopup = false;
			UIManager.Instance.HideLoadingIndicator();
		}
	}

	/// <summary>
	/// Called when a popup finishes opening. It sets the popup's local scale to exactly 1, whatever
	/// the tween left, marks a popup as open globally and clears isOpeningPopup.
	/// </summary>
	public void HandleOpenPopupCallback(Popup popup) {
		Global.openingPopup = true;
		popup.thisTransform.localScale = Vector3.one;
		isOpeningPopup = false;

		// Only the head of the queue is started, and then the whole queue is emptied. For example,
		// with [A, B] queued, A.Init() runs and B is dropped without ever opening.
		if (listQueuePopup.Count > 0)
		{
			listQueuePopup[0].Init();
			listQueuePopup.Clear();
		}
	}

	/// <summary>
	/// Closes, without animation, the first open popup whose script is a UIPopupNotEnough.
	/// SetContent calls this before it swaps the script on the not-enough container.
	/// </summary>
	public void ClosePopupNotEnough() 
	{
		UIPopupNotEnough popup = GetOpeningPopupNotEnough();
		if (popup != null) {
			popup.CloseNoAnimation(false, true, false);
		}
	}
	
	/// <summary>
	/// Confirm-container counterpart: closes the first open UIPopupConfirm-derived popup without
	/// animation, if there is one.
	/// </summary>
	public void ClosePopupConfirm() 
	{
		UIPopupConfirm popup = GetOpeningPopupConfirm();
		if (popup != null) {
			popup.CloseNoAnimation(false, true, false);
		}
	}

	/// <summary>
	/// Linear search that returns the first match. Subclasses count too, because the as-cast
	/// succeeds for any derived type.
	/// </summary>
	private UIPopupConfirm GetOpeningPopupConfirm()
	{
		for(int i = 0; i < listOpeningPopup.Count; i++)
		{
			UIPopupConfirm temp = listOpeningPopup[i] as UIPopupConfirm;
			if(temp != null)
			{
				return temp;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Same search for the not-enough family. The scripts SetContent adds to that container all
	/// derive from UIPopupNotEnough, so any of them is found here.
	/// </summary>
	private UIPopupNotEnough GetOpeningPopupNotEnough()
	{
		for(int i = 0; i < listOpeningPopup.Count; i++)
		{
			UIPopupNotEnough temp = listOpeningPopup[i] as UIPopupNotEnough;
			if(temp != null)
			{
				return temp;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first open popup whose script matches the type, or null. Only the types with a
	/// case below can be searched; any other type returns null even while that popup is open.
	/// </summary>
	public Popup GetOpeningPopup(UIPopup.PopupType pType) 
	{
		switch(pType)
		{
			// Each case is the same first-match search with a different concrete script type. A
			// type that needs lookup needs its own case here.
			case UIPopup.PopupType.SEND_MAIL_CONFIRM:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupSendMail temp = listOpeningPopup[i] as UIPopupSendMail;
					if(temp != null)
					{
						return temp;	
					}
				}	
			}
			break;	
			case UIPopup.PopupType.CANCEL_SPELL:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupCancelSpell temp = listOpeningPopup[i] as UIPopupCancelSpell;
					if(temp != null)
					{
						return temp;	
					}
				}	
			}
			break;
			case UIPopup.PopupType.CONFIRM_PLAY_COMIC4:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupConfirmPlayComic4 temp = listOpeningPopup[i] as UIPopupConfirmPlayComic4;
					if(temp != null)
					{
						return temp;	
					}
				}	
			}
			break;	
			case UIPopup.PopupType.INFO:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupInfo temp = listOpeningPopup[i] as UIPopupInfo;
					if(temp != null)
					{
						return temp;	
					}
				}
			}
			break;
			case UIPopup.PopupType.LOAD_VILLAGE_BY_EMAIL:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupLoadVillageByEmail temp = listOpeningPopup[i] as UIPopupLoadVillageByEmail;
					if(temp != null)
					{
						return temp;	
					}
				}
			}
			break;
			case UIPopup.PopupType.GAME_SERVICE_ALREADY_LINKED:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupGameServiceAlreadyLinked temp = listOpeningPopup[i] as UIPopupGameServiceAlreadyLinked;
					if(temp != null)
					{
						return temp;	
					}
				}
			}
			break;
			case UIPopup.PopupType.ACHIEVEMENTS:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIAchievements temp = listOpeningPopup[i] as UIAchievements;
					if(temp != null)
					{
						return temp;	
					}
				}
			}
			break;
			case UIPopup.PopupType.PURCHASE_RESOURCE:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupPurchaseResource temp = listOpeningPopup[i] as UIPopupPurchaseResource;
					if(temp != null)
					{
						return temp;	
					}
				}	
			}
			break;
			case UIPopup.PopupType.DONATE_TROOPS:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupDonateTroops temp = listOpeningPopup[i] as UIPopupDonateTroops;
					if(temp != null)
					{
						return temp;	
					}
				}	
			}
			break;
			case UIPopup.PopupType.REVENGE:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupRevenge temp = listOpeningPopup[i] as UIPopupRevenge;
					if(temp != null)
					{
						return temp;	
					}
				}	
			}
			break;
			case UIPopup.PopupType.LINK_DEVICE:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					// LINK_DEVICE matches UIPopupLinkDevice_NEW and LINK_DEVICE_BY_EMAIL matches
					// UIPopupLinkDevice, the same scripts SetContent stores in popupLinkDevice and
					// popupLinkDeviceByEmail.
					UIPopupLinkDevice_NEW temp = listOpeningPopup[i] as UIPopupLinkDevice_NEW;
					if(temp != null)
					{
						return temp;	
					}
				}	
			}
			break;
			case UIPopup.PopupType.LINK_DEVICE_BY_EMAIL:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupLinkDevice temp = listOpeningPopup[i] as UIPopupLinkDevice;
					if(temp != null)
					{
						return temp;	
					}
				}	
			}
			break;
			case UIPopup.PopupType.SETTINGS:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupSetting temp = listOpeningPopup[i] as UIPopupSetting;
					if(temp != null)
					{
						return temp;	
					}
				}
			}
			break;
			case UIPopup.PopupType.FREE_BUILDER:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupFreeBuilder temp = listOpeningPopup[i] as UIPopupFreeBuilder;
					if(temp != null)
					{
						return temp;	
					}
				}	
			}
			break;
			case UIPopup.PopupType.KICK_OUT_CLAN:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupKickOutClanMember temp = listOpeningPopup[i] as UIPopupKickOutClanMember;
					if(temp != null)
					{
						return temp;	
					}
				}	
			}
			break;
		}
		
		return null;
	}
	
	/// <summary>
	/// Same first-match search as GetOpeningPopup, but it answers true or false. The set of handled
	/// types differs from GetOpeningPopup's, and any type without a case answers false, so
	/// SetContent's "already open" guard for such a type always passes.
	/// </summary>
	public bool IsPopupOpen(UIPopup.PopupType pType) 
	{
		switch(pType)
		{
			case UIPopup.PopupType.FIRST_START_SCREEN:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopup1stStart temp = listOpeningPopup[i] as UIPopup1stStart;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			
			case UIPopup.PopupType.PLAY_LONG_TIME:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupPlayLongTime temp = listOpeningPopup[i] as UIPopupPlayLongTime;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			
			case UIPopup.PopupType.HUMAN_CONFIRM:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupHumanConfirm temp = listOpeningPopup[i] as UIPopupHumanConfirm;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			
			case UIPopup.PopupType.TRAIN_TROOPS:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupTrainTroops temp = listOpeningPopup[i] as UIPopupTrainTroops;
					if(temp != null)
					{
						return true;	
					}
				}
			}
			break;
			
	        case UIPopup.PopupType.ADD_GAME_SERVICE_TO_VILLAGE:
	        {
		        for (int i = 0; i < listOpeningPopup.Count; i++)
		        {
			        UIPopupAddGameServiceToAccount temp = listOpeningPopup[i] as UIPopupAddGameServiceToAccount;
			        if (temp != null)
			        {
				        return true;
			        }
		        }	
	        }
		    break;

	        case UIPopup.PopupType.LOAD_VILLAGE_BY_EMAIL:
	        {
		        for (int i = 0; i < listOpeningPopup.Count; i++)
		        {
			        UIPopupLoadVillageByEmail temp = listOpeningPopup[i] as UIPopupLoadVillageByEmail;
			        if (temp != null)
			        {
				        return true;
			        }
		        }	
	        }
		    break;

	        case UIPopup.PopupType.GAME_SERVICE_ALREADY_LINKED:
	        {
		        for (int i = 0; i < listOpeningPopup.Count; i++)
		        {
			        UIPopupGameServiceAlreadyLinked temp = listOpeningPopup[i] as UIPopupGameServiceAlreadyLinked;
			        if (temp != null)
			        {
				        return true;
			        }
		        }	
	        }
		    break;


	        case UIPopup.PopupType.CHANGE_NAME:
		    {
			    for (int i = 0; i < listOpeningPopup.Count; i++)
			    {
				    // CHANGE_NAME is matched by ChangeNamePanel, the script SetContent stores in
				    // popupChangeNamePanel.
				    ChangeNamePanel temp = listOpeningPopup[i] as ChangeNamePanel;
				    if (temp != null)
				    {
					    return true;
				    }
			    }
		    }
		    break;
		    
		    case UIPopup.PopupType.CONFIRM_REPLACE_VILLAGE:
		    {
			    for (int i = 0; i < listOpeningPopup.Count; i++)
			    {
				    UIPopupConfirmReplaceVillage temp = listOpeningPopup[i] as UIPopupConfirmReplaceVillage;
				    if (temp != null)
				    {
					    return true;
				    }
			    }
		    }
		    break;
		    
			case UIPopup.PopupType.PURCHASE_RESOURCE:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupPurchaseResource temp = listOpeningPopup[i] as UIPopupPurchaseResource;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			
			case UIPopup.PopupType.FREE_BUILDER:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupFreeBuilder temp = listOpeningPopup[i] as UIPopupFreeBuilder;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			case UIPopup.PopupType.PURCHASE_SHEILD:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupPurchaseSheild temp = listOpeningPopup[i] as UIPopupPurchaseSheild;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			case UIPopup.PopupType.CANCEL_SPELL:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupCancelSpell temp = listOpeningPopup[i] as UIPopupCancelSpell;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			case UIPopup.PopupType.CONFIRM_PLAY_COMIC4:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupConfirmPlayComic4 temp = listOpeningPopup[i] as UIPopupConfirmPlayComic4;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			case UIPopup.PopupType.CANCEL_BOOST_CONFIRM:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupCancelBoost temp = listOpeningPopup[i] as UIPopupCancelBoost;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			case UIPopup.PopupType.REPLACE_LAYOUT:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupReplaceLayout temp = listOpeningPopup[i] as UIPopupReplaceLayout;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			
			case UIPopup.PopupType.CANCEL_EDIT_LAYOUT:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupCancelEditVillage temp = listOpeningPopup[i] as UIPopupCancelEditVillage;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			
			case UIPopup.PopupType.CONFIRM_REMOVE_ALL:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupConfirmRemoveAll temp = listOpeningPopup[i] as UIPopupConfirmRemoveAll;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			
			case UIPopup.PopupType.GAME_SERVICE_ALERT:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupGameServiceAlert temp = listOpeningPopup[i] as UIPopupGameServiceAlert;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			
			case UIPopup.PopupType.SAVE_ACTIVE_LAYOUT:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupSaveActiveVillage temp = listOpeningPopup[i] as UIPopupSaveActiveVillage;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			
			
			case UIPopup.PopupType.INFO:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupInfo temp = listOpeningPopup[i] as UIPopupInfo;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			
			case UIPopup.PopupType.SEND_JOIN_CLAN_REQUEST:
				CloseAllNoAnimation();
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupSendJoinClan temp = listOpeningPopup[i] as UIPopupSendJoinClan;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			
			case UIPopup.PopupType.FINISH_BUILDING_NOW:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupFinishNow temp = listOpeningPopup[i] as UIPopupFinishNow;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			
			case UIPopup.PopupType.LEADERBOARD:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UILeaderboard temp = listOpeningPopup[i] as UILeaderboard;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			
			case UIPopup.PopupType.ENTER_FIGHT_SCREEN:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupEnterFightScreen temp = listOpeningPopup[i] as UIPopupEnterFightScreen;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			
			case UIPopup.PopupType.SURRENDER_CONFIRM:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupSurrender temp = listOpeningPopup[i] as UIPopupSurrender;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			
			case UIPopup.PopupType.END_BATTLE_CONFIRM:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupEndBattle temp = listOpeningPopup[i] as UIPopupEndBattle;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			
			case UIPopup.PopupType.REVENGE:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupRevenge temp = listOpeningPopup[i] as UIPopupRevenge;
					if(temp != null)
					{
						return true;	
					}
				}	
			}
			break;
			
			case UIPopup.PopupType.UPDATE_GAME:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupUpdateGame temp = listOpeningPopup[i] as UIPopupUpdateGame;
					if(temp != null)
					{
						return true;	
					}
				}
			}
			break;
			
			case UIPopup.PopupType.PROMO_IAP_SUCCESS:
			{
				for(int i = 0; i < listOpeningPopup.Count; i++)
				{
					UIPopupPromoIAP temp = listOpeningPopup[i] as UIPopupPromoIAP;
					if(temp != null)
					{
						return true;	
					}
				}
			}
			break;
		}
		
		return false;
	}

    /// <summary>
    /// Called when a popup finishes closing. It hides the popup's GameObject and clears
    /// isOpeningPopup and Global.isClosingPopup. It does not remove the popup from
    /// listOpeningPopup.
    /// </summary>
    public void HandleClosePopupCallback(Popup popup) 
    {
        NGUITools.SetActive(popup.gameObject, false);
		isOpeningPopup = false;
		Global.isClosingPopup = false;
	}
	
	/// <summary>
	/// Clears the message name the dim sends, so a click no longer reaches CloseAll.
	/// EnableDimFunction restores it, and the next HideDim or ShowDimCallback overwrites either
	/// setting.
	/// </summary>
	public void DisableDimFunction()
	{
		dimBackground.GetComponent<UIButtonMessage>().functionName = string.Empty;
	}
	
	public void EnableDimFunction()
	{
		dimBackground.GetComponent<UIButtonMessage>().functionName = "CloseAll";
	}
	
	/// <summary>
	/// Fades the dim from its current alpha to 0 over 0.3 seconds, then LeanTween sends
	/// HideDimCallback to this object. For example, if this is called when the fade-in has reached
	/// 0.35, the tween runs from 0.35 to 0 over the full 0.3 seconds.
	/// </summary>
	public void HideDim()
	{
		dimOpened = false;
		// The click action is removed at the start of the fade, so tapping the fading dim cannot
		// run CloseAll again.
		dimBackground.GetComponent<UIButtonMessage>().functionName = string.Empty;
		
		// Cancelling first stops a running fade-in, which would otherwise keep writing alpha and
		// then fire ShowDimCallback, putting the click action back.
		LeanTween.cancel(dimBackgroundSprite.gameObject);
		// LeanTween's message form: when the tween ends, the onComplete method name is sent to the
		// onCompleteTarget GameObject.
		Hashtable optional = new Hashtable();
		optional.Add("onComplete", "HideDimCallback");
		optional.Add("onCompleteTarget", gameObject);
		LeanTween.value(dimBackgroundSprite.gameObject, (float p) => DoUpdateDimAlpha(p), dimBackgroundSprite.alpha, 0f, 0.3f, optional);
	}
	
	/// <summary>
	/// Runs after the dim is gone. If an object is selected, its info panel is not showing and no
	/// shop or campaign is open, it first rebuilds the object's info buttons when it has none. It
	/// then shows the info again while the object is still being selected, unless
	/// Global.stopShowObjectInfoAfterHideDim asks to skip this once.
	/// </summary>
	public void HideDimCallback()
	{
		NGUITools.SetActive(dimBackground, false);
		if(ObjectManager.Instance.currentObject != null && !UIObjectInfo.Instance.isShowing && !Global.openingShopOrCampaign)
		{
			if(ObjectManager.Instance.currentObject.GetUIObjectInfo().Count == 0)
			{
				ObjectManager.Instance.currentObject.SetButtonsInfo();
			}
			if(ObjectManager.Instance.currentObject.state == TileObject.State.SELECTING && !Global.stopShowObjectInfoAfterHideDim)
			{
				UIObjectInfo.Instance.Show(ObjectManager.Instance.currentObject, true);
			}
		}
		// The skip flag is one-shot: it is reset on every call, whether or not the info was shown.
		Global.stopShowObjectInfoAfterHideDim = false;
	}
	
	/// <summary>
	/// Hides the dim with no fade. It cancels any dim tween and runs HideDimCallback at once, so
	/// the object-info restore happens before this returns.
	/// </summary>
	public void HideDimImmediate()
	{
		dimOpened = false;
		dimBackground.GetComponent<UIButtonMessage>().functionName = string.Empty;
		
		LeanTween.cancel(dimBackgroundSprite.gameObject);
		HideDimCallback();
	}
	
	public void ShowDim()
	{
		if(!dimOpened)
		{
			if(ObjectManager.Instance!=null && ObjectManager.Instance.currentObject!=null)
			{
				// The selected object's info panel is hidden right away. HideDimCallback may show
				// it again once the dim is hidden.
				UIObjectInfo.Instance.HideImmediately(ObjectManager.Instance.currentObject);
			}
			dimOpened= true;
			
			NGUITools.SetActive(dimBackground, true);
			// Alpha is reset to 0, so the fade always runs from 0 to 0.7 over 0.3 seconds, even if
			// HideDimImmediate left the sprite at a higher alpha.
			dimBackground.GetComponent<UISprite>().alpha = 0;
			LeanTween.cancel(dimBackgroundSprite.gameObject);
			Hashtable optional = new Hashtable();
			optional.Add("onComplete", "ShowDimCallback");
			optional.Add("onCompleteTarget", gameObject);
			// The click action is set only in ShowDimCallback, when this fade ends; if an earlier
			// HideDim emptied it, the dim stays unclickable during the fade.
			LeanTween.value(dimBackgroundSprite.gameObject, (float p) => DoUpdateDimAlpha(p), dimBackgroundSprite.alpha, 0.7f, 0.3f, optional);
		}
	}	
	
	/// <summary>
	/// Per-frame setter that LeanTween.value drives for both the fade-in and the fade-out.
	/// </summary>
	private void DoUpdateDimAlpha(float updateVal)
	{
		dimBackgroundSprite.alpha = updateVal;
	}
	
	/// <summary>
	/// Sets the dim's click action once the fade-in ends: empty when DisableDim2Close is set,
	/// CloseAll otherwise.
	/// </summary>
	public void ShowDimCallback()
	{
		dimBackground.GetComponent<UIButtonMessage>().functionName = DisableDim2Close ? string.Empty : "CloseAll";

	}

	/// <summary>
	/// Calls UnityEngine.Object.Destroy on the container's UIPopupConfirm-derived script, not on
	/// this class's parameterless Destroy. Unity defers the removal to the end of the frame, so for
	/// that frame the old script sits beside the new one SetContent adds.
	/// </summary>
	public void RemoveComponent(Transform aPopup) 
	{
		Destroy(aPopup.GetComponent<UIPopupConfirm>());	
	}
	
	/// <summary>
	/// Same deferred removal for the UIPopupNotEnough-derived script on the other shared container.
	/// </summary>
	public void RemovePopupNotEnoughtScript(Transform aPopup)
	{
		Destroy(aPopup.GetComponent<UIPopupNotEnough>());
	}
	
	/// <summary>
	/// Points a popup's close button at the ClosePopup message on the host's GameObject. Most
	/// prefabs keep BtnClose as a direct child. PopupAchievements keeps it deeper, so its name
	/// selects the longer path. Instance must already be set.
	/// </summary>
	public static void SetCloseButton(Transform popup) 
	{
		string btnClose = "BtnClose";
		if(popup.name == "PopupAchievements")
		{
			btnClose = "Anchor/Container/BgPanel/BtnClose";
		}

		UIButtonMessage btn = popup.Find(btnClose).gameObject.GetComponent<UIButtonMessage>();
		btn.target = Instance.gameObject;
		btn.functionName = "ClosePopup";
	}

	/// <summary>
	/// Keys for SetContent. Only some values have cases in IsPopupOpen or GetOpeningPopup, and the
	/// LANGUAGE case in SetContent opens nothing.
	/// </summary>
	public enum PopupType   
	{
		SETTINGS,
		FRIENDS,
		ACHIEVEMENTS,
		LANGUAGE,
		ERROR,
		ABOUT,
		HELP,
		LINK_DEVICE,
		INBOX,
		LEADERBOARD,
		INFO,
		UPGRADE,
		TRAIN_TROOPS,
		CLAN,
		RESEARCH,
		CREATE_SPELLS,
		UPGRADE_UNIT,
		CONFIRM,
		SEND_JOIN_CLAN_REQUEST,
		DEMOTE_TO_CLAN_MEMBER,
		DEMOTE_TO_CLAN_ELDER,		
		PROMOTE_TO_CLAN_ELDER,
		PROMOTE_TO_CLAN_LEADER,
		PROMOTE_TO_CLAN_COLEADER,
		KICK_OUT_CLAN,
		LEAVE_CLAN,
		FINISH_BUILDING_NOW,
		OPEN_SHOP_TREASURE,
		PURCHASE_RESOURCE,
		PURCHASE_SHEILD,
		FREE_BUILDER,
		FINISH_REGEN_HERO,
		CANCEL_REMOVE_OBSTACLE,
		CANCEL_SPELL,
		CANCEL_BUILDING,
		EXIT_CONFIRM,
		SELL_CONFIRM,
		BOOST_CONFIRM,
		SEND_MAIL_CONFIRM,
		ENTER_FIGHT_SCREEN,
		REVENGE,
		FIRST_START_SCREEN,
		REQUEST_TROOPS,
		REQUEST_NOW,
		DONATE_TROOPS,
		DEFENSE_NOTICE,
		SURRENDER_CONFIRM,
		END_BATTLE_CONFIRM,
		COMIC_CONFIRM,
		CHANGE_LANGUAGE_CONFIRM,
		CANCEL_BOOST_CONFIRM,
		CONNECTING_SERVER,
		UPDATE_GAME,
		VIEW_PROFILE,
		REARM_ALL,
		UPGRADE_MULTI_WALL,
		CONFIRM_CHANGE_NAME,
		PROMO_IAP_SUCCESS,
		REPLACE_LAYOUT,
		CANCEL_EDIT_LAYOUT,
		CONFIRM_REMOVE_ALL,
		MOVE_BLOCKED_BUILDING,
		SAVE_ACTIVE_LAYOUT,
		CHANGE_NAME,
		GAME_SERVICE_ALERT,
		LINK_DEVICE_BY_EMAIL,
		CONFIRM_REPLACE_VILLAGE,
		ADD_GAME_SERVICE_TO_VILLAGE,
		LOAD_VILLAGE_BY_EMAIL,
		GAME_SERVICE_ALREADY_LINKED,
		SIGN_IN_REMINDER,
		PLAY_LONG_TIME,
		HUMAN_CONFIRM,
		CLICK_PEARL_SUCCESS,
		TAKE_BREAK,
		CONFIRM_PLAY_COMIC4,
	}

	/// <summary>
	/// Cached popup scripts. Each starts null, SetContent fills it on first use, and later calls
	/// reopen the same instance.
	/// </summary>
	public UIPanel uiPanel;
	public GameObject popupParent;
	public UIFriend uiFriend;
	public UIInbox uiInbox;
	public UIAchievements uiAchievements;
	public UIViewProfile uiViewProfile;

	public UIPopupSetting popupSettings;
	public UIPopupLanguage popupLanguage;
	public UIPopupAbout popupAbout;
	public UIPopupHelp popupHelp;
	public UIPopupLinkDevice_NEW popupLinkDevice;
	public UIPopupLinkDevice popupLinkDeviceByEmail;
	private UIPopupError popupError;

	public UIPopupInfo popupInfo;
	public UIPopupRebuildClanCastle popupRebuildClanCastle;
	public UIPopupResearch popupResearch;
	public UIPopupTrainTroops popupTrainTroops;
	public UIPopupCreateSpells popupCreateSpells;
	public UIPopupDonateTroops popupDonateTroops;
	public UIPopupDefenseNotice popupDefenseNotice;
	
	public UIConnectingServer popupConnectingServer;
	public UIClan popupClan;
	public UILeaderboard popupLeaderboard;
	public UIPopupUpdateGame popupUpdateGame;
	public ChangeNamePanel popupChangeNamePanel;
	public UIPopupPromoIAP popupPromoIAP;
	public UIPopupAddGameServiceToAccount popupAddGameServiceToAccount;
	public UIPopupConfirmReplaceVillage popupConfirmReplaceVillage;
	public UIPopupLoadVillageByEmail popupLoadVillageByEmail;
	public UIPopupGameServiceAlreadyLinked popupGameServiceAlreadyLinked;
	public UIPopupGameServiceAlert popupGameServiceAlert;
	public UIPopupReplaceLayout popupReplaceLayout;
	private UIPopupMoveBlockedBuilding popupMoveBlockedBuilding;
	
	/// <summary>
	/// The script currently attached to each shared container, replaced by every SetContent call
	/// that targets that container.
	/// </summary>
	private UIPopupConfirm scrPopupConfirm;
	private UIPopupNotEnough scrPopupNotEnough;
	
	public UIPopup1stStart popup1stStart;
	public UIPopupPlayLongTime popupPlayLongtime;
	public UIPopupHumanConfirm popupHumanConfirm;
	public UIPopupClickPearlSuccess popupClickPearlSuccess;
	public UIPopupTakeBreak popupTakeBreak;
	
	private UIPopupSignInReminder popupSignInReminder;

	/// <summary>
	/// The shared containers Init finds under UIPopup. Many popup types take turns on each one
	/// through script swapping.
	/// </summary>
	private Transform popupNotEnough;
	private Transform popupConfirm;
	
	private UIButtonMessage btn;

	/// <summary>
	/// Scratch reference to the transform SetContent has just created or spawned; it is only
	/// meaningful inside one case.
	/// </summary>
	private Transform tempUIPrefab;
	
	private GameObject dimBackground;
	private UISprite dimBackgroundSprite;
	
	/// <summary>
	/// LANGUAGE has an empty case in SetContent, so this only activates the host.
	/// </summary>
	public void OpenLanguageSetting() 
	{
		SetContent(UIPopup.PopupType.LANGUAGE);
	}

	public void OpenPopupAbout() 
	{
		SetContent(UIPopup.PopupType.ABOUT);
	}

	public void OpenPopupHelp() 
	{
		SetContent(UIPopup.PopupType.HELP);
	}

	/// <summary>
	/// With openNewAccount, the email variant opens and, if it is found among the open popups,
	/// jumps to its create-profile panel. Otherwise the device-link variant opens.
	/// </summary>
	public void OpenPopupLinkDevice(bool openNewAccount = false) 
	{
		SetContent(openNewAccount ? UIPopup.PopupType.LINK_DEVICE_BY_EMAIL : UIPopup.PopupType.LINK_DEVICE);
		if(openNewAccount)
		{
			// The extra step runs only if the popup is already in listOpeningPopup by now;
			// otherwise temp is null and the step is skipped.
			UIPopupLinkDevice temp = GetOpeningPopup(UIPopup.PopupType.LINK_DEVICE_BY_EMAIL) as UIPopupLinkDevice;
			if(temp != null)
			{
				temp.EventOpenCreateProfilePanelFromSetting();
			}
		}
	}
	
	/// <summary>
	/// Goes through Instance rather than this, so settings reopen on the published host.
	/// </summary>
	public void BackToPopupSettings()
	{
		Instance.SetContent(UIPopup.PopupType.SETTINGS);
	}

	/// <summary>
	/// Static helper that disables a SpringPosition on the camera so it stops moving, then sets
	/// local y to 0 while keeping x and z. For example, (5, 120, -10) becomes (5, 0, -10).
	/// </summary>
	public static void ResetCameraPos(Transform dragableCamera)
	{
		SpringPosition sp = dragableCamera.gameObject.GetComponent<SpringPosition>();
		if(sp)
		{
			sp.enabled = false;
		}
		dragableCamera.localPosition = new Vector3(dragableCamera.localPosition.x, 0, dragableCamera.localPosition.z);
	}

	/// <summary>
	/// Central dispatcher: opens the popup for pType, building it on first use. The SmartFox data
	/// object goes only to the confirm-family Init calls. aData carries per-type arguments; an
	/// empty params array becomes null, so each case can test aData against null.
	/// </summary>
	public void SetContent(PopupType pType, Sfs2X.Entities.Data.ISFSObject data = null, params object[] aData) 
	{
		if (aData != null && aData.Length == 0) aData = null;
		type = pType;

		// The host is activated first, so any popup created below lands under an active parent.
		NGUITools.SetActive(thisTransform.gameObject, true);
		
		// A running clan-chat move to the troop request is stopped before any popup opens.
		if(UIClanChat.Instance != null && UIClanChat.Instance.isMovingToRequest)
		{
			UIClanChat.Instance.StopMoveToRequestTroop();
		}
		
		switch(type)
		{
		// Resource-prefab pattern: if the type is not already open, the prefab under
		// Global.uiPrefabPath is instantiated under the popup parent once and its script cached;
		// Init(aData) then runs on every open. UPDATE_GAME, PROMO_IAP_SUCCESS and
		// ADD_GAME_SERVICE_TO_VILLAGE only call Init; the other cases in this group also call
		// Open.
		case UIPopup.PopupType.UPDATE_GAME:
			if (!IsPopupOpen(type))
			{
				if (popupUpdateGame == null)
				{
					tempUIPrefab = NGUITools.AddChild(popupParent, Resources.Load(Global.uiPrefabPath + "Popup/PopupUpdateGame") as GameObject).transform;
					tempUIPrefab.name = "PopupUpdateGame";
					popupUpdateGame = tempUIPrefab.GetComponent<UIPopupUpdateGame>();
				}
			
				popupUpdateGame.Init(aData);
			}
		break;
		
		case UIPopup.PopupType.CHANGE_NAME:
			if (!IsPopupOpen(type))
			{
				if (popupChangeNamePanel == null)
				{
					tempUIPrefab = NGUITools.AddChild(popupParent, Resources.Load(Global.uiPrefabPath + "Popup/PopupChangeName") as GameObject).transform;
					tempUIPrefab.name = "PopupChangeName";
					popupChangeNamePanel = tempUIPrefab.GetComponent<ChangeNamePanel>();
				}
			
				popupChangeNamePanel.Init(aData);
				popupChangeNamePanel.Open();
			}
		break;
		
		case UIPopup.PopupType.REPLACE_LAYOUT:
			if (!IsPopupOpen(type))
			{
				if (popupReplaceLayout == null)
				{
					tempUIPrefab = NGUITools.AddChild(popupParent, Resources.Load(Global.uiPrefabPath + "Popup/PopupReplaceLayout") as GameObject).transform;
					tempUIPrefab.name = "PopupReplaceLayout";
					popupReplaceLayout = tempUIPrefab.GetComponent<UIPopupReplaceLayout>();
				}
				
				popupReplaceLayout.Init(aData);
				popupReplaceLayout.Open();
			}
		break;
		
		case UIPopup.PopupType.CONFIRM_REPLACE_VILLAGE:
			if (!IsPopupOpen(type))
			{
				if (popupConfirmReplaceVillage == null)
				{
					tempUIPrefab = NGUITools.AddChild(popupParent, Resources.Load(Global.uiPrefabPath + "Popup/PopupConfirmReplaceVillage") as GameObject).transform;
					tempUIPrefab.name = "PopupConfirmReplaceVillage";
					popupConfirmReplaceVillage = tempUIPrefab.GetComponent<UIPopupConfirmReplaceVillage>();
				}
				
				popupConfirmReplaceVillage.Init(aData);
				popupConfirmReplaceVillage.Open();
			}
		break;
		
		case UIPopup.PopupType.LOAD_VILLAGE_BY_EMAIL:
			if (!IsPopupOpen(type))
			{
				if (popupLoadVillageByEmail == null)
				{
					tempUIPrefab = NGUITools.AddChild(popupParent, Resources.Load(Global.uiPrefabPath + "Popup/PopupLoadVillageByEmail") as GameObject).transform;
					tempUIPrefab.name = "PopupLoadVillageByEmail";
					popupLoadVillageByEmail = tempUIPrefab.GetComponent<UIPopupLoadVillageByEmail>();
				}
				
				popupLoadVillageByEmail.Init(aData);
				popupLoadVillageByEmail.Open();
			}
		break;
		
		case UIPopup.PopupType.GAME_SERVICE_ALREADY_LINKED:
			if (!IsPopupOpen(type))
			{
				if (popupGameServiceAlreadyLinked == null)
				{
					tempUIPrefab = NGUITools.AddChild(popupParent, Resources.Load(Global.uiPrefabPath + "Popup/PopupGameServiceAlreadyLinked") as GameObject).transform;
					tempUIPrefab.name = "PopupGameServiceAlreadyLinked";
					popupGameServiceAlreadyLinked = tempUIPrefab.GetComponent<UIPopupGameServiceAlreadyLinked>();
				}
				
				popupGameServiceAlreadyLinked.Init(aData);
				popupGameServiceAlreadyLinked.Open();
			}
		break;
		
		// IsPopupOpen has no MOVE_BLOCKED_BUILDING case, so this guard always passes and every
		// call runs Init and Open again.
		case UIPopup.PopupType.MOVE_BLOCKED_BUILDING:
			if (!IsPopupOpen(type))
			{
				if (popupMoveBlockedBuilding == null)
				{
					tempUIPrefab = NGUITools.AddChild(popupParent, Resources.Load(Global.uiPrefabPath + "Popup/PopupMoveBlockedBuilding") as GameObject).transform;
					tempUIPrefab.name = "PopupMoveBlockedBuilding";
					popupMoveBlockedBuilding = tempUIPrefab.GetComponent<UIPopupMoveBlockedBuilding>();
				}
				
				popupMoveBlockedBuilding.Init(aData);
				popupMoveBlockedBuilding.Open();
			}
		break;
		
		case UIPopup.PopupType.PROMO_IAP_SUCCESS:
			if (!IsPopupOpen(type))
			{
				if (popupPromoIAP == null)
				{
					tempUIPrefab = NGUITools.AddChild(popupParent, Resources.Load(Global.uiPrefabPath + "Popup/PopupPromoIAP") as GameObject).transform;
					tempUIPrefab.name = "PopupPromoIAP";
					popupPromoIAP = tempUIPrefab.GetComponent<UIPopupPromoIAP>();
				}
				
				popupPromoIAP.Init(aData);
			}
		break;
		
		case UIPopup.PopupType.ADD_GAME_SERVICE_TO_VILLAGE:
			if (!IsPopupOpen(type))
			{
				if (popupAddGameServiceToAccount == null)
				{
					tempUIPrefab = NGUITools.AddChild(popupParent, Resources.Load(Global.uiPrefabPath + "Popup/PopupAddGameServiceToAccount") as GameObject).transform;
					tempUIPrefab.name = "PopupAddGameServiceToAccount";
					popupAddGameServiceToAccount = tempUIPrefab.GetComponent<UIPopupAddGameServiceToAccount>();
				}
				
				popupAddGameServiceToAccount.Init(aData);
			}
		break;
			
		// Pool pattern: spawn from MyPoolManager, parent the object without cloning, name it, and
		// call Init only on first creation. Every call then opens the cached popup.
		case UIPopup.PopupType.SETTINGS:
			
			if (popupSettings == null)
			{
				tempUIPrefab = MyPoolManager.Spawn("PopupSettings", false, true, default(Vector3));
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				tempUIPrefab.name = "PopupSettings";
				
				popupSettings = tempUIPrefab.GetComponent<UIPopupSetting>();
				
				popupSettings.Init();
			}
			
			// An optional first argument is read as the bool for openNews. For example,
			// SetContent(SETTINGS, null, true) sets it before Open. With no arguments, the
			// previous value stays.
			if(aData != null)
			{
				popupSettings.openNews = (bool) aData[0];
			}
			
			popupSettings.Open();
		break;

		// No popup is built or opened for LANGUAGE.
		case UIPopup.PopupType.LANGUAGE:
		break;

		case UIPopup.PopupType.ABOUT:
			if(popupAbout == null)
			{
				tempUIPrefab = MyPoolManager.Spawn("PopupAbout", false, true, default(Vector3));
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				tempUIPrefab.name = "PopupAbout";
				
				popupAbout = tempUIPrefab.GetComponent<UIPopupAbout>();
				
				popupAbout.Init();
			}
			
			// ABOUT opens without the open animation.
			popupAbout.OpenNoAnimation();

		break;

		case UIPopup.PopupType.HELP:
			if(popupHelp == null)
			{
				tempUIPrefab = MyPoolManager.Spawn("PopupHelp", false, true, default(Vector3));
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				tempUIPrefab.name = "PopupHelp";
				
				popupHelp = tempUIPrefab.GetComponent<UIPopupHelp>();
				
				popupHelp.Init();
			}
			
			popupHelp.Open();
		break;

		// Loaded from a fixed resource path and cloned with Instantiate instead of the pool. Both
		// link-device variants get the GameObject name PopupLinkDevice.
		case UIPopup.PopupType.LINK_DEVICE:
			if(popupLinkDevice == null)
			{
                tempUIPrefab = (Instantiate(Resources.Load("Prefabs/Screens/UI/Popup/PopupLinkDevice_NEW")) as GameObject).transform;
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				tempUIPrefab.name = "PopupLinkDevice";
				
				popupLinkDevice = tempUIPrefab.GetComponent<UIPopupLinkDevice_NEW>();
				
				popupLinkDevice.Init();
			}
			
			popupLinkDevice.Open();
		break;

        case UIPopup.PopupType.LINK_DEVICE_BY_EMAIL:
            if (popupLinkDeviceByEmail == null)
            {
                tempUIPrefab = (Instantiate(Resources.Load("Prefabs/Screens/UI/Popup/PopupLinkDevice")) as GameObject).transform;
                NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
                tempUIPrefab.name = "PopupLinkDevice";

                popupLinkDeviceByEmail = tempUIPrefab.GetComponent<UIPopupLinkDevice>();

                popupLinkDeviceByEmail.Init();
            }

            popupLinkDeviceByEmail.Open();
        break;

		case UIPopup.PopupType.ERROR:
			// The fight or normal error prefab is chosen only when the popup is first created.
			// Later calls reuse it on whichever screen is current.
			if(popupError == null)
			{
				if(Global.isOnFightScreen) {
					tempUIPrefab = MyPoolManager.Spawn("PopupErrorFight", false, true, default(Vector3));
				}else {
					tempUIPrefab = MyPoolManager.Spawn("PopupError", false, true, default(Vector3));
				}
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				tempUIPrefab.name = "PopupError";
				
				popupError = tempUIPrefab.GetComponent<UIPopupError>();
				
				popupError.Init();
			}
			
			// errorContent is copied on every open, so the latest value set on the host is shown.
			popupError.SetErrorContent(errorContent);
			popupError.Open();
		break;

		case UIPopup.PopupType.FRIENDS:
			if(uiFriend == null)
			{
				tempUIPrefab = MyPoolManager.Spawn("PopupFriends", false, true, default(Vector3));
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				tempUIPrefab.name = "PopupFriends";
				
				uiFriend = tempUIPrefab.GetComponent<UIFriend>();
				
				uiFriend.Init();
			}
			
			uiFriend.Open();
		break;

		case UIPopup.PopupType.ACHIEVEMENTS:
			if(uiAchievements == null)
			{
				tempUIPrefab = MyPoolManager.Spawn("PopupAchievements", false, true, default(Vector3));
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				tempUIPrefab.name = "PopupAchievements";
				
				uiAchievements = tempUIPrefab.GetComponent<UIAchievements>();
				
				uiAchievements.Init();
			}
			
			uiAchievements.Open();
		break;
		
		// Closes every open popup first. During the tutorial it then returns without opening the
		// profile, leaving nothing open.
		case UIPopup.PopupType.VIEW_PROFILE:
			CloseAllNoAnimation();
			if (ChapterManager.IsTutorialRunning)
			{
				return;
			}
			if(uiViewProfile == null)
			{
				tempUIPrefab = (Instantiate(Resources.Load("Prefabs/Screens/UI/Popup/PopupViewProfile")) as GameObject).transform;
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				tempUIPrefab.name = "PopupViewProfile";
				
				uiViewProfile = tempUIPrefab.GetComponent<UIViewProfile>();
				
				uiViewProfile.Init();
			}
			
			// The whole argument array becomes the viewed user's info. It is null when no
			// arguments were passed.
			uiViewProfile.viewingUserInfo = aData;

			uiViewProfile.Open();

			break;

		case UIPopup.PopupType.INBOX:
			if(uiInbox == null)
			{
				tempUIPrefab = (Instantiate(Resources.Load("Prefabs/Screens/UI/Popup/PopupInbox")) as GameObject).transform;
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				tempUIPrefab.name = "PopupInbox";
				
				uiInbox = tempUIPrefab.GetComponent<UIInbox>();
				
				uiInbox.Init();
			}
			
			uiInbox.Open();
		break;

		case UIPopup.PopupType.LEADERBOARD:
			// Every open popup is closed without animation before the leaderboard opens on its
			// MY_LEAGUE tab.
			CloseAllNoAnimation();
			if (!IsPopupOpen(type))
			{
				if (popupLeaderboard == null)
				{
					tempUIPrefab = MyPoolManager.Spawn("PopupLeaderboard", true, true, default(Vector3));
					
					NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, true);
					tempUIPrefab.name = "PopupLeaderboard";
					
					popupLeaderboard = tempUIPrefab.GetComponent<UILeaderboard>();
					
					popupLeaderboard.Init();
				}

				popupLeaderboard.Open(UILeaderboard.TabType.MY_LEAGUE);
			}

		break;

		// Picks one of three popups from UIPopupInfo.selectedTile, which must be set before this
		// call. A hero altar shows its hero in the training popup, a clan castle at level 0 opens
		// the rebuild popup, and anything else opens the info popup.
		case UIPopup.PopupType.INFO:
			BaseHeroAltar baseHeroAltar = UIPopupInfo.selectedTile as BaseHeroAltar;
			if(baseHeroAltar != null)
			{
				if (popupTrainTroops == null)
				{
					tempUIPrefab = MyPoolManager.Spawn("PopupTraining", false, true, default(Vector3));
					NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
					tempUIPrefab.name = "PopupTraining";
					
					popupTrainTroops = tempUIPrefab.GetComponent<UIPopupTrainTroops>();
					
					popupTrainTroops.Init();
				}
				
				// The training popup gets the hero's type name, its level record and true for its
				// info view.
				popupTrainTroops.DoShowInfo(baseHeroAltar.soldierLevelRef.type.ToString(), baseHeroAltar.soldierLevelRef, true);
			}
			else if (UIPopupInfo.selectedTile.type == TileObject.Type.CLAN_CASTLE && UIPopupInfo.selectedTile.level == 0)
			{
				if (popupRebuildClanCastle == null)
				{
					tempUIPrefab = MyPoolManager.Spawn("PopupRebuildClanCastle", false, true, default(Vector3));
					NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
					tempUIPrefab.name = "PopupRebuildClanCastle";
					
					popupRebuildClanCastle = tempUIPrefab.GetComponent<UIPopupRebuildClanCastle>();
					
					popupRebuildClanCastle.Init();
				}
				
				popupRebuildClanCastle.SetContent();
			}
			else
			{
				if(popupInfo == null)
				{
					tempUIPrefab = MyPoolManager.Spawn("PopupInfo", false, true, default(Vector3));
					NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
					tempUIPrefab.name = "PopupInfo";
					
					popupInfo = tempUIPrefab.GetComponent<UIPopupInfo>();
					
					popupInfo.Init();
				}
				
				popupInfo.SetContent(UIPopupInfo.PopupType.INFO);
			}
		break;

		// UPGRADE reuses the popup object from INFO, only switching it to its upgrade content.
		case UIPopup.PopupType.UPGRADE:
			if(popupInfo == null)
			{
				tempUIPrefab = MyPoolManager.Spawn("PopupInfo", false, true, default(Vector3));
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				tempUIPrefab.name = "PopupInfo";
				
				popupInfo = tempUIPrefab.GetComponent<UIPopupInfo>();	
				
				popupInfo.Init();
			}

			popupInfo.SetContent(UIPopupInfo.PopupType.UPGRADE);
		break;
		
		// Not-enough family: the open not-enough popup is closed, then the container's script is
		// destroyed and replaced with this type's script, which is initialised with aData. The
		// types guarded by IsPopupOpen are skipped when already open.
		case UIPopup.PopupType.FINISH_BUILDING_NOW:
			ClosePopupNotEnough();
			if(!IsPopupOpen(type))
			{
				RemovePopupNotEnoughtScript(popupNotEnough);
				scrPopupNotEnough = popupNotEnough.gameObject.AddComponent<UIPopupFinishNow>();
				scrPopupNotEnough.Init(aData);
			}
		break;

		case UIPopup.PopupType.OPEN_SHOP_TREASURE:
			ClosePopupNotEnough();
			RemovePopupNotEnoughtScript(popupNotEnough);
			scrPopupNotEnough = popupNotEnough.gameObject.AddComponent<UIPopupOpenShopTreasure>();
			scrPopupNotEnough.Init(aData);
		break;
		
		// A fresh UIPopupPurchaseResource is built with the new aData either way; an open one is
		// first closed without animation.
		case UIPopup.PopupType.PURCHASE_RESOURCE:
			ClosePopupNotEnough();
			Popup refPopup = GetOpeningPopup(type);
			if(refPopup == null)
			{
				RemovePopupNotEnoughtScript(popupNotEnough);
				scrPopupNotEnough = popupNotEnough.gameObject.AddComponent<UIPopupPurchaseResource>();
				scrPopupNotEnough.Init(aData);
			}else
			{
				refPopup.CloseNoAnimation(false, true, false);
				RemovePopupNotEnoughtScript(popupNotEnough);
				scrPopupNotEnough = popupNotEnough.gameObject.AddComponent<UIPopupPurchaseResource>();
				scrPopupNotEnough.Init(aData);
			}
		break;

		case UIPopup.PopupType.PURCHASE_SHEILD:
			ClosePopupNotEnough();
			if(!IsPopupOpen(type))
			{
				RemovePopupNotEnoughtScript(popupNotEnough);
				scrPopupNotEnough = popupNotEnough.gameObject.AddComponent<UIPopupPurchaseSheild>();
				scrPopupNotEnough.Init(aData);
			}
		break;

		case UIPopup.PopupType.FREE_BUILDER:

			ClosePopupNotEnough();
			if(!IsPopupOpen(type))
			{
				RemovePopupNotEnoughtScript(popupNotEnough);
				scrPopupNotEnough = popupNotEnough.gameObject.AddComponent<UIPopupFreeBuilder>();
				scrPopupNotEnough.Init(aData);
			}
		break;
		
		case UIPopup.PopupType.CONFIRM_CHANGE_NAME:

			ClosePopupNotEnough();
			RemovePopupNotEnoughtScript(popupNotEnough);
			scrPopupNotEnough = popupNotEnough.gameObject.AddComponent<UIPopupChangeName>();
			scrPopupNotEnough.Init(aData);
		break;
		
		case UIPopup.PopupType.BOOST_CONFIRM:

			ClosePopupNotEnough();
			RemovePopupNotEnoughtScript(popupNotEnough);
			scrPopupNotEnough = popupNotEnough.gameObject.AddComponent<UIPopupBoost>();
			scrPopupNotEnough.Init(aData);
		break;
		
		case UIPopup.PopupType.FINISH_REGEN_HERO:

			ClosePopupNotEnough();
			RemovePopupNotEnoughtScript(popupNotEnough);
			scrPopupNotEnough = popupNotEnough.gameObject.AddComponent<UIPopupHealHero>();
			scrPopupNotEnough.Init(aData);
		break;

		// Confirm family: the UIPopupConfirm-derived script on the shared container is destroyed,
		// the one for this type is added and Init runs with the SmartFox data and, for most types,
		// aData. The types guarded by IsPopupOpen are skipped when already open.
		case UIPopup.PopupType.SEND_JOIN_CLAN_REQUEST:
			if (!IsPopupOpen(type))
			{
				RemoveComponent(popupConfirm);
				scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupSendJoinClan>();
				scrPopupConfirm.Init(data, null);
			}
		break;

		// The clan role cases in this run pass null instead of aData, so extra arguments given for
		// them are ignored.
		case UIPopup.PopupType.PROMOTE_TO_CLAN_LEADER:
			RemoveComponent(popupConfirm);
			scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupPromoteToClanLeader>();
			scrPopupConfirm.Init(data, null);
		break;

		case UIPopup.PopupType.PROMOTE_TO_CLAN_COLEADER:
			RemoveComponent(popupConfirm);
			scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupPromoteToClanCoLeader>();
			scrPopupConfirm.Init(data, null);
		break;

		case UIPopup.PopupType.PROMOTE_TO_CLAN_ELDER:
			RemoveComponent(popupConfirm);
			scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupPromoteToClanElder>();
			scrPopupConfirm.Init(data, null);
		break;

		case UIPopup.PopupType.DEMOTE_TO_CLAN_MEMBER:
			RemoveComponent(popupConfirm);
			scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupDemoteToClanMember>();
			scrPopupConfirm.Init(data, null);
		break;

		case UIPopup.PopupType.DEMOTE_TO_CLAN_ELDER:
			RemoveComponent(popupConfirm);
			scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupDemoteToClanElder>();
			scrPopupConfirm.Init(data, null);
		break;

		case UIPopup.PopupType.KICK_OUT_CLAN:
			RemoveComponent(popupConfirm);
			scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupKickOutClanMember>();
			scrPopupConfirm.Init(data, null);
		break;

		case UIPopup.PopupType.LEAVE_CLAN:
			RemoveComponent(popupConfirm);
			scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupLeaveClan>();
			scrPopupConfirm.Init(data, null);
		break;

		case UIPopup.PopupType.CANCEL_REMOVE_OBSTACLE:
			RemoveComponent(popupConfirm);
			// CANCEL_REMOVE_OBSTACLE and every confirm case after it forward aData, except
			// REQUEST_TROOPS.
			scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupStopRemoveObstacle>();
			scrPopupConfirm.Init(data, aData);
		break;
		
		case UIPopup.PopupType.CANCEL_SPELL:
			if (!IsPopupOpen(type))
			{
				RemoveComponent(popupConfirm);
				scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupCancelSpell>();
				scrPopupConfirm.Init(data, aData);
			}
		break;
		
		case UIPopup.PopupType.CANCEL_BOOST_CONFIRM:
			if (!IsPopupOpen(type))
			{
				RemoveComponent(popupConfirm);
				scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupCancelBoost>();
				scrPopupConfirm.Init(data, aData);
			}
		break;
		
		case UIPopup.PopupType.CONFIRM_PLAY_COMIC4:
			if (!IsPopupOpen(type))
			{
				RemoveComponent(popupConfirm);
				scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupConfirmPlayComic4>();
				scrPopupConfirm.Init(data, aData);
			}
		break;
		
		case UIPopup.PopupType.CANCEL_EDIT_LAYOUT:
			if (!IsPopupOpen(type))
			{
				RemoveComponent(popupConfirm);
				scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupCancelEditVillage>();
				scrPopupConfirm.Init(data, aData);
			}
		break;
		
		case UIPopup.PopupType.CONFIRM_REMOVE_ALL:
			if (!IsPopupOpen(type))
			{
				RemoveComponent(popupConfirm);
				scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupConfirmRemoveAll>();
				scrPopupConfirm.Init(data, aData);
			}
		break;
		
		case UIPopup.PopupType.GAME_SERVICE_ALERT:
			if (!IsPopupOpen(type))
			{
				RemoveComponent(popupConfirm);
				scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupGameServiceAlert>();
				scrPopupConfirm.Init(data, aData);
			}
		break;
		
		case UIPopup.PopupType.SAVE_ACTIVE_LAYOUT:
			if (!IsPopupOpen(type))
			{
				RemoveComponent(popupConfirm);
				scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupSaveActiveVillage>();
				scrPopupConfirm.Init(data, aData);
			}
		break;

		case UIPopup.PopupType.CANCEL_BUILDING:
			RemoveComponent(popupConfirm);
			scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupCancelBuilding>();
			scrPopupConfirm.Init(data, aData);
		break;
		
		case UIPopup.PopupType.EXIT_CONFIRM:
			RemoveComponent(popupConfirm);
			scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupExitConfirm>();
			scrPopupConfirm.Init(data, aData);
		break;
		
		case UIPopup.PopupType.REARM_ALL:
			RemoveComponent(popupConfirm);
			scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupRearmAll>();
			scrPopupConfirm.Init(data, aData);
		break;

		case UIPopup.PopupType.SELL_CONFIRM:
			RemoveComponent(popupConfirm);
			scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupSell>();
			scrPopupConfirm.Init(data, aData);
		break;
		
		case UIPopup.PopupType.SEND_MAIL_CONFIRM:
			RemoveComponent(popupConfirm);
			scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupSendMail>();
			scrPopupConfirm.Init(data, aData);
		break;
		
		case UIPopup.PopupType.REQUEST_TROOPS:
			RemoveComponent(popupConfirm);
			scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupRequestTroop>();
			scrPopupConfirm.Init(data, null);
		break;
		
		case UIPopup.PopupType.UPGRADE_MULTI_WALL:
			RemoveComponent(popupConfirm);
			scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupUpgradeMultiWall>();
			scrPopupConfirm.Init(data, aData);
		break;
		
		// IsPopupOpen has no REQUEST_NOW case, so this check always passes. Unlike the other
		// not-enough types, this one does not close the open not-enough popup first.
		case UIPopup.PopupType.REQUEST_NOW:
			if (!IsPopupOpen(type))
			{
				RemovePopupNotEnoughtScript(popupNotEnough);
				scrPopupNotEnough = popupNotEnough.gameObject.AddComponent<UIPopupRequestNow>();
				scrPopupNotEnough.Init(aData);
			}
		break;
		
		// TRAIN_TROOPS shares popupTrainTroops with the hero-altar branch of INFO; here the popup
		// opens through Open.
		case UIPopup.PopupType.TRAIN_TROOPS:
			if (popupTrainTroops == null)
			{
				tempUIPrefab = MyPoolManager.Spawn("PopupTraining", false, true, default(Vector3));
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				
				tempUIPrefab.name = "PopupTraining";
				
				popupTrainTroops = tempUIPrefab.GetComponent<UIPopupTrainTroops>();
				
				popupTrainTroops.Init();
			}
			
			popupTrainTroops.Open();
		break;
		
		// Expects aData with at least two entries: aData[0] is a bool that picks join over create
		// when the player has no clan, and aData[1] is a UIClan.TabType as a number. The view tab
		// passes on aData[2] and an optional aData[3], which defaults to true. For example,
		// {false, (int)CLAN_CASTLE_VIEW_CLAN, true} opens the view tab with true, true.
		case UIPopup.PopupType.CLAN:
			if (popupClan == null)
			{
				tempUIPrefab = MyPoolManager.Spawn("PopupClan", false, true, default(Vector3));
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				
				tempUIPrefab.name = "PopupClan";
				
				popupClan = tempUIPrefab.GetComponent<UIClan>();
				
				popupClan.Init();
			}
			
			// The popup object is activated before the tab is chosen.
			NGUITools.SetActive(popupClan.gameObject, true);
			
			if (aData[1] != null && Convert.ToInt32(aData[1]) == (int) UIClan.TabType.CLAN_CASTLE_VIEW_CLAN)
			{
				if (aData.Length > 2)
				{
					popupClan.Open(UIClan.TabType.CLAN_CASTLE_VIEW_CLAN, (bool) aData[2], aData.Length > 3 ? (bool) aData[3] : true);	
				}
				else
				{
					popupClan.Open(UIClan.TabType.CLAN_CASTLE_VIEW_CLAN, false, true);
				}
			}
			else if (aData[1] != null && Convert.ToInt32(aData[1]) == (int) UIClan.TabType.CLAN_CASTLE_EDIT_CLAN)
			{
				// The edit tab needs aData[2] as a bool. With no view or edit request, a clan
				// member gets the my-clan tab; otherwise aData[0] picks join (true) or create
				// (false).
				popupClan.Open(UIClan.TabType.CLAN_CASTLE_EDIT_CLAN, (bool) aData[2], true);
			}
			else if (AccountManager.HasJoinedClan())
			{
				popupClan.Open(UIClan.TabType.CLAN_CASTLE_MY_CLAN, false, true);
			}
			else if ((bool) aData[0]) 
			{
				popupClan.Open(UIClan.TabType.CLAN_CASTLE_JOIN_CLAN, false, true);
			}
			else
			{
				popupClan.Open(UIClan.TabType.CLAN_CASTLE_CREATE_CLAN, false, true);
			}
		break;
		
		case UIPopup.PopupType.RESEARCH:
			if (popupResearch == null)
			{
				tempUIPrefab = MyPoolManager.Spawn("PopupResearch", false, true, default(Vector3));
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				
				tempUIPrefab.name = "PopupResearch";
				
				popupResearch = tempUIPrefab.GetComponent<UIPopupResearch>();
				
				popupResearch.Init();
			}
			
			// The laboratory is stored in a static field of UIPopupResearch before Open; an
			// aData[0] that is not a Laboratory is stored as null.
			UIPopupResearch.laboratory = aData[0] as Laboratory;
			popupResearch.Open();
		break;
		
		case UIPopup.PopupType.CREATE_SPELLS:
			if (popupCreateSpells == null)
			{
				tempUIPrefab = MyPoolManager.Spawn("PopupCreateSpells", false, true, default(Vector3));
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				
				tempUIPrefab.name = "PopupCreateSpells";
				
				popupCreateSpells = tempUIPrefab.GetComponent<UIPopupCreateSpells>();
				
				popupCreateSpells.Init();
			}
			
			popupCreateSpells.SetContent();			
		break;

		// UPGRADE_UNIT reuses popupResearch. It stores aData[0] as a TileObject in
		// UIPopupResearch.building and opens the unit-upgrade view.
		case UIPopup.PopupType.UPGRADE_UNIT:
			if (popupResearch == null)
			{
				tempUIPrefab = MyPoolManager.Spawn("PopupResearch", false, true, default(Vector3));
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				
				tempUIPrefab.name = "PopupResearch";
				
				popupResearch = tempUIPrefab.GetComponent<UIPopupResearch>();
				
				popupResearch.Init();
			}
			
			UIPopupResearch.building = aData[0] as TileObject;
			popupResearch.OpenUpgradeUnit();
		break;

		case UIPopup.PopupType.ENTER_FIGHT_SCREEN:
			if(!IsPopupOpen(type))
			{
				RemoveComponent(popupConfirm);
				scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupEnterFightScreen>();
				scrPopupConfirm.Init(data, aData);
			}
		break;

		case UIPopup.PopupType.REVENGE:
			if(!IsPopupOpen(type))
			{
				RemoveComponent(popupConfirm);
				scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupRevenge>();
				scrPopupConfirm.Init(data, aData);
			}
		break;
		
		case UIPopup.PopupType.FIRST_START_SCREEN:
			if (popup1stStart == null)
			{
				tempUIPrefab = MyPoolManager.Spawn("Popup1stStart", true, true, default(Vector3));
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, true);
				
				tempUIPrefab.name = "Popup1stStart";
				
				popup1stStart = tempUIPrefab.GetComponent<UIPopup1stStart>();
				
				popup1stStart.Init();
			}
			
			popup1stStart.OpenNoAnimation();
		break;

		// The script is added to the spawned object rather than fetched, and Init(aData) runs only
		// at this first creation. Later calls reopen it without passing the new aData.
		case UIPopup.PopupType.DONATE_TROOPS:
			if (popupDonateTroops == null)
			{
				tempUIPrefab = MyPoolManager.Spawn("PopupDonateTroops", false, true, default(Vector3));
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				
				popupDonateTroops = tempUIPrefab.gameObject.AddComponent<UIPopupDonateTroops>();
				
				popupDonateTroops.Init(aData);
			}
			
			popupDonateTroops.Open();
		break;

		// This script is also added on first creation. Every call passes aData[0], cast to a JSON
		// array, to its SetContent.
		case UIPopup.PopupType.DEFENSE_NOTICE:
			if (popupDefenseNotice == null)
			{
				tempUIPrefab = MyPoolManager.Spawn("PopupDefenseNotice", false, true, default(Vector3));
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				
				popupDefenseNotice = tempUIPrefab.gameObject.AddComponent<UIPopupDefenseNotice>();
				
				popupDefenseNotice.Init();
			}
			
			popupDefenseNotice.SetContent(aData[0] as Boomlagoon.JSON.JSONArray);
		break;
		
		case UIPopup.PopupType.END_BATTLE_CONFIRM:
			if(!IsPopupOpen(type))
			{
				RemoveComponent(popupConfirm);
				scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupEndBattle>();
				scrPopupConfirm.Init(data, aData);
			}
		break;
			
		case UIPopup.PopupType.SURRENDER_CONFIRM:
			if(!IsPopupOpen(type))
			{
				RemoveComponent(popupConfirm);
				scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupSurrender>();
				scrPopupConfirm.Init(data, aData);
			}
		break;
		
		case UIPopup.PopupType.COMIC_CONFIRM:
			RemoveComponent(popupConfirm);
			scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupStoryConfirm>();
			scrPopupConfirm.Init(data, aData);
		break;
		
		case UIPopup.PopupType.CHANGE_LANGUAGE_CONFIRM:
			RemoveComponent(popupConfirm);
			scrPopupConfirm = popupConfirm.gameObject.AddComponent<UIPopupChangeLanguage>();
			scrPopupConfirm.Init(data, aData);
		break;
		
		// aData[0] is converted to the message text, so this case needs at least one argument.
		case UIPopup.PopupType.CONNECTING_SERVER:
			if (popupConnectingServer == null)
			{
				tempUIPrefab = (Instantiate(Resources.Load("Prefabs/Screens/UI/Popup/PopupConnectingServer")) as GameObject).transform;
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				
				popupConnectingServer = tempUIPrefab.GetComponent<UIConnectingServer>();
				
				popupConnectingServer.Init();
			}
			
			popupConnectingServer.SetContent(aData[0].ToString());

		
		break;

// Cloned from a fixed resource path on first use and not renamed; Open runs every time.
case UIPopup.PopupType.SIGN_IN_REMINDER:
			if(popupSignInReminder == null)
			{
				tempUIPrefab = (Instantiate(Resources.Load("Prefabs/Screens/UI/Popup/PopupSignInReminder")) as GameObject).transform;
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				popupSignInReminder = tempUIPrefab.GetComponent<UIPopupSignInReminder>();
				popupSignInReminder.Init();
			}
			
			popupSignInReminder.Open();
			break;

		// This and the next three popups are created once and then shown by calling Init each
		// time, with no separate Open. The fight-screen prefab variant is chosen only at creation.
		case UIPopup.PopupType.PLAY_LONG_TIME:
			if(popupPlayLongtime == null)
			{
				if(Global.isOnFightScreen) {
					tempUIPrefab = (Instantiate(Resources.Load("Prefabs/Screens/UI/Popup/PopupPlayLongTimeFight")) as GameObject).transform;
				}else {
					tempUIPrefab = (Instantiate(Resources.Load("Prefabs/Screens/UI/Popup/PopupPlayLongTime")) as GameObject).transform;
				}
				tempUIPrefab.name = "PopupPlayLongTime";
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				popupPlayLongtime = tempUIPrefab.GetComponent<UIPopupPlayLongTime>();
			}
			popupPlayLongtime.Init();
			break;

		case UIPopup.PopupType.HUMAN_CONFIRM:
			if(popupHumanConfirm == null)
			{
				tempUIPrefab = (Instantiate(Resources.Load("Prefabs/Screens/UI/Popup/PopupHumanConfirm")) as GameObject).transform;
				tempUIPrefab.name = "PopupHumanConfirm";
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				popupHumanConfirm = tempUIPrefab.GetComponent<UIPopupHumanConfirm>();
			}
			popupHumanConfirm.Init();
			break;
			
		case UIPopup.PopupType.CLICK_PEARL_SUCCESS:
			if(popupClickPearlSuccess == null)
			{
				tempUIPrefab = (Instantiate(Resources.Load("Prefabs/Screens/UI/Popup/PopupClickPearlSuccess")) as GameObject).transform;
				tempUIPrefab.name = "PopupClickPearlSuccess";
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				popupClickPearlSuccess = tempUIPrefab.GetComponent<UIPopupClickPearlSuccess>();
			}
			popupClickPearlSuccess.Init();
			break;

		case UIPopup.PopupType.TAKE_BREAK:
			if(popupTakeBreak == null)
			{
				tempUIPrefab = (Instantiate(Resources.Load("Prefabs/Screens/UI/Popup/PopupTakeBreak")) as GameObject).transform;
				tempUIPrefab.name = "PopupTakeBreak";
				NGUITools.AddChildNoInstantiate(popupParent, tempUIPrefab.gameObject, false);
				popupTakeBreak = tempUIPrefab.GetComponent<UIPopupTakeBreak>();
			}
			popupTakeBreak.Init();
			break;
			

		}
	}
	
	/// <summary>
	/// Calls Destroy on each listed cached popup that exists. Popups not named here, such as the
	/// link-device and profile popups, are left as they are.
	/// </summary>
	public void Destroy()
	{
		if(uiInbox != null)
		{
			uiInbox.Destroy();
		}
		
		if(popupTrainTroops != null)
		{
			popupTrainTroops.Destroy();
		}
		
		if (popupLeaderboard != null)
		{
			popupLeaderboard.Destroy();
		}
		
		if (popupCreateSpells != null)
		{
			popupCreateSpells.Destroy();
		}

		if(uiAchievements != null)
		{
			uiAchievements.Destroy();
		}
		
		if (popupResearch != null)
		{
			popupResearch.Destroy();
		}	
		
		if (popupInfo != null)
		{
			popupInfo.Destroy();
		}

		if (popupClan != null)
		{
			popupClan.Destroy();
		}

		if (popupSettings != null)
		{
			popupSettings.Destroy();
		}
	
		if (popupHelp != null)
		{
			popupHelp.Destroy();
		}
	
		if (popupAbout != null)
		{
			popupAbout.Destroy();
		}
		
		if (uiFriend != null)
		{
			uiFriend.Destroy();
		}
		
		if (popupError != null)
		{
			popupError.Destroy();
		}
	}
}
