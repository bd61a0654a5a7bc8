/*
 * Compresses a string with LZW and restores it. Text is first turned into UTF-8 bytes held one per
 * char (0–255). Sequences seen so far get codes from 256 up to char.MaxValue, and each code is
 * written as one char. Decompress rebuilds the same table step by step and then decodes the bytes
 * back as UTF-8.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class LZWCompression {

	public static string Compress(string input) {
		input = Encoding.GetEncoding(28591).GetString(Encoding.UTF8.GetBytes(input)); // one char a byte, so no char is taken for a code
		Dictionary<string, int> encoder = new Dictionary<string, int>();
		
		string inputString = string.Empty;
		
		// An empty input makes Substring throw.
		string minString = input.Substring(0,1);
		
		char charCode; // temp value,  char-0, char-1,......., char-255
		int zipIndex = 256; // the initial value for unzipping char index
		
		for (int i = 1; i < input.Length; i++) {
			charCode = input[i];
			
			if (encoder.ContainsKey(minString+charCode.ToString()))
				minString += charCode.ToString();
			else {
				// Single chars are written as themselves and longer runs as their code; "ABAB"
				// gives "A", "B", then (char)256 for "AB".
				inputString += minString.Length > 1 ? ((char)encoder[minString]).ToString() : minString[0].ToString();
				if (zipIndex <= char.MaxValue)
					encoder.Add(minString+charCode.ToString(),zipIndex++);
				minString = charCode.ToString();
			}
		}
		
		inputString += minString.Length > 1 ? ((char)encoder[minString]).ToString() : minString[0].ToString();
		
		encoder.Clear(); encoder = null;
		return inputString;
	}
	
	public static string Decompress(string input){
		Dictionary<int,string> decoder = new Dictionary<int, string>();
		
		int zipIndex = 256;
		char charCode = input[0];
        string minString = string.Empty;
        string charStr = input[0].ToString();
		string outputString = input[0].ToString();
        for (int i = 1; i < input.Length; i++)
        {
            char code = input[i];
            
            if (code < 256)
            {
                minString = input[i].ToString();
            }
            else
            {
                // An unknown code is the entry about to be added, so it equals the previous string
                // plus its own first char.
                minString = decoder.ContainsKey(code) ? decoder[code] : charStr + charCode.ToString();
            }
            
           outputString += minString;
            charCode = minString[0];
            // Entries are added with the same cap and order as in Compress, so codes match.
            if (zipIndex <= char.MaxValue)
                decoder.Add(zipIndex++, charStr + charCode.ToString());
            
            charStr = minString;
        }
		
		decoder.Clear(); decoder = null;
		return Encoding.UTF8.GetString(Encoding.GetEncoding(28591).GetBytes(outputString));
	}
}
