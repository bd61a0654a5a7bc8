/*
 * Holds direct references to one shop card's parts for Shop to fill and flip: the front and back
 * faces, the English and Arabic name variants, the available and locked panels, the build and
 * new-building counters, the price, and the drag components, which Shop points at its draggable
 * camera.
 */
using UnityEngine;

public class ShopItemScript : MonoBehaviour
{
	
	//same components with ShopItem, so when use item in Resouce can use ShopItemScript instead of loading Shopitem
	public GameObject backDisplay;
	public GameObject frontDisplay;
	public UILocalize itemName;
	public UILocalize itemNameArabic;
	public UILocalize itemDes;
	public UILabel itemDesLabel;
	
	public UIButtonMessage btnInfo;
	public UILocalize nameLabel;
	public UIButtonMessage btnInfoArab;
	public UILocalize nameLabelArab;
	public UIDragCamera btnInfoDragCamera;
	
	public UISprite buildingIcon;

	public GameObject matchRequire;
	public GameObject notMatchRequire;
	public GameObject shield;
	public UISprite background;
	public UILabel timeLabel;
	public UILabel buildNumber;
	public StringProcessor townHallRequireLabel;
	public UILabel priceLabel;
	public UIDragCamera dragCamera;
	public UIButtonMessage btnItem;
	public UISprite iconGold;
	public UILabel shieldTimeText;
	public Transform english;
	public Transform arabic;
	public Transform build;
	public Transform newBuilding;
	public UILabel newBuildingNum;
	public UIAnchor iconWrapperAnchor;
}
