/*
 * Builds outgoing chat messages as JSON objects and reverses the escaping on incoming ones. Create
 * runs the text through PreCreate, which escapes backslashes and quotes and appends an "eom"
 * marker, then adds sender, clan and room fields read from AccountManager, SFSConnector and
 * HUDUser; CreateString serializes the result. ParseMessage and Handle undo that encoding: they
 * unescape sequences with Regex.Unescape, collapse doubled backslashes, strip a trailing "eom",
 * restore quotes and call Utils.ChatUnescape.
 */
using Boomlagoon.JSON;
using System;
using System.Text.RegularExpressions;

public class ClanMessage
{
    public enum AdminEvent
    {
        MAINTAIN = 0,
    }

    
    public enum EventType
    {
        JOIN_CLAN = 0,
        LEAVE_CLAN,
        ACCEPTED_TO_CLAN,
        REJECTED_TO_CLAN,
        PROMOTED_TO_CLAN_ELDER,
        PROMOTED_TO_CLAN_LEADER,
        DEMOTED_TO_CLAN_MEMBER,
        KICKED_MEMBER_OUT_OF_CLAN,
        REMOVE_CLAN_REQUEST,
        LOCK_CLAN_FEATURE,
        UNLOCK_CLAN_FEATURE,
        LOCK_BATTLE_ATTACK,
        UNLOCK_BATTLE_ATTACK,
        PROMOTED_TO_CLAN_COLEADER,
        DEMOTED_TO_CLAN_ELDER,
        USER_REQUEST_TO_JOIN,
        CLAN_LEAGUE_UP,
        CLAN_LEAGUE_DOWN
    }
    
    public enum JoinRequestStatus
    {
        PENDING = 0,
        ACCEPTED = 1,
        REJECTED = 2,
        FAILED = 3
    }
    
    public enum TournamentRewardMessageState
    {
        PENDING = 0,
        ACCEPTED = 1
    }

    /// <summary>
    /// USER shares the value 0 with CHAT and GLOBAL_CHAT_DEFAULT shares 9 with DEFAULT_MESSAGE, so
    /// each pair is the same value under two names.
    /// </summary>
    public enum Type
    { 
        CHAT =0,
        EVENT = 1,
        ASK_TO_JOIN_CLAN = 2,
        ASK_FOR_DONATE = 3,
        CLAN_LEADER_INBOX = 4,
        TOURNAMENT_REWARD = 5,
        CLAN_DONATE_TROOP = 6,
        CLAN_JOIN_INVITE = 7,
        CLAN_INFO_UPDATE = 8,
        DEFAULT_MESSAGE = 9,
        USER = CHAT,
        GLOBAL_CHAT_DEFAULT = DEFAULT_MESSAGE

    }

    public JSONObject messageJsonObject;

    public ClanMessage(string jsonString)
    {
        messageJsonObject = JSONObject.Parse(jsonString);
    }

    public static JSONObject Create(string message, bool isTribeChat = true)
    {
        message = PreCreate(message);

        var messageObject = new JSONObject();
        // Enum values are cast to double so they are stored as JSON numbers.
        messageObject.Add("type", (double)Type.CHAT);
        // Tribe chat targets the player's clan room. Other chat uses the free room from
        // SFSConnector and also carries clanName and clanSymbol, added further down.
        messageObject.Add("clanGroupId", (isTribeChat) ? "clan" : "freeclan");
        messageObject.Add("roomName", (isTribeChat) ? AccountManager.clanName : SFSConnector.Self.GetFreeRoomName());
        messageObject.Add("senderId", AccountManager.userId);
        messageObject.Add("senderName", AccountManager.username);
        messageObject.Add("clanId", AccountManager.clanId);
        messageObject.Add("clanRole", (double)AccountManager.clanRole);

        // "cL" is only present when a HUDUser instance exists, so readers of a message must treat
        // it as optional.
        if (HUDUser.Instance != null)
        {
            messageObject.Add("cL", (double)HUDUser.Instance.currentLeague);
        }

        message = message.Replace("\"", "\\\"");
        messageObject.Add("text", message);
        messageObject.Add("serverTime", SFSConnector.GetCurrentServerTime().ToString("yyyy/MM/dd HH:mm:ss"));
        if (!isTribeChat)
        {
            messageObject.Add("clanName", AccountManager.clanName);
            messageObject.Add("clanSymbol", (double)AccountManager.clanSymbol);
        }
        return messageObject;
    }
    /// <summary>
    /// Backslashes are doubled before quotes are escaped; in the reverse order the backslash added
    /// for each quote would be doubled too. For example, say "hi" becomes say \"hi\"eom. An empty
    /// string gets no marker and stays empty.
    /// </summary>
    public static string PreCreate(string message, bool shouldReplaceSpecialCharacters = true)
    {
        if (shouldReplaceSpecialCharacters)
        {
            message = message.Replace("\\", "\\\\");
            message = message.Replace("\"", "\\\"");
        }

        if (message != string.Empty)
        {
            message += "eom";
        }
        return message;
    }
    public static string CreateString(string message, bool isTribeChat = true)
    {
        return Create(message, isTribeChat).ToString();
    }

    /// <summary>
    /// The trailing marker is cut only when the text is longer than three characters, so "hieom"
    /// becomes "hi" but a message that is exactly "eom" is kept.
    /// </summary>
    public static string ParseMessage(string message)
    {
        message = ConvertUnicodeToASC(message);
        message = message.Replace("\\\\", "\\");

        if (message.Length > 3 && 
            message.Substring(message.Length - 3) == "eom")
        {
            message = message.Substring(0, message.Length - 3);
        }
        message = message.Replace("\\\"", "\"");
        message = Utils.ChatUnescape(message);

        return message;
    }

    public static JSONObject Handle(string messageJsonString)
    {
        return Handle(JSONObject.Parse(messageJsonString));
    }

    /// <summary>
    /// Performs the same steps as ParseMessage on the "text" value and writes the result back under
    /// that key. Messages without "text" are returned unchanged.
    /// </summary>
    public static JSONObject Handle(JSONObject messageJson)
    {
        // parse text
        if (messageJson.ContainsKey("text"))
        {
            string text = messageJson.GetString("text");
            text = ConvertUnicodeToASC(text);
            text = text.Replace("\\\\", "\\");

            if (text.Length > 3 &&
                text.Substring(text.Length - 3) == "eom")

            {
                text = text.Substring(0, text.Length - 3);
            }
            text = text.Replace("\\\"", "\"");
            text = Utils.ChatUnescape(text);
            messageJson.Add("text", text);
        }

        return messageJson;
    }

    //method to convert \ u0061 unicode to ascii, use this function to display text instead of directly use text from message
    public static string ConvertUnicodeToASC(string unicodeString)
    {
        return Regex.Unescape(unicodeString);
    }
}
