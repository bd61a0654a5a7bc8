/*
 * Saves a text state to StateData.txt with an integrity suffix and checks that suffix on load.
 * SaveData appends '@' and the Utils.Md5Sum of secureKey plus the text, then LZW-compresses the
 * result. LoadData reverses these steps and logs whether the suffix still matches.
 */
using UnityEngine;
using System;

public class SaveFileMager
{
    private static string fileName = "StateData.txt";
    private static string secureKey = "SECURE_KEY_PLACEHOLDER";


    public static void SaveData(string dataStr)
    {
        TextFileManager.SaveToFile(fileName, LZWCompression.Compress(dataStr + "@" + Utils.Md5Sum(secureKey + dataStr)));
               
    }

    public static void LoadData()
    {
        string str = TextFileManager.LoadFromFile(fileName);
        if(str != string.Empty)
        {
            try
            {
                str = LZWCompression.Decompress(str);

                // The split happens at every '@', so the check compares the text before the first
                // '@' with the piece after it.
                string[] strLst = str.Split('@');
                if (strLst.Length > 1)
                {
                    str = strLst[0];
                    if (strLst[1] == Utils.Md5Sum(secureKey + str))
                    {
                    }
                    else
                    {
                        UnityEngine.Debug.Log("original file is modified");
                    }
                    UnityEngine.Debug.Log("load data " + str);
                }
                
            }
            catch (System.Exception)
            {
                UnityEngine.Debug.Log("original file is modified");
            }


           
        }
    }
}
