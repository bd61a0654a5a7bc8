/*
 * Spawns pooled visual effects by prefab name or by EffectReference type, puts them at a shared
 * depth on the Y axis, can recolor and re-rate their particles, and returns most of them to the
 * pool after a delay. A lazily created singleton holds that depth. The type-based overloads
 * resolve prefab names and call the name-based ones. AddAndLimit first asks AddingEffect whether
 * the same type may spawn again at that position. The cached component and transform fields are
 * scratch space that every call overwrites.
 */
using UnityEngine;
using System.Collections.Generic;

public class EffectManager : MonoBehaviour {

	public static EffectManager _Instance;

	public static EffectManager Instance
	{
		get
		{
			// On first access this creates a GameObject carrying the component. Floor.Instance
			// must already be usable then, because the default depth is computed only here and
			// never refreshed.
			if(_Instance == null)
			{
				_Instance = new GameObject("EffectManager", typeof(EffectManager)).GetComponent<EffectManager>();
				_Instance.defaultZdepth = Floor.Instance.GetMaxZDepth() + ZDepthMap.Get(ZDepthMap.Type.EFFECT);
			}
			
			return _Instance;
		}
	}
	
	Transform effectTrans;
	float defaultZdepth;
	
	List<EffectCount> effectCountList = new List<EffectCount>();			//for limit recuring effect instantiate

	tk2dSpriteAnimator spriteAnimator;
	Animation animation;
	ParticleSystem[] ps;
	ParticleSystem singplePs;

	EffectReference reference;

	//for limit recuring effect instantiate
	public bool AddingEffect(EffectReference.Type type, Vector3 addPos, float despawnTime)
	{
		bool isAllowToAdd = false;	
		int i = 0;
		
		// The loop stops at the first entry with the same type and an equal position (Unity's
		// Vector3 == allows only tiny differences). It breaks whether or not that entry lets a new
		// effect through, so i stays below Count.
		for( i = 0 ; i < effectCountList.Count ; i++)
		{
			if(type == effectCountList[i].eType && addPos == effectCountList[i].ePos)
			{
				if(effectCountList[i].IsAbleToAdd())
				{
					effectCountList[i].UpdateAdding(despawnTime);
					isAllowToAdd = true; 
				}
				break;
			}
		}
		
		// i reaches Count only when no entry matched, so the first request for a pair is always
		// allowed and starts tracking it. Example: a first call at (1,0,2) adds an entry and
		// returns true. A repeat at (1,0,2) returns true only if that entry's IsAbleToAdd allows
		// it.
		if( i >= effectCountList.Count)
		{
			isAllowToAdd = true;
			effectCountList.Add(new EffectCount(type, addPos , despawnTime));
		}
		
		return isAllowToAdd;
	}
	
	public void Add(Transform trans, string effectName, float despawnTime = 2.5f, float zDepth = -1000, int emitSize = -1000, Color startColor = new Color())
	{
		Vector3 pos = trans.position;
		effectTrans = MyPoolManager.Spawn(effectName, false, true);
		effectTrans.name = "01_" + effectTrans.name;
        // -1000 means no depth was given. The depth replaces Y, not Z: a transform at (3,0,7) with
        // a default depth of 12 puts the effect at (3,12,7).
        if (zDepth == -1000)
        {
            pos.Set(pos.x, defaultZdepth, pos.z);
            effectTrans.position = pos;
        }   
        else
        {
            pos.Set(pos.x, zDepth, pos.z);
            effectTrans.position = pos;
        }
		
		// new Color() is (0,0,0,0), so transparent black means the prefab's colors are kept.
		// GetComponentsInChildren also returns the root's own system.
		if(startColor != new Color())
		{
			ps = effectTrans.GetComponentsInChildren<ParticleSystem>();
			for(int i = 0 ; i < ps.Length; i++)
			{
				ps[i].startColor = startColor;
			}
		}
		
		// Only the root ParticleSystem gets the emission rate and is restarted; child systems keep
		// their own rates.
		if(emitSize != -1000)
		{
			singplePs = effectTrans.GetComponent<ParticleSystem>();
			if(singplePs != null)
			{
				singplePs.emissionRate = emitSize;
				singplePs.Play();
			}
		}
		
		// The despawn is scheduled at once, so the caller never gets the instance back.
		MyPoolManager.Despawn(effectTrans, despawnTime);
	}
	
	public void Add(Vector3 pos, string effectName, float despawnTime = 2.5f, float zDepth = -1000, int emitSize = -1000, Color startColor = new Color())
	{
		Vector3 position = pos;
		effectTrans = MyPoolManager.Spawn(effectName, false, true, pos);
		effectTrans.name = "01_" + effectTrans.name;
        if (zDepth == -1000)
        {
            position.Set(position.x, defaultZdepth, position.z);
            effectTrans.position = position;
        }   
        else
        {
            position.Set(position.x, zDepth, position.z);
            effectTrans.position = position;
        }
		
		if(startColor != new Color())
		{
			ps = effectTrans.GetComponentsInChildren<ParticleSystem>();
			for(int i = 0 ; i < ps.Length; i++)
			{
				ps[i].startColor = startColor;
			}
		}
		
		if(emitSize != -1000)
		{
			singplePs = effectTrans.GetComponent<ParticleSystem>();
			if(singplePs != null)
			{
				singplePs.emissionRate = emitSize;
				singplePs.Play();
			}
		}
		
		MyPoolManager.Despawn(effectTrans, despawnTime);
	}
	
	public void Add(EffectReference.Type type, Transform trans, float despawnTime = 2.5f, float zDepth = -1000, int emitSize = -1000, Color startColor = new Color())
	{
		reference = EffectReference.Get(type);
		for(int i = 0 ; i < reference.effectNames.Length ; i++)
		{
			Add(trans, reference.effectNames[i], despawnTime, zDepth, emitSize, startColor);
		}
	}
	
	public void Add(EffectReference.Type type, Vector3 pos, float despawnTime = 2.5f, float zDepth = -1000, int emitSize = -1000, Color startColor = new Color())
	{
		reference = EffectReference.Get(type);
		for(int i = 0 ; i < reference.effectNames.Length ; i++)
		{
			Add(pos, reference.effectNames[i], despawnTime, zDepth, emitSize, startColor);
		}
	}

	/// <summary>
	/// Spawns only the first prefab name of the type and schedules no despawn, so the caller must
	/// return the instance to the pool.
	/// </summary>
	public Transform AddAndReturn(EffectReference.Type type, Vector3 pos)
	{
		Transform effectTrans;
		
		reference = EffectReference.Get(type);
		effectTrans  = AddAndReturn(pos, reference.effectNames[0]);
		
		return effectTrans ;
	}
	
	/// <summary>
	/// pos is kept exactly, with no depth override. Clear drops particles left from earlier use
	/// before the rate is changed.
	/// </summary>
	public Transform AddAndReturn(Vector3 pos, string effectName, int emitSize = -1000)
	{
		effectTrans = MyPoolManager.Spawn(effectName, false, true, pos);
		effectTrans.name = effectTrans.name;
		if(emitSize != -1000)
		{
			singplePs = effectTrans.GetComponent<ParticleSystem>();
			if(singplePs != null)
			{
				singplePs.Clear();
				singplePs.emissionRate = emitSize;
				singplePs.Play();
			}
		}
		
		return effectTrans;
	}
	
	public Transform AddAndReturnTarget(EffectReference.Type type, Vector3 pos)
	{
		Transform effectTrans;
		
		reference = EffectReference.Get(type);
		effectTrans  = AddAndReturnTarget(pos, reference.effectNames[0]);
		
		return effectTrans ;
	}
	
	// this function have been specially created for target selection indicator
	public Transform AddAndReturnTarget(Vector3 pos, string effectName, int emitSize = -1000)
	{
		// The effect is spawned, then moved with Y forced to the default depth. Its animations
		// restart from the beginning, and it is not despawned here.
		effectTrans = MyPoolManager.Spawn(effectName, false, true);
		effectTrans.name = effectTrans.name;
		pos.y = defaultZdepth;
		effectTrans.position = pos;
		
		spriteAnimator = effectTrans.GetComponentInChildren<tk2dSpriteAnimator>();
		animation = effectTrans.GetComponentInChildren<Animation>();
		
		if(spriteAnimator != null)
		{
			spriteAnimator.PlayFrom(0);
		}
		if(animation != null)
		{
			animation.Play();
		}
		
		return effectTrans;
	}
	
	public void AddAndLimit(EffectReference.Type type, Vector3 pos, float despawnTime = 1.5f)
	{
		// The tracking window is half a second longer than the effect's life: 1.5 becomes 2.0.
		if(AddingEffect(type, pos, despawnTime + 0.5f))
		{
			Add(type, pos, despawnTime);
		}
		
	}
	
	
}
