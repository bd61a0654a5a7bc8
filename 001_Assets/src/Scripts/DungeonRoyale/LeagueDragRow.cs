/*
 * Fills one league leaderboard row from a player's JSON entry. Init stores the data, and
 * UpdateRowData then binds the ViewClanRowScript on the row's child. It writes the button target,
 * name, rank, clan, win counts, trophies and rank-change marker. The local player's row is styled
 * apart and has no info button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

public class LeagueDragRow : DragRowExtend
{
	public JSONObject rowData;

	private ViewClanRowScript viewClanScript;
	
	bool updatedRowPosition;

	public override void Init(DraggableCameraExtend draggableCameraExtend, JSONObject rowData)
	{
		base.Init(draggableCameraExtend, rowData);
		this.rowData = rowData;
	}

	IEnumerator UpdatePosition ()
	{
		updatedRowPosition = true;
		yield return null;
		transform.parent.localPosition = new Vector3(transform.parent.localPosition.x, transform.parent.localPosition.y - 35 , transform.parent.localPosition.z);
	}

	public override void UpdateRowData(int rowIndex, GameObject parent)
	{
		viewClanScript = child.GetComponent<ViewClanRowScript>();
			
		viewClanScript.btnRow.target = UILeaderboard.Instance.myLeagueContent.gameObject;
		viewClanScript.btnRow.functionName = "EventClickRow";
		// Clicking the row calls EventClickRow on the leaderboard's league content with user id,
		// name and clan id.
		viewClanScript.btnRow.inputParams = new object[] {rowData.GetString("userId"), rowData.GetString("name"), rowData.GetString("clanId")};
		viewClanScript.lblUsername.text = rowData.GetString("name");
		NGUITools.SetActive(viewClanScript.btnInfo, true);
		viewClanScript.mBackground.ResetAnchors();
		viewClanScript.mBackground.UpdateAnchors();

		if (rowData.GetString("userId") == AccountManager.userId)
		{
			viewClanScript.background.spriteName = "MainPanel_Subpanel_dark";
			NGUITools.SetActive(viewClanScript.btnInfo, false);
			viewClanScript.lblUsername.text = AccountManager.username;
		}
		else
		{
			viewClanScript.background.spriteName = "MainPanel_Subpanel";
		}

		// The shown rank is one-based: rowIndex 0 gives "1.".
		viewClanScript.lblIndex.text = (rowIndex + 1) + ".";

		if (!string.IsNullOrEmpty(rowData.GetString("clanId")))
		{
			NGUITools.SetActive(viewClanScript.lblClanStatus.gameObject, true);
			NGUITools.SetActive(viewClanScript.iconClan.gameObject, true);
			viewClanScript.lblClanStatus.text = Utils.ChatUnescape(rowData.GetString("clanName"));
			viewClanScript.iconClan.spriteName = UIClanContent.GetFlagSpriteName(rowData.GetInt("clanSymbol"));
		}
		else
		{
			NGUITools.SetActive(viewClanScript.lblClanStatus.gameObject, false);
			NGUITools.SetActive(viewClanScript.iconClan.gameObject, false);
		}

		viewClanScript.lblAttackWon.text = Localization.instance.Get("PopupViewProfile_Top_AttackWon") + " : " + rowData.GetInt("attacksWon");
		viewClanScript.lblDefenseWon.text = Localization.instance.Get("PopupViewProfile_Top_DefenseWon") + " : " + rowData.GetInt("defensesWon");
		
		// N0 adds group separators for the current culture and drops decimals, so 12345 shows as
		// 12,345 in English.
		viewClanScript.trophyNumb.text = rowData.GetInt("trophies").ToString("N0");

		if (rowData.GetString("userId") == AccountManager.userId)
		{
			viewClanScript.background.spriteName = "Global_Window_DivBrown";
		}
		else
		{
			viewClanScript.background.spriteName = "Global_Window_DivBlue";
		}

		// rankChanged is compared with the current one-based position. With rankChanged 7 at
		// rowIndex 2 the value is 4, shown green with the up icon. With rankChanged 2 at rowIndex
		// 4 it is -3, shown red with the down icon and the sign kept. A rankChanged of zero or
		// below, or one equal to the current rank, shows the equal marker.
		int rankChangedValue = rowData.GetInt("rankChanged") - (rowIndex + 1);
		if (rowData.GetInt("rankChanged") <= 0) rankChangedValue = 0;
		if (rankChangedValue == 0)
		{
			NGUITools.SetActive(viewClanScript.equalRank.gameObject, true);
			NGUITools.SetActive(viewClanScript.changeRank.gameObject, false);
		}
		else
		{
			NGUITools.SetActive(viewClanScript.equalRank.gameObject, false);
			NGUITools.SetActive(viewClanScript.changeRank.gameObject, true);
			viewClanScript.lblRankChange.text = "" + rankChangedValue;
			viewClanScript.lblRankChange.color = rankChangedValue > 0 ? new Color(66f / 255, 171f / 255, 66f / 255) : Color.red;
			viewClanScript.iconRank.spriteName = rankChangedValue > 0 ? "Leaderboard_Standing_RankUp" : "Leaderboard_Standing_RankDown";
		}
	}
}
