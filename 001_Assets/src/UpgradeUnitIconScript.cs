/*
 * Groups one list item's icon, button, star table, labels and paired unlocked and not-unlocked
 * objects; it only stores references and flags, with no behavior.
 */
using UnityEngine;

public class UpgradeUnitIconScript : MonoBehaviour
{
	/// <summary>
	/// Nothing in this class sets or reads these flags.
	/// </summary>
	public bool isGrayScaled;

	public bool isGrayScaledUnlockedPanel;

	public UIButtonMessage itemBtnMessage;

	public UIButtonScale itemBtnScale;

	public UISprite unitIcon;

	public GameObject maxLevel;

	public GameObject matchRequire;

	public GameObject notMatchRequire;

	public UITable starIcons;

	public Transform unlocked;

	public Transform notUnlocked;

	public UILabel priceLabel;

	public UILabel levelReqLabel;

	public UIDragCamera dragCamera;

	public GameObject unlockedPanel;

	public GameObject notUnlockedPanel;
}
