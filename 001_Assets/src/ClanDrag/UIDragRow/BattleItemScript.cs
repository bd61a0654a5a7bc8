/*
 * Holds inspector-assigned references to one battle-log row's widgets, which BattleItemDragRow
 * fills. Because stars is read at indexes 0 to 2, that array needs at least three entries, while
 * unitsTable and unitScrollView host the used-unit strip.
 */
using UnityEngine;

public class BattleItemScript : MonoBehaviour 
{
	public UIButtonMessage rowBtnMessage;
    public UILabel         username;
    public UISprite        btnInfo;
    public Transform       viewButton;
    public Transform       clanInfo;
    public UILabel         clanName;
    public UISprite        clanIconSprite;
    public UILabel         goldLabel;
    public UILabel         waterLabel;
    public UILabel         oilLabel;
    public UITable         unitsTable;
    public UILocalize      resultLabel;
    public UILabel         createTimeLabel;
    public UILabel         gainedTrophyLabel;
    public UIButtonMessage btnReplay;
	public UIButtonMessage btnRevenge;
	public Transform       notReplay;
	public Transform       notRevenge;
	public GameObject      starPanel;
	
	public UILabel trophyLabel;
	public UISprite background1;
	public UISprite background2;
	public UISprite rightPanelBackground;
	public UILabel rightPanelLabel;
	public UILabel percentLabel;
	public UISprite[] stars;
	public UIScrollView unitScrollView;
}
