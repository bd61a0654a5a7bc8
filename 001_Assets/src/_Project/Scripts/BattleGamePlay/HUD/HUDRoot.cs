/*
 * Base for HUD elements: it holds the shared isActive flag and can move the element to local
 * position (0, 0, -1000) and later bring it back to where it was.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Examples/HUD Root")]
public class HUDObject : MonoBehaviour 
{
    public bool isActive;

    private Vector3 hidePosition = new Vector3(0, 0, -1000);
    private Vector3 showPosition = Vector3.zero;

    /// <summary>
    /// To move out of the view.
    /// </summary>
    public virtual void MoveOutOfView()
    {
        // Zero means "not recorded". Only the first call records the position, and an element
        // sitting exactly at zero is never recorded, so MoveBackToView leaves it in place.
        if (showPosition == Vector3.zero)
        {
            showPosition = this.transform.localPosition;
        }
        this.transform.localPosition = hidePosition;
    }
    public virtual void MoveBackToView()
    {
        if (showPosition != Vector3.zero)
        {
            this.transform.localPosition = showPosition;
        }
    }
}
