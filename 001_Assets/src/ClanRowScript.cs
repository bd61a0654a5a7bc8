/*
 * Only holds inspector-set references for a clan row: button, background, drag handler, labels and
 * icon.
 */
using UnityEngine;

public class ClanRowScript : MonoBehaviour {
	
	public UIButtonMessage rowBtnMessage;
	public UISprite background;
	public UIDragCamera uiDragCamera;
	
	public UILabel lblClan;
	public UILabel trophyNumb;
	public UILabel lblMemberValue;
	public UILabel lblClanStatus;
	public UISprite iconClan;
	
}
