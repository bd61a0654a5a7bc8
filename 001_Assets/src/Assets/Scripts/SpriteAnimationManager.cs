/*
 * Keeps a catalogue of tk2d animation libraries, each keyed by unit name and level, in two lists
 * chosen by a suffix in the prefab name. AddToUnit fills the catalogue, so it must run before
 * GetUnitAnimLib can find anything. A lookup picks the list by Global.isUHD, loads the atlas
 * texture from a bundle the first time it is needed, and registers the material with the material
 * manager. Start publishes the static Instance and keeps the object alive across scene loads.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Value type, so a copy is returned from lookups; mat is still a shared Material reference.
/// </summary>
[System.Serializable]
public struct SpriteAnimationInfo
{
    //info for unit
    public string _name;
    public int _level;

    public tk2dSpriteAnimation _animLib;
    public Material _mat;
    public string _texturePath;

    public string prefabName
    {
        get { return _name; }
        set { _name = value; }
    }

    public int level
    {
        get { return _level; }
        set { _level = value; }
    }

    public tk2dSpriteAnimation animLib
    {
        get { return _animLib; }
        set { _animLib = value; }
    }

    public Material mat
    {
        get { return _mat; }
        set { _mat = value; }
    }

    public string texturePath
    {
        get { return _texturePath; }
        set { _texturePath = value; }
    }
}

[ExecuteInEditMode]
public class SpriteAnimationManager : MonoBehaviour
{
    public static SpriteAnimationManager Instance;
    
    public List<SpriteAnimationInfo> listUnitHD = new List<SpriteAnimationInfo>();
    public List<SpriteAnimationInfo> listUnitUHD = new List<SpriteAnimationInfo>();

    /// <summary>
    /// Scratch copy reused by GetUnitAnimLib.
    /// </summary>
    private SpriteAnimationInfo info;

    public void Start()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Returns the first entry whose name and level both match; with no match it returns a default
    /// struct with null fields and level 0.
    /// </summary>
    public SpriteAnimationInfo GetUnitAnimLib(string prefabName, int level, bool changeShaderOnCameraSizeChange = true)
    {
        int count;
        if (!Global.isUHD)
        {
            count = listUnitHD.Count;
            for (int i = 0; i < count; i++)
            {
                info = listUnitHD[i];
                if (info.level == level && info.prefabName == prefabName)
                {
                    // Setting the texture on the Material changes the shared object, so later
                    // lookups find it already loaded.
                    if(info.mat.mainTexture == null)
                    {
                        info.mat.mainTexture = (Texture2D)BundleManager.Load(info.texturePath, typeof(Texture2D));
                    }
                    // Registration happens on every successful lookup, not only on the first one.
                    Manager.materialManager.AddToUnitsList(info.mat, changeShaderOnCameraSizeChange, changeShaderOnCameraSizeChange);
                    return info;
                }
            }
        }
        else
        {
            count = listUnitUHD.Count;
            for (int i = 0; i < count; i++)
            {
                info = listUnitUHD[i];
                if (info.level == level && info.prefabName == prefabName)
                {
                    if (info.mat.mainTexture == null)
                    {
                        info.mat.mainTexture = (Texture2D)BundleManager.Load(info.texturePath, typeof(Texture2D));
                    }
                    Manager.materialManager.AddToUnitsList(info.mat, changeShaderOnCameraSizeChange, changeShaderOnCameraSizeChange);
                    return info;
                }
            }
        }

        return new SpriteAnimationInfo();
    }

    public void UnloadUnitMaterial(Material mat, bool unloadTexture = true)
    {
        Manager.materialManager.Remove(mat, unloadTexture);
    }

    /// <summary>
    /// Example: prefab "Knight_SA_lvl3" with folder "Units/Knight" is stored in listUnitHD as name
    /// "Knight", level 3, with material path "Units/Knight/lvl3/atlas0 material". Names with
    /// neither suffix pattern are ignored.
    /// </summary>
    public void AddToUnit(string prefabName, tk2dSpriteAnimation animLib, string folderPath)
    {
        string goName;
        int level;

        string path;
        Material mat;

        // The "_SA_HD" test must come first, because such names also contain "_SA". Names with it
        // go into listUnitUHD.
        if (prefabName.IndexOf("_SA_HD") != -1 && prefabName.IndexOf("_lvl") != -1)
        {
            goName = prefabName.Substring(0, prefabName.IndexOf("_SA_HD"));
            // Only the single character after "_lvl" is parsed, so "_lvl12" gives level 1. A
            // non-digit there makes int.Parse throw.
            level = int.Parse(prefabName.Substring(prefabName.IndexOf("_lvl") + 4, 1));

            // Resources.Load yields null if the asset is missing, and the as cast yields null if
            // it is not a Material.
            mat = Resources.Load(folderPath + "/lvl" + level + "/atlas0 material") as Material;
            path = folderPath + "/lvl" + level + "/atlas0";
            InsertToList(ref listUnitUHD, goName, level, animLib, mat, path);
        }
        else if (prefabName.IndexOf("_SA") != -1 && prefabName.IndexOf("_lvl") != -1)
        {
            goName = prefabName.Substring(0, prefabName.IndexOf("_SA"));
            level = int.Parse(prefabName.Substring(prefabName.IndexOf("_lvl") + 4, 1));

            mat = Resources.Load(folderPath + "/lvl" + level + "/atlas0 material") as Material;
            path = folderPath + "/lvl" + level + "/atlas0";
            InsertToList(ref listUnitHD, goName, level, animLib, mat, path);
        }
        
    }

    /// <summary>
    /// Entries that repeat an existing name and level are dropped, so the first registration wins.
    /// </summary>
    private void InsertToList(ref List<SpriteAnimationInfo> list, string prefabName, int level, tk2dSpriteAnimation animLib, Material mat, string texturePath)
    {
        bool isFound = false;
        foreach (SpriteAnimationInfo info in list)
        {
            if (info.prefabName == prefabName && info.level == level)
            {
                isFound = true;
                break;
            }
        }

        if (!isFound)
        {
            SpriteAnimationInfo spriteAniInfo = new SpriteAnimationInfo();

            spriteAniInfo.prefabName = prefabName;
            spriteAniInfo.level = level;
            spriteAniInfo.animLib = animLib;
            spriteAniInfo.mat = mat;
            spriteAniInfo.texturePath = texturePath;

            list.Add(spriteAniInfo);
        }
    }
}
