/*
 * Shows the results of recent defenses. SetContent reads a JSON array of attack records and spawns
 * pooled rows for the last five entries into a grid. It also totals the trophy change over every
 * entry into the score label. Init must run first, since it caches the grid, the OK button and the
 * score label that SetContent writes to.
 */
using System;
using Boomlagoon.JSON;
using UnityEngine;

public class UIPopupDefenseNotice:Popup {

	private UIGrid defenseTable;

	private Transform defenseInfoRow;

	private UIButtonMessage btnOkay;

	private UILabel scoreValueLabel;

	private int tempGainedTrophy;

	public UIPopupDefenseNotice() {
	}

	public override void Init() {
		thisTransform = transform;
		defenseTable = thisTransform.Find ("InfoPanel/Table").GetComponent<UIGrid> ();
		btnOkay = thisTransform.Find ("BtnOK").GetComponent<UIButtonMessage> ();
		btnOkay.target = thisTransform.gameObject;
		btnOkay.functionName = "Okay";
		scoreValueLabel = transform.transform.Find("InfoPanel/ScoreTable/02_ScoreValue/Label").GetComponent<UILabel>();
		thisPanel = gameObject.GetComponent<UIPanel> ();
	}

	public void SetContent(JSONArray j) {
		OpenNoAnimation ();
		DateTime currentTime;
		DateTime pastTime;
		var sum = 0;
		Boomlagoon.JSON.JSONObject rowData;
		var len = j.Length;
		// Walks from the last index down, and the test index > len - 6 keeps only the last five
		// entries: with len 8, indices 7 to 3 get rows while 2 to 0 only feed the sum.
		for (int index = len - 1; index >= 0; index--) {
			rowData = j [index].Obj;
			tempGainedTrophy = rowData.GetInt ("gainedTrophies");
			if (index > len - 6) {
				defenseInfoRow = MyPoolManager.Spawn ("DefenseInfoRow");
				defenseInfoRow.name = Utils.GetSortCharacters(index) + "DefenseInfoRow";
				NGUITools.AddChildNoInstantiate (defenseTable.gameObject, defenseInfoRow.gameObject);
				defenseInfoRow.Find ("LblLevel").GetComponent<UILabel> ().text = rowData.GetInt ("level").ToString ();
				defenseInfoRow.Find ("LblName").GetComponent<UILabel> ().text = rowData.GetString ("username");
				// The stored value is shown negated, so -3 shows as +3 and 4 shows as -4.
				defenseInfoRow.Find ("LblGainedTrophy").GetComponent<UILabel> ().text = tempGainedTrophy < 0 ? "+" + -tempGainedTrophy : (-tempGainedTrophy).ToString ();
				currentTime = SFSConnector.GetCurrentServerTime ();
				pastTime = Utils.ConvertStringToTime (rowData.GetString ("serverTime")).Value;
				defenseInfoRow.Find ("LblTime").GetComponent<UILabel> ().text = Utils.GetChatTime ((int)currentTime.Subtract (pastTime).TotalSeconds);
			}
			// The sum and the achievement update run for every entry, not only the displayed rows.
			sum -= tempGainedTrophy;
			if(tempGainedTrophy<0){
				UIAchievements.UpdateAchievement(13, 1);
			}
		}
		defenseTable.Reposition ();
		// Only a positive total gets a plus sign; a total of zero shows as 0.
		if(sum>0){
			scoreValueLabel.text = "+" + sum;
		} else {
			scoreValueLabel.text = sum.ToString();
		}
	}

	private void Okay() {
		ClosePopup ();
	}
}
