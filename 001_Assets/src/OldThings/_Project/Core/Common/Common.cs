/*
 * Keeps its GameObject alive across scene loads via DontDestroyOnLoad.
 */
using UnityEngine;

public class Common : MonoBehaviour {

	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}
}
