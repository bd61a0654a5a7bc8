// The game's shared helpers: transforms, time and text formatting, byte and JSON conversions, MD5, device facts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Sfs2X.Util;
using Boomlagoon.JSON;

public static class Utils
{
	public const string TIME_FORMAT = "yyyy/MM/dd HH:mm:ss";

	#region Objects and transforms
	public static void SetActive(GameObject go, bool state)
	{
		if (go != null && go.activeSelf != state)
		{
			go.SetActive(state);
		}
	}

	// Puts child under parent keeping its local layout, as a prefab part would sit.
	public static void SetParent(Transform parent, Transform child)
	{
		Vector3 localPosition = child.localPosition;
		Quaternion localRotation = child.localRotation;
		Vector3 localScale = child.localScale;
		child.parent = parent;
		child.localPosition = localPosition;
		child.localRotation = localRotation;
		child.localScale = localScale;
	}

	// The project's render layers by name (Unity's built-in ones and the game's own).
	private static readonly Dictionary<string, int> layers = new Dictionary<string, int>
	{
		{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }, { "HUDText", 8 },
	};

	public static void SetLayerRecursively(GameObject go, string layerName)
	{
		int layer;
		if (layerName == null || !layers.TryGetValue(layerName, out layer))
		{
			return;
		}
		SetLayerRecursively(go, layer);
	}

	private static void SetLayerRecursively(GameObject go, int layer)
	{
		go.layer = layer;
		foreach (Transform child in go.transform)
		{
			SetLayerRecursively(child.gameObject, layer);
		}
	}

	public static void SetPositionY(Transform t, float y)
	{
		Vector3 position = t.position;
		position.y = y;
		t.position = position;
	}

	public static void SetLocalPositionY(Transform t, float y)
	{
		Vector3 position = t.localPosition;
		position.y = y;
		t.localPosition = position;
	}

	public static void SetLocalPositionZ(Transform t, float z)
	{
		Vector3 position = t.localPosition;
		position.z = z;
		t.localPosition = position;
	}

	public static void AddToLocalPositionY(Transform t, float y)
	{
		Vector3 position = t.localPosition;
		position.y += y;
		t.localPosition = position;
	}

	public static void DisableBoxCollider(GameObject go)
	{
		foreach (BoxCollider boxCollider in go.GetComponentsInChildren<BoxCollider>(true))
		{
			boxCollider.enabled = false;
		}
	}

	public static void DestroyWithError(GameObject go, string error)
	{
		Debug.LogError(error);
		UnityEngine.Object.Destroy(go);
	}

	// The status label's background grows with the label's text.
	public static void ResizeTopStatusBackground(UILabel label, UISprite background)
	{
		background.width = label.width + 20;
	}
	#endregion

	#region Maths
	// The distance over the ground (x and z): y only orders the drawing, and fliers keep theirs above it.
	public static float VectorDistance(Vector3 a, Vector3 b)
	{
		return GetLengthVector2(a.x - b.x, a.z - b.z);
	}

	public static float GetLengthVector2(float x, float y)
	{
		return Mathf.Sqrt(x * x + y * y);
	}

	// The ground-plane vector of v's length at angle degrees from the x axis towards z. Floor's tile axes: with its
	// background at the floor's origin they run from x = -TEXTURE_WIDTH, so that the 40 x 40 area lies about the origin,
	// where GameCamera keeps the view.
	public static Vector3 GetXZVectorByAngle(Vector3 v, float angle)
	{
		return new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), 0, Mathf.Sin(angle * Mathf.Deg2Rad)) * v.magnitude;
	}

	// The angle (radians, in the sense of GetXZVectorByAngle) from b to a on the ground plane.
	public static float GetXZRadianAngle(Vector3 a, Vector3 b)
	{
		return Mathf.Atan2(a.z, a.x) - Mathf.Atan2(b.z, b.x);
	}

	public static float GetBarWidth(float current, float max)
	{
		if (max <= 0)
		{
			return 0;
		}
		return Mathf.Clamp01(current / max);
	}

	public static float CalculatePercentage(int current, int max)
	{
		if (max <= 0)
		{
			return 0;
		}
		return (float)current / max;
	}
	#endregion

	#region Time
	public static DateTime? ConvertStringToTime(string time)
	{
		DateTime result;
		if (!string.IsNullOrEmpty(time) && DateTime.TryParseExact(time.Trim(), TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
		{
			return result;
		}
		if (!string.IsNullOrEmpty(time) && DateTime.TryParse(time, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
		{
			return result;
		}
		return null;
	}

	public static long UTCNowMilliseconds()
	{
		return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
	}

	// A duration as its largest units, e.g. "1d 4h" or "5m 20s", at most maxUnits of them.
	public static string GetTime(int seconds, int maxUnits = 2)
	{
		if (seconds < 0)
		{
			seconds = 0;
		}
		int[] values = { seconds / 86400, seconds % 86400 / 3600, seconds % 3600 / 60, seconds % 60 };
		string[] units = { "d", "h", "m", "s" };
		StringBuilder text = new StringBuilder();
		int shown = 0;
		for (int i = 0; i < values.Length && shown < maxUnits; i++)
		{
			if (values[i] > 0 || (shown == 0 && i == values.Length - 1))
			{
				if (shown > 0)
				{
					text.Append(' ');
				}
				text.Append(values[i]).Append(units[i]);
				shown++;
			}
			else if (shown > 0)
			{
				break;
			}
		}
		return text.ToString();
	}

	// How long ago a chat line was written.
	public static string GetChatTime(int seconds)
	{
		return GetTime(seconds, 1);
	}
	#endregion

	#region Text
	public static string GetCorrectString(object current, object max)
	{
		return current + "/" + max;
	}

	public static string ChatEscape(string text)
	{
		if (text == null)
		{
			return string.Empty;
		}
		// Quotes and backslashes as \uXXXX, so that ClanMessage's own escaping of the chat JSON cannot break it.
		return text.Replace("\\", "\\u005c").Replace("\"", "\\u0022").Replace("\n", "\\n");
	}

	public static string ChatUnescape(string text)
	{
		if (text == null)
		{
			return string.Empty;
		}
		StringBuilder result = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; i++)
		{
			if (text[i] == '\\' && i + 1 < text.Length)
			{
				char next = text[++i];
				int code;
				if (next == 'u' && i + 4 < text.Length && int.TryParse(text.Substring(i + 1, 4), System.Globalization.NumberStyles.HexNumber, null, out code))
				{
					result.Append((char)code);
					i += 4;
					continue;
				}
				result.Append(next == 'n' ? '\n' : next);
			}
			else
			{
				result.Append(text[i]);
			}
		}
		return result.ToString();
	}

	public static string RemoveEmoji(string text)
	{
		if (text == null)
		{
			return string.Empty;
		}
		StringBuilder result = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (char.IsSurrogate(c) || (c >= '\u2600' && c <= '\u27BF') || c == '\uFE0F' || c == '\u200D')
			{
				continue;
			}
			result.Append(c);
		}
		return result.ToString();
	}

	public static bool HasArabicCharacters(string text)
	{
		return text != null && Regex.IsMatch(text, "[\u0600-\u06FF\u0750-\u077F\uFB50-\uFDFF\uFE70-\uFEFF]");
	}

	// The Arabic words are drawn as they are stored: the renderer does not reshape letters.
	public static string RevertSpecialWordArabic(string text)
	{
		return text;
	}

	public static string GetUnicodeString(string text)
	{
		StringBuilder result = new StringBuilder();
		foreach (char c in text)
		{
			result.Append("\\u").Append(((int)c).ToString("x4"));
		}
		return result.ToString();
	}

	public static string RemoveSpaceFromString(string text)
	{
		return text == null ? string.Empty : text.Replace(" ", string.Empty);
	}

	// A link-device code shown in groups of four characters.
	public static string AddSpaceToLinkCode(string code)
	{
		code = RemoveSpaceFromString(code);
		StringBuilder result = new StringBuilder();
		for (int i = 0; i < code.Length; i++)
		{
			if (i > 0 && i % 4 == 0)
			{
				result.Append(' ');
			}
			result.Append(code[i]);
		}
		return result.ToString();
	}

	// The data the server sends escapes tabs and line ends; the language files keep them real.
	public static string ProcessLanguageData(string data)
	{
		return data.Replace("\\t", "\t").Replace("\\r\\n", "\n").Replace("\\n", "\n");
	}

	public static string GetLink(string link)
	{
		if (string.IsNullOrEmpty(link) || link.Contains("://") || link.StartsWith("mailto:"))
		{
			return link;
		}
		return "http://" + link;
	}

	public static string GetLanguageString(string language)
	{
		return language == "Arab" ? "Arabic" : language;
	}

	public static string GetCurrencySymbol(string currencyCode)
	{
		switch ((currencyCode ?? string.Empty).Trim().Trim('"').ToUpperInvariant())
		{
		case "USD": return "$";
		case "EUR": return "\u20AC";
		case "GBP": return "\u00A3";
		case "JPY": return "\u00A5";
		default: return currencyCode + " ";
		}
	}

	// Google's price text, with the "US$" of some stores shortened to "$".
	public static string HandleAndroidCurrency(string price)
	{
		return price == null ? string.Empty : price.Replace("US$", "$");
	}

	public static void Log(string message, UnityEngine.Object context = null)
	{
		if (GameConstants.ENABLE_LOG)
		{
			Debug.Log(message, context);
		}
	}
	#endregion

	#region Sort prefixes of object names ("03_CANNON")
	public static string GetSortCharacters(int index)
	{
		return index.ToString("00");
	}

	public static string GetSortCharacters3(int index)
	{
		return index.ToString("000");
	}

	public static string RemoveSortCharacters(this string name)
	{
		int index = name.IndexOf('_');
		return index >= 0 ? name.Substring(index + 1) : name;
	}

	public static string GetSortNumber(string name)
	{
		int index = name.IndexOf('_');
		return index >= 0 ? name.Substring(0, index) : name;
	}

	// The sort prefix of the item at position pos of a table, so that the table lays it out there.
	public static string CalcItemPos(int pos, int columns)
	{
		return GetSortCharacters3(pos);
	}
	#endregion

	#region Conversions
	public static ByteArray ToByteArray(string text)
	{
		return new ByteArray(Encoding.UTF8.GetBytes(text ?? string.Empty));
	}

	public static string FromByteArray(ByteArray bytes)
	{
		if (bytes == null || bytes.Bytes == null)
		{
			return string.Empty;
		}
		return Encoding.UTF8.GetString(bytes.Bytes);
	}

	public static int[] JSONArrayToIntArray(JSONArray array)
	{
		if (array == null)
		{
			return new int[0];
		}
		int[] result = new int[array.Length];
		for (int i = 0; i < array.Length; i++)
		{
			result[i] = (int)array[i].Number;
		}
		return result;
	}

	public static int[] SplitStringToIntArray(string text, string separator)
	{
		List<int> result = new List<int>();
		if (!string.IsNullOrEmpty(text))
		{
			foreach (string part in text.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries))
			{
				int value;
				if (int.TryParse(part.Trim(), out value))
				{
					result.Add(value);
				}
			}
		}
		return result.ToArray();
	}

	public static string Md5Sum(string text)
	{
		using (MD5 md5 = MD5.Create())
		{
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
			StringBuilder result = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
			{
				result.Append(b.ToString("x2"));
			}
			return result.ToString();
		}
	}
	#endregion

	#region Device
	// A tablet: a screen of at least 6.5 inches across.
	public static bool IsTablet()
	{
		if (Screen.dpi <= 0)
		{
			return false;
		}
		float width = Screen.width / Screen.dpi;
		float height = Screen.height / Screen.dpi;
		return Mathf.Sqrt(width * width + height * height) >= 6.5f;
	}

	public static string GetDeviceType()
	{
		return SystemInfo.deviceModel;
	}

	public static string GetOSVersion()
	{
		return SystemInfo.operatingSystem;
	}

	public static JSONObject GetDeviceInfo()
	{
		JSONObject info = new JSONObject();
		info.Add("model", SystemInfo.deviceModel);
		info.Add("os", SystemInfo.operatingSystem);
		info.Add("memory", SystemInfo.systemMemorySize);
		info.Add("gpu", MyAndroidPlugins.GPUInfo());
		info.Add("tablet", IsTablet());
		return info;
	}
	#endregion
}
