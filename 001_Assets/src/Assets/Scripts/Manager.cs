// The game's manager holder: static access to the GameData, MaterialManager and NotificationManager components of the Game scene.
using UnityEngine;
using System.Collections;

public class Manager : MonoBehaviour
{
	public static Manager Instance;
	public static GameData gameData;
	public static MaterialManager materialManager;
	public static NotificationManager notificationManager;

	void Awake()
	{
		Instance = this;
		FindManagers();
	}

	private void FindManagers()
	{
		gameData = GetOrAdd<GameData>();
		materialManager = GetOrAdd<MaterialManager>();
		notificationManager = GetOrAdd<NotificationManager>();
	}

	private T GetOrAdd<T>() where T : Component
	{
		T component = GetComponent<T>();
		if (component == null)
		{
			component = FindObjectOfType(typeof(T)) as T;
		}
		if (component == null)
		{
			component = gameObject.AddComponent<T>();
		}
		return component;
	}

	// Run once before the first connection: makes sure the managers are there and readies the shared materials.
	public IEnumerator Init()
	{
		if (gameData == null || materialManager == null || notificationManager == null)
		{
			FindManagers();
		}
		materialManager.Init();
		yield return null;
	}
}
