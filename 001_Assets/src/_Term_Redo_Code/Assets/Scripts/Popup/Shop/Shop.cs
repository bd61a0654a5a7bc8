/*
 * Builds and runs a scrollable shop popup of building cards. Init runs once against a prefab root
 * and does the setup: it finds the drag camera, wires the close and back buttons by message name,
 * points the anchors at their cameras, sets the table's columns, spawns one pooled card per item
 * and then hides the popup again. ChangeItemInfo fills a single card from a BuildingReference.
 * Open shows the popup and refreshes anchors and user info. During a running chapter whose filter
 * is the builder's hut or gold storage, Open also scrolls to that card. An info button flips its
 * card with two chained LeanTween rotations that swap the front and back faces, and isRotating
 * stays true until the second rotation ends. The fields index and shopItemScript are shared
 * scratch state, overwritten by each InitItem, ChangeItemInfo and ScrollToItem call.
 */
using UnityEngine;
using System.Collections;

public class Shop : MonoBehaviour
{

	public UITable table;
	public Transform tableTransform;
	public Transform resourceItem;
	public Transform dragCamera;
	public GameObject itemIcon;
	public GameObject addedItemIcon;
	public BuildingReference buildingInfo;
	public GameObject frontDisplay;
	public GameObject backDisplay;

	public UILabel goldLabel;
	public UILabel liquidLabel;
	public UILabel gemLabel;
	public UILabel buildTimeLabel;
	public UILabel numBuildings;
	public StringProcessor townHallRequireLabel;
	public GameObject matchRequireUI;
	public GameObject notMatchRequireUI;

	public UIButtonMessage btn;
	public UIDraggableCamera draggableCamera;

	public GameObject shopPopup;
	public int numItem;
	/// <summary>
	/// Building types in display order. InitItem reads entry i for slot i unless IsShopShield
	/// returns true, so the array then needs at least numItem entries.
	/// </summary>
	public TileObject.Type[] listBuildingIndexs;

	public Vector3 itemIconPosition;
	public Transform bounder;
	public Transform background;
	public Transform thisTransform;
	public float duration = 0.2f;
	/// <summary>
	/// Length of each half of a card flip, so a full flip takes two of these, 0.4 seconds.
	/// </summary>
	private float flipDuration = 0.2f;
	private TileObject.Type index;

	private bool isVisible;
	private Vector2 pos;
	public Camera cam;
	public UIAnchor btnCloseAnchor;
	public UIAnchor btnBackAnchor;
	public UIAnchor bounderLeftAnchor;
	public UIAnchor dragAnchor;
	public bool isRotating;
	public UISprite tempBuildingIcon;
	public ShopItemScript shopItemScript;
	TownHallLevelReference townHallLevelRef;
	int curBuildingNum;
	int oldBuildingNum;
	bool displayNewBuilding;

	/// <summary>
	/// obj must contain the "Camera", the TopPanel button and "Anchor/Container/Panel" paths used
	/// below, or the GetComponent chain throws. The popup is switched on for setup and switched off
	/// at the end, so it stays hidden until Open.
	/// </summary>
	public virtual void Init (GameObject obj)
	{
		thisTransform = this.transform;
		shopPopup = this.gameObject;
		Utils.SetActive(shopPopup, true);
		dragCamera = obj.transform.Find ("Camera");
		cam = dragCamera.GetComponent<Camera>();
		draggableCamera = dragCamera.gameObject.GetComponent<UIDraggableCamera>();
		
		// The same btn field is reused for both buttons, so after Init it refers to the back
		// button.
		btn = obj.transform.Find ("UICamera/Anchor/Panel/TopPanel/BtnClose/Btn").GetComponent<UIButtonMessage>();
		btn.target = this.gameObject;
		btn.functionName = "HidePopup";
		
		btn = obj.transform.Find ("UICamera/Anchor/Panel/TopPanel/BtnBack/Btn").GetComponent<UIButtonMessage>();
		btn.target = this.gameObject;
		btn.functionName = "BackToPrevPopup";

		// Anchor components reference
		btnCloseAnchor = obj.transform.Find("UICamera/Anchor/Panel/TopPanel/BtnClose").GetComponent<UIAnchor>();
		btnBackAnchor = obj.transform.Find("UICamera/Anchor/Panel/TopPanel/BtnBack").GetComponent<UIAnchor>();
		bounderLeftAnchor = obj.transform.Find("Anchor/Container/BounderLeft").GetComponent<UIAnchor>();
		dragAnchor = obj.transform.Find("Anchor").GetComponent<UIAnchor>();
		ResetAnchor();

		tableTransform = obj.transform.Find("Anchor/Container/Panel");
		table = tableTransform.GetComponent<UITable> ();
		// On tablets, up to six items use 3 columns and more items use half the count rounded up;
		// 9 items give Ceil(4.5) = 5 columns. Phones put every item in one row.
		if (Global.isTablet)
		{
			if (numItem <= 6)
			{
				table.columns = 3;
			}
			else
				table.columns = (int)Mathf.Ceil(numItem / 2.0f);
		}
		else
		{
			table.columns = numItem;
		}
		
		// Cards are spawned only when the table has no children, so a repeated Init adds no
		// duplicates.
		if (table.children.Count == 0)
		{			
			for (int i=0; i<numItem; i++)
			{	
				// A shield shop uses the slot position itself as the type index, while other shops
				// map the position through listBuildingIndexs.
				if(IsShopShield()){
					InitItem(i, i);
				}
				else{
					InitItem((int)listBuildingIndexs[i],i);
				}
			}
		}

		table.Reposition ();

		Utils.SetActive(shopPopup, false);
	}


	/// <summary>
	/// Top-bar and left-border anchors follow the game screen camera, while the content anchor
	/// follows the shop's own drag camera. Open calls this again on every show.
	/// </summary>
	public virtual void ResetAnchor()
	{
		btnCloseAnchor.uiCamera = UIManager.Instance.gameScreenCamera;
		btnBackAnchor.uiCamera = UIManager.Instance.gameScreenCamera;
		bounderLeftAnchor.uiCamera = UIManager.Instance.gameScreenCamera;
		dragAnchor.uiCamera = cam;
		
		btnCloseAnchor.Reset();
		btnBackAnchor.Reset();
		bounderLeftAnchor.Reset();
		dragAnchor.Init();
	}

	/// <summary>
	/// intIndex becomes the building type and pos the slot. Each child is named with a sort key
	/// from pos (on tablets computed with the column count), then "_" and the type; ScrollToItem
	/// later finds cards by that type part.
	/// </summary>
	public virtual void InitItem(int intIndex, int pos)
	{
		index = (TileObject.Type)intIndex;
		resourceItem = MyPoolManager.SpawnBaseOnDevice("ShopItem");
		resourceItem.name = index.ToString();
		if (Global.isTablet)
		{
			NGUITools.AddChildNoInstantiate(tableTransform.gameObject, resourceItem.gameObject, false).name = Utils.CalcItemPos(pos,table.columns) + "_" + index.ToString();
		}
		else
		{
			NGUITools.AddChildNoInstantiate(tableTransform.gameObject, resourceItem.gameObject, false).name = Utils.GetSortCharacters(pos) + "_" + index.ToString();
		}
		
		shopItemScript = resourceItem.GetComponent<ShopItemScript>();
		shopItemScript.dragCamera.draggableCamera = draggableCamera;
		shopItemScript.btnInfoDragCamera.draggableCamera = draggableCamera;

		// The description key is the type name followed by "_DESCRIPTION".
		shopItemScript.itemDes.SetText(index + "_DESCRIPTION");
		
		// Arabic text uses font size 40 and every other language 50.
		if(Localization.GetLanguageCode() != SystemLanguage.Arabic)
		{
			shopItemScript.itemDesLabel.fontSize = 50;
		}
		else
		{
			shopItemScript.itemDesLabel.fontSize = 40;
		}

		Utils.SetActive(shopItemScript.backDisplay, false);
		shopItemScript.btnInfo.target = this.gameObject;
		shopItemScript.btnInfo.functionName = "ShowItemDes";
		// Both info buttons pass their own card transform, which ShowItemDes reads back from
		// inputParams[0] to know which card to flip.
		shopItemScript.btnInfo.inputParams = new object[] { resourceItem };
		
		shopItemScript.btnInfoArab.target = this.gameObject;
		shopItemScript.btnInfoArab.functionName = "ShowItemDes";
		shopItemScript.btnInfoArab.inputParams = new object[] { resourceItem };
		
		// buildingSpriteName is indexed by the enum's integer value.
		shopItemScript.buildingIcon.spriteName = UIPopupInfo.buildingSpriteName[(int)index].ToString();
	}

	/// <summary>
	/// Both faces are switched on while labels are filled, and the back face is hidden again near
	/// the end, so the card finishes showing its front. isInit keeps a locked card from being
	/// grayed. A showNewBuilding above zero allows the new-building count to be shown.
	/// </summary>
	public virtual void ChangeItemInfo(Transform item, BuildingReference buildingInfo,bool isInit = false, int showNewBuilding = 0)
	{
		Utils.SetActive(item.gameObject, true);
		shopItemScript = item.GetComponent<ShopItemScript>();
		Utils.SetActive(shopItemScript.frontDisplay, true);
		Utils.SetActive(shopItemScript.backDisplay, true);

		// Only one layout is active at a time: the English objects or the Arabic ones.
		if(Localization.GetLanguageCode() != SystemLanguage.Arabic)
		{
			shopItemScript.arabic.gameObject.SetActive (false);
			shopItemScript.english.gameObject.SetActive (true);

			shopItemScript.nameLabel.SetText(buildingInfo.type + "_NAME");

			shopItemScript.itemNameArabic.gameObject.SetActive (false);
			shopItemScript.itemName.gameObject.SetActive (true);

			shopItemScript.itemName.SetText(buildingInfo.type + "_NAME");
		}
		else
		{
			shopItemScript.english.gameObject.SetActive (false);
			shopItemScript.arabic.gameObject.SetActive (true);

			shopItemScript.nameLabelArab.SetText(buildingInfo.type + "_NAME");

			shopItemScript.itemName.gameObject.SetActive (false);
			shopItemScript.itemNameArabic.gameObject.SetActive (true);

			shopItemScript.itemNameArabic.SetText(buildingInfo.type + "_NAME");	
		}

		Utils.SetActive(shopItemScript.shield, false);

		UIShop.SetCurrencyIconShop(buildingInfo, item);
	
		// Clears any rotation left over from a flip.
		item.rotation = Quaternion.Euler(0,0,0);
		
		if(buildingInfo.listType == BuildingReference.ListType.DECORATIONS)
		{
			Utils.SetActive(shopItemScript.btnInfo.gameObject, false);
			Utils.SetActive(shopItemScript.btnInfoArab.gameObject, false);
		}
		else
		{
			Utils.SetActive(shopItemScript.btnInfo.gameObject, true);
			Utils.SetActive(shopItemScript.btnInfoArab.gameObject, true);
		}
		
		// A card is available when the town hall level meets the requirement and either no chapter
		// filter is set or the filter equals this type. Otherwise it shows the required level
		// instead.
		if(buildingInfo.townHallRequire <= HUDUser.Instance.GetTownHallLevel() &&
		   (!ChapterManager.shopFilter.HasValue || ChapterManager.shopFilter.Value == buildingInfo.type))
		{
			Utils.SetActive(shopItemScript.matchRequire, true);
			Utils.SetActive(shopItemScript.notMatchRequire, false);

			if(buildingInfo.buildTime == 0)
			{
				shopItemScript.timeLabel.text = Localization.instance.Get("TextNone");
			}
			else
			{
				shopItemScript.timeLabel.text = Utils.GetTime(buildingInfo.buildTime, 2);
			}

			// New building UI display

			displayNewBuilding = false;
			// The new-building badge appears only when it is requested and this type's
			// new-building count is positive. Otherwise the card shows the built count against the
			// limit at the current town hall level.
			if(showNewBuilding > 0)
			{
				townHallLevelRef = TownHallLevelReference.Get(buildingInfo.type);
				if(TownHallLevelReference.GetShowingNewNumbBuiling(buildingInfo.type) > 0)
				{
					displayNewBuilding = true;
				}
			}

			if(displayNewBuilding)
			{
				shopItemScript.build.gameObject.active = false;
				shopItemScript.newBuilding.gameObject.active = true;
				shopItemScript.newBuildingNum.text = "" + TownHallLevelReference.GetShowingNewNumbBuiling(buildingInfo.type);
			}
			else
			{
				shopItemScript.build.gameObject.active = true;
				shopItemScript.newBuilding.gameObject.active = false;				
				shopItemScript.buildNumber.text = Utils.GetCorrectString(ObjectManager.GetNumbObject((int)buildingInfo.type), TownHallLevelReference.GetNumbBuildingsAtCrtTownLevel(buildingInfo.type));
			}

			// Even an available card is grayed when PassTownHallRequireToBuild fails.
			if(!buildingInfo.PassTownHallRequireToBuild())
			{
				GrayScale.SetGrayScale(item.gameObject, true);
			}
			else
			{
				GrayScale.SetNormal(item.gameObject, true);
			}
		}
		else
		{
			Utils.SetActive(shopItemScript.matchRequire, false);
			Utils.SetActive(shopItemScript.notMatchRequire, true);
			
			// The "level" variable is set before ProcessString so the requirement text can use it.
			UIVariables.AddVar("level",buildingInfo.townHallRequire.ToString());
			shopItemScript.townHallRequireLabel.ProcessString("ShopItem_TownHall_Level_Require");
			if(!isInit) GrayScale.SetGrayScale(item.gameObject, true);
		}
		Utils.SetActive(shopItemScript.backDisplay, false);
		
		UIShop.SetPriceLabel(shopItemScript.priceLabel, buildingInfo, false);
		
		shopItemScript.iconWrapperAnchor.Init();

	}


	/// <summary>
	/// Sets Global.openingPopup, which HidePopup clears again. If a chapter is running with a
	/// filter of some other type, neither Reset nor Reposition runs here.
	/// </summary>
	public virtual void Open ()
	{
		Global.openingPopup = true;
		Utils.SetActive(gameObject, true);
		UIShop.ResetCameraPos(dragCamera);
		ResetAnchor();
		UpdateOnOpen();

		if(ChapterManager.IsRunning && 
		   ChapterManager.shopFilter.HasValue)
		{
			if(ChapterManager.shopFilter.Value == TileObject.Type.BUILDERS_HUT ||
			   ChapterManager.shopFilter.Value == TileObject.Type.GOLD_STORAGE)
			{
				table.Reset();
				ScrollToItem(ChapterManager.shopFilter.Value);
			}
		}
		else
		{
			table.Reposition();
		}

		UIManager.Instance.NavigateToPopup(shopPopup);
	}
	
	public virtual void UpdateOnOpen()
	{
		UIShop.DisplayUserInfo(thisTransform);
	}

	/// <summary>
	/// The card first turns to 90 degrees, edge-on, so the face swap in the callback is not seen.
	/// LeanTween calls the named callback on this gameObject with the item hashtable.
	/// </summary>
	public virtual void ShowItemFront(Transform item)
	{
		isRotating = true;
		LeanTween.rotateLocal(item.gameObject, new Vector3(0,90,0),flipDuration, new Hashtable
	    {
			{"onComplete", "ShowItemFrontCallback"},
			{"onCompleteTarget", this.gameObject},
			{"onCompleteParam", new Hashtable
				{
					{"item", item}
				}
			}
		});
	}
	
	/// <summary>
	/// Shows the front face and turns the card back to 0 degrees; FinishRotationCallback then
	/// clears isRotating.
	/// </summary>
	private void ShowItemFrontCallback(Hashtable data)
	{		
		Transform itemTransform = (Transform) data["item"];
		NGUITools.SetActive(itemTransform.Find ("Display/FrontDisplay").gameObject, true);
		NGUITools.SetActive(itemTransform.Find ("Display/BackDisplay").gameObject, false);
		
		LeanTween.rotateLocal(itemTransform.gameObject, new Vector3(0,0,0), flipDuration, new 
		                      Hashtable()
		{
			{"onComplete", "FinishRotationCallback"},
			{"onCompleteTarget", this.gameObject},
			{"onCompleteParam", new
				Hashtable()
				{
					{"item", itemTransform}
				}
			}
		});
	}
	
	/// <summary>
	/// The same two-step flip as ShowItemFront, but it ends on the back (description) face.
	/// </summary>
	public virtual void ShowItemDes(UIButtonMessage button)
	{
		isRotating = true;
		Transform item = (Transform)button.inputParams[0];

		LeanTween.rotateLocal(item.gameObject, new Vector3(0,90,0),flipDuration, new Hashtable
	    {
			{"onComplete", "ShowItemDesCallback"},
			{"onCompleteTarget", this.gameObject},
			{"onCompleteParam", new Hashtable
				{
					{"item", item}
				}
			}
		});
	}
	
	void FinishRotationCallback(Hashtable data)
	{
		isRotating = false;
	}	

	/// <summary>
	/// Runs on phones only. It takes the first child whose name contains the type name and sets the
	/// camera x to the card's x minus half its background width; a card at x = 600 with width 300
	/// gives x = 450. If no card matches, the camera stays where it is.
	/// </summary>
	private void ScrollToItem(TileObject.Type itemType)
	{
		if(!Utils.IsTablet())
		{
			Transform itemTransform = null;

			for(int i = 0; i < table.children.Count; i++)
			{
				if(table.children[i].name.Contains(itemType.ToString()))
				{
					itemTransform = table.children[i];
					break;
				}
			}

			if(itemTransform != null)
			{
				shopItemScript = itemTransform.GetComponent<ShopItemScript>();
				dragCamera.localPosition = new Vector3(itemTransform.localPosition.x - shopItemScript.background.width / 2, 
														dragCamera.localPosition.y,
														dragCamera.localPosition.z);
			}
		}
	}

	void ShowItemDesCallback(Hashtable data)
	{		
		Transform itemTransform = (Transform) data["item"];
		NGUITools.SetActive(itemTransform.Find ("Display/FrontDisplay").gameObject, false);
		NGUITools.SetActive(itemTransform.Find ("Display/BackDisplay").gameObject, true);
		
		LeanTween.rotateLocal(itemTransform.gameObject, new Vector3(0,0,0), flipDuration, new 
		                      Hashtable()
		{
			{"onComplete", "FinishRotationCallback"},
			{"onCompleteTarget", this.gameObject},
			{"onCompleteParam", new
				Hashtable()
				{
					{"item", itemTransform}
				}
			}
		});
	}

	public virtual void Destroy()
	{
	}
	
	/// <summary>
	/// Clears the openingPopup flag that Open set.
	/// </summary>
	public virtual void HidePopup()
	{
		Global.openingPopup = false;
		UIManager.Instance.HidePopup();
	}
	
	public virtual void BackToPrevPopup()
	{
		UIManager.Instance.BackToPrevPopup();
	}
	
	/// <summary>
	/// Returning true makes Init pass each slot position straight through as the type index.
	/// </summary>
	public virtual bool IsShopShield()
	{
		return false;
	}
}
