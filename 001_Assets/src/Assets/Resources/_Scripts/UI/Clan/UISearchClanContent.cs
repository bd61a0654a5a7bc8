/*
 * Runs a clan search panel. Init looks up its child widgets by path and wires the search button to
 * EventSearch, and every other method relies on those cached fields, so Init must run first. Open
 * picks which window's camera feeds the viewport and can clear earlier results. EventSearch sends
 * the typed text to the server, and isSearching blocks a second request until SearchCallback or
 * SearchErrorCallback answers. Each result becomes a pooled row named by its list index, which
 * EventClickRow reads back to choose the clan to view.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class UISearchClanContent : MonoBehaviour
{
    UnityEngine.Transform thisTransform;
	UnityEngine.Transform child;
	UIInput txtSearchBox;
	UILabel lblSearchBox, lblError;
	UIButtonMessage btn;
	private string	searchInput = string.Empty;
	UILabel 		searchErrorLabel;
	private bool 	isSearching;
	Transform		spriteIcon;
	UITable 		uiTable;
	/// <summary>
	/// Static and shared by every instance; EventClickRow uses it to pick between the clan popup
	/// and the leaderboard popup.
	/// </summary>
	public static bool isOpeningClan;
	UIDraggableCamera 							draggableCamera;
	Camera										cam;
	Vector2										pos;
	/// <summary>
	/// Set on each Open; when true, the leaderboard's loading indicator is shown while a search
	/// runs and hidden when it answers.
	/// </summary>
	bool	fromLeaderboard = false;
	
	public void Init()
	{
		thisTransform = transform;
		cam = thisTransform.Find("Camera").GetComponent<Camera>();
		uiTable = thisTransform.Find("DragContent").GetComponent<UITable>();
		draggableCamera = thisTransform.Find("Camera").GetComponent<UIDraggableCamera>();
		
		txtSearchBox = thisTransform.Find("SearchBox/TxtSearchBox").GetComponent<UIInput>();
		txtSearchBox.defaultText = Localization.instance.Get("DefaultText_TypeHere");
		
		lblSearchBox = thisTransform.Find("SearchBox/LblSearchBox").GetComponent<UILabel>();
		lblSearchBox.text = StringProcessor.GetProcessString("PopupClan_SearchClanContent_SearchNotice");
		
		lblError = thisTransform.Find("SearchBox/LblError").GetComponent<UILabel>();
		
		btn = thisTransform.Find("SearchBox/BtnSearch").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventSearch";
		
		// Uses the same path as lblError, so both fields point to one label, which stays hidden
		// until a search returns no clans.
		searchErrorLabel = thisTransform.Find("SearchBox/LblError").GetComponent<UILabel>(); 					
		NGUITools.SetActive (searchErrorLabel.gameObject, false);

		spriteIcon = thisTransform.Find("SearchBox/Icon");

	}
	
	public void ResetAll()
	{
		lblSearchBox.text = StringProcessor.GetProcessString("PopupClan_SearchClanContent_SearchNotice");
		txtSearchBox.defaultText = Localization.instance.Get("DefaultText_TypeHere");
		NGUITools.SetActive(lblError.gameObject, false);
		ClearTableContent();
	}
	
	public void Open(bool reset = true, bool fromLeaderboard = false)
	{
		isSearching = false;
		this.fromLeaderboard = fromLeaderboard;
		if(fromLeaderboard)
		{
			thisTransform.Find("Camera").GetComponent<UIViewport>().sourceCamera = UILeaderboard.Instance.camera;
			if(UILeaderboard.Instance != null)
			{
				UILeaderboard.Instance.HideLoading();
			}
		}
		else
		{
			thisTransform.Find("Camera").GetComponent<UIViewport>().sourceCamera = UIClan.Instance.camera;
		}
		if(reset)
		{
			ResetAll();
		}
		
		Invoke("RepositionTable", 0.01f);
		// The icon is shown only while the table holds no rows.
		if(uiTable.transform.childCount <= 0 && spriteIcon != null)
		{
			NGUITools.SetActive(spriteIcon.gameObject, true);
		}
				
	}
	
	private void RepositionTable()
	{
		uiTable.Reposition();
	}
	
	private void ClearTableContent()
	{
		foreach(Transform childTransform in uiTable.children)
        {
            if(childTransform != null && childTransform.gameObject != null)
            {
                // The row is destroyed at once rather than at frame end, so rows added right after
                // a clear don't sit beside old ones in the next Reposition.
                GameObject.DestroyImmediate(childTransform.gameObject);
            }
        }
		NGUITools.SetActive(lblError.gameObject, false);
	}

	// Add elements to the clan item list.
	public void AddClanRow (int arrayIndex, string clanId, int spriteIndex, string clanName, int clanSymbol, string clanStatus, string members, string trophies)
	{
		child = MyPoolManager.Spawn("ClanRow" , false, true);
		NGUITools.AddChildNoInstantiate(uiTable.gameObject, child.gameObject, false);
		// The row's name holds its index into Clan.searchedClans; EventClickRow parses it back
		// with int.Parse, so it must stay a plain integer.
		child.name = arrayIndex.ToString();
		ClanRowScript clanRowScript = child.GetComponent<ClanRowScript>();
		clanRowScript.rowBtnMessage.target = gameObject;
		clanRowScript.rowBtnMessage.functionName = "EventClickRow";
		
		// The player's own clan is marked with a brown background; every other clan gets blue.
		if(clanId == AccountManager.clanId)
		{
			clanRowScript.background.spriteName = "Global_Window_DivBrown";
		}
		else
		{
			clanRowScript.background.spriteName = "Global_Window_DivBlue";
		}
		clanRowScript.uiDragCamera.draggableCamera = draggableCamera;
		clanRowScript.lblClan.text = clanName;
		
		clanRowScript.lblClanStatus.text = Localization.instance.Get(clanStatus);

        clanRowScript.trophyNumb.text = trophies;

		clanRowScript.iconClan.spriteName = UIClanContent.GetFlagSpriteName(clanSymbol);
		clanRowScript.lblMemberValue.text = members;
	}
	
	private void EventSearch()
	{
		 
		searchInput = txtSearchBox.text;
		
		// Empty input is ignored, and so is a click while a request is still out, so repeated
		// clicks send only one request.
		if(searchInput != string.Empty && !isSearching)
		{
			isSearching = true;
			
			ClearTableContent();

			if(fromLeaderboard && UILeaderboard.Instance != null)
			{
				UILeaderboard.Instance.ShowLoading();
			}
			SFSConnector.Self.SearchClan (searchInput, gameObject, "SearchCallback", "SearchErrorCallback");
		}
	}
	
	public void SearchCallback (Boomlagoon.JSON.JSONArray results)
	{
		Clan.InitSearchResults (results);
		if(Localization.instance.currentLanguage == "English")
		{
			lblSearchBox.alreadyPatch = true;
		}
		lblSearchBox.text = StringProcessor.GetProcessString("PopupClan_SearchClanContent_DisplayResultFound", 
		                                                     new string[]{"searchInput"}, 
		                                                     new string[]{searchInput});
		
		// The search text stays in searchInput, which filled the result message above, so only the
		// input box is cleared.
		txtSearchBox.text = string.Empty;
		
		if (Clan.searchedClans.Count > 0) {
			draggableCamera.Reset();
			if(spriteIcon != null)
			{
				spriteIcon.gameObject.SetActive(false);
			}
			
			int max = Clan.searchedClans.Count;
			for (int i = 0; i < max; i++) {
				Clan clan = Clan.searchedClans [i];
				
				// "N0" formats trophies with group separators and no decimals; for example, 12345
				// becomes "12,345" under a culture that uses commas.
				AddClanRow (i, clan.id, clan.symbol, clan.name, clan.symbol, clan.GetType (), clan.GetMembersStat (), clan.trophies.ToString("N0"));
			}
			
			
		} else {
			// When no clans are found, the error label and the empty-table icon are shown instead
			// of rows.
			NGUITools.SetActive(lblError.gameObject, true);
			if(spriteIcon != null && spriteIcon.gameObject.active == false)
			{
				spriteIcon.gameObject.SetActive(true);
			}
			
		}
		
		uiTable.Reposition();
		
		// Clearing the flag only after the rows are built lets the next search through and not
		// before.
		isSearching = false;
		
		if(fromLeaderboard && UILeaderboard.Instance != null)
		{
			UILeaderboard.Instance.HideLoading();
		}
	}
	
	public void SearchErrorCallback (int error)
	{
		// The flag is cleared here too, so a failed request does not lock the search button.
		isSearching = false;
		
		if(fromLeaderboard && UILeaderboard.Instance != null)
		{
			UILeaderboard.Instance.HideLoading();
		}

		// The server error code is turned into text and shown as red floating text.
		HUDRoot.Instance.AddFlyText (Vector3.zero, ServerError.ToString (error), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
	}

	private void EventClickRow(GameObject obj)
	{
		// A row whose name is not a number makes int.Parse throw here.
		int clanIndex = int.Parse(obj.name);
		Clan.FindViewClanId(clanIndex);
		
		// When isOpeningClan is true, the clan popup switches to the clan view, with the search
		// tab passed as the second tab; otherwise the leaderboard switches to its clan view.
		if(isOpeningClan)
		{
			UIPopup.Instance.popupClan.ChangeContent(UIClan.TabType.CLAN_CASTLE_VIEW_CLAN , UIClan.TabType.CLAN_CASTLE_SEARCH_CLAN, true);
		}
		else
		{
			UIPopup.Instance.popupLeaderboard.ChangeContent(UILeaderboard.TabType.VIEW_CLAN, UILeaderboard.TabType.SEARCH_CLANS);
		}
		
	}
	
	
	public void Destroy()
	{
		if(thisTransform != null)
		{
			// The whole panel goes back to the pool rather than being destroyed; nothing happens
			// if Init never ran.
			MyPoolManager.Despawn(thisTransform, 0f);
		}
	}
}
