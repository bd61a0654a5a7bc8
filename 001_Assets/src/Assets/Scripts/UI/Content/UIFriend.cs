/*
 * Declares the state of a friends popup derived from Popup: a static Instance, scene references
 * for the disconnect panel, item template and grid, button components, two fixed messages, a JSON
 * friends array and string lists, the current user and clan ids, and tipbox references.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class UIFriend : Popup
{
	public static UIFriend Instance;
	
	public GameObject friendPopup;

	private UILabel title;	
	public Transform disconnectPanel;
	public Transform friendItem;
	public Transform grid;
	private UIDraggableCamera draggableCamera;
	private UIButtonMessage btnConnect;
	private UIButtonMessage btn;	
	private UIButtonMessage btnVisit;
	private UIButtonMessage btnViewClan;
	private string[] msg = new string[]{ "Facebook is not connected. Please login first", "No internet connection" };
	private JSONArray friendsList = new JSONArray();
	private List<string> uidList = new List<string>();
	private List<string> avatarList = new List<string>();
	
	string currentUserId = string.Empty;
	string currentClanId = string.Empty;
	
	private Transform tipbox;
	private Transform clanInfo;
	private UISprite clanIcon;
	
	private List<string> facebookIdList;
	
	private bool isOpening;
	private Camera cameraTipBox;
}
