// Replacement for NGUI's older Localization class, with the game's own language codes: reads the text table of the chosen language.
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

// The table of a language is a text of "key = value" lines (ByteReader.ReadDictionary). It is read from the file that
// TextFileManager saves in Application.persistentDataPath under the language's name ("English", "Arab") when the server
// sends it, else from Resources "Datafiles/<language>", else from Resources "<language>".
public class Localization
{
	// Language codes are Unity's SystemLanguage numbers: Arabic is 1, English is 10.
	public enum Languages
	{
		Arabic = 1,
		English = 10,
	}

	public enum AvailableLanguage
	{
		ARABIC = 1,
		ENGLISH = 10,
	}

	public enum SupportLanguage
	{
		AR = 1,
		EN = 10,
	}

	static Localization mInstance;

	public static Localization instance
	{
		get
		{
			if (mInstance == null) mInstance = new Localization();
			return mInstance;
		}
	}

	public string startingLanguage = "English";

	string mLanguage;
	Dictionary<string, string> mDictionary = new Dictionary<string, string>();

	// The language whose table is in use: "English" or "Arab". Setting it loads that table and remembers the choice.
	public string currentLanguage
	{
		get
		{
			EnsureLoaded();
			return mLanguage;
		}
		set
		{
			if (mLanguage != value && !string.IsNullOrEmpty(value))
			{
				Load(value);
				PlayerPrefs.SetString("Language", value);
			}
		}
	}

	// Whether the server's text table of the current language has been saved on the device.
	public static bool hasTextFile
	{
		get { return File.Exists(Path.Combine(Application.persistentDataPath, instance.currentLanguage)); }
	}

	// The code of the current language: 1 for Arabic, 10 for English (Unity's SystemLanguage numbers).
	public static LanguageCode GetLanguageCode()
	{
		return new LanguageCode(instance.currentLanguage == "Arab" ? (int)Languages.Arabic : (int)Languages.English);
	}

	// Reads the table of the current language again (after new texts were saved).
	public void Init()
	{
		Load(currentLanguage);
	}

	void EnsureLoaded()
	{
		if (!string.IsNullOrEmpty(mLanguage)) return;
		string lang = PlayerPrefs.GetString("Language", startingLanguage);
		Load(string.IsNullOrEmpty(lang) ? startingLanguage : lang);
	}

	void Load(string language)
	{
		mLanguage = language;
		byte[] bytes = null;
		string path = Path.Combine(Application.persistentDataPath, language);
		if (File.Exists(path))
		{
			bytes = File.ReadAllBytes(path);
		}
		else
		{
			TextAsset asset = Resources.Load("Datafiles/" + language, typeof(TextAsset)) as TextAsset;
			if (asset == null) asset = Resources.Load(language, typeof(TextAsset)) as TextAsset;
			if (asset != null) bytes = Encoding.UTF8.GetBytes(asset.text);
		}
		mDictionary = bytes != null ? new ByteReader(bytes).ReadDictionary() : new Dictionary<string, string>();
	}

	// The text of key in the current language; a missing key gives the key itself.
	public string Get(string key)
	{
		return Get(key, true);
	}

	// As Get(key), but a missing key gives an empty text unless forceReturnKeyIfMissing.
	public string Get(string key, bool forceReturnKeyIfMissing)
	{
		if (key == null) return null;
		EnsureLoaded();
		string val;
		if (mDictionary.TryGetValue(key, out val)) return val;
		return forceReturnKeyIfMissing ? key : string.Empty;
	}
}

// The game's language code, as Localization.GetLanguageCode gives it: an int that compares with ints,
// with UnityEngine.SystemLanguage and with Localization's language enums.
public struct LanguageCode
{
	public readonly int code;

	public LanguageCode(int code)
	{
		this.code = code;
	}

	public static implicit operator int(LanguageCode c) { return c.code; }

	public static bool operator ==(LanguageCode a, int b) { return a.code == b; }
	public static bool operator !=(LanguageCode a, int b) { return a.code != b; }
	public static bool operator ==(LanguageCode a, SystemLanguage b) { return a.code == (int)b; }
	public static bool operator !=(LanguageCode a, SystemLanguage b) { return a.code != (int)b; }
	public static bool operator ==(LanguageCode a, Localization.SupportLanguage b) { return a.code == (int)b; }
	public static bool operator !=(LanguageCode a, Localization.SupportLanguage b) { return a.code != (int)b; }

	public override bool Equals(object obj) { return obj is LanguageCode && ((LanguageCode)obj).code == code; }
	public override int GetHashCode() { return code; }
	public override string ToString() { return code.ToString(); }
}
