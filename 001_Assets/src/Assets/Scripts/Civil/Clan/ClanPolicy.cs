/*
 * Maps a clan join policy number (0 public, 1 closed, 2 invite-only) to its localization key. Any
 * other value, TOTAL included, yields "UNKNOWN".
 */
using UnityEngine;

public class ClanPolicy {
  public const int PUBLIC = 0;  
  public const int CLOSED = 1;
  public const int INVITE_ONLY = 2;
  public const int TOTAL = 3;

  public static string ToLocalizeString (int clanType) {
      string msg = "UNKNOWN";

      switch (clanType) {
	    case ClanPolicy.PUBLIC:
	        msg = "PopupClan_ClanContent_ClanType_Public";
	        break;
	    case ClanPolicy.CLOSED:
	        msg = "PopupClan_ClanContent_ClanType_Closed";
	        break;
	    case ClanPolicy.INVITE_ONLY:
	        msg = "PopupClan_ClanContent_ClanType_InviteOnly";
          break;
      }
      return msg;
  }
}
