/*
 * Holds the player's gold, water, dark water, gems, level, experience, trophies, storage caps and
 * shield times, and keeps the HUD counters in step with them. Each int is stored XORed with its
 * own random mask, and most setters and adders draw a fresh mask. Resource changes go through
 * AddResource or DeductResource, which change the stored value and add the same amount to a
 * per-resource pool. Update hands each nonzero pool to UpdateDisplayGold, Water or DarkWater,
 * which tween the slider and label with LeanTween until the Complete callback clears the animating
 * flag. Awake must run before the getters are used, and Init before any display method. Save,
 * LoadData, SaveShield and LoadShield convert the state to and from JSON.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Boomlagoon.JSON;
using GameAnalyticsSDK;

/// <summary>
/// Awake stores this object in the static Instance, so if two of these exist, the one whose Awake
/// ran last is the one other code and the tween callbacks reach.
/// </summary>
public class HUDUser : MonoBehaviour {
	/// <summary>
	/// Currency kinds used for prices and storage. GEM has no storage cap, so IsMaxResource and
	/// StoragesAreFull return false for it, CheckEnoughStorage returns true, and
	/// GetMaxResourceCapacity returns 0.
	/// </summary>
	public enum UseResource {
		GOLD,
		WATER,
		GEM,
		DARK_WATER
	}

	/// <summary>
	/// Source of every mask. Next() returns values from 0 up to int.MaxValue - 1, so a mask never
	/// has the sign bit set, and a masked field has the same sign as the value it hides.
	/// </summary>
	System.Random random;
	//--------------------------GOLD--------------------
	private int gold;
	/// <summary>
	/// Each value field is kept XORed with its paired Random field and is meant to be read through
	/// its getter. For example, gold 500 with mask 12345 is stored as 500 ^ 12345, and GetGold XORs
	/// it back to 500.
	/// </summary>
	private int goldRandom;
	//--------------------------GEM--------------------
	private int gem;
	private int gemRandom;
	//--------------------------WATER--------------------
	private int water;
	private int waterRandom;
	//--------------------------DARK_WATER--------------------
	private int darkWater;
	private int darkWaterRandom;
	//--------------------------TROPHIES--------------------
	private int trophies = 1000;
	private int trophiesRandom;
	//--------------------------LEVEL--------------------
	private int level;
	private int levelRandom;
	//--------------------------EXP--------------------
	private int exp;
	private int expRandom;
	//--------------------------MAX GOLD CAPACITY--------------------
	private int maxGoldCapacity = 1000;
	private int maxGoldCapacityRandom;
	//--------------------------MAX WATER CAPACITY--------------------
	private int maxWaterCapacity = 1000;
	private int maxWaterCapacityRandom;
	//--------------------------MAX DARK_WATER CAPACITY--------------------
	private int maxDarkWaterCapacity = 0;
	private int maxDarkWaterCapacityRandom;
	
	/// <summary>
	/// LoadData raises any loaded value below 1 to 1.
	/// </summary>
	private int townHallLevel = 1;
	private int townHallLevelRandom;
	/// <summary>
	/// Set true when the level-up banner starts in AddExperience and set false in
	/// FinishLevelUpAnimation.
	/// </summary>
	public bool isAnimateLevelUp;
	
	public string facebookId = string.Empty;

	public DateTime? endLeagueTime;

	private int mCurrentLeague;

	/// <summary>
	/// Stored XORed with BuildingReference.random. XOR undoes itself, so the getter returns what
	/// the setter received as long as that shared value does not change in between.
	/// </summary>
	public int currentLeague
	{
		get{ return mCurrentLeague ^ BuildingReference.random; }
		set{ mCurrentLeague = value ^ BuildingReference.random; }
	}

	public int isPromote;
	
	private float goldElapsedSeconds;
	private float waterElapsedSeconds;
	private float darkWaterElapsedSeconds;
	
	/// <summary>
	/// startExpTime is reset whenever an exp tween starts. ChangeExpValue turns the time since then
	/// into expT, a fraction of updateDuration.
	/// </summary>
	private float startExpTime;
	private float expT;
	
	/// <summary>
	/// tempExp is the number the exp label counts from. tempUpdateExp is the last number the label
	/// showed, so a new exp tween picks up where the label stands.
	/// </summary>
	private int tempExp;
	private int tempUpdateExp;
	
	/// <summary>
	/// Null means no active shield. Save writes it as the literal string "null".
	/// </summary>
	private DateTime? shieldActiveTime;
	/// <summary>
	/// Three cooldown slots indexed by shield type 0 to 2. Any other index throws
	/// IndexOutOfRangeException in the getter and the setter.
	/// </summary>
	private DateTime?[] shieldEndCooldownTime = new DateTime?[3];
	
	private int tempGem = 0;
	/// <summary>
	/// The gem count currently shown. Gem tweens start from it, and LoadData seeds it with the
	/// loaded count.
	/// </summary>
	public float tempUpdateGem;
	private float startGemTime;
	private float gemT;
	
	/// <summary>
	/// Length in seconds of the resource, gem and exp tweens. The level-up banner uses its own
	/// fixed timings.
	/// </summary>
	private float updateDuration = 1.5f;
	private float delayAnimateTextSecond = 0.07f;
	
	public static HUDUser Instance;

	/// <summary>
	/// Cached by Init. It decides whether the display methods touch FightUIManager's widgets or
	/// UIManager's.
	/// </summary>
	private bool isFightScreen = false;
	
	/// <summary>
	/// The slider and label widgets are chosen in Init. Every gold, water and dark water display
	/// method reads them, so calling one before Init throws NullReferenceException.
	/// </summary>
	private UISlider tempGoldSlider;
	private UILabel tempGoldLabel;
	
	private UISlider tempWaterSlider;
	private UILabel tempWaterLabel;
	
	private UISlider tempDarkWaterSlider;
	private UILabel tempDarkWaterLabel;
	
	/// <summary>
	/// Unlike the other widgets, UpdateGemChange picks this one fresh on every call.
	/// </summary>
	private UILabel tempGemLabel;

	/// <summary>
	/// The fade added to the level-up banner while a chapter runs. Its onFinished handler destroys
	/// it and sets this field back to null.
	/// </summary>
	private TweenAlpha tutorialFadeOut;

	private int mLayout;
	/// <summary>
	/// Values of 0 or below are stored as 1. For example, layout = -3 makes the getter return 1, so
	/// Save never writes a layout below 1.
	/// </summary>
	public int layout
	{
		get{ return mLayout ^ BuildingReference.random; }
		set{
			if(value <= 0)
				mLayout = 1 ^ BuildingReference.random;
			else
				mLayout = value ^ BuildingReference.random;
		}
	}

	/// <summary>
	/// Set true by LoadData when the loaded data had no "layout" key.
	/// </summary>
	public bool initFirstLayout;

	#region AWAKE AND INIT
	/// <summary>
	/// Runs once per object before Init. If InitRandomNumbers ran a second time, it would XOR
	/// already-masked fields with new masks and drop the old ones, and every decoded value would
	/// change.
	/// </summary>
	void Awake () {
		Instance = this;
		InitRandomNumbers();
	}
	
	/// <summary>
	/// Call this after the current screen's UI exists. It clears the animating flags and pools so
	/// that amounts pending from an earlier screen do not animate here, and it binds the widgets
	/// for this screen.
	/// </summary>
	public void Init(){
		isFightScreen = Director.Instance.IsFightScreen();
		
		isAnimatingGold = false;
		isAnimatingWater = false;
		isAnimatingDarkWater = false;
		isAnimateLevelUp = false;
		
		goldPool = 0;
		waterPool = 0;
		darkWaterPool = 0;
		
		// Fight screens use FightUIManager.fightScript's widgets. Every other screen uses
		// UIManager's.
		if(isFightScreen){
			tempGoldSlider = FightUIManager.Instance.fightScript.goldSlider;
			tempGoldLabel = FightUIManager.Instance.fightScript.goldLabel;
			
			tempWaterSlider = FightUIManager.Instance.fightScript.waterSlider;
			tempWaterLabel = FightUIManager.Instance.fightScript.liquidLabel;
			
			tempDarkWaterSlider = FightUIManager.Instance.fightScript.darkWaterSlider;
			tempDarkWaterLabel = FightUIManager.Instance.fightScript.darkLiquidLabel;
		}
		else{
			tempGoldSlider = UIManager.Instance.goldSlider;
			tempGoldLabel = UIManager.Instance.goldLabel;
			
			tempWaterSlider = UIManager.Instance.waterSlider;
			tempWaterLabel = UIManager.Instance.liquidLabel;
			
			tempDarkWaterSlider = UIManager.Instance.darkWaterSlider;
			tempDarkWaterLabel = UIManager.Instance.darkLiquidLabel;
		}
		
	}
	#endregion
	
	/// <summary>
	/// Runs every frame. For each resource with a pending pool and no running animation, it copies
	/// the pool into hold and starts one animation. UpdateDisplay subtracts only that copied
	/// amount, so changes that arrive mid-animation wait in the pool for the next round. Example:
	/// +300 gold starts animating, then +200 more arrives and the pool holds 200. Once
	/// CompleteGoldUpdate clears the flag, the next frame animates the 200.
	/// </summary>
	void Update () {
		if(goldPool != 0 && !isAnimatingGold)
		{
			isAnimatingGold = true;
			holdGold = goldPool;
			UpdateDisplayGold(holdGold);
		}
		
		if(waterPool != 0 && !isAnimatingWater)
		{
			isAnimatingWater = true;
			holdWater = waterPool;
			UpdateDisplayWater(holdWater);
		}
		
		if(darkWaterPool != 0 && !isAnimatingDarkWater)
		{
			isAnimatingDarkWater = true;
			holdDarkWater = darkWaterPool;
			UpdateDisplayDarkWater(holdDarkWater);
		}
	}	

	#region Update animation check
	/// <summary>
	/// displayGold is the number the label shows and moves during a tween. finalDisplayGold is the
	/// tween's target. goldPool is the change not yet animated, and holdGold is the amount Update
	/// handed over.
	/// </summary>
	private int displayGold;
	private int finalDisplayGold;
	private int goldPool;
	public bool isAnimatingGold;
	private int holdGold;
	

	public void UpdateOtherUserDisplayGold(){
	}
	/// <summary>
	/// Chooses between three cases: snap straight to the new value, tween the slider toward it, or,
	/// when the bar is already at the cap and the value grows, do nothing and just clear the flag.
	/// </summary>
	public void UpdateDisplayGold(int updateValue, bool isReload=false)
	{
		// A hidden slider, or an updateValue equal to the shown count, skips the tween. The result
		// is still clamped between 0 and the cap.
		if(!tempGoldSlider.gameObject.active || updateValue == displayGold)
		{
			// Example: shown 800, update +500, cap 1000. The sum 1300 is clamped to 1000.
			finalDisplayGold = displayGold + updateValue;
			if(finalDisplayGold < 0)
				finalDisplayGold = 0;
			if(finalDisplayGold > GetMaxGoldCapacity())
				finalDisplayGold = GetMaxGoldCapacity();
			CompleteGoldUpdate();
		}
		else
		{	
			// A tween runs if the bar is below the cap, if the value falls, or if isReload forces
			// it. An increase while already at the cap goes to the else branch.
			if(displayGold < GetMaxGoldCapacity() || updateValue < 0 || isReload)
			{
				if(isFightScreen)
					FightUIManager.Instance.fightScript.iconGoldSpriteTween.enabled = true;
				else
					UIManager.Instance.iconGoldSpriteTween.enabled = true;
				// LeanTween calls CompleteGoldUpdate by its name string on this object when the
				// tween ends, so the string must match the method name exactly.
				Hashtable args = new Hashtable();
				args.Add("onComplete", "CompleteGoldUpdate");
				args.Add("onCompleteTarget", this.gameObject);

				finalDisplayGold = displayGold + updateValue;
				if(finalDisplayGold < 0)
					finalDisplayGold = 0;
				if(finalDisplayGold > GetMaxGoldCapacity())
					finalDisplayGold = GetMaxGoldCapacity();
				
				isAnimatingGold = true;

				// Tweens the slider from where it stands to the target fraction, calling
				// ChangeGoldValue at each step. Mathf.Min keeps the fraction at 1 or below.
				LeanTween.value(tempGoldSlider.gameObject, ChangeGoldValue, tempGoldSlider.value, Mathf.Min(1, Utils.CalculatePercentage(finalDisplayGold, GetMaxGoldCapacity())), updateDuration, args);
			}
			else
			{
				// At the cap with an increase, no tween runs. The flag is cleared so Update can
				// start the next pool, and the label and slider stay as they are.
				isAnimatingGold = false;
				if(isFightScreen)
					FightUIManager.Instance.fightScript.iconGoldSpriteTween.enabled = false;
				else
					UIManager.Instance.iconGoldSpriteTween.enabled = false;
			}
		}

		// Removes only the amount just handled. Anything added to goldPool since Update copied it
		// stays pending.
		goldPool -= updateValue;
	}
	
	/// <summary>
	/// Works the label out from the slider fraction. For example, 0.45 with a cap of 1000 gives
	/// 450. The int cast drops fractions, so CompleteGoldUpdate writes the exact target at the end.
	/// </summary>
	private void ChangeGoldValue(float updateVal){
		tempGoldSlider.value = updateVal;
		displayGold = (int)(updateVal * GetMaxGoldCapacity());
		tempGoldLabel.text = displayGold.ToString("N0");
	}
	
	/// <summary>
	/// Makes the label and slider exactly match finalDisplayGold. It resets the icon scale, which
	/// the icon tween may have left enlarged, then clears the flag so Update can start the next
	/// pool.
	/// </summary>
	public void CompleteGoldUpdate()
	{
		displayGold = finalDisplayGold;
		tempGoldLabel.text = finalDisplayGold.ToString("N0");
		tempGoldSlider.value = Mathf.Min(1, Utils.CalculatePercentage(finalDisplayGold, GetMaxGoldCapacity()));
		if(isFightScreen){
			FightUIManager.Instance.fightScript.iconGoldSpriteTween.transform.localScale = Vector3.one;
			FightUIManager.Instance.fightScript.iconGoldSpriteTween.enabled = false;
		}
		else{
			UIManager.Instance.iconGoldSpriteTween.transform.localScale = Vector3.one;
			UIManager.Instance.iconGoldSpriteTween.enabled = false;
		}
		isAnimatingGold = false;
	}
	
	/// <summary>
	/// Cancels any running gold tween and shows the real stored gold instead of the display target.
	/// goldPool is left as it is.
	/// </summary>
	public void DisplayFinalGold()
	{
		LeanTween.cancel(tempGoldSlider.gameObject);
		displayGold = finalDisplayGold = GetGold();
		tempGoldLabel.text = displayGold.ToString("N0");
		tempGoldSlider.value = Mathf.Min(1, Utils.CalculatePercentage(displayGold, GetMaxGoldCapacity()));
		if(isFightScreen){
			FightUIManager.Instance.fightScript.iconGoldSpriteTween.transform.localScale = Vector3.one;
			FightUIManager.Instance.fightScript.iconGoldSpriteTween.enabled = false;
		}
		else{
			UIManager.Instance.iconGoldSpriteTween.transform.localScale = Vector3.one;
			UIManager.Instance.iconGoldSpriteTween.enabled = false;
		}
		isAnimatingGold = false;
	}// END DISPLAY FINAL GOLD
	
	/// <summary>
	/// These water fields play the same roles as the gold fields above.
	/// </summary>
	private int displayWater;
	private int finalDisplayWater;
	private int waterPool;
	public bool isAnimatingWater;
	private int holdWater;
	
	/// <summary>
	/// Water version of UpdateDisplayGold: the same three cases, with the same clamping to 0 and
	/// GetMaxWaterCapacity.
	/// </summary>
	public void UpdateDisplayWater(int updateValue, bool isReload=false){
		
		if(!tempWaterSlider.gameObject.active || updateValue == displayWater)
		{
			finalDisplayWater = displayWater + updateValue;
			if(finalDisplayWater < 0)
				finalDisplayWater = 0;
			if(finalDisplayWater > GetMaxWaterCapacity())
				finalDisplayWater = GetMaxWaterCapacity();
			CompleteWaterUpdate();
		}
		else
		{
			if(displayWater < GetMaxWaterCapacity() || updateValue < 0 || isReload)
			{
				if(isFightScreen)
					FightUIManager.Instance.fightScript.iconWaterSpriteTween.enabled = true;
				else
					UIManager.Instance.iconWaterSpriteTween.enabled = true;
				// As with gold, LeanTween finds CompleteWaterUpdate by name on this object.
				Hashtable args = new Hashtable();
				args.Add("onComplete", "CompleteWaterUpdate");
				args.Add("onCompleteTarget", this.gameObject);

				finalDisplayWater = displayWater + updateValue;
				if(finalDisplayWater < 0)
					finalDisplayWater = 0;
				if(finalDisplayWater > GetMaxWaterCapacity())
					finalDisplayWater = GetMaxWaterCapacity();
				isAnimatingWater = true;

				LeanTween.value(tempWaterSlider.gameObject, ChangeWaterValue, tempWaterSlider.value, Mathf.Min(1f, Utils.CalculatePercentage(finalDisplayWater, GetMaxWaterCapacity())), updateDuration, args);
			}
			else
			{
				isAnimatingWater = false;
				if(isFightScreen)
					FightUIManager.Instance.fightScript.iconWaterSpriteTween.enabled = false;
				else
					UIManager.Instance.iconWaterSpriteTween.enabled = false;
			}
		}

		// Subtracts only the amount this call handled.
		waterPool -= updateValue;
	}
	
	/// <summary>
	/// Label equals the slider fraction times the water cap, truncated.
	/// </summary>
	private void ChangeWaterValue(float updateVal){
		tempWaterSlider.value = updateVal;
		displayWater = (int)(updateVal * GetMaxWaterCapacity());
		tempWaterLabel.text = displayWater.ToString("N0");
	}
	
	/// <summary>
	/// Snaps the water label and slider to finalDisplayWater and clears the flag.
	/// </summary>
	public void CompleteWaterUpdate()
	{
		displayWater = finalDisplayWater;
		tempWaterLabel.text = finalDisplayWater.ToString("N0");
		tempWaterSlider.value = Mathf.Min(1f, Utils.CalculatePercentage(finalDisplayWater, GetMaxWaterCapacity()));
		if(isFightScreen){
			FightUIManager.Instance.fightScript.iconWaterSpriteTween.transform.localScale = Vector3.one;
			FightUIManager.Instance.fightScript.iconWaterSpriteTween.enabled = false;
		}
		else{
			UIManager.Instance.iconWaterSpriteTween.transform.localScale = Vector3.one;
			UIManager.Instance.iconWaterSpriteTween.enabled = false;
		}
		isAnimatingWater = false;
	}
	
	/// <summary>
	/// Cancels the water tween and shows the real stored water.
	/// </summary>
	public void DisplayFinalWater()
	{
		LeanTween.cancel(tempWaterSlider.gameObject);
		displayWater = finalDisplayWater = GetWater();
		tempWaterLabel.text = finalDisplayWater.ToString("N0");
		tempWaterSlider.value = Mathf.Min(1f, Utils.CalculatePercentage(finalDisplayWater, GetMaxWaterCapacity()));
		if(isFightScreen){
			FightUIManager.Instance.fightScript.iconWaterSpriteTween.transform.localScale = Vector3.one;
			FightUIManager.Instance.fightScript.iconWaterSpriteTween.enabled = false;
		}
		else{
			UIManager.Instance.iconWaterSpriteTween.transform.localScale = Vector3.one;
			UIManager.Instance.iconWaterSpriteTween.enabled = false;
		}
		isAnimatingWater = false;
	}// END DISPLAY FINAL WATER
	
	private int displayDarkWater;
	private int finalDisplayDarkWater;
	private int darkWaterPool;
	public bool isAnimatingDarkWater;
	private int holdDarkWater;
	
	/// <summary>
	/// Dark water version of UpdateDisplayGold. One difference: when already at the cap and
	/// increasing, it also calls CompleteDarkWaterUpdate, so the label and slider snap to
	/// finalDisplayDarkWater as last computed.
	/// </summary>
	public void UpdateDisplayDarkWater(int updateValue, bool isReload=false){
		if(!tempDarkWaterSlider.gameObject.active || updateValue == displayDarkWater) {
			finalDisplayDarkWater = displayDarkWater + updateValue;
			if(finalDisplayDarkWater < 0)
				finalDisplayDarkWater = 0;
			if(finalDisplayDarkWater > GetMaxDarkWaterCapacity())
				finalDisplayDarkWater = GetMaxDarkWaterCapacity();
			CompleteDarkWaterUpdate();
		}
		else {
			if(displayDarkWater < GetMaxDarkWaterCapacity() || updateValue < 0 || isReload){
				if(isFightScreen)
					FightUIManager.Instance.fightScript.iconDarkWaterSpriteTween.enabled = true;
				else
					UIManager.Instance.iconDarkWaterSpriteTween.enabled = true;
				Hashtable args = new Hashtable();
				args.Add("onComplete", "CompleteDarkWaterUpdate");
				args.Add("onCompleteTarget", this.gameObject);

				finalDisplayDarkWater = displayDarkWater + updateValue;
				if(finalDisplayDarkWater < 0)
					finalDisplayDarkWater = 0;
				if(finalDisplayDarkWater > GetMaxDarkWaterCapacity())
					finalDisplayDarkWater = GetMaxDarkWaterCapacity();
				isAnimatingDarkWater = true;

				// The target fraction depends on GetMaxDarkWaterCapacity, which starts at 0 until
				// a storage adds capacity.
				LeanTween.value(tempDarkWaterSlider.gameObject, ChangeDarkWaterValue, tempDarkWaterSlider.value, Mathf.Min(1f, Utils.CalculatePercentage(finalDisplayDarkWater, GetMaxDarkWaterCapacity())), updateDuration, args);
			}
			else{
				CompleteDarkWaterUpdate();
				isAnimatingDarkWater = false;
				if(isFightScreen)
					FightUIManager.Instance.fightScript.iconDarkWaterSpriteTween.enabled = false;
				else
					UIManager.Instance.iconDarkWaterSpriteTween.enabled = false;
			}
		}
		// Subtracts only the amount this call handled.
		darkWaterPool -= updateValue;
	}
	private void ChangeDarkWaterValue(float updateVal){
		tempDarkWaterSlider.value = updateVal;
		// With a cap of 0, this product is 0 whatever the slider shows.
		displayDarkWater = (int)(updateVal * GetMaxDarkWaterCapacity());
		tempDarkWaterLabel.text = displayDarkWater.ToString("N0");
	}
	
	/// <summary>
	/// Snaps the dark water label and slider to finalDisplayDarkWater and clears the flag.
	/// </summary>
	public void CompleteDarkWaterUpdate()
	{
		displayDarkWater = finalDisplayDarkWater;
		tempDarkWaterLabel.text = finalDisplayDarkWater.ToString("N0");
		tempDarkWaterSlider.value = Mathf.Min(1f, Utils.CalculatePercentage(finalDisplayDarkWater, GetMaxDarkWaterCapacity()));
		if(isFightScreen){
			FightUIManager.Instance.fightScript.iconDarkWaterSpriteTween.transform.localScale = Vector3.one;
			FightUIManager.Instance.fightScript.iconDarkWaterSpriteTween.enabled = false;
		}
		else{
			UIManager.Instance.iconDarkWaterSpriteTween.transform.localScale = Vector3.one;
			UIManager.Instance.iconDarkWaterSpriteTween.enabled = false;
		}
		isAnimatingDarkWater = false;
	}
	
	/// <summary>
	/// Cancels the dark water tween and shows the real stored dark water.
	/// </summary>
	public void DisplayFinalDarkWater()
	{
		LeanTween.cancel(tempDarkWaterSlider.gameObject);
		displayDarkWater = finalDisplayDarkWater = GetDarkWater();
		tempDarkWaterLabel.text = finalDisplayDarkWater.ToString("N0");
		tempDarkWaterSlider.value = Mathf.Min(1f, Utils.CalculatePercentage(finalDisplayDarkWater, GetMaxDarkWaterCapacity()));
		if(isFightScreen){
			FightUIManager.Instance.fightScript.iconDarkWaterSpriteTween.transform.localScale = Vector3.one;
			FightUIManager.Instance.fightScript.iconDarkWaterSpriteTween.enabled = false;
		}
		else{
			UIManager.Instance.iconDarkWaterSpriteTween.transform.localScale = Vector3.one;
			UIManager.Instance.iconDarkWaterSpriteTween.enabled = false;
		}
		isAnimatingDarkWater = false;
	}// END DISPLAY FINAL DARK WATER
	#endregion
	
	/// <summary>
	/// Draws one mask per field and XORs the current plain value into it. Example: trophies 1000
	/// becomes 1000 ^ m with trophiesRandom = m, so GetTrophies still returns 1000. Gold 0 becomes
	/// m, and GetGold returns 0.
	/// </summary>
	private void InitRandomNumbers(){
		random = new System.Random();
		
		goldRandom = random.Next(); gold ^= goldRandom;
		gemRandom = random.Next(); gem ^= gemRandom;
		waterRandom = random.Next(); water ^= waterRandom;
		darkWaterRandom = random.Next(); darkWater ^= darkWaterRandom;
		trophiesRandom = random.Next(); trophies ^= trophiesRandom;
		levelRandom = random.Next(); level ^= levelRandom;
		expRandom = random.Next(); exp ^= expRandom;
		
		maxGoldCapacityRandom = random.Next(); maxGoldCapacity ^= maxGoldCapacityRandom;
		maxWaterCapacityRandom = random.Next(); maxWaterCapacity ^= maxWaterCapacityRandom;
		maxDarkWaterCapacityRandom = random.Next(); maxDarkWaterCapacity ^= maxDarkWaterCapacityRandom;
		
		townHallLevelRandom = random.Next(); townHallLevel ^= townHallLevelRandom;
	}
	
	/// <summary>
	/// Before building the JSON, it schedules a notification if the shield lasts more than 1800
	/// seconds past the server's current time. It also lowers any resource above its cap to the
	/// cap.
	/// </summary>
	public JSONObject Save() {
		if(shieldActiveTime != null) {
			// Remaining shield time. It is negative once the shield has ended, which never passes
			// the 1800 check.
			TimeSpan time = shieldActiveTime.Value.Subtract(SFSConnector.GetCurrentServerTime());
			double seconds = time.TotalSeconds;
			if(seconds > 1800) {
				Manager.notificationManager.AddNotification(5, (int)seconds, string.Empty);
			}
		}
		JSONObject obj = new JSONObject();
		JSONArray hInfoArray = new JSONArray();
		// These clamps change the live values, not just the saved copy.
		if(GetGold() > GetMaxGoldCapacity()) {
			SetGold(GetMaxGoldCapacity());
		}
		if(GetWater() > GetMaxWaterCapacity() ) {
			SetWater(GetMaxWaterCapacity());
		}
		
		if(GetDarkWater() > GetMaxDarkWaterCapacity()) {
			SetDarkWater(GetMaxDarkWaterCapacity());
		}
		// hInfo order is level, exp, gold, water, dark water, gem, town hall. LoadData reads
		// indexes 0 to 6 in this same order.
		hInfoArray.Add(GetLevel());
		hInfoArray.Add(GetExp());
		hInfoArray.Add(GetGold());
		hInfoArray.Add(GetWater());
		hInfoArray.Add(GetDarkWater());
		hInfoArray.Add(GetGem());
		hInfoArray.Add(GetTownHallLevel());
		obj.Add("hInfo", hInfoArray);
		obj.Add("trophies", GetTrophies());
		obj.Add("shieldActiveTime", GetShieldActiveTimeString());
		obj.Add("facebookUsername", facebookId);
		obj.Add("cnNumb", AccountManager.changeNameTime);
		obj.Add("platform", Global.platform);
		// Goes through the property getter, so the plain layout number is saved.
		obj.Add("layout", layout);
		obj.Add("onlineCheckPoint", AccountManager.GetOnlineCheckPoint());
		obj.Add("lastRewardOnline", AccountManager.GetLastRewardOnlineTime());
        obj.Add("passedCount", AccountManager.AUTOTAP_CLICK_PEARL_SUCCESS_NUMB);
        obj.Add("failedCount", AccountManager.AUTOTAP_CLICK_PEARL_FAIL_NUMB);
        obj.Add("clanId", AccountManager.clanId);
        obj.Add("clanRole", AccountManager.clanRole);
		return obj;
	}
	
	/// <summary>
	/// Builds the same object as Save, field for field and with the same clamping and notification.
	/// LoadData reads a single shape, so a change to one of the two must be made in both.
	/// </summary>
	public JSONObject SaveForFight() {
		if(shieldActiveTime != null) {
			TimeSpan time = shieldActiveTime.Value.Subtract(SFSConnector.GetCurrentServerTime());
			double seconds = time.TotalSeconds;
			if(seconds > 1800) {
				Manager.notificationManager.AddNotification(5, (int)seconds, string.Empty);
			}
		}
		JSONObject obj = new JSONObject();
		JSONArray hInfoArray = new JSONArray();
		if(GetGold() > GetMaxGoldCapacity()) {
			SetGold(GetMaxGoldCapacity());
		}
		if(GetWater() > GetMaxWaterCapacity() ) {
			SetWater(GetMaxWaterCapacity());
		}
		
		if(GetDarkWater() > GetMaxDarkWaterCapacity()) {
			SetDarkWater(GetMaxDarkWaterCapacity());
		}
		hInfoArray.Add(GetLevel());
		hInfoArray.Add(GetExp());
		hInfoArray.Add(GetGold());
		hInfoArray.Add(GetWater());
		hInfoArray.Add(GetDarkWater());
		hInfoArray.Add(GetGem());
		hInfoArray.Add(GetTownHallLevel());
		obj.Add("hInfo", hInfoArray);
		obj.Add("trophies", GetTrophies());
		obj.Add("shieldActiveTime", GetShieldActiveTimeString());
		obj.Add("facebookUsername", facebookId);
        obj.Add("cnNumb", AccountManager.changeNameTime);
        obj.Add("platform", Global.platform);
		obj.Add("layout", layout);
		obj.Add("onlineCheckPoint", AccountManager.GetOnlineCheckPoint());
        obj.Add("lastRewardOnline", AccountManager.GetLastRewardOnlineTime());
        obj.Add("passedCount", AccountManager.AUTOTAP_CLICK_PEARL_SUCCESS_NUMB);
        obj.Add("failedCount", AccountManager.AUTOTAP_CLICK_PEARL_FAIL_NUMB);
        obj.Add("clanId", AccountManager.clanId);
        obj.Add("clanRole", AccountManager.clanRole);
		return obj;
	}
	
	/// <summary>
	/// Uses a 24-hour "yyyy/MM/dd HH:mm:ss" format, and the literal "null" when there is no shield.
	/// </summary>
	public string GetShieldActiveTimeString() {
		if(shieldActiveTime != null) {
			return shieldActiveTime.Value.ToString("yyyy/MM/dd HH:mm:ss");
		}
		return "null";
	}

    public void SetShieldActiveTimeFromString(string timeString) {
		shieldActiveTime = Utils.ConvertStringToTime(timeString);
	}
	
	/// <summary>
	/// Sets the shield time with no check. Passing null removes the shield.
	/// </summary>
	public void SetShieldActiveTime(DateTime? val){
		shieldActiveTime = val;
	}
	
	public DateTime? GetShieldActiveTime() {
		return shieldActiveTime;
	}
	
	public DateTime? GetShieldEndCooldownTime(int type) {
		return shieldEndCooldownTime[type];
	}
	
	/// <summary>
	/// Testing the masked field is enough, because a mask never carries the sign bit. A negative
	/// count reads as 0 here, but unlike GetGold the stored value is left as it is.
	/// </summary>
	public int GetTrophies() {
		if(trophies < 0) {
			return 0;
		}
		return trophies ^ trophiesRandom;
	}
	
	/// <summary>
	/// A negative decoded gold is written back as 0 under a fresh mask, so a negative amount never
	/// survives a read.
	/// </summary>
	public int GetGold() {
		if( (gold ^ goldRandom) < 0) {
			SetGold(0);
			return 0;
		}
		return gold ^ goldRandom;
	}
	
	/// <summary>
	/// Has no floor at 0. DeductResource floors gems itself after subtracting.
	/// </summary>
	public int GetGem() {
		return gem ^ gemRandom;
	}
	
	/// <summary>
	/// Same floor-and-write-back as GetGold.
	/// </summary>
	public int GetWater() {
		if( (water ^ waterRandom) < 0) {
			SetWater(0);
			return 0;
		}
		return water ^ waterRandom;
	}
	
	/// <summary>
	/// Same floor-and-write-back as GetGold.
	/// </summary>
	public int GetDarkWater() {
		if( (darkWater ^ darkWaterRandom) < 0) {
			SetDarkWater(0);
			return 0;
		}
		return darkWater ^ darkWaterRandom;
	}
	
	/// <summary>
	/// The cap getters only unmask and apply no bounds.
	/// </summary>
	public int GetMaxGoldCapacity() { return maxGoldCapacity ^ maxGoldCapacityRandom; }
	public int GetMaxWaterCapacity() { return maxWaterCapacity ^ maxWaterCapacityRandom; }
	public int GetMaxDarkWaterCapacity() { return maxDarkWaterCapacity ^ maxDarkWaterCapacityRandom;}
	public int GetLevel() { return level ^ levelRandom;  }
	public int GetExp() { return exp ^ expRandom; }
	public int GetTownHallLevel() { return townHallLevel ^ townHallLevelRandom; }
	
	/// <summary>
	/// Every Add method follows this pattern: decode, add, then store under a new mask. Example:
	/// gem 100 with AddGem(-30) is stored as 70 ^ r, and gemRandom becomes r. The sum uses C#'s
	/// default unchecked arithmetic, so it wraps past int.MaxValue.
	/// </summary>
	public void AddGem(int quantity) {
		int tempRandom = random.Next();
		gem = GetGem();
		gem = gem + quantity;
		gem = gem ^ tempRandom;
		gemRandom = tempRandom;
	}
	
	public void AddExp(int quantity) {
		int tempRandom = random.Next();
		exp = GetExp();
		exp = exp + quantity;
		exp = exp ^ tempRandom;
		expRandom = tempRandom;
	}
	
	public void AddLevel(int quantity) {
		int tempRandom = random.Next();
		level = GetLevel();
		level = level + quantity;
		level = level ^ tempRandom;
		levelRandom = tempRandom;
	}
	
	/// <summary>
	/// GetGold first floors a negative to 0, so adding to a negative balance starts from 0.
	/// </summary>
	public void AddGold(int quantity) {
		int tempRandom = random.Next();
		gold = GetGold();
		gold = gold + quantity;
		gold = gold ^ tempRandom;
		goldRandom = tempRandom;
	}
	
	public void AddMaxGoldCapacity(int quantity) {
		int tempRandom = random.Next();
		maxGoldCapacity = GetMaxGoldCapacity();
		maxGoldCapacity = maxGoldCapacity + quantity;
		maxGoldCapacity = maxGoldCapacity ^ tempRandom;
		maxGoldCapacityRandom = tempRandom;
	}

	public void AddWater(int quantity) {
		int tempRandom = random.Next();
		water = GetWater();
		water = water + quantity;
		water = water ^ tempRandom;
		waterRandom = tempRandom;
	}

	public void AddDarkWater(int quantity) {
		int tempRandom = random.Next();
		darkWater = GetDarkWater();
		darkWater = darkWater + quantity;
		darkWater = darkWater ^ tempRandom;
		darkWaterRandom = tempRandom;
	}

	public void AddMaxWaterCapacity(int quantity) {
		int tempRandom = random.Next();
		maxWaterCapacity = GetMaxWaterCapacity();
		maxWaterCapacity = maxWaterCapacity + quantity;
		maxWaterCapacity = maxWaterCapacity ^ tempRandom;
		maxWaterCapacityRandom = tempRandom;
	}
	
	public void AddMaxDarkWaterCapacity(int quantity) {
		int tempRandom = random.Next();
		maxDarkWaterCapacity = GetMaxDarkWaterCapacity();
		maxDarkWaterCapacity = maxDarkWaterCapacity + quantity;
		maxDarkWaterCapacity = maxDarkWaterCapacity ^ tempRandom;
		maxDarkWaterCapacityRandom = tempRandom;
	}
	
	/// <summary>
	/// Starts from GetTrophies, which reads a negative count as 0.
	/// </summary>
	public void AddTrophies(int quantity) {
		int tempRandom = random.Next();
		trophies = GetTrophies();
		trophies = trophies + quantity;
		trophies = trophies ^ tempRandom;
		trophiesRandom = tempRandom;
	}
	
	public void SetShieldEndCooldownTime(int type, DateTime? val){
		shieldEndCooldownTime[type] = val;
	}
	
	/// <summary>
	/// Every Set method draws a new mask and stores value ^ mask. None of them clamp.
	/// </summary>
	public void SetTownHallLevel(int newTownHallLevel) {
		townHallLevelRandom = random.Next();
		townHallLevel = newTownHallLevel ^ townHallLevelRandom;
	}
	
	/// <summary>
	/// GEM has no case here, so SetResource(GEM, x) changes nothing.
	/// </summary>
	public void SetResource(UseResource type, int value){
		switch(type)
		{
		case UseResource.GOLD:
			SetGold(value);
			break;
		case UseResource.WATER:
			SetWater(value);
			break;
		case UseResource.DARK_WATER:
			SetDarkWater(value);
			break;
		}
	}
	
	public void SetGold(int numGold) {
		goldRandom = random.Next();
		gold = numGold ^ goldRandom;
	}
	/// <summary>
	/// Writes numGold into the stored field as is, without re-masking, and sets the shown count to
	/// the same number.
	/// </summary>
	public void SetGoldViewOther(int numGold) {
		gold = displayGold = numGold;
	}
	public void SetWaterViewOther(int numWater) {
		water = displayWater = numWater;
	}
	
	public void SetDarkWaterViewOther(int numDarkWater) {
		darkWater = displayDarkWater = numDarkWater;
	}
	
	public void SetGem(int numGem) {
		gemRandom = random.Next();
		gem = numGem ^ gemRandom;
	}
	
	public void SetLevel(int newLevel) {
		levelRandom = random.Next();
		level = newLevel ^ levelRandom;
	}
	
	public void SetExp(int newExp) {
		expRandom = random.Next();
		exp = newExp ^ expRandom;
	}
	
	public void SetTrophies(int numTrophies) {
		trophiesRandom = random.Next();
		trophies = numTrophies ^ trophiesRandom;
	}

	public void SetWater(int numWater) {
		waterRandom = random.Next();
		water = numWater ^ waterRandom;
	}
	
	public void SetDarkWater(int numDarkWater) {
		darkWaterRandom = random.Next();
		darkWater = numDarkWater ^ darkWaterRandom;
	}
	
	public void SetMaxGoldCapacity(int quantity) {
		maxGoldCapacityRandom = random.Next();
		maxGoldCapacity = quantity ^ maxGoldCapacityRandom;
	}
	
	public void SetMaxWaterCapacity(int quantity){
		maxWaterCapacityRandom = random.Next();
		maxWaterCapacity = quantity ^ maxWaterCapacityRandom;
	}
	
	public void SetMaxDarkWaterCapacity(int quantity){
		maxDarkWaterCapacityRandom = random.Next();
		maxDarkWaterCapacity = quantity ^ maxDarkWaterCapacityRandom;
	}
	
	/// <summary>
	/// Reads the numbered hInfo entries by fixed index, using the order Save writes. Each entry
	/// goes through int.Parse, so a non-numeric entry throws FormatException. The shown counts,
	/// tempExp and tempUpdateGem are seeded straight from the loaded values, so the first HUD
	/// update starts from them rather than from 0.
	/// </summary>
	public void LoadData(JSONObject j) {
		JSONArray hInfoArray = j.GetArray("hInfo");
		
		SetGold(int.Parse(hInfoArray[2].ToString()));
		displayGold = GetGold();
		SetWater(int.Parse(hInfoArray[3].ToString()));
		displayWater = GetWater();
		SetDarkWater(int.Parse(hInfoArray[4].ToString()));
		displayDarkWater = GetDarkWater();
		
		SetLevel(int.Parse(hInfoArray[0].ToString()));
		SetExp(int.Parse(hInfoArray[1].ToString()));
		tempExp = GetExp();
		
		SetGem(int.Parse(hInfoArray[5].ToString()));
		tempUpdateGem = GetGem();

		SetTownHallLevel(int.Parse(hInfoArray[6].ToString()));

		// A negative trophy count is stored as 0.
		int trophiesTemp = (int) j.GetNumber("trophies");
		if(trophiesTemp < 0) {
			SetTrophies(0);
		} else {
			SetTrophies((int) j.GetNumber("trophies"));
		}
		
		// Raises a town hall level below 1 to 1.
		if(GetTownHallLevel() < 1) {
			SetTownHallLevel(1);
		}
		
		//LOAD ONLY USER
		if(!Global.isViewingOther) {
			if(j.ContainsKey("cnNumb"))
				AccountManager.changeNameTime = j.GetInt("cnNumb");
			else
				AccountManager.changeNameTime = 0;
			
			// A missing layout sets initFirstLayout and uses layout 1.
			if(j.ContainsKey("layout"))
			{
				layout = j.GetInt("layout");
				initFirstLayout = false;
			}
			else{
				initFirstLayout = true;
				layout = 1;
			}

            if (j.ContainsKey("onlineCheckPoint"))
            	AccountManager.SetCheckOnlinePoint(Utils.ConvertStringToTime(j.GetString("onlineCheckPoint")));
			else
            	AccountManager.SetCheckOnlinePoint(null);

            if (j.ContainsKey("lastRewardOnline"))
                AccountManager.SetLastRewardOnlineTime(Utils.ConvertStringToTime(j.GetString("lastRewardOnline")));
            else
                AccountManager.SetLastRewardOnlineTime(null);
		}
	}
	
	/// <summary>
	/// Goes through the property, so values of 0 or below become 1.
	/// </summary>
	public void SetLayout(int layoutIndex){
		layout = layoutIndex;
	}

	/// <summary>
	/// Each level needs 50 more exp than the one before. Reaching level 2 needs 50, level 3 needs
	/// 100, and level 10 needs 450. AddExperience subtracts the cost on each level-up, so exp
	/// counts progress within the current level.
	/// </summary>
	public static int CalNextLevelExpReq(int nextLevel){
		return (nextLevel * 50) - 50;
	}
	
	/// <summary>
	/// Ignored while viewing another player. Otherwise it adds the exp, rolls over as many levels
	/// as the exp allows, refreshes the level UI, and plays the exp or level-up feedback unless a
	/// shop or campaign is open.
	/// </summary>
	public void AddExperience(int expVal) {
		if(!UIManager.Instance.isViewingOtherPlayer)
		{
			AddExp(expVal);
			int nextLevelExp = CalNextLevelExpReq(GetLevel()+1);
			bool isLevelup = false;
			// Handles several level-ups from one gain. Example: level 1 with exp 30 gains 100 and
			// reaches 130. It pays 50 for level 2 and keeps 80, and since 80 is below level 3's
			// 100, it stops at level 2 with 80.
			while(GetExp() >= nextLevelExp) {
				AddLevel(1);
				AddExp(-nextLevelExp);
				nextLevelExp = CalNextLevelExpReq(GetLevel()+1);
				isLevelup = true;
			}
			UIManager.Instance.UpdateLevelUI();
			// With the shop or campaign open, there is no animation, and the exp bar snaps at
			// once.
			if(!Global.openingShopOrCampaign){
				// On fight screens, exp and level still change and saving is enabled, but nothing
				// animates and no sound plays.
				if(!isFightScreen){
					UpdateExpChange(isLevelup);
					
					if(isLevelup) {
						// Edit mode skips the banner. The exp bar still animates through
						// UpdateExpChange above.
						if(!Global.isEditMode){
							isAnimateLevelUp = true;
							AudioManager.Instance.PlayOtherSound(3007);
							GameAnalytics.NewDesignEvent("Game Level " + GetLevel() + " Started");
							// The banner starts at half size, fades in from alpha 0.3 to 1 and
							// grows to 1.1 over 0.3 s. LevelUpScaleDownAnimation then continues
							// the chain.
							UIManager.Instance.levelUpAnimation.localScale = new Vector3(0.5f, 0.5f, 1f);
							NGUITools.SetActive(UIManager.Instance.levelUpAnimation.gameObject, true);
							UIManager.Instance.levelUpNumber.text = Localization.instance.Get("TextLevel") + " " + GetLevel() + "!";
							TweenAlpha levelUpFadeIn = TweenAlpha.Begin(UIManager.Instance.levelUpAnimation.gameObject, 0.3f, 1f);
							levelUpFadeIn.from = 0.3f;
							Hashtable args = new Hashtable();
							args.Add("onComplete", "LevelUpScaleDownAnimation");
							args.Add("onCompleteTarget", this.gameObject);
							LeanTween.scale(UIManager.Instance.levelUpAnimation.gameObject, new Vector3(1.1f, 1.1f, 1f), 0.3f, args);
							// The screen effect is parented to the main camera at its origin and
							// despawned after 3 s.
							Transform levelUpEffect = EffectManager.Instance.AddAndReturn(EffectReference.Type.LevelUpScreen, Vector3.zero);
							levelUpEffect.name = "01_" + levelUpEffect.name;
							levelUpEffect.parent = UIManager.Instance.mainCamera.transform;
							levelUpEffect.localPosition = Vector3.zero;
							StartCoroutine(DespawnEffect(levelUpEffect, 3f));
						}
					}else if(expVal > 0){
						AudioManager.Instance.PlayOtherSound(3002);
					}
				}// END IS FIGHT SCREEN
			}else{
				CompleteExpUpdate();
			}
			GameData.EnableSaveGame();
		}
	}
	/// <summary>
	/// Waits delayTime seconds before handing the effect back to MyPoolManager, passing the same
	/// delay along.
	/// </summary>
	private IEnumerator DespawnEffect(Transform effect, float delayTime){
		yield return new WaitForSeconds(delayTime);
		MyPoolManager.Despawn(effect, delayTime);
	}
	
	/// <summary>
	/// Second step of the banner: shrink from 1.1 back to 1 in 0.1 s, then call
	/// LevelUpMovingAnimation by name.
	/// </summary>
	private void LevelUpScaleDownAnimation(){
		Hashtable args = new Hashtable();
		args.Add("onComplete", "LevelUpMovingAnimation");
		args.Add("onCompleteTarget", this.gameObject);
		LeanTween.scale(UIManager.Instance.levelUpAnimation.gameObject, Vector3.one, 0.1f, args);
	}
	
	/// <summary>
	/// Holds the banner for 1 s using Unity's name-based Invoke, and does so only while UIManager
	/// exists.
	/// </summary>
	public void LevelUpMovingAnimation(){
		if(UIManager.Instance != null)
			Invoke("LevelUpMovingAnimationCallback", 1f);
	}
	
	/// <summary>
	/// The last step of the banner, chosen by whether a chapter is running. Both paths end in
	/// FinishLevelUpAnimation through the scale tween's onComplete.
	/// </summary>
	private void LevelUpMovingAnimationCallback(){
		Hashtable args = new Hashtable();
		args.Add("onComplete", "FinishLevelUpAnimation");
		args.Add("onCompleteTarget", this.gameObject);
		args.Add("ease", LeanTweenType.easeOutCubic);
		if(UIManager.Instance != null)
		{
			// During a chapter, the banner shrinks to zero in place and fades from 1 to 0 over 1
			// s.
			if(ChapterManager.IsRunning)
			{
				LeanTween.scale(UIManager.Instance.levelUpAnimation.gameObject, new Vector3(0f, 0f, 0f), 1f, args);
				NGUITools.SetActive(UIManager.Instance.levelUpAnimation.gameObject, true);
				tutorialFadeOut = UIManager.Instance.levelUpAnimation.gameObject.AddComponent<TweenAlpha>();
				tutorialFadeOut.alpha = 1f;
				tutorialFadeOut.from = 1f;
				tutorialFadeOut.to = 0f;
				tutorialFadeOut.duration = 1f;
				tutorialFadeOut.Play();
				// The null check covers the case where the field has already been cleared before
				// this handler runs.
				tutorialFadeOut.onFinished.Add(new EventDelegate(() => {
					if(tutorialFadeOut != null){
						UnityEngine.Object.Destroy(tutorialFadeOut);
						tutorialFadeOut = null;
					}
				}));
			}
			else
			{
				// Outside chapters, the banner flies to the world-space center of the exp icon's
				// bounds while shrinking to 0.24 over 1 s.
				LeanTween.move(UIManager.Instance.levelUpAnimation.gameObject, NGUIMath.CalculateAbsoluteWidgetBounds(UIManager.Instance.iconExpSpriteTween.transform).center, 1f).setEase(LeanTweenType.easeInOutQuad);
				LeanTween.scale(UIManager.Instance.levelUpAnimation.gameObject, new Vector3(0.24f, 0.24f, 1f), 1f, args);
			}
		}
	}
	
	/// <summary>
	/// Returns the banner to its starting position and scale, hides it, and clears isAnimateLevelUp
	/// so a new level-up can be shown.
	/// </summary>
	public void FinishLevelUpAnimation(){
		isAnimateLevelUp = false;
		UIManager.Instance.levelUpAnimation.localPosition = Vector3.zero;
		UIManager.Instance.levelUpAnimation.localScale = Vector3.one;
		NGUITools.SetActive(UIManager.Instance.levelUpAnimation.gameObject, false);
	}
	
	/// <summary>
	/// Animates the exp bar. On a level-up it first fills the bar to 1 and then calls the second
	/// step, which restarts from 0 and animates to the new level's fraction. In every case,
	/// CompleteExpUpdate snaps to exact values at the end.
	/// </summary>
	public void UpdateExpChange(bool isLevelup = false, bool isSecondStep = false) {
		// The label counts from the last value it showed.
		tempExp = tempUpdateExp;
		// Cancels any running exp tween so that only one tween drives the slider.
		LeanTween.cancel(UIManager.Instance.expSlider.gameObject);
		startExpTime = Time.time;
		if(!UIManager.Instance.expSlider.gameObject.active)
		{
			CompleteExpUpdate();
		}
		else{
			// The level-up path fills the bar to 1. DoUpdateExpChangeForLevelUp then starts the
			// second step.
			if(isLevelup){
				UIManager.Instance.iconExpSpriteTween.enabled = true;
				Hashtable args = new Hashtable();
				args.Add("onComplete", "DoUpdateExpChangeForLevelUp");
				args.Add("onCompleteTarget", this.gameObject);
				LeanTween.value(UIManager.Instance.expSlider.gameObject, DoChangeExpValue, UIManager.Instance.expSlider.sliderValue, 1, updateDuration, args);
			}
			else{
				// Example: exp 80 at level 2 gives 80 / CalNextLevelExpReq(3) = 80 / 100, which is
				// 0.8 of the bar.
				float tempPercent = Mathf.Min(1, Utils.CalculatePercentage(GetExp(), CalNextLevelExpReq(GetLevel() + 1)));
				// The second step empties the bar and makes the label count from 0 for the new
				// level.
				if(isSecondStep)
				{
					UIManager.Instance.expSlider.sliderValue = 0;
					tempExp = 0;
					UIManager.Instance.iconExpSpriteTween.enabled = true;
					
					Hashtable args = new Hashtable();
					args.Add("onComplete", "DoCompleteExpUpdate");
					args.Add("onCompleteTarget", this.gameObject);
					LeanTween.value(UIManager.Instance.expSlider.gameObject, DoChangeExpValue, UIManager.Instance.expSlider.sliderValue, tempPercent, updateDuration, args);
				}
				else{
					UIManager.Instance.iconExpSpriteTween.enabled = true;

					Hashtable args = new Hashtable();
					args.Add("onComplete", "DoCompleteExpUpdate");
					args.Add("onCompleteTarget", this.gameObject);
					LeanTween.value(UIManager.Instance.expSlider.gameObject, DoChangeExpValue, UIManager.Instance.expSlider.sliderValue, tempPercent, updateDuration, args);
				}
			}
		}
	}
	
	public void UpdateExpChangeForLevelUp() {
		UpdateExpChange(false, true);
	}
	
	/// <summary>
	/// Reached by name when the fill-to-full tween ends. It switches the floor background, then
	/// runs the second step.
	/// </summary>
	private void DoUpdateExpChangeForLevelUp(){
		Director.Instance.currentScreen.floor.SwitchBackground(Floor.BG_Type.LEVEL1);
		Instance.UpdateExpChangeForLevelUp();
	}
	
	/// <summary>
	/// Per-step callback: it moves the slider and recomputes the label from elapsed time.
	/// </summary>
	private void DoChangeExpValue(float updateVal){
		UIManager.Instance.expSlider.sliderValue = updateVal;
		Instance.ChangeExpValue();
	}
	
	private void DoCompleteExpUpdate(){
		Instance.CompleteExpUpdate();
	}
	
	/// <summary>
	/// Eases the label from tempExp to the real exp over updateDuration. Example: tempExp 20, exp
	/// 80, and 0.75 s gone out of 1.5 s gives expT 0.5, which SmoothStep turns into 50. SmoothStep
	/// clamps expT, so overrunning the duration holds the label at the real exp.
	/// </summary>
	public void ChangeExpValue(bool isSecondStep=false) {
		expT = (Time.time - startExpTime) / updateDuration;
		tempUpdateExp = (int)Mathf.SmoothStep(tempExp, GetExp(), expT);
		UIManager.Instance.expLabel.text = tempUpdateExp.ToString("N0");
	}
	
	/// <summary>
	/// Sets the label, slider and level UI to the exact stored exp, and resets the exp icon.
	/// </summary>
	public void CompleteExpUpdate() {
		tempExp = GetExp();
		UIManager.Instance.UpdateLevelUI();
		UIManager.Instance.expSlider.sliderValue = Mathf.Min(1, Utils.CalculatePercentage(GetExp(), CalNextLevelExpReq(GetLevel() + 1)));
		UIManager.Instance.expLabel.text = tempExp.ToString("N0");
		UIManager.Instance.iconExpSpriteTween.transform.localScale = Vector3.one;
		UIManager.Instance.iconExpSpriteTween.enabled = false;
	}
	
	/// <summary>
	/// Pure check with no side effects. An unlisted currency counts as affordable.
	/// </summary>
	public bool CanPurchase(UseResource currency, int price) {
		switch(currency) {
		case UseResource.GOLD:
			return GetGold() >= price;
		case UseResource.WATER:
			return GetWater() >= price;
		case UseResource.GEM:
			return GetGem() >= price;
		case UseResource.DARK_WATER:
			return GetDarkWater() >= price;
		default:
			return true;
		}
	}
	
	/// <summary>
	/// Same check, but when funds are short and the camp UI is not open it opens a popup. For gems
	/// it opens the gem shop; for other currencies it opens the purchase-resource popup with
	/// inputData.
	/// </summary>
	public bool CanPurchase(UseResource currency, int price, object[] inputData){
		bool check = true;
		switch(currency) {
		case UseResource.GOLD:
			check = GetGold() >= price;
			break;
		case UseResource.WATER:
			check = GetWater() >= price;
			break;
		case UseResource.GEM:
			check = GetGem() >= price;
			break;
		case UseResource.DARK_WATER:
			check = GetDarkWater() >= price;
			break;
		}
		if(!check && !UIManager.Instance.isUICampOpen) {
			if(currency != UseResource.GEM)
			{
				UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, null, inputData);
			}
			else
			{
				UIPopup.Instance.SetContent(UIPopup.PopupType.OPEN_SHOP_TREASURE);
			}
		}
		return check;
	}
	
	/// <summary>
	/// Picks the price field that matches the building's cost type. An unlisted cost type returns
	/// false.
	/// </summary>
	public bool CanPurchase(BuildingReference buildingInfo, object[] inputData){
		switch(buildingInfo.costType){
		case UseResource.GOLD:
			return CanPurchase(UseResource.GOLD, buildingInfo.buildCostGold, inputData);
		case UseResource.WATER:
			return CanPurchase(UseResource.WATER, buildingInfo.buildCostElixir, inputData);
		case UseResource.GEM:
			return CanPurchase(UseResource.GEM, buildingInfo.buildCostGem, inputData);
		case UseResource.DARK_WATER:
			return CanPurchase(UseResource.DARK_WATER, buildingInfo.buildCostDarkElixir, inputData);
		default:
			return false;
		}
	}
	
	/// <summary>
	/// Subtracts a price, first lowering the balance to its cap if it is above it. Example: gold
	/// 1200, cap 1000, deduct 300 gives 1000 and then 700. The pool drops by 300, so Update
	/// animates the bar down.
	/// </summary>
	public void DeductResource(UseResource type, int deductValue){
		switch(type)
		{
			case UseResource.GOLD:
				if(GetGold() > GetMaxGoldCapacity()){
					SetGold(GetMaxGoldCapacity());
				}
				AddGold(-deductValue);
				goldPool -= deductValue;
				// Floors at 0 when the price was more than the balance.
				if(GetGold() < 0){
					SetGold(0);
				}
				// Storage buildings exist only outside fights, so their fill state is refreshed
				// only there.
				if(!isFightScreen)
				{
					Director.Instance.currentScreen.baseStorage.UpdateStorageCapacity(TileObject.Type.GOLD_STORAGE);
					BaseStorage.HideStoragesStatus(TileObject.Type.GOLD_STORAGE);
				}
				break;
			case UseResource.WATER:
				if(GetWater() > GetMaxWaterCapacity()){
					SetWater(GetMaxWaterCapacity());
				}
				AddWater(-deductValue);
				waterPool -= deductValue;
				if(GetWater() < 0){
					SetWater(0);
				}
				if(!isFightScreen)
				{
					Director.Instance.currentScreen.baseStorage.UpdateStorageCapacity(TileObject.Type.ELIXIR_STORAGE);
					BaseStorage.HideStoragesStatus(TileObject.Type.ELIXIR_STORAGE);
				}
				break;
			case UseResource.DARK_WATER:
				if(GetDarkWater() > GetMaxDarkWaterCapacity()){
					SetDarkWater(GetMaxDarkWaterCapacity());
				}
				AddDarkWater(-deductValue);
				darkWaterPool -= deductValue;
				if(GetDarkWater() < 0){
					SetDarkWater(0);
				}
				if(!isFightScreen)
				{
					Director.Instance.currentScreen.baseStorage.UpdateStorageCapacity(TileObject.Type.DARK_ELIXIR_STORAGE);
					BaseStorage.HideStoragesStatus(TileObject.Type.DARK_ELIXIR_STORAGE);
				}
				break;
			// Gems use no pool. UpdateGemChange animates the label at once, and a history save is
			// forced.
			case UseResource.GEM:
				AddGem(-deductValue);
				if(GetGem() < 0){
					SetGem(0);
				}
				UpdateGemChange();
				GameData.forceSaveHistory = true;
				break;
		}
		// The collect button check and the save flag are skipped on every screen except the game
		// screen.
		if(Director.Instance.IsGameScreen())
		{
			BaseResourceBuilding.CheckCollectResourceButton(type);
			GameData.EnableSaveGame();
		}
	}// END DEDUCT RESOURCE
	
	/// <summary>
	/// Charges a building's price in its cost type. Other cost types charge nothing.
	/// </summary>
	public void DeductResource(BuildingReference buildingInfo){
		switch(buildingInfo.costType){
		case UseResource.GOLD:
			DeductResource(UseResource.GOLD, buildingInfo.buildCostGold);
			break;
		case UseResource.WATER:
			DeductResource(UseResource.WATER, buildingInfo.buildCostElixir);
			break;
		case UseResource.DARK_WATER:
			DeductResource(UseResource.DARK_WATER, buildingInfo.buildCostDarkElixir);
			break;
		case UseResource.GEM:
			DeductResource(UseResource.GEM, buildingInfo.buildCostGem);
			break;
		}
	}
	
	/// <summary>
	/// GetTrophies already reads a negative count as 0, so the achievement never receives a
	/// negative number.
	/// </summary>
	public void UpdateTrophy(int aVal) {
		AddTrophies(aVal);
		UIAchievements.UpdateTrophyBuildingAchievement(7, GetTrophies());
		if(GetTrophies() < 0) {
			SetTrophies(0);
		}
	}
	
	#region Check max resource and add resource
	/// <summary>
	/// An amount equal to the cap counts as full. GEM and any other type return false.
	/// </summary>
	public bool IsMaxResource(UseResource type){
		switch(type)
		{
		case UseResource.GOLD:
			return GetGold() >= GetMaxGoldCapacity();
		case UseResource.WATER:
			return GetWater() >= GetMaxWaterCapacity();
		case UseResource.DARK_WATER:
			return GetDarkWater() >= GetMaxDarkWaterCapacity();
		}
		return false;
	}
	/// <summary>
	/// Adds income and clamps it to the cap. For gems it plays a sound on a gain and animates the
	/// label. isReload makes the gem label snap instead of tweening; for the other currencies it is
	/// not used.
	/// </summary>
	public void AddResource(UseResource type, int addValue, bool isReload=false)
	{
		switch(type)
		{
			case UseResource.GOLD:
				AddGold(addValue);
				// The pool receives the whole amount even when the clamp below trims the stored
				// value. UpdateDisplayGold clamps its own target, so the bar still stops at the
				// cap. Example: 900 + 300 with cap 1000 gives a stored 1000 and a display that
				// rises to 1000.
				goldPool += addValue;
				if(GetGold() > GetMaxGoldCapacity()){
					SetGold(GetMaxGoldCapacity());
				}
				// Storage visuals update only on the player's own base outside fights. Storages
				// are shown as full once the balance reaches the cap.
				if(!isFightScreen && !UIManager.Instance.isViewingOtherPlayer)
				{
					Director.Instance.currentScreen.baseStorage.UpdateStorageCapacity(TileObject.Type.GOLD_STORAGE);
					if(GetGold() >= GetMaxGoldCapacity()){
						BaseStorage.ShowStoragesStatus(TileObject.Type.GOLD_STORAGE);
					}
				}
				break;
			case UseResource.WATER:
				AddWater(addValue);
				waterPool += addValue;
				if(GetWater() > GetMaxWaterCapacity()){
					SetWater(GetMaxWaterCapacity());
				}
				if(!isFightScreen && !UIManager.Instance.isViewingOtherPlayer)
				{
					Director.Instance.currentScreen.baseStorage.UpdateStorageCapacity(TileObject.Type.ELIXIR_STORAGE);
					if(GetWater() >= GetMaxWaterCapacity()){
						BaseStorage.ShowStoragesStatus(TileObject.Type.ELIXIR_STORAGE);
					}
				}
				break;
			case UseResource.DARK_WATER:
				AddDarkWater(addValue);
				darkWaterPool += addValue;
				if(GetDarkWater() > GetMaxDarkWaterCapacity()){
					SetDarkWater(GetMaxDarkWaterCapacity());
				}
				if(!isFightScreen && !UIManager.Instance.isViewingOtherPlayer)
				{
					Director.Instance.currentScreen.baseStorage.UpdateStorageCapacity(TileObject.Type.DARK_ELIXIR_STORAGE);
					if(GetDarkWater() >= GetMaxDarkWaterCapacity()){
						BaseStorage.ShowStoragesStatus(TileObject.Type.DARK_ELIXIR_STORAGE);
					}
				}
				break;
			case UseResource.GEM:
				AddGem(addValue);
				if(addValue > 0){
					AudioManager.Instance.PlayOtherSound(3006);
				}
				UpdateGemChange(isReload);
				GameData.forceSaveHistory = true;
				break;
		}
		// This gate uses !isFightScreen, while DeductResource uses
		// Director.Instance.IsGameScreen().
		if(!isFightScreen){
			BaseResourceBuilding.CheckCollectResourceButton(type);
			GameData.EnableSaveGame();
		}
	}// END ADD RESOURCE
	
	#region RESOURCE COST
	/// <summary>
	/// Animates the gem label from the value it currently shows to the stored count. The label is
	/// chosen here, so this works on whichever screen is current.
	/// </summary>
	private void UpdateGemChange(bool isReload=false){
		if(isFightScreen)
			tempGemLabel = FightUIManager.Instance.fightScript.gemLabel;
		else
			tempGemLabel = UIManager.Instance.gemLabel;
		
		// Stops any gem tween already running. The new tween starts from tempUpdateGem, where the
		// old one left off.
		LeanTween.cancel(Instance.tempGemLabel.gameObject);
		// A hidden label or isReload snaps at once without a tween.
		if(!tempGemLabel.gameObject.active || isReload)
		{
			CompleteGemUpdate();
		}
		else{
			if(!isFightScreen)
				UIManager.Instance.iconGemSpriteTween.enabled = true;
			Hashtable args = new Hashtable();
			args.Add("onComplete", "CompleteGemUpdate");
			args.Add("onCompleteTarget", this.gameObject);
			LeanTween.value(Instance.tempGemLabel.gameObject, ChangeGemValue, Instance.tempUpdateGem, GetGem(), updateDuration, args);
		}
	}
	/// <summary>
	/// Truncates while tweening. CompleteGemUpdate writes the exact count at the end.
	/// </summary>
	private void ChangeGemValue(float updateVal){
		tempUpdateGem = updateVal;
		tempGemLabel.text = ((int)updateVal).ToString("N0");
	}
	/// <summary>
	/// Sets the shown and starting gem values to the stored count. The icon reset happens only
	/// outside fights and only while UIManager exists.
	/// </summary>
	private void CompleteGemUpdate(){
		tempGem = GetGem();
		tempUpdateGem = tempGem;
		tempGemLabel.text = tempGem.ToString("N0");
		if(!isFightScreen)
		if(UIManager.Instance != null)
		{
			UIManager.Instance.iconGemSpriteTween.transform.localScale = Vector3.one;
			UIManager.Instance.iconGemSpriteTween.enabled = false;
		}
	}// END COMPLETE GEM UPDATE
	
	/// <summary>
	/// Rebinds to the current screen's slider, snaps the label and slider to finalDisplayGold, then
	/// tweens only the slider to the real stored gold fraction. The label keeps the snapped value.
	/// </summary>
	public void UpdateGoldSlider() {
		if(isFightScreen){
			tempGoldSlider = FightUIManager.Instance.fightScript.goldSlider;
		}
		else{
			tempGoldSlider = UIManager.Instance.goldSlider;
		}
		CompleteGoldUpdate();
		LeanTween.cancel(tempGoldSlider.gameObject);
		LeanTween.value(tempGoldSlider.gameObject, ChangeGoldSliderValue, tempGoldSlider.value, Mathf.Min(1f, Utils.CalculatePercentage(GetGold(), GetMaxGoldCapacity())), updateDuration);
	}
	
	private void ChangeGoldSliderValue(float updateVal){
		tempGoldSlider.value = updateVal;
	}
	
	/// <summary>
	/// Water version of UpdateGoldSlider.
	/// </summary>
	public void UpdateWaterSlider() {
		if(isFightScreen){
			tempWaterSlider = FightUIManager.Instance.fightScript.waterSlider;
		}
		else{
			tempWaterSlider = UIManager.Instance.waterSlider;
		}
		CompleteWaterUpdate();
		LeanTween.cancel(tempWaterSlider.gameObject);
		LeanTween.value(tempWaterSlider.gameObject, ChangeWaterSliderValue, tempWaterSlider.value, Mathf.Min(1f, Utils.CalculatePercentage(GetWater(), GetMaxWaterCapacity())), updateDuration);
	}
	
	private void ChangeWaterSliderValue(float updateVal){
		tempWaterSlider.value = updateVal;
	}
	
	/// <summary>
	/// Dark water version of UpdateGoldSlider.
	/// </summary>
	public void UpdateDarkWaterSlider() {
		if(isFightScreen){
			tempDarkWaterSlider = FightUIManager.Instance.fightScript.darkWaterSlider;
		}
		else{
			tempDarkWaterSlider = UIManager.Instance.darkWaterSlider;
		}
		CompleteDarkWaterUpdate();
		LeanTween.cancel(tempDarkWaterSlider.gameObject);
		LeanTween.value(tempDarkWaterSlider.gameObject, ChangeDarkWaterSliderValue, tempDarkWaterSlider.value, Mathf.Min(1f, Utils.CalculatePercentage(GetDarkWater(), GetMaxDarkWaterCapacity())), updateDuration);
	}
	
	private void ChangeDarkWaterSliderValue(float updateVal){
		tempDarkWaterSlider.value = updateVal;
	}
	
	/// <summary>
	/// Refunds a share of a building's price. The share is cast to int, which drops the fraction.
	/// Example: a price of 333 at 0.5 gives 166.5, refunded as 166.
	/// </summary>
	public void AddResource(BuildingReference buildingInfo, float percentage=1.0f){
		switch(buildingInfo.costType){
		case UseResource.GOLD:
			AddResource(UseResource.GOLD, (int)(buildingInfo.buildCostGold*percentage));
			break;
		case UseResource.WATER:
			AddResource(UseResource.WATER, (int)(buildingInfo.buildCostElixir*percentage));
			break;
		case UseResource.DARK_WATER:
			AddResource(UseResource.DARK_WATER, (int)(buildingInfo.buildCostDarkElixir*percentage));
			break;
		case UseResource.GEM:
			AddResource(UseResource.GEM, (int)(buildingInfo.buildCostGem*percentage));
			break;
		}
	}
	#endregion
	
	#endregion
	
	#region STORAGE CAPACITY
	/// <summary>
	/// Changes a storage cap. A reload or a new level 1 storage adds its full capacity. An upgrade
	/// swaps the previous level's capacity for the new one, so the total counts each storage once.
	/// </summary>
	public void UpdateResourceMaxCap(UseResource type, BuildingReference buildingInfo, bool isReload) {
		switch(type)
		{
		case UseResource.GOLD:
			if(isReload)
				AddMaxGoldCapacity(buildingInfo.capacity);
			else{
				if(buildingInfo.level == 1) {
					AddMaxGoldCapacity(buildingInfo.capacity);
				} else {
					// Example: cap 3000, previous level 1500, new level 2500. The new cap is 3000
					// - 1500 + 2500 = 4000.
					BuildingReference temp = BuildingReference.Get(buildingInfo.type, BuildingReference.ListType.RESOURCES, buildingInfo.level-1);
					// Remove old data first before adding new data
					SetMaxGoldCapacity(GetMaxGoldCapacity() - temp.capacity + buildingInfo.capacity);
				}
			}
			break;
		case UseResource.WATER:
			if(isReload)
				AddMaxWaterCapacity(buildingInfo.capacity);
			else{
				if(buildingInfo.level == 1) {
					AddMaxWaterCapacity(buildingInfo.capacity);
				} else {
					BuildingReference temp = BuildingReference.Get(buildingInfo.type, BuildingReference.ListType.RESOURCES, buildingInfo.level-1);
					// Remove old data first before adding new data
					SetMaxWaterCapacity(GetMaxWaterCapacity() - temp.capacity + buildingInfo.capacity);
				}
			}
			break;
		case UseResource.DARK_WATER:
			if(isReload)
				AddMaxDarkWaterCapacity(buildingInfo.capacity);
			else{
				if(buildingInfo.level == 1) {
					AddMaxDarkWaterCapacity(buildingInfo.capacity);
				} else {
					BuildingReference temp = BuildingReference.Get(buildingInfo.type, BuildingReference.ListType.RESOURCES, buildingInfo.level-1);
					// Remove old data first before adding new data
					SetMaxDarkWaterCapacity(GetMaxDarkWaterCapacity() - temp.capacity + buildingInfo.capacity);
				}
			}
			break;
		}

		// A fight screen refreshes its whole user info panel. The base screen refreshes the
		// max-resource UI only when this is not a reload.
		if(isFightScreen){
			(Director.Instance.CurrentScreen as FightScreen).FightUIManager.DisplayUserInfo();
		}
		else
		{
			if(!isReload)
				UIManager.Instance.UpdateMaxResourceUI(type);
		}

	}// END UPDATE RESOURCE CAPACITY
	
	/// <summary>
	/// Passes while the total stays at or below the cap. Example: gold 950, cap 1000, adding 50
	/// gives 1000 and passes, although StoragesAreFull would report that same total as full.
	/// </summary>
	public bool CheckEnoughStorage(UseResource resourceType, int moreResource){
		switch(resourceType)
		{
		case UseResource.GOLD:
			if(GetGold() + moreResource > GetMaxGoldCapacity())
				return false;
			break;
		case UseResource.WATER:
			if(GetWater() + moreResource > GetMaxWaterCapacity())
				return false;
			break;
		case UseResource.DARK_WATER:
			if(GetDarkWater() + moreResource > GetMaxDarkWaterCapacity())
				return false;
			break;
		}
		return true;
	}

	public bool StoragesAreFull(UseResource resourceType)
	{
		return StoragesAreFull(resourceType, 0);
	}

	/// <summary>
	/// Reports full once the balance plus increaseResource reaches the cap. Reaching it exactly
	/// counts as full.
	/// </summary>
	public bool StoragesAreFull(UseResource resourceType, int increaseResource)
	{
		switch(resourceType)
		{
		case UseResource.GOLD:
			if(GetGold()+increaseResource >= GetMaxGoldCapacity())
				return true;
			break;
		case UseResource.WATER:
			if(GetWater()+increaseResource >= GetMaxWaterCapacity())
				return true;
			break;
		case UseResource.DARK_WATER:
			if(GetDarkWater()+increaseResource >= GetMaxDarkWaterCapacity())
				return true;
			break;
		}
		return false;
	}
	
	/// <summary>
	/// Returns 0 for any type without a case.
	/// </summary>
	public int GetResource(UseResource resourceType)
	{
		switch(resourceType)
		{
		case UseResource.GOLD:
			return GetGold();
		case UseResource.WATER:
			return GetWater();
		case UseResource.DARK_WATER:
			return GetDarkWater();
		case UseResource.GEM:
			return GetGem();
		}
		return 0;
	}//END GET RESOURCE VALUES
	
	/// <summary>
	/// GEM has no cap here and gets 0.
	/// </summary>
	public int GetMaxResourceCapacity(UseResource resourceType){
		switch(resourceType)
		{
		case UseResource.GOLD:
			return GetMaxGoldCapacity();
		case UseResource.WATER:
			return GetMaxWaterCapacity();
		case UseResource.DARK_WATER:
			return GetMaxDarkWaterCapacity();
		}
		return 0;
	}// GET RESOURCE
	#endregion
	
	#region Save/Load SHIELD
	
	//SAVE SHIELD DATA ON SERVER
	public JSONObject SaveShield() {
		// Writes the three cooldown slots in index order. "0" marks an empty slot, and LoadShield
		// reads the same marker back.
		JSONObject obj = new JSONObject();
		
		JSONArray sInfoArray = new JSONArray();
		for(int i = 0; i < shieldEndCooldownTime.Length; i++){
			if(shieldEndCooldownTime[i] != null)
				sInfoArray.Add(shieldEndCooldownTime[i].Value.ToString("yyyy/MM/dd HH:mm:ss"));
			else
				sInfoArray.Add("0");
		}
		obj.Add("sInfo", sInfoArray);
		
		return obj;
	}
	
	/// <summary>
	/// A plain method, not Unity's OnDestroy message, so it runs only when called. It cancels the
	/// three slider tweens and any tweens on this object, then clears the pools and targets. The
	/// animating flags and shown counts are left for Init to reset.
	/// </summary>
	public void Destroy(){
		LeanTween.cancel(tempGoldSlider.gameObject);
		LeanTween.cancel(tempWaterSlider.gameObject);
		LeanTween.cancel(tempDarkWaterSlider.gameObject);
		LeanTween.cancel(Instance.gameObject);
		finalDisplayGold = 0;
		goldPool = 0;
		holdGold = 0;
		
		finalDisplayWater = 0;
		waterPool = 0;
		holdWater = 0;

		finalDisplayDarkWater = 0;
		darkWaterPool = 0;
		holdDarkWater = 0;
	}
	
	/// <summary>
	/// Replaces the array with three empty slots.
	/// </summary>
	public void RemoveShieldCooldown(){
		shieldEndCooldownTime = new DateTime?[3];
	}// END REMOVE COOLDOWN TIME
	
	//LOAD SHIELD DATA ON CLIENT
	public void LoadShield(JSONObject j) {
		// Fills the slots from sInfo. More than three entries throw IndexOutOfRangeException, and
		// slots beyond a shorter list keep their earlier values. DateTime.Parse reads each string
		// using the current culture.
		JSONArray sInfoArray = j.GetArray("sInfo");
		int totalSeconds = 0;
		System.DateTime currentServerTime = SFSConnector.GetCurrentServerTime();
		for(int i = 0; i < sInfoArray.Length; i++){
			if(sInfoArray[i].Str != "0"){
				shieldEndCooldownTime[i] = DateTime.Parse(sInfoArray[i].Str);
				// The int cast applies before the + 1. A time 1.5 s in the past gives (int)-1.5 +
				// 1 = 0, which is kept. A time 2.3 s in the past gives -2 + 1 = -1, and the slot
				// is cleared.
				totalSeconds = (int) shieldEndCooldownTime[i].Value.Subtract(currentServerTime).TotalSeconds +1;
				if(totalSeconds < 0){
					shieldEndCooldownTime[i] = null;
					continue;
				}
			}else{
				shieldEndCooldownTime[i] = null;
			}
		}
	}// END LOAD SHIELD
	
	#endregion

	/// <summary>
	/// Returns localized names. Only GEM has a plural form, and other types return an empty string.
	/// </summary>
	public string GetResourceName(UseResource resourceType, bool isPlural=false)
	{
		switch(resourceType)
		{
		case UseResource.GOLD:
			return Localization.instance.Get("Resource_GOLD");
		case UseResource.WATER:
			return Localization.instance.Get("Resource_WATER");
		case UseResource.DARK_WATER:
			return Localization.instance.Get("Resource_DARK_WATER");
		case UseResource.GEM:
			if(isPlural)
				return Localization.instance.Get("Resource_GEM_plural");
			else
				return Localization.instance.Get("Resource_GEM");
		}
		return string.Empty;
	}

	/// <summary>
	/// Same cost-type switch as the BuildingReference overloads, read from the tile's reference. An
	/// unlisted type costs 0.
	/// </summary>
	public int GetBuildCost(TileObject selectedObj)
	{
		switch(selectedObj.reference.costType){
		case HUDUser.UseResource.GOLD:
			return selectedObj.reference.buildCostGold;
		case HUDUser.UseResource.WATER:
			return selectedObj.reference.buildCostElixir;
		case HUDUser.UseResource.DARK_WATER:
			return selectedObj.reference.buildCostDarkElixir;
		case HUDUser.UseResource.GEM:
			return selectedObj.reference.buildCostGem;		
		}
		return 0;
	}

	/// <summary>
	/// Asks SFSConnector to restart the game, then to wait for the restart.
	/// </summary>
	public void SaveAndRestartCallback(){
		SFSConnector.Self.RestartGame("OK");
		SFSConnector.Self.WaitForRestart();
	}
	
	/// <summary>
	/// Leagues count from 1 in groups of three. Example: league 7 gives type (7 - 1) / 3 = 2. C#
	/// division truncates toward zero, so league 0 gives type 0.
	/// </summary>
	public int GetLeagueType(int inputLeague) {
		return (inputLeague-1)/3;
	}

	/// <summary>
	/// League 7 gives ((7 - 1) % 3) + 1 = 1, and league 9 gives 3.
	/// </summary>
	public int GetLeagueLevel(int inputLeague) {
		return ((inputLeague-1)%3)+1;
	}

	public string GetLeagueLevelString(int inputLeague) {
		int level = ((inputLeague-1)%3)+1;
		// Type 5, which covers leagues 16 to 18, has no tier suffix. Otherwise tiers 1, 2 and 3
		// map to III, II and I.
		if(((inputLeague-1)/3) == 5)
			return "";
		if(level == 1)
		{
			return "III";
		}
		else if(level == 2)
		{
			return "II";
		}
		return "I";
	}
} // END CLASS
