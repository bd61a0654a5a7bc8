// Replacement for NGUI's UIViewport: keeps the camera whose view a second camera is limited to.
using UnityEngine;

public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;
}
