/*
 * Positions this object vertically at startup according to the current language.
 */
using UnityEngine;

public class ChatTitleSwitch : MonoBehaviour 
{
	void Start () 
	{
		// English gets y -28 and any other language -23, while z is reset to zero.
		if(Localization.instance.currentLanguage == "English") {
			transform.localPosition = new Vector3(transform.localPosition.x, -28f, 0f);
		} else {
			transform.localPosition = new Vector3(transform.localPosition.x, -23f, 0f);	
		}
	}
}
