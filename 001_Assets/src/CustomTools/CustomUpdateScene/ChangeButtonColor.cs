/*
 * Sets the disabled, hover and pressed colours of every active UIButton under this object to white
 * when it starts.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ChangeButtonColor : MonoBehaviour 
{
	void Start()
	{
		UIButton[] buttons = gameObject.GetComponentsInChildren<UIButton>();

		foreach(UIButton btn in buttons)
		{
			btn.disabledColor = Color.white;
			btn.hover = Color.white;
			btn.pressed = Color.white;
		}
	}
}
