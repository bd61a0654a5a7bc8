/*
 * Sets the sign-in reminder flags and the splash atlas texture in Awake. On the fifth Update it
 * stores the screen size in Global, larger side as width, and starts loading the "Game" scene
 * asynchronously.
 */
using UnityEngine;
using System.Collections;

public class SceneDirector : MonoBehaviour {
	public GameObject logoGameObject;
	AsyncOperation async;
	int numFrames;
	
	void Awake () {
		SA_Singleton<GooglePlayManager>.instance.RetrieveDeviceGoogleAccounts();
		if(Application.platform == RuntimePlatform.OSXEditor) {
			GoogleAchievement.shouldShowReminder = true;
		}
		else
		{
			// Outside the OSX editor, the reminder is flagged only within the first 60 seconds of
			// run time and only while the stored reminder count is below 3.
			if(Time.realtimeSinceStartup <= 60f &&
			   PlayerPrefs.GetInt(GoogleAchievement.GoogleSignInReminderKey, 0) < 3)
			{
				GoogleAchievement.shouldShowReminder = true;
			}
		}
		GoogleAchievement.shouldAuthenticated = false;
		GoogleAchievement.isAddGameServiceToAccountPopupShowing = false;
		
		string spriteName = "Splash_UHD";
		GameObject go = Resources.Load("Atlas/" + spriteName + "/" + spriteName, typeof(GameObject)) as GameObject;
		UIAtlas atlas = go.GetComponent<UIAtlas>();
		// The prefab and its texture share one resource path; the Texture2D is loaded separately
		// by type and set on the atlas material.
		atlas.spriteMaterial.mainTexture = Resources.Load("Atlas/" + spriteName + "/" + spriteName, typeof(Texture2D)) as Texture2D;
		
		if (Global.shouldPlayComic) {
			logoGameObject.SetActive(false);	
		}
	}

	void Update () {
		numFrames++;
		if (numFrames == 5) {
			// Larger side first: a 720x1280 screen stores width 1280 and height 720.
			if(Screen.width >= Screen.height)
			{
				Global.cameraScreenWidth = Screen.width;
				Global.cameraScreenHeight = Screen.height;
			}
			else
			{
				Global.cameraScreenWidth = Screen.height;
				Global.cameraScreenHeight = Screen.width;
			}
			
			StartCoroutine(SwitchScene() );
		}	
	}
	
	IEnumerator SwitchScene () {
		async = Application.LoadLevelAsync("Game");
		yield return async;			
	}
}
