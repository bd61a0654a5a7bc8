// The game's HTTP client over WWW: the server-finding and data-file requests (http:// or a prepared file:// reply).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Games.Web;

public class WebBrowser : MonoBehaviour
{
	private static WebBrowser runner;

	public static WWW SendRequest(RequestInfor info, Dictionary<string, string> headers)
	{
		if (headers == null || headers.Count == 0)
		{
			return new WWW(info.url);
		}
		return new WWW(info.url, null, headers);
	}

	// Sends the request and hands the finished WWW to callback.
	public static void SendRequestAsyn(RequestInfor info, Dictionary<string, string> headers, Action<WWW> callback)
	{
		WWW www = SendRequest(info, headers);
		GetRunner().StartCoroutine(WaitForResponse(www, callback));
	}

	private static IEnumerator WaitForResponse(WWW www, Action<WWW> callback)
	{
		while (!www.isDone)
		{
			yield return null;
		}
		if (callback != null)
		{
			callback(www);
		}
	}

	private static WebBrowser GetRunner()
	{
		if (runner == null)
		{
			GameObject go = new GameObject("WebBrowser");
			DontDestroyOnLoad(go);
			runner = go.AddComponent<WebBrowser>();
		}
		return runner;
	}
}
