/*
 * Relays an alert button title to subscribers of the static alertButtonClickedEvent.
 */
using System;
using UnityEngine;

public class CustomAlertManager : MonoBehaviour
{
	public static event Action<string> alertButtonClickedEvent;

	public void alertViewClickedButton(string buttonTitle)
	{
		if (alertButtonClickedEvent != null) {
			alertButtonClickedEvent(buttonTitle);
		}
	}
}
