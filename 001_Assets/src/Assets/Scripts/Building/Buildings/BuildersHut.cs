/*
 * Builder's hut whose isBuilderStart flag tracks whether its builder is working, with an optional
 * light that plays while work runs. On a fresh add it registers itself with the current screen and
 * refreshes the builder count UI.
 */
using fastJSON;
using Boomlagoon.JSON;
using UnityEngine;

public class BuildersHut : BuildingAnimation
{
	bool isBuilderStart;
	GameObject activeLight;
	
	public override void Awake()
	{
		this.spriteScale = new Vector3(1, 1, 1);
		this.spriteOffset = new Vector3(0f, 0f, 17f);
		this.buildingOffset = 9;
		base.Awake();
	}
	
	public override void PrepareAfterInit()
	{}
	
	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();
	}
	
	public override void SetInfoBarType()
	{
		this.infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
	
	/// <summary>
	/// When the hut is selected during active work, restarts the light so it is visible and
	/// animating.
	/// </summary>
	public override void SubUpdateWhenSelect()
	{
		if(isBuilderStart && activeLight != null)
			{
				activeLight.SetActive(true);
				activeLight.GetComponent<Animation>().Play();
			}
	}
	
	public override bool IsStartBuilder()
	{
		return isBuilderStart;
	}
	
	/// <summary>
	/// Start and finish keep the flag and the light in step, and the light is touched only when
	/// present.
	/// </summary>
	public override void StartBuilderWork()
	{
		isBuilderStart = true;
		if(activeLight != null)
			{
				activeLight.SetActive(true);
				activeLight.GetComponent<Animation>().Play();
			}
	}
	
	public override void FinishBuilderWork()
	{
		isBuilderStart = false;
		if(activeLight != null)
			{
				activeLight.SetActive(false);
				activeLight.GetComponent<Animation>().Stop();
			}
	}
	
	public override void CharacterStart()
	{
	}
	
	public override void CharacterBack()
	{
	}
	
	public override void AddBuildingData(bool isReload)
	{
		if(!isReload)
		{
			Director.Instance.CurrentScreen.RegisterBuilderHut(this);
			UIManager.Instance.UpdateNumBuilderUI();
		}
	}
	
	public override void AddDestroyAchievement()
	{
		UIAchievements.UpdateAchievement(11, 1);
	}

	/// <summary>
	/// Returns world positions offset from the bottom tile, one for the builder and one for the
	/// spot inside the hut.
	/// </summary>
	public override Vector3 GetBuilderPos()
	{
		return floor.TileToWorld(GetBottomTile()) + new Vector3(10, 10, 5);
	}

	public override Vector3 GetInsideHousePos()
	{
		return floor.TileToWorld(GetBottomTile()) + new Vector3(0, 5, 12);
	}

	public override void ItemFinishMoving(GameObject gameObj)
	{
	}
}
