// The cloud transition between screens (the UIClouds object): FadeOut covers the screen, FadeIn uncovers the next one.
using UnityEngine;
using System.Collections;

public class LoadingTransition : MonoBehaviour
{
	private const float FADE_TIME = 0.5f;

	private static LoadingTransition instance;

	public static LoadingTransition Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType(typeof(LoadingTransition)) as LoadingTransition;
			}
			if (instance == null)
			{
				GameObject prefab = Resources.Load(Global.commonPrefabPath + "Misc/UIClouds") as GameObject;
				GameObject go = prefab != null ? (GameObject)Instantiate(prefab) : new GameObject();
				go.name = "UIClouds";
				instance = go.GetComponent<LoadingTransition>();
				if (instance == null)
				{
					instance = go.AddComponent<LoadingTransition>();
				}
			}
			return instance;
		}
	}

	public GameObject clouds;
	public GameObject loadingSand;

	public bool IsAnimatingFadeout { get; private set; }
	public bool IsCovering { get; private set; }

	void Awake()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);
		if (clouds == null)
		{
			Transform t = transform.Find("Camera");
			clouds = t != null ? t.gameObject : null;
		}
		if (loadingSand == null)
		{
			// the sign inside LoadingSand is shown and hidden: the screens look LoadingSand itself up by path, so it stays active
			Transform t = transform.Find("Camera/Anchor/Panel/LoadingSand/Sign");
			loadingSand = t != null ? t.gameObject : null;
		}
	}

	// The clouds close over the screen; showLoading adds the sand-glass while the next screen loads.
	public void FadeOut(bool showLoading = true, bool keepLoadingAfterFade = false)
	{
		CancelInvoke();
		IsCovering = true;
		IsAnimatingFadeout = true;
		SetActive(clouds, true);
		SetActive(loadingSand, showLoading);
		Invoke("FinishFadeOut", FADE_TIME);
		if (keepLoadingAfterFade)
		{
			Invoke("ShowLoading", FADE_TIME);
		}
	}

	private void FinishFadeOut()
	{
		IsAnimatingFadeout = false;
	}

	private void ShowLoading()
	{
		SetActive(loadingSand, true);
	}

	// The clouds open on the new screen.
	public void FadeIn()
	{
		CancelInvoke();
		IsAnimatingFadeout = false;
		IsCovering = false;
		SetActive(loadingSand, false);
		Invoke("SetUnactive", FADE_TIME);
	}

	public void SetUnactive()
	{
		CancelInvoke();
		IsAnimatingFadeout = false;
		IsCovering = false;
		SetActive(loadingSand, false);
		SetActive(clouds, false);
	}

	// After the clouds open, the camera settles on the village at targetZ.
	public IEnumerator ImpulseCamera(float targetZ, int delayFrames)
	{
		for (int i = 0; i < delayFrames; i++)
		{
			yield return null;
		}
		yield return new WaitForSeconds(FADE_TIME);
		if (Director.Instance != null && Director.Instance.currentScreen != null && Director.Instance.currentScreen.gameCamera != null)
		{
			Director.Instance.currentScreen.gameCamera.ForceChangeCameraSize(targetZ);
		}
	}

	private static void SetActive(GameObject go, bool state)
	{
		if (go != null)
		{
			go.SetActive(state);
		}
	}
}
