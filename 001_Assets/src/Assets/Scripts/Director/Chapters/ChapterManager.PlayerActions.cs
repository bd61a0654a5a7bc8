/*
 * Drives the tutorial chapter's player-facing steps. PlayerAction reads the "player-action"
 * parameter from CurrentActionParams and first runs Tween to place the highlight and text. Each
 * case then either sets shopFilter, buttonFilter or tileFilter and returns, so the step waits for
 * the player, or breaks to the closing FinishedAction call, which ends the step. Tween picks the
 * normal or the "lose-" parameter keys depending on ActionTest. StartFirstBattle spawns the
 * tutorial soldiers, and UnitDie counts numUnit down until the fight ends. Static helpers cover
 * tile lookup, shared-preference strings and alpha tweens.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public sealed partial class ChapterManager : MonoBehaviour
{
	private void PlayerAction ()
	{
		// Monitor locks are reentrant, so the nested locked calls to Tween and EnableObject on the
		// same instance do not deadlock.
		lock (this) {
			if (!CurrentActionParams.ContainsKey ("player-action")) {
				return;
			}

			// The value is cast directly, so a non-string parameter throws InvalidCastException
			// instead of being ignored.
			string name = (string)CurrentActionParams ["player-action"];
			isPurchased = false;
			// Tween runs before the switch, so the arrow and text are set up even for steps that
			// return and wait.
			Tween ();

			// A case that ends in break reaches FinishedAction below and completes the step, while
			// return leaves it pending. An unknown name matches no case and finishes at once.
			switch (name) {
			case "buy-javelin":
				List<TileObject> canonLocations1 = GetTileObjectByType (TileObject.Type.CANNON);

				// If a cannon already exists, the purchase is treated as done and the step
				// completes.
				if (canonLocations1.Count > 0) {
					HideGooglePlayButton();
				} else {
					// Otherwise the shop is opened to cannons only and the step waits for the
					// purchase.
					DisableShop = false;
					ShowHighlightArrow ("shop");
					shopFilter = TileObject.Type.CANNON;
					return;
				}

				break;
				
			case "finish-javelin":
				List<TileObject> canonLocations2 = GetTileObjectByType (TileObject.Type.CANNON);

				// The step waits while there is no cannon or while any cannon is still under
				// construction. For example, with two cannons where the second is building,
				// FINISH_NOW is filtered and the first one (index 0) is selected.
				if (canonLocations2.Count == 0 || ((canonLocations2.Where(obj => obj.isInConstruction).Count() > 0))) {
					buttonFilter = UIObjectInfo.ButtonType.FINISH_NOW;
					if (canonLocations2 != null && canonLocations2.Count > 0)
					{
						canonLocations2[0].SetState (TileObject.State.SELECTING);
						tileFilter = canonLocations2[0];
					}
				} else {
					// This branch finishes the step directly because the case always returns.
					FinishedAction ();
				}
				return;

			case "destroy-outpost":
				// Outside the game screen the step stays pending without doing anything.
				if (!Director.Instance.IsGameScreen()) {
					return;
				}

				// On the first visit the step switches music if one is given, sets up the tutorial
				// units, loads campaign 1 and waits. Once level 1 has been played, it clears the
				// button filter and finishes.
				if(!IsLevel01Played) {
					if (CurrentActionParams.ContainsKey ("music")) {
						string music = (string)CurrentActionParams ["music"];
						if (!String.IsNullOrEmpty (music))
							StartCoroutine (_SwitchMusic (music, true, null));
					}
						
					AudioManager.Instance.StopBattleMusic();
					
					IsShowTutorialHand = true;
					UnitTrainingManager.SetUnit(6, 5);
					UIManager.Instance.LoadCampaign(1);
					return;
				}

				buttonFilter = null;
				break;
				
			// Unlike the other buy steps, this one does not check for an existing building, so it
			// always waits for a builder's hut purchase.
			case "buy-carpenter-shop":
				DisableShop = false;
				ShowHighlightArrow ("shop");
				shopFilter = TileObject.Type.BUILDERS_HUT;
				return;
				
			// Same pattern as buy-javelin: an existing elixir collector completes the step, and
			// otherwise the shop is filtered to it.
			case "buy-well":
				List<TileObject> wellLocations1 = GetTileObjectByType (TileObject.Type.ELIXIR_COLLECTOR);
				if (wellLocations1.Count > 0) {
					break;
				} else {
					DisableShop = false;
					ShowHighlightArrow ("shop");
					shopFilter = TileObject.Type.ELIXIR_COLLECTOR;
				}
				return;

			case "finish-well":
				List<TileObject> wellLocations2 = GetTileObjectByType (TileObject.Type.ELIXIR_COLLECTOR);

				if (wellLocations2.Count == 0 || ((wellLocations2.Where(obj => obj.isInConstruction).Count() > 0))) {
					buttonFilter = UIObjectInfo.ButtonType.FINISH_NOW;
					if (wellLocations2 != null && wellLocations2.Count > 0)
					{
						wellLocations2[0].SetState (TileObject.State.SELECTING);
						tileFilter = wellLocations2[0];
					}
				} else {
					FinishedAction ();
				}
				return;
				
			case "buy-water-jug":
				List<TileObject> jugLocations1 = GetTileObjectByType (TileObject.Type.ELIXIR_STORAGE);
				if (jugLocations1.Count > 0) {
					break;
				} else {
					DisableShop = false;
					ShowHighlightArrow ("shop");
					shopFilter = TileObject.Type.ELIXIR_STORAGE;
				}
				return;
				
			case "finish-water-jug":
				List<TileObject> jugLocations2 = GetTileObjectByType (TileObject.Type.ELIXIR_STORAGE);
				if (jugLocations2.Count == 0 || ((jugLocations2.Where(obj => obj.isInConstruction).Count() > 0))) {
					buttonFilter = UIObjectInfo.ButtonType.FINISH_NOW;
					if (jugLocations2 != null && jugLocations2.Count > 0)
					{
						jugLocations2[0].SetState (TileObject.State.SELECTING);
						tileFilter = jugLocations2[0];
					}
				} else {
					FinishedAction ();
				}
				return;

			case "buy-gold-chest":
				List<TileObject> diwanLocations1 = GetTileObjectByType (TileObject.Type.GOLD_STORAGE);
				if (diwanLocations1.Count > 0) {
					break;
				} else {
					DisableShop = false;
					ShowHighlightArrow ("shop");
					shopFilter = TileObject.Type.GOLD_STORAGE;
				}
				return;
				
			case "finish-gold-chest":
				List<TileObject> diwanLocations2 = GetTileObjectByType (TileObject.Type.GOLD_STORAGE);
				if (diwanLocations2.Count == 0 || ((diwanLocations2.Where(obj => obj.isInConstruction).Count() > 0))) {
					buttonFilter = UIObjectInfo.ButtonType.FINISH_NOW;
					if (diwanLocations2 != null && diwanLocations2.Count > 0)
					{
						diwanLocations2[0].SetState (TileObject.State.SELECTING);
						tileFilter = diwanLocations2[0];
					}
				} else {
					FinishedAction ();
				}
				return;

			case "buy-training-grounds":
				List<TileObject> barracksLocations1 = GetTileObjectByType (TileObject.Type.BARRACK);
				if (barracksLocations1.Count > 0) {
					break;
				} else {
					DisableShop = false;
					ShowHighlightArrow ("shop");
					shopFilter = TileObject.Type.BARRACK;
				}
				return;
				
			case "finish-training-grounds":
				List<TileObject> barracksLocations2 = GetTileObjectByType (TileObject.Type.BARRACK);
				// Barracks also count as unfinished while GetBuildTimeLeftInt is above zero, a
				// check the other finish steps do not make.
				if (barracksLocations2.Count == 0 || ((barracksLocations2.Where(obj => obj.isInConstruction || obj.GetBuildTimeLeftInt() > 0).Count() > 0)))
				{
					buttonFilter = UIObjectInfo.ButtonType.FINISH_NOW;
					if (barracksLocations2 != null && barracksLocations2.Count > 0)
					{
						barracksLocations2[0].SetState (TileObject.State.SELECTING);
						tileFilter = barracksLocations2[0];
					}
				}
				else
				{
					FinishedAction ();
				}
				return;

			case "train-barbarian":
				// The threshold is 20 units. With TotalUnit at 15, the train button is filtered on
				// the first barrack and the step waits.
				if (TotalUnit >= 20) {
					break;
				}

				buttonFilter = UIObjectInfo.ButtonType.TRAIN_TROOPS;
				List<TileObject> barracksLocations4 = GetTileObjectByType (TileObject.Type.BARRACK);
				if (barracksLocations4 != null && barracksLocations4.Count > 0)
				{
					barracksLocations4[0].SetState (TileObject.State.SELECTING);
					tileFilter = barracksLocations4[0];
				}

				return;
				
			case "finish-training-barbarian":
				// Both counters must reach 20. For example, 20 queued with 12 trained keeps the
				// step waiting.
				if (TotalUnit >= 20 && TrainedUnit >= 20) {
					break;
				}

				buttonFilter = UIObjectInfo.ButtonType.TRAIN_TROOPS;
				List<TileObject> barracksLocations3 = GetTileObjectByType (TileObject.Type.BARRACK);
				if (barracksLocations3 != null && barracksLocations3.Count > 0)
				{
					// Selection is skipped while any popup is open, but tileFilter is still set so
					// only this barrack stays valid.
					if (UIPopup.listOpeningPopup.Count == 0)
						barracksLocations3[0].SetState (TileObject.State.SELECTING);
					tileFilter = barracksLocations3[0];
				}

				return;

			case "destroy-army-camp":
				if (!Director.Instance.IsGameScreen()) {
					return;
				}

				// Hides the object named by "clear-screen", if that parameter is given.
				EnableObject(false);

				GameObject screen1 = GameObject.Find("GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI");
				Transform uiWorldMap1A = screen1.transform;

				// Before level 2 has been played, only the attack button and its backgrounds are
				// shown. The arrow then points at the attack button if 20 troops are queued and
				// trained, and otherwise the barrack is selected for training.
				if(!IsLevel02Played) {
					UISetActive(uiWorldMap1A.Find("BottomLeft").gameObject, true);
					UISetActive(uiWorldMap1A.Find("BottomLeft/BtnAttack").gameObject, true);
					UISetActive(uiWorldMap1A.Find("BottomLeft/BackgroundTop").gameObject, true);
					UISetActive(uiWorldMap1A.Find("BottomLeft/BackgroundBottom").gameObject, true);
					UISetActive(uiWorldMap1A.Find("BottomLeft/BtnSetting").gameObject, false);
					UISetActive(uiWorldMap1A.Find("BottomLeft/BtnEditVillage").gameObject, false);
					UISetActive(uiWorldMap1A.Find("BottomLeft/BtnCup").gameObject, false);
					UISetActive(uiWorldMap1A.Find("BottomLeft/BtnMail").gameObject, false);

					if (CurrentActionParams.ContainsKey ("music")) {
						string music = (string)CurrentActionParams ["music"];
						if (!String.IsNullOrEmpty (music))
							StartCoroutine (_SwitchMusic (music, true, null));
					}

					if (TotalUnit < 20 || TrainedUnit < 20) {
						buttonFilter = UIObjectInfo.ButtonType.TRAIN_TROOPS;
						List<TileObject> barracksLocations5 = GetTileObjectByType (TileObject.Type.BARRACK);
						if (barracksLocations5 != null && barracksLocations5.Count > 0)
						{
							barracksLocations5[0].SetState (TileObject.State.SELECTING);
							tileFilter = barracksLocations5[0];
						}

						ShowHighlightArrow (null, false);
					} else {
						ShowHighlightArrow ("attack");
					}

					IsShowTutorialHand = true;
					return;
				}

				// After level 2 has been played, the whole bottom-left group is hidden and the
				// step finishes.
				UISetActive(uiWorldMap1A.Find("BottomLeft").gameObject, false);
				UISetActive(uiWorldMap1A.Find("BottomLeft/BtnAttack").gameObject, false);
				UISetActive(uiWorldMap1A.Find("BottomLeft/BackgroundTop").gameObject, false);
				UISetActive(uiWorldMap1A.Find("BottomLeft/BackgroundBottom").gameObject, false);
				UISetActive(uiWorldMap1A.Find("BottomLeft/BtnSetting").gameObject, false);
				UISetActive(uiWorldMap1A.Find("BottomLeft/BtnEditVillage").gameObject, false);
				UISetActive(uiWorldMap1A.Find("BottomLeft/BtnCup").gameObject, false);
				UISetActive(uiWorldMap1A.Find("BottomLeft/BtnMail").gameObject, false);

				buttonFilter = null;
				break;

			case "enter-username":
				// The popup's continue click is routed to OnSetUsername on this object, and the
				// step waits until then.
				UIPopup.Instance.SetContent(UIPopup.PopupType.FIRST_START_SCREEN, null, null);

				UIPopup1stStart popup1stStart = UIPopup.Instance.popup1stStart.GetComponent<UIPopup1stStart>();
				popup1stStart.SetInput(false);
				popup1stStart.onContinueClickedHandler = gameObject;
				popup1stStart.onContinueClickedFunction = "OnSetUsername";

				return;

			case "highlight-diwan":
				List<TileObject> diwanLocations7t = GetTileObjectByType(TileObject.Type.TOWN_HALL);
				// Every town hall gets a hint arrow, but only the first one is zoomed to.
				for (int i = 0, length = diwanLocations7t.Count; i < length; i++) {
					diwanLocations7t[i].ShowBuildingHintArrow(true);

					if (i == 0) {
						ZoomIn(diwanLocations7t[i].transform.position, 200f);
						buttonFilter = null;
					}
				}

				break;

			case "unhighlight-diwan":
				List<TileObject> diwanLocations8t = GetTileObjectByType(TileObject.Type.TOWN_HALL);
				for (int i = 0, length = diwanLocations8t.Count; i < length; i++)
					diwanLocations8t[i].ShowBuildingHintArrow(false);
				break;

			// The hint arrow set here stays on until an unhighlight-diwan step clears it.
			case "upgrade-diwan":
				buttonFilter = UIObjectInfo.ButtonType.UPGRADE_GOLD;
				List<TileObject> diwanLocations7 = GetTileObjectByType(TileObject.Type.TOWN_HALL);
				if (diwanLocations7 != null && diwanLocations7.Count > 0)
				{
					tileFilter = diwanLocations7[0];
					diwanLocations7[0].ShowBuildingHintArrow(true);
				}

				return;

			case "finish-upgrading-diwan":
				buttonFilter = UIObjectInfo.ButtonType.FINISH_NOW;
				List<TileObject> diwanLocations8 = GetTileObjectByType (TileObject.Type.TOWN_HALL);
				if (diwanLocations8 != null && diwanLocations8.Count > 0)
				{
					// The step completes once the first town hall is level 2 or higher and not
					// upgrading. At level 2 while still upgrading, it keeps waiting on FINISH_NOW.
					// With no town hall at all, it waits indefinitely.
					if (diwanLocations8[0].level >= 2 && !diwanLocations8[0].isUpgrading)
						break;

					diwanLocations8[0].SetState (TileObject.State.SELECTING);
					tileFilter = diwanLocations8[0];
				}

				return;

			case "highlight-achievements":
				// Hides the bottom-left controls and the bottom-right group so that only the
				// achievements target remains to tap.
				GameObject screen2 = GameObject.Find("GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI");
				Transform uiWorldMap2 = screen2.transform;
				UISetActive(uiWorldMap2.Find("BottomLeft").gameObject, false);
				UISetActive(uiWorldMap2.Find("BottomLeft/BtnAttack").gameObject, false);
				UISetActive(uiWorldMap2.Find("BottomLeft/BackgroundTop").gameObject, false);
				UISetActive(uiWorldMap2.Find("BottomLeft/BackgroundBottom").gameObject, false);
				UISetActive(uiWorldMap2.Find("BottomLeft/BtnSetting").gameObject, false);
				UISetActive(uiWorldMap2.Find("BottomLeft/BtnEditVillage").gameObject, false);
				UISetActive(uiWorldMap2.Find("BottomRight").gameObject, false);
				ShowHighlightArrow("highlight-achievements");

				return;

			case "show-colonial-fort":
				// Unlocks campaign map 11 and points at attack. The step waits for the player.
				ShowTrainTroopsHintArrow = false;
				ShowHighlightArrow("attack");
				CampaignManager.UnlockMap(11);
				buttonFilter = null;

				return;

			case "show-revenge":
				// Same as show-colonial-fort but unlocks map 20.
				ShowTrainTroopsHintArrow = false;
				ShowHighlightArrow("attack");
				CampaignManager.UnlockMap(20);
				buttonFilter = null;

				return;
			}

			FinishedAction();
		}
	}
	
	private void ConfimMessage () 
	{
		// Passes a one-element array holding null as the popup argument.
		UIPopup.Instance.SetContent(UIPopup.PopupType.COMIC_CONFIRM, null, new object[] { null });
	}
	
	/// <summary>
	/// Each call lowers numUnit. At zero it closes the tutorial fight; otherwise it aims the
	/// launcher at units[numUnit], the highest index still counted. For example, from 3 the next
	/// target is units[2].
	/// </summary>
	public void UnitDie()
	{
		numUnit--;
		if (numUnit <= 0)
		{
			javelineLauncher.EndShootTutorial();
			FinishedAction();
			
			// Undoes the flag set in StartFirstBattle so normal startup music plays again.
			GameMusicManager.skipStartupMusic = false;

			List<TileObject> diwanLocations7 = GetTileObjectByType(TileObject.Type.TOWN_HALL);
			if (diwanLocations7 != null && diwanLocations7.Count > 0)
			{
				ZoomIn(diwanLocations7[0].transform.position, 200f);
			}

			Director.Instance.currentScreen.FinishTutorialFight();
			
			var screen = Director.Instance.currentScreen as GameScreen;
			if (screen != null)
				screen.gameCamera.StopFollowObject();
		}
		else
		{
			StartCoroutine(javelineLauncher.SetTargetSoldier(units[numUnit], 0f));
		}
	}
	
	private void ShowRatePopup () 
	{
		lock (this) {
			if (Manager.gameData != null) {
				// Saves before finishing so progress up to this step is kept when the rate popup
				// appears.
				Manager.gameData.Save (true, false);
			}
			FinishedAction();

			AccountManager.Self.ShowRatePopup();
		}
	}
	
	private void StartFirstBattle () 
	{
		lock (this) {
			AudioManager.Instance.StopAllMusic();
			
			AudioManager.Instance.ReleaseThemes();
			AudioManager.Instance.PlayBattleMusic("start_battle");

			GameMusicManager.skipStartupMusic = true;
			
			// Requires at least one cannon: indexing an empty list throws, and a non-Cannon object
			// yields null.
			javelineLauncher = GetTileObjectByType (TileObject.Type.CANNON)[0] as Cannon;
			javelineLauncher.StartTutorial();
			
			// Spawns numUnit soldiers from prefab index 35 at level 1, each offset diagonally by 5
			// units. For example, i = 2 gives +10 on x and +10 on z. The units array must have
			// room for numUnit entries.
			for (int i = 0; i < numUnit; i++)
			{
				var unit = MyPoolManager.Spawn(SoldierReference.prefabNames[35], false, true);
				unit.gameObject.AddComponent<UIPanel>();
				DortefenCharacter character = unit.GetComponent<DortefenCharacter>();
				character.Init(35, 1);
				
				UnitTutorial ut = unit.gameObject.AddComponent<UnitTutorial>();
				unit.parent = Director.Instance.currentScreen.gameObject.transform;
				Vector3 tutPos = Director.Instance.CurrentScreen.GetUnitTutorialPos();
				ut.Init(new Vector3(tutPos.x + (i * 5f), tutPos.y, tutPos.z + (i * 5f)),
				        javelineLauncher, character, this, 1f);
				
				units[i] = ut;
			}

			Director.Instance.currentScreen.RunBackVillager();
			
			// Begins _WaitSoldier once all soldiers are placed and the villagers have been sent
			// back.
			StartCoroutine(_WaitSoldier());
		}
	}
	
	/// <summary>
	/// Returns true when the named campaign has at least one star. Any test name not listed passes.
	/// </summary>
	bool ActionTest (string test)
	{
		switch (test) {
		case "destroy-outpost":
			CampaignData cp1 = CampaignManager.Get(1);
			return (cp1 != null && cp1.gainedStar > 0);
		case "destroy-army-camp":
			CampaignData cp2 = CampaignManager.Get(2);
			return (cp2 != null && cp2.gainedStar > 0);
		}

		return true;
	}

	void Tween ()
	{
		lock (this) {
			GameObject target = null, textTarget = null;
			string text = null, textId = null;
			int delay = 0;
			
			bool actionTest = true;
			// Without an "action-test" parameter, the normal keys are always used.
			if (CurrentActionParams.ContainsKey("action-test"))
			{
				string test = (string)CurrentActionParams["action-test"];
				actionTest = ActionTest(test);
			}
			
			// "button-target" takes priority over both tween targets, whatever the test result.
			if (CurrentActionParams.ContainsKey ("button-target")) {
				string path = (string)CurrentActionParams ["button-target"];
				target = Find (path);
			}
			else if (actionTest) { // if test pass
				if (CurrentActionParams.ContainsKey ("tween-target")) {
					string path1 = (string)CurrentActionParams ["tween-target"];
					target = Find (path1);
				}
			} else { // if test fail
				if (CurrentActionParams.ContainsKey ("lose-tween-target")) {
					string name = (string)CurrentActionParams ["lose-tween-target"];
					target = Find (name);
				}
			}

			if (actionTest) {

				if (CurrentActionParams.ContainsKey ("text-target")) {
					string name = (string)CurrentActionParams ["text-target"];
					textTarget = Find (name);
				}
				if (CurrentActionParams.ContainsKey ("text")) {
					text = (string)CurrentActionParams ["text"];
				}
				// Tween2 is a one-shot switch to the alternate text id. It is cleared even when
				// "text-id2" is missing, in which case textId stays null and the plain text is
				// used.
				if (Tween2)
				{
					if (CurrentActionParams.ContainsKey ("text-id2")) {
						textId = (string)CurrentActionParams ["text-id2"];
					}
					Tween2 = false;
				}
				else if (CurrentActionParams.ContainsKey ("text-id")) {
					textId = (string)CurrentActionParams ["text-id"];
				}
				if (CurrentActionParams.ContainsKey ("delay")) {
					// The value must be boxed as a long, or the unboxing cast throws. Values
					// outside 0 to 60 become 0, so a delay of 90 disables the automatic finish.
					delay = (int)(long)CurrentActionParams ["delay"];
					if (delay < 0 || delay > 60)
						delay = 0;
				}

			} else { // if test fail

				if (CurrentActionParams.ContainsKey ("lose-text-target")) {
					string name = (string)CurrentActionParams ["lose-text-target"];
					textTarget = Find (name);
				}
				if (CurrentActionParams.ContainsKey ("lose-text")) {
					text = (string)CurrentActionParams ["lose-text"];
				}
				if (Tween2)
				{
					if (CurrentActionParams.ContainsKey ("lose-text-id2")) {
						textId = (string)CurrentActionParams ["lose-text-id2"];
					}
					Tween2 = false;
				}
				else if (CurrentActionParams.ContainsKey ("lose-text-id")) {
					textId = (string)CurrentActionParams ["lose-text-id"];
				}
				if (CurrentActionParams.ContainsKey ("lose-delay")) {
					delay = (int)(long)CurrentActionParams ["lose-delay"];
					if (delay < 0 || delay > 60)
						delay = 0;
				}
			}

			if (target != null) {
				BoxCollider collider = target.GetComponent<BoxCollider> ();
				if (collider != null)
					collider.enabled = CurrentActionName == "Tween";
				
				UIButtonMessage button = target.GetComponent<UIButtonMessage> ();
				if (button != null) {
					button.target = gameObject;
					// Clicking the target sends SkipAction to this object.
					button.functionName = "SkipAction";
					
					if (CurrentActionParams.ContainsKey ("button-id")) {
						collider = button.GetComponent<BoxCollider>();
						// On phones the button collider is resized to 50 by 15.
						if (collider != null && !Global.isTablet)
                            collider.size = new Vector3(50, 15);
						
						UILabel label = target.transform.Find("Label").GetComponent<UILabel>();
						if (label != null) {
							label.text = Localization.instance.Get ((string)CurrentActionParams ["button-id"]);
							if (Localization.instance.currentLanguage == "Arab") {
								label.fontSize = 40;
							}
							else {
								label.fontSize = 50;
							}
						}
					}
				}
			}

			if (textTarget != null) {
				// A localized text id wins over raw "text" and gets ~key~ placeholders replaced.
				if (!String.IsNullOrEmpty (textId)) {
					text = Localization.instance.Get (textId);
					text = ProcessEnvironmentParams(text);
				}
				
				if (!String.IsNullOrEmpty (text)) {
					if(Global.isTablet) {
						// Label scale depends on the device type and on whether reversed text is
						// in use.
						textTarget.transform.localScale = IsReversedText ? new Vector3(0.07f, 0.07f, 1f) : new Vector3(0.06f, 0.06f, 1f);
					} else {
						textTarget.transform.localScale = IsReversedText ? new Vector3(0.075f, 0.075f, 1f) : new Vector3(0.065f, 0.065f, 1f);
					}
					UILabel textLabel = textTarget.GetComponent<UILabel> ();
					if (textLabel != null) {
						// Substitution runs again here, so raw text also has its placeholders
						// replaced.
						textLabel.text = ProcessEnvironmentParams(text);
						if (Localization.instance.currentLanguage == "Arab") {
							textLabel.fontSize = 40;
						}
						else {
							textLabel.fontSize = 50;
						}
					}
					
					UIPanel panel = gameObject.GetComponent<UIPanel>();
					if (panel != null) {
						panel.Refresh();
					}
				}
			}
			
			// With a delay of 0 no timer is set, and the step waits for something else, such as
			// SkipAction, to end it.
			if (delay > 0)
				Invoke ("FinishedTween", (float)delay);
		}
	}
	
	void EnableObject (bool state)
	{
		lock (this) {
			// Only acts when "clear-screen" names an object that Find can resolve.
			if (CurrentActionParams.ContainsKey ("clear-screen")) {
				string name = (string)CurrentActionParams ["clear-screen"];
				GameObject obj = Find (name);
				if (obj != null)
					obj.SetActive (state);
			}
		}
	}
	
	void FinishedTween ()
	{
		lock (this) {
			// Resets the tweener on "tween-target" only, not on "lose-tween-target", before ending
			// the step.
			if (CurrentActionParams.ContainsKey ("tween-target")) {
				string name = (string)CurrentActionParams ["tween-target"];
				GameObject target = Find (name);
				if (target != null) {
					UITweener tweener = target.GetComponent<UITweener>();
					if (tweener != null)
						tweener.Reset();
				}
			}
			
			FinishedAction ();
		}
	}

	void PlayMusic ()
	{
		lock (this) {
			// A missing or empty "music" value skips the switch, but the step still finishes.
			if (CurrentActionParams.ContainsKey ("music")) {
				string music = (string)CurrentActionParams ["music"];
				if (!String.IsNullOrEmpty (music))
					StartCoroutine (_SwitchMusic (music, false, null));
			}
			
			FinishedAction ();
		}
	}

	GameObject Find (string name)
	{
		// The path is first resolved under this object, then under ChapterGameObject. It returns
		// null if neither contains it.
		Transform child = transform.Find (name);
		if (child != null) {
			return child.gameObject;
		}

		if (ChapterGameObject != null)
		{
			child = ChapterGameObject.transform.Find(name);
			return child != null ? child.gameObject : null;
		}
		
		return null;
	}

	public static List<TileObject> GetTileObjectByType (TileObject.Type type)
	{
		// Always returns a new list, which is empty when there are no tiles. For example, two
		// cannons among ten tiles give a list of two.
		List<TileObject> tileObjects = ObjectManager.Instance.GetTileObjects;
		if (tileObjects != null && tileObjects.Count > 0)
			return tileObjects.Where (tile => tile.type == type).ToList();
		else
			return new List<TileObject>();
	}
	
	private string ProcessEnvironmentParams(string str)
	{
		// Each key in Environments replaces its "~key~" placeholder. For example, with key gold
		// mapped to 500, "Get ~gold~" becomes "Get 500".
		foreach (string key in Environments.Keys)
		{
			str = str.Replace(string.Format("~{0}~", key), Environments[key]);
		}

		return str;
	}
	
	public static string ReadKeyString (string key)
	{
		var value = MyAndroidPlugins.SharedPreferencesGetString(key);
		// A missing preference reads as an empty string, never null.
		return value == null ? string.Empty : value;
	}
	
	public static void WriteKeyString (string key, string value)
	{
		MyAndroidPlugins.SharedPreferencesSet(key, value);
	}
	
	public static bool ExistKeyString (string key)
	{
		// An empty stored value counts as absent, which matches RemoveKeyString writing an empty
		// string.
		return !string.IsNullOrEmpty(MyAndroidPlugins.SharedPreferencesGetString(key));
	}
	
	public static void RemoveKeyString (string key)
	{
		MyAndroidPlugins.SharedPreferencesSet(key, string.Empty);
	}
	
	public static void TweenAlpha (GameObject go, float from, float to, float time = 1, Action complete = null)
	{
		// Reading Renderer.material gives this object its own material instance. The color is
		// forced to white with the starting alpha before tweening to the target alpha.
		Material material = go.GetComponent<Renderer>().material;
		material.SetColor ("_Color", new Color (1, 1, 1, from));

		if (complete != null) {
			Hashtable hash = new Hashtable ();
			// The completion callback is passed to LeanTween through the "onComplete" hashtable
			// entry.
			hash.Add ("onComplete", complete);
			LeanTween.alpha (go, to, time, hash);
		} else
			LeanTween.alpha (go, to, time);
	}
	
	private void DisableMoveTile ()
	{
		lock (this) {
			// Retries after NextActionInvoked seconds until ObjectManager exists, then locks tile
			// movement.
			if (ObjectManager.Instance == null)
				Invoke ("DisableMoveTile", NextActionInvoked);
			else
				EnableMoveTile (false);
		}
	}
	
	private void SaveLevelState (bool state, Transform uiCampaign, int current)
	{
		string path = "Right/MapPosition/SingleMap/MapNodes/Level_{0}/CampaignNode/Unlocked/Selected/Button";
		// When state is true, every level button from 1 to 50 except current is disabled and
		// grayed out. When false, all 50 are re-enabled.
		if (state) {
			for (int i = 1; i <= 50; i++) {
				if (i == current) continue;
				Transform obj = uiCampaign.Find (string.Format(path, i));
				if (obj != null) {
					UIButton button = obj.GetComponent<UIButton> ();
					if (button != null) {
						button.isEnabled = false;
						button.disabledColor = Color.gray;
					}
					UIButtonMessage message = obj.GetComponent<UIButtonMessage> ();
					if (message != null)
						message.enabled = false;
				}
			}
		} else {
			for (int i = 1; i <= 50; i++) {
				Transform obj = uiCampaign.Find (string.Format(path, i));
				if (obj != null) {
					UIButton button = obj.GetComponent<UIButton> ();
					if (button != null) {
						button.isEnabled = true;
						button.disabledColor = Color.gray;
					}
					UIButtonMessage message = obj.GetComponent<UIButtonMessage> ();
					if (message != null)
						message.enabled = true;
				}
			}
		}
	}

	private void EnableMoveTile (bool state)
	{
		lock (this) {
			List<TileObject.Type> enableList = new List<TileObject.Type>();
			enableList.Add(TileObject.Type.TOWN_HALL);
			enableList.Add(TileObject.Type.BARRACK);
			enableList.Add(TileObject.Type.ARMY_CAMP);
			enableList.Add(TileObject.Type.GOLD_MINE);
			enableList.Add(TileObject.Type.GOLD_STORAGE);
			enableList.Add(TileObject.Type.ELIXIR_COLLECTOR);
			enableList.Add(TileObject.Type.ELIXIR_STORAGE);
			enableList.Add(TileObject.Type.BUILDERS_HUT);
			enableList.Add(TileObject.Type.CANNON);

			List<TileObject> tileObjects = ObjectManager.Instance.GetTileObjects;
			// A tile can move only when state is true and it is not an obstacle, a grave, or a
			// clan castle at level 0 or below. For example, a level-0 clan castle stays fixed even
			// with state true.
			if (tileObjects != null && tileObjects.Count > 0)
				for (int i = 0, length = tileObjects.Count; i < length; i++)
					tileObjects[i].canMove = !(tileObjects[i].IsObstacle()
					                           || tileObjects[i].IsGrave()
					                           || (tileObjects[i].type == TileObject.Type.CLAN_CASTLE
					                               && tileObjects[i].level <= 0)) && state;
		}
	}
}
