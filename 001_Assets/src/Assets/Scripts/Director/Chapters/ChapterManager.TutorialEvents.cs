/*
 * Tutorial event handlers and comic-page navigation for ChapterManager. Most handlers do nothing
 * unless IsRunning is true. They read the current step's "player-action" string from
 * CurrentActionParams and compare it with the game event that just fired. On a match they move
 * highlight arrows, lock or restore UI, and call FinishedAction to advance the tutorial. They
 * share isPurchased, buttonFilter, ObjectManager.Instance.currentObject and Environments with the
 * rest of the class. ComputeComicPage works out the current, next and previous comic and text page
 * transforms from two-digit child names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public sealed partial class ChapterManager : MonoBehaviour
{
	#region Event Listener

	/// <summary>
	/// While the tutorial runs, opening the resources shop hides its Back and Close buttons, so the
	/// player cannot leave before the required purchase. It then points an arrow at the item the
	/// current step asks for. Outside the tutorial, the same event restores both buttons on the
	/// popup passed in as sender.
	/// </summary>
	private void OnOpenShopResources(object sender)
	{
        // Turning the shop requirement off here comes before the buttons are hidden and the arrow
        // is shown.
        if (IsRunning)
        {
            EnableShopRequirement(false);
            // This is an absolute scene path, so it only resolves while the popup is open at
            // exactly this place in the hierarchy; a null result is skipped.
            GameObject btnBack = GameObject.Find("GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopResources/UICamera/Anchor/Panel/TopPanel/BtnBack");
            if (btnBack != null) UISetActive(btnBack, false);

            GameObject btnClose = GameObject.Find("GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopResources/UICamera/Anchor/Panel/TopPanel/BtnClose");
            if (btnClose != null) UISetActive(btnClose, false);

            // Each buy step maps to a highlight target without its "buy-" prefix, e.g.
            // "buy-water-jug" highlights "water-jug". Any other action leaves the arrows
            // unchanged.
            if (CurrentActionParams.ContainsKey("player-action"))
            {
                string cmd = (string)CurrentActionParams["player-action"];
                switch (cmd)
                {
                    case "buy-well":
                        ShowHighlightArrow("well", true, null, true);
                        break;
                    case "buy-carpenter-shop":
                        ShowHighlightArrow("carpenter-shop", true, null, true);
                        break;
                    case "buy-water-jug":
                        ShowHighlightArrow("water-jug", true, null, true);
                        break;
                    case "buy-gold-chest":
                        ShowHighlightArrow("gold-chest", true, null, true);
                        break;
                }
            }
        }
        else
        {
            // A sender that is not a Transform gives null here, and the buttons then stay as they
            // are.
            Transform popupInfo = sender as Transform;
            if (popupInfo != null)
            {
                Transform btnBack = popupInfo.Find("UICamera/Anchor/Panel/TopPanel/BtnBack");
                if (btnBack != null) UISetActive(btnBack.gameObject, true);

                Transform btnClose = popupInfo.Find("UICamera/Anchor/Panel/TopPanel/BtnClose");
                if (btnClose != null) UISetActive(btnClose.gameObject, true);
            }
        }
	}
	
	/// <summary>
	/// This mirrors OnOpenShopResources for the defenses shop, except that the arrow always targets
	/// "javelin" whatever the current action is.
	/// </summary>
	private void OnOpenShopDefenses(object sender)
	{
        if (IsRunning)
        {
            // The javelin arrow is shown before the exit buttons are hidden, the reverse of the
            // resources shop's order.
            EnableShopRequirement(false);
            ShowHighlightArrow("javelin", true, null, true);
            
            GameObject btnBack = GameObject.Find("GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopDefenses/UICamera/Anchor/Panel/TopPanel/BtnBack");
            if (btnBack != null) UISetActive(btnBack, false);

            GameObject btnClose = GameObject.Find("GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopDefenses/UICamera/Anchor/Panel/TopPanel/BtnClose");
            if (btnClose != null) UISetActive(btnClose, false);
        }
        else
        {
            Transform popupInfo = sender as Transform;
            if (popupInfo != null)
            {
                Transform btnBack = popupInfo.Find("UICamera/Anchor/Panel/TopPanel/BtnBack");
                if (btnBack != null) UISetActive(btnBack.gameObject, true);

                Transform btnClose = popupInfo.Find("UICamera/Anchor/Panel/TopPanel/BtnClose");
                if (btnClose != null) UISetActive(btnClose.gameObject, true);
            }
        }
	}

    /// <summary>
    /// Completes the username step. It records the chosen names into Environments so later tutorial
    /// text can substitute them.
    /// </summary>
    private void OnSetUsername(object sender)
    {
        if (!IsRunning)
            return;

        // Both the continue handler and the continue function are cleared, so a later Continue
        // click no longer calls back into the tutorial.
        UIPopup.Instance.popup1stStart.GetComponent<UIPopup1stStart>().onContinueClickedHandler = null;
        UIPopup.Instance.popup1stStart.GetComponent<UIPopup1stStart>().onContinueClickedFunction = null;

        // The village name is the localized "Tutorial_villagename" text passed through
        // ProcessEnvironmentParams. It can therefore use values already in Environments, such as
        // the username set just above.
        Environments["username"] = AccountManager.username;
        Environments["villagename"] = ProcessEnvironmentParams(Localization.instance.Get("Tutorial_villagename", false));

        // The environment values are stored before the step is finished, so whatever the next
        // action does can already read them.
        FinishedAction();
    }

    /// <summary>
    /// Finishes the "upgrade-diwan" step only when the upgraded object is the town hall.
    /// </summary>
    private void OnTileObjectDoUpgrade(object obj)
    {
        // The cast comes before the running check. A non-TileObject argument gives null and only
        // blocks the type check below.
        TileObject tile = obj as TileObject;

		if(!IsRunning)
			return;
        
        if (CurrentActionParams.ContainsKey("player-action"))
        {
            string cmd = (string)CurrentActionParams["player-action"];
            switch (cmd)
			{
                case "upgrade-diwan":
                    // isPurchased is set as soon as the action matches, even when the tile turns
                    // out not to be the town hall and the step does not finish.
                    isPurchased = true;
                    // Before advancing, the selection is cleared in three places: ObjectManager's
                    // current object, the button filter and the tile's own selected state.
                    if (tile != null && tile.type == TileObject.Type.TOWN_HALL)
                    {
                        ObjectManager.Instance.currentObject = null;
                        buttonFilter = null;
                        tile.UnSelect(false, false, false, false);
                        FinishedAction();
                    }
                    break;
            }
        }
	}

    /// <summary>
    /// A one-shot screen-dim callback. It unsubscribes itself and then asks the game data to save.
    /// </summary>
    private void SaveAndRestart(string data)
    {
        // Removing the handler first means a second dim event does not start another save.
        Director.Instance.screenDim.callbackEvent -= SaveAndRestart;

        // The same message name, "SaveAndRestartCallback", is sent to the HUDUser object whichever
        // way the save ends.
        Manager.gameData.SaveWithCallback(HUDUser.Instance.gameObject, "SaveAndRestartCallback", "SaveAndRestartCallback", false);
    }

    /// <summary>
    /// Ends a "finish-..." step when construction or upgrading completes. This handler has no
    /// IsRunning check, so it acts whenever the current action is one of the listed finish
    /// commands.
    /// </summary>
    private void OnTileObjectFinishBuilding(object obj)
    {
        TileObject tile = obj as TileObject;

        // Each case follows the same pattern. It sets isPurchased and hides both the general arrow
        // and the arrow named after the command. It closes the not-enough popup, then finishes the
        // step only if the tile has the expected type.
        if (CurrentActionParams.ContainsKey("player-action"))
        {
            string cmd = (string)CurrentActionParams["player-action"];
            switch (cmd)
            {
                case "finish-javelin":
                    isPurchased = true;
                    // Passing null hides the general highlight; the next call hides the arrow
                    // keyed by the command itself, e.g. "finish-javelin".
                    ShowHighlightArrow(null, false, null, true);
                    ShowHighlightArrow(cmd, false, null, true);

                    // The not-enough popup is only closed when UIPopupFinishNow.isEventConfirm is
                    // false. While a finish-now confirmation is in progress, the popup is left
                    // open.
                    if (UIPopupNotEnough.UIPopupObject != null && !UIPopupFinishNow.isEventConfirm)
						UIPopupNotEnough.UIPopupObject.SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
					
                    // For a CANNON tile, rotation starts after the tile is unselected and its hint
                    // arrow is hidden, just before the step finishes.
                    if (tile != null && tile.type == TileObject.Type.CANNON)
                    {
                        ObjectManager.Instance.currentObject = null;
                        buttonFilter = null;
                        tile.UnSelect(false, false, false, false);
                        tile.ShowBuildingHintArrow(false);
                        (tile as Cannon).StartRotate();

                        FinishedAction();
                    }
                    break;

                // The well step expects an ELIXIR_COLLECTOR tile.
                case "finish-well":
                    isPurchased = true;
                    ShowHighlightArrow(null, false, null, true);
                    ShowHighlightArrow(cmd, false, null, true);

					if (UIPopupNotEnough.UIPopupObject != null && !UIPopupFinishNow.isEventConfirm)
						UIPopupNotEnough.UIPopupObject.SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
					
                    if (tile != null && tile.type == TileObject.Type.ELIXIR_COLLECTOR)
                    {
                        ObjectManager.Instance.currentObject = null;
                        buttonFilter = null;
                        tile.UnSelect(false, false, false, false);
                        tile.ShowBuildingHintArrow(false);

                        FinishedAction();
                    }
                    break;
                
                // The water-jug step expects an ELIXIR_STORAGE tile, and it also fills water to
                // capacity.
                case "finish-water-jug":
                    isPurchased = true;
                    ShowHighlightArrow(null, false, null, true);
                    ShowHighlightArrow(cmd, false, null, true);

					if (UIPopupNotEnough.UIPopupObject != null && !UIPopupFinishNow.isEventConfirm)
						UIPopupNotEnough.UIPopupObject.SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);

                    // The water fill starts before the tile type check, so it runs even if the
                    // step does not finish on this event.
                    StartCoroutine(AddFullWater());
                    if (tile != null && tile.type == TileObject.Type.ELIXIR_STORAGE)
                    {
                        ObjectManager.Instance.currentObject = null;
                        buttonFilter = null;
                        tile.UnSelect(false, false, false, false);
                        tile.ShowBuildingHintArrow(false);

                        FinishedAction();
                    }
                    break;
                
                // The gold-chest step expects a GOLD_STORAGE tile and, like the town-hall step,
                // tops gold up to the current maximum capacity.
                case "finish-gold-chest":
                    isPurchased = true;
                    ShowHighlightArrow(null, false, null, true);
                    ShowHighlightArrow(cmd, false, null, true);

					if (UIPopupNotEnough.UIPopupObject != null && !UIPopupFinishNow.isEventConfirm)
						UIPopupNotEnough.UIPopupObject.SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);

                    // Adding GetMaxGoldCapacity() fills gold to the cap whatever the current
                    // amount is, as long as AddResource clamps to capacity. This happens before
                    // the type check.
                    HUDUser.Instance.AddResource(HUDUser.UseResource.GOLD, HUDUser.Instance.GetMaxGoldCapacity(), false);
                    if (tile != null && tile.type == TileObject.Type.GOLD_STORAGE)
                    {
                        ObjectManager.Instance.currentObject = null;
                        buttonFilter = null;
                        tile.UnSelect(false, false, false, false);
                        tile.ShowBuildingHintArrow(false);

                        FinishedAction();
                    }
                    break;

                // The training-grounds step expects a BARRACK tile.
                case "finish-training-grounds":
                    isPurchased = true;
                    ShowHighlightArrow(null, false, null, true);
                    ShowHighlightArrow(cmd, false, null, true);

					if (UIPopupNotEnough.UIPopupObject != null && !UIPopupFinishNow.isEventConfirm)
						UIPopupNotEnough.UIPopupObject.SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);

                    if (tile != null && tile.type == TileObject.Type.BARRACK)
                    {
                        ObjectManager.Instance.currentObject = null;
                        buttonFilter = null;
                        tile.UnSelect(false, false, false, false);
                        tile.ShowBuildingHintArrow(false);

                        FinishedAction();
                    }
                    break;

                // The diwan-upgrade step expects a TOWN_HALL tile.
                case "finish-upgrading-diwan":
                    isPurchased = true;
                    ShowHighlightArrow(null, false, null, true);
                    ShowHighlightArrow(cmd, false, null, true);

					if (UIPopupNotEnough.UIPopupObject != null && !UIPopupFinishNow.isEventConfirm)
						UIPopupNotEnough.UIPopupObject.SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);

                    // Gold is filled again here, so the player has gold at full capacity after the
                    // town-hall upgrade finishes.
                    HUDUser.Instance.AddResource(HUDUser.UseResource.GOLD, HUDUser.Instance.GetMaxGoldCapacity(), false);
                    if (tile != null && tile.type == TileObject.Type.TOWN_HALL)
                    {
                        ObjectManager.Instance.currentObject = null;
                        buttonFilter = null;
                        tile.UnSelect(false, false, false, false);
                        tile.ShowBuildingHintArrow(false);

                        FinishedAction();
                    }
                    break;
			}
        }
    }

    /// <summary>
    /// Fills water to capacity one frame late.
    /// </summary>
    private IEnumerator AddFullWater()
    {
        // Yielding null delays the AddResource call until the next frame, after the rest of the
        // finish-building handling in the current frame has run.
        yield return null;
        HUDUser.Instance.AddResource(HUDUser.UseResource.WATER, HUDUser.Instance.GetMaxWaterCapacity(), false);
    }
    
    /// <summary>
    /// Handles a tutorial purchase. The bought object is placed for the player: the camera zooms to
    /// it, it is fixed in place and it is deselected before the step finishes.
    /// </summary>
    private void OnTileObjectPurchase(object obj)
    {
		if(!IsRunning)
			return;
		
        if (CurrentActionParams.ContainsKey("player-action"))
        {
            string cmd = (string)CurrentActionParams["player-action"];
            switch (cmd)
			{
                case "buy-javelin":
					// Only the javelin purchase shows the Google Play button.
					ShowGooglePlayButton();
                    isPurchased = true;
                    EnableObject(false);
                    ShowHighlightArrow(null, false, null, true);

                    TileObject cannon = obj as TileObject;
                    if (cannon != null && cannon.type == TileObject.Type.CANNON)
                    {
                        ObjectManager.Instance.currentObject = null;
                        // The zoom target is the object's world position, with 200f as ZoomIn's
                        // second argument.
                        ZoomIn(cannon.transform.position, 200f);
                        cannon.canMove = false;
                        // The tile is set to SELECTING and then UnSelect is called immediately,
                        // which passes it through the selecting state into an unselected one.
                        // canMove is false just before, so the player cannot drag it.
                        cannon.SetState(TileObject.State.SELECTING);
                        cannon.UnSelect(false, false, false, false);
                        FinishedAction();
                    }
                    break;
                
                // In this case and the next ones, isPurchased and EnableObject(false) apply as
                // soon as the action matches, before the object type is checked.
                case "buy-carpenter-shop":
                    isPurchased = true;
                    EnableObject(false);
                    ShowHighlightArrow(null, false, null, true);
                    TileObject carpenterShop = obj as TileObject;
                    if (carpenterShop != null && carpenterShop.type == TileObject.Type.BUILDERS_HUT)
                    {
                        ZoomIn(carpenterShop.transform.position, 200f);
                        ObjectManager.Instance.currentObject = null;
                        carpenterShop.canMove = false;
                        carpenterShop.SetState(TileObject.State.SELECTING);
                        carpenterShop.UnSelect(false, false, false, false);
                        FinishedAction();
                    }
                    break;

                // Unlike the javelin, carpenter-shop and training-grounds cases, the well,
                // water-jug and gold-chest purchases do not clear the general highlight arrow
                // here.
                case "buy-well":
                    isPurchased = true;
                    EnableObject(false);
                    TileObject well = obj as TileObject;
                    if (well != null && well.type == TileObject.Type.ELIXIR_COLLECTOR)
                    {
                        ZoomIn(well.transform.position, 200f);
                        well.canMove = false;
                        well.SetState(TileObject.State.SELECTING);
                        well.UnSelect(false, false, false, false);
                        ObjectManager.Instance.currentObject = null;
                        FinishedAction();
                    }
                    break;

                // The water jug is expected to be an ELIXIR_STORAGE tile.
                case "buy-water-jug":
                    isPurchased = true;
                    EnableObject(false);
                    TileObject waterJug = obj as TileObject;
                    if (waterJug != null && waterJug.type == TileObject.Type.ELIXIR_STORAGE)
                    {
                        ZoomIn(waterJug.transform.position, 200f);
                        waterJug.canMove = false;
                        waterJug.SetState(TileObject.State.SELECTING);
                        waterJug.UnSelect(false, false, false, false);
                        ObjectManager.Instance.currentObject = null;
                        FinishedAction();
                    }
                    break;

                // The gold chest is expected to be a GOLD_STORAGE tile.
                case "buy-gold-chest":
                    isPurchased = true;
                    EnableObject(false);
                    TileObject goldChest = obj as TileObject;
                    if (goldChest != null && goldChest.type == TileObject.Type.GOLD_STORAGE)
                    {
                        ZoomIn(goldChest.transform.position, 200f);
                        goldChest.canMove = false;
                        goldChest.SetState(TileObject.State.SELECTING);
                        goldChest.UnSelect(false, false, false, false);
                        ObjectManager.Instance.currentObject = null;
                        FinishedAction();
                    }
                    break;

                // The training grounds are expected to be a BARRACK tile.
                case "buy-training-grounds":
                    isPurchased = true;
                    EnableObject(false);
                    ShowHighlightArrow(null, false, null, true);

                    TileObject barrack = obj as TileObject;
                    if (barrack != null && barrack.type == TileObject.Type.BARRACK)
                    {
                        ObjectManager.Instance.currentObject = null;
                        ZoomIn(barrack.transform.position, 200f);
                        barrack.canMove = false;
                        barrack.SetState(TileObject.State.SELECTING);
                        barrack.UnSelect(false, false, false, false);
                        FinishedAction();
                    }
                    break;
			}
        }
	}

    /// <summary>
    /// Advances the "train-barbarian" step once enough units are queued. It then points the player
    /// at the finish-training control.
    /// </summary>
    private void OnBarrackAddUnitToQueue(object obj)
    {
		if(!IsRunning)
			return;
		
        if (CurrentActionParams.ContainsKey("player-action"))
        {
            string cmd = (string)CurrentActionParams["player-action"];
            switch (cmd)
            {
                case "train-barbarian":
                    // The threshold is 20 units in total. With 19 queued the event is ignored; the
                    // 20th queued unit completes the step.
                    if (TotalUnit >= 20)
                    {
						if (UIPopup.Instance.popupTrainTroops != null)
						{
							Transform hintLabel = UIPopup.Instance.popupTrainTroops.transform.Find("CreateUnitPanel/Bottom/TutorialHintLabel");
							if (hintLabel != null)
								hintLabel.gameObject.SetActive(false);
						}
						
                        // The arrow for the next step is shown before FinishedAction, and the
                        // button filter is cleared so all buttons respond again.
                        ShowHighlightArrow("finish-training-barbarian", true, null, true);
                        buttonFilter = null;
                        FinishedAction();
                    }
                    break;
            }
        }
	}

    /// <summary>
    /// Completes "finish-training-barbarian" when both the queued and the trained counts reach 20.
    /// </summary>
    private void OnBarrackFinishTraining(object obj)
    {
		if(!IsRunning)
			return;
		
        if (CurrentActionParams.ContainsKey("player-action"))
        {
            string cmd = (string)CurrentActionParams["player-action"];
            switch (cmd)
            {
                case "finish-training-barbarian":
                    // Both counts must be at least 20. For example, 20 queued with 15 trained
                    // falls into the else branch.
                    if (TotalUnit >= 20 && TrainedUnit >= 20)
                    {
                        ShowHighlightArrow("finish-training-barbarian", false, null, true);
						
						// Indexing [0] assumes at least one BARRACK exists. An empty list throws
						// ArgumentOutOfRangeException.
						List<TileObject> tiles = GetTileObjectByType(TileObject.Type.BARRACK);
                        tiles[0].UnSelect(false, false, false, false);
                        tiles[0].ShowBuildingHintArrow(false);
                        buttonFilter = null;
                        FinishedAction();

                        // The train-troops popup is closed after FinishedAction, so the next
                        // action has already started when the popup disappears.
                        if (UIPopup.Instance.popupTrainTroops != null)
                            UIPopup.Instance.popupTrainTroops.SendMessage("ClosePopup", SendMessageOptions.DontRequireReceiver);
                    }
                    else
                    {
                        // If training is not yet complete and the train popup is closed, the arrow
                        // is sent to "attack".
                        if (UIPopup.Instance.popupTrainTroops == null)
                            ShowHighlightArrow("attack", true, null, true);
                    }
                    break;
            }
        }
	}

    /// <summary>
    /// Sets up the train-troops popup for the current step. The tutorial hint label is shown for
    /// queuing and hidden for finishing.
    /// </summary>
    private void OnOpenUIPopupTrainTroops(object obj)
    {
		if(!IsRunning)
			return;

		// A direct cast, so a non-Transform argument throws InvalidCastException rather than
		// returning null.
		Transform popupTransform = (Transform)obj;
        if (CurrentActionParams.ContainsKey("player-action"))
        {
            // Scene objects are disabled whenever the current step has any player-action, even one
            // that matches no case below.
            EnableObject(false);
            string cmd = (string)CurrentActionParams["player-action"];
            switch (cmd)
            {
                case "train-barbarian":
					// popupTransform is reused to hold the hint label; after this line it no
					// longer refers to the popup.
					popupTransform = popupTransform.Find("CreateUnitPanel/Bottom/TutorialHintLabel");
					if (popupTransform != null)
						popupTransform.gameObject.SetActive(true);
					
                    ShowHighlightArrow(cmd, true, null, true);
                    break;

                case "finish-training-barbarian":
					popupTransform = popupTransform.Find("CreateUnitPanel/Bottom/TutorialHintLabel");
					if (popupTransform != null)
						popupTransform.gameObject.SetActive(false);
					
                    ShowHighlightArrow(cmd, true, null, true);
                    break;

                // For these two steps the popup only clears the general arrow.
                case "show-colonial-fort":
                case "show-revenge":
                    ShowHighlightArrow(null, false, null, true);
                    break;
            }
        }
    }

    /// <summary>
    /// Coming back from unit info restores the arrow for the training steps. This reverses what
    /// OnShowInforUIPopupTrainTroops hides.
    /// </summary>
    private void OnBackFromUnitInfor()
    {
		if(!IsRunning)
			return;
		
        if (CurrentActionParams.ContainsKey("player-action"))
        {
            EnableObject(false);
            string cmd = (string)CurrentActionParams["player-action"];
            switch (cmd)
            {
                case "train-barbarian":
                case "finish-training-barbarian":
                    ShowHighlightArrow(cmd, true, null, true);
                    break;
            }
        }
    }

    /// <summary>
    /// Opening unit info from the train popup hides the training step's arrow; OnBackFromUnitInfor
    /// shows it again.
    /// </summary>
    private void OnShowInforUIPopupTrainTroops()
    {	
		if(!IsRunning)
			return;

        if (CurrentActionParams.ContainsKey("player-action"))
        {
            string cmd = (string)CurrentActionParams["player-action"];
            switch (cmd)
            {
                case "train-barbarian":
                case "finish-training-barbarian":
                    EnableObject(false);
                    ShowHighlightArrow(cmd, false, null, true);
                    break;
            }
        }
    }

    /// <summary>
    /// While the achievements screen is open, this sets which main-UI buttons are visible: cup,
    /// mail, settings and edit-village are shown, while attack, shop and the two bottom-left
    /// backgrounds are hidden.
    /// </summary>
    private void OnOpenUIAchievements()
    {
		if(!IsRunning)
			return;

        ShowHighlightArrow(null, false, null, true);
        EnableObject(false);

        // Each Find below must succeed. A missing child gives a null Transform, and .gameObject
        // then throws NullReferenceException.
        GameObject bottomPanel = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI");
        if (bottomPanel != null)
        {
            // The parent BottomLeft is activated before its children are toggled.
            UISetActive(bottomPanel.transform.Find("BottomLeft").gameObject, true);
            UISetActive(bottomPanel.transform.Find("BottomLeft/BtnCup").gameObject, true);
            UISetActive(bottomPanel.transform.Find("BottomLeft/BtnMail").gameObject, true);
            UISetActive(bottomPanel.transform.Find("BottomLeft/BtnAttack").gameObject, false);
            UISetActive(bottomPanel.transform.Find("BottomLeft/BackgroundTop").gameObject, false);
            UISetActive(bottomPanel.transform.Find("BottomLeft/BackgroundBottom").gameObject, false);
            UISetActive(bottomPanel.transform.Find("BottomLeft/BtnSetting").gameObject, true);
            UISetActive(bottomPanel.transform.Find("BottomLeft/BtnEditVillage").gameObject, true);
            
            UISetActive(bottomPanel.transform.Find("BottomRight").gameObject, true);
            UISetActive(bottomPanel.transform.Find("BottomRight/BtnShop").gameObject, false);
        }

        GameObject chatPanel = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat");
        if (chatPanel != null) UISetActive(chatPanel, true);
    }

    /// <summary>
    /// Closing the achievements screen is what finishes this step.
    /// </summary>
    private void OnCloseUIAchievements()
    {
		if(!IsRunning)
			return;
		
		FinishedAction();
    }

    #endregion

    #region Comic Page

    /// <summary>
    /// Finds the comic and text page transforms around the current position. Comic pages are named
    /// "CC_ComicPage" and text pages "CC.TT_TextPage", each number formatted with two digits.
    /// </summary>
    private void ComputeComicPage()
    {
        if (ComicPanel != null && TextPanel != null)
        {
            // The cameras' local x positions are stored each time the pages are recomputed.
            BeginTextCameraX = TextCamera.localPosition.x;
            BeginComicCameraX = ComicCamera.localPosition.x;

            // For example, CurrentComic 1 and CurrentText 2 find "01_ComicPage" and
            // "01.02_TextPage".
            CurrentComicPage = ComicPanel.Find(CurrentComic.ToString("00") + "_ComicPage");
            CurrentTextPage = TextPanel.Find(CurrentComic.ToString("00") + "." + CurrentText.ToString("00") + "_TextPage");

            // Compute next page
            NextComic = CurrentComic;
            // First the next text in the same comic is tried, e.g. "01.03_TextPage".
            NextText = CurrentText + 1;

            NextTextPage = TextPanel.Find(NextComic.ToString("00") + "." + NextText.ToString("00") + "_TextPage");
            // If that text page does not exist, the next position moves to text 0 of the following
            // comic, e.g. "02.00_TextPage". After the last comic, both next lookups return null.
            if (NextTextPage == null)
            {
                NextComic = CurrentComic + 1;
                NextText = 0;
            }

            NextComicPage = ComicPanel.Find(NextComic.ToString("00") + "_ComicPage");
            NextTextPage = TextPanel.Find(NextComic.ToString("00") + "." + NextText.ToString("00") + "_TextPage");

            // Compute previous page
            if (CurrentText > 0)
            {
                // Within a comic, the previous position is one text back, e.g. 01.02 goes back to
                // 01.01.
                PreviousText = CurrentText - 1;
                PreviousComic = CurrentComic;
            }
            else
            {
                // At text 0 of a later comic, the previous position is the last text of the
                // previous comic.
                if (CurrentComic > 0)
                {
                    PreviousComic = CurrentComic - 1;
                    PreviousText = 0;

                    // The previous comic's text count comes from a ComicInfor stored under
                    // "PageNN" in CurrentActionParams.
                    string prevPage = "Page" + PreviousComic.ToString("00");
                    ComicInfor params2 = (CurrentActionParams.ContainsKey(prevPage)) ? (CurrentActionParams[prevPage] as ComicInfor) : null;
                    // For example, if "Page01" lists 3 texts, PreviousText is 2 and the lookup
                    // finds "01.02_TextPage". With a missing entry, or one text or fewer, it stays
                    // 0.
                    if (params2 != null && params2.Texts != null && params2.Texts.Count > 1)
                        PreviousText = params2.Texts.Count - 1;
                }
                else
                {
                    // At the very first page, the previous position is the current page itself.
                    PreviousComic = 0;
                    PreviousText = 0;
                }
            }

            // These lookups use the same naming rules as the current and next pages. If a page
            // with that name does not exist, the result is null.
            PreviousComicPage = ComicPanel.Find(PreviousComic.ToString("00") + "_ComicPage");
            PreviousTextPage = TextPanel.Find(PreviousComic.ToString("00") + "." + PreviousText.ToString("00") + "_TextPage");
        }
    }

    #endregion Comic Page
}
