/*
 * Handles the obstacles on the player's map (trees, stones, graves and a box of pearls): their
 * layout offsets, remove buttons, paid timed removal and the instant collection of graves. Remove
 * charges gold or elixir, or opens a purchase or free-builder popup, and then starts a timed
 * removal. FinishRemove grants a random 0–3 gem bonus, records the removal in the static
 * listRemovedObstacle, arms ObstacleManager's respawn timer and fades the object out before
 * destroying it. Tapping any grave collects every grave on the map at once, and a coroutine hands
 * them to ObjectManager after the fade. SaveRemovedObstacles drains the recorded removals into
 * JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;
using Random = UnityEngine.Random;

public class Obstacle : TileObject
{
	/// <summary>
	/// Shortfall of gold or elixir computed in Remove, e.g. a cost of 1000 gold with 600 held gives
	/// 400.
	/// </summary>
	private int numResourceToBuy;
	/// <summary>
	/// Gem cost of buying numResourceToBuy, passed to the purchase popup.
	/// </summary>
	private int gemPrice;
	/// <summary>
	/// Set while a grave collection is running so repeated taps are ignored, and cleared by
	/// RemoveGrave after the fade delay.
	/// </summary>
	private bool removingObstacle = false;
	private List<TileObject> tileObjectsWillBeRemove = new List<TileObject>();
	/// <summary>
	/// Fade duration shared by the graves, finished removals and the delayed destroy, so the object
	/// is destroyed only after it has faded.
	/// </summary>
	private float fadeoutSeconds = 0.5f;

	/// <summary>
	/// Removals waiting to be saved; FinishRemove adds to it and SaveRemovedObstacles serialises it
	/// and clears it.
	/// </summary>
	public static List<RemovedObstacle> listRemovedObstacle = new List<RemovedObstacle>();

	public override void Awake()
	{
		// Assigned before base.Awake so these values are already in place when it runs; obstacles
		// cannot be moved and are not added to the tile block.
		spriteScale = new Vector3(1, 1, 1);
		canMove = false;
		addToTileBlock = false;
		base.Awake();
	}

	public override void ShowEditMode(bool showAll = false)
	{
		base.ShowEditMode(showAll);
		// Leaves edit mode as soon as it is entered, so an obstacle never stays in edit mode.
		ExitEditMode();
	}

	/// <summary>
	/// Sets the building and sprite offsets for the given type; any type not listed keeps its
	/// current offsets. Returns this so the call can be chained.
	/// </summary>
	public TileObject SetType(Type type)
	{
		// Trees
		if (type == Type.MUSHROOM)
		{
			buildingOffset = 5f;
			spriteOffset = new Vector3(0f, 0f, 20f);
		}
		else if (type == Type.BUSH)
		{
			buildingOffset = 5f;
			spriteOffset = new Vector3(0f, 0f, 18f);
		}
		else if (type == Type.TRUNK1)
		{
			buildingOffset = 5f;
			spriteOffset = new Vector3(0f, 0f, 18f);
		}
		else if (type == Type.TRUNK2)
		{
			buildingOffset = 5f;
			spriteOffset = new Vector3(0f, 0f, 20f);
		}
		else if (type == Type.TRUNK_FALLEN)
		{
			buildingOffset = 5f;
			spriteOffset = new Vector3(0f, 0f, 20f);
		}
		else if (type == Type.SMALL_TREE)
		{
			buildingOffset = 5f;
			spriteOffset = new Vector3(0f, 0f, 20f);
		}
		else if (type == Type.MEDIUM_TREE)
		{
			buildingOffset = 5f;
			spriteOffset = new Vector3(0f, 0f, 20f);
		}
		else if (type == Type.LARGE_TREE)
		{
			buildingOffset = 8f;
			spriteOffset = new Vector3(0f, 0f, 20f);
		}
		// Stones
		else if (type == Type.SMALL_STONE1)
		{
			buildingOffset = 7f;
			spriteOffset = new Vector3(0f, 0f, 18f);
		}
		else if (type == Type.SMALL_STONE2)
		{
			buildingOffset = 7f;
			spriteOffset = new Vector3(0f, 0f, 18f);
		}
		else if (type == Type.SMALL_STONE3)
		{
			buildingOffset = 8f;
			spriteOffset = new Vector3(0f, 0f, 18f);
		}
		else if (type == Type.SMALL_STONE4)
		{
			buildingOffset = 8f;
			spriteOffset = new Vector3(0f, 0f, 18f);
		}
		else if (type == Type.PILLAR_STONE)
		{
			buildingOffset = 8f;
			spriteOffset = new Vector3(0f, 0f, 18f);
		}
		else if (type == Type.LARGE_STONE)
		{
			buildingOffset = 8f;
			spriteOffset = new Vector3(0f, 0f, 17f);
		}
		else if (type == Type.TOMB_STONE)
		{
			buildingOffset = 8f;
			spriteOffset = new Vector3(0f, 0f, 0f);
		}
		else if (type == Type.DARK_TOMB_STONE)
		{
			buildingOffset = 8f;
			spriteOffset = new Vector3(0f, 0f, 0f);
		}
		else if (type == Type.BOX_OF_PEARLS)
		{
			buildingOffset = 8f;
			spriteOffset = new Vector3(0f, 0f, 18f);
		}

		return this;
	}

	#region Override UI buttons

	public override void SetButtonsInfo()
	{
		// Clearing first means each early return below leaves the object with no buttons.
		uiObjectInfo.Clear();

		// Other player's village, do not hanle anything
		if (Global.isViewingOther)
			return;

		// In construction
		if (startBuildTime != null)
			return;

		// In edit mode, erase obs with popup or func click
		if (Global.isEditMode &&
			EditVillageUI.Instance != null &&
			EditVillageUI.Instance.isEraseMode)
			return;

		// Trees, mushrooms, bushes and the box of pearls are removed with elixir and stones with
		// gold; graves get no button because a tap collects them directly.
		if (type == Type.MUSHROOM)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_ELIXIR);
		}
		else if (type == Type.BUSH)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_ELIXIR);
		}
		else if (type == Type.TRUNK1)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_ELIXIR);
		}
		else if (type == Type.TRUNK2)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_ELIXIR);
		}
		else if (type == Type.TRUNK_FALLEN)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_ELIXIR);
		}
		else if (type == Type.SMALL_TREE)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_ELIXIR);
		}
		else if (type == Type.MEDIUM_TREE)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_ELIXIR);
		}
		else if (type == Type.LARGE_TREE)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_ELIXIR);
		}
		else if (type == Type.SMALL_STONE1)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_GOLD);
		}
		else if (type == Type.SMALL_STONE2)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_GOLD);
		}
		else if (type == Type.SMALL_STONE3)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_GOLD);
		}
		else if (type == Type.SMALL_STONE4)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_GOLD);
		}
		else if (type == Type.PILLAR_STONE)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_GOLD);
		}
		else if (type == Type.LARGE_STONE)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_GOLD);
		}
		else if (type == Type.BOX_OF_PEARLS)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_ELIXIR);
		}
	}

	protected override void HandleButtonPress(UniTouch touch)
	{
		// Every type except the two graves uses the normal button handling.
		if (type != Type.TOMB_STONE &&
			type != Type.DARK_TOMB_STONE)
		{
			base.HandleButtonPress(touch);
			return;
		}

		if (Global.isOnGameScreen && !removingObstacle)
		{			
			removingObstacle = true;
			// A tap on one grave collects every grave on the map, each paying out the removal
			// benefit of its reference entry and showing an effect and floating text.
			List<TileObject> getTileObjects = ObjectManager.Instance.GetTileObjects;
			List<TileObject> tileObjectsWillBeRemove = new List<TileObject>();
						
			for (int i = 0; i < getTileObjects.Count; i++)
			{
				TileObject obj = getTileObjects[i];
				if (obj.type == Type.TOMB_STONE || 
					obj.type == Type.DARK_TOMB_STONE)
				{
					if (obj.buildingPrefab != null)
					{
						obj.buildingPrefab.Fadeout(fadeoutSeconds);
					}
					tileObjectsWillBeRemove.Add(obj);
					if (obj.type == Type.TOMB_STONE) {
						EffectManager.Instance.Add (EffectReference.Type.SkullCollectCoffee, obj.transform, .1f * 25.0f);
						ObstacleReference p = ObstacleReference.Get(2014, 1);
						HUDUser.Instance.AddResource (HUDUser.UseResource.WATER, p.removalBenefitElixir, false);
						HUDRoot.Instance.AddFlyTextFollowObject(obj.transform.position, p.removalBenefitElixir.ToString(), new Color(136 / 255.0f, 78 / 255.0f, 21 / 255.0f), 0.0f, 1.0f, 1f, 0.0f, 0.5f, 0.0f, 80.3f);
					} else {
						ObstacleReference p1 = ObstacleReference.Get(2015, 1);
						HUDUser.Instance.AddResource (HUDUser.UseResource.DARK_WATER, p1.removalBenefitDarkElixir, false);
						HUDRoot.Instance.AddFlyTextFollowObject(obj.transform.position, p1.removalBenefitDarkElixir.ToString(), Color.yellow, 0.0f, 1.0f, 1f, 0.0f, 0.5f, 0.0f, 80.3f);
						EffectManager.Instance.Add (EffectReference.Type.SkullCollectCoffee, obj.transform, .1f * 25.0f);
					}
				}
			}
			AudioManager.Instance.PlayOtherSound(3003);
			// The graves are handed over only after fadeoutSeconds, so their fade-out can finish
			// first.
			StartCoroutine(RemoveGrave(tileObjectsWillBeRemove, fadeoutSeconds));
		}
	}

	private IEnumerator RemoveGrave(List<TileObject> tileObjectsWillBeRemove, float delaySeconds)
	{
		yield return new WaitForSeconds(delaySeconds);
		// ObjectManager receives the collected graves together with a flag that asks it to remove
		// them; removingObstacle is reset so later taps work again.
		ObjectManager.Instance.ShouldRemoveGraves = true;
		ObjectManager.Instance.Graves = tileObjectsWillBeRemove;
		removingObstacle = false;
	}

	/// <summary>
	/// Order matters: it checks affordability, then the builder, then deducts. If a nonzero gold
	/// cost is set, the obstacle is paid in gold; otherwise it is paid in elixir. Each popup path
	/// returns before anything is deducted. Pass checkBuilder false to skip the free-builder check.
	/// </summary>
	public void Remove(TileObject currentObj, bool checkBuilder = true)
	{
		// check in construction
		if (IsInConstruction)
		{
			UIObjectInfo.Instance.Show(currentObj);
			return;
		}

		uiObjectInfo.Clear();
		var currentReference = currentObj.reference as ObstacleReference;
		if (currentReference.removalCostGold != 0)
		{
			if (!HUDUser.Instance.CanPurchase(HUDUser.UseResource.GOLD, currentReference.removalCostGold))
			{
				numResourceToBuy = currentReference.removalCostGold - HUDUser.Instance.GetGold();
				gemPrice = UIShop.CalcResourceToGem(HUDUser.UseResource.GOLD, numResourceToBuy);

				UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, null,
					new object[]
					{
						UIPopupPurchaseResource.Type.REMOVE_OBSTACLE,
						currentObj,
						HUDUser.UseResource.GOLD,
						gemPrice,
						numResourceToBuy
					});

				return;
			}
		}
		else
		{
			if (!HUDUser.Instance.CanPurchase(HUDUser.UseResource.WATER, currentReference.removalCostElixir))
			{
				numResourceToBuy = currentReference.removalCostElixir - HUDUser.Instance.GetWater();
				gemPrice = UIShop.CalcResourceToGem(HUDUser.UseResource.WATER, numResourceToBuy);

				UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, null,
					new object[]
					{
						UIPopupPurchaseResource.Type.REMOVE_OBSTACLE,
						currentObj,
						HUDUser.UseResource.WATER,
						gemPrice,
						numResourceToBuy
					});
				
				return;
			}
		}

		// if doesnt have free builder, ask to use more gem
		if (checkBuilder && !Director.Instance.currentScreen.IsFreeBuilder())
		{
			// get building that has the highest build progress
			var highestBuildProgressBuilding = Director.Instance.currentScreen.GetMostFinishBuilding();
			// If hightest builder is min level, use gem to speedup
			if (highestBuildProgressBuilding != null)
			{
				var timeLeft = highestBuildProgressBuilding.GetBuildTimeLeftInt();
				
				var gemPriceToFinishNow = UIShop.CalcTimeToGem(timeLeft);
				// If finishing now costs no gems, no popup is shown and the removal goes ahead
				// without a free builder.
				if (gemPriceToFinishNow > 0)
				{
					UIPopup.Instance.SetContent(UIPopup.PopupType.FREE_BUILDER, null,
						new object[]
						{
							UIPopupFreeBuilder.Type.REMOVE_OBSTACLE,
							highestBuildProgressBuilding,
							this,
							gemPriceToFinishNow
						});

					return;
				}
			}
		}

		if (currentReference.removalCostGold != 0)
		{
			// A negative cost ends the call after the checks, without deducting anything or
			// starting a timer.
			if (currentReference.removalCostGold < 0)
			{
				return;
			}
			HUDUser.Instance.DeductResource(HUDUser.UseResource.GOLD, currentReference.removalCostGold);
		}
		else
		{
			if (currentReference.removalCostElixir < 0)
			{
				return;
			}
			HUDUser.Instance.DeductResource(HUDUser.UseResource.WATER, currentReference.removalCostElixir);
		}
		// The removal timer is based on server time, so the time left can be worked out from the
		// server clock.
		currentObj.StartBuildTime(false, SFSConnector.GetCurrentServerTime());
		
		UIObjectInfo.Instance.Show(currentObj);

		GameData.EnableSaveGame();
	}

	#endregion

	public void FinishRemove(TileObject currentObj, bool isReload)
	{
		// 3 is the REMOVE_OBSTACLES value in AchievementReference.AchievementType.
		UIAchievements.UpdateAchievement(3);

		int gem = 0;
		// Integer Range excludes its upper bound, so the bonus is 0, 1, 2 or 3 gems.
		gem = Random.Range(0, 4);

		// The respawn countdown starts from the moment removal finished (start time plus build
		// time), not from now; ObstacleManager keeps this only if no countdown is already pending.
		ObstacleManager.SetRespawnObstacleTime(currentObj.startBuildTime.Value.AddSeconds(currentObj.reference.buildTime));

		listRemovedObstacle.Add(new RemovedObstacle(currentObj.uId, currentObj.type, gem));

		if (!Global.openingShopOrCampaign) {
			HUDRoot.Instance.AddFlyTextFollowObject(floor.TileToWorld(GetTopTile()), "" + currentObj.reference.experienceGained, Color.blue, 0.15f, 1, 1f, 0f, 0.5f, 0.8f);
		}

		if (gem > 0)
		{
			HUDUser.Instance.AddResource(HUDUser.UseResource.GEM, gem);
			if (!Global.openingShopOrCampaign) {
				HUDRoot.Instance.AddFlyTextFollowObject(floor.TileToWorld(GetTopTile()), "" + gem, Color.green, 0f, 1f, 1f, 0f, 0.5f, 0.8f);
			}

			// On reload the gems are still granted, but the announcement text is skipped.
			if (!isReload)
			{
				if (gem == 1)
				{
					// The variables are set before GetProcessString so the message text can fill
					// them in; one gem and several gems use different message keys.
					UIVariables.AddVar("name", Localization.instance.Get(reference.type.ToString().ToUpper() + "_NAME"));
					if (!Global.openingShopOrCampaign) {
						HUDRoot.Instance.AddFlyText(Vector3.zero,
						StringProcessor.GetProcessString("FlyText_RemoveObstacleFoundGem"), Color.white, 0, 3, false);
					}
				}
				else
				{
					UIVariables.AddVar("gemNum", gem.ToString());
					UIVariables.AddVar("name", Localization.instance.Get(reference.type.ToString().ToUpper() + "_NAME"));
					if (!Global.openingShopOrCampaign) {
						HUDRoot.Instance.AddFlyText(Vector3.zero,
						StringProcessor.GetProcessString("FlyText_RemoveObstacleFoundMoreGems"), Color.white, 0, 3, false);
					}
				}
			}
		}

		ShowEffectWhenFinishRemove();

		currentObj.buildingPrefab.Fadeout(fadeoutSeconds);

		// Finish obstacle remove, click info button to reopen ui info - 2
		if (ObjectManager.Instance.currentObject != null &&
		    ObjectManager.Instance.currentObject == currentObj)
		{
			UIObjectInfo.Instance.Hide(currentObj);
		}

		// The object leaves ObjectManager's lists now, but its GameObject is destroyed only after
		// the fade, in DestroyObstacleAfterRemove.
		ObjectManager.Instance.Remove(currentObj, doDestroy: true);

		StartCoroutine(DestroyObstacleAfterRemove(currentObj, fadeoutSeconds, currentObj.reference.experienceGained, gem));
	}

	/// <summary>
	/// After the fade it destroys the obstacle and then re-checks the placement of the selected
	/// object or the temporary object being placed, because the tiles the obstacle held are now
	/// free.
	/// </summary>
	private IEnumerator DestroyObstacleAfterRemove(TileObject currentObj, float delaySeconds, int expGained, int gem)
	{
		yield return new WaitForSeconds(delaySeconds);
		DestroyImmediate(currentObj.gameObject);

		if (ObjectManager.Instance.currentObject != null &&
		    ObjectManager.Instance.currentObject == currentObj)
		{
			ObjectManager.Instance.currentObject.forcedRecalculatePath = true;
			if (ObjectManager.Instance.currentObject.ValidatePositionWhenFinishObstacle() &&
			    !ObjectManager.Instance.currentObject.isHolding)
			{
				ObjectManager.Instance.currentObject.SetState(State.FINISH_MOVING);
				ObjectManager.Instance.currentObject.PlaceWall();
				ObjectManager.Instance.currentObject.SetState(State.SELECTING);
				ObjectManager.Instance.CalculateSurroundBlocks();
			}
		}
		else if (ObjectManager.Instance.tempTileObject != null)
		{
			ObjectManager.Instance.tempTileObject.forcedRecalculatePath = true;
			ObjectManager.Instance.tempTileObject.ValidatePositionWhenFinishObstacle();
			ObjectManager.Instance.tempTileObject.SnapToWorld();
			ObjectManager.Instance.CalculateSurroundBlocks();
		}
	}

	public override void DisplayBuildTimeLeft()
	{
		if (Global.isViewingOther)
		{
			return;
		}

		var buildTimeLeftString = GetBuildTimeLeftString();
		// Fraction of the work already done, e.g. a 60-second removal with 15 seconds left gives
		// (60 - 15) / 60 = 0.75.
		BuildProgress.slider.value = (buildFinishTimeSeconds - GetBuildTimeLeftFloat())/buildFinishTimeSeconds;
	
		// A null time string means the timer has run out, so the procedure is enabled, its time is
		// set once and the removal is finished.
		if (buildTimeLeftString != null)
		{
			BuildTimeHUD.label.text = buildTimeLeftString;
			canProcedure = false;
			startProcedureTime = null;
		}
		else
		{
			canProcedure = true;
			if (startProcedureTime == null)
				startProcedureTime = GetProcedureTime();
			FinishBuilding(false);
		}
	}

	private void ShowEffectWhenFinishRemove()
	{
		if (type == Type.MUSHROOM)
		{
		}
		else if (type == Type.BUSH)
		{
		}
		else if (type == Type.TRUNK1)
		{
		}
		else if (type == Type.TRUNK2)
		{
		}
		else if (type == Type.TRUNK_FALLEN)
		{
		}
		else if (type == Type.SMALL_TREE)
		{
		}
		else if (type == Type.MEDIUM_TREE)
		{
		}
		else if (type == Type.LARGE_TREE)
		{
		}
		else if (type == Type.SMALL_STONE1)
		{
		}
		else if (type == Type.SMALL_STONE2)
		{
		}
		else if (type == Type.SMALL_STONE3)
		{
		}
		else if (type == Type.SMALL_STONE4)
		{
		}
		else if (type == Type.PILLAR_STONE)
		{
		}
		else if (type == Type.LARGE_STONE)
		{
		}
	}

	/// <summary>
	/// Returns every pending removal as JSON and empties the list, so each removal is saved once.
	/// </summary>
	public static JSONArray SaveRemovedObstacles()
	{
		JSONArray result = new JSONArray();
		for (int i = 0; i < listRemovedObstacle.Count; i++)
		{
			result.Add(listRemovedObstacle[i].ToJsonObject());
		}
		listRemovedObstacle.Clear();
		return result;
	}

	/// <summary>
	/// Refunds the full cost to the resource that Remove charged, using the same rule (gold if a
	/// gold cost is set, else elixir), then restores the buttons and selection state.
	/// </summary>
	public void CancelRemove(TileObject currentObj)
	{
		var currentReference = currentObj.reference as ObstacleReference;
		if (currentReference.removalCostGold != 0)
		{
			HUDUser.Instance.AddResource(HUDUser.UseResource.GOLD, currentReference.removalCostGold);
		}
		else
		{
			HUDUser.Instance.AddResource(HUDUser.UseResource.WATER, currentReference.removalCostElixir);
		}

		(currentObj as Obstacle).SetButtonsInfo();
		UIObjectInfo.Instance.Show(currentObj);
		currentObj.SetState(State.SELECTING);

		GameData.EnableSaveGame();
	}

	public override bool IsObstacle()
	{
		// Graves are not counted as obstacles, so they do not count towards ObstacleManager's
		// obstacle cap.
		switch (type)
		{
			case Type.TOMB_STONE:
			case Type.DARK_TOMB_STONE:
				return false;
		}

		return true;
	}

	public override bool IsGrave()
	{
		switch (type)
		{
		case Type.TOMB_STONE:
			return true;
		case Type.DARK_TOMB_STONE:
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// Save record of one finished removal: the object's uId, its type and the gems it gave.
	/// </summary>
	public struct RemovedObstacle
	{
		private string uId;
		public int gem;
		private Type type;

		public RemovedObstacle(string uId, Type type, int gem)
		{
			this.uId = uId;
			this.gem = gem;
			this.type = type;
		}

		public JSONObject ToJsonObject()
		{
			JSONObject jsonObject = new JSONObject();
			jsonObject.Add("uId", uId);
			jsonObject.Add("gem", gem);
			// Written under the key "ty" as its integer value.
			jsonObject.Add("ty", (int) type);

			return jsonObject;
		}
	}
}
