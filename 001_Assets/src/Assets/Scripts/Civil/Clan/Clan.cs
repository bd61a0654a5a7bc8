/*
 * Holds one clan's data parsed from server JSON, plus static client state: the current clan, the
 * local member, the clan being viewed and several result lists. The Init methods rebuild lists
 * from JSON arrays, and the FindView methods turn a list position into viewClanId. UpdateClanUsers
 * and KickOutClanMember edit Clan.current in place, so it must be set before they are called.
 * ToSFSObject writes a subset of the fields back out as an SFSObject.
 */
using System.Collections.Generic;

using Boomlagoon.JSON;
using Sfs2X.Entities.Data;

public class Clan {
  public string id = string.Empty;

  public string name = string.Empty;

  public string description = string.Empty;

  public int policy = 0;

  public int symbol = 0;

  public int requiredTrophies = 0;

  public int trophies = 0;

  public int membersCount = 0;

  public int rank = 0;

  public int rankChanged = 0;

  public bool isYourClan = false;

  public List<ClanUserInfo> users;

  /// <summary>
  /// GetNumber results are truncated to int, and name and description pass through
  /// Utils.ChatUnescape. A missing "users" array leaves an empty member list.
  /// </summary>
  public Clan (JSONObject jsonObject, bool aIsYourClan) {
	  	id = jsonObject.GetString("clanId");
	    policy = (int)jsonObject.GetNumber("joinPolicy");
	    symbol = (int)jsonObject.GetNumber("symbol");
	    requiredTrophies = (int)jsonObject.GetNumber("requiredTrophies");
	    trophies = (int)jsonObject.GetNumber("trophies");
	    membersCount = (int)jsonObject.GetNumber("membersCount");
	    rank = (int)jsonObject.GetNumber("rank");
      rankChanged = (int)jsonObject.GetNumber("rankChanged");
	    name = Utils.ChatUnescape(jsonObject.GetString("name"));
      description = Utils.ChatUnescape(jsonObject.GetString("description"));
      isYourClan = aIsYourClan;
      users = new List<ClanUserInfo>();
      JSONArray usersArray = jsonObject.GetArray("users");
      if (usersArray != null) {
        for (int i=0; i<usersArray.Length; i++) {
          users.Add(new ClanUserInfo(usersArray[i].Obj));
        }  
      }
  }

  /// <summary>
  /// Parses the same way as the other constructor, but isYourClan keeps its default of false.
  /// </summary>
  public Clan(JSONObject jsonObject) {
        id = jsonObject.GetString("clanId");
        policy = (int)jsonObject.GetNumber("joinPolicy");
        symbol = (int)jsonObject.GetNumber("symbol");
        requiredTrophies = (int)jsonObject.GetNumber("requiredTrophies");
        trophies = (int)jsonObject.GetNumber("trophies");
        membersCount = (int)jsonObject.GetNumber("membersCount");
        rank = (int)jsonObject.GetNumber("rank");
        rankChanged = (int)jsonObject.GetNumber("rankChanged");   
        name = Utils.ChatUnescape(jsonObject.GetString("name"));
        description = Utils.ChatUnescape(jsonObject.GetString("description"));
        users = new List<ClanUserInfo>();
        JSONArray usersArray = jsonObject.GetArray("users");
        if (usersArray != null) {
            for (int i=0; i<usersArray.Length; i++) {
                users.Add(new ClanUserInfo(usersArray[i].Obj));
            }  
        }
  }

  /// <summary>
  /// Read by GetMembersStat and IsFull. ClanUserInfo.MAX_USERS is a separate field and does not
  /// follow changes made here.
  /// </summary>
  public static int MAX_USERS = 50;

  /// <summary>
  /// Selectable trophy requirements in steps of 200 from 0 to 3000. FindRequiredTrophiesIndex maps
  /// a value back to its position.
  /// </summary>
  public static int[] TROPHY_LEVELS = new int[] {
    0, 
    200,
    400,
    600,
    800,
    1000,
    1200,
    1400,
    1600,
    1800,
    2000,
    2200,
    2400,
    2600,
    2800,
    3000
  };

  public static Clan current = null;

  public static ClanUserInfo you = null;

  /// <summary>
  /// Set by the FindView methods; an empty string means no clan is selected.
  /// </summary>
  public static string viewClanId = string.Empty;

  public static List<Clan> searchedClans = new List<Clan>();
  
  public static List<Clan> topClans = new List<Clan>();

  public static List<Clan> yourClans = new List<Clan>();

  public static List<Clan> publicClans = new List<Clan>();

  /// <summary>
  /// Clears the four result lists and the top-clan reward data, but leaves current, you and
  /// viewClanId as they are.
  /// </summary>
  public static void Reset () {
    Clan.searchedClans.Clear();
    Clan.topClans.Clear();
    Clan.yourClans.Clear();
    Clan.publicClans.Clear();

    UITopClansContent.rewardsArray = null;
    UITopClansContent.tournamentTimeSeconds = 0;
  }

  public string GetType () {
    return ClanPolicy.ToLocalizeString(this.policy);
  }

  /// <summary>
  /// With language code 1 the maximum comes first with a backslash, e.g. 50\12; otherwise the
  /// result reads 12/50.
  /// </summary>
  public string GetMembersStat () {
    if (Localization.GetLanguageCode() == 1) {
      return Clan.MAX_USERS + "\\" + this.membersCount;
    } else {
      return this.membersCount + "/" + Clan.MAX_USERS;
    }    
  }

  public bool IsFull () {
    return this.membersCount == Clan.MAX_USERS;
  }

  /// <summary>
  /// Weights each member's trophies by list position: 0.5 for the first ten, 0.25 for the next ten,
  /// then 0.12 and 0.10, and 0.03 from the forty-first member on. Twelve members with 100 trophies
  /// each give 10×50 + 2×25 = 550. The float sum is truncated to int at the end.
  /// </summary>
  public int GetPoints () {
    float points = 0;
    for (int i=0; i<this.users.Count; i++) {
     
      if (i < 10) {
        points = points + (this.users[i].trophies * 0.5f);  
      } else if (i < 20) {
        points = points + (this.users[i].trophies * 0.25f); 
      } else if (i < 30) {
        points = points + (this.users[i].trophies * 0.12f); 
      } else if (i < 40) {
        points = points + (this.users[i].trophies * 0.10f); 
      } else {
        points = points + (this.users[i].trophies * 0.03f); 
      }      
    }
    return (int)points;
  }

  /// <summary>
  /// Writes "id" and "policy" where the JSON used "clanId" and "joinPolicy". It leaves out rank,
  /// rankChanged, isYourClan and users.
  /// </summary>
  public ISFSObject ToSFSObject () {
    ISFSObject sfso = new SFSObject();
    sfso.PutUtfString("id", this.id);
    sfso.PutInt("policy", this.policy);
    sfso.PutInt("symbol", this.symbol);
    sfso.PutInt("requiredTrophies", this.requiredTrophies);
    sfso.PutInt("trophies", this.trophies);
    sfso.PutInt("membersCount", this.membersCount);
    sfso.PutUtfString("name", this.name);
    sfso.PutUtfString("description", this.description);   
    return sfso;
  } 

  /// <summary>
  /// Matches exactly: 600 returns 3, while 650 falls through to 0, the same result as 0 trophies.
  /// </summary>
  public static int FindRequiredTrophiesIndex (int trophies) {
    for (int index = 0; index < Clan.TROPHY_LEVELS.Length; index++) {     
      if (trophies == Clan.TROPHY_LEVELS[index]) {
        return index;
      }
    }
    return 0;
  }

  public static void InitSearchResults (JSONArray results) {
    Clan.searchedClans.Clear();
    for (int i=0; i<results.Length; i++) {
      Clan.searchedClans.Add(new Clan(results[i].Obj));
    }
  }

  public static void FindViewClanId (int index) {
    if (Clan.searchedClans.Count > 0) {
      viewClanId = Clan.searchedClans[index].id;
    } else {
      viewClanId = string.Empty;  
    }
  }

  /// <summary>
  /// Changes the role of the first member of Clan.current with that id and stops there.
  /// </summary>
  public static void UpdateClanUsers (string memberId, int memberRole) {
    for (int i=0; i<Clan.current.users.Count; i++) {
      if (Clan.current.users[i].GetUserId() == memberId) {
          Clan.current.users[i].role = memberRole;  
          break;
      }
    }
  }

  public static void KickOutClanMember (string memberId) {
    for (int i=0; i<Clan.current.users.Count; i++) {
      if (Clan.current.users[i].GetUserId() == memberId) {
          Clan.current.users.RemoveAt(i);  
          break;
      }
    }
    // Runs whether or not a member was removed, so membersCount matches the list afterwards.
    Clan.current.membersCount = Clan.current.users.Count;
  }

  public static void InitTopClans (JSONArray results) {
    Clan.topClans.Clear();
    for (int i=0; i<results.Length; i++) {
      Clan.topClans.Add(new Clan(results[i].Obj, false));
    }
  }

  public static void InitYourClans (JSONArray results) {
    for (int i=0; i<results.Length; i++) {
      Clan.topClans.Add(new Clan(results[i].Obj, true));
    }
  }

  public static void InitPublicClans (JSONArray results) {
    Clan.publicClans.Clear();
    for (int i=0; i<results.Length; i++) {
      Clan.publicClans.Add(new Clan(results[i].Obj));
    }
  }

  /// <summary>
  /// Treats topClans followed by yourClans as one list. With 5 top clans and 2 of yours, index 6
  /// picks yourClans[1] and index 7 clears the selection.
  /// </summary>
  public static void FindViewTopClanId (int index) {
    if (index < Clan.topClans.Count) {
      Clan.viewClanId = Clan.topClans[index].id;
    } else if (index < Clan.topClans.Count + Clan.yourClans.Count) {
      Clan.viewClanId = Clan.yourClans[index - Clan.topClans.Count].id;
    } else {
      Clan.viewClanId = string.Empty;
    }
  }

  public static void FindViewPublicClanId (int index) {
    if (index < Clan.publicClans.Count) {
      Clan.viewClanId = Clan.publicClans[index].id;
    } else {
      Clan.viewClanId = string.Empty;  
    }
  }

  /// <summary>
  /// Returns true only when the account has a clan id, its role is owner, co-leader or elder, and
  /// no clanId argument is given. A non-empty argument returns false.
  /// </summary>
  public static bool CanInvite (string clanId = "") {
    if (!string.IsNullOrEmpty(AccountManager.clanId)) {
      if (AccountManager.clanRole == ClanRole.OWNER 
          || AccountManager.clanRole == ClanRole.COLEADER 
          || AccountManager.clanRole == ClanRole.ELDER) {
        if (string.IsNullOrEmpty(clanId)) {
          return true;
        } 
      }
    } 
    return false;
  }
}
