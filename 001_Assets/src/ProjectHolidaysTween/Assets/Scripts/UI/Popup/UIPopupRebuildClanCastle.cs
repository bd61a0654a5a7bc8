/*
 * Offers to rebuild the building held in the static selectedTile for gold. Init wires the close
 * and rebuild buttons. SetContent shows the next level's gold cost in red or white, depending on
 * whether the player has enough gold, and then opens the popup.
 */
using UnityEngine;

public class UIPopupRebuildClanCastle : Popup
{
    private UIButtonMessage btn;
    private UILabel titleLabel;
    /// <summary>
    /// This must be set before SetContent or Rebuild runs, because both read it without a null
    /// check.
    /// </summary>
    public static TileObject selectedTile;

    public override void Init()
    {
        thisTransform = transform;
        btn = thisTransform.Find("Background/BtnClose").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "CloseAll";

        // The same field is reused, so after Init it holds the rebuild button.
        btn = thisTransform.Find("ButtonRebuild").GetComponent<UIButtonMessage>();
        btn.target = gameObject;
        btn.functionName = "Rebuild";

        transform.localPosition = new Vector3(0,-25,0);
    }

    public void CloseAll()
    {
        UIPopup.Instance.CloseAll();
    }

    public void SetContent()
    {
        // Both the price text and its colour come from the next level reference's gold cost.
        thisTransform.Find("ButtonRebuild/Price").GetComponent<UILabel>().text = "" + selectedTile.nextLevelReference.buildCostGold;

        Open();

        if (HUDUser.Instance.GetGold() < selectedTile.nextLevelReference.buildCostGold) {
            thisTransform.Find("ButtonRebuild/Price").GetComponent<UILabel>().color = Color.red;
        } else {
            thisTransform.Find("ButtonRebuild/Price").GetComponent<UILabel>().color = Color.white;
        }
    }

    void Rebuild()
    {
        selectedTile.UpgradeBuilding();
    }

    public override void ClosePopup()
    {
        base.ClosePopup();
    }
}
