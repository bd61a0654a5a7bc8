/*
 * Fills one leaderboard-style row from its JSON record when a draggable list asks for it. Init
 * keeps the record, and UpdateRowData, which relies on Init having run first, points the row
 * button at EventClickRow on the given parent with the row index. It then sets the highlight,
 * stats, name, trophies, clan, rank medal and league badge. ShowRankStatus turns the record's
 * rankChanged number into the up, down or unchanged marker.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class ViewClanDragRow : DragRowExtend 
{
	public JSONObject rowData;
	private ViewClanRowScript viewClanRowScript;
	private Transform rankChange;
	private Transform rankKeep;
	private UILabel label;
	
	public override void Init (DraggableCameraExtend draggableCameraExtend, JSONObject rowData)
	{
		base.Init(draggableCameraExtend, rowData);
		// Kept in a field because UpdateRowData reads every value from this record rather than
		// taking it as a parameter.
		this.rowData = rowData;
	}
	
	public override void UpdateRowData (int rowIndex, GameObject parent)
	{
		viewClanRowScript = child.GetComponent<ViewClanRowScript>();
		viewClanRowScript.btnRow.target = parent;
		viewClanRowScript.btnRow.functionName = "EventClickRow";
		viewClanRowScript.btnRow.inputParams = new object[]{ rowIndex };
		// The player's own row gets the brown background and hides MBackground, while every other
		// row is blue with MBackground shown. Both branches set both values, so the result never
		// depends on what an earlier call left behind.
		if(rowData.GetString("userId") == AccountManager.userId)
		{
			child.transform.FindChild("Child/Background").GetComponent<UISprite>().spriteName = "Global_Window_DivBrown";
			NGUITools.SetActive(child.transform.FindChild("Child/NameTable/MBackground").gameObject, false);
		}
		else
		{
			child.transform.FindChild("Child/Background").GetComponent<UISprite>().spriteName = "Global_Window_DivBlue";
			NGUITools.SetActive(child.transform.FindChild("Child/NameTable/MBackground").gameObject, true);
		}
		if(viewClanRowScript.troopsDonated != null)
		{
			viewClanRowScript.troopsDonated.SetActive(false);
		}
		if(viewClanRowScript.troopsReceived != null)
		{
			viewClanRowScript.troopsReceived.SetActive(false);
		}
		viewClanRowScript.lblAttackWon.text = Localization.instance.Get("PopupViewProfile_Top_AttackWon") + " : " + rowData.GetInt("attackWonLeague");
		viewClanRowScript.lblDefenseWon.text = Localization.instance.Get("PopupViewProfile_Top_DefenseWon") + " : " + rowData.GetInt("defensesWonLeague");
		// rowIndex is zero-based, so the first row reads "1.".
		viewClanRowScript.lblIndex.text = (rowIndex + 1) + ".";
		viewClanRowScript.levelLabel.text = rowData.GetInt("level").ToString();
		viewClanRowScript.lblClan.text = Utils.ChatUnescape(rowData.GetString("name"));
		viewClanRowScript.lblClan.transform.localScale = new Vector3(0.52f, 0.52f, 1);
		viewClanRowScript.trophyNumb.text = rowData.GetInt("trophies").ToString("N0");
		// An empty clanId means no clan, and the clan label and flag are hidden rather than
		// cleared.
		if(rowData.GetString("clanId") !=  string.Empty)
		{
			viewClanRowScript.lblClanStatus.gameObject.SetActive(true);
			viewClanRowScript.iconClan.gameObject.SetActive(true);
			viewClanRowScript.lblClanStatus.text = Utils.ChatUnescape(rowData.GetString("clanName"));
			viewClanRowScript.iconClan.spriteName = UIClanContent.GetFlagSpriteName(rowData.GetInt("clanSymbol"));
		}
		else
		{
			viewClanRowScript.lblClanStatus.gameObject.SetActive(false);
			viewClanRowScript.iconClan.gameObject.SetActive(false);
		}
		
		ShowRankStatus(child.transform, rowData.GetInt("rankChanged"));
		
		child.transform.localScale = new Vector3(1,1,1);

		// Only the first three rows get a rank medal, picked from rankIcons by row index 0, 1 or
		// 2.
		if(rowIndex < 3)
		{
			viewClanRowScript.iconRank.gameObject.SetActive(true);
			viewClanRowScript.iconRank.spriteName = UILeaderboard.rankIcons[rowIndex];
		}
		else
		{
			viewClanRowScript.iconRank.gameObject.SetActive(false);
		}

		// A leagueLevel of zero or less shows the blank badge and an empty level text.
		if(rowData.GetInt("leagueLevel") > 0)
		{
			viewClanRowScript.leagueIcon.spriteName = UIMyLeagueContent.leagueSpriteNames[HUDUser.Instance.GetLeagueType(rowData.GetInt("leagueLevel"))];
			viewClanRowScript.leagueLevel.text = HUDUser.Instance.GetLeagueLevelString(rowData.GetInt("leagueLevel"));
		}
		else
		{
			viewClanRowScript.leagueIcon.spriteName = "LeagueBadge_Blank";
			viewClanRowScript.leagueLevel.text = string.Empty;
		}
		// The background's anchors are reset and re-evaluated only after all the content above has
		// been set.
		if(viewClanRowScript.mBackground != null)
		{
			viewClanRowScript.mBackground.ResetAnchors();
			viewClanRowScript.mBackground.UpdateAnchors();
		}
	}
	
	/// <summary>
	/// A negative aValue means the rank moved up, a positive one means down, and the label shows
	/// the magnitude. For example, -3 gives the up icon with a green "3", 5 gives the down icon
	/// with a reddish "5", and 0 shows only the Equal marker.
	/// </summary>
	private void ShowRankStatus (Transform row, int aValue)
	{
		UITopClansContent.RankStatus status = UITopClansContent.RankStatus.KEEP;
		if(aValue < 0)
			status = UITopClansContent.RankStatus.UP;
		else if(aValue > 0)
			status = UITopClansContent.RankStatus.DOWN;
		rankChange = row.FindChild("Child/RankStatus/Change");
		rankKeep = row.FindChild("Child/RankStatus/Equal");
		switch(status)
		{
		case UITopClansContent.RankStatus.KEEP:
			NGUITools.SetActive(rankKeep.gameObject, true);
			NGUITools.SetActive(rankChange.gameObject, false);
			break;
		case UITopClansContent.RankStatus.UP:
			NGUITools.SetActive(rankKeep.gameObject, false);
			NGUITools.SetActive(rankChange.gameObject, true);
			rankChange.FindChild("Icon").GetComponent<UISprite>().spriteName = "Leaderboard_Standing_RankUp";
			label = rankChange.FindChild("Label").GetComponent<UILabel>();
		    label.text = Mathf.Abs(aValue).ToString();
			label.color = new Color(66/255f, 171/255f, 66/255f, 1);
			break;
		case UITopClansContent.RankStatus.DOWN:
			NGUITools.SetActive(rankKeep.gameObject, false);
			NGUITools.SetActive(rankChange.gameObject, true);
			rankChange.FindChild("Icon").GetComponent<UISprite>().spriteName = "Leaderboard_Standing_RankDown";
			label = rankChange.FindChild("Label").GetComponent<UILabel>();
		    label.text = Mathf.Abs(aValue).ToString();
			label.color = new Color(250/255f, 120/255f, 120/255f);
			break;
		}
	}
}
