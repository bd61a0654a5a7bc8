// Receives the server replies of popups that may have closed before the reply comes, and passes them on to what is still open.
using System;
using UnityEngine;
using Sfs2X.Entities.Data;

public class SFSExtraCallbackHandler : MonoBehaviour
{
	private static SFSExtraCallbackHandler instance;

	public static SFSExtraCallbackHandler Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("SFSExtraCallbackHandler");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<SFSExtraCallbackHandler>();
			}
			return instance;
		}
	}

	private static void ShowError(int error)
	{
		if (HUDRoot.Instance != null)
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f, false);
		}
	}

	// The popup of that type that is open now, if any.
	private static T Opening<T>(UIPopup.PopupType type) where T : Popup
	{
		return UIPopup.Instance != null ? UIPopup.Instance.GetOpeningPopup(type) as T : null;
	}

	// Link device: the code and how long it lasts ("code", "expireSeconds").
	private void GetLinkDeviceCodeSuccess(ISFSObject data)
	{
		UIPopupLinkDevice_NEW.linkDeviceCode = data.GetUtfString("code");
		UIPopupLinkDevice_NEW.codeExpireTime = SFSConnector.GetCurrentServerTime().AddSeconds(data.GetInt("expireSeconds"));
		UIPopupLinkDevice_NEW popup = Opening<UIPopupLinkDevice_NEW>(UIPopup.PopupType.LINK_DEVICE);
		if (popup != null)
		{
			popup.GetLinkDeviceCodeSuccess();
		}
	}

	private void GetLinkDeviceCodeError(int error)
	{
		ShowError(error);
	}

	// The member is out: the confirm closes and the member leaves the clan's list.
	private void KickOutClanMemberSucceeded(ISFSObject data)
	{
		AccountManager.lastKickMemberTime = SFSConnector.GetCurrentServerTime();
		Clan.KickOutClanMember(data.GetUtfString("memberId"));
		UIPopupKickOutClanMember popup = Opening<UIPopupKickOutClanMember>(UIPopup.PopupType.KICK_OUT_CLAN);
		if (popup != null)
		{
			popup.ClosePopup();
		}
	}

	// The member stays: the confirm stays open and may send again.
	private void KickOutClanMemberFailed(int error)
	{
		ShowError(error);
		UIPopupKickOutClanMember popup = Opening<UIPopupKickOutClanMember>(UIPopup.PopupType.KICK_OUT_CLAN);
		if (popup != null)
		{
			popup.isSendingRequest = false;
		}
	}

	private void LeaveClanSucceeded()
	{
		UIViewClanContent content = FindObjectOfType(typeof(UIViewClanContent)) as UIViewClanContent;
		if (content != null)
		{
			content.LeaveClanSucceeded();
		}
		else
		{
			AccountManager.ResetClan();
		}
	}

	private void LeaveClanFailed(int error)
	{
		UIViewClanContent content = FindObjectOfType(typeof(UIViewClanContent)) as UIViewClanContent;
		if (content != null)
		{
			content.LeaveClanFailed(error);
		}
		else
		{
			ShowError(error);
		}
	}

	private void SendLeaderClanMessageCallback(ISFSObject data)
	{
	}

	private void SendLeaderClanMessageError(int error)
	{
		ShowError(error);
	}

	private void RequestJoinClanCallback(ISFSObject data)
	{
	}

	private void RequestJoinClanError(int error)
	{
		ShowError(error);
	}

	private void RequestClanTroopsCallback(ISFSObject data)
	{
	}

	private void RequestClanTroopsError(int error)
	{
		ShowError(error);
	}

	// The donation is answered: the donate box takes the next troop.
	private void DonateUnitCallback(ISFSObject data)
	{
		if (UIPopupDonateTroops.Instance != null)
		{
			UIPopupDonateTroops.Instance.isDonating = false;
		}
		if (UIClanChat.Instance != null)
		{
			UIClanChat.Instance.DonateUnitCallback(data);
		}
	}

	private void DonateUnitError(int error)
	{
		if (UIPopupDonateTroops.Instance != null)
		{
			UIPopupDonateTroops.Instance.isDonating = false;
		}
		if (UIClanChat.Instance != null)
		{
			UIClanChat.Instance.DonateUnitError(error);
		}
	}

	// The village found by e-mail takes this device.
	private void LoadAccountByEmailWithGameServiceIdSuccess(ISFSObject data)
	{
		if (AccountManager.Self != null && data.ContainsKey("userId"))
		{
			AccountManager.Self.LoadAccountFromEmail(data.GetUtfString("userId"));
		}
	}

	private void LoadAccountByEmailWithGameServiceIdError(int error)
	{
		ShowError(error);
	}
}
