// The widgets of one chat row (or clan invitation row) and the message it shows; the row view binds them, the request-troop and join-request parts are added on demand.
using Boomlagoon.JSON;
using UnityEngine;

public class UIClanChatData : MonoBehaviour
{
	/// <summary>
	/// Init fills this from the component's own transform, overwriting whatever value it held
	/// before.
	/// </summary>
	public Transform thisTransform;
	/// <summary>
	/// Replaced by the argument on every Init call, so a reused row always refers to the message
	/// passed in last.
	/// </summary>
	public JSONObject messageData;

	public UISprite background;
	public EnvelopContent backgroundEnvelop;
	public BoxCollider boxCollider;
	public UIButtonMessage rowBtnMessage;
	public GameObject btnInfo;

	public UILabel username;
	public UILabel clanPosition;
	public UILocalize clanPositionLocalize;
	public UISprite leagueIcon;
	public UILabel leagueLevelLabel;
	public GameObject rowClanIcon;
	public GameObject rowClanName;
	public UISprite clanSymbol;
	public UILabel clanName;

	public GameObject chatMessagePanel;
	public UILabel messageLabel;
	public UILabel timeLineLabel;
	public UIAnchor bottomWidgetsChat;
	public GameObject globalDefaultMessage;
	public GameObject globalNormalMessage;

	public bool addRequestTroopPrefab;
	public GameObject requestTroopPanel;
	public UILabel donateUnitCount;
	public UISlider donateSlider;
	public Transform receiveGemLabel;
	public StringProcessor receiveGemLabel2;
	public UIButtonMessage btnDonate;
	public UILabel timeLineRequestLabel;
	public UIAnchor bottomWidgetsRequestTroop;

	public bool addAskToJoinClanPrefab;
	public GameObject askToJoinClanPanel;
	public UILabel timeLineAskToJoinLabel;
	public GameObject buttons;
	public UILabel joinClanMessageLabel;
	public UIButtonMessage btnAccept;
	public UIButtonMessage btnReject;
	public UIAnchor bottomWidgetsAskToJoin;

	/// <summary>
	/// Init stores the cached transform and the given message and nothing else: it writes to no
	/// label, sprite or panel, so none of the row's widgets change when it runs.
	/// </summary>
	public void Init(JSONObject messageData)
	{
		thisTransform = transform;
		this.messageData = messageData;
	}
}
