// A material shared by the village's renderers, with how many of them use it and whether a change of camera size changes its shader.
using UnityEngine;

public class GameMaterial
{
	public Material mat;
	public int count;
	public bool changeShaderOnCameraSizeChange;

	public GameMaterial(Material aMat, bool aChangeShaderOnCameraSizeChange)
	{
		mat = aMat;
		count = 1;
		changeShaderOnCameraSizeChange = aChangeShaderOnCameraSizeChange;
	}
}
