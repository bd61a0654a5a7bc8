/*
 * Defines the clan role numbers, the member actions, and which actions a member of one role may
 * take on a member of another. The role numbers do not follow rank order: co-leader is 3, after
 * member. The static constructor fills FULL_ACTIONS and ACTION_BUTTONS, which line up by index.
 * ACTION_BUTTONS holds one extra entry, "08_BtnInvite", that has no matching Action.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClanRole {

    public const int OWNER = 0;

    public const int ELDER = 1;

    public const int MEMBER = 2;

    public const int COLEADER = 3;

    /// <summary>
    /// The order matches FULL_ACTIONS and the numbered button names 01 to 07.
    /// </summary>
    public enum Action {
        VISIT,
        PROMOTE_LEADER,
        PROMOTE_COLEADER,
        PROMOTE_ELDER,
        DEMOTE,
        DEMOTE_ELDER,
        KICKOUT
    }

    public static List<ClanRole.Action> FULL_ACTIONS;
    
    public static List<string> ACTION_BUTTONS;

    /// <summary>
    /// C# runs this once before ClanRole is first used, so both lists exist before GetActions or
    /// any caller reads them.
    /// </summary>
    static ClanRole () {

        ClanRole.FULL_ACTIONS = new List<Action>();

        ClanRole.FULL_ACTIONS.Add(ClanRole.Action.VISIT);
        ClanRole.FULL_ACTIONS.Add(ClanRole.Action.PROMOTE_LEADER);
        ClanRole.FULL_ACTIONS.Add(ClanRole.Action.PROMOTE_COLEADER);
        ClanRole.FULL_ACTIONS.Add(ClanRole.Action.PROMOTE_ELDER);
        ClanRole.FULL_ACTIONS.Add(ClanRole.Action.DEMOTE);
        ClanRole.FULL_ACTIONS.Add(ClanRole.Action.DEMOTE_ELDER);
        ClanRole.FULL_ACTIONS.Add(ClanRole.Action.KICKOUT);

        ClanRole.ACTION_BUTTONS = new List<string>();

        ClanRole.ACTION_BUTTONS.Add("01_BtnVisit");
        ClanRole.ACTION_BUTTONS.Add("02_BtnPromoteLeader");
        ClanRole.ACTION_BUTTONS.Add("03_BtnPromoteCoLeader");
        ClanRole.ACTION_BUTTONS.Add("04_BtnPromoteElder");
        ClanRole.ACTION_BUTTONS.Add("05_BtnDemote");
        ClanRole.ACTION_BUTTONS.Add("06_BtnDemoteElder");
        ClanRole.ACTION_BUTTONS.Add("07_BtnKickOut");
        ClanRole.ACTION_BUTTONS.Add("08_BtnInvite");
    }

    public static bool IsOwner (int clanRole) {
        return ClanRole.OWNER == clanRole;
    }

    public static bool IsCoLeader (int clanRole) {
        return ClanRole.COLEADER == clanRole;
    }

    public static bool IsElder (int clanRole) {
        return ClanRole.ELDER == clanRole;
    }

    /// <summary>
    /// Any value not listed, such as the -1 that ClanUserInfo.role starts at, gets the Member key.
    /// </summary>
    public static string ToLocalizeString (int clanRole) {
        string msg = "unknown";

        switch (clanRole) {
            case ClanRole.OWNER:
                msg = "PopupClan_ClanContent_MemberType_Leader";
                break;
            case ClanRole.COLEADER:
                msg = "PopupClan_ClanContent_MemberType_CoLeader";
                break;
            case ClanRole.ELDER:
                msg = "PopupClan_ClanContent_MemberType_Elder";
                break;
            case ClanRole.MEMBER:
                msg = "PopupClan_ClanContent_MemberType_Member";
                break;
            default:
                msg = "PopupClan_ClanContent_MemberType_Member";
                break;
        }
        return msg;
    }

    /// <summary>
    /// VISIT always comes first. An owner gets PROMOTE_LEADER and DEMOTE_ELDER on a co-leader,
    /// PROMOTE_COLEADER and DEMOTE on an elder, and PROMOTE_ELDER on anyone else, then KICKOUT in
    /// every case. A co-leader acts only on elders (PROMOTE_COLEADER, DEMOTE, KICKOUT) and on
    /// members (PROMOTE_ELDER, KICKOUT). An elder can only kick out a member. A member, or an
    /// unknown role, gets VISIT alone.
    /// </summary>
    public static List<ClanRole.Action> GetActions(int yourRole, int anotherRole) {
        List<ClanRole.Action> actions = new List<ClanRole.Action>();

        actions.Add(ClanRole.Action.VISIT);

        switch (yourRole) {

            case ClanRole.OWNER:
                if (anotherRole == ClanRole.COLEADER) {
                    actions.Add(ClanRole.Action.PROMOTE_LEADER);
                    actions.Add(ClanRole.Action.DEMOTE_ELDER);
                } else if (anotherRole == ClanRole.ELDER) {
                    actions.Add(ClanRole.Action.PROMOTE_COLEADER);
                    actions.Add(ClanRole.Action.DEMOTE);
                } else {
                    actions.Add(ClanRole.Action.PROMOTE_ELDER);
                }
                actions.Add(ClanRole.Action.KICKOUT);
                break;

            case ClanRole.COLEADER:
                if (anotherRole == ClanRole.ELDER) {
                    actions.Add(ClanRole.Action.PROMOTE_COLEADER);
                    actions.Add(ClanRole.Action.DEMOTE);
                    actions.Add(ClanRole.Action.KICKOUT);
                }
                if (anotherRole == ClanRole.MEMBER) {
                    actions.Add(ClanRole.Action.PROMOTE_ELDER);
                    actions.Add(ClanRole.Action.KICKOUT);
                }
                break;

            case ClanRole.ELDER:
                if (anotherRole == ClanRole.MEMBER) {
                    actions.Add(ClanRole.Action.KICKOUT);
                }
                break;

            case ClanRole.MEMBER:
                break;

        }

        return actions;
    }

}
