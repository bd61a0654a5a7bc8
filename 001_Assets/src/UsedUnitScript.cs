/*
 * Holds the icons, star holder and labels for one used-unit entry.
 */
using UnityEngine;

public class UsedUnitScript : MonoBehaviour {
	public UISprite clanIcon;
	public UISprite unitIcon;
	public Transform stars;
	public UILabel unitNum;
	public UILabel unitLevel;
}
