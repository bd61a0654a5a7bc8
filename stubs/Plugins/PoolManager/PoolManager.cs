// Replacement for Pool Manager (PathologicalGames): named spawn pools that preload, spawn, despawn and reuse prefab instances.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
	public static class PoolManager
	{
		public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
	}

	public class SpawnPoolsDict
	{
		readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

		// Makes a GameObject "<name>Pool" holding a new SpawnPool and registers it.
		public SpawnPool Create(string poolName)
		{
			GameObject owner = new GameObject(poolName + "Pool");
			SpawnPool pool = owner.AddComponent<SpawnPool>();
			pool.poolName = poolName;
			pools[poolName] = pool;
			return pool;
		}

		public bool TryGetValue(string poolName, out SpawnPool spawnPool)
		{
			if (pools.TryGetValue(poolName, out spawnPool) && spawnPool == null)
			{
				pools.Remove(poolName);
				spawnPool = null;
			}
			return spawnPool != null;
		}

		public bool ContainsKey(string poolName)
		{
			SpawnPool pool;
			return TryGetValue(poolName, out pool);
		}

		public SpawnPool this[string key]
		{
			get
			{
				SpawnPool pool;
				if (!TryGetValue(key, out pool)) throw new KeyNotFoundException("A Pool with the name '" + key + "' not found.");
				return pool;
			}
		}

		internal void Remove(SpawnPool pool)
		{
			SpawnPool registered;
			if (pool.poolName != null && pools.TryGetValue(pool.poolName, out registered) && ReferenceEquals(registered, pool)) pools.Remove(pool.poolName);
		}
	}

	// Prefabs of a pool by name; a name with no prefab gives null.
	public class PrefabsDict
	{
		readonly Dictionary<string, Transform> prefabs = new Dictionary<string, Transform>();

		public Transform this[string key]
		{
			get
			{
				Transform prefab;
				prefabs.TryGetValue(key, out prefab);
				return prefab;
			}
		}

		public bool ContainsKey(string key) { return prefabs.ContainsKey(key); }

		public int Count { get { return prefabs.Count; } }

		internal void Add(string key, Transform prefab) { prefabs[key] = prefab; }
	}

	public class PrefabPool
	{
		public Transform prefab;
		public int preloadAmount = 1;
		/// <summary>
		/// No culling runs in this stub: despawned instances are kept however many there are,
		/// unlike Pool Manager, which destroys those above cullAbove after cullDelay when
		/// cullDespawned is set.
		/// </summary>
		public bool cullDespawned;
		public int cullAbove = 50;
		public int cullDelay = 60;

		internal SpawnPool spawnPool;
		internal readonly List<Transform> spawned = new List<Transform>();
		internal readonly List<Transform> despawned = new List<Transform>();

		public PrefabPool(Transform prefab)
		{
			this.prefab = prefab;
		}

		internal int totalCount { get { return spawned.Count + despawned.Count; } }

		/// <summary>
		/// There is no cap on instances in this stub; Pool Manager can limit the count with
		/// limitInstances and limitAmount.
		/// </summary>
		internal Transform SpawnInstance(Vector3 pos, Quaternion rot)
		{
			Transform inst;
			despawned.RemoveAll(t => t == null);
			if (despawned.Count > 0)
			{
				inst = despawned[0];
				despawned.RemoveAt(0);
				inst.position = pos;
				inst.rotation = rot;
				inst.gameObject.SetActive(true);
			}
			else
			{
				inst = SpawnNew(pos, rot);
			}
			spawned.Add(inst);
			return inst;
		}

		Transform SpawnNew(Vector3 pos, Quaternion rot)
		{
			GameObject go = (GameObject)Object.Instantiate(prefab.gameObject, pos, rot);
			Transform inst = go.transform;
			inst.name = prefab.name + (totalCount + 1).ToString("#000");
			inst.parent = spawnPool.group;
			return inst;
		}

		internal bool DespawnInstance(Transform inst)
		{
			if (!spawned.Remove(inst)) return false;
			despawned.Add(inst);
			inst.gameObject.BroadcastMessage("OnDespawned", spawnPool, SendMessageOptions.DontRequireReceiver);
			inst.gameObject.SetActive(false);
			return true;
		}

		/// <summary>
		/// All preloaded instances are made at once in this call; Pool Manager can also spread
		/// preloading over several frames.
		/// </summary>
		internal void PreloadInstances()
		{
			while (totalCount < preloadAmount)
			{
				Transform inst = SpawnNew(Vector3.zero, Quaternion.identity);
				despawned.Add(inst);
				inst.gameObject.SetActive(false);
			}
		}
	}

	public class SpawnPool : MonoBehaviour
	{
		public string poolName = "";
		public PrefabsDict prefabs = new PrefabsDict();
		readonly List<PrefabPool> prefabPools = new List<PrefabPool>();

		public Transform group { get { return transform; } }

		void OnDestroy()
		{
			PoolManager.Pools.Remove(this);
		}

		// Adds a prefab to the pool and makes its preloaded instances.
		public void CreatePrefabPool(PrefabPool prefabPool)
		{
			if (prefabs.ContainsKey(prefabPool.prefab.name))
			{
				Debug.LogWarning("SpawnPool " + poolName + ": already has a PrefabPool for " + prefabPool.prefab.name);
				return;
			}
			prefabPool.spawnPool = this;
			prefabPools.Add(prefabPool);
			prefabs.Add(prefabPool.prefab.name, prefabPool.prefab);
			prefabPool.PreloadInstances();
		}

		PrefabPool GetPrefabPool(Transform prefab)
		{
			for (int i = 0; i < prefabPools.Count; i++)
			{
				if (prefabPools[i].prefab == prefab) return prefabPools[i];
			}
			return null;
		}

		public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot, Transform parent)
		{
			PrefabPool prefabPool = GetPrefabPool(prefab);
			if (prefabPool == null)
			{
				prefabPool = new PrefabPool(prefab);
				prefabPool.preloadAmount = 0;
				CreatePrefabPool(prefabPool);
			}
			Transform inst = prefabPool.SpawnInstance(pos, rot);
			if (parent != null) inst.parent = parent;
			else if (inst.parent != group) inst.parent = group;
			inst.gameObject.BroadcastMessage("OnSpawned", this, SendMessageOptions.DontRequireReceiver);
			return inst;
		}

		public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot) { return Spawn(prefab, pos, rot, null); }
		public Transform Spawn(Transform prefab) { return Spawn(prefab, Vector3.zero, Quaternion.identity, null); }
		public Transform Spawn(Transform prefab, Transform parent) { return Spawn(prefab, Vector3.zero, Quaternion.identity, parent); }
		public Transform Spawn(string prefabName) { return Spawn(prefabs[prefabName]); }
		public Transform Spawn(string prefabName, Transform parent) { return Spawn(prefabs[prefabName], parent); }
		public Transform Spawn(string prefabName, Vector3 pos, Quaternion rot) { return Spawn(prefabs[prefabName], pos, rot); }
		public Transform Spawn(string prefabName, Vector3 pos, Quaternion rot, Transform parent) { return Spawn(prefabs[prefabName], pos, rot, parent); }

		public bool IsSpawned(Transform instance)
		{
			for (int i = 0; i < prefabPools.Count; i++)
			{
				if (prefabPools[i].spawned.Contains(instance)) return true;
			}
			return false;
		}

		// Deactivates the instance and keeps it for reuse.
		public void Despawn(Transform instance)
		{
			for (int i = 0; i < prefabPools.Count; i++)
			{
				if (prefabPools[i].DespawnInstance(instance)) return;
			}
			Debug.LogError("SpawnPool " + poolName + ": " + instance.name + " hasn't been spawned by this pool");
		}

		public void Despawn(Transform instance, float seconds)
		{
			StartCoroutine(DoDespawnAfterSeconds(instance, seconds));
		}

		IEnumerator DoDespawnAfterSeconds(Transform instance, float seconds)
		{
			GameObject go = instance.gameObject;
			yield return new WaitForSeconds(seconds);
			if (instance != null && go.activeInHierarchy && IsSpawned(instance)) Despawn(instance);
		}
	}
}
