// A material of an effect prefab and the path of its texture, so that the texture can be unloaded when the effects are.
using UnityEngine;

[System.Serializable]
public class MatInfo
{
	public string texturePath;
	public Material mat;
}
