// Replacement for NGUI's UIInput: keeps the typed text, shows it (or the default text) on its label, and reports changes and submits.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public enum InputType
	{
		Standard,
		AutoCorrect,
		Password,
	}

	// The input whose onChange or onSubmit is running.
	public static UIInput current;

	public UILabel label;
	public InputType inputType = InputType.Standard;
	public int characterLimit = 0;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public List<EventDelegate> onSubmit = new List<EventDelegate>();

	string mValue = "";
	string mDefaultText = null;

	void Awake()
	{
		if (label == null) label = GetComponentInChildren<UILabel>();
		if (mDefaultText == null) mDefaultText = label != null ? label.text : "";
		UpdateLabel();
	}

	// Shown on the label while nothing is typed.
	public string defaultText
	{
		get { return mDefaultText != null ? mDefaultText : ""; }
		set
		{
			mDefaultText = value;
			UpdateLabel();
		}
	}

	public string value
	{
		get { return mValue; }
		set
		{
			if (value == null) value = "";
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
			if (mValue == value) return;
			mValue = value;
			UpdateLabel();
			ExecuteOnChange();
		}
	}

	public string text
	{
		get { return value; }
		set { this.value = value; }
	}

	public void Submit()
	{
		UIInput before = current;
		current = this;
		EventDelegate.Execute(onSubmit);
		current = before;
	}

	void ExecuteOnChange()
	{
		UIInput before = current;
		current = this;
		EventDelegate.Execute(onChange);
		current = before;
	}

	void UpdateLabel()
	{
		if (label == null) return;
		if (string.IsNullOrEmpty(mValue)) label.text = defaultText;
		else if (inputType == InputType.Password) label.text = new string('*', mValue.Length);
		else label.text = mValue;
	}
}
