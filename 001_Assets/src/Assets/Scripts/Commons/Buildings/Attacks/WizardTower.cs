/*
 * A defensive building that sets its sprite scale and offset before base Awake, offers a gold
 * upgrade below max level when not viewing another player, and hides or reshows a child character.
 */
using Boomlagoon.JSON;
using UnityEngine;

public class WizardTower : DefensiveBuilding
{
	private Transform bomber;

	public override void Awake()
	{
		spriteScale = new Vector3(1f, 1f, 1f);
		spriteOffset = new Vector3(0f, 0f, 33f);
		base.Awake();
	}

	public override void HideCharacterOnBuilding(bool isDestroyed)
	{
		// The lookup runs on every call and fills bomber, which the show and recover methods need;
		// until this runs they do nothing.
		bomber = thisTransform.Find("MolotovTower/SirMolotov");
		if (isDestroyed && bomber != null)
		{
			bomber.gameObject.SetActive(value: false);
		}
	}

	public override void ShowCharacterOnBuilding()
	{
		if (bomber != null)
		{
			bomber.gameObject.SetActive(value: true);
		}
	}

	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();
		if (!Global.isViewingOther && level < reference.maxLevel)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_GOLD);
		}
	}

	public override void SetInfoBarType()
	{
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE_PER_SEC);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}

	public override void HideDestroyedBuilding(bool isRecover)
	{
		base.HideDestroyedBuilding(isRecover);
		if (bomber != null)
		{
			bomber.gameObject.SetActive(value: true);
		}
	}
}
