/*
 * Holds prefab, building and unit references assigned in the inspector.
 */
using UnityEngine;

public class CacheAllPrefabs : MonoBehaviour {
	public GameObject go;
	public GameObject[] listPrefabs;
	public GameObject[] listBuildings;
    public GameObject[] listUnits;
	void Awake(){
	}
}
