/*
 * Holds the shared name-to-text table that StringProcessor uses to fill ~name~ tokens. It also
 * offers an instance that is found in the scene, or else created and kept across scene loads, on
 * first access.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIVariables : MonoBehaviour {

   public static Dictionary<string, string> vars = new Dictionary<string, string>();
   
	public static UIVariables mInstance;
	
	public static UIVariables instance
	{
	   get
	   {
	      if(mInstance == null)
	      {
	         mInstance = FindObjectOfType(typeof(UIVariables)) as UIVariables;
	        
	         if(mInstance == null)
	         {
	            GameObject obj = new GameObject("_UIVariables");
	            DontDestroyOnLoad(obj);
	            mInstance = obj.AddComponent<UIVariables>();
	         }
	      }
	      return mInstance;
	   }
	}

    // Use this for initialization
    void Start ()
    {
	    // Seeds one entry when the component starts.
	    vars["damagePerSec"] = "270+10w";
    }
    
    public static void AddVar(string key, string Value)
    {
        // Adds a new key or overwrites an existing one, so a repeated key keeps the latest value.
        if (!vars.ContainsKey(key))
        {
            vars.Add(key,Value);
        }
        else
        {
            vars[key] = Value;
        }
    }
}
