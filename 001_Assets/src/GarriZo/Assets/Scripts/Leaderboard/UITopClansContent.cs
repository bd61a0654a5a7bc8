/*
 * Shows the top-clans leaderboard tab: a tournament header box with a countdown and reward
 * amounts, above a scrolling list of clans. Open either asks the server for clan data, whose
 * callback fills the static Clan lists and the tournament fields, or rebuilds the view from data
 * already cached. Init must run first, because Open and the callbacks use the grid, tournament
 * root and cameras it looks up. A repeating invoke refreshes the countdown every 0.3 seconds, and
 * OnDisable stops it.
 */
using UnityEngine;
using System;
using Sfs2X.Entities.Data;
using Boomlagoon.JSON;

[AddComponentMenu("Scripts/Leaderboard/UITopClansContent")]
public class UITopClansContent : MonoBehaviour
{
    public enum RankStatus
    {
        UP,
        DOWN,
        KEEP
    };

    #region Definitions

    private Transform thisTransform;
    private UIButtonMessage btn;
    private UIGrid uiTable;
    private Transform child;
    private UIDraggableCamera draggableCamera;
    private Transform rankChange;
    private Transform rankKeep;
    private UILabel label;
    private UILabel tournamentTimeLabel;
    private DraggableCameraTopClanExtend draggableCameraExtend;
    private Transform tournamentRow;
    private GameObject tournamentRoot;
    private bool isAddedTitle = false;
    private DateTime tournamentServerTime;

    private int currentIndex = -1;
    private int maxTournamentTimeMins = 20160; // 2 weeks = 14*24*60
    /// <summary>
    /// Static, so the rewards and remaining time survive between opens and let the cached path
    /// rebuild the title without a server call.
    /// </summary>
    public static string[] rewardsArray;
    public static int tournamentTimeSeconds;



    #endregion

    // Use this for initialization
    public void Init()
    {
        thisTransform = transform;
        thisTransform.Find("Camera").GetComponent<UIViewport>().sourceCamera = UILeaderboard.Instance.camera;

        uiTable = thisTransform.Find("DragRoot/DragContent").GetComponent<UIGrid>();
        tournamentRoot = thisTransform.Find("DragRoot/TournamentRow").gameObject;

        draggableCamera = thisTransform.Find("Camera").GetComponent<UIDraggableCamera>();

        draggableCameraExtend = gameObject.GetComponent<DraggableCameraTopClanExtend>();
    }

    private void OnDisable()
    {
        CancelInvoke("UpdateTournamentTime");
    }

    public void Open()
    {
        // An empty top-clan list is the only case that triggers a server fetch; otherwise cached
        // data is reused.
        if (Clan.topClans.Count == 0)
        {
            if (UILeaderboard.Instance != null)
                UILeaderboard.Instance.ShowLoading();

            SFSConnector.Self.ListClans(AccountManager.clanId, gameObject, "ListClanCallback", "ListClanErrorCallback");
        }
        else
        {
            // Rows are rebuilt only when the extension holds none, and isAddedTitle keeps a second
            // tournament box from being spawned.
            if (!draggableCameraExtend.HasChild())
            {
                if(!isAddedTitle)
                    AddTitle(Utils.GetTime(tournamentTimeSeconds, 2), rewardsArray);

                AddToTable();
            }

            // The IsInvoking check stops duplicate repeating calls from stacking up on each open.
            if (!IsInvoking("UpdateTournamentTime") && tournamentTimeSeconds < 86400) //24 hours
                InvokeRepeating("UpdateTournamentTime", 0, 0.3f);
        }

        
    }

    public void ListClanCallback(ISFSObject objIn)
    {
        JSONArray response = JSONArray.Parse(Utils.FromByteArray(objIn.GetByteArray("clans")));
        Clan.InitTopClans(response);

        JSONArray yourClansJson = JSONArray.Parse(Utils.FromByteArray(objIn.GetByteArray("yourClans")));
        Clan.InitYourClans(yourClansJson);


        // This count is relative to the server time stored next; UpdateTournamentTime subtracts
        // the time elapsed since then.
        tournamentTimeSeconds = objIn.GetInt("remainingSeconds");


        tournamentServerTime = SFSConnector.GetCurrentServerTime();
        // Given in minutes and used only when the countdown reaches zero, where it is multiplied
        // by 60.
        maxTournamentTimeMins = objIn.GetInt("tournamentDuration");

        string remainingTime = Utils.GetTime(tournamentTimeSeconds, 2);

        //Tournament Reward gems displayed on top
        rewardsArray = objIn.GetUtfString("rewards").Split(',');

        AddTitle(remainingTime, rewardsArray);

        AddToTable();

        if (!IsInvoking("UpdateTournamentTime") && tournamentTimeSeconds < 86400) //24hous = 86400
            InvokeRepeating("UpdateTournamentTime", 0, 0.3f);

        if (UILeaderboard.Instance != null)
            UILeaderboard.Instance.HideLoading();

        
    }


    private void UpdateTournamentTime()
    {
        // Elapsed seconds are rounded up, so with 3600 seconds stored and 10.2 seconds elapsed,
        // 3600 - 11 = 3589 remain.
        int remainingTime = tournamentTimeSeconds - (int)Mathf.Ceil((float)SFSConnector.GetCurrentServerTime().Subtract(tournamentServerTime).TotalSeconds);


        if (remainingTime > 0)
        {
            tournamentTimeLabel.text = Localization.instance.Get("Leaderboard_TopClan_Tournament_EndsInText") + " " + Utils.GetTime(remainingTime, 2);
        }
        else
        {

            // Restarts the countdown at the full duration (20160 minutes gives 1209600 seconds)
            // from the current server time; the label is not changed on this tick.
            tournamentTimeSeconds = maxTournamentTimeMins * 60;
            tournamentServerTime = SFSConnector.GetCurrentServerTime();
        }
    }

    private void AddToTable()
    {
        // Resets the camera's scroll before the rows are rebuilt.
        draggableCamera.Reset();

        draggableCameraExtend.Init(Clan.topClans.Count, Clan.topClans, gameObject);
    }

    public void ListClanErrorCallback(int error)
    {
        if (UILeaderboard.Instance != null)
            UILeaderboard.Instance.HideLoading();

        // Shows the error code as red fly text at the origin.
        HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0.0f, 2.0f, false, 1, 0, 0.5f, 0, true);
    }

    private void UpdateTitle(string remainingTime)
    {
        // Sets the raw text without the localized "ends in" prefix that AddTitle adds.
        tournamentTimeLabel = child.Find("Child/Middle/Wrapper/TimeLabel").GetComponent<UILabel>();

        //UPDATE TIMER
        tournamentTimeLabel.text = remainingTime;

        tournamentRow.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;

        tournamentRow.localScale = new Vector3(1f, 1f, 1f);

    }

    private void AddTitle(string remainingTime, string[] rewardGems)
    {
        isAddedTitle = true;

        child = MyPoolManager.Spawn("TournamentBox");

        NGUITools.AddChildNoInstantiate(tournamentRoot, child.gameObject);

        // Puts the header box in the first slot of the drag camera's widget list, replacing what
        // was there.
        draggableCameraExtend.draggableCamera.widgetsToCalculate[0] = child.GetComponent<UIWidget>();

        child.name = "_TournamentBox";
        tournamentRow = child;

        tournamentTimeLabel = child.Find("Child/Middle/Wrapper/TimeLabel").GetComponent<UILabel>();

        //UPDATE TIMER
        tournamentTimeLabel.text = Localization.instance.Get("Leaderboard_TopClan_Tournament_EndsInText") + " " + remainingTime;

        // Each reward is shown multiplied by 10, so a value of "5" displays as 50.
        child.Find("Child/Right/Row1/PriceLabel").GetComponent<UILabel>().text = (int.Parse(rewardGems[0]) * 10).ToString();
        child.Find("Child/Right/Row2/PriceLabel").GetComponent<UILabel>().text = (int.Parse(rewardGems[1]) * 10).ToString();
        child.Find("Child/Right/Row3/PriceLabel").GetComponent<UILabel>().text = (int.Parse(rewardGems[2]) * 10).ToString();

        child.GetComponent<UIDragCamera>().draggableCamera = draggableCamera;

        child.localScale = new Vector3(1f, 1f, 1f);
    }

    private void EventClickRow(UIButtonMessage button)
    {
        // The first input parameter carries the clan index; after it is selected, the popup
        // switches to the VIEW_CLAN tab, with TOP_CLANS passed as the second tab.
        int index = (int)button.inputParams[0];
        Clan.FindViewTopClanId(index);
        UIPopup.Instance.popupLeaderboard.ChangeContent(UILeaderboard.TabType.VIEW_CLAN, UILeaderboard.TabType.TOP_CLANS);

        
    }
}
