/*
 * Holds a public visibility flag, starting true, for other code to read or set.
 */
using UnityEngine;

public class BuildingSprite : MonoBehaviour {
	public bool isVisible = true;

}
