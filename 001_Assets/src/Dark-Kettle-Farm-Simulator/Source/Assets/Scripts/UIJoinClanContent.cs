// The clan tab's list of open clans to join (clan_service LIST_PUBLIC_CLANS); a row opens the clan's view.
using Boomlagoon.JSON;
using UnityEngine;

/// <summary>
/// The list loads once per reset because isLoaded skips later requests, and isSendingRequest blocks
/// a second request while one is pending.
/// </summary>
public class UIJoinClanContent : MonoBehaviour
{
	public UITable table;
	public GameObject rowPrefab;
	public GameObject loading;
	private bool isLoaded;
	private bool isSendingRequest;

	/// <summary>
	/// Init clears only isLoaded and leaves existing rows and the pending flag alone; ResetAll is
	/// the full reset.
	/// </summary>
	public void Init()
	{
		isLoaded = false;
	}

	public void ResetAll()
	{
		isLoaded = false;
		isSendingRequest = false;
		// The loop walks backwards from the last child so every index stays valid while the
		// children are destroyed.
		for (int i = table.transform.childCount - 1; i >= 0; i--)
		{
			Destroy(table.transform.GetChild(i).gameObject);
		}
	}

	public void Open()
	{
		NGUITools.SetActive(gameObject, true);
		if (!isLoaded && !isSendingRequest)
		{
			isSendingRequest = true;
			NGUITools.SetActive(loading, true);
			// The reply handlers are passed by name, with this gameObject as their target.
			SFSConnector.Self.ListPublicClans(gameObject, "ListPublicClansCallback", "ListPublicClansError");
		}
	}

	// SFSConnector hands over the reply's clans as a JSONArray.
	void ListPublicClansCallback(JSONArray clans)
	{
		isSendingRequest = false;
		isLoaded = true;
		NGUITools.SetActive(loading, false);
		// New rows are appended to whatever the table already holds, so ResetAll must empty it
		// before a fresh load.
		Clan.InitPublicClans(clans);
		for (int i = 0; i < Clan.publicClans.Count; i++)
		{
			Clan clan = Clan.publicClans[i];
			GameObject row = NGUITools.AddChild(table.gameObject, rowPrefab);
			row.name = Utils.GetSortCharacters3(i);
			row.transform.Find("ClanName").GetComponent<UILabel>().text = clan.name;
			row.transform.Find("ClanIcon").GetComponent<UISprite>().spriteName = UIClanContent.GetFlagSpriteName(clan.symbol);
			row.transform.Find("Members").GetComponent<UILabel>().text = clan.GetMembersStat();
			row.transform.Find("Trophies").GetComponent<UILabel>().text = clan.trophies.ToString();
			UIButtonMessage btn = row.GetComponent<UIButtonMessage>();
			btn.target = gameObject;
			btn.functionName = "EventClickRow";
			// The clan id travels in inputParams, and EventClickRow reads it back as element 0.
			btn.inputParams = new object[] { clan.id };
		}
		table.Reposition();
	}

	void ListPublicClansError(int error)
	{
		// isLoaded stays false here, so the next Open sends the request again.
		isSendingRequest = false;
		NGUITools.SetActive(loading, false);
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f);
	}

	void EventClickRow(UIButtonMessage btn)
	{
		Clan.viewClanId = btn.inputParams[0].ToString();
		UIPopup.Instance.popupClan.Open(UIClan.TabType.CLAN_CASTLE_VIEW_CLAN, false, true);
	}
}
