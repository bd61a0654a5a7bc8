/*
 * Holds the inspector references for one top-clans row, which TopClanDragRow fetches from the
 * row's child to fill labels, sprites, the member table and rank markers.
 */
using UnityEngine;

public class TopClanScript : MonoBehaviour
{
    public UIButtonMessage rowBtnMessage;
    public UISprite background;
    public UIDragCamera uiDragCamera;

    public UILabel lblClan;
    public UILabel trophyNumb;
    public UISprite iconClan;
    public UILabel lblMemberValue;
    public UITable memberTable;
    public UILabel lblRank;
    public UISprite iconRank;
    public Transform rankChange;
    public Transform rankKeep;
    public UISprite rankIcon;
    public UILabel rankNumber;
    public UILocalize memberText;
}
