// Stand-in for Prime31's utilities and Flurry analytics: logs what it is given, sends nothing.
using System.Collections;
using System.Text;
using UnityEngine;

namespace Prime31
{
	public static class Utils
	{
		// Logs a result object (dictionaries and lists written out) to the console.
		public static void logObject(object obj)
		{
			StringBuilder sb = new StringBuilder();
			Write(sb, obj);
			Debug.Log(sb.ToString());
		}

		static void Write(StringBuilder sb, object obj)
		{
			if (obj is IDictionary)
			{
				sb.Append("{");
				bool first = true;
				foreach (DictionaryEntry e in (IDictionary)obj)
				{
					if (!first) sb.Append(", ");
					first = false;
					sb.Append(e.Key).Append(": ");
					Write(sb, e.Value);
				}
				sb.Append("}");
			}
			else if (obj is IList)
			{
				sb.Append("[");
				for (int i = 0; i < ((IList)obj).Count; i++)
				{
					if (i > 0) sb.Append(", ");
					Write(sb, ((IList)obj)[i]);
				}
				sb.Append("]");
			}
			else
			{
				sb.Append(obj == null ? "null" : obj.ToString());
			}
		}
	}

	public static class FlurryAnalytics
	{
		public static string sessionApiKey;

		/// <summary>
		/// Ignores captureUncaughtExceptions and starts no Flurry session; it only keeps the key.
		/// </summary>
		public static void startSession(string apiKey, bool captureUncaughtExceptions)
		{
			sessionApiKey = apiKey;
		}
	}
}

namespace P31RestKit
{
	// Keeps the namespace, which the game only names in a using directive.
	internal static class P31RestKitPlaceholder
	{
	}
}
