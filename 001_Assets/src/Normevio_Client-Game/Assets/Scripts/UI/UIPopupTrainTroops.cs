/*
 * Runs the barrack troop-training popup. It lists the units the selected barrack can train and
 * lets the player queue them by tapping or holding, paying in the barrack's resource. Queued units
 * can be cancelled for a refund, the whole queue can be finished at once with gems, and unit and
 * hero skill details can be browsed. Init caches child transforms and wires NGUI button messages
 * by method name; Open or OpenNewBarrack then rebuild the unit grid through SetUnits and the queue
 * strip through ClearTrainingList followed by UpdateUnitInfo(true). While open, the popup lends
 * its time labels and progress slider to the barrack, and BeforeClosePopup takes them back. Many
 * methods share scratch fields such as unitType, unitLevelRef, btn, child and unit, so each call
 * overwrites what the previous one left there.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIPopupTrainTroops: Popup
{

	public static int MinTraningTroops = 10;

	/// <summary>
	/// Number of queue entries shown at once in the training strip. Entries beyond this are created
	/// inactive and their names are queued in hidingUnitNames, so RemoveTrainingUnit can reveal one
	/// when a visible entry disappears.
	/// </summary>
	private int maxTrainingUnit = 4;
	#region References
	
	private UIPanel uiPanel;

	private Transform createUnitPanel;
	private Transform unitInfoPanel;
	private Transform child;
	private StringProcessor titleLabel;
	private Transform tutorialHint;
	private Transform tutorialHintLabel;

	// Tutorial NO.1
	private UILabel tutorialTrainedNum;
	
	private UILabel totalTime;			// The total time for Finish training.
	private UILabel finishTrainingGem;	// To determine how many Gem require for Finish training
	private UILabel capacityAfterTrainingLabel;
	private UITable barrackUnitsTable;	// Housing the spawn barbarian etc.
	private UILabel trainingPrice;
	private StringProcessor barracksRequireLabel;
	private UILabel trainingTimeLabel;
	private UISlider trainingProgress;
	private UILabel stopLabel;
	private Transform progressPanel;

	private GameObject finishTrainingBtn;

	/// <summary>
	/// Grid searched by UpdateUnitInfo and RemoveTrainingUnit. SetUnits points it at
	/// barrackUnitsTable after rebuilding the cells.
	/// </summary>
	private UITable selectedTabel;
	/// <summary>
	/// Level references for the grid cells, in the same order as the barrack's unit array. Index i
	/// matches the sort prefix in the cell name, which is how UpdateUnitInfo finds each cell again.
	/// </summary>
	private List<SoldierLevelReference> listUnits = new List<SoldierLevelReference>();
	private Transform unitTransform;
	private SoldierLevelReference unitLevelRef;
	private Transform matchRequire;
	private Transform notMatchRequire;
	private Transform spawnUnit;
	private UITable trainingList;
	private GameObject unit;
	
	/// <summary>
	/// Barrack whose queue is shown. SetUnits sets it from selectedTile, and almost every other
	/// method reads its queue, capacity and timers, so SetUnits must run before them.
	/// </summary>
	private BaseBarrack barrackRef;
	
	/// <summary>
	/// Scratch values filled by the purchase and cancel paths for the unit being handled; they
	/// carry no meaning between calls.
	/// </summary>
	private HUDUser.UseResource costType;
	private int pricePurchase;
	private int unitType;
	
	private UIButtonMessage btn;
	private UIButtonMessage btnPrevBarrack;
	
	private UIButtonMessage btnNextBarrack;
	
	private Transform top;
	private int numResourceToBuy;
	private int mFinishTrainingPrice;
	/// <summary>
	/// The gem price is kept XOR-masked with BuildingReference.random and unmasked on read, because
	/// XORing twice with the same key gives the original back. For example, with a key of 5,
	/// storing 12 keeps 9 in the field, and reading gives 9 ^ 5 = 12.
	/// </summary>
	private int finishTrainingPrice
	{
		get { return mFinishTrainingPrice ^ BuildingReference.random; }
		set { mFinishTrainingPrice = value ^ BuildingReference.random; }
	}
	
	/// <summary>
	/// holdTime of the last repeated action during a held press. It is shared by the purchase and
	/// cancel hold handlers, and a hold time of 0 resets it.
	/// </summary>
	private float startTime = 0;
	/// <summary>
	/// Seconds a button must be held before repeats start. With onHoldInterval at 0.1, a held
	/// button first repeats just after 0.6 seconds and then about every 0.1 seconds.
	/// </summary>
	private float startHoldTime = 0.6f;
	
	private float onHoldInterval = 0.1f;
	
	/// <summary>
	/// Pooled replacement for the training strip, spawned by ClearTrainingList. The two fields
	/// below carry the old strip's local position and rotation over to the new one.
	/// </summary>
	private Transform trainingListPrefab;
	private Vector3 tempTrainingListPos;
	private Quaternion tempTrainingListRotation;
	
	private Transform topRight;
	private Transform bottom;
	private Transform fullBottom;
	
	private int tempTotalCrtTrainingUnit;
	private TrainingUnitData tempTrainingUnitData;
	private int tempQuantity;

	private TrainingUnitItemScript trainingUnitItemScript;
	/// <summary>
	/// Remembers that the finish button was already greyed, so UpdateFinishNowPrice does not grey
	/// it again on every refresh. It is only set while the button is active in the hierarchy, so a
	/// grey applied while hidden is retried later.
	/// </summary>
	private bool finishTrainingBtnGrayScaled = false;

	/// <summary>
	/// True while the unit info panel replaces the grid. It stops UpdateUnitInfo from rewriting the
	/// title and makes the back button call Back instead of closing.
	/// </summary>
	private bool isShowingInfo = false;

	/// <summary>
	/// Chooses the price icon in AddUnitPrefab and the refund resource in CancelPurchaseUnit. Open
	/// and OpenNewBarrack set it from selectedTile.
	/// </summary>
	private bool isDarkBarrack;
	
	private UITable barPanel;
	private UIButtonMessage btnSkillInfo;
	private UIButtonMessage btnBack;
	private Transform unitDetail;
	
	private Transform favoriteTarget;
	private Transform damageType;
	private Transform targets;
	private Transform housingSpace;
	private Transform trainingTime;
	private Transform movementSpeed;
	private Transform summonUnit;
	private Transform abilityDuration;
	
	private Transform informLabel;
	private StringProcessor informLevelLabel;
	
	private UILabel abilityLabel;
	private Transform abilityProgressBar;
	
	private UISprite underlineSprite;
	
	/// <summary>
	/// True while a skill sub-view is open. The back button uses it to leave the sub-view first,
	/// and SetBarInfoPanel passes it on to pick which bars to show.
	/// </summary>
	private bool isSkillInfoPopup = false;
	
	
	/// <summary>
	/// Resting local position of createUnitPanel, captured in Init. Barrack switching slides the
	/// panel 500 units away from here and snaps it back afterwards.
	/// </summary>
	private Vector3 firstBarrackListPos = Vector3.zero;

	/// <summary>
	/// First-in, first-out list of queue entry names created inactive because the strip was full.
	/// It is cleared whenever the strip is rebuilt or emptied.
	/// </summary>
	private List<string> hidingUnitNames = new List<string>();

	#endregion
	
	#region Instance
	/// <summary>
	/// Static; it must hold the barrack tile before Open runs, because Open reads its type and
	/// SetUnits casts it to BaseBarrack.
	/// </summary>
	public static TileObject selectedTile;
	#endregion

	/// <summary>
	/// Must run once before Open. It caches transforms that the later methods use without null
	/// checks and points button messages at this object by method name, so renaming CloseAll,
	/// GoToPrevBarrack, GoToNextBarrack or FinishTraining breaks the buttons.
	/// </summary>
	public void Init()
	{
		thisTransform = transform;
		thisTransform.localPosition = new Vector3(0, -30, -6);
		uiPanel = thisTransform.GetComponent<UIPanel>();
		Utils.SetActive(this.gameObject, true);

		createUnitPanel = thisTransform.Find("CreateUnitPanel");

		tutorialHint = createUnitPanel.Find("TutorialHint");
		tutorialTrainedNum = tutorialHint.Find("TutorialTrainedNum").GetComponent<UILabel>();
		// The hint label is only looked up and resized during the tutorial. Its scale and offset
		// depend on whether the language code is 1.
		if (ChapterManager.IsTutorialRunning)
		{
			tutorialHintLabel = tutorialHint.Find ("TutorialHintLabel");
			tutorialHintLabel.gameObject.GetComponent<UILabel>().autoFontSize = false;
			if (Localization.GetLanguageCode() == 1)
			{
				tutorialHintLabel.localScale = new Vector3(0.38f, 0.38f, 1f);
				tutorialHintLabel.localPosition = new Vector3(0f, 0f, 0f);
			} else {
				tutorialHintLabel.localScale = new Vector3(0.26f, 0.26f, 1f);
				tutorialHintLabel.localPosition = new Vector3(0f, -8f, 0f);
			}
		}

		titleLabel = thisTransform.Find("TitleBackground/Title").gameObject.GetComponent<StringProcessor>();
		titleLabel.gameObject.GetComponent<UILabel>().autoFontSize = false;

		btn = base.transform.Find("Background/BtnClose").GetComponent<UIButtonMessage>();
		btn.target = base.gameObject;
		btn.functionName = "CloseAll";
		
		btnPrevBarrack = (base.transform.Find("BtnPrev")).GetComponent<UIButtonMessage>();
		btnPrevBarrack.target = base.gameObject;
		btnPrevBarrack.functionName = "GoToPrevBarrack";

		btnNextBarrack = (base.transform.Find("BtnNext")).GetComponent<UIButtonMessage>();
		btnNextBarrack.target = base.gameObject;
		btnNextBarrack.functionName = "GoToNextBarrack";
		
		barrackUnitsTable = createUnitPanel.Find("BarrackUnitList").GetComponent<UITable>();
		
		top = createUnitPanel.Find ("Top");
		topRight = top.Find("TopRight");
		totalTime = top.Find ("TopRight/TotalTimeCountLabel").GetComponent<UILabel>();
		finishTrainingGem = top.Find("TopRight/BtnFinishtraining/Label").GetComponent<UILabel>();
		capacityAfterTrainingLabel = top.Find ("01_TroopCapacityLabel").GetComponent<UILabel>();
		
		trainingList = top.Find ("TrainingList").GetComponent<UITable>();
		
		//Training Time
		trainingTimeLabel = top.Find("TrainingTimeLabel").GetComponent<UILabel>();
		
		//Progress
		trainingProgress = top.Find("ProgressBar").GetComponent<UISlider>();
		//Stop
		stopLabel = top.Find("LblStop").GetComponent<UILabel>();
		progressPanel = top.Find("ProgressBar");
		
		Utils.SetActive(stopLabel.gameObject, false);
		
		// Both viewports render through the game screen camera, so the clipped unit grid and the
		// container line up with the popup.
		thisTransform.Find("CreateUnitPanel/Camera").GetComponent<UIViewport>().sourceCamera = UIManager.Instance.gameScreenCamera;
		thisTransform.Find("ContainerCamera").GetComponent<UIViewport>().sourceCamera = UIManager.Instance.gameScreenCamera;
		
		finishTrainingBtn = top.Find("TopRight/BtnFinishtraining").gameObject;
		// btn is reused here for the finish button after wiring the close and arrow buttons.
		btn = finishTrainingBtn.GetComponent<UIButtonMessage>();
		btn.target = base.gameObject;
		btn.functionName = "FinishTraining";
		
		// Change with the Fill BarBottom GameObject if the size of trainingList over 4
		bottom = createUnitPanel.Find("Bottom");
		fullBottom = createUnitPanel.Find("FullBottom");
		
		// Captured after the lookups so later slide tweens have a fixed origin, even if a tween
		// was interrupted mid-slide.
		firstBarrackListPos = createUnitPanel.transform.localPosition;
	}
	
	/// <summary>
	/// Destroys the popup and clears the UIPopup reference, so the next request builds a fresh
	/// instance and Init runs again.
	/// </summary>
	public override void HandleClosePopupCallback()
	{
		base.HandleClosePopupCallback();
		Destroy(this.gameObject);
		UIPopup.Instance.popupTrainTroops = null;
	}
	
	#region Go to barrack
	private void GoToNextBarrack()
	{
		GoToBarrack();
	}
	
	private void GoToPrevBarrack()
	{
		GoToBarrack(-1);
	}
	
	/// <summary>
	/// increaseNum is +1 for next and -1 for previous. The neighbour is looked up relative to the
	/// current barrackRef and stored in UIObjectInfo.currentObj, which OpenNewBarrack reads when
	/// the slide finishes. The grey flag is reset so the new barrack's finish button is judged
	/// afresh.
	/// </summary>
	void GoToBarrack(int increaseNum = 1)
	{
		UIObjectInfo.Instance.currentObj = (Director.Instance.currentScreen as GameScreen).unitTrainingManager.GetNextBarrack(barrackRef, increaseNum);
		finishTrainingBtnGrayScaled = false;
		DoGoToNewBarrack(increaseNum);
	}
	
	/// <summary>
	/// Slides the grid 500 units left for next or right for previous while fading it to 0 over 0.25
	/// seconds. For example, with a rest x of 0, next tweens to x = -500. The finished tween
	/// triggers UpdateNewBarrack.
	/// </summary>
	void DoGoToNewBarrack(int increaseNum = 1)
	{
		// Snapping back to rest first makes repeated presses always start from the same point.
		createUnitPanel.transform.localPosition = firstBarrackListPos;
		TweenPosition tween;
		if (increaseNum > 0)
			tween = TweenPosition.Begin(createUnitPanel.gameObject, 0.25f, new Vector3(firstBarrackListPos.x - 500f, firstBarrackListPos.y, firstBarrackListPos.z));
		else
			tween = TweenPosition.Begin(createUnitPanel.gameObject, 0.25f, new Vector3(firstBarrackListPos.x + 500f, firstBarrackListPos.y, firstBarrackListPos.z));
		// Set replaces any earlier onFinished handler, so only one UpdateNewBarrack runs per
		// slide.
		EventDelegate.Set(tween.onFinished, UpdateNewBarrack);
		
		TweenAlpha alpha = TweenAlpha.Begin(createUnitPanel.gameObject, 0.25f, 0f);
	}

	void DoUpdatePanelAlpha(float updateVal)
	{
		createUnitPanel.GetComponent<UIPanel>().alpha = updateVal;
	}

	/// <summary>
	/// Detaches the labels from the old barrack before OpenNewBarrack hands them to the new one. It
	/// then returns the panel to rest and fades it back in over 0.25 seconds.
	/// </summary>
	public void UpdateNewBarrack()
	{
		BeforeClosePopup();
		createUnitPanel.transform.localPosition = firstBarrackListPos;
		TweenAlpha.Begin(createUnitPanel.gameObject, 0.25f, 1);
		OpenNewBarrack();
	}
	#endregion
	
	void DoNothing()
	{
	}
	
	/// <summary>
	/// Paused layout: shows the stop label, hides the timers and the finish button block, and swaps
	/// to the full bottom bar when units are queued. ResumeTopRight uses the visible stop label to
	/// detect this state.
	/// </summary>
	public void HideTopRight()
	{
		GrayScaleNGUI.SetNormal(finishTrainingBtn, true);
		finishTrainingBtnGrayScaled = false;
		Utils.SetActive(stopLabel.gameObject, true);
		Utils.SetActive(trainingTimeLabel.gameObject, false);
		Utils.SetActive(progressPanel.gameObject, false);
		Utils.SetActive(topRight.gameObject, false);

		if (barrackRef.trainingUnitList.Count > 0)
		{
			Utils.SetActive(fullBottom.gameObject, true);
			Utils.SetActive(bottom.gameObject, false);
		}
	}

	/// <summary>
	/// Acts only after HideTopRight, which is the only place in this class that shows the stop
	/// label.
	/// </summary>
	public void ResumeTopRight()
	{
		if (stopLabel.gameObject.activeSelf)
		{
			ShowTopRight();
		}
	}

	/// <summary>
	/// Does nothing if the block is already visible, so the frequent calls from
	/// UpdateFinishNowPrice do not toggle anything.
	/// </summary>
	public void ShowTopRight()
	{
		if (!topRight.gameObject.activeSelf)
		{
			Utils.SetActive(trainingTimeLabel.gameObject, true);
			Utils.SetActive(stopLabel.gameObject, false);
			Utils.SetActive(progressPanel.gameObject, true);
			Utils.SetActive(topRight.gameObject, true);
		}
	}

	/// <summary>
	/// Rebuilds the popup for the barrack chosen by GoToBarrack without reopening it.
	/// SetUnits(true) keeps the root active, and unlike Open the tutorial hint and the tutorial
	/// check on the arrows are not applied here.
	/// </summary>
	public void OpenNewBarrack()
	{
		selectedTile = UIObjectInfo.Instance.currentObj;
		isDarkBarrack = selectedTile.type == TileObject.Type.DARK_BARRACK;
		hidingUnitNames.Clear();
		Utils.SetActive(bottom.gameObject, true);
		Utils.SetActive(fullBottom.gameObject, false);
		SetUnits(true);
		trainingList.Reset();
		// Runs after SetUnits because SetUnits is what hands this popup's labels to barrackRef.
		barrackRef.UpdatePopupTrainingTime();

		if (barrackRef.isPause)
			HideTopRight();
		else
			ShowTopRight();
		
		if ((Director.Instance.currentScreen as GameScreen).unitTrainingManager.ShowPrevAndNextButtonInBarrack())
		{
			Utils.SetActive(btnPrevBarrack.gameObject, true);
			Utils.SetActive(btnNextBarrack.gameObject, true);
		}
		else
		{
			Utils.SetActive(btnPrevBarrack.gameObject, false);
			Utils.SetActive(btnNextBarrack.gameObject, false);
		}

		UpdateCapacityAfterTraining();
	    UpdateFinishNowPrice();
	}
		
	public override void Open()
	{
		// check tutorial troop training
		if (ChapterManager.IsTutorialRunning && (ChapterManager.TotalUnit < 20))
		{
			tutorialHint.gameObject.active = true;
		} else {
			tutorialHint.gameObject.active = false;
		}

		isDarkBarrack = selectedTile.type == TileObject.Type.DARK_BARRACK;
		hidingUnitNames.Clear();
		Utils.SetActive(createUnitPanel.gameObject, true);

		// The info panel is created lazily by DoShowInfo. Hiding it makes a reopened popup start
		// on the unit grid.
		if (unitInfoPanel != null)
			Utils.SetActive(unitInfoPanel.gameObject, false);
		
		Utils.SetActive(bottom.gameObject, true);
		Utils.SetActive(fullBottom.gameObject, false);

		// With the default argument, SetUnits builds the cells while the root is active, so
		// greyscale can apply, and leaves it inactive; base.Open runs only after that content is
		// built.
		SetUnits();
		trainingList.Reset();
		barrackRef.UpdatePopupTrainingTime();

		base.Open();
		
		if (barrackRef.isPause)
			HideTopRight();
		else
			ShowTopRight();
		
		// The barrack arrows also stay hidden while the tutorial runs.
		if ((Director.Instance.currentScreen as GameScreen).unitTrainingManager.ShowPrevAndNextButtonInBarrack() && (!ChapterManager.IsTutorialRunning))
		{
			Utils.SetActive(btnPrevBarrack.gameObject, true);
			Utils.SetActive(btnNextBarrack.gameObject, true);
		}
		else
		{
			Utils.SetActive(btnPrevBarrack.gameObject, false);
			Utils.SetActive(btnNextBarrack.gameObject, false);
		}

		if (ChapterManager.IsRunning) {
			// DontRequireReceiver lets the message pass silently when no tutorial handler listens.
			ChapterManager.Instance.SendMessage("OnOpenUIPopupTrainTroops", transform, SendMessageOptions.DontRequireReceiver);
		}

		UpdateCapacityAfterTraining();
	    UpdateFinishNowPrice();
	}

	
	/// <summary>
	/// Throws away the whole strip, including hidden entries, so hidingUnitNames is cleared with
	/// it. The table object itself is replaced by a pooled copy at the same local position and
	/// rotation. Callers rebuild the entries afterwards through UpdateUnitInfo(true).
	/// DestroyImmediate removes the children in the same frame, before new entries are added.
	/// </summary>
	void ClearTrainingList()
	{
		hidingUnitNames.Clear();
		for(int i = 0; i < trainingList.children.Count; i++)
		{
			if (trainingList.children[i] != null)
				DestroyImmediate(trainingList.children[i].gameObject);
		}
		
		tempTrainingListPos = trainingList.gameObject.transform.localPosition;
		tempTrainingListRotation = trainingList.gameObject.transform.localRotation;
		
		DestroyImmediate(trainingList.gameObject);
		trainingListPrefab = MyPoolManager.Spawn("TrainingList");
		trainingList = NGUITools.AddChildNoInstantiate(top.gameObject, trainingListPrefab.gameObject).GetComponent<UITable>();
		// Keeps the replacement under the same name as the table it replaces.
		trainingList.name = "TrainingList";
		trainingList.gameObject.transform.localPosition = tempTrainingListPos;
		trainingList.gameObject.transform.localRotation = tempTrainingListRotation;
	}
	
	/// <summary>
	/// Adds one grid cell. Its name is the sort prefix for index i, then "_", then the unit type.
	/// PurchaseUnit, ShowInfo and GetUnitGameObject read the type back out of this name, and
	/// UpdateUnitInfo finds the cell by rebuilding it, so the format must stay in step.
	/// </summary>
	void AddUnitPrefab(int i, SoldierLevelReference tempUnitLevelRef, bool isComingSoon = false)
	{
		// Placeholder cell: shows the coming-soon text, has no icon or info button, disables its
		// button scaling and message, and gets Init(-1) in place of a unit type.
		if (isComingSoon)
		{
			child = MyPoolManager.Spawn("TrainingUnitItem");
			NGUITools.AddChildNoInstantiate(barrackUnitsTable.gameObject, child.gameObject);
			trainingUnitItemScript = child.GetComponent<TrainingUnitItemScript>();

			child.name = "COMMING_SOON";
			
			Utils.SetActive(trainingUnitItemScript.matchRequire.gameObject, false);
			Utils.SetActive(trainingUnitItemScript.notMatchRequire.gameObject, true);
			trainingUnitItemScript.barrackLevelRequire.ProcessString("PopupTraining_CreateUnit_ComingSoon");

			Utils.SetActive(trainingUnitItemScript.unitIcon.gameObject, false);

			Utils.SetActive(trainingUnitItemScript.bntInfo.gameObject, false);

			trainingUnitItemScript.btnScale.enabled = false;
			trainingUnitItemScript.itemBtnMessage.enabled = false;

			// Greyscale is applied only to active objects. When the cell is inactive the flag
			// stays false, so a later pass can apply it.
			if (!trainingUnitItemScript.isGrayScaled && child.gameObject.activeInHierarchy)
			{
				GrayScale.SetGrayScale (child.gameObject, true);
				trainingUnitItemScript.isGrayScaled = true;
			}

			trainingUnitItemScript.Init(-1);
		} else {
			child = MyPoolManager.Spawn("TrainingUnitItem");
			NGUITools.AddChildNoInstantiate(barrackUnitsTable.gameObject, child.gameObject);
			trainingUnitItemScript = child.GetComponent<TrainingUnitItemScript>();
			trainingUnitItemScript.Init(tempUnitLevelRef.type);

			child.name = Utils.GetSortCharacters(i) + "_" + tempUnitLevelRef.type.ToString();
			child.Find("UnitIcon").GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[tempUnitLevelRef.type];
			
			// A tap buys one unit through PurchaseSingleUnit; a hold repeats through
			// PurchaseUnitOnHold.
			btn = child.GetComponent<UIButtonMessage>();
			btn.target = base.gameObject;
			btn.functionName = "PurchaseSingleUnit";
			btn.onHoldFunctionName = "PurchaseUnitOnHold";
			
			// The price icon and its size follow the barrack kind, matching the resource that
			// PurchaseUnit charges.
			if (isDarkBarrack)
			{
				trainingUnitItemScript.priceIcon.spriteName = "Main_Icon_EnergyDrink";
				trainingUnitItemScript.priceIcon.width = 23;
				trainingUnitItemScript.priceIcon.height = 31;
			} else {
				trainingUnitItemScript.priceIcon.spriteName = "Main_Icon_Coffee";
				trainingUnitItemScript.priceIcon.width = 32;
				trainingUnitItemScript.priceIcon.height = 28;
			}

			btn = child.Find("BtnInfo").gameObject.GetComponent<UIButtonMessage>();
			btn.target = base.gameObject;
			btn.functionName = "ShowInfo";

			// Show one star per reached unit level, up to the unit's max level
			matchRequire = child.Find("MatchRequire");
			Transform starIcons = matchRequire.Find("StarIcons");
			int unitLevel = UnitTrainingManager.GetUnitLevel(tempUnitLevelRef.type);
			Utils.SetActive(starIcons.gameObject, true);
			// Star children are looked up by the names "1" up to childCount - 1. Stars above the
			// unit's max level are hidden, and the rest are lit up to the current level. For
			// example, with max level 5 and level 3, stars 1 to 3 are on and 4 and 5 are off.
			for (int k = 1; k < starIcons.childCount; k++)
			{
				Transform star = starIcons.Find(k.ToString());
				bool withinMaxLevel = k <= tempUnitLevelRef.soldierRef.maxLevel;
				Utils.SetActive(star.gameObject, withinMaxLevel);
				if (withinMaxLevel)
				{
					Utils.SetActive(star.gameObject, k <= unitLevel);
				}
			}
		}

	}
	// Create the unit for Standard barrack
	void SetUnits(bool gotoNewBarrack = false)
	{
		// Activated first because AddUnitPrefab and UpdateUnitInfo only greyscale objects that are
		// active in the hierarchy. Unless gotoNewBarrack is set, the root is deactivated again at
		// the end.
		Utils.SetActive(thisTransform.gameObject, true);
		listUnits.Clear();
		
		ClearTrainingList();
		
		barrackRef = selectedTile as BaseBarrack;
		// The barrack writes its timers into these widgets while training runs. BeforeClosePopup
		// nulls them again.
		barrackRef.totalTimeLabel = totalTime;
		barrackRef.trainingTimeLabel = trainingTimeLabel;
		barrackRef.popupTrainingProgressImage = trainingProgress;
		// The title shows the barrack's queued capacity against its maxUnitQueue.
		string[] tempVarArr = new string[]{Utils.GetCorrectString(barrackRef.crtCapacity, selectedTile.reference.maxUnitQueue)};
		titleLabel.vars = new string[]{"unitNum"};
		titleLabel.ProcessString("PopupTraining_Title", tempVarArr);

		if (ChapterManager.IsRunning)
		{
			tutorialTrainedNum.text = Utils.GetCorrectString(Director.Instance.CurrentScreen.OcuppiedArmyCampSpace() + UnitTrainingManager.GetTotalTrainingUnits(), Director.Instance.CurrentScreen.TotalArmyCampSpace());
		}
		
		// Every old cell is destroyed before repositioning, so the table lays out an empty grid
		// before the new cells go in.
		for(int j = barrackUnitsTable.children.Count - 1; j >= 0; j--)
		{
			DestroyImmediate(barrackUnitsTable.children[j].gameObject);
		}
		barrackUnitsTable.Reposition();

		// Only the two barrack kinds fill the grid; any other tile type leaves it empty. Both
		// kinds move the table to x = -431 after filling it.
		switch (selectedTile.type) {
		case TileObject.Type.BARRACK:
			for (int i = 0; i < SoldierReference.barrackUnits.Length; i ++) {
				listUnits.Add(SoldierLevelReference.Get((int)SoldierReference.barrackUnits[i], UnitTrainingManager.GetUnitLevel((int)SoldierReference.barrackUnits[i])));
				AddUnitPrefab(i, listUnits[i]);
			}
			barrackUnitsTable.transform.localPosition = new Vector3(-431, barrackUnitsTable.transform.localPosition.y, barrackUnitsTable.transform.localPosition.z);
			break;
		case TileObject.Type.DARK_BARRACK:
			for (int i = 0; i < SoldierReference.darkBarrackUnits.Length; i ++) {
				listUnits.Add(SoldierLevelReference.Get((int)SoldierReference.darkBarrackUnits[i], UnitTrainingManager.GetUnitLevel((int)SoldierReference.darkBarrackUnits[i])));
				AddUnitPrefab(i, listUnits[i]);
			}
			barrackUnitsTable.transform.localPosition = new Vector3(-431, barrackUnitsTable.transform.localPosition.y, barrackUnitsTable.transform.localPosition.z);
			break;
		}
		barrackUnitsTable.Reposition();
		selectedTabel = barrackUnitsTable;
		// Passing true also recreates the queue strip entries from the barrack's current queue.
		UpdateUnitInfo(true);
		
		if (!gotoNewBarrack) {
			Utils.SetActive(thisTransform.gameObject, false);
		}
	}
	
	/// <summary>
	/// Refreshes every cell: its locked or unlocked face, price and price colour, greyscale when
	/// one more unit would not fit, and the queued count. With isReload it also re-adds the strip
	/// entries. The top block shows only while the barrack has queued units.
	/// </summary>
	public void UpdateUnitInfo(bool isReload = false)
	{
		if (!isShowingInfo)
		{
			string[] tempVarArr;
			tempVarArr = new string[]{Utils.GetCorrectString(barrackRef.crtCapacity, selectedTile.reference.maxUnitQueue)};
			titleLabel.vars = new string[]{"unitNum"};
			titleLabel.ProcessString("PopupTraining_Title", tempVarArr);
		}
		
		if (barrackRef.trainingUnitList.Count > 0)
		{
			Utils.SetActive(top.gameObject, true);
		}
		else
		{
			GrayScaleNGUI.SetNormal(finishTrainingBtn, true);
			Utils.SetActive(top.gameObject, false);
		}
		
		for(int i = 0; i < listUnits.Count; i ++)
		{
			// Finds the cell by the same name AddUnitPrefab gave it, so listUnits must keep the
			// order the cells were built in.
			unitTransform = selectedTabel.transform.Find(Utils.GetSortCharacters(i) + "_" + listUnits[i].type.ToString());
			trainingUnitItemScript = unitTransform.GetComponent<TrainingUnitItemScript>();

			if (unitTransform.gameObject.name != "COMMING_SOON")
			{
				unitLevelRef = listUnits[i];
				
				if (unitLevelRef.Unlocked(selectedTile.level))
				{
					Utils.SetActive(trainingUnitItemScript.matchRequire.gameObject, true);
					Utils.SetActive(trainingUnitItemScript.notMatchRequire.gameObject, false);

					switch (selectedTile.type)
					{
					case TileObject.Type.BARRACK:
						trainingUnitItemScript.trainingPrice.text = unitLevelRef.trainingCostElixir.ToString("N0");
						break;
					case TileObject.Type.DARK_BARRACK:
						trainingUnitItemScript.trainingPrice.text = unitLevelRef.trainingCostDarkElixir.ToString("N0");
						break;
					}
					trainingUnitItemScript.trainingPrice.color = Color.black;
					// The price turns red when even one unit cannot be afforded in the barrack's
					// resource.
					if ((selectedTile.type == TileObject.Type.BARRACK && 
					     (!HUDUser.Instance.CanPurchase(HUDUser.UseResource.WATER, unitLevelRef.trainingCostElixir))) ||
					    (selectedTile.type == TileObject.Type.DARK_BARRACK && 
					 	(!HUDUser.Instance.CanPurchase(HUDUser.UseResource.DARK_WATER, unitLevelRef.trainingCostDarkElixir))))
					{
						trainingUnitItemScript.trainingPrice.color = new Color (1, 0, 0);
					}
					
					// Greyed when one more unit would exceed the queue limit. For example, with 18
					// queued, housing space 3 and limit 20, the check is 21 > 20, so the cell
					// greys. With housing space 2 it is 20, not above 20, so the cell stays
					// normal.
					if (barrackRef.crtCapacity + unitLevelRef.soldierRef.housingSpace > barrackRef.reference.maxUnitQueue)
					{
						if (!trainingUnitItemScript.isGrayScaled && unitTransform.gameObject.activeInHierarchy)
						{
							GrayScale.SetGrayScale (unitTransform.gameObject, true);
							trainingUnitItemScript.isGrayScaled = true;
						}
					} else 
					if (trainingUnitItemScript.isGrayScaled && unitTransform.gameObject.activeInHierarchy)
					{
						GrayScale.SetNormal (unitTransform.gameObject, true);
						trainingUnitItemScript.isGrayScaled = false;
					}
					// A null record means the unit is not queued, so its count is 0 and the label
					// is cleared.
					tempTrainingUnitData = barrackRef.GetUnitOnQueue(unitLevelRef);
					if (tempTrainingUnitData != null)
					{
						tempQuantity = barrackRef.GetUnitOnQueue(unitLevelRef).quantity;
					} else {
						tempQuantity = 0;
					}
					if (tempQuantity > 0)
					{	
						trainingUnitItemScript.trainingNumLabel.text = tempQuantity.ToString() + "x";
					} else {
						trainingUnitItemScript.trainingNumLabel.text = string.Empty;
					}
					
					// A reload rebuilds the strip entry with isPurchase false, so it is named by
					// its queue index and hidden if that index is 4 or more.
					if (isReload)
					{
						if (tempQuantity > 0)
						{
							trainingUnitItemScript.trainingNumLabel.text = tempQuantity.ToString() + "x";		
							AddToTrainingList(unitLevelRef, tempQuantity, unitTransform.gameObject, false);
							UpdateCapacityAfterTraining();
						} else {
							trainingUnitItemScript.trainingNumLabel.text = string.Empty;
						}
					}
					
					// Once the tutorial reaches 20 units, every unlocked cell is greyed without
					// the active check used above.
					if (ChapterManager.IsRunning && (ChapterManager.TotalUnit >= 20))
					{
						GrayScale.SetGrayScale (unitTransform.gameObject, true);
						trainingUnitItemScript.isGrayScaled = true;
					}
				} else {	// The barrack level is not reached.
					// Locked unit: the cell shows the barrack level it requires, passed to the
					// string through the "level" variable.
					Utils.SetActive(trainingUnitItemScript.matchRequire.gameObject, false);
					Utils.SetActive(trainingUnitItemScript.notMatchRequire.gameObject, true);

					UIVariables.AddVar("level", unitLevelRef.soldierRef.barracksRequireLevel.ToString());
					trainingUnitItemScript.barrackLevelRequire.ProcessString("PopupTraining_CreateUnit_BarrackLevelRequired");
					
					if (!trainingUnitItemScript.isGrayScaled && unitTransform.gameObject.activeInHierarchy)
					{
						GrayScale.SetGrayScale (unitTransform.gameObject, true);
						trainingUnitItemScript.isGrayScaled = true;
					}
				}
			}
		}

		// The price, title and strip layout are refreshed once after all cells are updated.
		UpdateFinishNowPrice();
		UpdateCapacityLabel();
		trainingList.Reset();
	}

	/// <summary>
	/// Adds one strip entry and sets both its count label and the grid cell's label to
	/// "&lt;quantity&gt;x". A rebuilt entry is named by its queue index. A new purchase is named by
	/// the current tick count, which gives a fresh name. Either way the unit type follows "_",
	/// which is what the cancel paths read back.
	/// </summary>
	void AddToTrainingList(SoldierLevelReference uRef, int quantity, GameObject selectedUnit, bool isPurchase)
	{
		spawnUnit = MyPoolManager.Spawn("UnitTraining");
		unit = NGUITools.AddChildNoInstantiate(trainingList.gameObject, spawnUnit.gameObject);
		if (!isPurchase)
		{
			unit.name = Utils.GetSortCharacters(barrackRef.IndexInTrainingQueue(uRef)) + "_" + uRef.type.ToString();
		} else {
			unit.name = System.DateTime.Now.Ticks.ToString() + "_" + uRef.type.ToString();
		}
		unit.transform.localRotation = Quaternion.Euler(0, 0, 180);
		unit.transform.Find("UnitIcon").gameObject.GetComponent<UISprite>().spriteName = selectedUnit.transform.Find("UnitIcon").gameObject.GetComponent<UISprite>().spriteName;
		UILabel tempLbl = unit.transform.Find("TrainingNumLabel").gameObject.GetComponent<UILabel>();
		string tempVar = quantity.ToString() + "x";
		selectedUnit.transform.Find("MatchRequire/TrainingNumLabel").gameObject.GetComponent<UILabel>().text = tempVar;
		tempLbl.text = tempVar;
		
		// A tap on an entry cancels one unit; a hold repeats through CancelPurchaseUnitOnHold.
		btn = unit.GetComponent<UIButtonMessage>();
		btn.target = base.gameObject;
		btn.functionName = "CancelPurchaseUnit";
		btn.onHoldFunctionName = "CancelPurchaseUnitOnHold";
		
		// A purchase hides its entry once the strip holds more than 4 children, so the fifth entry
		// onward starts hidden. A rebuild hides entries whose queue index is 4 or more. Either way
		// the name is appended to hidingUnitNames.
		if (isPurchase && (trainingList.transform.childCount > maxTrainingUnit))
		{
			hidingUnitNames.Add(unit.name);
			Utils.SetActive(unit.gameObject, false);
		}
		else if (barrackRef.IndexInTrainingQueue(uRef) >= maxTrainingUnit)
		{
			hidingUnitNames.Add(unit.name);
			Utils.SetActive(unit.gameObject, false);
		}
		trainingList.Reposition();
	}
	
	/// <summary>
	/// Repeats a purchase while a cell is held, buying 2 per repeat. Nothing happens until the hold
	/// passes 0.6 seconds, and then one repeat happens per 0.1 seconds past the last one recorded
	/// in startTime.
	/// </summary>
	private void PurchaseUnitOnHold(UIButtonMessage btnMessage)
	{
		if (btnMessage.holdTime > startHoldTime)
		{
			if (btnMessage.holdTime - startTime > onHoldInterval)
			{
				startTime = btnMessage.holdTime;
				btnMessage.PlaySound();
				PurchaseUnit(btnMessage.gameObject, 2);
			}
		} else {
			// A hold time of 0 marks a new press, so the repeat clock restarts.
			if (btnMessage.holdTime == 0)
			{
				startTime = 0;
			}
		}
	}
	
	public void PurchaseSingleUnit(GameObject selectedUnit)
	{
		PurchaseUnit(selectedUnit);
	}

	/// <summary>
	/// Returns false only when an already open purchase-resource popup had to be closed and
	/// reopened; every other path returns true. The order of steps is: tutorial cap, unlock check,
	/// capacity check, then affordability, falling back to one unit or to the purchase-resource
	/// popup.
	/// </summary>
	public bool PurchaseUnit(GameObject selectedUnit, int quantity=1)
	{
		// start for Tutorial purchase troops
		if (ChapterManager.IsRunning && (ChapterManager.TotalUnit + quantity > 20)) {
			// The tutorial caps the total at 20 by buying only the remainder. For example, with 19
			// units, a hold request for 2 becomes a purchase of 1; with 20 units, nothing is
			// bought.
			if (20 - ChapterManager.TotalUnit > 0) {
				PurchaseUnit(selectedUnit, 20 - ChapterManager.TotalUnit);
			}
			return true;
		}
		// end
		
		unitType = int.Parse(Utils.RemoveSortCharacters(selectedUnit.name));
		unitLevelRef = SoldierLevelReference.Get(unitType, UnitTrainingManager.GetUnitLevel(unitType));
		
		if (unitLevelRef.Unlocked(selectedTile.level))
		{
			// Capacity is checked for the whole quantity. For example, with limit 20 and housing
			// space 1, a hold for 2 passes at 18 queued, but at 19 it fails and the method retries
			// with a single unit.
			if (barrackRef.crtCapacity + unitLevelRef.soldierRef.housingSpace * quantity <= barrackRef.reference.maxUnitQueue)
			{
				
				if (selectedTile.type == TileObject.Type.BARRACK)
				{
					costType = HUDUser.UseResource.WATER;
					pricePurchase = unitLevelRef.trainingCostElixir * quantity;
					// numResourceToBuy is the shortfall between the cost and what the player
					// holds; it is only used when the purchase cannot be afforded.
					numResourceToBuy = unitLevelRef.trainingCostElixir * quantity - HUDUser.Instance.GetWater();
				}
				else
				{
					costType = HUDUser.UseResource.DARK_WATER;
					pricePurchase = unitLevelRef.trainingCostDarkElixir * quantity;
					numResourceToBuy = unitLevelRef.trainingCostDarkElixir * quantity - HUDUser.Instance.GetDarkWater();
				}
				
				if (HUDUser.Instance.CanPurchase(costType, pricePurchase))
				{
					DoPurchaseUnit(selectedUnit, quantity);
					return true;
				} else {
					object[] inputData;
					// A hold purchase that cannot afford 2 units tries 1. If even 1 is too
					// expensive, the shortfall is recomputed for a single unit before opening the
					// purchase popup.
					if (quantity > 1)
					{
						if (HUDUser.Instance.CanPurchase(costType, pricePurchase / quantity))
						{
							PurchaseSingleUnit(selectedUnit);
							return true;
						} else {
							if (selectedTile.type == TileObject.Type.BARRACK)
								numResourceToBuy = unitLevelRef.trainingCostElixir - HUDUser.Instance.GetWater();
							else
								numResourceToBuy = unitLevelRef.trainingCostDarkElixir - HUDUser.Instance.GetDarkWater();
							
							// Data for the purchase-resource popup, in order: purchase kind, grid
							// cell, resource, gem cost of the shortfall, the shortfall, and the
							// barrack.
							inputData = new object[6] {UIPopupPurchaseResource.Type.UNIT, selectedUnit, costType, UIShop.CalcResourceToGem(costType, numResourceToBuy), numResourceToBuy, barrackRef };
						}
					} else {
						inputData = new object[6] {UIPopupPurchaseResource.Type.UNIT, selectedUnit, costType, UIShop.CalcResourceToGem(costType, numResourceToBuy), numResourceToBuy, barrackRef };
					}
					
					// An open purchase popup is closed without animation and reopened with the new
					// data, so held presses do not stack popups.
					UIPopupPurchaseResource popupPR = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.PURCHASE_RESOURCE) as UIPopupPurchaseResource;
					if (popupPR == null)
					{
						UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, null, inputData);
						return true;
					} else {
						popupPR.CloseNoAnimation(false);
						UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, null, inputData);
						return false;
					}
				}
				
			} else {
				if (quantity > 1) {
					PurchaseUnit(selectedUnit, 1);
					return true;
				}
			}
		} else {
			UIVariables.AddVar("level", unitLevelRef.soldierRef.barracksRequireLevel.ToString());
			HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_LevelBarrackRequired", true), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
			return true;
		}
		return true;
	}
	
	private IEnumerator OpenPurchaseResource(object[] inputData)
	{
		yield return new WaitForSeconds(0.5f);
		if (UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.TRAIN_TROOPS))
		{
			UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, null, inputData);
		}
	}
	
	/// <summary>
	/// Looks up a grid cell by unit type parsed from its name; returns null when no cell matches.
	/// </summary>
	public GameObject GetUnitGameObject(int unitType)
	{
		for(int i = 0; i < barrackUnitsTable.children.Count; i++)
		{
			if (int.Parse(Utils.RemoveSortCharacters(barrackUnitsTable.children[i].name)) == unitType)
			{
				return barrackUnitsTable.children[i].gameObject;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Queues units from the grid after checking capacity again. A unit not yet queued gets a new
	/// strip entry. Otherwise, the existing entry whose name carries the same type gets its count
	/// raised and its labels updated. The resource is deducted afterwards, and the price, capacity
	/// and cells are refreshed.
	/// </summary>
	public void DoPurchaseUnit(GameObject selectedUnit, int quantity=1)
	{
		unitType = int.Parse(Utils.RemoveSortCharacters(selectedUnit.name));
		unitLevelRef = SoldierLevelReference.Get(unitType, UnitTrainingManager.GetUnitLevel(unitType));
		
		if (barrackRef.crtCapacity + unitLevelRef.soldierRef.housingSpace * quantity <= barrackRef.reference.maxUnitQueue)
		{
			Utils.SetActive(top.gameObject, true);
			
			tempTrainingUnitData = barrackRef.GetUnitOnQueue(unitLevelRef);
			
			if (tempTrainingUnitData == null) {
				barrackRef.AddUnitToQueue(unitLevelRef, quantity);
				AddToTrainingList(unitLevelRef, quantity, selectedUnit, true);
			}
			else
			{
				for(int i = 0; i < trainingList.transform.childCount; i++)
				{
					child = trainingList.transform.GetChild(i);
					if (unitType.ToString() == Utils.RemoveSortCharacters(child.name))
					{
						unit = child.gameObject;
						barrackRef.AddUnitToQueue(unitLevelRef, quantity);
						UILabel tempLbl = unit.transform.Find("TrainingNumLabel").gameObject.GetComponent<UILabel>();
						string tempVar = tempTrainingUnitData.quantity.ToString() + "x";
						selectedUnit.transform.Find("MatchRequire/TrainingNumLabel").gameObject.GetComponent<UILabel>().text = tempVar;
						tempLbl.text = tempVar;
					}
				}
			}
			
			// The charge follows the barrack's own kind and is multiplied by quantity, so a hold
			// purchase of 2 costs twice the unit price.
			if (barrackRef.IsDarkBarrack())
			{
				costType = HUDUser.UseResource.DARK_WATER;
				pricePurchase = unitLevelRef.trainingCostDarkElixir * quantity;
			} else {
				costType = HUDUser.UseResource.WATER;
				pricePurchase = unitLevelRef.trainingCostElixir * quantity;
			}
			
			HUDUser.Instance.DeductResource(costType, pricePurchase);
			UpdateFinishNowPrice();
			UpdateCapacityAfterTraining();
			UpdateUnitInfo();

			// After finish tutorial troop training, update the UI
			if (ChapterManager.IsTutorialRunning && (ChapterManager.TotalUnit >= 20)) {
				tutorialHint.gameObject.active = false;
			}
		}
	}

	/// <summary>
	/// Queues units straight onto the given barrack without touching this popup's widgets. Only
	/// capacity is tested before the resource is deducted and the units are queued.
	/// </summary>
	public void DoPurchaseUnit(BaseBarrack selectedBarrack, int inputUnitType, int quantity=1)
	{
		unitType = inputUnitType;
		unitLevelRef = SoldierLevelReference.Get(unitType, UnitTrainingManager.GetUnitLevel(unitType));
		
		if (selectedBarrack.IsDarkBarrack())
		{
			costType = HUDUser.UseResource.DARK_WATER;
			pricePurchase = unitLevelRef.trainingCostDarkElixir * quantity;
		} else {
			costType = HUDUser.UseResource.WATER;
			pricePurchase = unitLevelRef.trainingCostElixir * quantity;
		}
		if (selectedBarrack.crtCapacity + unitLevelRef.soldierRef.housingSpace * quantity <= selectedBarrack.reference.maxUnitQueue) 
		{
			HUDUser.Instance.DeductResource(costType, pricePurchase);
			selectedBarrack.AddUnitToQueue(unitLevelRef, quantity);
		}
	}
	
	/// <summary>
	/// The gem price comes from the barrack's total training time divided by 1000. The label is
	/// rewritten only when its text changes. The finish button greys when the barrack's queue plus
	/// the occupied camp space exceeds the total camp space; for example, 30 + 190 &gt; 200 greys
	/// it, while 10 + 190 leaves it normal and shows the top-right block.
	/// </summary>
	public void UpdateFinishNowPrice()
	{
		finishTrainingPrice = UIShop.CalcTimeToGem(barrackRef.totalTrainingTime / 1000);
		if (finishTrainingPrice.ToString() != finishTrainingGem.text)
			finishTrainingGem.text = finishTrainingPrice.ToString();

		if (barrackRef.crtCapacity + Director.Instance.CurrentScreen.OcuppiedArmyCampSpace() > Director.Instance.CurrentScreen.TotalArmyCampSpace())
		{
			if (!finishTrainingBtnGrayScaled) {
				GrayScaleNGUI.SetGrayScale (finishTrainingBtn, true);
				// The flag is only set while the button is active, so a grey applied while hidden
				// is applied again on the next refresh.
				if (finishTrainingBtn.activeInHierarchy)
				{
					finishTrainingBtnGrayScaled = true;
				}
			}
		} else {
			ShowTopRight();
			
			GrayScaleNGUI.SetNormal (finishTrainingBtn, true);
			finishTrainingBtnGrayScaled = false;
		}

	}
	
	/// <summary>
	/// Skipped while the info panel is showing, so the unit's title is not replaced by the capacity
	/// title.
	/// </summary>
	private void UpdateCapacityLabel()
	{
		if (unitInfoPanel != null && unitInfoPanel.gameObject.active)
		{
			return;
		}
		string[] tempVarArr;
		tempVarArr = new string[]{Utils.GetCorrectString(barrackRef.crtCapacity, selectedTile.reference.maxUnitQueue)};
		titleLabel.vars = new string[]{"unitNum"};
		titleLabel.ProcessString("PopupTraining_Title", tempVarArr);
		if (ChapterManager.IsRunning)
		{
			tutorialTrainedNum.text = Utils.GetCorrectString(Director.Instance.CurrentScreen.OcuppiedArmyCampSpace() + UnitTrainingManager.GetTotalTrainingUnits(), Director.Instance.CurrentScreen.TotalArmyCampSpace());
		}
	}

	private void UpdateCapacityAfterTraining()
	{
		// Shows occupied camp space plus units in training across all barracks, against the total
		// camp space.
		capacityAfterTrainingLabel.text = Localization.instance.Get("PopupTraining_CreateUnit_TroopCapacityLabel") + " " + Utils.GetCorrectString(Director.Instance.CurrentScreen.OcuppiedArmyCampSpace() + UnitTrainingManager.GetTotalTrainingUnits(), Director.Instance.CurrentScreen.TotalArmyCampSpace());

	}
	
	/// <summary>
	/// Removes one queued unit and refunds the full cost of one unit at its current level, in the
	/// resource chosen by isDarkBarrack. The tutorial blocks cancelling while its count is at or
	/// below 20.
	/// </summary>
	private void CancelPurchaseUnit(GameObject selectedUnit)
	{
		// start Tutorial
		if (ChapterManager.IsRunning && ChapterManager.Instance != null && ChapterManager.TotalUnit <= 20) {
			return;
		}
		// end 
		unitType = int.Parse(Utils.RemoveSortCharacters(selectedUnit.name));
		unitLevelRef = SoldierLevelReference.Get(unitType, UnitTrainingManager.GetUnitLevel(unitType));
		// The queue is reduced before RemoveTrainingUnit so that method reads the remaining
		// quantity.
		barrackRef.RemoveUnitFromQueue(unitLevelRef);
		RemoveTrainingUnit(selectedUnit);
		if (!isDarkBarrack)
		{
			costType = HUDUser.UseResource.WATER;
			pricePurchase = unitLevelRef.trainingCostElixir;
		} else {
			costType = HUDUser.UseResource.DARK_WATER;
			pricePurchase = unitLevelRef.trainingCostDarkElixir;
		}
		HUDUser.Instance.AddResource(costType, pricePurchase, false);
		finishTrainingBtnGrayScaled = false;
		UpdateUnitInfo();
	}

	private void CancelPurchaseUnitOnHold(UIButtonMessage btnMessage)
	{
		// The entry may already have been destroyed by an earlier repeat when its count reached
		// zero, hence the checks before using it.
		if (btnMessage != null && btnMessage.gameObject != null)
		{
			if (btnMessage.holdTime > startHoldTime)
			{
				if (btnMessage.holdTime - startTime > onHoldInterval)
				{
					startTime = btnMessage.holdTime;
					btnMessage.PlaySound();
					CancelPurchaseUnit(btnMessage.gameObject);
				}
			} else {
				
				if (btnMessage.holdTime == 0)
				{
					startTime = 0;
				}
			}
		}
	}
	
	/// <summary>
	/// Updates the strip entry and the grid cell after a cancel. The grid cell is found by its item
	/// script's unitType. While units remain, both labels show the new count. At zero, the entry is
	/// destroyed, the cell label is cleared, and the oldest hidden entry is revealed.
	/// </summary>
	private void RemoveTrainingUnit(GameObject selectedUnit)
	{
		unitType = int.Parse(Utils.RemoveSortCharacters(selectedUnit.name));
		List<Transform> children = selectedTabel.children;
		for(int i = 0; i<children.Count; i++)
		{
			if (children[i].GetComponent<TrainingUnitItemScript>().unitType == unitType)
			{
				unit = children[i].gameObject;
				break;
			}
		}
		
		tempTrainingUnitData = barrackRef.GetUnitOnQueue(unitType);
		
		if (tempTrainingUnitData != null)
		{
			tempQuantity = tempTrainingUnitData.quantity;
		} else {
			tempQuantity = 0;
		}
		
		if (tempQuantity > 0)
		{
			UILabel tempLbl = selectedUnit.transform.Find("TrainingNumLabel").gameObject.GetComponent<UILabel>();
			string tempVar = tempQuantity.ToString() + "x";
			unit.transform.Find("MatchRequire/TrainingNumLabel").gameObject.GetComponent<UILabel>().text = tempVar;
			tempLbl.text = tempVar;
		} else {
			unit.transform.Find("MatchRequire/TrainingNumLabel").gameObject.GetComponent<UILabel>().text = string.Empty;
			DestroyImmediate(selectedUnit);
			selectedUnit = null;

			if (hidingUnitNames.Count > 0)
			{
				// Reveals hidden entries first-in, first-out, keeping at most 4 visible.
				Utils.SetActive(trainingList.transform.Find(hidingUnitNames[0]).gameObject, true);
				hidingUnitNames.RemoveAt(0);
			}
			// Resets the hold clock so a held cancel does not run straight into the next entry.
			startTime = 0;
		}
		
		UpdateCapacityAfterTraining();
		trainingList.Reposition();
		// If the training unit list is empty, show the default bottom
		if (trainingList.children.Count <= 0)
		{
			Utils.SetActive(bottom.gameObject, true);
			Utils.SetActive(fullBottom.gameObject, false);
		}
	}
	
	/// <summary>
	/// Restores the normal bottom bar in place of the full one.
	/// </summary>
	public void HideFullBottom()
	{
		Utils.SetActive(bottom.gameObject, true);
		Utils.SetActive(fullBottom.gameObject, false);
	}
	
	/// <summary>
	/// Stops any tween on the progress slider, resets the finish button to normal, and hides the
	/// whole top block.
	/// </summary>
	public void HideTrainingBar()
	{
		LeanTween.cancel(trainingProgress.gameObject);
		finishTrainingBtnGrayScaled = false;
		GrayScaleNGUI.SetNormal(finishTrainingBtn, true);
		Utils.SetActive(top.gameObject, false);
	}
	
	/// <summary>
	/// Removes the first strip entry whose name carries the given unit type, then stops.
	/// </summary>
	public void RemoveCurrentTrainingUnit(SoldierLevelReference uRef)
	{
		foreach (Transform child in trainingList.children)
		{
			if (Utils.RemoveSortCharacters(child.name) == uRef.type.ToString())
			{
				RemoveTrainingUnit(child.gameObject);
				return;
			}
		}
	}

	/// <summary>
	/// Refuses with fly text when the queue would not fit in the camp. Otherwise it charges the gem
	/// price, finishes the barrack, clears the strip and refreshes the cells. Without enough gems
	/// it opens the treasure shop.
	/// </summary>
	private void FinishTraining()
	{
		if (barrackRef.crtCapacity + Director.Instance.CurrentScreen.OcuppiedArmyCampSpace() > Director.Instance.CurrentScreen.TotalArmyCampSpace())
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_DontHaveEnoughRoom"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
			return;
		}

		if (HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, finishTrainingPrice))
		{
			// Each step has its own try, so a failure while charging gems is logged and the
			// barrack still finishes training.
			try {
				HUDUser.Instance.DeductResource(HUDUser.UseResource.GEM, finishTrainingPrice);
				GemTracking.AddGemUsed(GemTracking.TRAIN_TROOPS_INSTANT, finishTrainingPrice, HUDUser.Instance.GetGem());
			} catch (System.ArgumentNullException ane) {
				Debug.LogError("ArgumentNullException " + ane.ToString());
			} catch (System.Exception e) {
				Debug.LogError("Second ArgumentNullException " + e.ToString());
			}
			try {
				barrackRef.FinishTraining();
			} catch (System.ArgumentNullException ane) {
				Debug.LogError("ArgumentNullException " + ane.ToString());
			} catch (System.Exception e) {
				Debug.LogError("Second ArgumentNullException " + e.ToString());
			}
			// DestroyImmediate detaches each child at once, so childCount falls and the loop ends.
			// A deferred Destroy would leave the count unchanged for the rest of the frame.
			while(trainingList.transform.childCount > 0)
			{
				DestroyImmediate(trainingList.transform.GetChild(0).gameObject);
			}
			// Hidden entries were destroyed along with the rest, so their names are dropped too.
			hidingUnitNames.Clear();
			UpdateUnitInfo();
		} else {
			UIPopup.Instance.SetContent(UIPopup.PopupType.OPEN_SHOP_TREASURE, null, null);
		}
	}

	/// <summary>
	/// Labels are detached from the barrack before the base close runs.
	/// </summary>
	public override void ClosePopup()
	{
		isShowingInfo = false;
		UIObjectInfo.IsOpenTrainingTroops = false;

		BeforeClosePopup();

		base.ClosePopup();

		if (ChapterManager.IsRunning)
		{
			ChapterManager.Instance.RemoveArrow("train-barbarian");
			ChapterManager.Instance.SendMessage("OnClosePopupTrainTroops", gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Detaches this popup's widgets from the barrack and cancels tweens on the slider, so the
	/// barrack stops writing to widgets that are about to go away. It is also called on every
	/// barrack switch.
	/// </summary>
	public void BeforeClosePopup()
	{
		if (barrackRef != null)
		{
			barrackRef.totalTimeLabel = null;
			barrackRef.trainingTimeLabel = null;
			if (barrackRef.popupTrainingProgressImage != null)
			{
				LeanTween.cancel(barrackRef.popupTrainingProgressImage.gameObject);
			}
			barrackRef.popupTrainingProgressImage = null;
		}
	}

	/// <summary>
	/// Back navigation. In a skill sub-view, unit types 21 and 24 return to the unit grid through
	/// Back, and other types return to the hero info through CloseSkillInfo. In the info view, Back
	/// returns to the grid; otherwise the popup closes.
	/// </summary>
	public override void ClosePopupByBtnBack()
	{
		if (isSkillInfoPopup)
		{
			if (unitType == 21 || unitType == 24)
			{
				Back();
			} else {
				CloseSkillInfo();
			}
		}
		else
		{
			if (isShowingInfo)
			{
				Back();
			}
			else
			{
				ClosePopup();
			}
		}
	}

	public void CloseAll()
	{
		UIPopup.Instance.CloseAll();
	}
	
	#region UnitInfo
	//InformLabel
	//BarPanel
	//DetailArab
	public void ShowInfo(GameObject gameObject)
	{
		// Ignored while a popup animation runs. The clicked object is the info button, so the unit
		// type comes from its parent cell's name.
		if (!Global.isAnimatingPopup)
		{
			btnNextBarrack.gameObject.SetActive(false);
			btnPrevBarrack.gameObject.SetActive(false);
			
			SoldierLevelReference tempUnitLevelRef;		
			string tempUnitName = Utils.RemoveSortCharacters(gameObject.transform.parent.gameObject.name);
			unitType = int.Parse(tempUnitName);
			tempUnitLevelRef = SoldierLevelReference.Get(unitType, UnitTrainingManager.GetUnitLevel(unitType));
			isShowingInfo = true;
			DoShowInfo(tempUnitName, tempUnitLevelRef, false);
			
			if (ChapterManager.IsRunning) {
				ChapterManager.Instance.SendMessage("OnShowInforUIPopupTrainTroops", gameObject.transform, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	/// <summary>
	/// Builds the unit info panel. The hero path is entered from elsewhere, so it calls base.Open
	/// itself, hides the back button and the housing and training rows, and shows the skill button.
	/// The panel is loaded from Resources on first use and reused after that.
	/// </summary>
	public void DoShowInfo(string unitName, SoldierLevelReference unitLevelRef, bool isKingOrQueen)
	{
		if (isKingOrQueen)
		{
			base.Open();
		}
		if (unitInfoPanel == null)
		{
			unitInfoPanel = NGUITools.AddChild(base.gameObject, Resources.Load(Global.uiPrefabPath + "Popup/UnitInfoPanel")as GameObject).transform;
			unitInfoPanel.name = "UnitInfoPanel";
		}
		
		btn = unitInfoPanel.Find("BtnBack").gameObject.GetComponent<UIButtonMessage>();
		btn.target = base.gameObject;
		btn.functionName = "Back";
		barPanel = unitInfoPanel.Find("BarPanel").gameObject.GetComponent<UITable>();
		Utils.SetActive(btn.gameObject, true);
		
		unitDetail = unitInfoPanel.Find("DetailArab");
		Utils.SetActive(unitDetail.gameObject, true);
		
		favoriteTarget = unitDetail.Find("01_FavoriteTarget");
		damageType = unitDetail.Find("02_DamageType");
		targets = unitDetail.Find("03_Targets");
		housingSpace = unitDetail.Find("04_HousingSpace");
		trainingTime = unitDetail.Find("05_TrainingTime");
		movementSpeed = unitDetail.Find("06_MovementSpeed");
		summonUnit = unitDetail.Find("07_SummonUnit");
		abilityDuration = unitDetail.Find("08_AbilityDuration");
		NGUITools.SetActive(summonUnit.gameObject, false);
		NGUITools.SetActive(abilityDuration.gameObject, false);
		
		btnSkillInfo = unitInfoPanel.Find("SkillInfoButton").gameObject.GetComponent<UIButtonMessage>();
		NGUITools.SetActive(btnSkillInfo.gameObject, isKingOrQueen);
		btnSkillInfo.target = base.gameObject;
		btnSkillInfo.functionName = "OpenSkillInfo";
		
		if (isKingOrQueen)
		{	
			unitInfoPanel.Find("BtnBack").gameObject.SetActive(false);
			Utils.SetActive(housingSpace.gameObject, false);
			Utils.SetActive(trainingTime.gameObject, false);
		} else {
			Utils.SetActive(housingSpace.gameObject, true);
			Utils.SetActive(trainingTime.gameObject, true);
		}
		Utils.SetActive(thisTransform.gameObject, true);
		Utils.SetActive(createUnitPanel.gameObject, false);
		
		Utils.SetActive(unitInfoPanel.gameObject, true);
		
		//unit
		unitType = int.Parse(unitName);
		
		// Old bar rows are destroyed before SetBarInfoPanel adds new ones.
		foreach(Transform barInfo in barPanel.children)
		{
			DestroyImmediate(barInfo.gameObject);
		}
		
		barPanel.Reposition();
		
		// The unit name is looked up under "Soldier_" plus the upper-case UnitType enum name plus
		// "_NAME".
		string[] tempVarArr = new string[]{Localization.instance.Get("Soldier_" + ((SoldierReference.UnitType)unitType).ToString().ToUpper() + "_NAME", false), UnitTrainingManager.GetUnitLevel(unitType) + string.Empty};
		titleLabel.vars = new string[]{"unitName", "unitLevel"};
		titleLabel.ProcessString("PopupTraining_UnitInfoTitle", tempVarArr);
		
		
		// Uses the unitLevelRef parameter, which hides the field of the same name.
		SoldierReference soldierRef = unitLevelRef.soldierRef;
		
		
		UISprite icon = unitInfoPanel.Find("Icon").gameObject.GetComponent<UISprite>();
		
		icon.spriteName = SoldierReference.unitFullSpriteName[unitType];
		//this code for Golem and Witch have second skill
		if (unitType == 22 || unitType == 23)
		{
			NGUITools.SetActive(btnSkillInfo.gameObject, true);
			btnSkillInfo.transform.localPosition = new Vector3(405f, 22, 0);
			btnSkillInfo.target = base.gameObject;
			btnSkillInfo.functionName = "OpenSkillGolemAndWitch";
			if (unitType == 22)
			{
				// The skill button carries a level for OpenSkillGolemAndWitch to read: type 22
				// passes its own level, and type 23 always passes 1.
				btnSkillInfo.inputParams = new object[]{unitLevelRef.level};
			}
			else
			{
				btnSkillInfo.inputParams = new object[]{1};
			}
		}
		
		// Language code 1 swaps the columns: labels go into Title and values into Info. Everywhere
		// else, labels go into Info and values into Title. An attackTarget of 2 picks a different
		// target label key.
		if (Localization.GetLanguageCode() != 1)
		{
			favoriteTarget.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_FavoriteTarget", false);
			damageType.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_DamageType", false);
			
			if (soldierRef.attackTarget == 2)
			{
				targets.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_Targets", false);
			} else {
				targets.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("TextTarget", false);
			}
			
			
			housingSpace.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_HousingSpace", false);
			trainingTime.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_TrainingTime", false);
			movementSpeed.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_MovementSpeed", false);
			
			favoriteTarget.Find("Title").GetComponent<UILabel>().text = SoldierReference.GetPreferredTarget(soldierRef);
			damageType.Find("Title").GetComponent<UILabel>().text = SoldierReference.GetDamageType(soldierRef.damageType);
			
			targets.Find("Title").GetComponent<UILabel>().text = SoldierReference.GetTargets(soldierRef.attackTarget);
			housingSpace.Find("Title").GetComponent<UILabel>().text = string.Empty + soldierRef.housingSpace;
			trainingTime.Find("Title").GetComponent<UILabel>().text = Utils.GetTime(soldierRef.trainingTimeSeconds, 2);
			movementSpeed.Find("Title").GetComponent<UILabel>().text = string.Empty + soldierRef.moveSpeed;
		} else {
			favoriteTarget.Find("Info").GetComponent<UILabel>().text = SoldierReference.GetPreferredTarget(soldierRef);
			damageType.Find("Info").GetComponent<UILabel>().text = SoldierReference.GetDamageType(soldierRef.damageType);
			targets.Find("Info").GetComponent<UILabel>().text = SoldierReference.GetTargets(soldierRef.attackTarget);
			housingSpace.Find("Info").GetComponent<UILabel>().text = string.Empty + soldierRef.housingSpace;
			trainingTime.Find("Info").GetComponent<UILabel>().text = Utils.GetTime(soldierRef.trainingTimeSeconds, 2);
			movementSpeed.Find("Info").GetComponent<UILabel>().text = string.Empty + soldierRef.moveSpeed;
			
			favoriteTarget.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_FavoriteTarget", false);
			damageType.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_DamageType", false);
			
			if (soldierRef.attackTarget == 2)
			{
				targets.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_Targets", false);
			} else {
				targets.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("TextTarget", false);
			}
			housingSpace.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_HousingSpace", false);
			trainingTime.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_TrainingTime", false);
			movementSpeed.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_MovementSpeed", false);
		}
		
		Utils.SetActive(btnPrevBarrack.gameObject, false);
		Utils.SetActive(btnNextBarrack.gameObject, false);
		
		unitDetail.GetComponent<UITable>().Reset();
		unitInfoPanel.Find("DirectionBackground/DirectionLabel").GetComponent<UILocalize>().SetText("Soldier_" + ((SoldierReference.UnitType) unitLevelRef.type).ToString().ToUpper());
		
		SetBarInfoPanel();

		// A hero without its skill gets the ability row replaced by unlock text. The path relies
		// on SetBarInfoPanel naming rows "<index>_<bar type>", so it finds the row only when the
		// ability level bar is at index 3.
		if (isKingOrQueen && unitLevelRef.skillLevel <= 0)
		{
			abilityProgressBar = unitInfoPanel.Find("BarPanel/3_ABILITY_LEVEL/ProgressBar");
			abilityLabel = unitInfoPanel.Find("BarPanel/3_ABILITY_LEVEL/Label").gameObject.GetComponent<UILabel>();
			underlineSprite = unitInfoPanel.Find("BarPanel/3_ABILITY_LEVEL/Underline").GetComponent<UISprite>();
			underlineSprite.transform.localPosition = new Vector3(174, -20f, 0);
			underlineSprite.width = 320;
			abilityLabel.transform.localPosition = new Vector3(18f, -10, 0);
			
			NGUITools.SetActive(abilityProgressBar.gameObject, false);
			NGUITools.SetActive(underlineSprite.gameObject, true);
			abilityLabel.text = Localization.instance.Get("Ability_Unlock_Description", false);
		}
		
		barPanel.Reposition();
		// Resizes the background to the rebuilt content.
		unitInfoPanel.Find("DetailBackground").GetComponent<EnvelopContent>().Execute();
	}
	
	
	void CheckToShowUnlockLabel(bool isHero)
	{
		if (isHero)
		{
			
			SoldierLevelReference uLevelRef = SoldierLevelReference.Get(unitType, UnitTrainingManager.GetUnitLevel(unitType));
			if (uLevelRef.skillLevel <= 0)
			{
				abilityProgressBar = unitInfoPanel.Find("BarPanel/3_ABILITY_LEVEL/ProgressBar");
				abilityLabel = unitInfoPanel.Find("BarPanel/3_ABILITY_LEVEL/Label").gameObject.GetComponent<UILabel>();
				
				NGUITools.SetActive(abilityProgressBar.gameObject, false);
				
				abilityLabel.text = Localization.instance.Get("Ability_Unlock_Description", false);
			}
		}
	}
	
	/// <summary>
	/// Fills the bar panel for unitType. Type 24 uses level 1 and type 21 uses the level of type
	/// 22; every other type uses its own level. Each bar shows the current value as text and fills
	/// in proportion to the max-level value through Utils.GetBarWidth.
	/// </summary>
	void SetBarInfoPanel()
	{
		SoldierLevelReference unitLevelRef;
		if (unitType == 24)
		{
			unitLevelRef = SoldierLevelReference.Get(unitType, 1);
		}
		else if (unitType == 21)
		{
			unitLevelRef = SoldierLevelReference.Get(unitType, UnitTrainingManager.GetUnitLevel(22));
		}
		else
		{
			unitLevelRef = SoldierLevelReference.Get(unitType, UnitTrainingManager.GetUnitLevel(unitType));
		}
		
		SoldierReference soldierRef = unitLevelRef.soldierRef;
		int maxLvlUnit = soldierRef.maxLevel;
		SoldierLevelReference unitLevelMaxRef = SoldierLevelReference.Get(unitType, maxLvlUnit);
		HeroSkillReference hsRef;
		HeroSkillReference hsNextRef;
		
		// Skill rows are chosen by hero (0 for type 14, otherwise 1). A skill level of 0 is read
		// as level 1, so locked heroes still show level-1 numbers, while the max row uses the
		// max-level skill.
		hsRef = HeroSkillReference.Get(unitLevelRef.type == 14? 0:1, unitLevelRef.skillLevel == 0? 1 : unitLevelRef.skillLevel);
		hsNextRef = HeroSkillReference.Get(unitLevelRef.type == 14? 0:1, unitLevelMaxRef.skillLevel);
		
		List<UIPopupInfo.BarType> listBarType = new List<UIPopupInfo.BarType>();
		listBarType = UIPopupInfo.GetUnitBarTypes(soldierRef.unitType, isSkillInfoPopup);
		
		Transform bar;
		UISlider progressBar;
		Transform background;
		UISprite iconBar;
		StringProcessor barLabel;
		
		float numMax = 0;
		float numMin = 0;

		for (int i = 0; i < listBarType.Count; i ++)
		{
			// A new row is instantiated for each bar and named "<index>_<bar type>", which other
			// methods use to find the ability row.
			bar = (Instantiate(Resources.Load("Prefabs/Screens/UI/InfoBarRow"))as GameObject).transform;
			bar.name = i + "_" + listBarType[i];
			NGUITools.AddChildNoInstantiate(barPanel.transform.gameObject, bar.gameObject);
			
			background = bar.Find("Background");
			bar.Find("ProgressBarAdd").gameObject.SetActive(false);
			progressBar = bar.Find("ProgressBar").GetComponent<UISlider>();
			iconBar = bar.Find("Icon").GetComponent<UISprite>();
			barLabel = bar.Find("Label").gameObject.GetComponent<StringProcessor>();
			
			iconBar.spriteName = UIPopupInfo.iconArray[(int)listBarType[i]];

			// Clears the optional string variables that earlier rows may have set.
			UIVariables.AddVar("connectCharacter", string.Empty);
			UIVariables.AddVar("secondValue", string.Empty);
			switch(listBarType[i])
			{
			case UIPopupInfo.BarType.DAMAGE_PER_SEC:
				// Damage per second is rounded for display, and heal is rounded to an int.
				numMax = Mathf.Round(unitLevelMaxRef.damagePerSec);
				numMin = Mathf.Round(unitLevelRef.damagePerSec);
				break;
			case UIPopupInfo.BarType.REGEN_TIME:
				numMax = unitLevelMaxRef.regenTimeMins;
				numMin = unitLevelRef.regenTimeMins;
				break;
			case UIPopupInfo.BarType.HEAL:
				numMax = Mathf.RoundToInt(unitLevelMaxRef.damagePerSec);
				numMin = Mathf.RoundToInt(unitLevelRef.damagePerSec);
				break;
			case UIPopupInfo.BarType.HIT_POINT:
				numMax = unitLevelMaxRef.hitPoints;
				numMin = unitLevelRef.hitPoints;
				break;
			case UIPopupInfo.BarType.ABILITY_LEVEL:
				numMax = unitLevelMaxRef.skillLevel;
				numMin = unitLevelRef.skillLevel;
				break;
			case UIPopupInfo.BarType.ABILITY_TIME:
				// Durations are divided by 1000 before display.
				numMax = hsNextRef.duration / 1000f;
				numMin = hsRef.duration / 1000f;
				break;
			case UIPopupInfo.BarType.DAMAGE_INCREASE:
				numMax = hsNextRef.damageIncrease;
				numMin = hsRef.damageIncrease;
				break;
			case UIPopupInfo.BarType.HEALTH_RECOVERY:
				numMax = hsNextRef.healthRecovery;
				numMin = hsRef.healthRecovery;
				break;
			case UIPopupInfo.BarType.SPEED_INCREASE:
				numMax = hsNextRef.speedIncrease;
				numMin = hsRef.speedIncrease;
				break;
			case UIPopupInfo.BarType.SUMMON_UNIT:
				numMax = hsNextRef.numbSummonedUnit;
				numMin = hsRef.numbSummonedUnit;
				break;
			case UIPopupInfo.BarType.COST_WATER:
				numMax = unitLevelMaxRef.trainingCostElixir;
				numMin = unitLevelRef.trainingCostElixir;
				break;
			case UIPopupInfo.BarType.COST_DARK_WATER:
				numMax = unitLevelMaxRef.trainingCostDarkElixir;
				numMin = unitLevelRef.trainingCostDarkElixir;
				break;
            case UIPopupInfo.BarType.MAX_SUMMONED_UNITS:
                numMax = unitLevelMaxRef.maxNumUnitSummoned;
                numMin = unitLevelRef.maxNumUnitSummoned;
                break;
			}

			// numMin, the current value, is the number printed in the row's text.
			UIVariables.AddVar("firstValue", numMin.ToString());

			barLabel.ProcessString("InfoBarRow_" + listBarType[i].ToString().ToUpper());
			progressBar.value = Utils.GetBarWidth(numMin, numMax);
		}
		barPanel.Reset();
		unitInfoPanel.Find("DetailBackground").GetComponent<EnvelopContent>().Execute();
	}
	
	/// <summary>
	/// Leaves the info view for the grid. The arrows follow the manager's rule again, and the strip
	/// is rebuilt from the barrack's queue, because the queue may have changed while the info was
	/// open.
	/// </summary>
	private void Back()
	{
		isSkillInfoPopup = false;
		if ((Director.Instance.currentScreen as GameScreen).unitTrainingManager.ShowPrevAndNextButtonInBarrack())
		{
			Utils.SetActive(btnPrevBarrack.gameObject, true);
			Utils.SetActive(btnNextBarrack.gameObject, true);
		}
		else
		{
			Utils.SetActive(btnPrevBarrack.gameObject, false);
			Utils.SetActive(btnNextBarrack.gameObject, false);
		}
		
		isShowingInfo = false;
		NGUITools.SetActive(unitInfoPanel.gameObject, false);
		NGUITools.SetActive(createUnitPanel.gameObject, true);
		string[] tempVarArr = new string[]{Utils.GetCorrectString(barrackRef.crtCapacity, selectedTile.reference.maxUnitQueue)};
		titleLabel.vars = new string[]{"unitNum"};
		titleLabel.ProcessString("PopupTraining_Title", tempVarArr);
		ClearTrainingList();
		UpdateUnitInfo(true);
		if (ChapterManager.IsRunning)
		{
			tutorialTrainedNum.text = Utils.GetCorrectString(Director.Instance.CurrentScreen.OcuppiedArmyCampSpace() + UnitTrainingManager.GetTotalTrainingUnits(), Director.Instance.CurrentScreen.TotalArmyCampSpace());
		}

		if (ChapterManager.IsRunning) {
			ChapterManager.Instance.SendMessage("OnBackFromUnitInfor", transform, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	/// <summary>
	/// Swaps the unit view to its second unit: type 22 becomes 21 and type 23 becomes 24, at the
	/// level carried in the button's inputParams. The skill button now calls
	/// CloseSkillGolemAndWitch, and the housing and training rows are hidden.
	/// </summary>
	void OpenSkillGolemAndWitch(UIButtonMessage btnMes)
	{
		isSkillInfoPopup = true;
		barPanel.ClearChildren();
		informLevelLabel = unitInfoPanel.Find("InformLabel").gameObject.GetComponent<StringProcessor>();
		if (unitType == 22 || unitType == 23)
		{
			if (unitType == 22)
			{
				unitType = 21;
			} else {
				unitType = 24;
			}
		}
		SoldierLevelReference tempUnitLevelRef = SoldierLevelReference.Get(unitType, (int)btnMes.inputParams[0]);
		SoldierReference tempSoldierRef = tempUnitLevelRef.soldierRef;
		btnSkillInfo = unitInfoPanel.Find("SkillInfoButton").gameObject.GetComponent<UIButtonMessage>();
		btnSkillInfo.functionName = "CloseSkillGolemAndWitch";
		btnBack = unitInfoPanel.Find("BtnBack").gameObject.GetComponent<UIButtonMessage>();
		btnBack.functionName = "Back";
		informLabel = unitInfoPanel.Find("InformLabel");
		
		unitDetail = unitInfoPanel.Find("DetailArab");
		Utils.SetActive(unitDetail.gameObject, true);
		
		favoriteTarget = unitDetail.Find("01_FavoriteTarget");
		damageType = unitDetail.Find("02_DamageType");
		targets = unitDetail.Find("03_Targets");
		housingSpace = unitDetail.Find("04_HousingSpace");
		trainingTime = unitDetail.Find("05_TrainingTime");
		movementSpeed = unitDetail.Find("06_MovementSpeed");
		NGUITools.SetActive(favoriteTarget.gameObject, true);
		NGUITools.SetActive(damageType.gameObject, true);
		NGUITools.SetActive(targets.gameObject, true);
		NGUITools.SetActive(housingSpace.gameObject, false);
		NGUITools.SetActive(trainingTime.gameObject, false);
		NGUITools.SetActive(movementSpeed.gameObject, true);
		if (Localization.GetLanguageCode() != 1)
		{
			if (unitType == 21 || unitType == 24)
			{
				movementSpeed.Find("Title").GetComponent<UILabel>().text = tempSoldierRef.moveSpeed.ToString();
				if (unitType == 24)
				{
					damageType.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("DamageType_SINGLE", false);//"single";
					targets.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("BtnGround", false);//"Ground";
				}
			}
		}
		else
		{
			if (unitType == 21 || unitType == 24)
			{
				movementSpeed.Find("Info").GetComponent<UILabel>().text = tempSoldierRef.moveSpeed.ToString();
				if (unitType == 24)
				{
					damageType.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("DamageType_SINGLE", false);//"single";
					targets.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("BtnGround", false);//"Ground";
				}
			}
		}
		
		string[] tempVarArr = new string[]{Localization.instance.Get("Soldier_" + ((SoldierReference.UnitType)unitType).ToString().ToUpper() + "_NAME", false), ((int)btnMes.inputParams[0]) + string.Empty};
		titleLabel.vars = new string[]{"unitName", "unitLevel"};
		// Type 24 shows a plain localized name without a level.
		if (unitType == 24)
		{
			titleLabel.GetComponent<UILabel>().text = Localization.instance.Get("Soldier_SCORPION_NAME", false);
		}
		else
		{
			titleLabel.ProcessString("PopupTraining_UnitInfoTitle", tempVarArr);
		}
		unitInfoPanel.Find("DirectionBackground/DirectionLabel").GetComponent<UILocalize>().SetText("Soldier_" + ((SoldierReference.UnitType)tempUnitLevelRef.type).ToString().ToUpper());
		
		unitDetail.GetComponent<UITable>().Reset();
		UISprite icon = unitInfoPanel.Find("Icon").gameObject.GetComponent<UISprite>();
		if (icon != null)
		{
			icon.spriteName = SoldierReference.unitFullSpriteName[unitType];
		}
		SetBarInfoPanel();
		barPanel.Reposition();
		unitInfoPanel.Find("DetailBackground").GetComponent<EnvelopContent>().Execute();
	}
	
	/// <summary>
	/// Reverses OpenSkillGolemAndWitch: 21 goes back to 22 and 24 to 23. It restores all six detail
	/// rows and shows the current level again.
	/// </summary>
	void CloseSkillGolemAndWitch()
	{
		isSkillInfoPopup = false;
		barPanel.ClearChildren();
		if (unitType == 21 || unitType == 24)
		{
			if (unitType == 21)
			{
				unitType = 22;
			} else {
				unitType = 23;
			}
		}
		SoldierLevelReference tempUnitLevelRef = SoldierLevelReference.Get(unitType, UnitTrainingManager.GetUnitLevel(unitType));
		SoldierReference tempSoldierRef = tempUnitLevelRef.soldierRef;
		btnSkillInfo = unitInfoPanel.Find("SkillInfoButton").gameObject.GetComponent<UIButtonMessage>();
		btnSkillInfo.functionName = "OpenSkillGolemAndWitch";
		btnBack = unitInfoPanel.Find("BtnBack").gameObject.GetComponent<UIButtonMessage>();
		btnBack.functionName = "Back";
		informLabel = unitInfoPanel.Find("InformLabel");
		
		unitDetail = unitInfoPanel.Find("DetailArab");
		Utils.SetActive(unitDetail.gameObject, true);
		
		favoriteTarget = unitDetail.Find("01_FavoriteTarget");
		damageType = unitDetail.Find("02_DamageType");
		targets = unitDetail.Find("03_Targets");
		housingSpace = unitDetail.Find("04_HousingSpace");
		trainingTime = unitDetail.Find("05_TrainingTime");
		movementSpeed = unitDetail.Find("06_MovementSpeed");
		NGUITools.SetActive(favoriteTarget.gameObject, true);
		NGUITools.SetActive(damageType.gameObject, true);
		NGUITools.SetActive(targets.gameObject, true);
		NGUITools.SetActive(housingSpace.gameObject, true);
		NGUITools.SetActive(trainingTime.gameObject, true);
		NGUITools.SetActive(movementSpeed.gameObject, true);
		if (Localization.GetLanguageCode() != 1)
		{
			if (unitType == 22 || unitType == 23)
			{
				movementSpeed.Find("Title").GetComponent<UILabel>().text = tempSoldierRef.moveSpeed.ToString();
				if (unitType == 23)
				{
					damageType.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("DamageType_SPLASH", false);//"splash";
					targets.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("BtnGroundAir", false);//"Ground and Air";
				}
			}
		}
		else
		{
			if (unitType == 22 || unitType == 23)
			{
				movementSpeed.Find("Info").GetComponent<UILabel>().text = tempSoldierRef.moveSpeed.ToString();
				if (unitType == 23)
				{
					damageType.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("DamageType_SPLASH");//"splash";
					targets.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("BtnGroundAir", false);//"Ground and Air";
				}
			}
		}
		
		string[] tempVarArr = new string[]{Localization.instance.Get("Soldier_" + ((SoldierReference.UnitType)unitType).ToString().ToUpper() + "_NAME", false), UnitTrainingManager.GetUnitLevel(unitType) + string.Empty};
		titleLabel.vars = new string[]{"unitName", "unitLevel"};
		titleLabel.ProcessString("PopupTraining_UnitInfoTitle", tempVarArr);
		
		unitInfoPanel.Find("DirectionBackground/DirectionLabel").GetComponent<UILocalize>().SetText("Soldier_" + ((SoldierReference.UnitType)tempUnitLevelRef.type).ToString().ToUpper());
		
		unitDetail.GetComponent<UITable>().Reset();
		
		SetBarInfoPanel();
		barPanel.Reposition();
		unitInfoPanel.Find("DetailBackground").GetComponent<EnvelopContent>().Execute();
		UISprite icon = unitInfoPanel.Find("Icon").gameObject.GetComponent<UISprite>();
		if (icon != null)
		{
			icon.spriteName = SoldierReference.unitFullSpriteName[unitType];
		}
	}
	
	/// <summary>
	/// Hero skill view for unitType. Both the skill button and the back button now lead to
	/// CloseSkillInfo, the detail rows are replaced by the summon row, and the ability duration row
	/// appears only for type 14.
	/// </summary>
	void OpenSkillInfo()
	{
		isSkillInfoPopup = true;
		SoldierLevelReference tempUnitLevelRef = SoldierLevelReference.Get(unitType, UnitTrainingManager.GetUnitLevel(unitType));
		SoldierReference tempSoldierRef = tempUnitLevelRef.soldierRef;
		int maxLvlUnit = tempSoldierRef.maxLevel;
		HeroSkillReference hsRef;
		
		hsRef = HeroSkillReference.Get(tempUnitLevelRef.type == 14? 0:1, tempUnitLevelRef.skillLevel == 0? 1 : tempUnitLevelRef.skillLevel);
		
		btnSkillInfo = unitInfoPanel.Find("SkillInfoButton").gameObject.GetComponent<UIButtonMessage>();
		btnSkillInfo.functionName = "CloseSkillInfo";
		
		btnBack = unitInfoPanel.Find("BtnBack").gameObject.GetComponent<UIButtonMessage>();
		btnBack.functionName = "CloseSkillInfo";
		NGUITools.SetActive(btnBack.gameObject, true);
		
		barPanel.ClearChildren();
		informLevelLabel = unitInfoPanel.Find("InformLabel").gameObject.GetComponent<StringProcessor>();
		informLabel = unitInfoPanel.Find("InformLabel");
		unitDetail = unitInfoPanel.Find("DetailArab");
		Utils.SetActive(unitDetail.gameObject, true);
		
		favoriteTarget = unitDetail.Find("01_FavoriteTarget");
		damageType = unitDetail.Find("02_DamageType");
		targets = unitDetail.Find("03_Targets");
		housingSpace = unitDetail.Find("04_HousingSpace");
		trainingTime = unitDetail.Find("05_TrainingTime");
		movementSpeed = unitDetail.Find("06_MovementSpeed");
		summonUnit = unitDetail.Find("07_SummonUnit");
		abilityDuration = unitDetail.Find("08_AbilityDuration");
		if (Localization.GetLanguageCode() != 1)
		{
			summonUnit.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("Summon_Unit", false);
			summonUnit.Find("Title").GetComponent<UILabel>().text = unitType == 14 ? Localization.instance.Get("Soldier_BARBARIAN_NAME", false) : Localization.instance.Get("Soldier_ARCHER_NAME", false);
			
			abilityDuration.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("Ability_Duration_Label", false);
			if (unitType == 14)
			{
				NGUITools.SetActive(abilityDuration.gameObject, true);
				StringProcessor ap = abilityDuration.Find("Title").gameObject.GetComponent<StringProcessor>();
				UIVariables.AddVar("firstValue", (hsRef.duration / 1000).ToString());
				ap.ProcessString("ABILITY_DURATION");
			}
			else
			{
				NGUITools.SetActive(abilityDuration.gameObject, false);
			}
		} else {
			summonUnit.Find("Info").GetComponent<UILabel>().text = unitType == 14 ? Localization.instance.Get("Soldier_BARBARIAN_NAME", false) : Localization.instance.Get("Soldier_ARCHER_NAME", false);
			summonUnit.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("Summon_Unit", false);
			
			abilityDuration.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("Ability_Duration_Label", false);
			if (unitType == 14)
			{
				NGUITools.SetActive(abilityDuration.gameObject, true);
				StringProcessor ap = abilityDuration.Find("Info").gameObject.GetComponent<StringProcessor>();
				UIVariables.AddVar("firstValue", (hsRef.duration / 1000).ToString());
				ap.ProcessString("ABILITY_DURATION");
			}
			else
			{
				NGUITools.SetActive(abilityDuration.gameObject, false);
			}
		}
		
		// Shows the skill-level title once a skill is reached, and a locked title while the skill
		// level is 0.
		if (tempUnitLevelRef.skillLevel != 0)
		{
			string[] tempVarArr = new string[]{tempUnitLevelRef.skillLevel.ToString()};
			titleLabel.vars = new string[]{"unitLevel"};
			
			if (tempUnitLevelRef.type == 14)
			{
				titleLabel.ProcessString("Soldier_BARBARIAN_KING_Skill", tempVarArr);
			}
			else
			{
				titleLabel.ProcessString("Soldier_ARCHER_QUEEN_Skill", tempVarArr);
			}
		}
		else
		{
			if (tempUnitLevelRef.type == 14)
			{
				titleLabel.ProcessString(Localization.instance.Get("Soldier_BARBARIAN_KING_LockedSkill", false));
			}
			else
			{
				titleLabel.ProcessString(Localization.instance.Get("Soldier_ARCHER_QUEEN_LockedSkill", false));
			}
		}
		NGUITools.SetActive(informLabel.gameObject, true);
		if (tempUnitLevelRef.skillLevel <= 0)
		{
			informLevelLabel.ProcessString("Upgrade_To_Unlock_Ability");
		}
		else
		{
			string[] tempVarArr = new string[]{SoldierLevelReference.GetLevelForNextSkill(tempUnitLevelRef.type, tempUnitLevelRef.skillLevel + 1).ToString()};
			informLevelLabel.vars = new string[]{"unitLevel"};
			informLevelLabel.ProcessString("PopupTraining_InformLevelLabel", tempVarArr);
		}
		
		// The next-level hint is hidden when the level needed for the next skill is beyond the max
		// level, or is 0. For example, with max level 40, a required level of 45 hides it.
		int levelLimit = SoldierLevelReference.GetLevelForNextSkill(tempUnitLevelRef.type, tempUnitLevelRef.skillLevel + 1);
		if ((levelLimit > maxLvlUnit) || levelLimit == 0)
		{
			NGUITools.SetActive(informLabel.gameObject, false);
		}
		
		NGUITools.SetActive(favoriteTarget.gameObject, false);
		NGUITools.SetActive(damageType.gameObject, false);
		NGUITools.SetActive(targets.gameObject, false);
		NGUITools.SetActive(housingSpace.gameObject, false);
		NGUITools.SetActive(trainingTime.gameObject, false);
		NGUITools.SetActive(movementSpeed.gameObject, false);
		NGUITools.SetActive(summonUnit.gameObject, true);
		
		unitDetail.GetComponent<UITable>().Reset();
		SetBarInfoPanel();
		barPanel.Reposition();
		unitInfoPanel.Find("DetailBackground").GetComponent<EnvelopContent>().Execute();
		UISprite icon = unitInfoPanel.Find("Icon").gameObject.GetComponent<UISprite>();
		if (icon != null)
		{
			icon.spriteName = tempUnitLevelRef.type == 14? "Training_Info_MonkeySkill":"Training_Info_LanrerixTankSkill";
		}
	}
	
	/// <summary>
	/// Returns from the skill view to the hero info. The back button is hidden again as in
	/// DoShowInfo, the detail rows are restored, and the unlock text is reapplied while the skill
	/// level is 0.
	/// </summary>
	private void CloseSkillInfo()
	{
		isSkillInfoPopup = false;
		
		btnSkillInfo = unitInfoPanel.Find("SkillInfoButton").gameObject.GetComponent<UIButtonMessage>();
		btnSkillInfo.functionName = "OpenSkillInfo";
		btnBack = unitInfoPanel.Find("BtnBack").gameObject.GetComponent<UIButtonMessage>();
		btnBack.functionName = "CloseSkillInfo";
		NGUITools.SetActive(btnBack.gameObject, false);
		
		barPanel.ClearChildren();
		
		informLabel = unitInfoPanel.Find("InformLabel");
		
		unitDetail = unitInfoPanel.Find("DetailArab");
		Utils.SetActive(unitDetail.gameObject, true);
		
		favoriteTarget = unitDetail.Find("01_FavoriteTarget");
		damageType = unitDetail.Find("02_DamageType");
		targets = unitDetail.Find("03_Targets");
		housingSpace = unitDetail.Find("04_HousingSpace");
		trainingTime = unitDetail.Find("05_TrainingTime");
		movementSpeed = unitDetail.Find("06_MovementSpeed");
		summonUnit = unitDetail.Find("07_SummonUnit");
		abilityDuration = unitDetail.Find("08_AbilityDuration");
		
		string[] tempVarArr = new string[]{Localization.instance.Get("Soldier_" + ((SoldierReference.UnitType)unitType).ToString().ToUpper() + "_NAME", false), UnitTrainingManager.GetUnitLevel(unitType) + string.Empty};
		titleLabel.vars = new string[]{"unitName", "unitLevel"};
		titleLabel.ProcessString("PopupTraining_UnitInfoTitle", tempVarArr);
		
		NGUITools.SetActive(informLabel.gameObject, false);
		NGUITools.SetActive(favoriteTarget.gameObject, true);
		NGUITools.SetActive(damageType.gameObject, true);
		NGUITools.SetActive(targets.gameObject, true);
		NGUITools.SetActive(housingSpace.gameObject, false);
		NGUITools.SetActive(trainingTime.gameObject, false);
		NGUITools.SetActive(movementSpeed.gameObject, true);
		NGUITools.SetActive(summonUnit.gameObject, false);
		NGUITools.SetActive(abilityDuration.gameObject, false);
		
		unitDetail.GetComponent<UITable>().Reset();
		SetBarInfoPanel();
		SoldierLevelReference unitLevelRef = SoldierLevelReference.Get(unitType, UnitTrainingManager.GetUnitLevel(unitType));

		if (unitLevelRef.skillLevel <= 0)
		{
			abilityProgressBar = unitInfoPanel.Find("BarPanel/3_ABILITY_LEVEL/ProgressBar");
			abilityLabel = unitInfoPanel.Find("BarPanel/3_ABILITY_LEVEL/Label").gameObject.GetComponent<UILabel>();
			underlineSprite = unitInfoPanel.Find("BarPanel/3_ABILITY_LEVEL/Underline").GetComponent<UISprite>();
			underlineSprite.transform.localPosition = new Vector3(174, -20f, 0);
			underlineSprite.width = 320;
			abilityLabel.transform.localPosition = new Vector3(18f, -10, 0);
			
			NGUITools.SetActive(abilityProgressBar.gameObject, false);
			NGUITools.SetActive(underlineSprite.gameObject, true);
			abilityLabel.text = Localization.instance.Get("Ability_Unlock_Description", false);
		}

		barPanel.Reposition();
		unitInfoPanel.Find("DetailBackground").GetComponent<EnvelopContent>().Execute();
		UISprite icon = unitInfoPanel.Find("Icon").gameObject.GetComponent<UISprite>();
		if (icon != null)
		{
			icon.spriteName = SoldierReference.unitFullSpriteName[unitType];
		}
	}
	#endregion

	#region Destroy
	/// <summary>
	/// Returns the popup to the pool; nothing happens when Init never cached thisTransform.
	/// </summary>
	public override void Destroy()
	{
		if (thisTransform != null)
		{
			MyPoolManager.Despawn(thisTransform);
		}
	}
	#endregion
}
