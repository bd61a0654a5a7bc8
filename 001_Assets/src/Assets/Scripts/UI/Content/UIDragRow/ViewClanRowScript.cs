/*
 * Holds inspector-assigned references to one leaderboard row's widgets. ViewClanDragRow reads the
 * button, labels, icons, league widgets and mBackground from it, and checks troopsDonated,
 * troopsReceived and mBackground for null before using them.
 */
using UnityEngine;

public class ViewClanRowScript : MonoBehaviour 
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
	
	public UISprite mBackground;
}
