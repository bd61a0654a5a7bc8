// The More tab of Settings: its buttons call the Settings popup that holds it (help, about, link device).
using UnityEngine;

public class ContentMore : MonoBehaviour
{
	public void Init()
	{
		GameObject settings = transform.parent.gameObject;
		UIButtonMessage[] buttons = GetComponentsInChildren<UIButtonMessage>(true);
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].target = settings;
		}
	}
}
