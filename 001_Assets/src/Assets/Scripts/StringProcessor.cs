/*
 * Builds display text from localization keys. Each ~name~ token in the localized string is filled
 * from the shared UIVariables.vars table or from name and value arrays the caller passes, and the
 * result then goes through Arabic handling. The instance methods write into the UILabel on the
 * same object. They cache the localized string and the Arabic check per key, so repeat calls with
 * the same key skip the lookup. The static methods return the result and share the processed and
 * unprocessed fields across calls.
 */
using System.Text.RegularExpressions;
using UnityEngine;

public class StringProcessor : MonoBehaviour
{
   string locKey = string.Empty;
   string localizeString = string.Empty;
   string tempString = string.Empty;
   /// <summary>
   /// Cached result of the Arabic-character check for the current key; checkedArab says whether it
   /// is valid yet.
   /// </summary>
   bool hasArabic = true;
   bool checkedArab = false;
   
	public string[] vars;
	
	static string processed;
	static string unprocessed;
   UILabel label;
	
	//ready for localize UI
	public void ProcessString(string localizationKey)
	{
    	if(label == null) label = GetComponent<UILabel>();

		//if key is new
		if(locKey != localizationKey)
		{
			locKey = localizationKey;
			localizeString = string.Empty;
			checkedArab = false;		
		}
		
		//first time get
		if(localizeString == string.Empty)
		{
			localizeString = GetPureString(localizationKey);
		}

		// The pattern matches a ~, a word starting at a word boundary and a closing ~, as in
		// ~damagePerSec~. ReplaceVar looks up the captured name.
		tempString = Regex.Replace(localizeString, @"\~\b(\w+)\~", ReplaceVar);

		// With Arabic selected, the text always goes through RevertSpecialWordArabic. In other
		// languages it does so only when it holds Arabic characters, and that is checked once per
		// key, on the first substituted text.
		if(Localization.instance.currentLanguage == "Arab")
		{
			tempString = Utils.RevertSpecialWordArabic(tempString);
		}
		else
		{
			if(!checkedArab)
			{
				checkedArab = true;
				hasArabic = Utils.HasArabicCharacters(tempString);
			}

			if(hasArabic)
			{
				tempString = Utils.RevertSpecialWordArabic(tempString);
			}
		}

		label.text = tempString;
	}

   public void ProcessString(string localizationKey, string[] values)
	{
          if (label == null) label = GetComponent<UILabel>();

		//if key is new
		if (locKey != localizationKey)
		{
			locKey = localizationKey;
			localizeString = string.Empty;
			checkedArab = false;
		}

		//first time get
		if (localizeString == string.Empty)
		{
			localizeString = GetPureString(localizationKey);
		}

        tempString = string.Copy(localizeString);

		// Each name in vars is paired by index with values, so values needs at least vars.Length
		// entries.
		for (int i = 0; i < vars.Length; i++)
		{
			tempString = tempString.Replace("~" + vars[i] + "~", (string)values[i]);
		}

		if (Localization.instance.currentLanguage == "Arab")
		{
			tempString = Utils.RevertSpecialWordArabic(tempString);
		}
		else
		{
			if (!checkedArab)
			{
				checkedArab = true;
				hasArabic = Utils.HasArabicCharacters(tempString);
			}

			if (hasArabic)
			{
				tempString = Utils.RevertSpecialWordArabic(tempString);
			}
		}

		label.text = tempString;
	}

   private static string ReplaceVar(Match match)
   {
      if(UIVariables.vars.ContainsKey(match.Groups[1].Value))
      {
         return UIVariables.vars[match.Groups[1].Value];
      }
      else
      {
         Debug.LogError("String processor - Cant find key " + match.Groups[1].Value);
         // A missing name is logged, and null is returned for that match.
         return null;
      }
   }
	
	
	//common function
	
	//get pure string only localization
	public static string GetPureString(string localizationKey)
	{
		if (localizationKey != null)
		{
	   		return Localization.instance.Get (localizationKey, true);
		}

		// A null key yields an empty string without a lookup.
		return string.Empty;
	}
	
	//get string from key with set up ~ ~ variables
	public static string GetProcessString(string localizationKey, bool shouldCheckArab = true)
	{
		unprocessed = string.Empty;
		if (localizationKey != null)
		{
			unprocessed = Localization.instance.Get (localizationKey, true);
		}

		processed = string.Empty;

		if(Localization.instance.currentLanguage == "Arab")
		{
			processed = Regex.Replace(unprocessed, @"\~\b(\w+)\~", ReplaceVar);
			if (shouldCheckArab)
                processed = Utils.RevertSpecialWordArabic(processed);
		}
		else
		{
			processed = Regex.Replace(unprocessed, @"\~\b(\w+)\~", ReplaceVar);

			// Passing false for shouldCheckArab skips the Arabic step in both language branches.
			if(Utils.HasArabicCharacters(processed) && shouldCheckArab)
            {
                processed = Utils.RevertSpecialWordArabic(processed);
            }
        }

		return processed;
	}
    //get string from key with set up ~ ~ variables
    public static string GetProcessString(string localizationKey, string[] variables, string[] values)
    {
		unprocessed = string.Empty;
		if (localizationKey != null)
		{
			unprocessed = Localization.instance.Get (localizationKey, true);
		}

		processed = string.Empty;

		if(Localization.instance.currentLanguage == "Arab")
		{
			processed = unprocessed;
			for (int i = 0; i < variables.Length; i++)
			{
				processed = processed.Replace("~" + variables[i] + "~", (string)values[i]);
			}	
        	// In this branch only the whole result is reverted, after all values are inserted.
        	processed = Utils.RevertSpecialWordArabic(processed);
		}
		else
		{
            processed = unprocessed;
            
            // Each value holding Arabic characters is fixed with ArabicFixer before insertion. The
            // fixed text is written back into the caller's values array.
            for(int i = 0; i < values.Length; i++)
            {
                if(Utils.HasArabicCharacters(values[i]))
                {
                   values[i] = ArabicSupport.ArabicFixer.Fix(values[i], true, true);
                }
            }
            for (int i = 0; i < variables.Length; i++)
            {
                processed = processed.Replace("~" + variables[i] + "~", (string)values[i]);
			}			
		}

		return processed;
	}	
}
