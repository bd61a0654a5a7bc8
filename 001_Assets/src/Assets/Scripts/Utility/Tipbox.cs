/*
 * At start, resizes the button labels for the language: Arab gets font 35 and width 340, and every
 * other language gets 40 and 300. Nothing changes when no Localization instance exists.
 */
using UnityEngine;

public class Tipbox : MonoBehaviour 
{
	public UILabel[] buttonLabels;
	
	
	void Start () 
	{
		// smaller, wider labels for arabic
		if(Localization.instance != null)
		{
			if(Localization.instance.currentLanguage == "Arab")
			{
				for(int i =0; i < buttonLabels.Length; i++)
				{
					buttonLabels[i].fontSize = 35;
					buttonLabels[i].width = 340;
				}
			}
			else
			{
				for(int i =0; i < buttonLabels.Length; i++)
				{
					buttonLabels[i].fontSize = 40;
					buttonLabels[i].width = 300;
				}
			}
		}
	}
}
