// Stand-in for Unity's WWW: real HTTP through HttpClient, started at construction (file:// read from disk).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient s_client = new HttpClient();
		static readonly List<Task> s_inFlight = new List<Task>();

		readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
		volatile bool m_done;
		byte[] m_bytes = new byte[0];
		string m_error;
		Dictionary<string, string> m_responseHeaders = new Dictionary<string, string>();
		Texture2D m_texture;
		AssetBundle m_bundle;

		public string url { get; private set; }

		public WWW(string url) : this(url, null, (Dictionary<string, string>)null) { }

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

		public WWW(string url, byte[] postData, Hashtable headers)
			: this(url, postData, headers?.Cast<DictionaryEntry>().ToDictionary(e => e.Key.ToString(), e => e.Value?.ToString())) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			Task task = Task.Run(() => Fetch(postData, headers));
			lock (s_inFlight) s_inFlight.Add(task);
		}

		// While requests are in flight a frame takes real time, as on a device, so timeouts counted in frames hold.
		internal static void WaitInFlight(float seconds)
		{
			Task[] tasks;
			lock (s_inFlight)
			{
				s_inFlight.RemoveAll(t => t.IsCompleted);
				tasks = s_inFlight.ToArray();
			}
			if (tasks.Length > 0) Task.WaitAny(tasks, TimeSpan.FromSeconds(seconds));
		}

		// Asset bundles are not cached on this machine: the bundle is simply downloaded.
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return new WWW(url); }

		async Task Fetch(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (url.StartsWith("file://"))
				{
					m_bytes = File.ReadAllBytes(new Uri(url).LocalPath);
					return;
				}
				var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null) request.Content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (var h in headers)
					{
						if (request.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
						{
							request.Content.Headers.Remove(h.Key);
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
						else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				using (HttpResponseMessage response = await s_client.SendAsync(request, m_cancel.Token))
				{
					m_bytes = await response.Content.ReadAsByteArrayAsync();
					var rh = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (var h in response.Headers.Concat(response.Content.Headers)) rh[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					rh["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					m_responseHeaders = rh;
					if (!response.IsSuccessStatusCode) m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				m_error = e is OperationCanceledException ? "Request aborted" : e.InnerException?.Message ?? e.Message;
			}
			finally
			{
				m_done = true;
			}
		}

		public bool isDone { get { return m_done; } }

		/// <summary>
		/// Unity reports the fraction downloaded so far. Here progress jumps from 0 straight to 1
		/// when the fetch ends, so loops polling it see no steps in between.
		/// </summary>
		public float progress { get { return m_done ? 1f : 0f; } }

		public string error { get { return m_done ? m_error : null; } }

		public byte[] bytes { get { return m_done ? m_bytes : new byte[0]; } }

		/// <summary>
		/// Counts bytes only once the fetch has finished, since bytes stays empty until then. Unity
		/// counts them as they arrive.
		/// </summary>
		public int bytesDownloaded { get { return bytes.Length; } }

		public string text
		{
			get
			{
				byte[] b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}

		public Dictionary<string, string> responseHeaders { get { return m_done ? m_responseHeaders : new Dictionary<string, string>(); } }

		public Texture2D texture
		{
			get
			{
				// Unity allocates a new Texture2D on every read of this property. Here the first
				// texture is cached and returned again, loaded from the bytes available at that
				// first read.
				if (m_texture == null)
				{
					m_texture = new Texture2D(2, 2);
					m_texture.LoadImage(bytes);
				}
				return m_texture;
			}
		}

		// The downloaded bundle: a blank placeholder holding nothing (there is no bundle format to read).
		public AssetBundle assetBundle { get { return m_done && m_error == null ? m_bundle ?? (m_bundle = new AssetBundle()) : null; } }

		public void Dispose() { m_cancel.Cancel(); }
	}
}
