/*
 * Sets up an air-targeting bomb placed off the tile block, with damage and rearm-cost info bars.
 * It reports itself as both a bomb and a seeking air bomb. Its village animation plays on the home
 * and view-other screens and again once building finishes, and when it dies it spawns a
 * homing-missile hit effect at the opponent's position.
 */
using UnityEngine;

public class SeekingAirBomb : AirBomb 
{
	private Vector3 currentPos;
	
	private float timer;
    private float flySpeed = 0.08f;
	private float bulletDistanceX;
	private float bulletDistanceY;
	private float distanceDivider;
	private Vector3 startPos;
	private float bulletSpeed;
	private float multiplier;

    private float increment = 1f;
	
	public override void Awake()
	{
		base.Awake();
		spriteScale = new Vector3(1f, 1f, 1f);
		spriteOffset = new Vector3(0, 0, 6f);
		addToTileBlock = false;
	}
	
	public override void SetInfoBarType()
	{
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE);
		infoBarTypes.Add(UIPopupInfo.BarType.REARM_COST);
	}
	
	/// <summary>
	/// Overrides the base with no action, so no building data is added.
	/// </summary>
	public override void AddBuildingData(bool isReload)
	{
	}	
	public override bool IsBomb()
	{
		return true;
	}
	
	public override void PrepareAfterInit()
	{
		if ((Director.Instance.IsGameScreen() || Director.Instance.IsViewOther()))
			PlayVillageAnimation();
	}
	
	public override void DieEffect()
	{
		EffectManager.Instance.Add(EffectReference.Type.HomingMissileHits, opponentPos);  
	}
	
	public override bool IsSeekingAirBomb()
	{
		return true;
	}

	public override void FinishBuildingCallback()
	{
		base.FinishBuildingCallback();
		PlayVillageAnimation();
	}
}
