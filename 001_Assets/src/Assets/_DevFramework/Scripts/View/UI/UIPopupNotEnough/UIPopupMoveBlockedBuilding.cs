/*
 * Simple message popup whose OK button, wired in Init by method name, just closes it.
 */
using UnityEngine;

public class UIPopupMoveBlockedBuilding : Popup 
{
    public UIButtonMessage btnOk;

    public UIPopupMoveBlockedBuilding()
    {
    }
    
    public override void Init (object[] data)
    {
        btnOk.target = gameObject;
        btnOk.functionName = "EventOk";
    }
    
    void EventOk()
    {
        ClosePopup();
    }
}
