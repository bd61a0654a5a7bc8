/*
 * Runs a concealed defensive tower. At battle setup it hides and swaps its attack range for a
 * short pre-reveal range. Its first PrepareFight reveals it, restores the full range and, outside
 * replays, registers it as a pathfinding target before any attack. While it is selected, its tower
 * sprite pulses between a tint that depends on the background and its current colour. A gunner
 * child object is hidden when the tower is destroyed and switched on again by
 * ShowCharacterOnBuilding or HideDestroyedBuilding.
 */
using UnityEngine;
using BattleData;

public class HiddenTesla : DefensiveBuilding 
{
	private bool isShow = false;
	private Transform dartBlower;
	private float activeRangeEnd;
	
	public override void Awake()
	{
		spriteScale = new Vector3(1f, 1f, 1f);
		spriteOffset = new Vector3(0, 0, 18f);
		addToTileBlock = false;
		base.Awake();
	}
	
	protected override void AnimateSelecting()
	{
		isAnimateSelecting = true;
		// AnimateSelecting and AnimateSelectingFadeIn name each other as completion callbacks, so
		// the colour keeps swinging until StopAnimateSelecting snaps it back. Backgrounds other
		// than the three listed levels start no fade.
		switch (floor.GetCurrentBackgroundType())
		{
			case Floor.BG_Type.LEVEL1:
				SpriteManager.ColorTo((buildingPrefab as ElectricalTowerPrefab).towerSprite, new Color(0.5f, 0.5f, 0.5f, 1.0f), colorAnimateSeconds, this.gameObject, "AnimateSelectingFadeIn", true);
				break;
			case Floor.BG_Type.LEVEL2:
				SpriteManager.ColorTo((buildingPrefab as ElectricalTowerPrefab).towerSprite, new Color(0.5f, 0.5f, 0.5f, 1.0f), colorAnimateSeconds, this.gameObject, "AnimateSelectingFadeIn", true);
				break;
			case Floor.BG_Type.LEVEL3:
				SpriteManager.ColorTo((buildingPrefab as ElectricalTowerPrefab).towerSprite, new Color(0.5215f, 0.619f, 1.0f, 1.0f), colorAnimateSeconds, this.gameObject, "AnimateSelectingFadeIn", true);
				break;
		}
	}
	
	protected override void AnimateSelectingFadeIn()
	{
		SpriteManager.ColorTo((buildingPrefab as ElectricalTowerPrefab).towerSprite, currentColor, colorAnimateSeconds, this.gameObject, "AnimateSelecting", true);
	}
	
	protected override void StopAnimateSelecting()
	{
		if (!Global.loadPrefabInBackground)
		{
			SpriteManager.ColorTo((buildingPrefab as ElectricalTowerPrefab).towerSprite, currentColor, 0, null, null, true);		
			isAnimateSelecting = false;
			if (isAnimateActive)
				AnimateWhenActive();
		}
	}
	
	public override void HideCharacterOnBuilding(bool isDestroyed)
	{		
		// The gunner is looked up on each call and cached here. ShowCharacterOnBuilding and
		// HideDestroyedBuilding do nothing with it until this lookup has found it.
		dartBlower = thisTransform.Find("ElectricalTower/ElectricalTowerGunner");
		if (isDestroyed && dartBlower != null)
		{
			dartBlower.gameObject.SetActive(false);
		}
	}
	
	public override void ShowCharacterOnBuilding()
	{
		if (dartBlower != null)
		{
			dartBlower.gameObject.SetActive(true);
		}
	}
	
	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();
		if (!Global.isViewingOther)
		{
			if (level < reference.maxLevel)
				uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_GOLD);
		}
	}
	
	public override void SetInfoBarType()
	{
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE_PER_SEC);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
	
	public override void PrepareSubStart()
	{
		// Example: a range of 2 to 7 becomes 0 to 2 while hidden. PrepareFight later restores the
		// end to 7 but leaves the start at 0.
		activeRangeEnd = rangeEnd;
		rangeEnd = rangeStart;
		rangeStart = 0;
		FightScreen.isHiddenTeslaShow = false;
		isShow = false;
		if (ShouldHideObject())
			Hide(true);
	}
	
	public bool IsUnderConstruction()
	{
		return IsInConstruction;
	}


	public override void PrepareFight()
	{
		// On the first call isShow is still false, so that call only reveals the tower; later
		// calls attack.
		isAttack = isShow;
		if (!isShow)
		{
			isShow = true;
			
			rangeEnd = activeRangeEnd;
			if (!FightScreen.isReplay)
			{
				DijkstraFinder finder = Director.Instance.CurrentScreen.GetFinder();
				AddTargetToMap(finder.targets);
				finder.PreCheckExistPreferTarget();
				Director.Instance.currentScreen.HiddenDartBlowerShow();
			}
			
			Show(true);
			child.gameObject.SetActive(true);
			(buildingPrefab as ElectricalTowerPrefab).PopUp(this);
			
			BattleEvent.BuildingShow(objectIndex);
		}
		if (IsInConstruction)
			isAttack = false;
		else
			base.PrepareFight();
	}
	
	public void BecomeActive()
	{
		if (targetSoldier != null)
		{
			isAttack = true;
		}
	}
	
	public override bool IsShow()
	{
		return isShow; 
	}
	
	public override void DisplayReplay()
	{
		if (IsInConstruction || !IsExist())
			return;
		
		Show(true);
		NGUITools.SetActive(child.gameObject, true);
		(buildingPrefab as ElectricalTowerPrefab).PopUp(this);
	}
	
	public override void HideDestroyedBuilding(bool isRecover)
	{
		base.HideDestroyedBuilding(isRecover);
		if (dartBlower != null)
		{
			dartBlower.gameObject.SetActive(true);
		}
	}
}
