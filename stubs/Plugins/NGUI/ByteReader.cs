// Replacement for NGUI's ByteReader: reads text line by line and a "key = value" dictionary out of it.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ByteReader
{
	byte[] mBuffer;
	int mOffset = 0;

	public ByteReader(byte[] bytes)
	{
		mBuffer = bytes;
	}

	public ByteReader(TextAsset asset)
	{
		mBuffer = asset.bytes;
	}

	public bool canRead { get { return mBuffer != null && mOffset < mBuffer.Length; } }

	// The next line without its line break, or null at the end.
	public string ReadLine()
	{
		if (!canRead) return null;
		int max = mBuffer.Length;
		// Skip a byte order mark at the start.
		if (mOffset == 0 && max >= 3 && mBuffer[0] == 0xEF && mBuffer[1] == 0xBB && mBuffer[2] == 0xBF) mOffset = 3;
		int end = mOffset;
		while (end < max && mBuffer[end] != (byte)'\n' && mBuffer[end] != (byte)'\r') ++end;
		string line = Encoding.UTF8.GetString(mBuffer, mOffset, end - mOffset);
		if (end < max && mBuffer[end] == (byte)'\r') ++end;
		if (end < max && mBuffer[end] == (byte)'\n') ++end;
		mOffset = end;
		return line;
	}

	// Lines of "key = value"; lines starting with "//" are comments; "\n" in a value is a line break.
	public Dictionary<string, string> ReadDictionary()
	{
		Dictionary<string, string> dict = new Dictionary<string, string>();
		char[] separator = new char[] { '=' };
		while (canRead)
		{
			string line = ReadLine();
			if (line == null) break;
			if (line.StartsWith("//")) continue;
			string[] split = line.Split(separator, 2, StringSplitOptions.RemoveEmptyEntries);
			if (split.Length == 2)
			{
				string key = split[0].Trim();
				string val = split[1].Trim().Replace("\\n", "\n");
				dict[key] = val;
			}
		}
		return dict;
	}
}
