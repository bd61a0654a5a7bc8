// Widget holder of the battle result popup ("PopupResult"): outcome, loot, trophies, troops used, damage and league bonus.
using UnityEngine;

public class PopupResultScript : MonoBehaviour {

	public UILabel resultLabel;
	public UIButtonMessage btnReturn;

	// loot and trophies
	public UITable resultRewardTable;
	public UILabel resultGoldLabel;
	public UILabel resultWaterLabel;
	public GameObject resultDarkWaterPanel;
	public UILabel resultDarkWaterLabel;
	public GameObject resultTrophyPanel;
	public UILabel resultTrophyLabel;

	// troops used
	public UITable resultScreenTable;

	public UILabel totalDamageValue;

	// league bonus
	public GameObject leagueBonusPanel;
	public UISprite leagueIcon;
	public UILabel leagueLevel;
	public UILabel lblGoldBonus;
	public UILabel lblWaterBonus;
	public GameObject oilBonus;
	public UILabel lblOilBonus;
}
