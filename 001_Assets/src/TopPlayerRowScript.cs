/*
 * Fills one leaderboard row from a JSON player record and wires the row's button to report clicks.
 * UpdateRowData sets the click target, background, win counts, position, level, name, trophies,
 * clan, top-three icon and league badge, then calls ShowRankStatus to turn the signed rank change
 * into a keep marker or a coloured up or down count. Each call overwrites the widgets it touches,
 * so the same row can be refilled for another record.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class TopPlayerRowScript : MonoBehaviour
{
	public UISprite background;
	public UIButtonMessage btnRow;
	public GameObject troopsDonated;
	public GameObject troopsReceived;
	
	public UILabel lblIndex;
	public UILabel levelLabel;
	public UILabel lblClan;
	public UILabel trophyNumb;
	public UILabel lblClanStatus;
	public UISprite iconClan;
	
	public Transform equalRank;
	public Transform changeRank;
	public UISprite iconRank;
	public UILabel lblRankChange;
	public UITable nameTable;
	
	public UIDragCamera dragCamera;
	public GameObject questMarkIcon;
	
	public UILabel lblUsername;
	public UILabel lblClanName;
	public UILabel lblAttackWon;
	public UILabel lblDefenseWon;
	
    public GameObject btnInfo;
    public UISprite leagueIcon;
    public UILabel leagueLevel;
    public GameObject rankChange;
    public GameObject rankKeep;
    public UISprite rankChangeUISprite;
    public UISprite rankKeepUISprite;
    public UILabel label;
	public UIWrapContent wrapContent;

    /// <summary>
    /// rowIndex is zero-based; it is sent back with clicks and decides both the shown position and
    /// the medal icon.
    /// </summary>
    public void UpdateRowData(int rowIndex, GameObject parent, JSONObject rowData, GameObject eventHandler)
    {
		// Clicking the row sends EventClickRow to eventHandler with the row index as its only
		// argument.
		btnRow.target = eventHandler;
        btnRow.functionName = "EventClickRow";
        btnRow.inputParams = new object[] {rowIndex};
        
		// The signed-in player's own row gets the darker background.
		if (rowData.GetString("userId") == AccountManager.userId) {
			background.spriteName = "MainPanel_Subpanel_dark";
		}
		else {
			background.spriteName = "MainPanel_Subpanel";
		}
		
        if (troopsDonated)
        {
            troopsDonated.SetActive(false);
        }

        if (troopsReceived)
        {
            troopsReceived.SetActive(false);
        }

        lblAttackWon.text = Localization.instance.Get("PopupViewProfile_Top_AttackWon") + " : " + rowData.GetInt("attackWonLeague");
        lblDefenseWon.text = Localization.instance.Get("PopupViewProfile_Top_DefenseWon") + " : " + rowData.GetInt("defensesWonLeague");

        // Shows the one-based position, for example index 0 as "1.".
        lblIndex.text = (rowIndex + 1) + ".";
        levelLabel.text = rowData.GetInt("level").ToString();
		lblClan.text = Utils.ChatUnescape(rowData.GetString("name"));
		lblClan.transform.localScale = new Vector3(0.52f, 0.52f, 1);
        // N0 adds group separators and drops decimals, so 12345 shows as 12,345 in cultures that
        // group with commas.
        trophyNumb.text = rowData.GetInt("trophies").ToString("N0");
		
		// An empty clanId means the player has no clan, so the clan name and flag are hidden.
		if (rowData.GetString("clanId") != string.Empty) {
			lblClanStatus.gameObject.SetActive(true);
	       	iconClan.gameObject.SetActive(true);
			lblClanStatus.text = Utils.ChatUnescape(rowData.GetString("clanName"));
			iconClan.spriteName = UIClanContent.GetFlagSpriteName(rowData.GetInt("clanSymbol"));
		} else {
			lblClanStatus.gameObject.SetActive(false);
	       	iconClan.gameObject.SetActive(false);
		}
		
		ShowRankStatus(transform, rowData.GetInt("rankChanged"));
		
		transform.localScale = new Vector3(1, 1, 1);
		
		// Only rows 0 to 2 get a medal icon, indexed by rowIndex, so rankIcons needs at least
		// three entries.
		if (rowIndex < 3) {
			iconRank.gameObject.SetActive(true);
			iconRank.spriteName = UILeaderboard.rankIcons[rowIndex];
		} else {
			iconRank.gameObject.SetActive(false);
		}
        // Re-lays out the name table after its labels have changed.
        nameTable.Reposition();
        
		// A league level of zero or less shows the blank badge and no level text.
		if(rowData.GetInt("leagueLevel") > 0)
        {
			leagueIcon.spriteName = UIMyLeagueContent.leagueSpriteNames[HUDUser.Instance.GetLeagueType(rowData.GetInt("leagueLevel"))];
			leagueLevel.text = HUDUser.Instance.GetLeagueLevelString(rowData.GetInt("leagueLevel"));
		}
		else
		{
			leagueIcon.spriteName = "LeagueBadge_Blank";
			leagueLevel.text = string.Empty;
		}
	}
	
	/// <summary>
	/// A negative change means the player climbed: -3 shows a green 3 and +2 shows a red 2. Zero
	/// shows only the keep marker and leaves the label text as it was.
	/// </summary>
	private void ShowRankStatus(Transform row, int aValue)
    {
        var value = UITopClansContent.RankStatus.KEEP;

        if (aValue < 0)
        {
            value = UITopClansContent.RankStatus.UP;
        }
        else if (aValue > 0)
        {
            value = UITopClansContent.RankStatus.DOWN;
        }

        switch (value)
        {
            case UITopClansContent.RankStatus.KEEP:
                NGUITools.SetActive(rankKeep, true);
                NGUITools.SetActive(rankChange, false);
                break;
            case UITopClansContent.RankStatus.UP:
                NGUITools.SetActive(rankKeep, false);
                NGUITools.SetActive(rankChange, true);
                label.text = Mathf.Abs(aValue).ToString();
                label.color = new Color32(141, 204, 58, 255);
                break;
            case UITopClansContent.RankStatus.DOWN:
                NGUITools.SetActive(rankKeep.gameObject, false);
                NGUITools.SetActive(rankChange.gameObject, true);
                label.text = Mathf.Abs(aValue).ToString();
                label.color = new Color32(250, 120, 120, 255);
                break;
        }
    }

}
