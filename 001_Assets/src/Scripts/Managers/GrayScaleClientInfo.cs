// A renderer turned grey (frozen) for a while: its own material, the grey one, and when it turns back.
using UnityEngine;

public class GrayScaleClientInfo
{
	public Renderer renderer;
	public Material oldMaterial;
	public Material grayScaleMaterial;
	public float timeToFinish;
	public bool isTurningToGrayScale;
}
