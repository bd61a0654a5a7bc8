// Replacement for NGUI's UIAtlas: a named set of sprites sharing one material; a reference atlas points at its replacement.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	public Material spriteMaterial;
	public UIAtlas replacement;
}
