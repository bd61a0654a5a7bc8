// The game's MonoBehaviour base that caches its gameObject and transform as go and trans.
using UnityEngine;

public class MyMonoBehaviour : MonoBehaviour
{
	private GameObject cachedGameObject;
	private Transform cachedTransform;

	public GameObject go
	{
		get
		{
			if (cachedGameObject == null)
			{
				cachedGameObject = gameObject;
			}
			return cachedGameObject;
		}
		set { cachedGameObject = value; }
	}

	public Transform trans
	{
		get
		{
			if (cachedTransform == null)
			{
				cachedTransform = transform;
			}
			return cachedTransform;
		}
		set { cachedTransform = value; }
	}
}
