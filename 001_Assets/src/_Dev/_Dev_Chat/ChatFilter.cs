/*
 * Masks listed words in chat text with asterisks of the same length, using one English and one
 * Arabic word list that Init loads into static lists. Init must run before Exec, or nothing is
 * masked. Exec lowercases the input and strips punctuation and spaces, remembering where each one
 * was. It then masks English words among the printable ASCII characters and Arabic words among the
 * Arabic-block characters. Every removed character is put back at its recorded index, so the text
 * keeps its length and order except for case.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChatFilter {

    private static List<string> englishWords = new List<string>();
    private static List<string> arabicWords = new List<string>();
    private static string[] specialChars = { "~", "`", "!", "@", "#", "$", "%", "^", "&", "*", "(", ")", "-", "_",
                    "+", "=", " ", ";", ",", "'", "\"", "<", ">", "?", "/" };
    
    /// <summary>
    /// Appends to the static lists on every call. A blank line becomes an empty entry, which Exec
    /// skips.
    /// </summary>
    public static void Init()
    {
        string fileContents = TextFileManager.LoadFromFile("EnglishFilterWords");
        string temp = null;
        
        // Splitting on '\n' and then removing '\r' handles both Unix and Windows line endings.
        // Spaces are also removed, so a listed phrase matches its unspaced form.
        string[] wordList = fileContents.Split("\n"[0]);
        
        for (int i = 0; i < wordList.Length; i++)
        {
            temp = wordList[i].Replace(" ", string.Empty);
            englishWords.Add(temp.Replace("\r" , string.Empty));
        }
        
        fileContents = TextFileManager.LoadFromFile("ArabFilterWords");

        temp = null;
        
        wordList = fileContents.Split("\n"[0]);
        
        for (int i = 0; i < wordList.Length; i++)
        {
            temp = wordList[i].Replace(" ", string.Empty);
            arabicWords.Add(temp.Replace("\r" , string.Empty));
        }
    }
    
    /// <summary>
    /// Returns one '*' per character, so a masked word keeps its length and later reinsertion
    /// indices stay valid. A length of zero gives an empty string.
    /// </summary>
    private static string GetReplacedText(int length)
    {
        string temp = string.Empty;
        
        for (var i = 0; i < length; i++)
        {
            temp += "*";
        }
        
        return temp;
    }
    
    /// <summary>
    /// Checks if user input word is in the filter list
    /// </summary>
    /// <returns>If in word filter changes to ****</returns>
    /// <param name="input">User inputted text</param>
    public static string Exec(string input, bool isForName = false)
    {
        var temp = input.ToLower();
        
        var result = string.Empty;
        
        Dictionary<int, string> excludedSpecialChars = new Dictionary<int, string>();
        // Indices here refer to the lowercased input, before anything is removed.
        for(int i = 0; i < temp.Length; i++)
        {
            for(int j = 0; j < specialChars.Length; j++)
            {
                if(temp[i].ToString() == specialChars[j])
                {
                    excludedSpecialChars.Add(i, temp[i].ToString());
                    break;
                }
            }
        }
        
        for(int i = 0; i < specialChars.Length; i++)
        {
            temp = temp.Replace(specialChars[i], string.Empty);
        }

        Dictionary<int, string> excludedChars = new Dictionary<int, string>();
        // Indices refer to the string after special characters were stripped. Only codes 33 to 126
        // are kept for English matching.
        for (int i = 0; i < temp.Length; i++)
        {
            if(((int)temp[i]) >= 33 && ((int)temp[i]) <= 126)
            {
                result += temp[i].ToString();
            }
            else
            {
                excludedChars.Add(i, temp[i].ToString());
            }
        }
        for (int i = 0; i < englishWords.Count; i++)
        {
            if(englishWords[i] != string.Empty)
            {
                // Because spaces are stripped first, matches can span word boundaries. For
                // example, "hi there!" becomes "hithere"; if "the" is listed it becomes "hi***re",
                // and the space and "!" are put back to give "hi ***re!".
                result = result.Replace(englishWords[i], GetReplacedText(englishWords[i].Length));
            }
            
            // '*' was stripped as a special character, so any asterisk here must come from a
            // match, and names are rejected as empty.
            if(isForName && result.Contains("*"))
            {
                return string.Empty;
            }
        }

        foreach(KeyValuePair<int, string> excml in excludedChars)
        {
            result = result.Insert(excml.Key, excml.Value);
        }
        
        temp = (string) result.Clone();
        result = string.Empty;
        
        Dictionary<int, string> excludedChars2 = new Dictionary<int, string>();
        for (int i = 0; i < temp.Length; i++)
        {
            // Range 1536 to 1791 is the Unicode Arabic block, U+0600 to U+06FF.
            if(((int)temp[i]) >= 1536 && ((int)temp[i]) <= 1791)
            {
                result += temp[i].ToString();
            }
            else
            {
                excludedChars2.Add(i, temp[i].ToString());
            }
        }
        for (int i = 0; i < arabicWords.Count; i++)
        {
            if(arabicWords[i] != string.Empty)
            {
                result = result.Replace(arabicWords[i], GetReplacedText(arabicWords[i].Length));
            }
            
            if(isForName && result.Contains("*"))
            {
                return string.Empty;
            }
        }

        foreach(KeyValuePair<int, string> excml in excludedChars2)
        {
            result = result.Insert(excml.Key, excml.Value);
        }
        
        // Restored last, since their indices refer to the full lowercased input.
        foreach(KeyValuePair<int, string> excml in excludedSpecialChars)
        {
            result = result.Insert(excml.Key, excml.Value);
        }
        
        return result;
    }
}
