// Stand-in for the Unity engine's WWW: a real HTTP GET (POST when given data) through HttpClient, or a file:// read; the answer is in before the next frame, where isDone turns true; a coroutine may yield it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
		readonly Task task;
		readonly int startFrame;
		byte[] m_Bytes = new byte[0];
		string m_Error;
		Dictionary<string, string> m_Headers = new Dictionary<string, string>();

		public WWW(string url) : this(url, (byte[])null, null) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				task = Task.Run(() => ReadFile(url));
			else
				task = Send(url, postData, headers);
			// The answer is awaited here and shown from the next frame on, so that runs repeat exactly.
			try { task.Wait(); } catch (AggregateException) { }
			startFrame = Time.frameCount;
		}

		void ReadFile(string fileUrl)
		{
			string file = fileUrl.Substring("file://".Length);
			if (file.IndexOf('?') >= 0) file = file.Substring(0, file.IndexOf('?'));   // the query is no part of the file's path
			string path = Path.Combine(EngineHost.FileRoot, Uri.UnescapeDataString(file));
			try { m_Bytes = File.ReadAllBytes(path); }
			catch (Exception e) { m_Error = "Couldn't open file " + path + ": " + e.Message; }
		}

		async Task Send(string requestUrl, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, requestUrl);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
					string type;
					if (headers != null && headers.TryGetValue("Content-Type", out type)) request.Content.Headers.TryAddWithoutValidation("Content-Type", type);
				}
				if (headers != null)
					foreach (KeyValuePair<string, string> h in headers)
						if (h.Key != "Content-Type") request.Headers.TryAddWithoutValidation(h.Key, h.Value);
				using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
				{
					m_Bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers) m_Headers[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers) m_Headers[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
					if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				m_Error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
		}

		public string url { get; private set; }
		public bool isDone { get { return task.IsCompleted && Time.frameCount > startFrame; } }
		/// <summary>
		/// Only 0 or 1 in this stub, switching when isDone turns true, unlike Unity, which reports
		/// the fraction in between while the request runs.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public float uploadProgress { get { return isDone ? 1f : 0f; } }
		public int bytesDownloaded { get { return isDone ? m_Bytes.Length : 0; } }
		public string error { get { return isDone ? m_Error : null; } }
		public byte[] bytes { get { return isDone ? m_Bytes : new byte[0]; } }
		public int size { get { return bytes.Length; } }
		public string text { get { return isDone ? Encoding.UTF8.GetString(m_Bytes) : ""; } }
		public Dictionary<string, string> responseHeaders { get { return m_Headers; } }
		public ThreadPriority threadPriority { get; set; }
		// A downloaded bundle holds no assets: the art ships in Resources, where the game's loaders fall back.
		public AssetBundle assetBundle { get { return isDone && m_Error == null && m_Bytes.Length > 0 ? new AssetBundle() : null; } }
		/// <summary>
		/// Always null in this stub, unlike Unity, which builds a clip from the downloaded data.
		/// </summary>
		public AudioClip audioClip { get { return null; } }

		public Texture2D texture
		{
			get { Texture2D t = new Texture2D(2, 2); t.LoadImage(bytes); return t; }
		}

		public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }

		/// <summary>
		/// Does nothing here, unlike Unity, where disposing aborts a running request and frees its
		/// data.
		/// </summary>
		public void Dispose() { }

		public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
		/// <summary>
		/// The encoding argument is ignored, and Uri.EscapeDataString always escapes as UTF-8.
		/// </summary>
		public static string EscapeURL(string s, Encoding e) { return s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+"); }
		public static string UnEscapeURL(string s) { return UnEscapeURL(s, Encoding.UTF8); }
		public static string UnEscapeURL(string s, Encoding e) { return s == null ? null : Uri.UnescapeDataString(s.Replace("+", " ")); }

		/// <summary>
		/// The version and crc are ignored and nothing is cached, so each call downloads anew.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return new WWW(url); }
	}
}
