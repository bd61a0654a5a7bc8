// The game's server settings: host, port, zone, URLs and versions, read from Resources/Config/ServerConfig.json (localhost when unset).
using System;
using UnityEngine;
using Boomlagoon.JSON;

public class ServerConfig
{
	public const string SETTINGS_PATH = "Config/ServerConfig";

	public static ServerConfig Instance;

	private static JSONObject settings;

	private string serverIP;
	private int serverPort;
	private string zoneName;
	private string zonePassword;
	private int sfsVersion;
	private string buildNumber;
	private string buildDate;
	private string market;
	private string appStoreUrl;
	private string serverIdRequestUrl;
	private string resourcesRequestUrl;

	public string Version { get; private set; }

	public static void Init()
	{
		Instance = new ServerConfig();
	}

	private ServerConfig()
	{
		serverIP = GetSetting("host", "localhost");
		serverPort = (int)GetNumberSetting("port", 9933);
		zoneName = GetSetting("zone", "Lanrerix");
		zonePassword = GetSetting("zonePassword", string.Empty);
		sfsVersion = (int)GetNumberSetting("sfsVersion", 1);
		Version = GetSetting("version", "2014.03.25");
		buildNumber = GetSetting("buildNumber", "2.6");
		buildDate = GetSetting("buildDate", string.Empty);
		market = GetSetting("market", "en");
		appStoreUrl = GetSetting("appStoreUrl", string.Empty);
		serverIdRequestUrl = GetSetting("serverIdRequestUrl", "http://localhost:8080/server");
		resourcesRequestUrl = GetSetting("resourcesRequestUrl", "http://localhost:8080/resources");
	}

	// A text setting of the settings file, or the default where the file or the key is missing.
	public static string GetSetting(string key, string defaultValue)
	{
		JSONObject json = LoadSettings();
		if (json != null && json.ContainsKey(key))
		{
			return json.GetString(key);
		}
		return defaultValue;
	}

	private static double GetNumberSetting(string key, double defaultValue)
	{
		JSONObject json = LoadSettings();
		if (json != null && json.ContainsKey(key))
		{
			return json.GetNumber(key);
		}
		return defaultValue;
	}

	private static JSONObject LoadSettings()
	{
		if (settings == null)
		{
			TextAsset asset = Resources.Load(SETTINGS_PATH) as TextAsset;
			settings = asset != null ? JSONObject.Parse(asset.text) : null;
		}
		return settings;
	}

	public string GetServerIP()
	{
		return serverIP;
	}

	// Keeps the host that the server-finding reply names; true when it differs from the one in use.
	public bool SetServerIP(string ip)
	{
		if (string.IsNullOrEmpty(ip) || ip == serverIP)
		{
			return false;
		}
		serverIP = ip;
		return true;
	}

	// Points the server-finding and resources requests at another HTTP host.
	public void SetHttpServerIP(string ip)
	{
		if (string.IsNullOrEmpty(ip))
		{
			return;
		}
		serverIdRequestUrl = ReplaceHost(serverIdRequestUrl, ip);
		resourcesRequestUrl = ReplaceHost(resourcesRequestUrl, ip);
	}

	private static string ReplaceHost(string url, string host)
	{
		if (url.StartsWith("file://"))
		{
			return url;
		}
		UriBuilder builder = new UriBuilder(url);
		builder.Host = host;
		return builder.Uri.ToString();
	}

	public bool IsServerValid()
	{
		return !string.IsNullOrEmpty(serverIP) && serverPort > 0;
	}

	public int GetServerPort()
	{
		return serverPort;
	}

	public string GetZoneName()
	{
		return zoneName;
	}

	public string GetZonePassword()
	{
		return zonePassword;
	}

	public int GetSFSVersion()
	{
		return sfsVersion;
	}

	public string GetVersion()
	{
		return Version;
	}

	public string GetBuildNumber()
	{
		return buildNumber;
	}

	public string GetBuildDate()
	{
		return buildDate;
	}

	public string GetMarket()
	{
		return market;
	}

	public string GetAppStoreUrl()
	{
		return appStoreUrl;
	}

	public void SetAppStoreUrl(string url)
	{
		if (!string.IsNullOrEmpty(url))
		{
			appStoreUrl = url;
		}
	}

	// The request that names the game server to connect to; a file:// setting is a prepared reply and is read as it is.
	public string GetServerIdRequestUrl(bool isReconnect, string clanId, string extraLog)
	{
		if (serverIdRequestUrl.StartsWith("file://"))
		{
			return serverIdRequestUrl;
		}
		return serverIdRequestUrl + (serverIdRequestUrl.Contains("?") ? "&" : "?")
			+ "version=" + Uri.EscapeDataString(Version)
			+ "&build=" + Uri.EscapeDataString(buildNumber)
			+ "&market=" + Uri.EscapeDataString(market)
			+ "&reconnect=" + (isReconnect ? 1 : 0)
			+ "&clanId=" + Uri.EscapeDataString(clanId ?? string.Empty)
			+ "&log=" + Uri.EscapeDataString(extraLog ?? string.Empty);
	}

	// The request for the data files, with the checksums of the ones the game already has.
	public string GetResourcesRequestUrl(string checksum)
	{
		if (resourcesRequestUrl.StartsWith("file://"))
		{
			return resourcesRequestUrl;
		}
		return resourcesRequestUrl + (resourcesRequestUrl.Contains("?") ? "&" : "?")
			+ "version=" + Uri.EscapeDataString(Version)
			+ "&build=" + Uri.EscapeDataString(buildNumber)
			+ "&checksum=" + Uri.EscapeDataString(checksum ?? string.Empty);
	}
}
