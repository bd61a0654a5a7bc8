/*
 * Lists every barrack and dark barrack unit as a donation button for one clan request, which is
 * held in rowData. Init spawns one pooled row per unit type and names it with the type number,
 * which UpdateUnitInfo and DonateUnit later parse back. Open gathers the unit types this user has
 * already given to the request. SetContent then refreshes each row's count, units left, stars and
 * grey state. DonateUnit sends the server request and uses isDonating to ignore further taps.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

public class UIPopupDonateTroops : Popup {

	private UITable table;

	private UITable starTable;

	private UISprite starBackground;

	private UIButtonMessage buttonMessage;

	private Transform unitTransform;

	/// <summary>
	/// Set when a donation request is sent; while it is true, DonateUnit ignores taps.
	/// </summary>
	public bool isDonating;

	private UILabel donateTotal;

	private int totaldonateUnits;

	private int unitType;
	private int mNumUnitLeft;
	private int unitLevel;

	private int curClanSpace;
	private int clanSpace;

	public JSONObject rowData;

	/// <summary>
	/// Holds the unit type of each unit this user has donated to the request, one entry per unit,
	/// so a type can repeat.
	/// </summary>
	private List<int> units = new List<int> ();

	public static GameObject currentUnitObject;

	public static Vector3 settingPosition = new Vector3(0, 0, 0);

	public static UIPopupDonateTroops Instance {
		get;
		private set;
	}

	/// <summary>
	/// The backing field holds the count XORed with UnitTrainingManager.random, so reads and writes
	/// must go through this property to get the real value.
	/// </summary>
	private int numUnitLeft
	{
		get
		{
			return mNumUnitLeft ^ UnitTrainingManager.random;
		}
		set
		{
			mNumUnitLeft = value ^ UnitTrainingManager.random;
		}
	}


	public override void Init (object[] data) {
		Instance = this;
		thisTransform = transform;
		// Expects the request JSON as the first element of data.
		rowData = (JSONObject)data [0];
		buttonMessage = thisTransform.Find ("BtnClose").GetComponent<UIButtonMessage> ();
		buttonMessage.target = gameObject;
		buttonMessage.functionName = "ClosePopup";
		table = thisTransform.Find ("Table").GetComponent<UITable> ();
		var barrackUnits = new List<SoldierReference.UnitType> ();
		for (int i = 0; i < SoldierReference.barrackUnits.Length; i++) {
			barrackUnits.Add (SoldierReference.barrackUnits [i]);
		}
		for (int i = 0; i < SoldierReference.darkBarrackUnits.Length; i++) {
			barrackUnits.Add (SoldierReference.darkBarrackUnits [i]);
		}
		Transform innerUnitTransform;
		for (int i = 0; i < barrackUnits.Count; i ++) {
			var unitObject = MyPoolManager.Spawn ("DonateUnit");
			NGUITools.AddChildNoInstantiate (table.gameObject, unitObject.gameObject);
			unitObject.localPosition = new Vector3(unitObject.localPosition.x, unitObject.localPosition.y, -1f);
			unitObject.localScale = new Vector3 (1, 1, 1);
			// The row name is the unit type number, which is the only link between a row and its
			// unit.
			unitObject.gameObject.name = ((int)barrackUnits [i]).ToString ();
			innerUnitTransform = unitObject.Find("DonateUnit");
			NGUITools.SetActive (innerUnitTransform.gameObject, true);
		}
	} 

	public override void HandleClosePopupCallback () {
		base.HandleClosePopupCallback ();
		Destroy (gameObject);
		UIPopup.Instance.popupDonateTroops = null;
	}

	public void SetData (JSONObject newData) {
		rowData = newData;
	}

	public override void Open (){
		units.Clear ();
		base.Open ();
		JSONArray unitTypes;
		var donators = rowData.GetArray ("donators");
		JSONObject donatorData;
		for (int i = 0; i < donators.Length; i++) {
			donatorData = donators [i].Obj;
			// Only the first donator entry that matches the current user is read.
			if (donatorData.GetString ("donatorId") == AccountManager.userId) {
				unitTypes = donatorData.GetArray ("unitTypes");
				for (int j = 0; j < unitTypes.Length; j++) {
					units.Add (int.Parse (unitTypes [j].ToString ()));
				}
				break;
			}
		}
		donateTotal = thisTransform.Find ("DonateNum").GetComponent<UILabel> ();
		donateTotal.text = Utils.GetCorrectString (units.Count, 5);
		totaldonateUnits = units.Count;
		SetContent (true);
	}

	public void SetContent(bool isLoading = false, int checkUnit = -1){
		NGUITools.SetActive (gameObject, true);
		curClanSpace = rowData.GetInt ("clanSpace");
		clanSpace = rowData.GetInt ("clanCapacity");
		thisTransform.position = new Vector3 (settingPosition.x - 1.5f, settingPosition.y, -0.1f);
		for (int i = 0; i < table.children.Count; i++) {
			UpdateUnitInfo (table.children [i], isLoading, checkUnit);
		}
		table.repositionNow = true;
	}

	public void UpdateUnitInfo(Transform unitTranform, bool isLoading, int checkUnit = -1, bool updateImmediately = false) {
		unitType = int.Parse (unitTranform.gameObject.name);
		if (!updateImmediately) {
			numUnitLeft = UnitTrainingManager.GetUnit (unitType);
		} else {
			// When updateImmediately is set, the row shows one unit fewer than the manager
			// reports, so 4 trained shows as 3 left.
			numUnitLeft = UnitTrainingManager.GetUnit (unitType) - 1;
		}
		unitLevel = UnitTrainingManager.GetUnitLevel (unitType);
		buttonMessage = unitTranform.gameObject.GetComponent<UIButtonMessage> ();
		buttonMessage.target = thisTransform.gameObject;
		buttonMessage.functionName = "DonateUnit";
		// Set Unit Total
		var total = CountDonatedUnit (unitType);
		// While loading, the count comes only from units. Otherwise a matching checkUnit records
		// one more donation of that type and raises the total label.
		if (isLoading) {
		} else {
			if (checkUnit == unitType) {
				units.Add (unitType);
				total += 1;
				totaldonateUnits += 1;
				donateTotal.text = Utils.GetCorrectString (totaldonateUnits, 5);
			}
		}
		unitTranform.Find("DonateUnit/Number").gameObject.GetComponent<UILabel> ().text = total.ToString ();
		UIVariables.AddVar ("number", numUnitLeft.ToString());
		unitTranform.Find ("DonateUnit/NumberLeft").gameObject.GetComponent<UILabel> ().text = StringProcessor.GetProcessString("TextUnitLeft", true);
		unitTranform.Find ("DonateUnit/UnitIcon").gameObject.GetComponent<UISprite> ().spriteName = SoldierReference.unitSpriteNames[unitType];
		// Update stars
		starTable = unitTranform.Find("DonateUnit/Stars").gameObject.GetComponent<UITable>();
		starBackground = unitTranform.Find("DonateUnit/Stars/Background").gameObject.GetComponent<UISprite>();
		// Shows as many stars as the unit level: level 2 turns on the first two children of Stars
		// and turns off the rest, and level 0 hides the whole table.
		if (unitLevel >= 1) {
			NGUITools.SetActive (starTable.gameObject, true);
			for (int i = 0; i < starTable.transform.childCount; i++) {
				if (i < unitLevel) {
					NGUITools.SetActive (starTable.transform.GetChild (i).gameObject, true);
				} else {
					NGUITools.SetActive (starTable.transform.GetChild (i).gameObject, false);
				}
			}
		} else {
			NGUITools.SetActive (starTable.gameObject, false);
		}
		// Every row starts grey and returns to normal only if a unit is left and its house space
		// fits the free clan space. For example, capacity 20, used 17 and house space 5 gives 5 <=
		// 3, so the row stays grey.
		GrayScale.SetGrayScale (unitTranform.gameObject);
		if (numUnitLeft > 0 && SoldierReference.GetUnitHouseSpace(unitType) <= clanSpace - curClanSpace) {
			GrayScale.SetNormal(unitTranform.gameObject);
		}

		// Background sits under Stars, so the star loop can switch it off; it is turned back on
		// here.
		NGUITools.SetActive(starBackground.gameObject, true);
	}

	public int CountDonatedUnit(int unitType) {
		int count = 0;
		for (int i = 0; i < units.Count; i++) {
			if (units [i] == unitType) {
				count += 1;
			}
		}
		return count;
	}

	public void DonateUnit(GameObject unitObject){
		if (!isDonating) {
			currentUnitObject = unitObject;
			unitType = int.Parse(unitObject.name);
			// Uses the same test as the grey state, but reads the manager's count directly.
			if (UnitTrainingManager.GetUnit (unitType) > 0 && SoldierReference.GetUnitHouseSpace(unitType) <= clanSpace - curClanSpace) {
				isDonating = true;
				unitLevel = UnitTrainingManager.GetUnitLevel (unitType);
				// Refreshes the row with one unit taken off before the request goes out.
				UpdateUnitInfo (unitObject.transform, false, -1, true);
				SFSConnector.Self.DonateClanTroops (rowData.GetString ("userId"), unitType, unitLevel, SFSExtraCallbackHandler.Instance.gameObject, "DonateUnitCallback", "DonateUnitError");
			}
		}
	}

	public override void Destroy() {
		if (thisTransform != null) {
			MyPoolManager.Despawn(thisTransform);
		}
	}

}
