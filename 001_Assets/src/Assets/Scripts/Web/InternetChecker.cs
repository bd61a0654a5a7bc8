// Diagnostics after a lost connection: is the network there (the check URL of the settings), and a report to the error-log ping service.
using System;
using UnityEngine;
using Games.Web;

public class InternetChecker
{
	// Tells SFSConnector whether the network answers.
	public static void PingGoogle()
	{
		WebBrowser.SendRequestAsyn(new RequestInfor
		{
			url = ServerConfig.GetSetting("internetCheckUrl", "http://localhost:8080/ping"),
			method = HttpRequestMethod.Get
		},
		null,
		delegate(WWW www)
		{
			if (SFSConnector.Self != null)
			{
				SFSConnector.Self.UpdatePingGoogleStatus(string.IsNullOrEmpty(www.error));
			}
		});
	}

	// Reports a lost connection, with its time and log, to the ping service.
	public static void PingServer(DateTime time, string log)
	{
		WebBrowser.SendRequestAsyn(new RequestInfor
		{
			url = GameConstants.WEBSERVICE_PING_IP + "?userId=" + Uri.EscapeDataString(AccountManager.userId ?? string.Empty)
				+ "&time=" + Uri.EscapeDataString(time.ToString(Utils.TIME_FORMAT))
				+ "&log=" + Uri.EscapeDataString(log ?? string.Empty),
			method = HttpRequestMethod.Get
		},
		null,
		null);
	}
}
