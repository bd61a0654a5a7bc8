/*
 * Respawns obstacles on the player's map at one per fixed period (28800 s, i.e. 8 hours), up to a
 * cap of 40. The static startRespawnTime marks the start of the current period. Init catches up on
 * missed spawns, and a timer repeating every 5 seconds spawns obstacles as periods pass. Each
 * spawn moves the mark on by one period, and reaching the cap stops the timer and clears the mark.
 * Save and LoadData keep the mark as text.
 */
using UnityEngine;
using System;
using Boomlagoon.JSON;

public class ObstacleManager : MonoBehaviour
{
	private int respawnTimeSeconds = 28800;
	private int maxObstacle = 40;
	/// <summary>
	/// Shared across scenes and saved; null means no respawn countdown is pending.
	/// </summary>
	public static DateTime? startRespawnTime = null;
	public static DateTime? bopRespawnTime = null;

	// Singleton Pattern

	public static ObstacleManager Instance { get; private set; }
	
	void Start()
	{
		Instance = this;
	}

	public void Init()
	{
		// A saved start time means spawns may be due, so they are added now; otherwise a countdown
		// starts from now only if the map is under the cap.
		if (startRespawnTime != null)
		{
			AddObstacles();
		}
		else
		{
			if (CountObstacles() < maxObstacle)
			{
				startRespawnTime = SFSConnector.GetCurrentServerTime();
			}
		}

		StartCountDown();
	}

	/// <summary>
	/// Keeps an existing start time, so the earliest pending period is not pushed back by later
	/// removals.
	/// </summary>
	public static void SetRespawnObstacleTime(DateTime finishRemovedTime)
	{
		if (startRespawnTime == null)
			startRespawnTime = finishRemovedTime;

		if (Instance != null)
			Instance.StartCountDown();
	}

	public void SetRespawnObstacleTime(DateTime finishRemovedTime, bool isReload)
	{
		// On reload the time is recorded but no countdown starts.
		if (startRespawnTime == null && CountObstacles() <= maxObstacle)
		{
			startRespawnTime = finishRemovedTime;
			if (!isReload)
				StartCountDown();
		}
		else if (!isReload)
		{
			StartCountDown();
		}
	}
	
	private static int CountObstacles()
	{
		int obstacleCount = 0;
		
		//Count normal Obs
		for (int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++)
		{
			if (ObjectManager.Instance.tileObjects[i].IsObstacle())
				obstacleCount++;
		}

		return obstacleCount;
	}

	#region StartCountDown
	public void StartCountDown()
	{
		// Won't start a second repeating call, and only starts one if a time is set.
		if (!IsInvoking("CountDown"))
		{
			if (startRespawnTime != null || bopRespawnTime != null)
			{
				InvokeRepeating("CountDown", 5, 5);
			}
		}
	}

	private void StopCountDown(bool isClearTime)
	{
		if (isClearTime)
			startRespawnTime = null;
		CancelInvoke("CountDown");
	}
	

	private void CountDown()
	{
		if (startRespawnTime != null)
		{
			var timeElapsed = (int)SFSConnector.GetCurrentServerTime().Subtract((DateTime)startRespawnTime).TotalSeconds;
			// Integer division counts whole periods, e.g. 30000 / 28800 = 1, so a spawn happens
			// only once a full period has passed; nothing spawns while editing.
			if (Mathf.Round(timeElapsed/respawnTimeSeconds) > 0 && !Global.isEditMode)
			{
				AddObstacles();
			}
		}
	}
	#endregion

	private void AddObstacles()
	{
		var currentTime = SFSConnector.GetCurrentServerTime();
		bool hasAdd = false;
		int t = (int) currentTime.Subtract((DateTime) startRespawnTime).TotalSeconds;

		// E.g. start 10:00 and now 03:00 the next day gives 61200 / 28800 = 2 spawns, moving the
		// start on to 02:00.
		var newObsNum = Mathf.Round(t/respawnTimeSeconds);
		for (int i = 0; i < newObsNum; i++)
		{
			if (CountObstacles() < maxObstacle)
			{
				var trees = SpawnTrees();

				var tile = Floor.Instance.FindRandomEmptyPlace(trees.numTileOneSide);
				// With no free space found, nothing is added and the start time stays where it is,
				// so the missed period is tried again later.
				if (tile != null)
				{
					JSONObject tileInfo = new JSONObject();
					tileInfo.Add("ty", (int) trees.type);

					JSONArray position = new JSONArray();
					position.Add(tile.xPos);
					position.Add(tile.yPos);
					position.Add(7);
					position.Add(0);
					position.Add(false);
					position.Add("null");

					tileInfo.Add("ti", position);

					(((GameScreen) Director.Instance.currentScreen).objectManager).Add(tileInfo,
						TileObject.State.PLACED, ObjectManager.Instance.gameObject);
					startRespawnTime = ((DateTime) startRespawnTime).AddSeconds(respawnTimeSeconds);
					hasAdd = true;
				}
			}
			else
			{
				// At the cap the countdown stops and the time is cleared; Init or a later removal
				// starts it again.
				StopCountDown(true);
				break;
			}
		}

		if (hasAdd)
		{
			Manager.gameData.SaveChangesOnly(true, false);
		}
	}

	public static void LoadData(string time, string boxOfPearlTime, bool alreadySpawnFirstBOP)
	{
		// Empty or missing text becomes "null", the same text Save writes when no time is set.
		if (time == string.Empty || time == null)
			time = "null";
		startRespawnTime = Utils.ConvertStringToTime(time);
	}

	public ObstacleReference SpawnTrees()
	{
		// Weighted pick: a roll of 0–999 is compared with running totals of weight × 1000. With
		// weights 0.3 and 0.7, a roll of 250 picks the first and 500 picks the second. If no total
		// is reached, the first entry is used.
		int prob = UnityEngine.Random.Range(0, 1000);
		int thresold = 0;
		for (int i = 0; i < ObstacleReference.spawnTrees.Count; i++)
		{
			if (prob <= thresold + ObstacleReference.spawnTrees[i].respawnWeight * 1000)
				return ObstacleReference.spawnTrees[i];
			else
				thresold += (int) (ObstacleReference.spawnTrees[i].respawnWeight * 1000);
		}
		return ObstacleReference.spawnTrees[0];
	}

	public static string Save()
	{
		if (startRespawnTime != null)
		{
			return ((DateTime) startRespawnTime).ToString("yyyy/MM/dd HH:mm:ss");
		}
		else
		{
			return "null";
		}
	}

	public static string SaveBOPTime()
	{
		if (bopRespawnTime != null)
		{
			return ((DateTime) bopRespawnTime).ToString("yyyy/MM/dd HH:mm:ss");
		}
		else
		{
			return "null";
		}
	}
}
