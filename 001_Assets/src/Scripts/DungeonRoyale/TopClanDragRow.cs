/*
 * Fills one top-clans leaderboard row from a Clan object. For the player's own clan, Init also
 * starts a coroutine that shifts the row's parent once. UpdateRowData binds the TopClanScript on
 * the child and writes the click target, name, trophies, flag, member stats, rank icon and
 * rank-change marker.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

public class TopClanDragRow : DragRowExtend
{
    public Clan rowData;
    
    private TopClanScript topClanScript;
    private Color rankUpColor = new Color(66f/255, 171f/255, 66f/255);
    private Color rankDownColor = new Color(0.7764f, 0.3725f, 0.3725f);
    private bool updatedRowPosition;

    public override void Init(DraggableCameraExtend draggableCameraExtend, Clan rowData)
    {
        base.Init(draggableCameraExtend, rowData);
        this.rowData = rowData;
        
        // updatedRowPosition is set before the coroutine yields, so later Init calls on the same
        // component don't shift the parent again.
        if (rowData.isYourClan && !updatedRowPosition)
        {
	        StartCoroutine(UpdatePosition());
        }
    }
    
    IEnumerator UpdatePosition ()
    {
	    updatedRowPosition = true;
	    // Waits one frame before moving the parent 35 units down.
	    yield return null;
        transform.parent.localPosition = new Vector3(transform.parent.localPosition.x, transform.parent.localPosition.y - 35 , transform.parent.localPosition.z);
    }

    public override void UpdateRowData(int rowIndex, GameObject parent)
    {
        topClanScript = child.GetComponent<TopClanScript>();

        topClanScript.rowBtnMessage.target = parent;
        topClanScript.rowBtnMessage.functionName = "EventClickRow";
        // The row index is the only argument sent to EventClickRow on the given parent.
        topClanScript.rowBtnMessage.inputParams = new object[] { rowIndex };
        
        if (rowData.id == AccountManager.clanId)
        {
            topClanScript.background.spriteName = "Global_Window_DivBrown";
        }
        else
        {
            topClanScript.background.spriteName = "Global_Window_DivBlue";
        }
        
        topClanScript.lblClan.text = Utils.ChatUnescape(rowData.name);
        topClanScript.trophyNumb.text = rowData.trophies.ToString("N0");
        topClanScript.iconClan.spriteName = UIClanContent.GetFlagSpriteName(rowData.symbol);
        topClanScript.lblMemberValue.text = rowData.GetMembersStat();
        topClanScript.lblRank.text = rowData.rank.ToString();
        ShowRankStatus(rowData.rankChanged);
			
        // Ranks 1 to 3 take rankIcons 0 to 2, and every higher rank shares index 3. The rank must
        // be at least 1 or the lookup falls out of range.
        if (rowData.rank < 4)
        {
            topClanScript.iconRank.spriteName = UILeaderboard.rankIcons[rowData.rank - 1];
        }
        else
        {
            topClanScript.iconRank.spriteName = UILeaderboard.rankIcons[3];
        }

        // Language code 1 lays the member table out in descending order and every other code in
        // ascending order. The table is reset after the order changes so it is laid out again.
        if (Localization.GetLanguageCode() != 1)
        {
            topClanScript.memberTable.order = UITable.Order.Ascending;
            topClanScript.memberTable.Reset();
        }
        else
        {
            topClanScript.memberTable.order = UITable.Order.Descending;
            topClanScript.memberTable.Reset();
        }
    }
    
    /// <summary>
    /// A negative change means the clan moved up and a positive one means it moved down. The label
    /// shows the absolute value, so -3 shows 3 in green with the up icon, 2 shows 2 in the down
    /// colour, and zero shows the keep marker.
    /// </summary>
    void ShowRankStatus(int aValue)
    {
		UITopClansContent.RankStatus rankStatus = UITopClansContent.RankStatus.KEEP;
		if (aValue < 0) rankStatus = UITopClansContent.RankStatus.UP;
		else if (aValue > 0) rankStatus = UITopClansContent.RankStatus.DOWN;
		aValue = Mathf.Abs(aValue);
		
		switch (rankStatus)
		{
			case UITopClansContent.RankStatus.KEEP:
				topClanScript.rankKeep.gameObject.SetActive(true);
				topClanScript.rankChange.gameObject.SetActive(false);
				break;
			case UITopClansContent.RankStatus.UP:
				topClanScript.rankKeep.gameObject.SetActive(false);
				topClanScript.rankChange.gameObject.SetActive(true);
				topClanScript.rankIcon.spriteName = "Leaderboard_Standing_RankUp";
				topClanScript.rankNumber.text = aValue.ToString();
				topClanScript.rankNumber.color = rankUpColor;
				break;
			case UITopClansContent.RankStatus.DOWN:
				topClanScript.rankKeep.gameObject.SetActive(false);
				topClanScript.rankChange.gameObject.SetActive(true);
				topClanScript.rankIcon.spriteName = "Leaderboard_Standing_RankDown";
				topClanScript.rankNumber.text = aValue.ToString();
				topClanScript.rankNumber.color = rankDownColor;
				break;
		}
    }
}
