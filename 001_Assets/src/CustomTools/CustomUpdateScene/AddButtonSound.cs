/*
 * Removes the UIPlaySound component from every object, active or inactive, under this one that
 * carries a UIButtonMessage; it runs at Start, in the editor as well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AddButtonSound : MonoBehaviour 
{
	void Start()
	{
		UIButtonMessage[] buttonMessages = gameObject.GetComponentsInChildren<UIButtonMessage>(true);

		foreach(UIButtonMessage buttonMsg in buttonMessages)
		{
			if(buttonMsg.gameObject.GetComponent<UIPlaySound>() != null)
			{
				DestroyImmediate(buttonMsg.gameObject.GetComponent<UIPlaySound>());
			}
		}
	}
}
