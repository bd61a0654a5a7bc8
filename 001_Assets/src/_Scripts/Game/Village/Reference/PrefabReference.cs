/*
 * Loads the "Prefabs" reference rows into a static list holding each prefab's name, path, preload
 * and cull settings, and finds an entry by name.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefabReference
{
	public string		prefabName;
	public string		prefabPath;
	public int			index;
	/// <summary>
	/// The defaults of 1 are overwritten by the constructor, which Init always calls.
	/// </summary>
	public int			preload = 1;
	public int			cullAbove = 1;
	
	public PrefabReference (int index, string prefabName, string prefabPath, int preload, int cullAbove)
    {
        this.index = index;
		this.prefabName = prefabName;
		this.prefabPath = prefabPath;
		this.preload = preload;
		this.cullAbove = cullAbove;
	}
	
	public static List<PrefabReference> listPrefab = new List<PrefabReference>();

	public static void Init()
    {
		listPrefab.Clear();
		int lineCount = 0;
		string data = string.Empty;
		string[,] csvLines = CSVReader.GetDataReference("Prefabs", data, out lineCount);
		for (int i = 0; i < lineCount; ++i)
        {
			// index is the row's position in the loaded data, not a column value.
			listPrefab.Add(new PrefabReference(
									i,
									csvLines[i, 0].Trim(),
									csvLines[i, 1].Trim(),
									int.Parse(csvLines[i, 2]),
									int.Parse(csvLines[i, 3])));
		}
	}
	
	public static PrefabReference Get(string prefabName)
    {
		// This is an exact, case-sensitive name match. The first hit wins, and a miss is logged
		// and returns null.
		for (int i = listPrefab.Count, j = 0; j < i; j++)
        {
			if (listPrefab[j].prefabName == prefabName)
            {
				return listPrefab[j];
			}
		}
		Utils.Log("PrefabReference Get Error " + prefabName);
		return null;
	}
}
