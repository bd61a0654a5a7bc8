/*
 * Builds and runs a shop popup that lists gem packages from LIST_ITEMS plus generated gold, elixir
 * and dark elixir refills, and handles buying them. Open calls UpdateOnOpen, which clears the
 * table, rebuilds listItems, adds one row per item through AddItem, then lets InitInAppPurchase
 * rewrite price labels on Android. Each row's button calls BuyTreasureItem with its list index.
 * Gem buys go to Android billing and gray the gem rows until FinishPurchaseGem; resource buys open
 * a confirmation popup. TreasureItem keeps quantity and gem price XOR-masked, works out sale
 * state, and raises the shared Global.isGemOnSale flag.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One shop entry. Gem entries carry a store product ID and real-money price. Resource entries
/// carry an amount and a gem cost. The sale fields decide whether the row shows the promo layout.
/// </summary>
public class TreasureItem
{
	public enum Type
	{
		GEM,
		GOLD,
		ELIXIR,
		DARK_ELIXIR
	}
	
	public Type type;
	public string name;
	public string iconName;
	/// <summary>
	/// Holds the value XORed with UnitTrainingManager.random. Read and write it only through
	/// quantity and gemPrice.
	/// </summary>
	private int mQuantity;
  	private int mGemPrice;
	public float usdPrice;
	/// <summary>
	/// Amount shown as the promo amount. The first constructor leaves it at 0, so items built that
	/// way are never marked on sale.
	/// </summary>
	public int saleQuantity;
	public int salePercentage;
	public bool isOnSale;
	/// <summary>
	/// Filled by AddItem when the row is built. InitInAppPurchase depends on it, so rows must exist
	/// before prices are rewritten.
	/// </summary>
	public UILabel lblPrice;
	public string productID;
	public bool isLimitedSale;
	
	/// <summary>
	/// Applies the same XOR on write and on read. A stored 100 comes back as 100, provided
	/// UnitTrainingManager.random has the same value at both times.
	/// </summary>
	public int quantity
	{
		get 
		{
			return mQuantity ^ UnitTrainingManager.random;
		}
		set
		{
			mQuantity = value ^ UnitTrainingManager.random;
		}
	}
	
	public int gemPrice
	{
		get 
		{
			return mGemPrice ^ UnitTrainingManager.random;
		}
		set
		{
			mGemPrice = value ^ UnitTrainingManager.random;
		}
	}
	
	/// <summary>
	/// Used for resource refills. The sale fields keep their defaults, so isOnSale stays false and
	/// productID stays null.
	/// </summary>
	public TreasureItem(Type type, string name, int quantity, string iconName, int gemPrice = 0)
	{
		this.type = type;
		this.name = name;
		this.quantity = quantity;
		this.iconName = iconName;
		this.gemPrice = gemPrice;
	}
	
	/// <summary>
	/// Used for gem packages. It sets sale state from the given numbers first, then lets a matching
	/// promo-limit entry override it.
	/// </summary>
	public TreasureItem(Type type, string name, int quantity, string iconName, int gemPrice, float usdPrice, int saleQuantity, int salePercentage, string productID)
		: this(type, name, quantity, iconName, gemPrice)
	{
		this.usdPrice = usdPrice;
		this.saleQuantity = saleQuantity;
		this.salePercentage = salePercentage;
		this.productID = productID;
		// A package is on sale when its promo amount exceeds the base amount. For example,
		// quantity 500 with saleQuantity 600 is on sale, while 500 with 500 is not. Here the
		// shared flag is only ever raised, never cleared.
		if(saleQuantity > quantity){
			this.isOnSale = true;
			Global.isGemOnSale = true;
		} else {
			this.isOnSale = false;
		}
		
		isLimitedSale = false;
		// The promo arrays are matched by index. An entry i whose package ID equals productID
		// supplies its limit, amount and percentage, each unmasked by XOR with
		// BuildingReference.random.
		if(GameConstants.IAP_PROMO_LIMIT_PACKAGES!=null && GameConstants.IAP_PROMO_LIMIT_PACKAGES.Length>0)
		{
			for(int i = 0; i<GameConstants.IAP_PROMO_LIMIT_PACKAGES.Length; i++){
				if(GameConstants.IAP_PROMO_LIMIT_PACKAGES[i]==this.productID){
					// The promo applies only while the account's recorded count for this product
					// is below the limit. With a limit of 3 and a count of 2 the promo is applied;
					// at 3 it is not, and the values passed to the constructor stay in place.
					if(AccountManager.GetNumbIAPPromoCount(this.productID)<(GameConstants.IAP_PROMO_LIMIT_TIMES[i] ^ BuildingReference.random)){
						this.saleQuantity = GameConstants.IAP_PROMO_LIMIT_VALUES[i] ^ BuildingReference.random;
						this.salePercentage = GameConstants.IAP_PROMO_LIMIT_PERCENTAGES[i] ^ BuildingReference.random;
						this.isOnSale = true;
						isLimitedSale = true;
						Global.isGemOnSale = true;
					} 
				}
			}
		}
	}
	
	/// <summary>
	/// Re-evaluates promo state after a purchase, once the count has been bumped. Unlike the
	/// constructor, it also clears the sale when the limit is reached. Products with no promo-limit
	/// entry are left untouched.
	/// </summary>
	public void UpdateIAPPromo(){
		if(GameConstants.IAP_PROMO_LIMIT_PACKAGES!=null && GameConstants.IAP_PROMO_LIMIT_PACKAGES.Length>0)
		{
			for(int i = 0; i<GameConstants.IAP_PROMO_LIMIT_PACKAGES.Length; i++){
				if(GameConstants.IAP_PROMO_LIMIT_PACKAGES[i]==this.productID){
					if(AccountManager.GetNumbIAPPromoCount(this.productID)<(GameConstants.IAP_PROMO_LIMIT_TIMES[i] ^ BuildingReference.random)){
						this.saleQuantity = GameConstants.IAP_PROMO_LIMIT_VALUES[i] ^ BuildingReference.random;
						this.salePercentage = GameConstants.IAP_PROMO_LIMIT_PERCENTAGES[i] ^ BuildingReference.random;
						this.isOnSale = true;
						isLimitedSale = true;
						Global.isGemOnSale = true;
					} else {
						// Resets the promo amount to the base amount. This makes saleQuantity >
						// quantity false again, so the row returns to the normal layout.
						this.saleQuantity = quantity;
						salePercentage = 0;
						this.isOnSale = false;
						isLimitedSale = false;
					}
				}
			}
		}
	}
}

public class UIShopTreasure : Shop
{
	/// <summary>
	/// Gem package definitions. They must be assigned before the shop opens, because
	/// InitTreasureItemList copies them into a new list and passing null to the List constructor
	/// throws.
	/// </summary>
	public static TreasureItem[] LIST_ITEMS;
	
	/// <summary>
	/// Rebuilt on every UpdateOnOpen. A row's index in this list is the index stored in its button,
	/// so the list and the table must be built together.
	/// </summary>
	private List<TreasureItem> listItems = new List<TreasureItem>();
	/// <summary>
	/// Only gem rows are added here, so gray-scaling affects just the gem packages.
	/// </summary>
	private List<GameObject> listItemPrefabs = new List<GameObject>();
	
	private UISprite displayIcon;
	private UILabel label;
	private UIButtonMessage backBtn;
	private GameObject iconGold;
	private GameObject iconWater;

	/// <summary>
	/// Scratch values reused for each refill row in InitTreasureItemList.
	/// </summary>
	private int resourceVal;
	private int gemVal;

	private Transform child;

	/// <summary>
	/// True from a gem purchase request until FinishPurchaseGem. It blocks a second gem purchase
	/// and keeps gem rows gray across rebuilds.
	/// </summary>
	private bool isPurchasingGem;

	/// <summary>
	/// Decides whether the back button is hidden and whether the main UI is disabled on Open.
	/// </summary>
	public bool openFromMainScreen = true;
	
	public GameObject treasureGem;
	public GameObject treasureGemPhone;
	public GameObject treasureResource;
	public GameObject treasureResourcePhone;
	
	public GameObject purchasingPopup;
	public UILocalize connectingText;
	
	// Container the shop instance.
	public static UIShopTreasure Instance
	{
		get ;
		private set ;
	}
	
	#region Init
	/// <summary>
	/// Finds the cameras, anchors, close/back buttons and table under the prefab and wires the
	/// buttons to HidePopup and BackToPrevPopup. It also publishes this as Instance. The popup is
	/// briefly activated so the lookups and component setup run, then hidden again until Open.
	/// </summary>
	public override void Init(GameObject obj)
	{
		thisTransform = transform;
		shopPopup = gameObject;

		UIShopTreasure.Instance = this;

		NGUITools.SetActive(shopPopup, true);
		
		dragCamera = obj.transform.Find("Camera");
		draggableCamera = dragCamera.gameObject.GetComponent<UIDraggableCamera>();
		
		cam = dragCamera.GetComponent<Camera>();
		
		// Anchors the top buttons to the game-screen camera, so UIManager.Instance must already
		// exist.
		obj.transform.Find("UICamera/Anchor/Panel/TopPanel/BtnClose").GetComponent<UIAnchor>().uiCamera = UIManager.Instance.gameScreenCamera;
		obj.transform.Find("UICamera/Anchor/Panel/TopPanel/BtnBack").GetComponent<UIAnchor>().uiCamera = UIManager.Instance.gameScreenCamera;
		
		backBtn = obj.transform.Find("UICamera/Anchor/Panel/TopPanel/BtnBack/Btn").GetComponent<UIButtonMessage>();
		
		thisTransform = transform;
		shopPopup = gameObject;
		
		NGUITools.SetActive(shopPopup, true);
		
		dragCamera = thisTransform.Find("Camera");
		draggableCamera = dragCamera.gameObject.GetComponent<UIDraggableCamera>();

		btn = thisTransform.Find("UICamera/Anchor/Panel/TopPanel/BtnClose/Btn").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "HidePopup";

		btn = thisTransform.Find("UICamera/Anchor/Panel/TopPanel/BtnBack/Btn").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "BackToPrevPopup";

		btnCloseAnchor = obj.transform.Find("UICamera/Anchor/Panel/TopPanel/BtnClose").GetComponent<UIAnchor>();
		btnBackAnchor = obj.transform.Find("UICamera/Anchor/Panel/TopPanel/BtnBack").GetComponent<UIAnchor>();
		bounderLeftAnchor = obj.transform.Find("Anchor/Container/BounderLeft").GetComponent<UIAnchor>();
		dragAnchor = obj.transform.Find("Anchor").GetComponent<UIAnchor>();
		
		obj.transform.Find("UICamera/Anchor/Panel/Background").GetComponent<UIDragCamera>().draggableCamera = draggableCamera;
		
		tableTransform = thisTransform.Find("Anchor/Container/Panel");
		// Create table
		table = tableTransform.GetComponent<UITable>();
		// Leaves the popup inactive after setup. Open later shows it through NavigateToPopup.
		NGUITools.SetActive(shopPopup, false);

		UILabel lblTitle = thisTransform.Find("UICamera/Anchor/Panel/TopPanel/TitleLabel").GetComponent<UILabel>();
		lblTitle.autoFontSize = false;
	}
	#endregion

	/// <summary>
	/// After returning, recomputes the gem sale flag from the current list and updates the parent
	/// shop's sale tag. It stops at the first gem item on sale; if none is found, it clears the
	/// tag.
	/// </summary>
	public override void BackToPrevPopup()
	{
		base.BackToPrevPopup();
		
		// Skipped when there is no parent shop, in which case Global.isGemOnSale keeps its
		// previous value.
		if(UIManager.Instance != null && UIManager.Instance.uiShop != null){
			Global.isGemOnSale = false;
			for(int i = 0; i<listItems.Count; i++){
				if(listItems[i] != null && listItems[i].type == TreasureItem.Type.GEM){
					if (listItems[i].isOnSale) {
						Global.isGemOnSale = true;
						UIManager.Instance.uiShop.DisplayGemSaleTag(true);
						return;
					}
				}
			}
			UIManager.Instance.uiShop.DisplayGemSaleTag(false);
		}
	}
	
	#region Update On Open
	/// <summary>
	/// Order matters. Old rows are destroyed and both lists emptied before rebuilding. Columns are
	/// set before AddItem, because AddItem names rows from table.columns. Prices are set after the
	/// rows exist.
	/// </summary>
	public override void UpdateOnOpen()
	{
		ClearTable();
		listItems.Clear();
		listItemPrefabs.Clear();
		
		InitTreasureItemList();
		
		// On tablets, up to 6 items use 3 columns. Otherwise columns are half the count, rounded
		// up: 8 items give ceil(4.0)=4 columns, 9 give ceil(4.5)=5. Phones put every item in one
		// row.
		if(Global.isTablet){
			if(listItems.Count <= 6){
				table.columns = 3;
			} else {
				table.columns = (int)Mathf.Ceil(listItems.Count/2f);
			}
		} else {
			table.columns = listItems.Count;
		}
		
		for (int i=0; i<listItems.Count; i++)
		{
			AddItem(listItems[i], i);
		}
		
		// Runs after AddItem, because it writes to each item's lblPrice.
		InitInAppPurchase();
		
		// Rebuilt rows start in color, so during a pending gem purchase they are grayed again
		// here.
		if(isPurchasingGem){
			GrayScaleAllTreasureItems(false);
		}
		
		table.Reposition();
		base.UpdateOnOpen();
	}
	
	/// <summary>
	/// Destroys immediately, not at end of frame, so the rows are gone before new ones are added
	/// and the table is repositioned.
	/// </summary>
	private void ClearTable()
	{
		foreach (Transform child in table.children)
		{
			DestroyImmediate(child.gameObject);
		}
		

		table.Reposition();
	}
	#endregion

	#region List Items
	/// <summary>
	/// Starts from the gem packages. For each resource it then appends up to three refills based on
	/// how full storage is. Dark elixir rows appear only when UIManager reports hasDarkWater.
	/// </summary>
	private void InitTreasureItemList()
	{
		if (Global.isInappBillingAvailable)
		{
			listItems = new List<TreasureItem>(LIST_ITEMS);
			
		}
		else
		{
			
			listItems = new List<TreasureItem>(LIST_ITEMS);
			InAppBillingAndroid.RequestProductsInfo();
		}
		
		// With max 10000 and gold 3000, all three tests pass: a 10% pack of 1000, a 50% pack of
		// 5000, and a fill of 7000. With gold 6000, only the 10% pack (1000) and the fill (4000)
		// appear. A full storage gets no gold rows.
		if (HUDUser.Instance.GetGold() < 0.9 * HUDUser.Instance.GetMaxGoldCapacity())
		{
			resourceVal = (int)(0.1 * HUDUser.Instance.GetMaxGoldCapacity());
			gemVal = UIShop.CalcResourceToGem(HUDUser.UseResource.GOLD, resourceVal);
			listItems.Add(new TreasureItem(TreasureItem.Type.GOLD, "ShopTreasure_Fill_Storages10", resourceVal, "Store_Treasure_Cash01", gemVal));
		}
		// The 50% pack is offered only below half capacity, so its full amount of half capacity
		// never exceeds the free space.
		if (HUDUser.Instance.GetGold() < 0.5 * HUDUser.Instance.GetMaxGoldCapacity())
		{
			resourceVal = (int)(0.5 * HUDUser.Instance.GetMaxGoldCapacity());
			gemVal = UIShop.CalcResourceToGem(HUDUser.UseResource.GOLD, resourceVal);
			listItems.Add(new TreasureItem(TreasureItem.Type.GOLD, "ShopTreasure_Fill_Storages50", resourceVal, "Store_Treasure_Cash02", gemVal));
		}
		// The fill amount is exactly the free space. Its gem cost comes from
		// UIShop.CalcResourceToGem like the packs.
		if (HUDUser.Instance.GetGold() < HUDUser.Instance.GetMaxGoldCapacity())
		{
			resourceVal = HUDUser.Instance.GetMaxGoldCapacity() - HUDUser.Instance.GetGold();
			gemVal = UIShop.CalcResourceToGem(HUDUser.UseResource.GOLD, resourceVal);
			listItems.Add(new TreasureItem(TreasureItem.Type.GOLD, "ShopTreasure_Fill_Storages", resourceVal, "Store_Treasure_Cash03", gemVal));
		}
		 
		if (HUDUser.Instance.GetWater() < 0.9 * HUDUser.Instance.GetMaxWaterCapacity())
		{
			resourceVal = (int)(0.1 * HUDUser.Instance.GetMaxWaterCapacity());
			gemVal = UIShop.CalcResourceToGem(HUDUser.UseResource.WATER, resourceVal);
			listItems.Add(new TreasureItem(TreasureItem.Type.ELIXIR, "ShopTreasure_Fill_Storages10", resourceVal, "Store_Treasure_Coffee01", gemVal));
		}
		if (HUDUser.Instance.GetWater() < 0.5 * HUDUser.Instance.GetMaxWaterCapacity())
		{
			resourceVal = (int)(0.5 * HUDUser.Instance.GetMaxWaterCapacity());
			gemVal = UIShop.CalcResourceToGem(HUDUser.UseResource.WATER, resourceVal);
			listItems.Add(new TreasureItem(TreasureItem.Type.ELIXIR, "ShopTreasure_Fill_Storages50", resourceVal, "Store_Treasure_Coffee02", gemVal));
		}
		if (HUDUser.Instance.GetWater() < HUDUser.Instance.GetMaxWaterCapacity())
		{
			resourceVal = HUDUser.Instance.GetMaxWaterCapacity() - HUDUser.Instance.GetWater();
			gemVal = UIShop.CalcResourceToGem(HUDUser.UseResource.WATER, resourceVal);
			listItems.Add(new TreasureItem(TreasureItem.Type.ELIXIR, "ShopTreasure_Fill_Storages", resourceVal, "Store_Treasure_Coffee03", gemVal));
		}
		
		// Same three thresholds as gold and elixir, applied to dark elixir.
		if (UIManager.Instance.hasDarkWater)
		{
			if (HUDUser.Instance.GetDarkWater() < 0.9 * HUDUser.Instance.GetMaxDarkWaterCapacity())
			{
				resourceVal = (int)(0.1 * HUDUser.Instance.GetMaxDarkWaterCapacity());
				gemVal = UIShop.CalcResourceToGem(HUDUser.UseResource.DARK_WATER, resourceVal);
				listItems.Add(new TreasureItem(TreasureItem.Type.DARK_ELIXIR, "ShopTreasure_Fill_Storages10", resourceVal, "Store_Treasure_Drink01", gemVal));
			}
			if (HUDUser.Instance.GetDarkWater() < 0.5 * HUDUser.Instance.GetMaxDarkWaterCapacity())
			{
				resourceVal = (int)(0.5 * HUDUser.Instance.GetMaxDarkWaterCapacity());
				gemVal = UIShop.CalcResourceToGem(HUDUser.UseResource.DARK_WATER, resourceVal);
				listItems.Add(new TreasureItem(TreasureItem.Type.DARK_ELIXIR, "ShopTreasure_Fill_Storages50", resourceVal, "Store_Treasure_Drink02", gemVal));
			}
			if (HUDUser.Instance.GetDarkWater() < HUDUser.Instance.GetMaxDarkWaterCapacity())
			{
				resourceVal = HUDUser.Instance.GetMaxDarkWaterCapacity() - HUDUser.Instance.GetDarkWater();
				gemVal = UIShop.CalcResourceToGem(HUDUser.UseResource.DARK_WATER, resourceVal);
				listItems.Add(new TreasureItem(TreasureItem.Type.DARK_ELIXIR, "ShopTreasure_Fill_Storages", resourceVal, "Store_Treasure_Drink03", gemVal));
			}
		}
	}
	#endregion
	
	#region Open
	/// <summary>
	/// Marks a popup as opening, configures the back button and hides the main UI when opened from
	/// the main screen. It then navigates to this popup and rebuilds the list before resetting
	/// camera and anchors, so the new rows are laid out from the start position.
	/// </summary>
	public void Open(bool fromMainScreen)
	{
		Global.openingPopup = true;
		openFromMainScreen = fromMainScreen;
		// The back button shows only when another popup opened this one.
		backBtn.gameObject.active = !fromMainScreen;
		
		if (fromMainScreen){	
			UIManager.Instance.DisableUI();
		}
		
		UIShop.DisplayUserInfo(shopPopup.transform);
		
		UIManager.Instance.NavigateToPopup(shopPopup);
		
		UpdateOnOpen();
		
		UIShop.ResetCameraPos(dragCamera);

		ResetAnchor();
		
		table.Reposition();
	}
	#endregion

	/// <summary>
	/// Re-enables gem rows and refreshes the shown resource totals. The list is rebuilt only if the
	/// popup is still visible, so amounts and affordability colors match the new balance.
	/// </summary>
	public void PurchaseGemSuccess()
	{
		FinishPurchaseGem();
		
		AudioManager.Instance.PlaySound("Purchase", 1f);
		UIShop.DisplayUserInfo(shopPopup.transform);
		
		if (shopPopup.active)
		{
			UpdateOnOpen();
		}
	}
	#region Add Item
	/// <summary>
	/// Instantiates the tablet or phone prefab for the item type and fills labels, icon, name and
	/// price. It binds the button to BuyTreasureItem with the row index, then names the row so the
	/// table sorts it into place.
	/// </summary>
	private void AddItem(TreasureItem item, int index)
	{
		switch (item.type)
		{
		case TreasureItem.Type.GEM:
			if(Global.isTablet){
				child = NGUITools.AddChild(tableTransform.gameObject, treasureGem).transform;
			} else {
				child = NGUITools.AddChild(tableTransform.gameObject, treasureGemPhone).transform;
			}
			// Only gem rows are recorded for gray-scaling.
			listItemPrefabs.Add(child.gameObject);
			// Sale rows hide the plain amount and show the base amount, the promo amount and the
			// percentage. The shared "quantity" variable is set before each ProcessString, because
			// every label reads it at that moment.
			if(item.isOnSale){
				NGUITools.SetActive( child.Find("Child/QuantityLabel").gameObject, false);
				NGUITools.SetActive( child.Find("Child/Sale").gameObject, true);
				
				UIVariables.AddVar("quantity", item.quantity.ToString("N0"));
				child.Find("Child/Sale/QuantityLabel").gameObject.GetComponent<StringProcessor>().ProcessString("ShopTreasure_Purchase_GEM");
				
				UIVariables.AddVar("quantity", item.saleQuantity.ToString("N0"));
				child.Find("Child/Sale/PromoQuantityLabel").gameObject.GetComponent<StringProcessor>().ProcessString("ShopTreasure_Purchase_GEM");
				
				child.Find("Child/Sale/PromoPercentageLabel").GetComponent<UILabel>().text = 
					StringProcessor.GetProcessString("ShopTreasure_Promo_GEM_Percents", 
					new string[]{"quantity"}, 
					new string[]{item.salePercentage.ToString("N0")}).Trim();
			} else {
				NGUITools.SetActive( child.Find("Child/QuantityLabel").gameObject, true);
				NGUITools.SetActive( child.Find("Child/Sale").gameObject, false);
				
				UIVariables.AddVar("quantity", item.quantity.ToString("N0"));
				child.Find("Child/QuantityLabel").gameObject.GetComponent<StringProcessor>().ProcessString("ShopTreasure_Purchase_GEM");
			}
		break;
		case TreasureItem.Type.GOLD:
			if(Global.isTablet){
				child = NGUITools.AddChild(tableTransform.gameObject, treasureResource).transform;
			} else {
				child = NGUITools.AddChild(tableTransform.gameObject, treasureResourcePhone).transform;
			}
			UIVariables.AddVar("quantity", item.quantity.ToString("N0"));
			child.Find("Child/QuantityLabel").gameObject.GetComponent<StringProcessor>().ProcessString("ShopTreasure_Purchase_GOLD");
		break;
		case TreasureItem.Type.ELIXIR:
			if(Global.isTablet){
				child = NGUITools.AddChild(tableTransform.gameObject, treasureResource).transform;
			} else {
				child = NGUITools.AddChild(tableTransform.gameObject, treasureResourcePhone).transform;
			}
			UIVariables.AddVar("quantity", item.quantity.ToString("N0"));
			child.Find("Child/QuantityLabel").gameObject.GetComponent<StringProcessor>().ProcessString("ShopTreasure_Purchase_WATER");
		break;
		case TreasureItem.Type.DARK_ELIXIR:
			if(Global.isTablet){
				child = NGUITools.AddChild(tableTransform.gameObject, treasureResource).transform;
			} else {
				child = NGUITools.AddChild(tableTransform.gameObject, treasureResourcePhone).transform;
			}
			UIVariables.AddVar("quantity", item.quantity.ToString("N0"));
			child.Find("Child/QuantityLabel").gameObject.GetComponent<StringProcessor>().ProcessString("ShopTreasure_Purchase_OIL");
		break;
		}
		
		displayIcon = child.Find("Child/Icon").GetComponent<UISprite>();
		displayIcon.spriteName = item.iconName;
		
		// Lets a drag that starts on a row still scroll the shop camera.
		child.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;
		
		UIButtonMessage btn = child.gameObject.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		// BuyTreasureItem reads this index back and uses it directly into listItems.
		btn.inputParams = new object[]{index};
		btn.functionName = "BuyTreasureItem";
			
		// When GetLanguageCode returns 1, the name goes to ArabicNameLabel. Otherwise it goes to
		// NameLabel. Only the chosen label stays active.
		if (Localization.GetLanguageCode() != 1)
		{
			child.Find("Child/NameLabel").gameObject.GetComponent<UILocalize>().SetText(item.name);
			child.Find("Child/ArabicNameLabel").gameObject.active = false;
			child.Find("Child/NameLabel").gameObject.active = true;
		}
		else
		{
			child.Find("Child/ArabicNameLabel").gameObject.GetComponent<UILocalize>().SetText(item.name);
			child.Find("Child/ArabicNameLabel").gameObject.active = true;
			child.Find("Child/NameLabel").gameObject.active = false;
		}
		
		// Stored on the item, so InitInAppPurchase can later overwrite the price without searching
		// the row.
		item.lblPrice = child.Find("Price/PriceLabel").gameObject.GetComponent<UILabel>();

		string priceTag = null;
		// Converts using the last currency lookup when one exists. For example, usdPrice 4.99 with
		// a converter of 2 gives the currency symbol followed by 9.98. Without a lookup it falls
		// back to "$" and the USD price.
		if(CountryInforHelper.lastRequestResult!=null)
			priceTag = Utils.GetCurrencySymbol(CountryInforHelper.lastRequestResult.GetString("geoplugin_currencyCode")) + (item.usdPrice*CountryInforHelper.lastRequestResult.GetFloat("geoplugin_currencyConverter"));
		else priceTag = "$" + item.usdPrice;
		
		// Gem packages show real money. Resource rows show their gem cost, turning red when the
		// player lacks that many gems.
		item.lblPrice.text = (item.type == TreasureItem.Type.GEM ? priceTag : item.gemPrice.ToString("N0"));
			
		if (item.type != TreasureItem.Type.GEM)
		{
			if (!HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, item.gemPrice))
			{
				item.lblPrice.color = Color.red;
			}
			else
			{
				item.lblPrice.color = Color.white;
			}
		} else {
			NGUITools.SetActive(child.Find("Price/IconWrapper/Icon").gameObject, false);
		}
		
		// The name is both the sort key and the lookup key. UpdateUIAfterPurchase rebuilds exactly
		// this string to find the row, so both formats must stay identical.
		if(Global.isTablet){
			child.name = Utils.CalcItemPos(index, table.columns) + "_" + index.ToString();
		} else {
			child.name = Utils.GetSortCharacters(index) + "_" + index.ToString();
		}
	}
	#endregion
	
	/// <summary>
	/// Android only, and not while a purchase is running. If billing info is not ready yet, gem
	/// prices read "Loading.." and product info is requested again. Otherwise gem prices come from
	/// the store data matched by productID.
	/// </summary>
	public void InitInAppPurchase()
	{
		if (Application.platform == RuntimePlatform.Android && Global.isPurchasing == false)
		{
			if (!Global.isInappBillingAvailable)
			{
				foreach (TreasureItem item in listItems)
				{
					string priceTag = null;
					if(CountryInforHelper.lastRequestResult!=null)
						priceTag = Utils.GetCurrencySymbol(CountryInforHelper.lastRequestResult.GetString("geoplugin_currencyCode")) + item.usdPrice;
					else priceTag = "$" + item.usdPrice.ToString("N0");
					
					// Resource rows keep their gem cost; only gem rows get the placeholder.
					item.lblPrice.text = (item.type == TreasureItem.Type.GEM ? 
						"Loading.." : 
						item.gemPrice.ToString("N0"));
				}

				InAppBillingAndroid.RequestProductsInfo();
			} else {
				for (int i=0; i<listItems.Count; i++)
				{
					// Looks up the store entry by product ID, not by row position, because
					// resource rows are mixed into listItems.
					listItems[i].lblPrice.text = (listItems[i].type == TreasureItem.Type.GEM ?
												Utils.HandleAndroidCurrency(InAppBillingAndroid.inAppGemData[InAppBillingAndroid.FindIndex(listItems[i].productID)].price) : 
												listItems[i].gemPrice.ToString("N0"));
					
					if (listItems[i].type != TreasureItem.Type.GEM)
					{
						if (!HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, listItems[i].gemPrice))
						{
							listItems[i].lblPrice.color = Color.red;
						}
						else
						{
							listItems[i].lblPrice.color = Color.white;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// With setNormal false the gem rows are grayed; with true they are restored.
	/// </summary>
	private void GrayScaleAllTreasureItems(bool setNormal = false)
	{
		for (int i=0; i<listItemPrefabs.Count; i++)
		{
			if(setNormal){
				GrayScale.SetNormal(listItemPrefabs[i], true);
			} else {
				GrayScale.SetGrayScale(listItemPrefabs[i], true);
			}
		}
	}
	
	/// <summary>
	/// Static entry point for ending a gem purchase from outside. It does nothing if Init never set
	/// Instance.
	/// </summary>
	public static void StopPurchaseGemAction(){
		if(Instance != null){
			Instance.FinishPurchaseGem();
			Instance.ClosePurchasingPopup();
		}
	}
	
	/// <summary>
	/// Restores the gem rows and allows a new gem purchase.
	/// </summary>
	public void FinishPurchaseGem(){
		GrayScaleAllTreasureItems(true);
		isPurchasingGem = false;
	}
	
	/// <summary>
	/// isPaid picks the localization key for the second waiting stage rather than the first.
	/// </summary>
	public void UpdatePurchasingText(bool isPaid){
		if(isPaid){
			connectingText.SetText("IAP_Verify_With_Server");
		} else {
			connectingText.SetText("IAP_Waiting_for_Apple");
		}
	}
	
	/// <summary>
	/// Opening and closing both drive the shared loading indicator, so each open needs a matching
	/// ClosePurchasingPopup.
	/// </summary>
	public void OpenPurchasingPopup(){
		purchasingPopup.SetActive(true);
		UIManager.Instance.ShowLoadingIndicator();
	}
	
	public void ClosePurchasingPopup(){
		UIManager.Instance.HideLoadingIndicator();
		purchasingPopup.SetActive(false);
	}
	
	/// <summary>
	/// After a bought gem package that was on a limited promo, the promo use is counted and the
	/// item re-evaluated. The matching table row is then relabeled in place without rebuilding the
	/// table. Rows not on a limited promo are left as they are.
	/// </summary>
	public void UpdateUIAfterPurchase(string productID){
		string itemPos = "";
		for(int i = 0; i<listItems.Count; i++){
			if(listItems[i].type == TreasureItem.Type.GEM){
				if(listItems[i].productID == productID){
					// The count is updated before UpdateIAPPromo, so reaching the limit on this
					// purchase turns the sale off right away.
					if (listItems[i].isOnSale && listItems[i].isLimitedSale) {
						AccountManager.UpdateNumbIAPPromoCount(productID);
						listItems[i].UpdateIAPPromo();
						// Rebuilds the same name AddItem gave the row. This relies on
						// table.columns being unchanged since the rows were built.
						if(Global.isTablet){
							itemPos = Utils.CalcItemPos(i, table.columns) + "_" + i;
						} else {
							itemPos = Utils.GetSortCharacters(i) + "_" + i;
						}
						for(int j = 0; j<table.children.Count; j++){
							if(table.children[j].name == itemPos){
								Transform child = table.children[j];
								if(listItems[i].isOnSale){
									NGUITools.SetActive(child.Find("Child/QuantityLabel").gameObject, false);
									NGUITools.SetActive(child.Find("Child/Sale").gameObject, true);
									
									UIVariables.AddVar("quantity", listItems[i].quantity.ToString("N0"));
									child.Find("Child/Sale/QuantityLabel").gameObject.GetComponent<StringProcessor>().ProcessString("ShopTreasure_Purchase_GEM");
									
									UIVariables.AddVar("quantity", listItems[i].saleQuantity.ToString("N0"));
									child.Find("Child/Sale/PromoQuantityLabel").gameObject.GetComponent<StringProcessor>().ProcessString("ShopTreasure_Purchase_GEM");
									
									child.Find("Child/Sale/PromoPercentageLabel").GetComponent<UILabel>().text = 
										StringProcessor.GetProcessString("ShopTreasure_Promo_GEM_Percents", 
										new string[]{"quantity"}, 
										new string[]{listItems[i].salePercentage.ToString("N0")}).Trim();
								} else {
									NGUITools.SetActive( child.Find("Child/QuantityLabel").gameObject, true);
									NGUITools.SetActive( child.Find("Child/Sale").gameObject, false);
									
									UIVariables.AddVar("quantity", listItems[i].quantity.ToString("N0"));
									child.Find("Child/QuantityLabel").gameObject.GetComponent<StringProcessor>().ProcessString("ShopTreasure_Purchase_GEM");
								}
							}
						}
					}
				}
			}
		}
	}
	
	#region Buy Treasure Item
	/// <summary>
	/// Dispatches on the tapped row's type. Gem packages start a store purchase; resource refills
	/// open a confirmation popup with the gem cost and amount.
	/// </summary>
	private void BuyTreasureItem(UIButtonMessage obj)
	{
		// The index was boxed into inputParams by AddItem, so it round-trips through ToString and
		// int.Parse.
		int index = int.Parse(obj.inputParams[0].ToString());
		switch (listItems[index].type) 
		{
			case TreasureItem.Type.GEM:
				// Gem rows are grayed and the flag set before the store call, so a second tap
				// lands in the pending branch. This also happens off Android, where nothing else
				// resets them here.
				if (!isPurchasingGem && Global.isInappBillingAvailable)
				{
					GrayScaleAllTreasureItems(false);
					isPurchasingGem = true;
					
					UIPopup.Instance.CloseAll();
					if (Application.platform == RuntimePlatform.Android && Global.isPurchasing == false)
					{
						if (Global.isInappBillingAvailable)
						{
							OpenPurchasingPopup();
							UpdatePurchasingText(false);
							Singleton<LogManager>.Instance.WriteLog(LogManager.LOG_TYPE.IAP, SFSConnector.GetCurrentServerTime(), InAppBillingAndroid.inAppGemData[index].productId);			
							InAppBillingAndroid.purchaseProduct(listItems[index].productID);
							Utils.Log("BuyTreasureItem " + index);
						}
						else
						{
							Utils.Log("BuyTreasureItem " + obj);
						}
					}
				}
				else
				{
					// Shown both when a gem purchase is already pending and when billing is
					// unavailable.
					HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_PurchaseGemIsPending", false), Color.red);
				}
				break;
			case TreasureItem.Type.GOLD:
				// The popup receives the resource kind, gem cost and amount. The same layout is
				// used for all three resources.
				UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, null, new object[]{UIPopupPurchaseResource.Type.RESOURCE, null, HUDUser.UseResource.GOLD,
								 listItems[index].gemPrice, listItems[index].quantity});
				break;
			case TreasureItem.Type.ELIXIR:
				UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, null, new object[]{UIPopupPurchaseResource.Type.RESOURCE, null, HUDUser.UseResource.WATER,
								 listItems[index].gemPrice, listItems[index].quantity});
				break;
			case TreasureItem.Type.DARK_ELIXIR:
				UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, null, new object[]{UIPopupPurchaseResource.Type.RESOURCE, null, HUDUser.UseResource.DARK_WATER,
								 listItems[index].gemPrice, listItems[index].quantity});
				break;
		}
	}
	#endregion
	
	#region Destroy
	/// <summary>
	/// Hides any loading indicator this shop left on, then returns the popup to the pool instead of
	/// destroying it.
	/// </summary>
	public override void Destroy()
	{
		UIManager.Instance.HideLoadingIndicator();
		if (shopPopup != null)
		{
			MyPoolManager.Despawn(shopPopup.transform, 0f);
		}
	}
	#endregion
}
