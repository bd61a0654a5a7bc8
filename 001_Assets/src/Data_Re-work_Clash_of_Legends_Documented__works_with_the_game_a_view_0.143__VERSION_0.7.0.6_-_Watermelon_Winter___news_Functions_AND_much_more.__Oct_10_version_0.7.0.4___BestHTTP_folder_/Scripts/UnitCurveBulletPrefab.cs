/// <summary>
/// Moves a projectile from its launch point toward a target position along a straight line in x and
/// z, bent on z by an AnimationCurve. AttackProperties records the target and damage, and
/// StartShoot fixes the start point and flight time. FixedUpdate then advances the position by
/// elapsed time, while TrackTarget, polled every 0.1 seconds, either finishes the shot near the
/// target or re-aims when the target has moved. Both paths clear shooting before calling
/// OnBulletReachedDestination.
/// </summary>
public class UnitCurveBulletPrefab : UnitBulletPrefab
{
	private float timer;
	private UnityEngine.Vector3 startPos;
	public UnityEngine.AnimationCurve effectCurve;
	private float bulletDistanceX;
	private float bulletDistanceY;
	private UnityEngine.Vector3 bulletPos = new UnityEngine.Vector3(0f, 99f, 0f);
	private float distanceDivider;
	private float bulletSpeed;
	public override void AttackProperties(UnityEngine.Vector3 objPos, float hitDamage, SoldierBaseObject tObject, TileObject bObject, string bulletPrefabName)
	{
		this.bulletPrefabName = bulletPrefabName;
		this.targetObj = tObject;
		this.buildingObj = bObject;
		this.targetPos = objPos;
		// A zero or negative hitDamage leaves the current damage unchanged.
		if (hitDamage > 0f)
		{
			this.damage = hitDamage;
		}
		this.isAttackUnit = (this.targetObj != null);
	}
	public override void StartShoot()
	{
		this.startPos = this.thisTransform.position;
		this.bulletPos = this.startPos;
		this.bulletDistanceX = this.targetPos.x - this.startPos.x;
		this.bulletDistanceY = this.targetPos.z - this.startPos.z;
		this.multiplySpeed = 1.25f;
		// distanceDivider is the flight time in seconds at 125 units per second; a 250-unit shot
		// takes 2 seconds.
		this.distanceDivider = Utils.VectorDistance(this.targetPos, this.startPos) / (this.multiplySpeed * 100f);
		this.shooting = true;
		this.timer = 0f;
		base.InvokeRepeating("TrackTarget", 0.2f, 0.1f);
	}
	public override void TrackTarget()
	{
		if (this.targetObj == null && FightScreen.isReplay && this.replayUnit == null)
		{
			base.CancelInvoke("TrackTarget");
			return;
		}
		// Finishes the shot once the actual transform is within 4 units of the aim point.
		this.bulletCurrentDistance = Utils.VectorDistance(this.thisTransform.position, this.targetPos);
		if (this.bulletCurrentDistance < 4f)
		{
			this.shooting = false;
			this.OnBulletReachedDestination();
			return;
		}
		// When the target unit, or replayUnit during a replay, has moved more than 5 units from
		// targetPos, the aim and flight time are recomputed from the original startPos. Because
		// timer keeps running, the progress fraction jumps at once.
		if ((this.targetObj != null && Utils.VectorDistance(this.targetObj.GetTargetUnitPos(), this.targetPos) > 5f) || (FightScreen.isReplay && this.replayUnit != null && Utils.VectorDistance(this.replayUnit.GetTargetUnitPos(), this.targetPos) > 5f))
		{
			this.targetPos = ((FightScreen.isReplay && this.replayUnit != null) ? this.replayUnit.GetTargetUnitPos() : this.targetObj.GetTargetUnitPos());
			this.bulletDistanceX = this.targetPos.x - this.startPos.x;
			this.bulletDistanceY = this.targetPos.z - this.startPos.z;
			this.distanceDivider = Utils.VectorDistance(this.targetPos, this.startPos) / (this.multiplySpeed * 100f);
		}
	}
	private void FixedUpdate()
	{
		if (!this.shooting || this.effectCurve == null)
		{
			return;
		}
		// The shot ends when the planned time is used up or the computed position is within 12
		// units of the target.
		if (this.timer >= this.distanceDivider || Utils.VectorDistance(this.bulletPos, this.targetPos) < 12f)
		{
			this.shooting = false;
			this.OnBulletReachedDestination();
			return;
		}
		this.timer += UnityEngine.Time.deltaTime;
		this.bulletPos.x = this.timer / this.distanceDivider * this.bulletDistanceX + this.startPos.x;
		// The curve value at the progress fraction is scaled by the x span and added to z: with
		// bulletDistanceX of 200 and a curve value of 0.5, z shifts by 100.
		this.bulletPos.z = this.timer / this.distanceDivider * this.bulletDistanceY + this.startPos.z + this.effectCurve.Evaluate(this.timer / this.distanceDivider) * UnityEngine.Mathf.Abs(this.bulletDistanceX);
		this.thisTransform.position = this.bulletPos;
	}
}
