// Counts the copies of one effect playing at one place, so that a recurring effect is not stacked without limit.
using UnityEngine;
using System.Collections.Generic;

public class EffectCount
{
	const int MAX_PLAYING = 3;

	public EffectReference.Type eType;
	public Vector3 ePos;
	List<float> endTimes = new List<float>();

	public EffectCount(EffectReference.Type type, Vector3 pos, float despawnTime)
	{
		eType = type;
		ePos = pos;
		UpdateAdding(despawnTime);
	}

	public bool IsAbleToAdd()
	{
		endTimes.RemoveAll(t => t <= Time.time);
		return endTimes.Count < MAX_PLAYING;
	}

	public void UpdateAdding(float despawnTime)
	{
		endTimes.Add(Time.time + despawnTime);
	}
}
