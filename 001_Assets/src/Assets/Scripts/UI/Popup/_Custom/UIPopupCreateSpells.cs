/*
 * Drives the spell-creation popup for one spell factory: it lists the spells that can be made, the
 * factory's creation queue and the finished spells, and keeps them in step with the factory's
 * data. SetContent must run after Init and after selectedTile is set to a SpellFactory; it binds
 * the factory's timer and progress widgets to this popup, and ClosePopup unbinds them. Clicks on
 * spell tiles pass through level, capacity and water checks before AddSpellToCreatingList queues
 * the spell and charges its cost. Cancelling, finishing with gems and closing each rebuild the
 * affected lists, and nearly every change ends in UpdateAvaiableSpellList, which repaints tile
 * states from the factory's counts.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class UIPopupCreateSpells : Popup {

	private Transform createSpellPanel;
	private Transform spellInfoPane;
	
	private Transform top;
	private Transform creatingSpellTransform; 
	
	/// <summary>
	/// Holds one row per queued spell; each row's name ends in "_" plus the spell type, which is
	/// parsed back to find the row for a type.
	/// </summary>
	private UIGrid creatingSpellList;
	private UITable spellList; 
	
	/// <summary>
	/// Ready-spell slots; spawned items sit beside placeholder children named "10_EmptyItem",
	/// "11_EmptyItem" and so on.
	/// </summary>
	private UITable spellReadyList; 
	private UILabel spellReadyNum;
	
	private UILabel finishNowGem; 
	private UISlider progressImage;
	private StringProcessor title;
	
	private int currentSpellType;
	private int spellFactoryReq;
	
	/// <summary>
	/// Spell types that already have an item in spellReadyList, in spawn order; an entry's index is
	/// the sort prefix of that item's name, so the list and the child names must change together.
	/// </summary>
	private List<int> showingReadySpell = new List<int>(); 
	
	private SpellLevelReference spellLevelRef;
	
	/// <summary>
	/// Factory level copied in SetContent; it is both the level compared with each spell's
	/// spellFactoryReq and the count of ready plus creating spells the factory may hold.
	/// </summary>
	private int spellFactoryLevel = 1;
	
	private UILabel goldLabel;
	
	/// <summary>
	/// Shared by every button binding below and in later methods, so it only ever points at the
	/// button most recently wired.
	/// </summary>
	private UIButtonMessage btn;
	private UIButtonMessage btnPrevBarrack; 
	private UIButtonMessage btnNextBarrack;
	
	private UILabel creatingNumLabel; 
	private int numCreatingSpell;
	
	private Transform readySpell; 
	
	private int countReadySpell;
	private int countUsingSpell; 
	private string spellName; 
	
	private UITable barPanel; 
	
	private List<UIPopupInfo.BarType> barTypes;
	
	private SpellFactory spellFactory; 
	
	/// <summary>
	/// Must hold a SpellFactory when SetContent runs; the "as" cast there gives null for any other
	/// tile and the next line would then throw.
	/// </summary>
	public static TileObject selectedTile;

	private UILabel target;
	private UILabel targetInfo;
	private UILabel time;
	private UILabel timeInfo;
	private UILabel type;
	private UILabel typeInfo;
	
	private Transform infoBarRow;
	private Transform background;
	private UISlider progressRowBar;
	private UISprite icon;
	private UILabel label;

	public static UIPopupCreateSpells Instance { get; private set; }
	
	#region RANDOM PROPERTIES
	private int mFinishCreatingPrice;
	/// <summary>
	/// The backing field never holds the plain price: the setter stores value XOR
	/// BuildingReference.random and the getter XORs it again, and since XOR with the same key twice
	/// restores the value, a set followed by a get returns the number set as long as the key stays
	/// unchanged in between.
	/// </summary>
	private int finishCreatingPrice
	{
		get { return mFinishCreatingPrice ^ BuildingReference.random; }
		set { mFinishCreatingPrice = value ^ BuildingReference.random; }
	}
	#endregion
	/// <summary>
	/// Looks up the popup's widgets by child path and wires buttons by method name, so renaming a
	/// handler or moving a child in the prefab breaks the binding without a compile error. The
	/// creation queue section starts hidden; for language code 1 the TitleArabic object is used at
	/// a smaller scale than the regular title.
	/// </summary>
	public override void Init() {
		Instance = this;
		
		thisTransform = transform;
		
		createSpellPanel = thisTransform.Find("CreateSpellPanel");
		
		// Click close
		btn = transform.Find("BtnClose").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "CloseAll";
		
		creatingSpellList = createSpellPanel.Find("Top/AddSpellList").GetComponent<UIGrid>();   // Creating list
		spellReadyList = createSpellPanel.Find("SpellReadyList").GetComponent<UITable>();       // Ready list
		spellReadyNum = createSpellPanel.Find("Table/02_SpellReadyNum").gameObject.GetComponent<UILabel>(); 
		
		top = createSpellPanel.Find("Top"); 
		progressImage = top.Find("ProgressBar").GetComponent<UISlider>(); 
		
		finishNowGem = top.Find("TopRight/BtnFinishNow/Label").gameObject.GetComponent<UILabel>(); 
		
		btn = top.Find("TopRight/BtnFinishNow").GetComponent<UIButtonMessage>(); 
		btn.target = thisTransform.gameObject; 
		btn.functionName = "FinishCreating"; 
		
		btnPrevBarrack = createSpellPanel.Find("BtnPrev").GetComponent<UIButtonMessage>();
		btnPrevBarrack.target = this.gameObject;
		btnPrevBarrack.functionName = "GoToPrevBarrack"; 
		
		btnNextBarrack = createSpellPanel.Find("BtnNext").GetComponent<UIButtonMessage>();
		btnNextBarrack.target = gameObject;
		btnNextBarrack.functionName = "GoToNextBarrack";
		
		spellList = createSpellPanel.Find("SpellList").GetComponent<UITable>();

		NGUITools.SetActive(top.gameObject,false);
		
		barTypes = new List<UIPopupInfo.BarType>(); 
		
		// Setup title 
		if (Localization.GetLanguageCode() != 1) {
			thisTransform.Find("TitleBackground/Title").gameObject.SetActive(true); 
			thisTransform.Find("TitleBackground/TitleArabic").gameObject.SetActive(false); 
			title = thisTransform.Find("TitleBackground/Title").gameObject.GetComponent<StringProcessor>();
			title.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		} else {
			thisTransform.Find("TitleBackground/Title").gameObject.SetActive(false); 
			thisTransform.Find("TitleBackground/TitleArabic").gameObject.SetActive(true); 
			title = thisTransform.Find("TitleBackground/TitleArabic").gameObject.GetComponent<StringProcessor>();
			title.transform.localScale = new Vector3(0.45f, 0.45f, 0.45f);
		}

		title.gameObject.GetComponent<UILabel>().autoFontSize = false;
	}
	
	/// <summary>
	/// Both barrack buttons ask the unit training manager for a neighbouring barrack, -1 here and 1
	/// in GoToNextBarrack, then close this popup without animation and open the troop training
	/// popup for that object.
	/// </summary>
	void GoToPrevBarrack() {
		UIObjectInfo.Instance.currentObj = ((Director.Instance.currentScreen) as GameScreen).unitTrainingManager.GetNextBarrack(null, -1);
		CloseNoAnimation(false, true, false);
		UIManager.Instance.OpenPopupTrainTroops(UIObjectInfo.Instance.currentObj);
	}
	
	void GoToNextBarrack() {
		UIObjectInfo.Instance.currentObj = ((Director.Instance.currentScreen) as GameScreen).unitTrainingManager.GetNextBarrack(null, 1);
		CloseNoAnimation(false, true, false);
		UIManager.Instance.OpenPopupTrainTroops(UIObjectInfo.Instance.currentObj);
	}
	
	public void CloseAll() {
		UIPopup.Instance.CloseAll(); 
	}

	/// <summary>
	/// Order matters here: the factory's time labels and progress slider are bound before
	/// UpdateProgress so the factory's first refresh lands in this popup's widgets. The info pane,
	/// if one was made earlier, is hidden so the popup always reopens on the spell list.
	/// </summary>
	public void SetContent() { 
		btnPrevBarrack.gameObject.SetActive(false);
		btnNextBarrack.gameObject.SetActive(false);
		
		Open();
		NGUITools.SetActive(gameObject, true); 
		title.ProcessString("PopupCreateSpell_Title");
		
		if(spellInfoPane != null) {				
			NGUITools.SetActive(spellInfoPane.gameObject, false);
		}
		NGUITools.SetActive(createSpellPanel.gameObject, true);
		
		spellFactory = selectedTile as SpellFactory;
		spellFactory.totalTimeLabel = top.Find("TopRight/TotalTimeCountLabel").gameObject.GetComponent<UILabel>();
		spellFactory.creatingTimeLabel = top.Find("CreatingTimeLabel").gameObject.GetComponent<UILabel>();
		spellFactory.creatingProgressImage = progressImage;
		
		spellFactoryLevel = spellFactory.level; 
		
		UpdateCreatingSpellList();
		
		UpdateReadySpells();
		SetSpellUnits();
		
		spellFactory.UpdateProgress();
	}
	
	/// <summary>
	/// Repositions the ready-count table once the opening animation has finished and before the
	/// base callback runs.
	/// </summary>
	public override void HandleOpenPopupCallback() {
		createSpellPanel.Find("Table").GetComponent<UITable>().Reposition();
		
		base.HandleOpenPopupCallback();
	}
	
	/// <summary>
	/// Wires each spell tile's info and click buttons, fills its cost and star icons from the
	/// current spell level, and finishes by refreshing tile states. The spell type is parsed from
	/// the tile's name after RemoveSortCharacters; the child named COMING_SOON is skipped because
	/// its name holds no type.
	/// </summary>
	void SetSpellUnits() {
		NGUITools.SetActive(thisTransform.gameObject, true); 
		
		foreach(Transform spellTransform in spellList.children) {
			
			if(spellTransform.gameObject.name != "COMING_SOON") {
				btn = spellTransform.Find("BtnInfo").GetComponent<UIButtonMessage>();
				btn.target = gameObject; 
				btn.functionName = "ShowInfo";
				
				btn = spellTransform.GetComponent<UIButtonMessage>(); 
				btn.target = gameObject; 
				btn.functionName = "ClickSpell"; 
				
				currentSpellType = int.Parse(Utils.RemoveSortCharacters(spellTransform.gameObject.name));
				
				spellLevelRef = SpellLevelReference.Get(currentSpellType, UnitTrainingManager.GetUnitLevel(currentSpellType));
				
				spellTransform.Find("Info/Bottom/GoldLabel").GetComponent<UILabel>().text = spellLevelRef.buildCostElixir.ToString();
				Transform ts = spellTransform.Find("Info/StarIcons");
				ts.gameObject.SetActive(true);
				int spellLevel = UnitTrainingManager.GetUnitLevel(currentSpellType);
				// Stars are children named "1", "2" and so on, and one child is left out of the
				// loop. With maxLevel 5, current level 3 and six children, stars 1 to 3 end
				// active, 4 and 5 end inactive, and nothing above maxLevel is shown.
				for (int level = 1; level <= ts.childCount - 1; level++) {
					if (level <= spellLevelRef.spellRef.maxLevel) {
						NGUITools.SetActive(ts.Find(level.ToString()).gameObject, true);
						if (level <= spellLevel) {
							ts.Find(level.ToString()).gameObject.SetActive(true); 
						} else {
							ts.Find(level.ToString()).gameObject.SetActive(false); 
						}
					} else {
						NGUITools.SetActive(ts.Find(level.ToString()).gameObject, false);
					}
				}
			}
		}
		
		UpdateAvaiableSpellList();
	}
	
	/// <summary>
	/// Checks run in this order and the first failure returns: factory level below the spell's
	/// requirement, factory already full, then not enough water. Example: a level 2 factory with
	/// one ready and one creating spell counts 2 &gt;= 2 and shows the full message.
	/// </summary>
	public void ClickSpell(GameObject selectedSpell) {
		currentSpellType = int.Parse(Utils.RemoveSortCharacters(selectedSpell.name));
		spellLevelRef = SpellLevelReference.Get(currentSpellType, UnitTrainingManager.GetUnitLevel(currentSpellType));
		
		if(spellLevelRef.spellRef.spellFactoryReq > spellFactoryLevel) {
			UIVariables.AddVar("level", spellLevelRef.spellRef.spellFactoryReq.ToString());
			// Fly text cannot train
			HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_SpellFactoryRequired", true), Color.red, 0f, 2, false, 1, 0f, 0.5f); 

			return;
		}
		
		if(spellFactory.CountReadySpell() + spellFactory.CountCreatingSpell() >= spellFactoryLevel) {
			// Fly text cannot train
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_SpellFactoryFull"), Color.red, 0f, 2, false, 1, 0f, 0.5f); 
			return;
		}
		if(spellLevelRef.buildCostElixir > HUDUser.Instance.GetWater())
		{
			// Shortfall passed to the purchase popup: cost 15000 with 12000 water gives 3000,
			// which is also converted to a gem price; the spell is not queued on this path.
			int amount = spellLevelRef.buildCostElixir - HUDUser.Instance.GetWater(); 
			
			// Check if player has enough resources
			object[] objects = new object[7]{UIPopupPurchaseResource.Type.CREATE_SPELL, null, HUDUser.UseResource.WATER, UIShop.CalcResourceToGem(HUDUser.UseResource.WATER, amount), amount, spellFactory, spellLevelRef};
			UIPopup.Instance.ClosePopupConfirm(); 
			UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, null, objects);
		}
		else {
			AddSpellToCreatingList(spellLevelRef);
		}
	}
	
	/// <summary>
	/// Relies on currentSpellType already matching spellLevelRef.type, as ClickSpell sets it,
	/// because the row name and the count label use the field rather than the parameter. Both
	/// branches add the spell to the factory queue; the whole row list is rebuilt at the end by
	/// UpdateCreatingSpellList anyway.
	/// </summary>
	public void AddSpellToCreatingList(SpellLevelReference spellLevelRef) {
		if(!spellFactory.AlreadyInQueue(spellLevelRef)) {
			
			spellFactory.AddSpellToQueue(spellLevelRef);
			
			creatingSpellTransform = MyPoolManager.Spawn("UnitTraining", false, true, Vector3.zero); 
			// Ticks make the name unique while the "_" plus type suffix lets later code parse the
			// type back out.
			creatingSpellTransform.name = DateTime.Now.Ticks.ToString() + "_" + currentSpellType; 
			NGUITools.AddChildNoInstantiate(creatingSpellList.transform.gameObject, creatingSpellTransform.gameObject);
			creatingSpellTransform.localScale = new Vector3(1f,1f,1f);
			creatingSpellTransform.Find("UnitIcon").GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[spellLevelRef.type];
			
			btn = creatingSpellTransform.GetComponent<UIButtonMessage>();
			btn.target = gameObject; 
			btn.functionName = "CancelPurchase";
			btn.inputParams = new object[1]{creatingSpellTransform.gameObject}; 
			
			creatingNumLabel = creatingSpellTransform.Find("TrainingNumLabel").GetComponent<UILabel>(); 
			creatingNumLabel.text = spellFactory.GetNumCreatingSpell(spellFactory.GetSpellIndex(currentSpellType)) + "x";
		}
		// Already in queue - increase number
		else {
			spellFactory.AddSpellToQueue(spellLevelRef);
			int spellIndex; 
			List<Transform> childList = creatingSpellList.GetChildList(); 
			foreach(Transform creatingSpell in childList) {
				spellIndex = int.Parse(Utils.RemoveSortCharacters(creatingSpell.name)); 
				if(currentSpellType == spellIndex) {
					creatingNumLabel = creatingSpell.Find("TrainingNumLabel").gameObject.GetComponent<UILabel>(); 
					creatingNumLabel.text = spellFactory.GetNumCreatingSpell(spellFactory.GetSpellIndex(currentSpellType)) + "x"; 
				}
			}
		}
		NGUITools.SetActive(top.gameObject, true); 
		creatingSpellList.Reposition(); 
		
		// Water is deducted only after the queue holds the spell, and the price, tile states and
		// rows are refreshed from the new queue.
		HUDUser.Instance.DeductResource(HUDUser.UseResource.WATER, spellLevelRef.buildCostElixir);
		
		UpdateFinishNowPrice();
		UpdateAvaiableSpellList();
		UpdateCreatingSpellList();
	}
	
	/// <summary>
	/// DestroyImmediate removes the child at once so childCount drops each pass; a deferred destroy
	/// would leave the count unchanged and this loop would not end.
	/// </summary>
	void ClearCreatingList() { 
		while(creatingSpellList.transform.childCount > 0) {
			DestroyImmediate(creatingSpellList.transform.GetChild(0).gameObject);
		}
		creatingSpellList.Reposition(); 
	}
	
	/// <summary>
	/// Rebuilds the row list from scratch out of spellFactory.creatingSpellQueue, one row per queue
	/// entry, each labelled with the queued count for its type. An empty queue hides the top
	/// section and stops the factory's popup tween.
	/// </summary>
	void UpdateCreatingSpellList() {
		
		// Clear creating list first
		ClearCreatingList();
		
		if(spellFactory.CountCreatingSpell() > 0) {
		
			foreach(SpellLevelReference spellLevelRef in spellFactory.creatingSpellQueue) {
				// Add 
				creatingSpellTransform = MyPoolManager.Spawn("UnitTraining", false, true, Vector3.zero); 
				creatingSpellTransform.name = DateTime.Now.Ticks.ToString() + "_" + spellLevelRef.type;
				NGUITools.AddChildNoInstantiate(creatingSpellList.transform.gameObject, creatingSpellTransform.gameObject);
				creatingSpellTransform.localScale = new Vector3(1f,1f,1f);
				// Unlike rows added in AddSpellToCreatingList, rebuilt rows get a 180 degree Z
				// rotation.
				creatingSpellTransform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 180f));
				
				creatingSpellTransform.Find("UnitIcon").GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[spellLevelRef.type];
				
				btn = creatingSpellTransform.GetComponent<UIButtonMessage>();
				btn.target = gameObject; 
				btn.functionName = "CancelPurchase";
				btn.inputParams = new object[1]{creatingSpellTransform.gameObject}; 
				
				creatingNumLabel = creatingSpellTransform.Find("TrainingNumLabel").GetComponent<UILabel>(); 
				creatingNumLabel.text = spellFactory.GetNumCreatingSpell(spellFactory.GetSpellIndex(spellLevelRef.type)) + "x";
			}
			NGUITools.SetActive(top.gameObject, true); 
			creatingSpellList.Reposition(); 
		} else { 
			HideCreatingSpellList(); 
		}
	}
	
	/// <summary>
	/// Does not cancel anything itself: it resolves the row's spell type from the button's stored
	/// GameObject and opens the CANCEL_SPELL confirmation with that row and the level reference.
	/// </summary>
	public void CancelPurchase(UIButtonMessage button) {
		
		currentSpellType = int.Parse(Utils.RemoveSortCharacters(((GameObject)button.inputParams[0]).name));
		SpellLevelReference spellLevelRef = SpellLevelReference.Get(currentSpellType, UnitTrainingManager.GetUnitLevel(currentSpellType));
		
			
		UIPopup.Instance.ClosePopupNotEnough();
		UIPopup.Instance.SetContent(UIPopup.PopupType.CANCEL_SPELL, null, new object[2]{(GameObject)button.inputParams[0], spellLevelRef});
	}

	
	/// <summary>
	/// Returns without refunding when nothing of this type is queued. Otherwise it removes one from
	/// the factory queue, updates or drops the row, and refunds half the cost with integer
	/// division, so 15000 returns 7500 and 15001 also returns 7500.
	/// </summary>
	public void DoCancelPurchase(GameObject creatingSpell, SpellLevelReference spellLevelRef) {
		
		numCreatingSpell = spellFactory.GetNumCreatingSpell(spellFactory.GetSpellIndex(spellLevelRef.type));
		if(numCreatingSpell <= 0) {
			return; 
		}
		
		spellFactory.RemoveSpellFromQueue(spellLevelRef);
		
		RemoveCreatingSpell(creatingSpell, spellLevelRef); 
		
		HUDUser.Instance.AddResource(HUDUser.UseResource.WATER, spellLevelRef.buildCostElixir/2, false);
		
		// Update avaiale spell list
		UpdateAvaiableSpellList();
	}
	
	/// <summary>
	/// With a null row it searches the list by spellLevelRef.type, and the last matching row wins.
	/// The type and level reference are then recomputed from the row's name, so a null
	/// spellLevelRef is fine whenever a row is passed. The row shows the remaining count, or is
	/// destroyed when none remain.
	/// </summary>
	void RemoveCreatingSpell(GameObject creatingSpell, SpellLevelReference spellLevelRef) {
		
		if(creatingSpell == null) {
			List<Transform> childList = creatingSpellList.GetChildList(); 
			for(int i=0; i<childList.Count; i++) {
				if(int.Parse(Utils.RemoveSortCharacters(childList[i].name)) == spellLevelRef.type) {
					creatingSpell = childList[i].gameObject; 
				}
			}
		}
		
		currentSpellType = int.Parse(Utils.RemoveSortCharacters(creatingSpell.name));
		spellLevelRef = SpellLevelReference.Get(currentSpellType, UnitTrainingManager.GetUnitLevel(currentSpellType));
		
		numCreatingSpell = spellFactory.GetNumCreatingSpell(spellFactory.GetSpellIndex(currentSpellType));
		
		if(numCreatingSpell > 0) {
			creatingSpell.transform.Find("TrainingNumLabel").gameObject.GetComponent<UILabel>().text = numCreatingSpell + "x"; 
		} else {
			DestroyImmediate(creatingSpell);
			creatingSpellList.Reposition(); 
		}
		
		if(spellFactory.CountCreatingSpell() <= 0) {
			NGUITools.SetActive(top.gameObject, false); 
		}
		
		UpdateAvaiableSpellList();
	}

	/// <summary>
	/// Zeroing the tween's duration and dropping the factory's reference comes before hiding the
	/// top section.
	/// </summary>
	public void HideCreatingSpellList() { 
		if(spellFactory.popupTween != null) {
			spellFactory.popupTween.duration = 0;
			spellFactory.popupTween = null;
		}
		NGUITools.SetActive(top.gameObject, false);
	}
	/// <summary>
	/// Expects at least one row in the list; it passes the first row with a null reference, which
	/// RemoveCreatingSpell rebuilds from the row's name.
	/// </summary>
	public void RemoveCurrentCreatingSpell() {	
		List<Transform> childList = creatingSpellList.GetChildList(); 
		RemoveCreatingSpell(childList[0].gameObject, null); 
	}
	/// <summary>
	/// Returns from the spell info pane to the spell list and repositions the lists, since they
	/// were laid out while hidden. spellInfoPane must exist, so this follows a ShowInfo call.
	/// </summary>
	public void Back() {
		title.ProcessString("PopupCreateSpell_Title");
		NGUITools.SetActive(spellInfoPane.gameObject, false);
		NGUITools.SetActive(createSpellPanel.gameObject, true);
		UpdateAvaiableSpellList();
		creatingSpellList.Reposition(); 
		spellReadyList.Reposition(); 
	}
	
	public void UpdateUnitInfo(bool isReload = false)
	{
	}
	
	/// <summary>
	/// Ignored while any popup is animating or closing. With enough gems it charges
	/// finishCreatingPrice, logs any exception from charging or tracking, and goes on; without
	/// enough it opens the treasure shop and stops.
	/// </summary>
	void FinishCreating() {
		
		if(Global.isAnimatingPopup || Global.isClosingPopup) {
			return; 	
		}
		
		// Check if enough gem
		if(HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, finishCreatingPrice))
		{
			try
			{
				HUDUser.Instance.DeductResource(HUDUser.UseResource.GEM, finishCreatingPrice);
				GemTracking.AddGemUsed(GemTracking.CREATE_SPELL_INSTANT, finishCreatingPrice, HUDUser.Instance.GetGem());
			}
			catch (ArgumentNullException e)
			{
				Debug.LogError("ArgumentNullException " + e.ToString());
			}
			catch (Exception e1)
			{
				Debug.LogError("Second ArgumentNullException " + e1.ToString());
			}

			ClearCreatingList(); 

			// Reset info label 
			UpdateUnitInfo();
		} 
		else
		{
			UIPopup.Instance.SetContent(UIPopup.PopupType.OPEN_SHOP_TREASURE);
			return;
		}
		
		// Check if cancel popup open
		Popup cancelPopup = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.CANCEL_SPELL); 
		// Close popup confirm
		if(cancelPopup != null) {
			cancelPopup.CloseNoAnimation(false, true, false);
		} 
		
		spellFactory.FinishNow(); 
		
		UpdateReadySpells();
		
		HideCreatingSpellList();
		
		UpdateAvaiableSpellList(); 
	}
	
	/// <summary>
	/// Adds an item for each spell type with a stock above zero and updates counts and stars on
	/// items already shown; items for types whose stock has gone to zero are not removed here.
	/// Language code 1 sets the count table to descending order, other codes to ascending.
	/// </summary>
	public void UpdateReadySpells() {
		countReadySpell = spellFactory.CountReadySpell(); 
		spellReadyNum.text = Utils.GetCorrectString(countReadySpell, spellFactoryLevel);
		if (Localization.GetLanguageCode() != 1) {
			createSpellPanel.Find("Table").GetComponent<UITable>().order = UITable.Order.Ascending; 
		} else {
			createSpellPanel.Find("Table").GetComponent<UITable>().order = UITable.Order.Descending; 
		}
		
		createSpellPanel.Find("Table").GetComponent<UITable>().Reposition(); 
		
		int index = 0;
		
		// Loops over spell type values 16 through 20 inclusive.
		for(int spellType = 16; spellType < 21; spellType++) {
			if (UnitTrainingManager.GetUnit(spellType) > 0) {
				spellLevelRef = SpellLevelReference.Get(spellType, UnitTrainingManager.GetUnitLevel(spellType));
				index = showingReadySpell.IndexOf(spellLevelRef.type);
				if(index < 0) {
					// Add to showing list
					readySpell = MyPoolManager.Spawn("SpellReadyItem", false, true, Vector3.zero);
					// Sort prefix from the list's size before the add, so the first item gets
					// prefix 0 and stays findable at index 0 of showingReadySpell.
					readySpell.name = Utils.GetSortCharacters(showingReadySpell.Count) + "_" + spellLevelRef.type; 
					NGUITools.AddChildNoInstantiate(spellReadyList.gameObject, readySpell.gameObject);
					readySpell.localPosition = new Vector3(readySpell.localPosition.x, readySpell.localPosition.y, 0);
					readySpell.Find("SpellIcon").GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[spellLevelRef.type];
					showingReadySpell.Add(spellLevelRef.type); 
					
					// After the add, Count 1 hides "10_EmptyItem", Count 2 hides "11_EmptyItem",
					// and so on, one placeholder per shown item.
					spellReadyList.transform.Find((9 + showingReadySpell.Count) + "_EmptyItem").gameObject.SetActive(false); 
				} else {
					readySpell = spellReadyList.transform.Find(Utils.GetSortCharacters(index) + "_" + spellLevelRef.type);
				}
				
				// Update count 
				readySpell.Find("NumLabel").GetComponent<UILabel>().text = UnitTrainingManager.GetUnit(spellType) + "x";
				
				// Reposition
				spellReadyList.Reposition(); 
				
				Transform ts = readySpell.Find("StarIcons");
				int spellLevel = UnitTrainingManager.GetUnitLevel(spellLevelRef.type);
				for (int level = 1; level <= ts.childCount - 1; level++) {
					if (level <= spellLevelRef.spellRef.maxLevel) {
						NGUITools.SetActive(ts.Find(level.ToString()).gameObject, true);
						if (level <= spellLevel) {
							ts.Find(level.ToString()).gameObject.SetActive(true); 
						} else {
							ts.Find(level.ToString()).gameObject.SetActive(false); 
						}
					} else {
						NGUITools.SetActive(ts.Find(level.ToString()).gameObject, false);
					}
				}
			}
		}
		spellReadyList.Reposition(); 
	}
	
	/// <summary>
	/// Remaining time is divided by 1000 and truncated, so 125500 becomes 125 before the gem
	/// conversion. The label changes only when the text differs and the price is above zero, so a
	/// zero price leaves the old number showing.
	/// </summary>
	public void UpdateFinishNowPrice() { 
		finishCreatingPrice = UIShop.CalcTimeToGem((int) (spellFactory.totalTimeLeftSecond/1000d)); 
		if(finishCreatingPrice.ToString() != finishNowGem.text) {
			if(finishCreatingPrice > 0) {
				finishNowGem.text = finishCreatingPrice.ToString(); 
			}
		}
	}
	
	/// <summary>
	/// Unbinds the factory's labels, tweens and progress slider from this popup so the factory
	/// stops writing into its widgets after close; runs before the base close.
	/// </summary>
	public override void ClosePopup(){
		spellFactory.totalTimeLabel = null;
		spellFactory.creatingTimeLabel = null;
		
		LeanTween.cancel(spellFactory.creatingProgressImage.gameObject);
		spellFactory.creatingProgressImage = null;
		spellFactory.popupTween = null;
		
		base.ClosePopup();
	}
	
	/// <summary>
	/// The back action leaves the info pane first and closes the popup only from the spell list.
	/// </summary>
	public void ClosePopupByBtnBack() {
		if(spellInfoPane != null && spellInfoPane.gameObject.activeSelf) {
			Back();
		} else {
			ClosePopup();
		}
	}
	
	/// <summary>
	/// Repaints every spell tile from the factory's counts and the player's water. Tiles above the
	/// factory level are greyed and show the required level instead of their info. Available tiles
	/// show the cost in red when water is short, and are greyed when ready plus creating spells
	/// reach spellFactory.reference.maxUnitQueue.
	/// </summary>
	public void UpdateAvaiableSpellList() {
		// Update finish now price
		UpdateFinishNowPrice();
		
		countReadySpell = spellFactory.CountReadySpell(); 
		countUsingSpell = spellFactory.CountCreatingSpell() + countReadySpell; 
		spellReadyNum.text = Utils.GetCorrectString(countReadySpell, spellFactoryLevel); 
		
		if (Localization.GetLanguageCode() != 1) {
			createSpellPanel.Find("Table").GetComponent<UITable>().order = UITable.Order.Ascending; 
		} else {
			createSpellPanel.Find("Table").GetComponent<UITable>().order = UITable.Order.Descending; 
		}
		
		createSpellPanel.Find("Table").GetComponent<UITable>().Reposition(); 
		
		for(int i=0; i<spellList.transform.childCount; i++) {
			Transform spellTransform = spellList.transform.GetChild(i);
			
			if(spellTransform.gameObject.name != "COMING_SOON") {
				currentSpellType = int.Parse(Utils.RemoveSortCharacters(spellTransform.gameObject.name));
				spellLevelRef = SpellLevelReference.Get(currentSpellType, UnitTrainingManager.GetUnitLevel(currentSpellType));
				spellFactoryReq = spellLevelRef.spellRef.spellFactoryReq; 
				
				goldLabel = spellTransform.Find("Info/Bottom/GoldLabel").gameObject.GetComponent<UILabel>();
				// Reset to black on each pass so a tile that became affordable loses the red set
				// earlier.
				goldLabel.color = Color.black; 
				
				Transform numTransform = spellTransform.Find("Info/Num");
				numTransform.GetComponent<UILabel>().text = string.Empty;
				
				if(spellFactory.GetNumCreatingSpell(spellFactory.GetSpellIndex(currentSpellType)) > 0) {
					numTransform.GetComponent<UILabel>().text = spellFactory.GetNumCreatingSpell(spellFactory.GetSpellIndex(currentSpellType)) + "x";
				} else {
					numTransform.GetComponent<UILabel>().text = string.Empty;
				}
				
				if(spellFactoryReq > spellFactoryLevel) {
					NGUITools.SetActive(spellTransform.Find("Info").gameObject, false); 
					NGUITools.SetActive(spellTransform.Find("Label").gameObject, true); 
					GrayScale.SetGrayScale(spellTransform.gameObject, true); 
					
					UIVariables.AddVar("level", spellFactoryReq.ToString()); 
					spellTransform.Find("Label").GetComponent<StringProcessor>().ProcessString("PopupCreateSpell_RequiredLevel");
				} else {
					GrayScale.SetNormal(spellTransform.gameObject, true); 
					
					NGUITools.SetActive(spellTransform.Find("Label").gameObject, false); 
					NGUITools.SetActive(spellTransform.Find("Info").gameObject, true);
					if(spellLevelRef.buildCostElixir > HUDUser.Instance.GetWater()) {
						goldLabel.color = Color.red; 
					} 
					if (countUsingSpell >= spellFactory.reference.maxUnitQueue) {
						GrayScale.SetGrayScale(spellTransform.gameObject, true); 
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The parameter is the info button, so the spell type comes from its parent tile's name. The
	/// panel prefab is loaded and added only the first time and reused after that; its bar rows are
	/// destroyed and respawned on each call.
	/// </summary>
	public void ShowInfo(GameObject gameObject) {
		if(spellInfoPane == null) {
			spellInfoPane = NGUITools.AddChild(base.gameObject, Resources.Load(Global.uiPrefabPath + "Popup/UnitInfoPanel")as GameObject).transform;
			spellInfoPane.name = "SpellInfoPanel"; 
		}
		
		btn = spellInfoPane.Find("BtnBack").GetComponent<UIButtonMessage>(); 
		btn.target = thisTransform.gameObject; 
		btn.functionName = "Back"; 
		
		barPanel = spellInfoPane.Find("BarPanel").gameObject.GetComponent<UITable>();
		foreach (Transform child in barPanel.children) {
			DestroyImmediate(child.gameObject);
		}
		
		// Detail
		Transform detailPanel = spellInfoPane.Find ("DetailArab");
		
		targetInfo = detailPanel.Find("03_Targets/Info").GetComponent<UILabel>(); 
		target = detailPanel.Find("03_Targets/Title").GetComponent<UILabel>(); 
		timeInfo = detailPanel.Find("05_TrainingTime/Info").GetComponent<UILabel>(); 
		time = detailPanel.Find("05_TrainingTime/Title").GetComponent<UILabel>(); 
		typeInfo = detailPanel.Find("02_DamageType/Info").GetComponent<UILabel>(); 
		type = detailPanel.Find("02_DamageType/Title").GetComponent<UILabel>(); 
		
		detailPanel.Find("01_FavoriteTarget").gameObject.SetActive(false);
		detailPanel.Find("04_HousingSpace").gameObject.SetActive(false);
		detailPanel.Find("06_MovementSpeed").gameObject.SetActive(false);
		detailPanel.GetComponent<UITable>().Reposition();
		
		spellInfoPane.Find("DetailBackground").GetComponent<EnvelopContent>().Execute();
		
		createSpellPanel.gameObject.SetActive(false);
		spellInfoPane.gameObject.SetActive(true); 
		
		spellName = Utils.RemoveSortCharacters(gameObject.transform.parent.gameObject.name);
		
		currentSpellType = int.Parse(spellName);
	
		spellLevelRef = SpellLevelReference.Get(currentSpellType, UnitTrainingManager.GetUnitLevel(currentSpellType));
		
		UIVariables.AddVar("spellName", Localization.instance.Get(((SpellReference.Type)currentSpellType).ToString().ToUpper()+"_NAME", false)); 
		UIVariables.AddVar("level", UnitTrainingManager.GetUnitLevel(currentSpellType).ToString()); 
		title.ProcessString("PopupCreateSpell_SpellInfoTitle");
		
		spellInfoPane.Find("Icon").gameObject.GetComponent<UISprite>().spriteName = SoldierReference.unitFullSpriteName[spellLevelRef.type]; 
		
		SpellReference spellRef = spellLevelRef.spellRef;
		
		// Both branches write the same texts; for language code 1 the headings go into the Title
		// labels and the values into the Info labels, and other codes get the reverse.
		if (Localization.GetLanguageCode() != 1) {
			if (currentSpellType == 16) {
				typeInfo.text = Localization.instance.Get("PopupCreateSpell_SpellInfo_DamageTypeLabel", false);
			} else if (currentSpellType == 17) {
				typeInfo.text = Localization.instance.Get("PopupCreateSpell_SpellInfo_HealTypeLabel", false);
			} else {
				typeInfo.text = Localization.instance.Get("PopupCreateSpell_SpellInfo_EffectTypeLabel", false);
			}
			timeInfo.text = Localization.instance.Get("PopupCreateSpell_SpellInfo_TimeToCreate", false);
			targetInfo.text = Localization.instance.Get("PopupCreateSpell_SpellInfo_Targets", false);
			type.text = Localization.instance.Get("DamageType_AREA_SPLASH", false);
			time.text = spellRef.createTimeMin + Localization.instance.Get("Time_Minute", false);
			target.text = Localization.instance.Get("TargetType_TOTAL", false);
			if (currentSpellType == 19) {
				target.text = Localization.instance.Get("TargetType_GROUND", false);
			}
		} else {
			if (currentSpellType == 16) {
				type.text = Localization.instance.Get("PopupCreateSpell_SpellInfo_DamageTypeLabel", false);
			} else if (currentSpellType == 17) {
				type.text = Localization.instance.Get("PopupCreateSpell_SpellInfo_HealTypeLabel", false);
			} else {
				type.text = Localization.instance.Get("PopupCreateSpell_SpellInfo_EffectTypeLabel", false);
			}
			time.text = Localization.instance.Get("PopupCreateSpell_SpellInfo_TimeToCreate", false);
			target.text = Localization.instance.Get("PopupCreateSpell_SpellInfo_Targets", false);
			typeInfo.text = Localization.instance.Get("DamageType_AREA_SPLASH", false);
			timeInfo.text = spellRef.createTimeMin + Localization.instance.Get("Time_Minute", false);
			targetInfo.text = Localization.instance.Get("TargetType_TOTAL", false);
			if (currentSpellType == 19) {
				targetInfo.text = Localization.instance.Get("TargetType_GROUND", false);
			}
		}
		
		spellInfoPane.Find("DirectionBackground/DirectionLabel").GetComponent<UILocalize>().SetText("Spell_" + ((SpellReference.Type)spellRef.type).ToString().ToUpper());
		
		// Despite its name this is the reference at the spell's maximum level, so each bar
		// compares the current level's value with the max-level value, for example totalEffect 300
		// against 600.
		SpellLevelReference curSpellLevelRef = SpellLevelReference.Get(currentSpellType, spellLevelRef.spellRef.maxLevel);
		barTypes = UIPopupInfo.GetSpellBarTypes(currentSpellType);
		// Declared outside the loop, so a bar type the switch does not handle reuses the values
		// from the previous row, or 0 for the first row.
		int maxValue = 0; 
		int curValue = 0; 
		for(int i=0; i<barTypes.Count; i++) {
			infoBarRow = MyPoolManager.Spawn("InfoBarRow", false, true, Vector3.zero); 
			infoBarRow.name = i + "_" + barTypes[i].ToString();
			NGUITools.AddChildNoInstantiate(barPanel.transform.gameObject, infoBarRow.gameObject);
			
			background = infoBarRow.Find("Background");
			NGUITools.SetActive(infoBarRow.Find("ProgressBarAdd").gameObject, false);
			progressRowBar = infoBarRow.Find("ProgressBar").GetComponent<UISlider>(); 
			icon = infoBarRow.Find("Icon").GetComponent<UISprite>(); 
			label = infoBarRow.Find("Label").gameObject.GetComponent<UILabel>();
			
			icon.spriteName = UIPopupInfo.iconArray[((int)barTypes[i])];
			UIVariables.AddVar("connectCharacter",string.Empty);
			UIVariables.AddVar("secondValue",string.Empty);
			switch(barTypes[i]) {
			case UIPopupInfo.BarType.TOTAL_DAMAGE:
				maxValue = curSpellLevelRef.totalEffect;
				curValue = spellLevelRef.totalEffect;
				break;
			case UIPopupInfo.BarType.COST_WATER:
				maxValue = curSpellLevelRef.buildCostElixir; 
				curValue = spellLevelRef.buildCostElixir; 
				break;
			case UIPopupInfo.BarType.TOTAL_HEAL: 
				maxValue = curSpellLevelRef.totalEffect; 
				curValue = spellLevelRef.totalEffect; 
				break;
			case UIPopupInfo.BarType.DAMAGE_BOOST: 
				maxValue = curSpellLevelRef.damageBoost; 
				curValue = spellLevelRef.damageBoost; 
				break;
			case UIPopupInfo.BarType.SPEED_BOOST:
				maxValue = curSpellLevelRef.speedBoost; 
				curValue = spellLevelRef.speedBoost; 
				break;
			case UIPopupInfo.BarType.REGEN_TIME_spell:
			case UIPopupInfo.BarType.SPELL_DURATION:
				maxValue = curSpellLevelRef.duration; 
				curValue = spellLevelRef.duration; 
				break;
			}
			
			UIVariables.AddVar("firstValue",curValue.ToString());
			UIVariables.AddVar("secondValue",string.Empty);
			UIVariables.AddVar("connectCharacter",string.Empty);
			label.text = StringProcessor.GetProcessString("InfoBarRow_" + barTypes[i].ToString().ToUpper(), true);
			progressRowBar.sliderValue = Utils.GetBarWidth(curValue, maxValue);
		}
		barPanel.Reposition();
	}
	
	/// <summary>
	/// Does nothing before Init sets thisTransform. Ready items are destroyed in reverse by
	/// rebuilding each name from its index and stored type, then the list is cleared and the
	/// placeholders are shown again so the next opening starts from empty slots before the popup
	/// returns to the pool.
	/// </summary>
	public override void Destroy() {
		if(thisTransform != null) {
			for(int i=showingReadySpell.Count-1; i>=0; i--) {
				DestroyImmediate(spellReadyList.transform.Find(Utils.GetSortCharacters(i) + "_" + showingReadySpell[i]).gameObject);
			}
			showingReadySpell.Clear(); 
			spellReadyList.Reposition();
			
			// Reset empty bottom
			for (int i = 0; i < spellReadyList.transform.childCount; ++i) {
				NGUITools.SetActive(spellReadyList.transform.Find((10 + i) + "_EmptyItem").gameObject, true);
			}
			
			MyPoolManager.Despawn(thisTransform, 0f);
		}
	}
	
	/// <summary>
	/// Same test as ClickSpell's capacity check: a level 3 factory with two ready and one creating
	/// spell counts 3 &gt;= 3 and is full.
	/// </summary>
	public bool HerbalistShopIsFull() {
		
		if(spellFactory.CountReadySpell() + spellFactory.CountCreatingSpell() >= spellFactoryLevel) {
			//  Full 
			return true;
		}
		
		return false; 
	}
}
