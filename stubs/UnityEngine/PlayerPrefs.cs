// Stand-in for the Unity engine's PlayerPrefs: int, float and string values kept in a file (EngineHost.PlayerPrefsPath).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class PlayerPrefsException : Exception
	{
		public PlayerPrefsException(string error) : base(error) { }
	}

	public class PlayerPrefs
	{
		// One line per key: type letter (i, f, s), tab, key, tab, value; key and value escaped.
		static Dictionary<string, object> values;

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null) Load();
				return values;
			}
		}

		static void Load()
		{
			values = new Dictionary<string, object>();
			string path = EngineHost.PlayerPrefsPath;
			if (!File.Exists(path)) return;
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3) continue;
				string key = Unescape(parts[1]), raw = Unescape(parts[2]);
				if (parts[0] == "i") values[key] = int.Parse(raw, CultureInfo.InvariantCulture);
				else if (parts[0] == "f") values[key] = float.Parse(raw, CultureInfo.InvariantCulture);
				else values[key] = raw;
			}
		}

		internal static void Unload() { values = null; }

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					char c = s[++i];
					sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
				}
				else sb.Append(s[i]);
			}
			return sb.ToString();
		}

		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { object v; return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { object v; return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void DeleteAll() { Values.Clear(); }

		/// <summary>
		/// Only this writes the file; Unity also writes prefs when the application quits, so here
		/// values set without Save are lost once Unload drops the cache.
		/// </summary>
		public static void Save()
		{
			string path = EngineHost.PlayerPrefsPath;
			string dir = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> e in Values)
			{
				string type = e.Value is int ? "i" : e.Value is float ? "f" : "s";
				string raw = e.Value is float ? ((float)e.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(e.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(e.Key)).Append('\t').Append(Escape(raw)).Append('\n');
			}
			File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
		}
	}
}
