// Replacement for NGUI's UILocalize, with the game's SetText: shows the text of its key on the label of its object.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
	public string key;

	bool mStarted = false;
	string mLanguage;

	void Start()
	{
		mStarted = true;
		Localize();
	}

	void OnEnable()
	{
		if (mStarted && mLanguage != Localization.instance.currentLanguage) Localize();
	}

	// Shows the text of key in the current language; with no key, the label's own text is the key.
	public void Localize()
	{
		UILabel lbl = GetComponent<UILabel>();
		if (lbl == null) return;
		mLanguage = Localization.instance.currentLanguage;
		string k = string.IsNullOrEmpty(key) ? lbl.text : key;
		if (string.IsNullOrEmpty(key)) key = k;
		lbl.text = string.IsNullOrEmpty(k) ? "" : Localization.instance.Get(k);
	}

	// The game's own: takes a new key and shows its text at once (an empty key empties the label).
	public void SetText(string newKey)
	{
		key = newKey;
		UILabel lbl = GetComponent<UILabel>();
		if (lbl == null) return;
		mLanguage = Localization.instance.currentLanguage;
		lbl.text = string.IsNullOrEmpty(newKey) ? "" : Localization.instance.Get(newKey);
	}
}
