/*
 * Shows a scrollable NGUI list of blocked members, one prefab row per JSON entry, plus a shared
 * tip box of actions that opens beside a clicked row. Init must run first, because it finds the
 * table, the drag camera and the camera under this object. DisplayBlockMembers clears the table
 * and rebuilds the rows, and each row's click calls EventClickRow on this object. Clicking the
 * same row again, or starting a drag, hides the tip box. Open fills the list with one hard-coded
 * entry and shows only the visit and invite buttons.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class UIBlockMemberList : MonoBehaviour {

	public Camera cameraTipBox;

	public Transform tipBox;
	public UITable actionUiTable;

	public GameObject btnViewProfile;
	public GameObject btnVisit;
	public GameObject btnPromoteLeader;
	public GameObject btnPromoteElder;
	public GameObject btnDemote;
	public GameObject btnKickOut;
	public GameObject btnInvite;

	public UIAnchor backgroundAnchor;
	public UIStretch backgroundStretch;
	public UILabel nameLabel;

	private Transform thisTransform;
	private UIDraggableCamera draggableCamera;

	private UITable uiTable;
	private Transform child;
	private UIButtonMessage btn;

	private bool isLoaded;

	private Camera cam;
	private Vector2 pos;
	private ViewClanRowScript viewClanRowScript;

	private List<Transform> listRowObjects = new List<Transform> ();
	private List<bool> listRowVisibles = new List<bool> ();

	/// <summary>
	/// Offset added to the list camera's y when the tip box camera is placed.
	/// </summary>
	private float cameraGap = -0.05f;

	/// <summary>
	/// Index of the row whose tip box is open, or -1 before any row is clicked.
	/// </summary>
	private int currentIndex = -1;

	public void Init () {
		thisTransform = transform;
		uiTable = thisTransform.Find("DragContent").gameObject.GetComponent<UITable>();

		draggableCamera = thisTransform.Find("Camera").GetComponent<UIDraggableCamera>();
		// The drag camera calls OnDragReleased on this object with a flag telling whether a drag
		// started, so scrolling closes the tip box.
		draggableCamera.eventHandler = gameObject;
		draggableCamera.eventName = "OnDragReleased";

		cam = thisTransform.Find("Camera").GetComponent<Camera>();

		isLoaded = false;
	}

	private void OnDragReleased(bool dragStarted) {
		if (dragStarted) {
			HideTipbox();
		}
	}

	public void Open () {
		JSONObject jsonRow1 = new JSONObject ();
		jsonRow1.Add("userId", "abc");
		jsonRow1.Add("userName", "con co trang");

		JSONArray results = new JSONArray ();
		results.Add(new JSONValue(jsonRow1));

		DisplayBlockMembers(results);

		NGUITools.SetActive(btnVisit, true);
		NGUITools.SetActive(btnInvite, true);
		NGUITools.SetActive(btnViewProfile, false);
		NGUITools.SetActive(btnPromoteLeader, false);
		NGUITools.SetActive(btnPromoteElder, false);
		NGUITools.SetActive(btnDemote, false);
		NGUITools.SetActive(btnKickOut, false);
	}

	/// <summary>
	/// ClearTableContent alone leaves the row lists filled, so this method clears them as well.
	/// </summary>
	public void ResetAll() {
		listRowObjects.Clear();
		listRowVisibles.Clear();

		ClearTableContent();
	}

	public void ClearTableContent() {
		// DestroyImmediate removes the rows now rather than at the end of the frame, so the
		// Reposition below lays out an empty table.
		foreach (Transform t in uiTable.children) {
			if (t != null && t.gameObject != null) {
				GameObject.DestroyImmediate(t.gameObject);
			}
		}

		uiTable.Reposition();
	}

	private void DisplayBlockMembers(JSONArray results) {
		ClearTableContent();

		int total = results.Length;
		for(int i = 0; i < total; i++) {
			AddClanRow (results[i].Obj);
		}

		uiTable.Reposition ();
	}

	public void LoadBlockMembersCallback(JSONArray results) {
		DisplayBlockMembers (results);
	}

	public void LoadBlockMembersErrorCallback(int error) {
		// Shows the server error text as red fly text at the origin.
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f , 2f, false, 1f, 0f, 0.5f, 0f, true);
	}

	public void AddClanRow (JSONObject blockMember) {
		child =  ((GameObject)Instantiate(Resources.Load("Prefabs/Screens/UI/Clans/BlockMemberRow"))).transform;
		NGUITools.AddChildNoInstantiate(uiTable.gameObject, child.gameObject, false);
		child.name = blockMember.GetString ("userName");

		btn = child.GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "EventClickRow";

		child.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;

		viewClanRowScript = child.GetComponent<ViewClanRowScript>();
		viewClanRowScript.lblClan.text = blockMember.GetString ("userName");
		viewClanRowScript.nameTable.Reposition();

		// Every row gets index 0, so EventClickRow treats all rows as the same index. With row A
		// open, clicking row B finds currentIndex 0 equal to 0 and hides the box.
		viewClanRowScript.btnRow.inputParams = new object[]{0, blockMember.GetString ("userName")};
		viewClanRowScript.btnRow.functionName = "EventClickRow";


		child.transform.parent = uiTable.transform;
		child.localScale = new Vector3(1, 1, 1);

		// Records the row's "Child" transform and marks it visible, keeping both lists the same
		// length.
		listRowObjects.Add(child.Find("Child"));
		listRowVisibles.Add (true);
	}

	private void EventClickRow(UIButtonMessage button) {
		int index = (int)button.inputParams[0];
		// A second click on the open row closes the box instead of reopening it.
		if (tipBox.gameObject.active && currentIndex == index) {
			HideTipbox();
			return;
		}

		NGUITools.SetActive(tipBox.gameObject, true);
		currentIndex = (int)button.inputParams[0];

		nameLabel.text = button.inputParams[1].ToString();

		actionUiTable.Reposition();
		// Aligns the tip box camera with the list camera's height plus the gap, e.g. a list camera
		// at y 1.0 gives 0.95.
		cameraTipBox.transform.position = new Vector3 (cameraTipBox.transform.position.x, cam.transform.position.y + cameraGap, cameraTipBox.transform.position.z);
		Utils.SetPositionY(tipBox, button.gameObject.transform.position.y);

		// Resets after the move so the background re-anchors and re-stretches around the new
		// position.
		backgroundAnchor.Reset();
		backgroundStretch.Reset();
	}

	private void HideTipbox() {
		NGUITools.SetActive(tipBox.gameObject, false);
	}

	/// <summary>
	/// Returns this object to the pool; does nothing if Init never ran.
	/// </summary>
	public void Destroy() {
		if (thisTransform != null) {
			MyPoolManager.Despawn (thisTransform, 0f);
		}
	}
}
