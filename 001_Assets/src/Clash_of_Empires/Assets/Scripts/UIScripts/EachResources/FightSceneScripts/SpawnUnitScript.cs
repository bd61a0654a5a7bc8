// Widget holder of one troop button of the fight HUD's troop bar ("SpawnUnit"): icon, count, stars or hero level, and its look.
using UnityEngine;

public class SpawnUnitScript : MonoBehaviour {

	static readonly Color SELECTED_COLOR = new Color(1f, 0.85f, 0.3f);
	static readonly Color GRAY_COLOR = new Color(0.5f, 0.5f, 0.5f);

	public int unitType = -1;
	public UISprite unitIcon;
	public UISprite clanIcon;
	public UILabel quantityLabel;
	public GameObject emptyView;
	public GameObject starView;
	public GameObject[] stars;
	public GameObject heroLevelView;
	public UILabel heroLevelLabel;
	public UISprite background;			// Unit/Background, tinted while selected
	public GameObject heroSkillView;	// Unit/HeroSkill, shown while the hero's ability is ready

	// -1 for an empty spacer
	public void Init(int type) {
		unitType = type;
		if (stars == null && starView != null) {
			stars = new GameObject[starView.transform.childCount];
			for (int i = 0; i < stars.Length; i++) {
				stars[i] = starView.transform.GetChild(i).gameObject;
			}
		}
		if (heroSkillView != null) {
			heroSkillView.SetActive(false);
		}
		SetColor(Color.white);
		SetBackground(Color.white);
	}

	// the selected button
	public void SetActive() {
		SetColor(Color.white);
		SetBackground(SELECTED_COLOR);
	}

	// not selected, troops left
	public void SetHasUnitToDeploy() {
		SetColor(Color.white);
		SetBackground(Color.white);
	}

	// no troop left
	public void SetEmpty() {
		SetGrayScale();
		SetBackground(Color.white);
	}

	public void SetGrayScale() {
		if (heroSkillView != null) {
			heroSkillView.SetActive(false);
		}
		SetColor(GRAY_COLOR);
	}

	// the hero is out: its button now fires the hero's ability
	public void DisplayHeroSkillUI(int type) {
		if (heroSkillView != null) {
			heroSkillView.SetActive(type == SoldierReference.KING_INDEX || type == SoldierReference.QUEEN_INDEX);
		}
		if (heroLevelView != null) {
			heroLevelView.SetActive(false);
		}
		SetColor(Color.white);
	}

	void SetColor(Color c) {
		if (unitIcon != null) {
			unitIcon.color = c;
		}
		if (clanIcon != null) {
			clanIcon.color = c;
		}
		if (quantityLabel != null) {
			quantityLabel.color = c;
		}
	}

	void SetBackground(Color c) {
		if (background != null) {
			background.color = c;
		}
	}
}
