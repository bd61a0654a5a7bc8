// The yes/no box that UIPopup adds onto UIPopup/PopupConfirm: a title, a text and four layouts (normal, clan message, troop request, mail).
using UnityEngine;
using Sfs2X.Entities.Data;

public class UIPopupConfirm : Popup
{
	public UILocalize lblTitle;
	public StringProcessor lblText;
	public UILabel lblCenterTitle;
	public UILabel lblClanName;
	public UISprite clanIcon;
	public UIInput inputMsg;
	public Transform normalBox;
	public Transform clanMsgBox;
	public UIButtonMessage btnCancel;
	public UIButtonMessage btnConfirm;

	public ISFSObject popupData;
	public object[] objectData;
	public TileObject selectedObj;

	public override void Init()
	{
		Init(popupData, objectData);
	}

	public virtual void Init(ISFSObject data, object[] aData)
	{
		thisTransform = transform;
		popupData = data;
		objectData = aData;

		lblTitle = thisTransform.Find("Camera/Title").GetComponent<UILocalize>();
		lblCenterTitle = thisTransform.Find("Camera/CenterTitle").GetComponent<UILabel>();
		normalBox = thisTransform.Find("Camera/Normal");
		lblText = normalBox.Find("Text").GetComponent<StringProcessor>();
		clanMsgBox = thisTransform.Find("Camera/ClanMsg");
		lblClanName = clanMsgBox.Find("ClanName").GetComponent<UILabel>();
		clanIcon = clanMsgBox.Find("ClanIcon").GetComponent<UISprite>();
		inputMsg = thisTransform.Find("Camera/Input").GetComponent<UIInput>();

		btnConfirm = thisTransform.Find("Camera/BtnConfirm").GetComponent<UIButtonMessage>();
		btnConfirm.target = gameObject;
		btnConfirm.functionName = "EventConfirm";
		btnCancel = thisTransform.Find("Camera/BtnCancel").GetComponent<UIButtonMessage>();
		btnCancel.target = gameObject;
		btnCancel.functionName = "ClosePopup";

		Open();
	}

	public override void Open()
	{
		// The box is shared by every confirm popup: each one starts from the plain layout.
		NGUITools.SetActive(lblTitle.gameObject, true);
		NGUITools.SetActive(lblCenterTitle.gameObject, false);
		NGUITools.SetActive(lblClanName.gameObject, true);
		NGUITools.SetActive(clanIcon.gameObject, true);
		base.Open();
	}

	// A title and a text.
	public void ShowNormalBox()
	{
		NGUITools.SetActive(normalBox.gameObject, true);
		NGUITools.SetActive(clanMsgBox.gameObject, false);
		NGUITools.SetActive(inputMsg.gameObject, false);
	}

	// A clan's name and flag above a message to type.
	public void ShowClanMsgBox()
	{
		NGUITools.SetActive(normalBox.gameObject, false);
		NGUITools.SetActive(clanMsgBox.gameObject, true);
		NGUITools.SetActive(inputMsg.gameObject, true);
	}

	// The message that goes with a request for troops.
	public void ShowRequestTroopsBox()
	{
		NGUITools.SetActive(lblTitle.gameObject, false);
		NGUITools.SetActive(lblCenterTitle.gameObject, true);
		NGUITools.SetActive(normalBox.gameObject, false);
		NGUITools.SetActive(clanMsgBox.gameObject, false);
		NGUITools.SetActive(inputMsg.gameObject, true);
	}

	// The leader's mail to the whole clan.
	public void ShowSendMsgBox()
	{
		NGUITools.SetActive(lblTitle.gameObject, false);
		NGUITools.SetActive(lblCenterTitle.gameObject, true);
		NGUITools.SetActive(normalBox.gameObject, false);
		NGUITools.SetActive(clanMsgBox.gameObject, false);
		NGUITools.SetActive(inputMsg.gameObject, true);
	}

	public override void EventConfirm()
	{
		ClosePopup();
	}

	// What a confirm popup undoes when it closes without its action.
	public virtual void PreClosePopup()
	{
	}

	public override void ClosePopup()
	{
		PreClosePopup();
		base.ClosePopup();
	}

	public override void CloseAll(bool noAnimation = false)
	{
		PreClosePopup();
		base.CloseAll(noAnimation);
	}
}
