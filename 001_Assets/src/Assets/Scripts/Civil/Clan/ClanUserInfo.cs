/*
 * Holds one clan member parsed from server JSON. Role checks and the role label key are delegated
 * to ClanRole, and ToSFSObject gives an SFSObject form. Clan's constructors build one of these per
 * entry in the "users" array, and Clan.GetPoints sums their trophies.
 */
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using UnityEngine;

public class ClanUserInfo  {

  public string userId = string.Empty;

  public string name = string.Empty;

  public int level = 0;

  public int trophies = 0;

  public int role = -1;

  public int troopsDonated = 0;

  public int troopsReceived = 0;

  public int rankChanged = 0; 

  public int league = 0;

  /// <summary>
  /// The JSON keys "clanRole", "clanTroopsDonated", "clanTroopsReceived" and "leagueLevel" become
  /// "role", "troopsDonated", "troopsReceived" and "league" in ToSFSObject.
  /// </summary>
  public ClanUserInfo (JSONObject jsonObject) {
    this.userId = jsonObject.GetString("userId");
    this.name = jsonObject.GetString("name");
    this.level = (int)jsonObject.GetNumber("level");
    this.trophies = (int)jsonObject.GetNumber("trophies");
    this.role = (int)jsonObject.GetNumber("clanRole");
    this.troopsDonated = (int)jsonObject.GetNumber("clanTroopsDonated");
    this.troopsReceived = (int)jsonObject.GetNumber("clanTroopsReceived");
    this.rankChanged = (int)jsonObject.GetNumber("rankChanged");
    this.league = (int)jsonObject.GetNumber("leagueLevel");
  }

  /// <summary>
  /// Holds the same value as Clan.MAX_USERS, but it is a separate field.
  /// </summary>
  public static int MAX_USERS = 50;

  public string GetUserId () {
    return this.userId;
  }

  public bool IsOwner () {
    return ClanRole.IsOwner(this.role);
  }

  public bool IsCoLeader () {
    return ClanRole.IsCoLeader(this.role);
  }

  public bool IsElder () {
    return ClanRole.IsElder(this.role);
  }

  public string GetRole () {
		return ClanRole.ToLocalizeString(this.role);
  }

  /// <summary>
  /// Leaves out name, rankChanged and league.
  /// </summary>
  public string ToString () {
    return "{ userId:" + userId +
        ", role:" + role +      
        ", level:" + level +
        ", trophies:" + trophies +
        ", troopsDonated:" + troopsDonated +
        ", troopsReceived:" + troopsReceived + 
        "}";
  }

  public ISFSObject ToSFSObject () {
    ISFSObject sfso = new SFSObject();
    sfso.PutUtfString("name", name);
    sfso.PutUtfString("userId", userId);
    sfso.PutInt("level", level);
    sfso.PutInt("trophies", trophies);
    sfso.PutInt("role", role);
    sfso.PutInt("troopsDonated", troopsDonated);
    sfso.PutInt("troopsReceived", troopsReceived);
    sfso.PutInt("rankChanged", rankChanged);
    sfso.PutInt("league", league);
    return sfso;
  }
}
