/*
 * Keeps a serialized list of effect prefabs with their material records and swaps each material's
 * main texture in and out through Resources. Unloading sets a texture to null, which is what the
 * load methods test before reloading. That makes unload and load an undoable pair, except for a
 * fixed set of textures that always stay loaded. RemoveFixedMaterial drops every prefab entry that
 * uses a given material.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class EffectPrefabInfo
{
	public GameObject prefab;
	public MatInfo[] matInfo;
}
public class ObjectInfo
{
    public GameObject go;
    public string path; // path in project 

    public ObjectInfo(GameObject go,string path)
    {
        this.go = go;
        this.path = path;

    }
    
}
public class EffectPrefabManager : MonoBehaviour {
	
	public static EffectPrefabManager Instance;

	
	public Object effectPrefabFolder;
	
	public List<EffectPrefabInfo> listItems = new List<EffectPrefabInfo>();
	
	MatInfo[] matInfo;

	void Awake () {
		Instance = this;
	}
	
	
	public void UnloadAllTexture()
	{
		
		for(int j = 0 ; j < listItems.Count; j ++)
		{
			matInfo = listItems[j].matInfo;
			for(int i = 0 ; i < matInfo.Length ; i ++)
			{
				// Only entries with a texture path are touched, so textures without one are never
				// unloaded. Clearing mainTexture after the unload lets LoadAllTexture or
				// LoadTexture restore it later.
				if(!string.IsNullOrEmpty(matInfo[i].texturePath) && matInfo[i].mat.mainTexture != null)
				{
					if(matInfo[i].mat.mainTexture.name != "SmokeSinger" && matInfo[i].mat.mainTexture.name != "PFX_RadioWaves" && matInfo[i].mat.mainTexture.name != "Flame" &&
					   matInfo[i].mat.mainTexture.name != "CoffeeBubble" && matInfo[i].mat.mainTexture.name != "PFX_Z" && matInfo[i].mat.mainTexture.name != "PFX_Smoke_White" &&
					   matInfo[i].mat.mainTexture.name != "CrackExplosion" && matInfo[i].mat.mainTexture.name != "Glow__Spell" && matInfo[i].mat.mainTexture.name != "Ray_Lanrerix" &&
					   matInfo[i].mat.mainTexture.name != "PFX_Leaf03")
					{
						Resources.UnloadAsset(matInfo[i].mat.mainTexture);
						matInfo[i].mat.mainTexture = null;
					}
				}
			}
		}
	}
	
	public void LoadAllTexture()
	{
		for(int j = 0 ; j < listItems.Count; j ++)
		{
			matInfo = listItems[j].matInfo;
			for(int i = 0 ; i < matInfo.Length ; i ++)
			{
				if(!string.IsNullOrEmpty(matInfo[i].texturePath) && matInfo[i].mat.mainTexture == null)
				{
					matInfo[i].mat.mainTexture = Resources.Load(matInfo[i].texturePath, typeof(Texture2D)) as Texture2D;;
				}
			}
		}
	}
	
	public void LoadTexture(string effectName)
	{
		for(int j = 0 ; j < listItems.Count; j ++)
		{
			// Matching is by prefab name, and every entry with that name is loaded, not just the
			// first.
			if(listItems[j].prefab.name == effectName)
			{
				matInfo = listItems[j].matInfo;
				for(int i = 0 ; i < matInfo.Length ; i ++)
				{
					if(!string.IsNullOrEmpty(matInfo[i].texturePath) && matInfo[i].mat.mainTexture == null)
					{
						matInfo[i].mat.mainTexture = Resources.Load(matInfo[i].texturePath, typeof(Texture2D)) as Texture2D;;
					}
				}
			}
		}
	}

	public void RemoveFixedMaterial(Material mat)
	{
		bool foundThisMat = false;
		List<EffectPrefabInfo> removeThisList = new List<EffectPrefabInfo>();
		foreach (EffectPrefabInfo listItem in listItems) {
			matInfo = listItem.matInfo;
			foundThisMat = false;
			for(int i = 0 ; i < matInfo.Length ; i ++)
			{
				if((matInfo[i].mat == mat))
				{
					foundThisMat = true;
				}
				
			}
			
			if(foundThisMat)
				removeThisList.Add(listItem);
		}
			
		// Matches are gathered first and removed afterwards, because removing from listItems
		// inside the foreach would throw.
		for(int i = 0 ; i < removeThisList.Count ; i ++)
		{				
			listItems.Remove(removeThisList[i]);
			
		}	
	}
}
