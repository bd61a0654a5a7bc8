// Replacement for the SmartFox client's SFSObject and SFSArray: typed key/value and list holders that nest, with their JSON form.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
	public enum SFSDataType
	{
		NULL = 0,
		BOOL = 1,
		BYTE = 2,
		SHORT = 3,
		INT = 4,
		LONG = 5,
		FLOAT = 6,
		DOUBLE = 7,
		UTF_STRING = 8,
		BOOL_ARRAY = 9,
		BYTE_ARRAY = 10,
		SHORT_ARRAY = 11,
		INT_ARRAY = 12,
		LONG_ARRAY = 13,
		FLOAT_ARRAY = 14,
		DOUBLE_ARRAY = 15,
		UTF_STRING_ARRAY = 16,
		SFS_ARRAY = 17,
		SFS_OBJECT = 18,
		CLASS = 19,
		TEXT = 20
	}

	// A value with its SmartFox type.
	public class SFSDataWrapper
	{
		private readonly int type;
		private readonly object data;

		public SFSDataWrapper(int type, object data)
		{
			this.type = type;
			this.data = data;
		}

		public SFSDataWrapper(SFSDataType type, object data) : this((int)type, data)
		{
		}

		public int Type
		{
			get { return type; }
		}

		public object Data
		{
			get { return data; }
		}
	}

	public interface ISFSObject
	{
		bool IsNull(string key);
		bool ContainsKey(string key);
		string[] GetKeys();
		int Size();
		string ToJson();
		SFSDataWrapper GetData(string key);

		bool GetBool(string key);
		int GetInt(string key);
		long GetLong(string key);
		float GetFloat(string key);
		string GetUtfString(string key);
		ByteArray GetByteArray(string key);
		int[] GetIntArray(string key);
		ISFSArray GetSFSArray(string key);
		ISFSObject GetSFSObject(string key);

		void PutBool(string key, bool val);
		void PutInt(string key, int val);
		void PutLong(string key, long val);
		void PutFloat(string key, float val);
		void PutUtfString(string key, string val);
		void PutByteArray(string key, ByteArray val);
		void PutIntArray(string key, int[] val);
		void PutSFSArray(string key, ISFSArray val);
		void PutSFSObject(string key, ISFSObject val);
		void Put(string key, SFSDataWrapper val);
	}

	public interface ISFSArray : IEnumerable
	{
		bool IsNull(int index);
		int Size();
		string ToJson();
		SFSDataWrapper GetWrappedElementAt(int index);
		object GetElementAt(int index);

		bool GetBool(int index);
		int GetInt(int index);
		long GetLong(int index);
		float GetFloat(int index);
		string GetUtfString(int index);
		ByteArray GetByteArray(int index);
		int[] GetIntArray(int index);
		ISFSArray GetSFSArray(int index);
		ISFSObject GetSFSObject(int index);

		void AddNull();
		void AddBool(bool val);
		void AddInt(int val);
		void AddLong(long val);
		void AddFloat(float val);
		void AddUtfString(string val);
		void AddByteArray(ByteArray val);
		void AddIntArray(int[] val);
		void AddSFSArray(ISFSArray val);
		void AddSFSObject(ISFSObject val);
		void Add(SFSDataWrapper val);
	}

	public class SFSObject : ISFSObject
	{
		private readonly Dictionary<string, SFSDataWrapper> dataHolder = new Dictionary<string, SFSDataWrapper>();

		public static SFSObject NewInstance()
		{
			return new SFSObject();
		}

		// JSON object text to SFSObject: whole numbers become INT (or LONG), others DOUBLE; strings UTF_STRING; arrays SFS_ARRAY; objects SFS_OBJECT.
		public static SFSObject NewFromJsonData(string jsonStr)
		{
			using (JsonDocument document = JsonDocument.Parse(jsonStr))
			{
				if (document.RootElement.ValueKind != JsonValueKind.Object)
				{
					throw new FormatException("JSON data is not an object");
				}
				return SFSJson.ToObject(document.RootElement);
			}
		}

		public bool IsNull(string key)
		{
			SFSDataWrapper wrapper;
			return !dataHolder.TryGetValue(key, out wrapper) || wrapper.Type == (int)SFSDataType.NULL;
		}

		public bool ContainsKey(string key)
		{
			return dataHolder.ContainsKey(key);
		}

		public string[] GetKeys()
		{
			string[] keys = new string[dataHolder.Count];
			dataHolder.Keys.CopyTo(keys, 0);
			return keys;
		}

		public int Size()
		{
			return dataHolder.Count;
		}

		public string ToJson()
		{
			StringBuilder sb = new StringBuilder();
			SFSJson.Write(sb, this);
			return sb.ToString();
		}

		public override string ToString()
		{
			return ToJson();
		}

		public SFSDataWrapper GetData(string key)
		{
			SFSDataWrapper wrapper;
			dataHolder.TryGetValue(key, out wrapper);
			return wrapper;
		}

		private object GetValue(string key)
		{
			SFSDataWrapper wrapper = GetData(key);
			return wrapper == null ? null : wrapper.Data;
		}

		// A missing key gives the type's default, as the client does.
		public bool GetBool(string key) { return SFSValues.ToBool(GetValue(key)); }
		public int GetInt(string key) { return (int)SFSValues.ToLong(GetValue(key)); }
		public long GetLong(string key) { return SFSValues.ToLong(GetValue(key)); }
		public float GetFloat(string key) { return (float)SFSValues.ToDouble(GetValue(key)); }
		public string GetUtfString(string key) { return SFSValues.ToUtfString(GetValue(key)); }
		public ByteArray GetByteArray(string key) { return SFSValues.ToByteArray(GetValue(key)); }
		public int[] GetIntArray(string key) { return SFSValues.ToIntArray(GetValue(key)); }
		public ISFSArray GetSFSArray(string key) { return GetValue(key) as ISFSArray; }
		public ISFSObject GetSFSObject(string key) { return GetValue(key) as ISFSObject; }

		public void PutBool(string key, bool val) { dataHolder[key] = new SFSDataWrapper(SFSDataType.BOOL, val); }
		public void PutInt(string key, int val) { dataHolder[key] = new SFSDataWrapper(SFSDataType.INT, val); }
		public void PutLong(string key, long val) { dataHolder[key] = new SFSDataWrapper(SFSDataType.LONG, val); }
		public void PutFloat(string key, float val) { dataHolder[key] = new SFSDataWrapper(SFSDataType.FLOAT, val); }
		public void PutUtfString(string key, string val) { dataHolder[key] = new SFSDataWrapper(SFSDataType.UTF_STRING, val); }
		public void PutByteArray(string key, ByteArray val) { dataHolder[key] = new SFSDataWrapper(SFSDataType.BYTE_ARRAY, val); }
		public void PutIntArray(string key, int[] val) { dataHolder[key] = new SFSDataWrapper(SFSDataType.INT_ARRAY, val); }
		public void PutSFSArray(string key, ISFSArray val) { dataHolder[key] = new SFSDataWrapper(SFSDataType.SFS_ARRAY, val); }
		public void PutSFSObject(string key, ISFSObject val) { dataHolder[key] = new SFSDataWrapper(SFSDataType.SFS_OBJECT, val); }
		public void Put(string key, SFSDataWrapper val) { dataHolder[key] = val; }

		internal IEnumerable<KeyValuePair<string, SFSDataWrapper>> Entries
		{
			get { return dataHolder; }
		}
	}

	public class SFSArray : ISFSArray
	{
		private readonly List<SFSDataWrapper> dataHolder = new List<SFSDataWrapper>();

		public static SFSArray NewInstance()
		{
			return new SFSArray();
		}

		public static SFSArray NewFromJsonData(string jsonStr)
		{
			using (JsonDocument document = JsonDocument.Parse(jsonStr))
			{
				if (document.RootElement.ValueKind != JsonValueKind.Array)
				{
					throw new FormatException("JSON data is not an array");
				}
				return SFSJson.ToArray(document.RootElement);
			}
		}

		public bool IsNull(int index)
		{
			if (index < 0 || index >= dataHolder.Count)
			{
				return true;
			}
			SFSDataWrapper wrapper = dataHolder[index];
			return wrapper == null || wrapper.Type == (int)SFSDataType.NULL;
		}

		public int Size()
		{
			return dataHolder.Count;
		}

		public int Count
		{
			get { return dataHolder.Count; }
		}

		public string ToJson()
		{
			StringBuilder sb = new StringBuilder();
			SFSJson.Write(sb, this);
			return sb.ToString();
		}

		public override string ToString()
		{
			return ToJson();
		}

		public SFSDataWrapper GetWrappedElementAt(int index)
		{
			return index >= 0 && index < dataHolder.Count ? dataHolder[index] : null;
		}

		public object GetElementAt(int index)
		{
			SFSDataWrapper wrapper = GetWrappedElementAt(index);
			return wrapper == null ? null : wrapper.Data;
		}

		public bool GetBool(int index) { return SFSValues.ToBool(GetElementAt(index)); }
		public int GetInt(int index) { return (int)SFSValues.ToLong(GetElementAt(index)); }
		public long GetLong(int index) { return SFSValues.ToLong(GetElementAt(index)); }
		public float GetFloat(int index) { return (float)SFSValues.ToDouble(GetElementAt(index)); }
		public string GetUtfString(int index) { return SFSValues.ToUtfString(GetElementAt(index)); }
		public ByteArray GetByteArray(int index) { return SFSValues.ToByteArray(GetElementAt(index)); }
		public int[] GetIntArray(int index) { return SFSValues.ToIntArray(GetElementAt(index)); }
		public ISFSArray GetSFSArray(int index) { return GetElementAt(index) as ISFSArray; }
		public ISFSObject GetSFSObject(int index) { return GetElementAt(index) as ISFSObject; }

		public void AddNull() { dataHolder.Add(new SFSDataWrapper(SFSDataType.NULL, null)); }
		public void AddBool(bool val) { dataHolder.Add(new SFSDataWrapper(SFSDataType.BOOL, val)); }
		public void AddInt(int val) { dataHolder.Add(new SFSDataWrapper(SFSDataType.INT, val)); }
		public void AddLong(long val) { dataHolder.Add(new SFSDataWrapper(SFSDataType.LONG, val)); }
		public void AddFloat(float val) { dataHolder.Add(new SFSDataWrapper(SFSDataType.FLOAT, val)); }
		public void AddUtfString(string val) { dataHolder.Add(new SFSDataWrapper(SFSDataType.UTF_STRING, val)); }
		public void AddByteArray(ByteArray val) { dataHolder.Add(new SFSDataWrapper(SFSDataType.BYTE_ARRAY, val)); }
		public void AddIntArray(int[] val) { dataHolder.Add(new SFSDataWrapper(SFSDataType.INT_ARRAY, val)); }
		public void AddSFSArray(ISFSArray val) { dataHolder.Add(new SFSDataWrapper(SFSDataType.SFS_ARRAY, val)); }
		public void AddSFSObject(ISFSObject val) { dataHolder.Add(new SFSDataWrapper(SFSDataType.SFS_OBJECT, val)); }
		public void Add(SFSDataWrapper val) { dataHolder.Add(val); }

		public IEnumerator GetEnumerator()
		{
			foreach (SFSDataWrapper wrapper in dataHolder)
			{
				yield return wrapper == null ? null : wrapper.Data;
			}
		}

		internal List<SFSDataWrapper> Items
		{
			get { return dataHolder; }
		}
	}

	// Reading a stored value as the type asked for. Values that came from JSON carry JSON's types,
	// so numbers convert between widths, and a byte array may arrive as text (its UTF-8 bytes),
	// as a list of numbers, or as a nested object (its JSON text).
	internal static class SFSValues
	{
		public static bool ToBool(object value)
		{
			if (value is bool)
			{
				return (bool)value;
			}
			if (value is string)
			{
				return (string)value == "true";
			}
			if (value is IConvertible)
			{
				return System.Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
			}
			return false;
		}

		public static long ToLong(object value)
		{
			if (value == null)
			{
				return 0;
			}
			if (value is int || value is long || value is short || value is byte)
			{
				return System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
			}
			return (long)ToDouble(value);
		}

		public static double ToDouble(object value)
		{
			if (value == null)
			{
				return 0;
			}
			if (value is bool)
			{
				return (bool)value ? 1 : 0;
			}
			if (value is string)
			{
				double number;
				double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
				return number;
			}
			if (value is IConvertible)
			{
				return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
			}
			return 0;
		}

		public static string ToUtfString(object value)
		{
			if (value == null)
			{
				return null;
			}
			if (value is string)
			{
				return (string)value;
			}
			if (value is bool)
			{
				return (bool)value ? "true" : "false";
			}
			if (value is ISFSObject)
			{
				return ((ISFSObject)value).ToJson();
			}
			if (value is ISFSArray)
			{
				return ((ISFSArray)value).ToJson();
			}
			if (value is IFormattable)
			{
				return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
			}
			return value.ToString();
		}

		public static ByteArray ToByteArray(object value)
		{
			if (value == null)
			{
				return null;
			}
			if (value is ByteArray)
			{
				return (ByteArray)value;
			}
			if (value is byte[])
			{
				return new ByteArray((byte[])value);
			}
			if (value is string)
			{
				return new ByteArray(Encoding.UTF8.GetBytes((string)value));
			}
			if (value is ISFSObject)
			{
				return new ByteArray(Encoding.UTF8.GetBytes(((ISFSObject)value).ToJson()));
			}
			if (value is ISFSArray)
			{
				ISFSArray array = (ISFSArray)value;
				byte[] bytes = new byte[array.Size()];
				for (int i = 0; i < bytes.Length; i++)
				{
					bytes[i] = (byte)array.GetInt(i);
				}
				return new ByteArray(bytes);
			}
			return null;
		}

		public static int[] ToIntArray(object value)
		{
			if (value is int[])
			{
				return (int[])value;
			}
			if (value is ISFSArray)
			{
				ISFSArray array = (ISFSArray)value;
				int[] result = new int[array.Size()];
				for (int i = 0; i < result.Length; i++)
				{
					result[i] = array.GetInt(i);
				}
				return result;
			}
			return null;
		}
	}

	// JSON to and from the holders. A byte array is written as a list of numbers.
	internal static class SFSJson
	{
		public static SFSObject ToObject(JsonElement element)
		{
			SFSObject obj = new SFSObject();
			foreach (JsonProperty property in element.EnumerateObject())
			{
				obj.Put(property.Name, ToWrapper(property.Value));
			}
			return obj;
		}

		public static SFSArray ToArray(JsonElement element)
		{
			SFSArray array = new SFSArray();
			foreach (JsonElement item in element.EnumerateArray())
			{
				array.Add(ToWrapper(item));
			}
			return array;
		}

		private static SFSDataWrapper ToWrapper(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					return new SFSDataWrapper(SFSDataType.SFS_OBJECT, ToObject(element));
				case JsonValueKind.Array:
					return new SFSDataWrapper(SFSDataType.SFS_ARRAY, ToArray(element));
				case JsonValueKind.String:
					return new SFSDataWrapper(SFSDataType.UTF_STRING, element.GetString());
				case JsonValueKind.True:
					return new SFSDataWrapper(SFSDataType.BOOL, true);
				case JsonValueKind.False:
					return new SFSDataWrapper(SFSDataType.BOOL, false);
				case JsonValueKind.Number:
					int i;
					if (element.TryGetInt32(out i))
					{
						return new SFSDataWrapper(SFSDataType.INT, i);
					}
					long l;
					if (element.TryGetInt64(out l))
					{
						return new SFSDataWrapper(SFSDataType.LONG, l);
					}
					return new SFSDataWrapper(SFSDataType.DOUBLE, element.GetDouble());
				default:
					return new SFSDataWrapper(SFSDataType.NULL, null);
			}
		}

		public static void Write(StringBuilder sb, SFSObject obj)
		{
			sb.Append('{');
			bool first = true;
			foreach (KeyValuePair<string, SFSDataWrapper> pair in obj.Entries)
			{
				if (!first)
				{
					sb.Append(',');
				}
				first = false;
				WriteString(sb, pair.Key);
				sb.Append(':');
				WriteValue(sb, pair.Value == null ? null : pair.Value.Data);
			}
			sb.Append('}');
		}

		public static void Write(StringBuilder sb, SFSArray array)
		{
			sb.Append('[');
			for (int i = 0; i < array.Items.Count; i++)
			{
				if (i > 0)
				{
					sb.Append(',');
				}
				WriteValue(sb, array.Items[i] == null ? null : array.Items[i].Data);
			}
			sb.Append(']');
		}

		private static void WriteValue(StringBuilder sb, object value)
		{
			if (value == null)
			{
				sb.Append("null");
			}
			else if (value is string)
			{
				WriteString(sb, (string)value);
			}
			else if (value is bool)
			{
				sb.Append((bool)value ? "true" : "false");
			}
			else if (value is SFSObject)
			{
				Write(sb, (SFSObject)value);
			}
			else if (value is SFSArray)
			{
				Write(sb, (SFSArray)value);
			}
			else if (value is ISFSObject)
			{
				sb.Append(((ISFSObject)value).ToJson());
			}
			else if (value is ISFSArray)
			{
				sb.Append(((ISFSArray)value).ToJson());
			}
			else if (value is ByteArray)
			{
				WriteList(sb, ((ByteArray)value).Bytes);
			}
			else if (value is float)
			{
				sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value is double)
			{
				sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value is IEnumerable)
			{
				WriteList(sb, (IEnumerable)value);
			}
			else if (value is IFormattable)
			{
				sb.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
			}
			else
			{
				WriteString(sb, value.ToString());
			}
		}

		private static void WriteList(StringBuilder sb, IEnumerable items)
		{
			sb.Append('[');
			bool first = true;
			foreach (object item in items)
			{
				if (!first)
				{
					sb.Append(',');
				}
				first = false;
				WriteValue(sb, item);
			}
			sb.Append(']');
		}

		private static void WriteString(StringBuilder sb, string text)
		{
			sb.Append(JsonSerializer.Serialize(text, SerializerOptions));
		}

		private static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions
		{
			Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
		};
	}
}
