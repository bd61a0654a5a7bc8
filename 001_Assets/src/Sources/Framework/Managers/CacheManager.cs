/*
 * Singleton component that collects prefab paths for HD and UHD into separate public lists.
 * AddToHD and AddToUHD append every path they receive, including duplicates.
 */
using UnityEngine;
using System.Collections.Generic;

public class CacheManager : Singleton<CacheManager>
{
	static bool inited = false;
	public List<GameObject> prefabs = new List<GameObject>();
	public List<string> prefabHDPaths = new List<string>();
	public List<string> prefabUHDPaths = new List<string>();
	
	public CacheManager()
	{

	}

	void Start() {

	}

	public void AddToHD(string prefabPath)
	{
		prefabHDPaths.Add(prefabPath);
	}

	public void AddToUHD(string prefabPath)
	{
		prefabUHDPaths.Add(prefabPath);
	}

	public void CacheAllBuildingLevel()
	{
    }
}
