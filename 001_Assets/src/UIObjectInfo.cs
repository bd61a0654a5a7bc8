// The button bar under the selected building: one button per ButtonType that the building lists in its uiObjectInfo,
// each sending the building's action (info, upgrade, train, collect...), plus the tutorial's hint arrows on it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Init must run first: it sets the static Instance, finds or makes the Buttons root and the arrow,
/// and hides everything. Show rebuilds the bar from the building's uiObjectInfo list, fetching each
/// button through GetButton, which caches it by type and wires its UIButtonMessage to
/// OnButtonClicked. A click maps the clicked object's name back to a ButtonType and runs the
/// selected building's action. Whether a button works combines two rules kept in IsButtonAllowed:
/// the collect buttons switched off through disabledButtons, and the tutorial's single-button
/// filter.
/// </summary>
public class UIObjectInfo : MonoBehaviour
{
	public enum ButtonType
	{
		INFO,
		CANCEL,
		FINISH_NOW,
		FINISH_REGEN,
		BOOST,
		IS_BOOSTING,
		TRAIN_TROOPS,
		RESEARCH,
		CREATE_SPELLS,
		UPGRADE_GOLD,
		UPGRADE_ELIXIR,
		UPGRADE_DARK_ELIXIR,
		UPGRADE_MULTI_WALL_GOLD,
		UPGRADE_MULTI_WALL_ELIXIR,
		REMOVE_GOLD,
		REMOVE_ELIXIR,
		REMOVE_IN_EDIT_MODE,
		SELL,
		COLLECT_GOLD,
		COLLECT_ELIXIR,
		COLLECT_DARK_ELIXIR,
		ROTATE_ROW,
		SELECT_ROW,
		ATTACK_GROUND,
		ATTACK_AIR_GROUND,
		ATTACK_SINGLE,
		ATTACK_MULTI,
		XBOW_RELOAD,
		XBOW_FULL_ARROW,
		INFERNO_RELOAD,
		INFERNO_FULL_AMMO,
		REARM,
		REARM_ALL,
		GUARD_MONKEY,
		GUARD_LANRERIX,
		SLEEP,
		CLAN,
		CASTLE_FULL,
		REQUEST_TROOPS,
		REQUEST_NOW,
		SEND_MAIL
	}

	private const string BUTTONS_NAME = "Buttons";
	private const string ARROW_NAME = "HighlightArrow";
	private const string BUTTON_FUNCTION = "OnButtonClicked";

	/// <summary>
	/// Set only by Init, so it is null until some bar has been initialised, and a later Init makes
	/// the newer bar the instance.
	/// </summary>
	public static UIObjectInfo Instance { get; private set; }

	/// <summary>
	/// Set when the train button is clicked; nothing in this class clears it.
	/// </summary>
	public static bool IsOpenTrainingTroops;
	public static bool IsShowHintArrow;

	public TileObject currentObj;
	public bool isShowing;
	public bool showHighlightArrowClan;

	private bool showHighlightArrowTrain;
	private bool isEditMode;
	private Transform buttonsRoot;
	private GameObject highlightArrow;
	/// <summary>
	/// Buttons made or found so far, by type. disabledButtons outlives every Show and HideAll, and
	/// shownTypes is the copy of the last shown list that Show's check compares against.
	/// </summary>
	private Dictionary<ButtonType, GameObject> buttons = new Dictionary<ButtonType, GameObject>();
	private List<ButtonType> disabledButtons = new List<ButtonType>();
	private List<ButtonType> shownTypes = new List<ButtonType>();

	public void Init(GameObject panel)
	{
		Instance = this;
		buttonsRoot = panel.transform.Find(BUTTONS_NAME);
		// A panel without a Buttons child gets one with a UIGrid, so Show has a grid to lay the
		// buttons out.
		if (buttonsRoot == null)
		{
			GameObject root = new GameObject(BUTTONS_NAME);
			buttonsRoot = root.transform;
			buttonsRoot.parent = panel.transform;
			buttonsRoot.localPosition = Vector3.zero;
			root.AddComponent<UIGrid>();
		}
		Transform arrow = panel.transform.Find(ARROW_NAME);
		if (arrow == null)
		{
			arrow = new GameObject(ARROW_NAME).transform;
			arrow.parent = panel.transform;
		}
		highlightArrow = arrow.gameObject;
		NGUITools.SetActive(highlightArrow, false);
		HideAll();
	}

	public void InitForEditMode()
	{
		isEditMode = true;
		HideAll();
	}

	public void InitForNormalMode()
	{
		isEditMode = false;
		HideAll();
	}

	// Shows the buttons of the object; with check, nothing changes if its buttons already show.
	public void Show(TileObject obj, bool check = true)
	{
		if (obj == null)
		{
			return;
		}
		// The check compares the lists element by element, so the same building whose list has
		// changed since it was shown is redrawn.
		if (check && isShowing && currentObj == obj && shownTypes.SequenceEqual(obj.uiObjectInfo))
		{
			return;
		}
		currentObj = obj;
		isShowing = true;
		NGUITools.SetActive(gameObject, true);

		// Every cached button is hidden first, so none of the previous building's buttons stays
		// visible.
		foreach (GameObject button in buttons.Values)
		{
			NGUITools.SetActive(button, false);
		}
		// A building loaded from the save has no buttons listed until it is first shown.
		if (obj.GetUIObjectInfo().Count == 0)
		{
			obj.ChangeButtonsInfo();
		}
		List<ButtonType> types = obj.uiObjectInfo;
		// A copy, so later in-place edits of the building's list make the next check differ
		// instead of comparing the list with itself.
		shownTypes = new List<ButtonType>(types);
		for (int i = 0; i < types.Count; i++)
		{
			GameObject button = GetButton(types[i]);
			NGUITools.SetActive(button, true);
			// The sibling order follows the list, so the grid lays the buttons out in that order;
			// for [INFO, UPGRADE_GOLD], INFO comes first.
			button.transform.SetSiblingIndex(i);
			SetButtonEnabled(types[i], IsButtonAllowed(types[i]));
		}
		UIGrid grid = buttonsRoot.GetComponent<UIGrid>();
		if (grid != null)
		{
			grid.Reposition();
		}
		// The arrow is placed after Reposition because it copies its target button's position.
		UpdateHighlightArrow();
	}

	public bool IsShowing(TileObject obj)
	{
		return isShowing && currentObj == obj;
	}

	public void Hide(TileObject obj)
	{
		// Hide(null) always hides; a call for a building that isn't the shown one leaves the bar
		// as it is.
		if (obj != null && obj != currentObj)
		{
			return;
		}
		HideAll();
	}

	public void HideImmediately(TileObject obj)
	{
		Hide(obj);
	}

	public void HideAll()
	{
		// isShowing and currentObj are cleared together, as Show sets them together, which
		// UpdateHighlightArrow relies on when it reads currentObj only while isShowing is set.
		isShowing = false;
		currentObj = null;
		foreach (GameObject button in buttons.Values)
		{
			NGUITools.SetActive(button, false);
		}
		if (highlightArrow != null)
		{
			NGUITools.SetActive(highlightArrow, false);
		}
	}

	private GameObject GetButton(ButtonType type)
	{
		GameObject button;
		if (buttons.TryGetValue(type, out button) && button != null)
		{
			return button;
		}
		// A child already named after the type is reused. Otherwise a bare button is made with a
		// label whose text is localized from UIObjectInfo_ plus the type's name, such as
		// UIObjectInfo_SELL.
		Transform existing = buttonsRoot.Find(type.ToString());
		if (existing != null)
		{
			button = existing.gameObject;
		}
		else
		{
			button = new GameObject(type.ToString());
			button.transform.parent = buttonsRoot;
			button.transform.localPosition = Vector3.zero;
			button.transform.localScale = Vector3.one;
			GameObject label = new GameObject("Label");
			label.transform.parent = button.transform;
			label.AddComponent<UILabel>().text = Localization.instance.Get("UIObjectInfo_" + type.ToString());
		}
		UIButtonMessage message = button.GetComponent<UIButtonMessage>();
		if (message == null)
		{
			message = button.AddComponent<UIButtonMessage>();
		}
		// Every button sends to OnButtonClicked here, which parses the button's object name. That
		// name equals the type's name, since both paths above find or make the button by
		// type.ToString().
		message.target = gameObject;
		message.functionName = BUTTON_FUNCTION;
		buttons[type] = button;
		return button;
	}

	// In a tutorial step only the button the step asks for may be used.
	private bool IsButtonAllowed(ButtonType type)
	{
		// A collect button switched off stays off even when the tutorial asks for it.
		if (disabledButtons.Contains(type))
		{
			return false;
		}
		// During a tutorial with a filter, only the filtered type passes: with the filter at
		// TRAIN_TROOPS, INFO and every other button are off.
		if (ChapterManager.IsRunning && ChapterManager.Instance != null && ChapterManager.Instance.buttonFilter != null)
		{
			return ChapterManager.Instance.buttonFilter == type;
		}
		return true;
	}

	private void SetButtonEnabled(ButtonType type, bool isEnabled)
	{
		GameObject button;
		if (!buttons.TryGetValue(type, out button) || button == null)
		{
			return;
		}
		UIButtonMessage message = button.GetComponent<UIButtonMessage>();
		if (message != null)
		{
			// A disabled button stays visible at half alpha, but its message component is off, so
			// its click is not sent.
			message.enabled = isEnabled;
		}
		UILabel label = button.GetComponentInChildren<UILabel>();
		if (label != null)
		{
			label.alpha = isEnabled ? 1f : 0.5f;
		}
	}

	private void SetCollectEnabled(ButtonType type, bool isEnabled)
	{
		// The list is updated even when the button doesn't exist yet; SetButtonEnabled then does
		// nothing, and the next Show applies the stored state through IsButtonAllowed.
		if (isEnabled)
		{
			disabledButtons.Remove(type);
		}
		else if (!disabledButtons.Contains(type))
		{
			disabledButtons.Add(type);
		}
		// Enabling still gives way to the tutorial filter.
		SetButtonEnabled(type, isEnabled && IsButtonAllowed(type));
	}

	public void EnableBtnCollectGold() { SetCollectEnabled(ButtonType.COLLECT_GOLD, true); }

	public void DisableBtnCollectGold() { SetCollectEnabled(ButtonType.COLLECT_GOLD, false); }

	public void EnableBtnCollectElixir() { SetCollectEnabled(ButtonType.COLLECT_ELIXIR, true); }

	public void DisableBtnCollectElixir() { SetCollectEnabled(ButtonType.COLLECT_ELIXIR, false); }

	public void EnableBtnCollectDarkElixir() { SetCollectEnabled(ButtonType.COLLECT_DARK_ELIXIR, true); }

	public void DisableBtnCollectDarkElixir() { SetCollectEnabled(ButtonType.COLLECT_DARK_ELIXIR, false); }

	#region Hint arrows
	public void ShowHighlightArrowForTrain()
	{
		showHighlightArrowTrain = true;
		UpdateHighlightArrow();
	}

	public void HideHighlightArrowForTrain()
	{
		showHighlightArrowTrain = false;
		UpdateHighlightArrow();
	}

	public void HideHighlightArrowForTrainImmediate()
	{
		HideHighlightArrowForTrain();
	}

	// Message from a building (the clan castle) when its clan button wants the player's attention.
	public void ShowHighlightArrowForClan()
	{
		showHighlightArrowClan = true;
		UpdateHighlightArrow();
	}

	public void HideHighlightArrowForClan()
	{
		showHighlightArrowClan = false;
		UpdateHighlightArrow();
	}

	private void UpdateHighlightArrow()
	{
		if (highlightArrow == null)
		{
			return;
		}
		GameObject target = null;
		// The train arrow wins when both flags are set and both buttons show. Each arrow needs the
		// shown building to list that button, not just a cached button.
		if (isShowing && showHighlightArrowTrain && buttons.ContainsKey(ButtonType.TRAIN_TROOPS) && currentObj.uiObjectInfo.Contains(ButtonType.TRAIN_TROOPS))
		{
			target = buttons[ButtonType.TRAIN_TROOPS];
		}
		else if (isShowing && showHighlightArrowClan && buttons.ContainsKey(ButtonType.CLAN) && currentObj.uiObjectInfo.Contains(ButtonType.CLAN))
		{
			target = buttons[ButtonType.CLAN];
		}
		IsShowHintArrow = target != null;
		NGUITools.SetActive(highlightArrow, target != null);
		if (target != null)
		{
			// The position is copied once, so the arrow stays where it is if the button moves,
			// until the next update.
			highlightArrow.transform.position = target.transform.position;
		}
	}
	#endregion

	// A button of the bar was clicked: the selected building's action for it.
	void OnButtonClicked(GameObject button)
	{
		ButtonType type;
		// Clicks from an object whose name isn't a ButtonType, or with no building selected, are
		// ignored.
		if (currentObj == null || button == null || !Enum.TryParse(button.name, out type))
		{
			return;
		}
		// The filter is checked again at click time, not only when the bar was drawn.
		if (!IsButtonAllowed(type))
		{
			return;
		}
		// The building is kept in a local, so every branch acts on the one selected at the click.
		TileObject obj = currentObj;
		switch (type)
		{
			case ButtonType.INFO:
				UIManager.Instance.OpenPopupInfo(obj);
				break;
			case ButtonType.UPGRADE_GOLD:
			case ButtonType.UPGRADE_ELIXIR:
			case ButtonType.UPGRADE_DARK_ELIXIR:
				UIManager.Instance.OpenPopupUpgrade(obj);
				break;
			case ButtonType.UPGRADE_MULTI_WALL_GOLD:
				// The multi-wall popup gets no building, only the resource as an int in its data.
				UIPopup.Instance.SetContent(UIPopup.PopupType.UPGRADE_MULTI_WALL, null, new object[] { (int)HUDUser.UseResource.GOLD });
				break;
			case ButtonType.UPGRADE_MULTI_WALL_ELIXIR:
				UIPopup.Instance.SetContent(UIPopup.PopupType.UPGRADE_MULTI_WALL, null, new object[] { (int)HUDUser.UseResource.WATER });
				break;
			case ButtonType.TRAIN_TROOPS:
				IsOpenTrainingTroops = true;
				HideHighlightArrowForTrain();
				UIManager.Instance.OpenPopupTrainTroops(obj);
				break;
			case ButtonType.RESEARCH:
				UIManager.Instance.OpenPopupResearch(obj);
				break;
			case ButtonType.CREATE_SPELLS:
				UIManager.Instance.OpenPopupCreateSpells(obj);
				break;
			case ButtonType.COLLECT_GOLD:
			case ButtonType.COLLECT_ELIXIR:
			case ButtonType.COLLECT_DARK_ELIXIR:
				obj.CollectResource();
				break;
			case ButtonType.CANCEL:
				// Obstacles and graves get their own cancel popup; every other building gets
				// CANCEL_BUILDING.
				if (obj.IsObstacle() || obj.IsGrave())
				{
					UIPopup.Instance.SetContent(UIPopup.PopupType.CANCEL_REMOVE_OBSTACLE, null, new object[] { obj });
				}
				else
				{
					UIPopup.Instance.SetContent(UIPopup.PopupType.CANCEL_BUILDING, null, new object[] { obj });
				}
				break;
			case ButtonType.FINISH_NOW:
				// The data is the building, its gem price from the remaining build time, and the
				// finish kind.
				UIPopup.Instance.SetContent(UIPopup.PopupType.FINISH_BUILDING_NOW, null,
					new object[] { obj, UIShop.CalcTimeToGem(obj.GetBuildTimeLeftInt()), UIPopupFinishNow.Type.BUILDING });
				break;
			case ButtonType.FINISH_REGEN:
				// the gems that the rest of the hero's healing costs (UIPopupHealHero asks for them, then heals)
				UIPopup.Instance.SetContent(UIPopup.PopupType.FINISH_REGEN_HERO, null, new object[] { obj, UIShop.CalcTimeToGem(obj.GetRegenTimeLeft()) });
				break;
			case ButtonType.BOOST:
				UIPopup.Instance.SetContent(UIPopup.PopupType.BOOST_CONFIRM, null, new object[] { obj });
				break;
			case ButtonType.REMOVE_GOLD:
			case ButtonType.REMOVE_ELIXIR:
				// Only obstacles act on REMOVE; for any other building the click does nothing.
				if (obj as Obstacle != null)
				{
					(obj as Obstacle).Remove(obj);
				}
				break;
			case ButtonType.SELL:
				UIPopup.Instance.SetContent(UIPopup.PopupType.SELL_CONFIRM, null, new object[] { obj });
				break;
			case ButtonType.REMOVE_IN_EDIT_MODE:
				if (EditVillageUI.Instance != null)
				{
					// In edit mode the building is handed to the edit screen's inventory list with
					// a quantity of one.
					EditVillageUI.Instance.AddBuildingToList(obj, 1, true);
				}
				break;
			case ButtonType.SELECT_ROW:
				if (obj as Wall != null)
				{
					// Only a wall can start a row capture; ROTATE_ROW below rotates whatever row
					// the wall mover holds.
					ObjectManager.Instance.wallMover.Capture(obj as Wall);
				}
				break;
			case ButtonType.ROTATE_ROW:
				ObjectManager.Instance.wallMover.Rotate();
				break;
			// The XBow and FireTower branches below cast without a check, so only those buildings
			// may list these types; any other building would throw a NullReferenceException.
			case ButtonType.ATTACK_GROUND:
				(obj as XBow).SetXbowState(XBow.AttackState.AIR);
				break;
			case ButtonType.ATTACK_AIR_GROUND:
				(obj as XBow).SetXbowState(XBow.AttackState.GROUND);
				break;
			case ButtonType.ATTACK_SINGLE:
				(obj as FireTower).SetAttackState(FireTower.AttackState.SINGLE);
				break;
			case ButtonType.ATTACK_MULTI:
				(obj as FireTower).SetAttackState(FireTower.AttackState.MULTI);
				break;
			case ButtonType.XBOW_RELOAD:
				(obj as XBow).Reload();
				break;
			case ButtonType.INFERNO_RELOAD:
				(obj as FireTower).Reload();
				break;
			case ButtonType.REARM:
				// Rearm runs at once with no popup, while REARM_ALL asks first.
				obj.Rearm();
				break;
			case ButtonType.REARM_ALL:
				UIPopup.Instance.SetContent(UIPopup.PopupType.REARM_ALL, null, new object[] { obj });
				break;
			case ButtonType.GUARD_MONKEY:
			case ButtonType.GUARD_LANRERIX:
				obj.StopSleep();
				break;
			case ButtonType.SLEEP:
				obj.StopGuard();
				break;
			case ButtonType.CLAN:
				HideHighlightArrowForClan();
				UIManager.Instance.OpenPopupClan();
				break;
			case ButtonType.REQUEST_TROOPS:
				UIPopup.Instance.SetContent(UIPopup.PopupType.REQUEST_TROOPS, null, new object[] { obj });
				break;
			case ButtonType.REQUEST_NOW:
				// the gems that the rest of the castle's wait costs (UIPopupRequestNow shows them)
				UIPopup.Instance.SetContent(UIPopup.PopupType.REQUEST_NOW, null, new object[] { UIShop.CalcTimeToGem(ClanCastle.GetRemainTimeToNextRequest()) });
				break;
			case ButtonType.SEND_MAIL:
				UIPopup.Instance.SetContent(UIPopup.PopupType.SEND_MAIL_CONFIRM, null, new object[] { obj });
				break;
			default:
				// IS_BOOSTING, CASTLE_FULL, XBOW_FULL_ARROW, INFERNO_FULL_AMMO only show a state
				break;
		}
	}
}
