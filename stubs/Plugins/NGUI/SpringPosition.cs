// Replacement for NGUI's SpringPosition: keeps the position an object springs to (the game only switches it off).
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public bool worldSpace = false;
}
