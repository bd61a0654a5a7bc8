using UnityEngine;

/// <summary>
/// TextMessage is used to pop up message at a particular position, fadeout over time and despawn after
/// text effect plays
/// </summary>
public class TextMessage : MonoBehaviour {
	
	private float existTime = 0.7f; 
	private float startTime;
	private Transform thisTransform;
	private bool isDespawn;
	
	/// <summary>
	/// Initialize this instance.
	/// </summary>
	public void Init()
	{
		startTime = Time.time + existTime;
		isDespawn = false;
		thisTransform = transform;
		
		TweenAlpha.Begin(this.gameObject, 0.6f, 0f);
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	public void Update () 
	{
		if(Time.time > startTime)
		{
			if(!isDespawn)
			{
				isDespawn = true;
				Despawn();
			}
		}
		else
		{
			thisTransform.position += new Vector3(0,0,1.2f);
		}
	}

	/// <summary>
	/// Despawn this instance.
	/// </summary>
	public void Despawn()
	{
		MyPoolManager.Despawn(thisTransform, 0);
		TweenAlpha.Begin(this.gameObject, 0f, 1f);
	}
}
