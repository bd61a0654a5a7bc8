/*
 * Tells the player that their game version does not match and, when the game needs updating,
 * offers a button that opens the store. Init reads the event type from data[0] and wires the close
 * button. Open picks the text and shows the update button only for UPDATE_GAME. The popup destroys
 * itself on close and clears UIPopup's reference to it.
 */
using UnityEngine;

public class UIPopupUpdateGame : Popup
{
    public enum Type { UPDATE_GAME, NOT_UPDATE_GAME }

    private Type eventType;
    private UIButtonMessage btn;

    public UIButtonMessage btnUpdate;
    public UILocalize contentLabel;

    public override void Init(object[] data)
    {
        thisTransform = transform;
        thisTransform.localPosition = new Vector3(15000, -14.37197f, -6.66f);

        topMiddle = thisTransform.Find("Camera/BackgroundTop/TopMiddle").GetComponent<UITexture>(); ;
        // The header texture is shared from AtlasManager instead of being kept on this prefab.
        topMiddle.mainTexture = AtlasManager.Instance.topMiddle;

        btn = thisTransform.Find("Camera/BtnClose").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "ClosePopup";

        // data[0] must be a boxed int matching a Type value.
        eventType = (Type)(int)(data[0]);

        Open();
    }

    public override void Open()
    {
        base.Open();
        // The update button is wired here, and for NOT_UPDATE_GAME it is hidden.
        if (eventType == Type.UPDATE_GAME)
        {
            contentLabel.SetText("NotEnough_Label_Interact_Higher_Version");
            btnUpdate.gameObject.SetActive(true);
            btnUpdate.target = gameObject;
            btnUpdate.functionName = "EventConfirm";
        }else{
            btnUpdate.gameObject.SetActive(false);
            contentLabel.SetText("NotEnough_Label_Interact_Lower_Version");
        }
    }

    public override void HandleClosePopupCallback()
    {
        base.HandleClosePopupCallback();
        Destroy(gameObject);
        UIPopup.Instance.popupUpdateGame = null;
    }

    public void EventConfirm()
    {
        // The store URL comes from ServerConfig, and the popup closes right after the URL is
        // opened.
        Application.OpenURL(ServerConfig.Instance.GetAppStoreUrl());
        ClosePopup();
    }
}
