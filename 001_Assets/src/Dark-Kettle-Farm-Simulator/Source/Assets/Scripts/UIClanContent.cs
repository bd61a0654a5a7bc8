// The clan tab's form for creating a clan or editing one's own: name, description, flag, join policy and required trophies.
using UnityEngine;

public class UIClanContent : MonoBehaviour
{
	public enum Type
	{
		CREATE,
		EDIT
	}

	public static UIClanContent Instance { get; private set; }

	// The flags a clan can choose, by symbol number.
	public static int[] flagIndex = MakeFlagIndex();

	public UIInput inputName;
	public UIInput inputDescription;
	public UISprite flagSprite;
	public UILabel policyLabel;
	public UILabel trophiesLabel;
	public UILabel costLabel;
	public UIButtonMessage btnConfirm;

	public Type type;
	public int symbol;
	public int policy = ClanPolicy.PUBLIC;
	public int requiredTrophies;
	public bool isSendingRequest;

	private static int[] MakeFlagIndex()
	{
		int[] result = new int[ClanSymbol.symbols.Length];
		for (int i = 0; i < result.Length; i++)
		{
			result[i] = i;
		}
		return result;
	}

	public static string GetFlagSpriteName(int symbol)
	{
		// A negative symbol shows flag 0.
		return ClanSymbol.Get(symbol < 0 ? 0 : symbol);
	}

	public void Init(Type type)
	{
		Instance = this;
		this.type = type;
		btnConfirm.target = gameObject;
		// UIButtonMessage calls this method by its name, so renaming EventCreate breaks the
		// confirm button.
		btnConfirm.functionName = "EventCreate";
	}

	// Empties the form to create a clan, or fills it with the player's clan to edit it.
	public void ResetWithType(Type type)
	{
		Instance = this;
		this.type = type;
		isSendingRequest = false;
		// EDIT with no current clan falls back to the empty create form.
		if (type == Type.EDIT && Clan.current != null)
		{
			// The stored text is chat-escaped; the form shows it unescaped.
			inputName.value = Utils.ChatUnescape(Clan.current.name);
			inputDescription.value = Utils.ChatUnescape(Clan.current.description);
			symbol = Clan.current.symbol;
			policy = Clan.current.policy;
			requiredTrophies = Clan.current.requiredTrophies;
		}
		else
		{
			inputName.value = string.Empty;
			inputDescription.value = string.Empty;
			symbol = 0;
			policy = ClanPolicy.PUBLIC;
			requiredTrophies = 0;
		}
		ShowValues();
	}

	public void Open(bool hideOtherTab)
	{
		NGUITools.SetActive(gameObject, true);
		NGUITools.SetActive(costLabel.gameObject, type == Type.CREATE);
		// "N0" groups thousands by the current culture, e.g. 100000 shows as "100,000" in English.
		costLabel.text = GameConstants.CREATE_CLAN_COST.ToString("N0");
		ShowValues();
	}

	private void ShowValues()
	{
		flagSprite.spriteName = GetFlagSpriteName(symbol);
		policyLabel.text = Localization.instance.Get(ClanPolicy.ToLocalizeString(policy));
		trophiesLabel.text = requiredTrophies.ToString();
	}

	void EventNextFlag()
	{
		// Wraps to the first flag, e.g. with 5 flags symbol 4 becomes 0.
		symbol = (symbol + 1) % flagIndex.Length;
		ShowValues();
	}

	void EventNextPolicy()
	{
		// Cycles 0..TOTAL-1, so the policies must be numbered from 0.
		policy = (policy + 1) % ClanPolicy.TOTAL;
		ShowValues();
	}

	void EventMoreTrophies()
	{
		requiredTrophies += 100;
		ShowValues();
	}

	void EventLessTrophies()
	{
		// Steps of 100, never below 0: 50 becomes 0.
		requiredTrophies = Mathf.Max(0, requiredTrophies - 100);
		ShowValues();
	}

	// Creates the clan (paying its gold, or buying the missing gold with gems first) or saves the edited one.
	public void EventCreate()
	{
		// Only one request at a time; the callbacks or ResetWithType clear the flag.
		if (isSendingRequest)
		{
			return;
		}
		// Trimmed again after filtering, so the empty check sees the name that is sent.
		string clanName = Utils.RemoveEmoji(ChatFilter.Exec(inputName.value.Trim()).Trim());
		string description = Utils.RemoveEmoji(ChatFilter.Exec(inputDescription.value.Trim()).Trim());
		if (string.IsNullOrEmpty(clanName))
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_EnterClanName"), Color.red, 0f, 2f);
			return;
		}
		if (type == Type.CREATE)
		{
			if (!HUDUser.Instance.CanPurchase(HUDUser.UseResource.GOLD, GameConstants.CREATE_CLAN_COST))
			{
				// E.g. cost 1000 with 300 gold: the 700 missing gold is offered for gems, and
				// nothing is sent yet.
				int missing = GameConstants.CREATE_CLAN_COST - HUDUser.Instance.GetGold();
				UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, null, UIPopupPurchaseResource.Type.CREATE_CLAN, null, HUDUser.UseResource.GOLD, UIShop.CalcResourceToGem(HUDUser.UseResource.GOLD, missing), missing);
				return;
			}
			isSendingRequest = true;
			// Create results go to UIManager's object, not to this form.
			SFSConnector.Self.CreateClan(clanName, description, requiredTrophies, symbol, policy, UIManager.Instance.gameObject, "CreateClanSucceeded", "CreateClanFailed");
		}
		else
		{
			isSendingRequest = true;
			SFSConnector.Self.EditClan(clanName, description, requiredTrophies, symbol, policy, gameObject, "EditClanSucceeded", "EditClanFailed");
		}
	}

	void EditClanSucceeded(object data)
	{
		isSendingRequest = false;
		AccountManager.clanName = ChatFilter.Exec(inputName.value.Trim());
		AccountManager.clanSymbol = symbol;
		UIClanChat.Instance.ShowClanInfoOnChat();
		BackToCreatingContent();
	}

	void EditClanFailed(int error)
	{
		isSendingRequest = false;
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f);
	}

	// Back from the edit form to the player's clan.
	public void BackToCreatingContent()
	{
		if (UIPopup.Instance.popupClan != null)
		{
			UIPopup.Instance.popupClan.Open(UIClan.TabType.CLAN_CASTLE_MY_CLAN, false, true);
		}
	}
}
