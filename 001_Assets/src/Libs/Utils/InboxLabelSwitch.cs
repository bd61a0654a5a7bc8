/*
 * At start, sets this object's local y to -5 for English and to 0 for any other language.
 */
using UnityEngine;

public class InboxLabelSwitch : MonoBehaviour 
{
	void Start () 
	{
		if(Localization.instance.currentLanguage == "English")
		{
			transform.localPosition = new Vector3(4f,-5f,0f);
		}
		else
		{
			transform.localPosition = new Vector3(4f,0f,0f);
		}
	}
}
