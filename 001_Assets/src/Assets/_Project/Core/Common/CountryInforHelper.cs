/*
 * Requests country information as JSON, optionally for a given IP, and a coroutine polls the
 * request each frame until it finishes or requestTimeout seconds pass. The parsed result, or null,
 * goes into the static lastRequestResult and is sent to eventTarget's eventHandler method.
 */
using UnityEngine;
using System.Collections;
using Boomlagoon.JSON;

public class CountryInforHelper : MonoBehaviour
{

	private WWW webRequest;
	private float requestStart;

	public float requestTimeout = 3f;
	public GameObject eventTarget;
	public string eventHandler = "OnRequestCompleted";

	public static JSONObject lastRequestResult {
		get;
		private set;
	}

	public void GetCountryInfor( string ip = null )
	{
		// Calls made while webRequest is already set are ignored.
		if ( this.webRequest == null )
		{
			string url = ServerConfig.GetSetting( "countryInfoUrl", "http://www.geoplugin.net/json.gp" );
			this.webRequest = new WWW( string.IsNullOrEmpty( ip ) ? url : string.Format( url + "?ip={0}", ip ) );
			
			this.requestStart = Time.time;
			
			StartCoroutine( this.WebRequestCoroutine() );
		}
	}
	
	private IEnumerator WebRequestCoroutine()
	{
		if ( this.webRequest != null )
		{
			
			while( !this.webRequest.isDone && Time.time - this.requestStart < this.requestTimeout )
			{
				yield return null;
				
			}
			
			// On timeout isDone is still false, so the result is null.
			lastRequestResult = this.webRequest.isDone && this.webRequest.error == null ? JSONObject.Parse( this.webRequest.text ) : null;

			if (this.eventTarget != null)
				this.eventTarget.SendMessage( this.eventHandler, lastRequestResult,  SendMessageOptions.DontRequireReceiver );
		}
	}

	void OnRequestCompleted(JSONObject result)
	{
	}
}
