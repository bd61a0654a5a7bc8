/*
 * On start, gives every active UILabel under this object the UIFont from the Fonts/FontReference
 * resource.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ChangeFont : MonoBehaviour 
{
	void Start()
	{
		UILabel[] labels = gameObject.GetComponentsInChildren<UILabel>();

		foreach(UILabel label in labels)
		{
			label.font = (Resources.Load("Fonts/FontReference") as GameObject).GetComponent<UIFont>();
		}
	}
}
