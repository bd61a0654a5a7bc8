// The build's settings, read from Resources/Config/ProjectSettings.json: a production build with the developers'
// cheats turned off where the file or a key is missing.
using UnityEngine;
using Boomlagoon.JSON;

public class ProjectSettings
{
	public const string SETTINGS_PATH = "Config/ProjectSettings";

	private static ProjectSettings instance;

	public static ProjectSettings Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new ProjectSettings();
			}
			return instance;
		}
	}

	public bool enableCheating = false;
	public bool isProduction = true;

	private ProjectSettings()
	{
		TextAsset asset = Resources.Load(SETTINGS_PATH) as TextAsset;
		JSONObject json = asset != null ? JSONObject.Parse(asset.text) : null;
		if (json != null && json.ContainsKey("enableCheating"))
		{
			enableCheating = json.GetBoolean("enableCheating");
		}
		if (json != null && json.ContainsKey("isProduction"))
		{
			isProduction = json.GetBoolean("isProduction");
		}
	}
}
