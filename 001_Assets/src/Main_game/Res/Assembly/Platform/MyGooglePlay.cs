// The game's wrapper over Google Play sign-in (the Android Native GooglePlayConnection); signed out unless the service connects.
using UnityEngine;

public class MyGooglePlay
{
	/// <summary>
	/// Only the exact STATE_CONNECTED state counts as signed in; any other state, including one
	/// still connecting, reads as signed out.
	/// </summary>
	public static bool IsConnectedToGooglePlay()
	{
		return GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED;
	}

	public static void ConnectToGooglePlay()
	{
		SA_Singleton<GooglePlayConnection>.instance.connect();
	}

	public static void DisconnectedFromGoogle()
	{
		SA_Singleton<GooglePlayConnection>.instance.disconnect();
	}

	public static string GetGooglePlayID()
	{
		// Callers get an empty string rather than null both when signed out and before the player
		// record has arrived.
		if (!IsConnectedToGooglePlay() || SA_Singleton<GooglePlayManager>.instance.player == null)
		{
			return string.Empty;
		}
		return SA_Singleton<GooglePlayManager>.instance.player.playerId;
	}

	public static string GetGooglePlayEmail()
	{
		if (!IsConnectedToGooglePlay())
		{
			return string.Empty;
		}
		// The ?? operator turns a missing account into an empty string, so this method never
		// returns null.
		return SA_Singleton<GooglePlayManager>.instance.currentAccount ?? string.Empty;
	}
}
