// Widget holder of the popup at the end of a replay ("PopupReplay"): both players with their loot and trophies, damage, stars and troops used.
using UnityEngine;

public class PopupReplayScript : MonoBehaviour {

	public UIButtonMessage btnPlayAgain;
	public UIButtonMessage btnReturn;

	// attacker
	public UITable attackerTable;
	public UILabel attackerPlayerName;
	public UILabel attackerClanName;
	public UISprite attackerClanIcon;
	public UILabel attackerLootGold;
	public UILabel attackerLootWater;
	public Transform attackerOilTransform;
	public UILabel attackerLootOil;
	public UILabel attackerLootAchiev;

	// defender
	public UITable defenderTable;
	public UILabel defenderPlayerName;
	public UILabel defenderClanName;
	public UISprite defenderClanIcon;
	public UILabel defenderLootGold;
	public UILabel defenderLootWater;
	public Transform defenderOilTransform;
	public UILabel defenderLootOil;
	public UILabel defenderLootAchiev;

	public UILabel percentLabel;
	public GameObject[] stars;
	public UIGrid unitsTable;
}
