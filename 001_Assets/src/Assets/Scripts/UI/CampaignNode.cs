// One level on the single-player campaign map: its locked, unlocked and selected views, name, stars and buttons.
using UnityEngine;

public class CampaignNode : MonoBehaviour
{
	public GameObject lockedView;
	public GameObject unlockedView;
	public GameObject selectedView;
	public UILabel nameLabel;
	public Transform starHolder;
	public UISprite[] starIcons;
	public UIButtonMessage btnFight;
	public UIButtonMessage btnMessage;
	public BoxCollider boxCollider;
	public UIDragCamera dragCamera;
}
