/*
 * Stores scene references to a panel's labels, sprites, buttons and tables; with no methods, it
 * only exposes these public fields for other scripts to fill or toggle.
 */
using UnityEngine;

public class UnitInfoScript : MonoBehaviour 
{
	public UILabel spellInfo;
	public UIButtonMessage btnBack;
	public UIButtonMessage btnUpgradeMsg;
	public Transform btnUpgrade;
	public UILabel btnUpgradeLabel;
	public UISprite btnUpgradeCurrencyIcon;
	public Transform noteInfo;
	public UISprite unitFullSprite;
	public UISprite spellFullSprite;
	public UILabel upgradeTimeLabel;

	public UITable infoBarTable;
	public Transform spellDetail;
	public Transform unitDetail;
	public UITable unitDetailTable;
	/// <summary>
	/// Each of these three fields has a matching field above (unitDetailTable, spellDetail,
	/// unitDetail), and both sets are kept.
	/// </summary>
	public UITable unitDetailTableArab;
	public Transform spellDetailArab;
	public Transform unitDetailArab;
	
	public StringProcessor noteLabel;
	public UILabel noteText;
	public UILabel noteTextArabic;	
}
