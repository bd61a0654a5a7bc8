/*
 * On start, destroys every BoxCollider on this object and its active children. It runs in the
 * editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DeleteBoxColliders : MonoBehaviour 
{
	void Start ()
	{
		Component[] boxColliders = gameObject.GetComponentsInChildren(typeof(BoxCollider));

		foreach(Component boxCollider in boxColliders)
		{
			DestroyImmediate(boxCollider as BoxCollider);
		}
	}
}
