/// <summary>
/// Lets a defending shooting unit summon skeleton units onto the walkable tiles around it from time
/// to time, pausing its current action while it does so. Substart loads the cooldown and the two
/// caps, then starts polling SpwanEvent every 0.1 seconds. Once the cooldown has passed, SpwanEvent
/// prunes dead skeletons from listSoldiers, switches the unit to IDLE, maps the neighbouring tiles
/// with SetSpawnTile and spawns through SpawnSkeleton. Half a second later, BackAfterSpawn restores
/// the saved oldState or drops a lost target. SetSpawnTile and SpawnSkeleton share walkTiles, tiles
/// and spawnPoint, which are rebuilt on every spawn. SetSoldierManager must supply the UnitManager
/// before the first spawn, because SpawnSkeleton calls it.
/// </summary>
public class DefendSoldierWitch : DefendUnitShooting
{
	private UnitManager uManager;
	private int numSkeleton;
	private float lastSpawntime;
	private int[] walkTiles = new int[8];
	private Tile[] tiles = new Tile[8];
	private int uType = 24;
	private int MAX_SPAWN_SKELETON = 3;
	private int MAX_ALL_SKELETON = 6;
	private float coolDowntime = 6f;
	private System.Collections.Generic.List<int> spawnPoint = new System.Collections.Generic.List<int>();
	private System.Collections.Generic.List<SoldierBaseObject> listSoldiers = new System.Collections.Generic.List<SoldierBaseObject>();
	public override void Substart()
	{
		// The out arguments replace the field initializer values of the cooldown, the per-wave cap
		// and the total cap with values for this unit type and level.
		SoldierReference.SetUnitProperties(this.unitType, this.unitLevel, out this.coolDowntime, out this.MAX_SPAWN_SKELETON, out this.MAX_ALL_SKELETON);
		base.Substart();
		// The first spawn can come no sooner than one second after start, which is also when
		// polling begins.
		this.lastSpawntime = UnityEngine.Time.time + 1f;
		base.InvokeRepeating("SpwanEvent", 1f, 0.1f);
	}
	private void SpwanEvent()
	{
		if (UnityEngine.Time.time <= this.lastSpawntime || this.isActionStopped)
		{
			return;
		}
		// Removes null or dead skeletons; the i-- cancels the i++, so the element shifted into
		// slot i is checked as well.
		int i = 0;
		while (i < this.listSoldiers.Count)
		{
			if (this.listSoldiers[i] == null || this.listSoldiers[i].IsDie())
			{
				this.listSoldiers.RemoveAt(i);
				i--;
			}
			i++;
		}
		this.numSkeleton = this.listSoldiers.Count;
		// While the live count equals the total cap, no wave starts and the cooldown is not reset,
		// so the check repeats every 0.1 seconds.
		if (this.numSkeleton == this.MAX_ALL_SKELETON)
		{
			return;
		}
		this.lastSpawntime = UnityEngine.Time.time + this.coolDowntime;
		// A NONE state is not saved, so in that case oldState keeps the value it already had.
		if (this.state != UnitBaseObject.State.NONE)
		{
			this.oldState = this.state;
		}
		this.SetState(UnitBaseObject.State.IDLE, DortefenCharacter.Substate.CENTER);
		// isSpawnUnit stays true until BackAfterSpawn clears it 0.5 seconds later.
		this.isSpawnUnit = true;
		this.characterControl.UpdateSubstate(this.spriteDirection, this.isFaceLeft, true);
		this.SetSpawnTile();
		this.SpawnSkeleton();
		base.Invoke("BackAfterSpawn", 0.5f);
	}
	private void BackAfterSpawn()
	{
		this.isSpawnUnit = false;
		if (this.isActionStopped)
		{
			return;
		}
		// If the target is alive and within attackDistance, the unit resumes via ReachDestination;
		// if it is out of range and the unit had been attacking, the target is dropped instead.
		if (this.isAttackUnit && this.opponentUnit != null && !this.opponentUnit.IsDie())
		{
			this.tmpVector3 = this.opponentUnit.GetCurrentPos();
			if (Utils.VectorDistance(this.thisTransform.position, this.tmpVector3) <= this.attackDistance)
			{
				this.ReachDestination();
				return;
			}
			if (this.oldState == UnitBaseObject.State.ATTACK)
			{
				this.isAttackUnit = false;
				this.opponentUnit = null;
				return;
			}
		}
		// The target is cleared when no state was saved, or when an attack was pending but the
		// target is gone; any other saved state is restored.
		if (this.oldState == UnitBaseObject.State.NONE || ((this.isAttackUnit || this.oldState == UnitBaseObject.State.ATTACK) && (this.opponentUnit == null || this.opponentUnit.IsDie())))
		{
			this.isAttackUnit = false;
			this.opponentUnit = null;
		}
		else
		{
			this.SetState(this.oldState, DortefenCharacter.Substate.CENTER);
			this.characterControl.UpdateSubstate(this.spriteDirection, this.isFaceLeft, true);
			if (this.state == UnitBaseObject.State.NONE)
			{
				this.isAttackUnit = false;
				this.opponentUnit = null;
			}
		}
	}
	private void SetSpawnTile()
	{
		// The unit's own tile is found from its position minus snapOffset, and its eight
		// neighbours are checked from there.
		Tile tileFromPos = this.pathFinder.GetTileFromPos(this.thisTransform.position - this.snapOffset);
		this.spawnPoint.Clear();
		// Slots 1 to 8 circle the tile: 1 is (x, y+1), 3 is (x+1, y), 5 is (x, y-1), 7 is (x-1,
		// y), with the diagonals between them. Diagonals are tested first, so they come first in
		// spawnPoint.
		this.SetTile(2, tileFromPos.xPos + 1, tileFromPos.yPos + 1);
		this.SetTile(4, tileFromPos.xPos + 1, tileFromPos.yPos - 1);
		this.SetTile(6, tileFromPos.xPos - 1, tileFromPos.yPos - 1);
		this.SetTile(8, tileFromPos.xPos - 1, tileFromPos.yPos + 1);
		this.SetTile(1, tileFromPos.xPos, tileFromPos.yPos + 1);
		this.SetTile(3, tileFromPos.xPos + 1, tileFromPos.yPos);
		this.SetTile(5, tileFromPos.xPos, tileFromPos.yPos - 1);
		this.SetTile(7, tileFromPos.xPos - 1, tileFromPos.yPos);
	}
	/// <summary>
	/// Stores the neighbour at zero-based slot index-1 in tiles and marks walkTiles with 1 or 0;
	/// the slot is added to spawnPoint only when walkable.
	/// </summary>
	private void SetTile(int index, int tileX, int tileY)
	{
		if (this.pathFinder.IsTileWalkable(new Tile(tileX, tileY)))
		{
			this.walkTiles[index - 1] = 1;
			this.spawnPoint.Add(index - 1);
		}
		else
		{
			this.walkTiles[index - 1] = 0;
		}
		this.tiles[index - 1] = new Tile(tileX, tileY);
	}
	private void SpawnSkeleton()
	{
		UnityEngine.Vector3 position = UnityEngine.Vector3.zero;
		int num = 0;
		int index = 0;
		int count = this.spawnPoint.Count;
		// Wave size is the room left under the total cap, limited by the per-wave cap: with
		// MAX_ALL_SKELETON 6, 4 alive and MAX_SPAWN_SKELETON 3, this gives min(2, 3) = 2.
		int num2 = UnityEngine.Mathf.Min(this.MAX_ALL_SKELETON - this.numSkeleton, this.MAX_SPAWN_SKELETON);
		// With no walkable neighbour, the whole wave is added at Vector3.zero.
		if (count == 0)
		{
			for (int i = 0; i < num2; i++)
			{
				this.listSoldiers.Add(this.uManager.AddSkeleton(this.uType, 1, position, -1));
			}
			return;
		}
		while (num < num2)
		{
			// Each skeleton picks a random walkable slot on its own, so several can land on the
			// same tile.
			index = UnityEngine.Random.Range(0, count);
			num++;
			this.numSkeleton++;
			position = this.pathFinder.GetPosFromTile(this.tiles[this.spawnPoint[index]]);
			this.listSoldiers.Add(this.uManager.AddSkeleton(this.uType, 1, position, -1));
		}
	}
	public void SetSoldierManager(UnitManager soldierManager)
	{
		this.uManager = soldierManager;
	}
}
