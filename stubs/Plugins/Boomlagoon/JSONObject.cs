// Replacement for Boomlagoon JSON: JSONObject, JSONArray and JSONValue with a real parser and writer, plus the game's own getters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Boomlagoon.JSON
{
	public enum JSONValueType
	{
		String,
		Number,
		Object,
		Array,
		Boolean,
		Null
	}

	public class JSONValue
	{
		public JSONValueType Type { get; private set; }
		public string Str { get; set; }
		public double Number { get; set; }
		public JSONObject Obj { get; set; }
		public JSONArray Array { get; set; }
		public bool Boolean { get; set; }

		public JSONValue(JSONValueType type)
		{
			Type = type;
		}

		public JSONValue(string str)
		{
			Type = JSONValueType.String;
			Str = str;
		}

		public JSONValue(double number)
		{
			Type = JSONValueType.Number;
			Number = number;
		}

		public JSONValue(JSONObject obj)
		{
			if (obj == null)
			{
				Type = JSONValueType.Null;
			}
			else
			{
				Type = JSONValueType.Object;
				Obj = obj;
			}
		}

		public JSONValue(JSONArray array)
		{
			Type = JSONValueType.Array;
			Array = array;
		}

		public JSONValue(bool boolean)
		{
			Type = JSONValueType.Boolean;
			Boolean = boolean;
		}

		// Deep copy.
		public JSONValue(JSONValue value)
		{
			Type = value.Type;
			switch (Type)
			{
				case JSONValueType.String:
					Str = value.Str;
					break;
				case JSONValueType.Boolean:
					Boolean = value.Boolean;
					break;
				case JSONValueType.Number:
					Number = value.Number;
					break;
				case JSONValueType.Object:
					if (value.Obj != null)
					{
						Obj = new JSONObject(value.Obj);
					}
					break;
				case JSONValueType.Array:
					Array = new JSONArray(value.Array);
					break;
			}
		}

		public JSONValue this[string key]
		{
			get { return Obj == null ? null : Obj[key]; }
			set { Obj[key] = value; }
		}

		public JSONValue this[int index]
		{
			get { return Array == null ? null : Array[index]; }
			set { Array[index] = value; }
		}

		public static implicit operator JSONValue(string str)
		{
			return new JSONValue(str);
		}

		public static implicit operator JSONValue(double number)
		{
			return new JSONValue(number);
		}

		public static implicit operator JSONValue(JSONObject obj)
		{
			return new JSONValue(obj);
		}

		public static implicit operator JSONValue(JSONArray array)
		{
			return new JSONValue(array);
		}

		public static implicit operator JSONValue(bool boolean)
		{
			return new JSONValue(boolean);
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		internal void Write(StringBuilder sb)
		{
			switch (Type)
			{
				case JSONValueType.Object:
					if (Obj == null)
					{
						sb.Append("null");
					}
					else
					{
						Obj.Write(sb);
					}
					break;
				case JSONValueType.Array:
					if (Array == null)
					{
						sb.Append("null");
					}
					else
					{
						Array.Write(sb);
					}
					break;
				case JSONValueType.Boolean:
					sb.Append(Boolean ? "true" : "false");
					break;
				case JSONValueType.Number:
					sb.Append(JSONText.Number(Number));
					break;
				case JSONValueType.String:
					JSONText.Quote(sb, Str);
					break;
				default:
					sb.Append("null");
					break;
			}
		}
	}

	public class JSONArray : IEnumerable<JSONValue>
	{
		private readonly List<JSONValue> values = new List<JSONValue>();

		public JSONArray()
		{
		}

		// Deep copy.
		public JSONArray(JSONArray array)
		{
			if (array == null)
			{
				return;
			}
			foreach (JSONValue value in array.values)
			{
				values.Add(value == null ? null : new JSONValue(value));
			}
		}

		public JSONArray(int[] array)
		{
			if (array == null)
			{
				return;
			}
			foreach (int value in array)
			{
				values.Add(new JSONValue(value));
			}
		}

		public JSONArray(string[] array)
		{
			if (array == null)
			{
				return;
			}
			foreach (string value in array)
			{
				values.Add(new JSONValue(value));
			}
		}

		public void Add(JSONValue value)
		{
			values.Add(value);
		}

		public JSONValue this[int index]
		{
			get { return values[index]; }
			set { values[index] = value; }
		}

		public int Length
		{
			get { return values.Count; }
		}

		public void Remove(int index)
		{
			if (index >= 0 && index < values.Count)
			{
				values.RemoveAt(index);
			}
		}

		public void Clear()
		{
			values.Clear();
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		internal void Write(StringBuilder sb)
		{
			sb.Append('[');
			for (int i = 0; i < values.Count; i++)
			{
				if (i > 0)
				{
					sb.Append(',');
				}
				if (values[i] == null)
				{
					sb.Append("null");
				}
				else
				{
					values[i].Write(sb);
				}
			}
			sb.Append(']');
		}

		public IEnumerator<JSONValue> GetEnumerator()
		{
			return values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return values.GetEnumerator();
		}

		// Returns null when the text is not a JSON array.
		public static JSONArray Parse(string jsonString)
		{
			JSONValue value = JSONText.Parse(jsonString);
			return value != null && value.Type == JSONValueType.Array ? value.Array : null;
		}
	}

	public class JSONObject : IEnumerable<KeyValuePair<string, JSONValue>>
	{
		private readonly Dictionary<string, JSONValue> values = new Dictionary<string, JSONValue>();

		public JSONObject()
		{
		}

		// Deep copy.
		public JSONObject(JSONObject other)
		{
			if (other == null)
			{
				return;
			}
			foreach (KeyValuePair<string, JSONValue> pair in other.values)
			{
				values[pair.Key] = pair.Value == null ? null : new JSONValue(pair.Value);
			}
		}

		public bool ContainsKey(string key)
		{
			return values.ContainsKey(key);
		}

		public JSONValue GetValue(string key)
		{
			JSONValue value;
			values.TryGetValue(key, out value);
			return value;
		}

		public string GetString(string key)
		{
			JSONValue value = GetValue(key);
			if (value == null)
			{
				return string.Empty;
			}
			return value.Str;
		}

		public double GetNumber(string key)
		{
			JSONValue value = GetValue(key);
			if (value == null)
			{
				return double.NaN;
			}
			return value.Number;
		}

		public JSONObject GetObject(string key)
		{
			JSONValue value = GetValue(key);
			if (value == null)
			{
				return null;
			}
			return value.Obj;
		}

		public bool GetBoolean(string key)
		{
			JSONValue value = GetValue(key);
			if (value == null)
			{
				return false;
			}
			return value.Boolean;
		}

		public JSONArray GetArray(string key)
		{
			JSONValue value = GetValue(key);
			if (value == null)
			{
				return null;
			}
			return value.Array;
		}

		// The game's own getters: 0 when the key is missing; a number written as text is read too.
		public int GetInt(string key)
		{
			return (int)GetDouble(key);
		}

		public long GetLong(string key)
		{
			return (long)GetDouble(key);
		}

		public float GetFloat(string key)
		{
			return (float)GetDouble(key);
		}

		public int[] GetIntArray(string key)
		{
			JSONArray array = GetArray(key);
			if (array == null)
			{
				return null;
			}
			int[] result = new int[array.Length];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = (int)JSONText.ToDouble(array[i]);
			}
			return result;
		}

		private double GetDouble(string key)
		{
			return JSONText.ToDouble(GetValue(key));
		}

		public JSONValue this[string key]
		{
			get { return GetValue(key); }
			set { values[key] = value; }
		}

		public void Add(string key, JSONValue value)
		{
			values[key] = value;
		}

		public void Add(KeyValuePair<string, JSONValue> pair)
		{
			values[pair.Key] = pair.Value;
		}

		public void Remove(string key)
		{
			values.Remove(key);
		}

		public void Clear()
		{
			values.Clear();
		}

		// Returns null when the text is not a JSON object.
		public static JSONObject Parse(string jsonString)
		{
			JSONValue value = JSONText.Parse(jsonString);
			return value != null && value.Type == JSONValueType.Object ? value.Obj : null;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		internal void Write(StringBuilder sb)
		{
			sb.Append('{');
			bool first = true;
			foreach (KeyValuePair<string, JSONValue> pair in values)
			{
				if (!first)
				{
					sb.Append(',');
				}
				first = false;
				JSONText.Quote(sb, pair.Key);
				sb.Append(':');
				if (pair.Value == null)
				{
					sb.Append("null");
				}
				else
				{
					pair.Value.Write(sb);
				}
			}
			sb.Append('}');
		}

		public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator()
		{
			return values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return values.GetEnumerator();
		}
	}

	// Reading and writing. As in Boomlagoon, the text of a string is kept as written between its quotes, escapes
	// included, and written back the same way: the game escapes and unescapes chat text itself (ClanMessage), so the
	// System.Text.Json reader, which unescapes, does not fit here.
	internal static class JSONText
	{
		public static JSONValue Parse(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			int position = 0;
			SkipWhitespace(text, ref position);
			return ParseValue(text, ref position);
		}

		private static void SkipWhitespace(string text, ref int position)
		{
			while (position < text.Length && char.IsWhiteSpace(text[position]))
			{
				position++;
			}
		}

		// Returns null on bad input; position ends after the value.
		private static JSONValue ParseValue(string text, ref int position)
		{
			if (position >= text.Length)
			{
				return null;
			}
			char c = text[position];
			if (c == '{')
			{
				return ParseObject(text, ref position);
			}
			if (c == '[')
			{
				return ParseArray(text, ref position);
			}
			if (c == '"')
			{
				string str = ParseString(text, ref position);
				return str == null ? null : new JSONValue(str);
			}
			if (Matches(text, position, "true"))
			{
				position += 4;
				return new JSONValue(true);
			}
			if (Matches(text, position, "false"))
			{
				position += 5;
				return new JSONValue(false);
			}
			if (Matches(text, position, "null"))
			{
				position += 4;
				return new JSONValue(JSONValueType.Null);
			}
			int start = position;
			while (position < text.Length && "0123456789+-.eE".IndexOf(text[position]) >= 0)
			{
				position++;
			}
			double number;
			if (position == start || !double.TryParse(text.Substring(start, position - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			{
				return null;
			}
			return new JSONValue(number);
		}

		private static bool Matches(string text, int position, string word)
		{
			return string.CompareOrdinal(text, position, word, 0, word.Length) == 0;
		}

		private static JSONValue ParseObject(string text, ref int position)
		{
			JSONObject obj = new JSONObject();
			position++;
			SkipWhitespace(text, ref position);
			if (position < text.Length && text[position] == '}')
			{
				position++;
				return new JSONValue(obj);
			}
			while (position < text.Length)
			{
				string key = ParseString(text, ref position);
				if (key == null)
				{
					return null;
				}
				SkipWhitespace(text, ref position);
				if (position >= text.Length || text[position] != ':')
				{
					return null;
				}
				position++;
				SkipWhitespace(text, ref position);
				JSONValue value = ParseValue(text, ref position);
				if (value == null)
				{
					return null;
				}
				obj.Add(key, value);
				SkipWhitespace(text, ref position);
				if (position >= text.Length)
				{
					return null;
				}
				if (text[position] == '}')
				{
					position++;
					return new JSONValue(obj);
				}
				if (text[position] != ',')
				{
					return null;
				}
				position++;
				SkipWhitespace(text, ref position);
			}
			return null;
		}

		private static JSONValue ParseArray(string text, ref int position)
		{
			JSONArray array = new JSONArray();
			position++;
			SkipWhitespace(text, ref position);
			if (position < text.Length && text[position] == ']')
			{
				position++;
				return new JSONValue(array);
			}
			while (position < text.Length)
			{
				JSONValue value = ParseValue(text, ref position);
				if (value == null)
				{
					return null;
				}
				array.Add(value);
				SkipWhitespace(text, ref position);
				if (position >= text.Length)
				{
					return null;
				}
				if (text[position] == ']')
				{
					position++;
					return new JSONValue(array);
				}
				if (text[position] != ',')
				{
					return null;
				}
				position++;
				SkipWhitespace(text, ref position);
			}
			return null;
		}

		// The text between the quotes as written; a quote after an odd number of backslashes belongs to the text.
		private static string ParseString(string text, ref int position)
		{
			if (position >= text.Length || text[position] != '"')
			{
				return null;
			}
			int start = position + 1;
			int end = start;
			while (end < text.Length)
			{
				if (text[end] == '\\')
				{
					end += 2;
					continue;
				}
				if (text[end] == '"')
				{
					position = end + 1;
					return text.Substring(start, end - start);
				}
				end++;
			}
			return null;
		}

		public static double ToDouble(JSONValue value)
		{
			if (value == null)
			{
				return 0;
			}
			switch (value.Type)
			{
				case JSONValueType.Number:
					return value.Number;
				case JSONValueType.Boolean:
					return value.Boolean ? 1 : 0;
				case JSONValueType.String:
					double number;
					if (double.TryParse(value.Str, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
					{
						return number;
					}
					return 0;
				default:
					return 0;
			}
		}

		public static string Number(double number)
		{
			if (double.IsNaN(number) || double.IsInfinity(number))
			{
				return "null";
			}
			return number.ToString("R", CultureInfo.InvariantCulture);
		}

		public static void Quote(StringBuilder sb, string text)
		{
			sb.Append('"').Append(text).Append('"');
		}
	}
}
