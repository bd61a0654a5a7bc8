/*
 * Collects pending local notifications in a list. On setup it appends a come-back reminder and
 * schedules each entry through the Android plugin, using the entry's list index as its id, then
 * saves the count in player preferences. Clearing empties the list and cancels and clears the
 * plugin's notifications.
 */
using System.Collections.Generic;
using UnityEngine;

public class NotificationManager : MonoBehaviour {

    //=========== Struct
    public struct NotificationData {
		public string buildingName;
		public int type;
		public int timeSeconds;
		public NotificationData (int type,int timeSeconds,string buildingName){
			this.type = type;
			this.timeSeconds = timeSeconds;
			this.buildingName = buildingName;
		}	
	}

	public enum Type {
		TROOPS_READY,
		BUILDING_UPGRADED,
		COME_BACK,
		KING_READY,
		QUEEN_READY,
		SHIELD_RUN_OUT
	}


	/// <summary>
	/// Each entry stores a Type value as an int, and its position becomes its notification id.
	/// </summary>
	public List<NotificationData> listNotifications = new List<NotificationData>();

	public void AddNotification (int type, int timeSeconds, string buildingName = null){
		listNotifications.Add (new NotificationData(type,timeSeconds,buildingName));
	}

	public void ClearNotification(){
		listNotifications.Clear ();
		MyAndroidPlugins.CancelAllLocalNotifications();
		MyAndroidPlugins.ClearAllNotifications();
	}

    private string GetNotificationString(int type, string buildingName) {
        // Only building upgrades insert the building name, set as a UI variable that the string
        // processor reads; other types use a plain localized key.
        if (type == (int)Type.BUILDING_UPGRADED) {
            UIVariables.AddVar("name", buildingName);
            return StringProcessor.GetProcessString("Notification_" + ((Type)type).ToString().ToUpper());
        } else {
            return Localization.instance.Get("Notification_" + ((Type)type).ToString().ToUpper());
        }
    }

	public void SetupNotifications(){
		// This is appended on every call, so calling setup again without clearing first adds
		// another come-back entry.
		AddNotification ((int)Type.COME_BACK, GameConstants.COME_BACK_NOTIFICATION_DURATION, null);
		
		Debug.Log ("+++++++++ Call Notification ++++++++++");
		for (int i = 0; i < listNotifications.Count; i++) {
            MyAndroidPlugins.SendNotification(i,//id
				listNotifications[i].timeSeconds,//delay
				MyAndroidPlugins.GetAppName(),
				GetNotificationString(listNotifications[i].type, listNotifications[i].buildingName),
				new Color32(51, 204, 255, 255), 
				true, //vibrate
				true, //sound
				true, //light
				"app_icon");//small icon name
		}
		
		// Records how many ids, from 0 to count minus one, were scheduled.
		PlayerPrefs.SetInt (MyAndroidPlugins.PP_KEY_NOTIFICATION_COUNT, listNotifications.Count);
		PlayerPrefs.Save ();
	}
}
