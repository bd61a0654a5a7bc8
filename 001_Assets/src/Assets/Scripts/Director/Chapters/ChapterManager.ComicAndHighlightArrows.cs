/*
 * Starts a comic-reading sequence and manages tutorial hint arrows for ChapterManager. PlayComic
 * resets all paging, drag and touch state, then uses the current action's "reader" parameter to
 * locate the comic reader. When the reader is found, it starts loading page 0 as a coroutine,
 * stops audio and hides parts of the main UI. ShowHighlightArrow keeps one pooled arrow per name
 * in GOCached and hides the cached arrows before showing the requested one. Depending on the name,
 * it parents that arrow under a UI object found by a fixed hierarchy path or under the caller's
 * goparent, or it discards the arrow and toggles a building's own hint arrow instead.
 * HideHighlightArrow hides every cached arrow, and ClearHighlightArrow destroys them all and
 * empties the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public sealed partial class ChapterManager : MonoBehaviour
{
    /// <summary>
    /// Every field is reset before the reader lookup, so the fields hold these initial values even
    /// when "reader" is missing or not found. In that case ComicReader, ComicPanel and TextPanel
    /// stay null. The Previous and Next indices start at -1 and the Current indices start at 0.
    /// </summary>
    private void PlayComic()
    {
        this.ComicReader = null;
        this.ComicPanel = null;
        this.TextPanel = null;

        this.BeginTextCameraX = 0;
        this.BeginComicCameraX = 0;

        this.IsDragging = false;

        this.PreviousComicPage = null;
        this.PreviousTextPage = null;
        this.PreviousComic = -1;
        this.PreviousText = -1;

        this.NextComicPage = null;
        this.NextTextPage = null;
        this.NextComic = -1;
        this.NextText = -1;

        this.CurrentComicPage = null;
        this.CurrentTextPage = null;
        this.CurrentComic = 0;
        this.CurrentText = 0;

        this.IsTransition = false;

        this.LastPressed = -1;
        this.BeginTouchX = 0;
        this.IsTapping = false;
        // These timing values and the touch thresholds below are reassigned on every call, so
        // values from an earlier comic do not carry over.
        this.ComicDelay = 0.05f;
        this.ComicTimes = 0.23f;
        this.CurrentMusic = -1;

        this.maxTouch = 5f;
        this.minSwipe = 30f;

        // This flag is set before the reader check, so it is true even when no comic reader is
        // found.
        Global.openingShopOrCampaign = true;

        // The event name is built from the chapter's ComicIndex; for example, an index of 3 gives
        // "Comic Part 3 Started". It is sent before the reader lookup, so it fires even if the
        // comic never loads.
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Comic Part " + this.CurrentChapter.ComicIndex + " Started");

        if (CurrentActionParams.ContainsKey("reader"))
        {
            // The parameter value is cast directly to string, so a value of any other type throws
            // InvalidCastException here.
            string reader = (string)CurrentActionParams["reader"];
            GameObject comicReader = Find(reader);

            if (comicReader != null)
            {
                this.ComicReader = comicReader.transform;
                // Both panels are looked up by fixed paths relative to the reader, and
                // Transform.Find returns null when a path does not exist.
                this.ComicPanel = this.ComicReader.Find("Comic/Anchor/Container/Panel");
                this.TextPanel = this.ComicReader.Find("Text/Anchor/Container/Panel");

                this.CurrentComic = 0;
                this.CurrentText = 0;

                // Loading runs as a coroutine that starts at page 0, so it continues over later
                // frames after PlayComic has returned.
                StartCoroutine(_LoadComic(0));

                AudioManager.Instance.StopAll(true);

                // Disable UI Items
                GameObject popupCanvasUI = GameObject.Find("GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI");

                // The UI is hidden only when MainUI is found; otherwise the comic still loads but
                // the main UI stays as it was.
                if (popupCanvasUI != null)
                {
                    Transform popupTransform = popupCanvasUI.transform;

                    UIManager.Instance.EnableUINoTween(false);

                    GameObject chatContainer = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat");

                    if (chatContainer != null)
                    {
                        // The chat container is moved to layer index 20 rather than deactivated.
                        chatContainer.layer = 20;
                    }

                    // Each Find result is dereferenced with .gameObject, so a missing child path
                    // throws NullReferenceException and stops the remaining UI from being hidden.
                    UISetActive(popupTransform.Find("BottomLeft").gameObject, false);
                    UISetActive(popupTransform.Find("BottomRight").gameObject, false);
                    UISetActive(popupTransform.Find("TopCenter").gameObject, false);
                    UISetActive(popupTransform.Find("TopLeft").gameObject, false);
                    UISetActive(popupTransform.Find("TopRight/Table/04_Gem/BtnAddGem").gameObject, false);

                    if (UIPopup.Instance != null)
                    {
                        // Invoke calls ClosePopup by name after a one-second delay. The null check
                        // on UIPopup.Instance happens here, when the call is scheduled, not when
                        // ClosePopup runs.
                        Invoke("ClosePopup", 1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// This is the target of the delayed Invoke in PlayComic, so its name must match the string
    /// passed there.
    /// </summary>
    private void ClosePopup()
    {
        UIPopup.Instance.CloseAll();
    }

    /// <summary>
    /// Matching is case-insensitive through ToLower, and null, empty or unknown names all yield
    /// Color.clear. Several names map to custom Color32 values instead of Unity's built-ins.
    /// Color32 converts to Color by dividing each channel by 255, so "red" (247, 96, 96) becomes
    /// roughly (0.969, 0.376, 0.376, 1).
    /// </summary>
    private static Color ColorFromString(string color)
    {
        if (string.IsNullOrEmpty(color)) return Color.clear;

        switch (color.ToLower())
        {
            case "black": return Color.black;
            case "blue": return new Color32(123, 216, 255, 255);
            case "clear": return Color.clear;
            case "cyan": return Color.cyan;
            case "gray": return Color.gray;
            case "green": return new Color32(185, 132, 90, 255);
            case "grey": return Color.grey;
            case "magenta": return Color.magenta;
            case "red": return new Color32(247, 96, 96, 255);
            case "white": return new Color32(255, 255, 255, 255);
            case "yellow": return Color.yellow;

            case "orange": return new Color32(247, 195, 96, 255);
        }
        return Color.clear;
    }

    /// <summary>
    /// Toggles the object that the class's Find helper returns for "Background", and does nothing
    /// when no such object is found.
    /// </summary>
    private void Background(bool state)
    {
        GameObject go = Find("Background");

        if (go != null)
        {
            go.SetActive(state);
        }
    }

    /// <summary>
    /// BtnShop is cached after the first successful lookup. While the lookup keeps failing, it is
    /// retried on every call and the toggle is skipped.
    /// </summary>
    private void ShowShopButton(bool state)
    {
        if (BtnShop == null)
        {
            BtnShop = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/BottomRight/BtnShop");
        }

        if (BtnShop != null)
        {
            UISetActive(BtnShop, state);
        }
    }

    /// <summary>
    /// A null name skips the early-exit check and the per-name setup, so the only effect is that
    /// every cached arrow is deactivated.
    /// </summary>
    private void HideHighlightArrow()
    {
        ShowHighlightArrow(null, false);
    }

    /// <summary>
    /// The lock on this instance makes this method and ClearHighlightArrow run one at a time
    /// against GOCached. The state argument is the requested active state, goparent is the search
    /// root or parent for some names, and showingPopupNotEnough only affects "upgrade-diwan".
    /// </summary>
    private void ShowHighlightArrow(string name, bool state = true, GameObject goparent = null, bool showingPopupNotEnough = true)
    {
        lock (this)
        {
            // If the named arrow already exists and is already in the requested state, the call
            // returns without touching any other arrow. For example, calling
            // ShowHighlightArrow("shop") twice in a row leaves the second call with no effect.
            if (!string.IsNullOrEmpty(name) && GOCached.ContainsKey(name) && GOCached[name] != null
                && GOCached[name].activeSelf == state)
            {
                return;
            }

            // Once past the early exit, every cached arrow is deactivated, so at most one cached
            // arrow can be active when this call ends.
            foreach (string key in GOCached.Keys)
            {
                if (GOCached[key] != null)
                {
                    GOCached[key].SetActive(false);
                }
            }

            if (string.IsNullOrEmpty(name) == false)
            {
                GameObject hintArrow = null;
                bool justSpawned = false;

                // A cached arrow is reused; otherwise a new one is spawned from the "HintArrow"
                // pool. The new arrow is added to GOCached right away, so each failure branch
                // below must remove it again before destroying it.
                if (GOCached.ContainsKey(name))
                {
                    hintArrow = GOCached[name];
                }
                else
                {
                    hintArrow = (MyPoolManager.Spawn("HintArrow")).gameObject;
                    // The 1.5 scale is a starting value that most cases overwrite with their own
                    // scale when justSpawned is true.
                    hintArrow.transform.localScale = new Vector3(1.5f, 1.5f, 0);
                    justSpawned = true;
                    GOCached.Add(name, hintArrow);
                }

                Transform container = null;

                // The cases fall into four groups. Some find their parent at a fixed UI path and
                // ignore goparent. Some search under the caller's goparent. The "finish-*" cases
                // drop the UI arrow and use a building's hint arrow instead. The default handles
                // shop icons and any other name.
                switch (name)
                {
                    case "shop":
                    {
                        // The shop case ignores the caller's goparent. If the button is missing,
                        // the arrow is removed and destroyed, so the next call spawns a fresh one.
                        // Position and scale are set only on the first spawn, so a reused arrow
                        // keeps its earlier placement.
                        goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/BottomRight/BtnShop/Animation/Background");

                        if (goparent != null)
                        {
                            hintArrow.transform.parent = goparent.transform;
                        }
                        else
                        {
                            if (GOCached.ContainsKey(name)) GOCached.Remove(name);
                            UnityEngine.Object.DestroyObject(hintArrow);
                            return;
                        }

                        if (justSpawned)
                        {
                            hintArrow.transform.localPosition = new Vector3(0, 150, 0);
                            hintArrow.transform.localScale = new Vector3(4, 4, 0);
                        }

                        // The arrow is activated here and again after the switch, where the
                        // fade-in also runs.
                        hintArrow.SetActive(state);
                        break;
                    }
                    case "attack":
                    {
                        // The attack case works the same way as shop: a fixed path, and a
                        // discarded arrow if the button is missing.
                        goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/BottomLeft/BtnAttack/Background");

                        if (goparent != null)
                        {
                            hintArrow.transform.parent = goparent.transform;
                        }
                        else
                        {
                            if (GOCached.ContainsKey(name)) GOCached.Remove(name);
                            UnityEngine.Object.DestroyObject(hintArrow);
                            return;
                        }

                        if (justSpawned)
                        {
                            hintArrow.transform.localPosition = new Vector3(0, 150, 0);
                            hintArrow.transform.localScale = new Vector3(4, 4, 0);
                        }

                        hintArrow.SetActive(state);
                        break;
                    }
                    case "PopupFinishNow":
                    {
                        // This case searches the caller-supplied goparent at a fixed relative
                        // path, and with no goparent the arrow is discarded. It does not call
                        // SetActive itself; activation happens after the switch.
                        container = goparent != null ? goparent.transform.Find("Camera/FinishNow/FinishBtn") : null;

                        if (goparent != null)
                        {
                            // The branch tests goparent, so the parent assigned is whatever the
                            // relative Find returned.
                            hintArrow.transform.parent = container;
                        }
                        else
                        {
                            if (GOCached.ContainsKey(name)) GOCached.Remove(name);
                            UnityEngine.Object.DestroyObject(hintArrow);
                            return;
                        }

                        if (justSpawned)
                        {
                            hintArrow.transform.localPosition = new Vector3(0, 110, -2);
                            hintArrow.transform.localScale = new Vector3(4, 4, 0);
                        }

                        break;
                    }
                    case "destroy-army-camp":
                    {
                        // This case follows the same pattern as PopupFinishNow, but searches under
                        // goparent for the Level_2 campaign node button.
                        container = goparent != null ? goparent.transform.Find("Right/MapPosition/SingleMap/MapNodes/Level_2/CampaignNode/Unlocked/Selected/Button/Background") : null;

                        if (goparent != null)
                        {
                            hintArrow.transform.parent = container;
                        }
                        else
                        {
                            if (GOCached.ContainsKey(name)) GOCached.Remove(name);
                            UnityEngine.Object.DestroyObject(hintArrow);
                            return;
                        }

                        if (justSpawned)
                        {
                            hintArrow.transform.localPosition = new Vector3(0, 100, 0);
                            hintArrow.transform.localScale = new Vector3(4, 4, 0);
                        }

                        break;
                    }
                    case "show-colonial-fort":
                    {
                        // This case follows the same pattern for the Level_11 campaign node,
                        // placing the arrow 150 units above it on first spawn.
                        container = goparent != null ? goparent.transform.Find("Right/MapPosition/SingleMap/MapNodes/Level_11/CampaignNode") : null;

                        if (goparent != null)
                        {
                            hintArrow.transform.parent = container;
                        }
                        else
                        {
                            if (GOCached.ContainsKey(name)) GOCached.Remove(name);
                            UnityEngine.Object.DestroyObject(hintArrow);
                            return;
                        }

                        if (justSpawned)
                        {
                            hintArrow.transform.localPosition = new Vector3(0, 150, 0);
                            hintArrow.transform.localScale = new Vector3(4, 4, 0);
                        }

                        break;
                    }
                    case "show-revenge":
                    {
                        container = goparent != null ? goparent.transform.Find("Right/MapPosition/SingleMap/MapNodes/Level_20/CampaignNode") : null;

                        // Unlike the campaign cases above, this one tests the found container
                        // itself, so a goparent lacking the Level_20 node also discards the arrow.
                        if (container != null)
                        {
                            hintArrow.transform.parent = container;
                        }
                        else
                        {
                            if (GOCached.ContainsKey(name)) GOCached.Remove(name);
                            UnityEngine.Object.DestroyObject(hintArrow);
                            return;
                        }

                        if (justSpawned)
                        {
                            hintArrow.transform.localPosition = new Vector3(0, 150, 0);
                            hintArrow.transform.localScale = new Vector3(4, 4, 0);
                        }

                        break;
                    }
                    case "train-barbarian":
                    {
                        // Here position and scale are reapplied on every call, not only on spawn,
                        // so a reused arrow is also placed at (0, 130) with scale 3.5.
                        goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelPopup/Popup/UIPopup/PopupTraining/CreateUnitPanel/BarrackUnitList/00_0/Background");

                        if (goparent != null)
                        {
                            hintArrow.transform.parent = goparent.transform;
                            hintArrow.transform.localPosition = new Vector3(0, 130, 0);
                            hintArrow.transform.localScale = new Vector3(3.5f, 3.5f, 0);
                        }
                        else
                        {
                            // When the training list entry is missing, the arrow is destroyed
                            // immediately and guidance falls back to the first barrack's own hint
                            // arrow.
                            if (hintArrow != null)
                            {
                                GOCached.Remove(name);
                                UnityEngine.Object.DestroyImmediate(hintArrow);
                            }

                            if (CurrentActionParams.ContainsKey("player-action"))
                            {
                                string playerAction = (string)CurrentActionParams["player-action"];

                                // The code indexes [0], so it expects at least one barrack; an
                                // empty list throws ArgumentOutOfRangeException.
                                List<TileObject> armyCampObjs = GetTileObjectByType(TileObject.Type.BARRACK);

                                switch (playerAction)
                                {
                                    case "train-barbarian":
                                        {
                                            // For example, with TrainedUnit at 12 and the barrack
                                            // not SELECTING, the building arrow is shown. With
                                            // TrainedUnit at 20, or with the barrack selected, it
                                            // is hidden.
                                            if (TrainedUnit < 20 && armyCampObjs[0].state != TileObject.State.SELECTING)
                                            {
                                                armyCampObjs[0].ShowBuildingHintArrow(true);
                                            }
                                            else
                                            {
                                                armyCampObjs[0].ShowBuildingHintArrow(false);
                                            }
                                            break;
                                        }
                                    default:
                                        {
                                            armyCampObjs[0].ShowBuildingHintArrow(false);
                                            break;
                                        }
                                }
                            }

                            return;
                        }

                        break;
                    }
                    case "finish-training-barbarian":
                    {
                        // If the finish-training button is not found, the same barrack rule as
                        // train-barbarian applies, whether or not a "player-action" parameter
                        // exists. After that, the UI arrow is discarded.
                        goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelPopup/Popup/UIPopup/PopupTraining/CreateUnitPanel/Top/TopRight/BtnFinishtraining");

                        if (goparent != null)
                        {
                            hintArrow.transform.parent = goparent.transform;
                        }
                        else
                        {
                            List<TileObject> armyCampObjs = GetTileObjectByType(TileObject.Type.BARRACK);

                            if (TrainedUnit < 20 && armyCampObjs[0].state != TileObject.State.SELECTING)
                            {
                                armyCampObjs[0].ShowBuildingHintArrow(true);
                            }
                            else
                            {
                                armyCampObjs[0].ShowBuildingHintArrow(false);
                            }

                            if (GOCached.ContainsKey(name)) GOCached.Remove(name);
                            UnityEngine.Object.DestroyObject(hintArrow);
                            return;
                        }

                        if (justSpawned)
                        {
                            hintArrow.transform.localPosition = new Vector3(0, 110, 0);
                            hintArrow.transform.localScale = new Vector3(3.5f, 3.5f, 0);
                        }

                        break;
                    }
                    case "upgrade-diwan":
                    {
                        // When showingPopupNotEnough is true and the PopupNotEnough finish button
                        // exists, the arrow goes there; otherwise it goes under the caller's
                        // goparent.
                        if (goparent != null)
                        {
                            GameObject PopupNotEnough = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelPopup/Popup/UIPopup/PopupNotEnough/Camera/FinishNow/FinishBtn/Background");

                            if (PopupNotEnough != null && showingPopupNotEnough)
                            {
                                hintArrow.transform.parent = PopupNotEnough.transform;
                            }
                            else
                            {
                                hintArrow.transform.parent = goparent.transform;
                            }
                        }
                        else
                        {
                            // With no goparent, the town hall's own arrow is hidden while the hall
                            // is SELECTING and shown otherwise, regardless of the state argument.
                            // The code reads [0], so at least one town hall must exist.
                            if (GOCached.ContainsKey(name)) GOCached.Remove(name);

                            List<TileObject> townHallObjs = GetTileObjectByType(TileObject.Type.TOWN_HALL);

                            if (townHallObjs[0].state == TileObject.State.SELECTING)
                            {
                                townHallObjs[0].ShowBuildingHintArrow(false);
                            }
                            else
                            {
                                townHallObjs[0].ShowBuildingHintArrow(true);
                            }

                            UnityEngine.Object.DestroyObject(hintArrow);
                            return;
                        }

                        if (justSpawned)
                        {
                            // The negative y offset places this arrow below its parent on first
                            // spawn, while the other cases place theirs above.
                            hintArrow.transform.localPosition = new Vector3(0, -118, 0);
                            hintArrow.transform.localScale = new Vector3(4, 4, 0);
                        }

                        break;
                    }
                    case "highlight-achievements":
                    {
                        // The achievements button is found at a fixed path, and the caller's
                        // goparent is ignored.
                        goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/TopLeft/BtnAchievements");

                        if (goparent != null)
                        {
                            hintArrow.transform.parent = goparent.transform;
                        }
                        else
                        {
                            if (GOCached.ContainsKey(name)) GOCached.Remove(name);
                            UnityEngine.Object.DestroyObject(hintArrow);
                            return;
                        }

                        if (justSpawned)
                        {
                            hintArrow.transform.localPosition = new Vector3(0, 100, 0);
                            hintArrow.transform.localScale = new Vector3(3, 3, 0);
                        }

                        break;
                    }

                    // finishing quest
                    case "finish-javelin":
                    {
                        // Each finish-* case discards the UI arrow on every call, including one
                        // that was just spawned and cached at the top. The guidance then goes to a
                        // building's own hint arrow instead.
                        if (hintArrow != null)
                        {
                            GOCached.Remove(name);
                            UnityEngine.Object.DestroyImmediate(hintArrow);
                        }

                        List<TileObject> storageObjs = GetTileObjectByType(TileObject.Type.CANNON);

                        if (storageObjs.Count > 0)
                        {
                            // Only whether any building of this type is under construction
                            // matters. The arrow is toggled on the first building in the list, so
                            // with two cannons where only the second is building, size is 1 and
                            // storageObjs[0] receives the state.
                            int size = storageObjs.Where(obj => obj.isInConstruction).Count();

                            if (size > 0)
                            {
                                storageObjs[0].ShowBuildingHintArrow(state);
                            }
                        }

                        return;
                    }

                    // finishing quest
                    case "finish-well":
                    {
                        if (hintArrow != null)
                        {
                            GOCached.Remove(name);
                            UnityEngine.Object.DestroyImmediate(hintArrow);
                        }

                        // Same rule as finish-javelin, applied to ELIXIR_COLLECTOR buildings.
                        List<TileObject> storageObjs = GetTileObjectByType(TileObject.Type.ELIXIR_COLLECTOR);

                        if (storageObjs.Count > 0)
                        {
                            int size = storageObjs.Where(obj => obj.isInConstruction).Count();

                            if (size > 0)
                            {
                                storageObjs[0].ShowBuildingHintArrow(state);
                            }
                        }

                        return;
                    }

                    // finishing quest
                    case "finish-water-jug":
                    {
                        if (hintArrow != null)
                        {
                            GOCached.Remove(name);
                            UnityEngine.Object.DestroyImmediate(hintArrow);
                        }

                        // Same rule as finish-javelin, applied to ELIXIR_STORAGE buildings.
                        List<TileObject> storageObjs = GetTileObjectByType(TileObject.Type.ELIXIR_STORAGE);

                        if (storageObjs.Count > 0)
                        {
                            int size = storageObjs.Where(obj => obj.isInConstruction).Count();

                            if (size > 0)
                            {
                                storageObjs[0].ShowBuildingHintArrow(state);
                            }
                        }

                        return;
                    }

                    // finishing quest
                    case "finish-gold-chest":
                    {
                        if (hintArrow != null)
                        {
                            GOCached.Remove(name);
                            UnityEngine.Object.DestroyImmediate(hintArrow);
                        }

                        // Same rule as finish-javelin, applied to GOLD_STORAGE buildings.
                        List<TileObject> storageObjs = GetTileObjectByType(TileObject.Type.GOLD_STORAGE);

                        if (storageObjs.Count > 0)
                        {
                            int size = storageObjs.Where(obj => obj.isInConstruction).Count();

                            if (size > 0)
                            {
                                storageObjs[0].ShowBuildingHintArrow(state);
                            }
                        }

                        return;
                    }

                    // finishing quest
                    case "finish-training-grounds":
                    {
                        if (hintArrow != null)
                        {
                            GOCached.Remove(name);
                            UnityEngine.Object.DestroyImmediate(hintArrow);
                        }

                        // Same rule as finish-javelin, applied to BARRACK buildings.
                        List<TileObject> storageObjs = GetTileObjectByType(TileObject.Type.BARRACK);

                        if (storageObjs.Count > 0)
                        {
                            int size = storageObjs.Where(obj => obj.isInConstruction).Count();

                            if (size > 0)
                            {
                                storageObjs[0].ShowBuildingHintArrow(state);
                            }
                        }

                        return;
                    }

                    // finishing quest
                    case "finish-upgrading-diwan":
                    {
                        if (hintArrow != null)
                        {
                            GOCached.Remove(name);
                            UnityEngine.Object.DestroyImmediate(hintArrow);
                        }

                        // Same rule as finish-javelin, applied to TOWN_HALL buildings; no arrow is
                        // changed when no town hall is in construction.
                        List<TileObject> storageObjs = GetTileObjectByType(TileObject.Type.TOWN_HALL);

                        if (storageObjs.Count > 0)
                        {
                            int size = storageObjs.Where(obj => obj.isInConstruction).Count();

                            if (size > 0)
                            {
                                storageObjs[0].ShowBuildingHintArrow(state);
                            }
                        }

                        return;
                    }

                    default:
                    {
                        // These names point at building icons in the shop panels. The parent is
                        // looked up only when the arrow has just been spawned; on reuse, goparent
                        // stays whatever the caller passed.
                        switch (name)
                        {
                            case "javelin":
                            {
                                if (justSpawned)
                                {
                                    goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopDefenses/Anchor/Container/Panel/00_CANNON/Display/FrontDisplay/BuildingIcon");

                                    if (goparent != null)
                                    {
                                        hintArrow.transform.parent = goparent.transform;
                                        hintArrow.transform.localPosition = new Vector3(0, 150, 0);
                                        hintArrow.transform.localScale = new Vector3(4, 4, 0);
                                    }
                                }

                                break;
                            }
                            case "carpenter-shop":
                            {
                                if (justSpawned)
                                {
                                    // Two icon paths are tried in order and the first one found
                                    // wins; gold-chest, water-jug and training-grounds use the
                                    // same fallback.
                                    goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopResources/Anchor/Container/Panel/02_BUILDERS_HUT/Display/FrontDisplay/BuildingIcon");

                                    if (goparent == null)
                                    {
                                        goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopResources/Anchor/Container/Panel/04_BUILDERS_HUT/Display/FrontDisplay/BuildingIcon");
                                    }

                                    if (goparent != null)
                                    {
                                        hintArrow.transform.parent = goparent.transform;
                                        hintArrow.transform.localPosition = new Vector3(0, 150, 0);
                                        hintArrow.transform.localScale = new Vector3(4, 4, 0);
                                    }
                                }

                                break;
                            }
                            case "well":
                            {
                                if (justSpawned)
                                {
                                    goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopResources/Anchor/Container/Panel/00_ELIXIR_COLLECTOR/Display/FrontDisplay/BuildingIcon");

                                    if (goparent != null)
                                    {
                                        hintArrow.transform.parent = goparent.transform;
                                        hintArrow.transform.localPosition = new Vector3(0, 150, 0);
                                        hintArrow.transform.localScale = new Vector3(4, 4, 0);
                                    }
                                }

                                break;
                            }
                            case "water-jug":
                            {
                                if (justSpawned)
                                {
                                    goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopResources/Anchor/Container/Panel/05_ELIXIR_STORAGE/Display/FrontDisplay/BuildingIcon");

                                    if (goparent == null)
                                    {
                                        goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopResources/Anchor/Container/Panel/01_ELIXIR_STORAGE/Display/FrontDisplay/BuildingIcon");
                                    }


                                    if (goparent != null)
                                    {
                                        hintArrow.transform.parent = goparent.transform;
                                        hintArrow.transform.localPosition = new Vector3(0, 150, 0);
                                        hintArrow.transform.localScale = new Vector3(4, 4, 0);
                                    }
                                }

                                break;
                            }
                            case "gold-chest":
                            {
                                if (justSpawned)
                                {
                                    goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopResources/Anchor/Container/Panel/07_GOLD_STORAGE/Display/FrontDisplay/BuildingIcon");

                                    if (goparent == null)
                                    {
                                        goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopResources/Anchor/Container/Panel/03_GOLD_STORAGE/Display/FrontDisplay/BuildingIcon");
                                    }

                                    if (goparent != null)
                                    {
                                        hintArrow.transform.parent = goparent.transform;
                                        hintArrow.transform.localPosition = new Vector3(0, 150, 0);
                                        hintArrow.transform.localScale = new Vector3(4, 4, 0);
                                    }
                                }

                                break;
                            }
                            case "training-grounds":
                            {
                                if (justSpawned)
                                {
                                    goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopArmy/Anchor/Container/Panel/05_BARRACK/Display/FrontDisplay/BuildingIcon");

                                    if (goparent == null)
                                    {
                                        goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopArmy/Anchor/Container/Panel/01_BARRACK/Display/FrontDisplay/BuildingIcon");
                                    }

                                    if (goparent != null)
                                    {
                                        hintArrow.transform.parent = goparent.transform;
                                        hintArrow.transform.localPosition = new Vector3(0, 150, 0);
                                        hintArrow.transform.localScale = new Vector3(4, 4, 0);
                                    }
                                }

                                break;
                            }

                            // Any other name uses the caller's goparent, with position (0, 130)
                            // and scale 4 reapplied on every call that supplies one. This branch
                            // returns early, skipping the fade-in, and an unparented arrow stays
                            // wherever it already is.
                            default:
                            {
                                if (goparent != null)
                                {
                                    hintArrow.transform.parent = goparent.transform;
                                    hintArrow.transform.localPosition = new Vector3(0, 130, 0);
                                    hintArrow.transform.localScale = new Vector3(4, 4, 0);
                                }

                                hintArrow.SetActive(state);
                                return;
                            }
                        }

                        // This runs when an icon was not found on spawn, and also on any reuse
                        // where the caller passed no goparent. For example,
                        // ShowHighlightArrow("well", false) on an existing arrow destroys it, and
                        // the next call spawns and places a new one.
                        if (goparent == null)
                        {
                            if (GOCached.ContainsKey(name)) GOCached.Remove(name);
                            UnityEngine.Object.DestroyObject(hintArrow);
                            return;
                        }

                        if (justSpawned)
                        {
                            // On spawn the scale is already 4 from the icon branch, so this only
                            // restates it.
                            hintArrow.transform.localScale = new Vector3(4, 4, 0);
                        }

                        break;
                    }
                }

                // Cases that break out of the switch end here. The arrow is set to the requested
                // state, made fully transparent at once, and then faded to opaque white over 0.5
                // seconds. The fade runs even when state is false.
                hintArrow.SetActive(state);
                SpriteManager.ColorTo(hintArrow.gameObject, new Color(0, 0, 0, 0), 0);
                SpriteManager.ColorTo(hintArrow.gameObject, new Color(1, 1, 1, 1), 0.5f);
            }
        }
    }

    /// <summary>
    /// Every cached arrow is destroyed immediately and the cache is emptied, so the next
    /// ShowHighlightArrow call for any name spawns and places a new arrow. The same lock as
    /// ShowHighlightArrow keeps the two from interleaving on this instance.
    /// </summary>
    private void ClearHighlightArrow()
    {
        lock (this)
        {
            foreach (string key in GOCached.Keys)
            {
                UnityEngine.Object.DestroyImmediate(GOCached[key]);
            }
            GOCached.Clear();
        }
    }
}
