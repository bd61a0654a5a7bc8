/*
 * Starts one analytics session per run. The static flag in Global stops any later Start calls, and
 * the key is picked by the production flag and the ServerConfig market.
 */
using UnityEngine;
using Prime31;


public class FlurryManager : MonoBehaviour
{
	void Start() {
        if (Global.isFlurryStarted)
            return;
        Global.isFlurryStarted = true;
        if (ServerConfig.Instance == null)
            ServerConfig.Init();
		
		// Markets other than "ar" and "en" start no session, though the flag is already set.
		if(!Global.isProd) {
			if(ServerConfig.Instance.GetMarket() == "ar")
			{
				FlurryAnalytics.startSession( "YOUR_FLURRY_DEV_API_KEY", false );
			}
			else if(ServerConfig.Instance.GetMarket() == "en")
			{
				FlurryAnalytics.startSession( "YOUR_FLURRY_DEV_API_KEY", false );
			}
		}
		else
		{
			if(ServerConfig.Instance.GetMarket() == "ar")
			{
				FlurryAnalytics.startSession( "YOUR_FLURRY_PROD_API_KEY", false );
			}
			else if(ServerConfig.Instance.GetMarket() == "en")
			{
				FlurryAnalytics.startSession( "YOUR_FLURRY_PROD_API_KEY", false );
			}
		}
	}
}
