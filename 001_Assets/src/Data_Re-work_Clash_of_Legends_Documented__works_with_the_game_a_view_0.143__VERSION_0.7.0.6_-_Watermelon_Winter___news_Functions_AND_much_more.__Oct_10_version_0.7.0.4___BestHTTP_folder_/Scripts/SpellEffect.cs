/// <summary>
/// Despawns a pooled spell effect back to MyPoolManager once its duration has passed on the network
/// clock, with the duration scaled by replay speed. Init must run on each spawn to reset the flag
/// and start time. During replays, Update polls the expiry check each frame. BattleEnd clears the
/// child particles and despawns early.
/// </summary>
public class SpellEffect : UnityEngine.MonoBehaviour
{
	private float startTime;
	private bool isDespawn;
	private float effectDuration;
	private UnityEngine.ParticleSystem[] childs;
	public void Init(int eDuration)
	{
		this.isDespawn = false;
		this.effectDuration = (float)eDuration;
		this.startTime = (float)UnityEngine.Network.time;
	}
	public void Update()
	{
		if (FightScreen.isReplay)
		{
			this.CheckExpire();
		}
	}
	public bool CheckExpire()
	{
		// Dividing by playSpeed shortens the lifetime: 4 seconds at speed 2 expires 2 seconds
		// after start. isDespawn stops a second despawn.
		if (!this.isDespawn && (float)UnityEngine.Network.time > this.startTime + this.effectDuration / BattleReplay.playSpeed)
		{
			this.isDespawn = true;
			this.name = "01_" + this.name;
			MyPoolManager.Despawn(base.transform, 0f);
			return true;
		}
		return false;
	}
	public void AdjustTime(float fasterFactor)
	{
		// num is minus the elapsed time, so scaling it scales elapsed time: started 3 seconds ago
		// with factor 2 becomes 6 seconds ago.
		float num = this.startTime - (float)UnityEngine.Network.time;
		num *= fasterFactor;
		this.startTime = (float)UnityEngine.Network.time + num;
	}
	public void BattleEnd()
	{
		if (!this.isDespawn)
		{
			this.isDespawn = true;
			this.name = "01_" + this.name;
			base.CancelInvoke("CheckExpire");
			this.childs = base.transform.GetComponentsInChildren<UnityEngine.ParticleSystem>();
			UnityEngine.ParticleSystem[] array = this.childs;
			for (int i = 0; i < array.Length; i++)
			{
				UnityEngine.ParticleSystem particleSystem = array[i];
				if (particleSystem != null)
				{
					particleSystem.Clear();
				}
			}
			MyPoolManager.Despawn(base.transform, 0f);
		}
	}
}
