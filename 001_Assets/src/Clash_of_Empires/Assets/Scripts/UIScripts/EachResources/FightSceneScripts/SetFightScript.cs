// Widget holder of the fight HUD (the SetFight and SetReplay views): clock, buttons, troop bar, loot, players and stars.
using UnityEngine;

/// <summary>
/// Most fields are wired in the inspector, but Init replaces the top-right resource fields by path
/// lookups under the given root.
/// </summary>
public class SetFightScript : MonoBehaviour {

	// anchors
	public UIAnchor topLeftAnchor;
	/// <summary>
	/// Init also rebinds these two, so their inspector values do not survive it.
	/// </summary>
	public UIAnchor topRightAnchor;
	public UIAnchor btnNextAnchor;
	public UIAnchor overalDamgeAnchor;
	public UITable topLeftTable;
	public UITable topRightTable;

	// clock
	public UILabel timeText;
	public UILabel prepareTimeText;
	public UISprite timeAnimation;

	// buttons
	public UIButtonMessage stopButtonMsg;
	public UILabel stopMessageText;
	public UIButtonMessage nextButton;
	public UILabel nextButtonLabel;
	public UIButtonMessage btnReturnHome;
	public UIButtonMessage btnPlaySpeed;
	public UILabel playSpeedText;

	// troop bar
	public UIGrid unitGrid;

	// opponent and loot at stake
	public UILabel opponentName;
	public UILabel opponentClan;
	public UILabel lootableGold;
	public UILabel lootableWater;
	public UILabel lootableDarkWater;
	public GameObject lootableDarkWaterPanel;
	public UILabel winTrophy;
	public UILabel loseTrophy;

	// the player's resources (top right)
	public UILabel levelLabel;
	/// <summary>
	/// Every field from here to darkWaterPrefab is overwritten by Init; levelLabel is not bound
	/// there.
	/// </summary>
	public UILabel goldLabel;
	public UILabel gemLabel;
	public UILabel liquidLabel;
	public UILabel darkLiquidLabel;
	public StringProcessor maxGoldLabel;
	public StringProcessor maxWaterLabel;
	public StringProcessor maxDarkWaterLabel;
	public UISlider goldSlider;
	public UISlider waterSlider;
	public UISlider darkWaterSlider;
	public TweenScale iconGoldSpriteTween;
	public TweenScale iconWaterSpriteTween;
	public TweenScale iconDarkWaterSpriteTween;
	/// <summary>
	/// Init points this at the scene's own 03_DarkWater row, not at a prefab asset.
	/// </summary>
	public GameObject darkWaterPrefab;

	// replay: players and clans
	public UILabel player1;
	public UILabel player2;
	public UILabel clan1;
	public UILabel clan2;
	public UISprite clanIcon1;
	public UISprite clanIcon2;

	// damage and stars
	public UILabel overalDamageLabel;
	public UISprite overallDamageStar1;
	public UISprite overallDamageStar2;
	public UISprite overallDamageStar3;
	public Transform cresentAnimation;
	public HUDText cresentAnimationLabel;

	// Binds the player's resource widgets of the fight screen's TopRightUI and shows them.
	public void Init(Transform topRightRoot) {
		// The root is activated before any lookup. If a path below is missing, Find returns null
		// and the following GetComponent throws a NullReferenceException, so the hierarchy names
		// must match exactly.
		topRightRoot.gameObject.SetActive(true);
		Transform topRight = topRightRoot.Find("TopRight");
		topRightAnchor = topRight.GetComponent<UIAnchor>();
		topRightTable = topRight.Find("Table").GetComponent<UITable>();
		darkWaterPrefab = topRight.Find("Table/03_DarkWater").gameObject;

		// Each resource row has the same layout: a current-amount label, a MaxLiquidLabel or
		// MaxCurrencyLabel, a ProgressBar and an icon. The 04_Gem row contributes only its label.
		goldLabel = topRight.Find("Table/01_Gold/CurrencyLabel").GetComponent<UILabel>();
		liquidLabel = topRight.Find("Table/02_Water/LiquidLabel").GetComponent<UILabel>();
		darkLiquidLabel = topRight.Find("Table/03_DarkWater/LiquidLabel").GetComponent<UILabel>();
		gemLabel = topRight.Find("Table/04_Gem/GemLabel").GetComponent<UILabel>();

		// The maximum labels are bound as StringProcessor rather than UILabel, so those objects
		// must carry that component.
		maxGoldLabel = topRight.Find("Table/01_Gold/MaxCurrencyLabel").GetComponent<StringProcessor>();
		maxWaterLabel = topRight.Find("Table/02_Water/MaxLiquidLabel").GetComponent<StringProcessor>();
		maxDarkWaterLabel = topRight.Find("Table/03_DarkWater/MaxLiquidLabel").GetComponent<StringProcessor>();

		goldSlider = topRight.Find("Table/01_Gold/ProgressBar").GetComponent<UISlider>();
		waterSlider = topRight.Find("Table/02_Water/ProgressBar").GetComponent<UISlider>();
		darkWaterSlider = topRight.Find("Table/03_DarkWater/ProgressBar").GetComponent<UISlider>();

		// These TweenScale components sit on the icons, not on the rows, so scaling them affects
		// only the icon.
		iconGoldSpriteTween = topRight.Find("Table/01_Gold/CurrencyIcon").GetComponent<TweenScale>();
		iconWaterSpriteTween = topRight.Find("Table/02_Water/LiquidIcon").GetComponent<TweenScale>();
		iconDarkWaterSpriteTween = topRight.Find("Table/03_DarkWater/LiquidIcon").GetComponent<TweenScale>();
	}
}
