/*
 * Drives the chapter (tutorial) flow from UI events: each handler checks IsRunning, reads the
 * current step's "player-action" parameter, and then re-enables or disables buttons, moves the
 * highlight arrow, opens or hides popups, or calls FinishedAction to advance the step. When no
 * chapter is running, several handlers only put back buttons that the chapter had hidden or
 * disabled. Some state is shared between handlers. The saved attack button target
 * (BtnAttackMessage, BtnAttackObject, BtnAttackFunction) is restored and cleared when the campaign
 * popup closes or an attack starts. DisableShop, set after a purchase, stops OnOpenShop from
 * redirecting to a shop tab, and GOCached keeps one placeholder object per shop tab. Save and Load
 * pass the static ChapterManagerData under a lock on the type, and a pending ChapterManagerTemp
 * takes priority once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

public sealed partial class ChapterManager : MonoBehaviour
{
    /// <summary>
    /// Shows or hides the HUD flying text camera and the "NotMatchRequire" overlay on every item of
    /// the resource, defense and army shop panels; false hides them all. Each panel is found by an
    /// absolute scene path, so a panel that is not in the scene is skipped without error.
    /// OnOpenShopArmy calls it with false.
    /// </summary>
    private void EnableShopRequirement(bool state)
    {
        // Locks on this instance, as the other helpers here do, so these UI changes are serialized
        // with any other code that locks the same manager.
        lock (this)
        {
            GameObject uiCloudCapital = GameObject.Find("GameScreen/GameScreenUI/HUDFlyingTextCamera");
            if (uiCloudCapital != null)
            {
                uiCloudCapital.SetActive(state);
            }
            
            GameObject uiResourceCapital = GameObject.Find("GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopResources/Anchor/Container/Panel");
            if (uiResourceCapital != null)
            {
                // imax caches childCount once, so the loop visits the children present at the
                // start.
                for (int i = 0, imax = uiResourceCapital.transform.childCount; i < imax; i++)
                {
                    Transform notMatch = uiResourceCapital.transform.GetChild(i).Find("Display/FrontDisplay/NotMatchRequire");
                    if (notMatch != null)
                        notMatch.gameObject.SetActive(state);
                }
            }
            
            GameObject uiResourceDefense = GameObject.Find("GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopDefenses/Anchor/Container/Panel");
            if (uiResourceDefense != null)
            {
                for (int i = 0, imax = uiResourceDefense.transform.childCount; i < imax; i++)
                {
                    Transform notMatch = uiResourceDefense.transform.GetChild(i).Find("Display/FrontDisplay/NotMatchRequire");
                    if (notMatch != null)
                        notMatch.gameObject.SetActive(state);
                }
            }
            
            GameObject uiResourceArmy = GameObject.Find("GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopArmy/Anchor/Container/Panel");
            if (uiResourceArmy != null)
            {
                for (int i = 0, imax = uiResourceArmy.transform.childCount; i < imax; i++)
                {
                    Transform notMatch = uiResourceArmy.transform.GetChild(i).Find("Display/FrontDisplay/NotMatchRequire");
                    if (notMatch != null)
                        notMatch.gameObject.SetActive(state);
                }
            }
        }
    }

    /// <summary>
    /// Finds the skip button on first use and caches it in btnSkipAction. It wires the button's
    /// UIButtonMessage to call SkipAll on this manager, then shows or hides the button through
    /// UISetActive. If the button is not found, nothing is cached, so the next call searches again.
    /// </summary>
    private void EnableSkip(bool state)
    {
        lock (this)
        {
            if (btnSkipAction == null)
            {
                GameObject goSkip = Find("BtnSkip");
                // The conditional yields goSkip unchanged in both branches.
                btnSkipAction = goSkip != null ? goSkip : null;
                if(btnSkipAction == null) return;
                
                UIButtonMessage uibutton = btnSkipAction.GetComponent<UIButtonMessage>();
                if(uibutton != null)
                {
                    // Points the click message at this component, so the SkipAll defined on this
                    // manager handles it.
                    uibutton.target = gameObject;
                    uibutton.functionName = "SkipAll";
                }
            }
            
            if(btnSkipAction != null)
                UISetActive(btnSkipAction, state);
        }
    }

    /// <summary>
    /// Applies a saved name-to-active map: each key is resolved with Find and set active or
    /// inactive from its value. Names that Find cannot resolve are skipped. An empty dictionary
    /// changes nothing.
    /// </summary>
    private void ResetState(Dictionary<string, bool> states)
    {
        lock (this)
        {
            foreach(string name in states.Keys)
            {
                GameObject obj = Find(name);
                if(obj != null)
                {
                    obj.SetActive(states[name]);
                }
            }
        }
    }

    /// <summary>
    /// Moves the game camera toward a world point. x and z are used as ground-plane coordinates and
    /// y is ignored; size defaults to 200. Does nothing unless the current screen is a GameScreen.
    /// </summary>
    private void ZoomIn(Vector3 position, float size = 200)
    {
        lock (this)
        {
            GameScreen gameScreen = Director.Instance.currentScreen as GameScreen;
            if (gameScreen != null)
            {
                gameScreen.gameCamera.ImpulseTo(position.x, position.z, size);
            }
        }
    }
    /// <summary>
    /// Makes the game camera follow the given transform at size 200, with the same GameScreen check
    /// as ZoomIn.
    /// </summary>
    private void Follow(Transform trans)
    {
        lock (this)
        {
            GameScreen gameScreen = Director.Instance.currentScreen as GameScreen;
            if (gameScreen != null)
            {
                gameScreen.gameCamera.FollowObject(trans, 200, true);
            }
        }
    }
    /// <summary>
    /// Returns the static data object itself, not a copy, under the type lock that Load also takes.
    /// </summary>
    public static JSONObject Save()
    {
        lock (typeof(ChapterManager))
        {
            return ChapterManagerData;
        }
    }

    /// <summary>
    /// Stores the given data, but a non-null ChapterManagerTemp replaces it and is then cleared, so
    /// the pending object wins exactly once. For example, Load(a) with Temp = b leaves Data = b and
    /// Temp = null; a second Load(a) then leaves Data = a.
    /// </summary>
    public static void Load(JSONObject data)
    {
        lock (typeof(ChapterManager))
        {
            ChapterManagerData = data;
            if (ChapterManagerTemp != null)
            {
                ChapterManagerData = ChapterManagerTemp;
                ChapterManagerTemp = null;
            }
        }
    }
    /// <summary>
    /// Here we can change behavior of script when we close popup
    /// </summary>
    void OnClosePopup(System.Object sender)
    {
        // Outside a chapter, this only re-enables the find-match, self-attack and leaderboard
        // buttons on the closed popup, which OnOpenCampaign disables during the destroy-army-camp
        // step, and then returns.
        if (!IsRunning)
        {
            GameObject go = sender as GameObject;
            if (go != null)
            {
                Transform trans = null;

                // Going from go to its transform and back again gives the same object, so go keeps
                // its value.
                trans = go.transform;
                go = trans != null ? trans.gameObject : null;
                if (go != null)
                {
                    trans = go.transform.Find("Left/Multiplayer/BtnWrapper/BtnFindMatch");
                    if (trans != null)
                    {
                        trans.GetComponent<UIButtonMessage>().enabled = true;
                        trans.gameObject.GetComponent<UIButton>().isEnabled = true;

                    }
                    trans = go.transform.Find("Left/Multiplayer/BtnWrapper/BtnSelfAttack");
                    if (trans != null)
                    {
                        trans.GetComponent<UIButtonMessage>().enabled = true;
                        trans.gameObject.GetComponent<UIButton>().isEnabled = true;

                    }
                    trans = go.transform.Find("Left/Multiplayer/Leaderboard/BtnLeaderboard");
                    if (trans != null)
                    {
                        trans.GetComponent<UIButtonMessage>().enabled = true;
                        trans.gameObject.GetComponent<UIButton>().isEnabled = true;

                    }

                }
            }
            return;
        }

        // While a chapter runs, only steps that carry a player-action react to the popup closing.
        if (CurrentActionParams.ContainsKey("player-action"))
        {
            GameObject go = sender as GameObject;
            Transform trans = null;
            
            if (go != null)
            {
                trans = go.transform;
                go = trans != null ? trans.gameObject : null;
                if (go != null)
                {
                    string sAction = ((string)CurrentActionParams["player-action"]);
                    // This first switch filters the step. destroy-army-camp continues without
                    // saving, while show-colonial-fort and show-revenge save the level state as
                    // COLONIAL_ARMY first. Any other action returns before buttons are touched or
                    // the step is finished.
                    switch (sAction)
                    {
                        case "destroy-army-camp":
                            break;
                        case "show-colonial-fort":
                        case "show-revenge":
                            SaveLevelState(false, go.transform, CampaignLevelType.COLONIAL_ARMY);
                            break;
                        default:
                            return;
                    }

                    // With cheats on, the skip button is hidden while the step wraps up.
                    if (Global.isCheat)
                    {
                        EnableSkip(false);
                    }
                    // Re-enables the three buttons that OnOpenCampaign disabled for this step, so
                    // the popup is fully usable again.
                    trans = go.transform.Find("Left/Multiplayer/BtnWrapper/BtnFindMatch");
                    if (trans != null)
                    {
                        trans.GetComponent<UIButtonMessage>().enabled = true;
                        trans.gameObject.GetComponent<UIButton>().isEnabled = true;

                    }
                    trans = go.transform.Find("Left/Multiplayer/BtnWrapper/BtnSelfAttack");
                    if (trans != null)
                    {
                        trans.GetComponent<UIButtonMessage>().enabled = true;
                        trans.gameObject.GetComponent<UIButton>().isEnabled = true;

                    }
                    trans = go.transform.Find("Left/Multiplayer/Leaderboard/BtnLeaderboard");
                    if (trans != null)
                    {
                        trans.GetComponent<UIButtonMessage>().enabled = true;
                        trans.gameObject.GetComponent<UIButton>().isEnabled = true;

                    }
                    UIButtonMessage uibutton = null;
                    Transform node = null;
                    // This second switch picks the campaign map node for the step: Level_2 for
                    // destroy-army-camp, Level_11 for show-colonial-fort and Level_20 for
                    // show-revenge. The last two also stop the glow on the matching node in
                    // UICampaign.
                    switch (sAction)
                    {
                        case "destroy-army-camp":
                            node = go.transform.Find("Right/MapPosition/SingleMap/MapNodes/Level_2/CampaignNode");
                            break;
                        case "show-colonial-fort":
                            if(UICampaign.Instance != null)
                                UICampaign.Instance.StopGlowMapNode(UICampaign.Instance.colonialNode);
                            node = go.transform.Find("Right/MapPosition/SingleMap/MapNodes/Level_11/CampaignNode"); 
                            break;
                        case "show-revenge":
                            if (UICampaign.Instance != null)
                                UICampaign.Instance.StopGlowMapNode(UICampaign.Instance.blackArmyNode);
                            node = go.transform.Find("Right/MapPosition/SingleMap/MapNodes/Level_20/CampaignNode");
                            break;
                    }
                    // Re-enables the node's selected button message, background sprite and label,
                    // so the map node can be clicked and is drawn again.
                    if (node != null)
                    {
                        trans = node.Find("Unlocked/Selected/Button");
                        if (trans != null)
                        {
                            trans.GetComponent<UIButtonMessage>().enabled = true;
                        }
                        trans = node.Find("Unlocked/Selected/Button/Background");
                        if (trans != null)
                        {
                            trans.GetComponent<UISprite>().enabled = true;
                        }
                        trans = node.Find("Unlocked/Selected/Button/Label");
                        if (trans != null)
                        {
                            trans.GetComponent<UILabel>().enabled = true;
                        }
                    }
                    // Puts back the attack button's saved target and function, then clears all
                    // three saved values so the restore happens once.
                    if (BtnAttackMessage != null)
                    {
                        BtnAttackMessage.target = BtnAttackObject;
                        BtnAttackMessage.functionName = BtnAttackFunction;
                    }
                    BtnAttackMessage = null;
                    BtnAttackObject = null;
                    BtnAttackFunction = null;
                    // Advances the chapter; only the three actions that passed the first switch
                    // reach this point.
                    FinishedAction();
                }
            }
        }
    }
    /// <summary>
    /// Here we can change behavior of script when we Attack campaign
    /// </summary>
    void OnAttackCampaign()
    {
        // While a chapter runs with a player-action, the step is finished before the campaign
        // level loads: 11 for show-colonial-fort, 20 for show-revenge. Other actions are finished
        // as well but load nothing.
        if (IsRunning)
        {
            if (CurrentActionParams.ContainsKey("player-action"))
            {
                string sAction = ((string)CurrentActionParams["player-action"]);
                FinishedAction();
                switch (sAction)
                {
                    case "show-colonial-fort":
                        UICampaign.Instance.LoadCampaign(11);
                        break;
                    case "show-revenge":
                        UICampaign.Instance.LoadCampaign(20);
                        break;
                }
            }
        }
        // Runs whether or not a chapter is running. It restores the attack button's saved message
        // target and clears the saved values.
        if (BtnAttackMessage != null)
        {
            BtnAttackMessage.target = BtnAttackObject;
            BtnAttackMessage.functionName = BtnAttackFunction;
        }
        BtnAttackMessage = null;
        BtnAttackObject = null;
        BtnAttackFunction = null;
    }
    /// <summary>
    /// Here we can mage our change on script corresponded with event on game
    /// </summary>
    void OnOpenCampaignWithoutTroop()
    {
        // Ignored outside a chapter.
        if (!IsRunning)
        {
            return;
        }

        if (CurrentActionParams.ContainsKey("player-action"))
        {
            if (Global.isCheat)
            {
                EnableSkip(false);
            }
            string sAction = ((string)CurrentActionParams["player-action"]);
            switch (sAction)
            {
                // Both the fort and revenge steps finish here and start the barrack highlight
                // coroutine, steering the player toward training troops.
                case "show-colonial-fort":
                    FinishedAction();
                    StartCoroutine(_ShowBarrackHighlightArrow());
                    break;
                case "show-revenge":
                    FinishedAction();
                    StartCoroutine(_ShowBarrackHighlightArrow());
                    break;
            }
        }
    }

    /// <summary>
    /// sender is expected to be the campaign popup's Transform. Any other type gives null, which
    /// skips the step-specific branch and falls through to hiding the popup.
    /// </summary>
    void OnOpenCampaign(System.Object sender)
    {
        Transform trans = null;

        trans = sender as Transform;
        // Outside a chapter, opening the campaign only clears the highlight arrow.
        if (!IsRunning)
        {
            ShowHighlightArrow(null, false, null, true);
            return;
        }

        if (CurrentActionParams.ContainsKey("player-action") && trans != null)
        {
            trans = trans.transform;
            if (trans != null)
            {
                if (Global.isCheat)
                {
                    EnableSkip(false);
                }
                Transform transFind = trans.Find("Left/Multiplayer/BtnWrapper/BtnFindMatch");
                string sAction = ((string)CurrentActionParams["player-action"]);
                switch (sAction)
                {
                    // For destroy-army-camp, the find-match, self-attack, leaderboard and close
                    // buttons are disabled, leaving only the campaign node path; OnClosePopup
                    // re-enables the first three. The arrow then points into the popup, UICampaign
                    // is asked to show the Level_2 node button, and the Level_1 node's collider is
                    // turned off.
                    case "destroy-army-camp":
                        if (transFind != null)
                        {
                            transFind.GetComponent<UIButtonMessage>().enabled = false;
                            transFind.gameObject.GetComponent<UIButton>().isEnabled = false;
                        }
                        transFind = trans.Find("Left/Multiplayer/BtnWrapper/BtnSelfAttack");
                        if (transFind != null)
                        {
                            transFind.GetComponent<UIButtonMessage>().enabled = false;
                            transFind.gameObject.GetComponent<UIButton>().isEnabled = false;
                        }
                        transFind = trans.Find("Left/Multiplayer/Leaderboard/BtnLeaderboard");
                        if (transFind != null)
                        {
                            transFind.GetComponent<UIButtonMessage>().enabled = false;
                            transFind.gameObject.GetComponent<UIButton>().isEnabled = false;
                        }
                        transFind = trans.Find("Right/BtnClose/Btn");
                        if (transFind != null)
                        {
                            transFind.GetComponent<UIButtonMessage>().enabled = false;
                            transFind.gameObject.GetComponent<UIButton>().isEnabled = false;
                        }
                        ShowHighlightArrow("destroy-army-camp", true, trans.gameObject, true);
                        UIButtonMessage uibutton = null;
                        Transform find2 = trans.Find("Right/MapPosition/SingleMap/MapNodes/Level_2/CampaignNode");
                        uibutton = find2 != null ? find2.GetComponent<UIButtonMessage>() : null;
                        // DontRequireReceiver means a missing ShowCampaignBtn handler on
                        // UICampaign raises no error.
                        if (uibutton != null && UICampaign.Instance)
                        {
                            UICampaign.Instance.SendMessage("ShowCampaignBtn", uibutton, SendMessageOptions.DontRequireReceiver);
                        }
                        find2 = trans.Find("Right/MapPosition/SingleMap/MapNodes/Level_1/CampaignNode");

                        BoxCollider bc = find2 != null ? find2.GetComponent<BoxCollider>() : null;
                        if (bc != null && UICampaign.Instance)
                        {
                            // Without its collider, the Level_1 node no longer receives clicks, so
                            // only Level_2 can be chosen.
                            bc.enabled = false;
                        }

                        // Returning keeps the popup open for the three chapter actions; the
                        // HidePopup below runs only for other actions or when sender is not a
                        // Transform.
                        return;
                    case "show-colonial-fort":
                        return;
                    case "show-revenge":
                        return;
                }
            }
        }
        (UIManager.Instance).gameObject.SendMessage("HidePopup");
        GameObject chatPanel = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat");
        if (chatPanel != null)
        {
            chatPanel.layer = 20;
        }
    }

    private void OnPurchaseItem()
    {
        // Ignored outside a chapter.
        if (!IsRunning)
        {
            return;
        }
        // With cheats on, a purchase brings the skip button back.
        if (Global.isCheat)
        {
            EnableSkip(true);
        }

        // The Google Play button is shown only while CurrentAction is 15 or lower; for example,
        // step 12 shows it and step 16 does not.
        if (CurrentAction <= 15)
        {
            ShowGooglePlayButton();
        }

        GameObject chatPanel = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat");
        if (chatPanel != null)
        {
            chatPanel.layer = 20;
        }
        
        ShowHighlightArrow(null, false, null, true);
        
        // Setting DisableShop makes later OnOpenShop calls skip tab routing and hide the popup
        // instead.
        DisableShop = true;
        
        // A step with a second text ("text-id2") shows its object again and runs Tween with Tween2
        // set, presumably to present that text.
        if (CurrentActionParams.ContainsKey("text-id2"))
        {
            EnableObject(true);
            
            Tween2 = true;
            Tween();
        }
    }

    /// <summary>
    /// obj is expected to be the TileObject whose info panel closed. If nothing has been purchased
    /// yet and that object is still under construction and not selected, the highlight arrow is
    /// pointed again.
    /// </summary>
    void OnHideUIObjectInfo(System.Object obj)
    {
        if (CurrentActionParams.ContainsKey("player-action"))
        {
            string sAction = ((string)CurrentActionParams["player-action"]);

            TileObject o = obj as TileObject;
            if (!isPurchased && o != null && o.isInConstruction && !o.IsSelected() && CurrentActionParams.ContainsKey("player-action"))
            {
                ShowHighlightArrow(null, false, null, true);
                bool childrenCondition = false;
                // The listed build and train actions pass true as the condition.
                // show-colonial-fort and show-revenge point at the attack button and return. Any
                // other action shows its arrow with false.
                switch (sAction)
                {
                    case "train-barbarian":
                    case "finish-training-barbarian":
                    case "finish-javelin": 
                    case "finish-well":
                    case "finish-water-jug":
                    case "finish-gold-chest":
                    case "finish-training-grounds":
                    case "finish-upgrading-diwan":
                    case "upgrade-diwan":
                        childrenCondition = true;
                        break;
                    case "show-colonial-fort":
                    case "show-revenge":
                        ShowHighlightArrow("attack", true, null, true);
                        return;

                }
                ShowHighlightArrow(sAction, childrenCondition, null, true);
            }

            List<TileObject> listObject = null;
            // For train-barbarian, finish-training-barbarian and upgrade-diwan, the hint arrow on
            // the first barrack or town hall from GetTileObjectByType is turned off and then on
            // again.
            if (CurrentActionParams.ContainsKey("player-action") && sAction == "train-barbarian" && o != null && !o.IsSelected())
            {
                listObject = GetTileObjectByType(TileObject.Type.BARRACK);
                listObject[0].ShowBuildingHintArrow(false);
                listObject[0].ShowBuildingHintArrow(true);
            }
            if (CurrentActionParams.ContainsKey("player-action") && sAction == "finish-training-barbarian" && o != null && !o.IsSelected())
            {
                listObject = GetTileObjectByType(TileObject.Type.BARRACK);
                listObject[0].ShowBuildingHintArrow(false);
                listObject[0].ShowBuildingHintArrow(true);
            }
            if (CurrentActionParams.ContainsKey("player-action") && sAction == "upgrade-diwan" && o != null && !o.IsSelected())
            {
                listObject = GetTileObjectByType(TileObject.Type.TOWN_HALL);
                listObject[0].ShowBuildingHintArrow(false);
                listObject[0].ShowBuildingHintArrow(true);
            }
        }
    }
    /// <summary>
    /// For the fort and revenge steps, the arrow goes back to the attack button, but only when no
    /// object-info or tile hint arrow is showing and the training troops panel is closed.
    /// </summary>
    void OnHideHintArrow()
    {
        if (!IsRunning)
        {
            return;
        }

        if (CurrentActionParams.ContainsKey("player-action"))
        {
            string sAction = ((string)CurrentActionParams["player-action"]);
            switch (sAction)
            {
                case "show-colonial-fort":
                case "show-revenge":
                    if (!UIObjectInfo.IsShowHintArrow && !TileObject.IsShowHintArrow && !UIObjectInfo.IsOpenTrainingTroops)
                    {
                        ShowHighlightArrow("attack", true, null, true);
                    }
                    break;
            }
        }
    }
    /// <summary>
    /// To collect list button we need to follow
    /// </summary>
    void OnAddToListActiveButtons(List<UIButtonMessage> buttons)
    {
        if (!IsRunning)
        {
            return;
        }

        bool condition = false;

        ShowHighlightArrow(null, false, null, true);

        if (CurrentActionParams.ContainsKey("player-action"))
        {
            string sAction = ((string)CurrentActionParams["player-action"]);

            switch (sAction)
            {
                case "upgrade-diwan":
                    {
                        condition = !isPurchased && ObjectManager.Instance != null && UIObjectInfo.Instance.currentObj != null && UIObjectInfo.Instance.currentObj.type != TileObject.Type.TOWN_HALL;
                        break;
                    }
                case "finish-javelin":
                    {
                        condition = !isPurchased && ObjectManager.Instance != null && UIObjectInfo.Instance.currentObj != null && UIObjectInfo.Instance.currentObj.type != TileObject.Type.CANNON;
                        break;
                    }
                case "finish-well":
                    {
                        condition = !isPurchased && ObjectManager.Instance != null && UIObjectInfo.Instance.currentObj != null && UIObjectInfo.Instance.currentObj.type != TileObject.Type.ELIXIR_COLLECTOR;
                        break;
                    }
                case "finish-water-jug":
                    {
                        condition = !isPurchased && ObjectManager.Instance != null && UIObjectInfo.Instance.currentObj != null && UIObjectInfo.Instance.currentObj.type != TileObject.Type.ELIXIR_STORAGE;
                        break;
                    }
                case "finish-gold-chest":
                    {
                        condition = !isPurchased && ObjectManager.Instance != null && UIObjectInfo.Instance.currentObj != null && UIObjectInfo.Instance.currentObj.type != TileObject.Type.GOLD_STORAGE;
                        break;
                    }
                case "finish-training-grounds":
                    {
                        condition = !isPurchased && ObjectManager.Instance != null && UIObjectInfo.Instance.currentObj != null && UIObjectInfo.Instance.currentObj.type != TileObject.Type.BARRACK;
                        break;
                    }
                case "finish-upgrading-diwan":
                    {
                        condition = !isPurchased && UIObjectInfo.Instance != null && UIObjectInfo.Instance.currentObj != null && UIObjectInfo.Instance.currentObj.type != TileObject.Type.TOWN_HALL;
                        break;
                    }
                // For the fort and revenge steps, an open barrack panel sends the arrow to
                // train-barbarian; otherwise, if no hint arrow is up, it goes to attack. The
                // method then returns without using the button list.
                case "show-colonial-fort":
                case "show-revenge":
                    condition = ObjectManager.Instance != null && UIObjectInfo.Instance.currentObj != null && UIObjectInfo.Instance.currentObj.type == TileObject.Type.BARRACK;
                    if (condition)
                    {
                        ShowHighlightArrow("train-barbarian", true, null, true);
                    }
                    else if (!TileObject.IsShowHintArrow && !UIObjectInfo.IsShowHintArrow)
                    {
                        ShowHighlightArrow("attack", true, null, true);
                    }
                    return;

            }
            ShowHighlightArrow(sAction, condition, null, true);
        }
        
        // When buttons are supplied, the hint arrows on the first barrack and town hall are turned
        // off, and the arrow is pointed at the first button, with its GameObject name as the key.
        if (buttons != null && buttons.Count > 0)
        {
            List<TileObject> listObject = null;
            listObject = GetTileObjectByType(TileObject.Type.BARRACK);
            if (listObject != null && listObject.Count > 0)
                listObject[0].ShowBuildingHintArrow(false);

            listObject = GetTileObjectByType(TileObject.Type.BARRACK);
            if (listObject != null && listObject.Count > 0)
                listObject[0].ShowBuildingHintArrow(false);

            listObject = GetTileObjectByType(TileObject.Type.TOWN_HALL);
            if (listObject != null && listObject.Count > 0)
                listObject[0].ShowBuildingHintArrow(false);

            GameObject buttonGo = buttons[0].gameObject;
            ShowHighlightArrow(buttonGo.name, true, buttonGo, true);
        }
    }
    /// <summary>
    /// Hides the chapter object and points the arrow at the not-enough popup's finish-now element.
    /// enbale always equals true here, because the guard above already returned when not running.
    /// </summary>
    private void OnShowUIPopupNotEnough(System.Object obj)
    {
        if (!IsRunning)
        {
            return;
        }

        EnableObject(false);
        bool enbale = IsRunning;
        GameObject go = obj as GameObject;
        if (go != null)
        {
            ShowHighlightArrow("PopupFinishNow", enbale, go, true);
        }
    }

    private void OnShowUIPopupInfor(System.Object obj)
    {
        if (!IsRunning)
        {
            return;
        }

        // The arrow is cleared first, so every action except upgrade-diwan ends with no arrow.
        ShowHighlightArrow(null, false, null, true);

        if (CurrentActionParams != null && CurrentActionParams.ContainsKey("player-action"))
        {
            EnableObject(false);
            string sAction = ((string)CurrentActionParams["player-action"]);

            GameObject chatPanel = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat");
            if (chatPanel != null)
            {
                chatPanel.layer = 20;
            }

            GameObject go = null;
            switch (sAction)
            {
                case "upgrade-diwan":
                    // The explicit cast means obj must be a GameObject or null in this case; the
                    // final false is passed on to ShowHighlightArrow.
                    ShowHighlightArrow("upgrade-diwan", true, (GameObject)obj, false);
                    break;

                default: ShowHighlightArrow(null, false, null, true); break;
            }
        }
    }

    /// <summary>
    /// Public entry for when the resource purchase popup closes. During upgrade-diwan it re-points
    /// the arrow at UIPopupInfo's unlock building camera, if that popup exists.
    /// </summary>
    public void ClosePopupPurchaseResource()
    {
        if (!IsRunning)
        {
            return;
        }

        if (CurrentActionParams != null && CurrentActionParams.ContainsKey("player-action"))
        {
            EnableObject(false);
            string sAction = ((string)CurrentActionParams["player-action"]);

            switch (sAction)
            {
                case "upgrade-diwan":
                    if (UIPopupInfo.Instance != null)
                    {
                        ShowHighlightArrow("upgrade-diwan", true, UIPopupInfo.Instance.unlockBuildingCamera.gameObject, false);
                    }
                    break;
            }
        }
    }
    private void OnOpenShop(System.Object sender)
    {
        if (IsRunning)
        {
            // Deselects and clears the current map object first, so its selection does not stay
            // active behind the shop.
            if (ObjectManager.Instance.currentObject != null)
            {
                ObjectManager.Instance.currentObject.SetState(TileObject.State.SELECTING);
                ObjectManager.Instance.currentObject.UnSelect();
                ObjectManager.Instance.currentObject = null;
            }

            // Tab routing applies only when the step has a player-action, the chapter has reached
            // ResumeChapter (ResumeChapter <= CurrentAction), and no purchase has set DisableShop.
            if (CurrentActionParams != null && CurrentActionParams.ContainsKey("player-action") && this.ResumeChapter <= this.CurrentAction && !this.DisableShop)
            {
                EnableObject(false);

                string sAction = ((string)CurrentActionParams["player-action"]);

                ShowHighlightArrow(null, false, null, true);

                GameObject chatPanel = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat");
                if (chatPanel != null)
                {
                    chatPanel.layer = 20;
                }

                GameObject go = null;
                // Maps buy actions to a shop tab by name: resources for the well, carpenter shop,
                // water jug and gold chest; defenses for the javelin, which also hides the Google
                // Play button; and army for the training grounds. GOCached holds one empty
                // GameObject per tab name, created on first use and reused afterwards.
                switch (sAction)
                {
                    case "buy-well":
                    case "buy-carpenter-shop":
                    case "buy-water-jug":
                    case "buy-gold-chest":
                        if (this.GOCached.ContainsKey("05_BtnResources"))
                        {
                            go = this.GOCached["05_BtnResources"];
                        }
                        else
                        {
                            go = new GameObject("05_BtnResources");
                            this.GOCached.Add(go.name, go);
                        }
                        break;
                    case "buy-javelin":
                        HideGooglePlayButton();
                        if (this.GOCached.ContainsKey("02_BtnDefenses"))
                        {
                            go = this.GOCached["02_BtnDefenses"];
                        }
                        else
                        {
                            go = new GameObject("02_BtnDefenses");
                            this.GOCached.Add(go.name, go);
                        }
                        break;
                    case "buy-training-grounds":
                        if (this.GOCached.ContainsKey("01_BtnArmy"))
                        {
                            go = this.GOCached["01_BtnArmy"];
                        }
                        else
                        {
                            go = new GameObject("01_BtnArmy");
                            this.GOCached.Add(go.name, go);
                        }
                        break;
                }

                // Only a recognised buy action sets go, and then the shop opens on that tab and
                // the method returns.
                if (go != null)
                {
                    if (Global.isCheat)
                    {
                        EnableSkip(false);
                    }

                    (UIManager.Instance).gameObject.SendMessage("OpenChosenShop", go);
                    return;
                }
            }

            (UIManager.Instance).gameObject.SendMessage("HidePopup");
            GameObject panelChat = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat");
            if (panelChat != null)
            {
                panelChat.layer = 20;
            }
        }
        else
        {
            // Outside a chapter, sender is expected to be the shop's Transform, and its close
            // button is shown again.
            Transform trans = sender as Transform;
            Transform t = null;
            if (trans != null)
            {
                t = trans.Find("UICamera/Anchor/Panel/TopPanel/BtnClose");
                if (t != null)
                {
                    UISetActive(t.gameObject, true);
                }
            }
        }
    }

    private void OnOpenShopArmy(System.Object sender)
    {
        if (IsRunning)
        {
            // While a chapter runs, the requirement overlays and the army shop's back and close
            // buttons are hidden, so the player cannot leave the shop; buy-training-grounds also
            // points the arrow at the training grounds item.
            EnableShopRequirement(false);
            GameObject g = GameObject.Find("GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopArmy/UICamera/Anchor/Panel/TopPanel/BtnBack");
            if (g != null)
            {
                UISetActive(g, false);
            }
            g = GameObject.Find("GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopArmy/UICamera/Anchor/Panel/TopPanel/BtnClose");
            if (g != null)
            {
                UISetActive(g, false);
            }

            if(CurrentActionParams.ContainsKey("player-action"))
            {
                string sAction = ((string)CurrentActionParams["player-action"]);

                switch (sAction)
                {
                    case "buy-training-grounds":
                        ShowHighlightArrow("training-grounds", true, null, true);
                        break;
                }
            }
        }
        else
        {
            // Outside a chapter, the back and close buttons on the shop Transform passed as sender
            // are shown again.
            Transform trans = sender as Transform;
            Transform t = null;
            if (trans != null)
            {
                t = trans.Find("UICamera/Anchor/Panel/TopPanel/BtnBack");
                if (t != null)
                {
                    UISetActive(t.gameObject, true);
                }

                t = trans.Find("UICamera/Anchor/Panel/TopPanel/BtnClose");
                if (t != null)
                {
                    UISetActive(t.gameObject, true);
                }
            }
        }
    }
}
