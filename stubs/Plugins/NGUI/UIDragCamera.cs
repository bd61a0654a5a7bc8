// Replacement for NGUI's UIDragCamera: passes presses and drags on its object to a UIDraggableCamera.
using UnityEngine;

public class UIDragCamera : MonoBehaviour
{
	public UIDraggableCamera draggableCamera;

	void OnPress(bool isPressed)
	{
		if (enabled && draggableCamera != null && gameObject.activeInHierarchy) draggableCamera.Press(isPressed);
	}

	void OnDrag(Vector2 delta)
	{
		if (enabled && draggableCamera != null && gameObject.activeInHierarchy) draggableCamera.Drag(delta);
	}
}
