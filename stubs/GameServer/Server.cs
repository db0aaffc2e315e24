// Stand-in for the game's server: the PHP-style commands OnlineManager posts and the REST services behind online.client, answered in memory on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
	/// <summary>
	/// An HTTP listener on 127.0.0.1. A POST whose form holds a command field "c" goes to the
	/// command handlers (Server.Commands.cs), a path under /api/ to the REST services
	/// (Server.Rest.cs), a POST to api.gameanalytics.com/ is recorded in AnalyticsEvents, and any
	/// other GET is served from Files, Bundles or FileRoot (asset bundles). All state lives in
	/// memory until Stop; every request is handled under one lock.
	/// </summary>
	public static partial class Server
	{
		/// <summary>The port the game's default server address (CARNAGE_SERVER unset) points at.</summary>
		public const int DefaultPort = 8470;
		public const string DateFormat = "yyyy-MM-dd HH:mm:ss";

		static readonly object s_lock = new object();
		static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { IncludeFields = true };
		static HttpListener s_listener;
		static int s_nextId;

		public static string Url { get; private set; }

		/// <summary>Files served by path (e.g. "bundles/12/..."); FileRoot, when set, is searched after.</summary>
		public static readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
		public static string FileRoot;
		/// <summary>
		/// The asset bundles on offer under bundles/AssetBundleNumber/, version by name: any folder below holds
		/// "&lt;platform&gt;-Versions.json" listing them and, for each, an empty "&lt;platform&gt;-&lt;name&gt;.manifest" and
		/// ".unity3d" (the art they would hold is missing).
		/// </summary>
		public static readonly Dictionary<string, uint> Bundles = new Dictionary<string, uint>();
		/// <summary>Events posted to the analytics endpoint, each as its path ("api.gameanalytics.com/1/&lt;game key&gt;/design"), Authorization header and body.</summary>
		public static readonly List<string[]> AnalyticsEvents = new List<string[]>();
		static readonly string[] s_bundleNames = { "PrefabBundle01", "Tutorial_01_Prefab_Bundle", "Tutorial_02_Prefab_Bundle",
			"IndustrialCity_Level01_Prefab_Bundle", "IndustrialCity_Minor_001_Prefab_Bundle", "IndustrialCity_Minor_002_Prefab_Bundle",
			"UltraMarine", "BloodAngel", "DarkAngel", "SpaceWolf", "Tutorial_01_Bundle", "Tutorial_02_Bundle",
			"IndustrialCity_Level01_Bundle", "IndustrialCity_Minor_001_Bundle", "IndustrialCity_Minor_002_Bundle" };

		/// <summary>
		/// Starts listening on the port (0: any free one) and returns the server's base URL,
		/// e.g. "http://127.0.0.1:8470/". The state starts empty.
		/// </summary>
		public static string Start(int port = 0)
		{
			lock (s_lock)
			{
				if (s_listener != null) return Url;
				if (port == 0)
				{
					TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
					probe.Start();
					port = ((IPEndPoint)probe.LocalEndpoint).Port;
					probe.Stop();
				}
				Reset();
				Url = "http://127.0.0.1:" + port + "/";
				s_listener = new HttpListener();
				s_listener.Prefixes.Add(Url);
				s_listener.Start();
				HttpListener listener = s_listener;
				Task.Run(() => Listen(listener));
				return Url;
			}
		}

		public static void Stop()
		{
			lock (s_lock)
			{
				if (s_listener == null) return;
				s_listener.Close();
				s_listener = null;
				Url = null;
			}
		}

		static void Reset()
		{
			s_nextId = 0;
			Files.Clear();
			Bundles.Clear();
			AnalyticsEvents.Clear();
			foreach (string name in s_bundleNames) Bundles[name] = 1;
			ResetCommands();
			ResetRest();
		}

		static async Task Listen(HttpListener listener)
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Handle(context));
			}
		}

		static void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;
			try
			{
				string body;
				using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
				string method = request.Headers["X-Http-Method-Override"] ?? request.HttpMethod;
				string path = request.Url.AbsolutePath.TrimStart('/');
				Reply reply;
				lock (s_lock)
				{
					if (path.StartsWith("api/"))
						reply = Rest(method, path.Substring(4), Query(request.Url.Query.TrimStart('?')), request.Headers, body);
					else if (path.StartsWith("api.gameanalytics.com/") && method == "POST")
					{
						AnalyticsEvents.Add(new[] { path, request.Headers["Authorization"], body });
						reply = new Reply();
					}
					else if (path.StartsWith("graph.facebook.com/"))
						reply = Graph(path, Query(request.Url.Query.TrimStart('?')));
					else if (method == "POST" && (request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded"))
						reply = Command(Query(body));
					else
						reply = File(path);
				}
				response.StatusCode = reply.Status;
				if (reply.ErrorCode != 0) response.Headers["X-Http-Error-Status"] = reply.ErrorCode.ToString();
				byte[] bytes = reply.Bytes ?? Encoding.UTF8.GetBytes(reply.Json == null ? "" : JsonSerializer.Serialize(reply.Json, s_json));
				response.ContentType = reply.Bytes != null ? "application/octet-stream" : "application/json";
				response.OutputStream.Write(bytes, 0, bytes.Length);
			}
			catch (Exception e)
			{
				response.StatusCode = 500;
				byte[] bytes = Encoding.UTF8.GetBytes(e.Message);
				response.OutputStream.Write(bytes, 0, bytes.Length);
			}
			finally
			{
				response.Close();
			}
		}

		static Reply File(string path)
		{
			byte[] bytes;
			if (Files.TryGetValue(path, out bytes)) return new Reply { Bytes = bytes };
			if (path.StartsWith("bundles/" + AssetBundleNumber + "/"))
			{
				string file = Path.GetFileName(path);
				file = file.Substring(file.IndexOf('-') + 1);
				string extension = Path.GetExtension(file);
				if (file == "Versions.json") return new Reply { Json = Bundles };
				if ((extension == ".manifest" || extension == ".unity3d") && Bundles.ContainsKey(Path.GetFileNameWithoutExtension(file))) return new Reply { Bytes = new byte[0] };
			}
			if (FileRoot != null)
			{
				string full = Path.GetFullPath(Path.Combine(FileRoot, path));
				if (full.StartsWith(Path.GetFullPath(FileRoot)) && System.IO.File.Exists(full)) return new Reply { Bytes = System.IO.File.ReadAllBytes(full) };
			}
			return new Reply { Status = 404 };
		}

		/// <summary>Name, value pairs of a query string or urlencoded form.</summary>
		static Dictionary<string, string> Query(string text)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
				fields[name] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
			return fields;
		}

		/// <summary>A JSON object from name, value pairs.</summary>
		static Dictionary<string, object> Row(params object[] pairs)
		{
			Dictionary<string, object> row = new Dictionary<string, object>();
			for (int i = 0; i + 1 < pairs.Length; i += 2) row[(string)pairs[i]] = pairs[i + 1];
			return row;
		}

		static string NewId(string prefix)
		{
			return prefix + (++s_nextId).ToString("D24");
		}

		static string Now()
		{
			return DateTime.UtcNow.ToString(DateFormat, System.Globalization.CultureInfo.InvariantCulture);
		}

		static int Int(Dictionary<string, string> fields, string name)
		{
			string value;
			int result;
			return fields.TryGetValue(name, out value) && int.TryParse(value, out result) ? result : 0;
		}

		static string Str(Dictionary<string, string> fields, string name)
		{
			string value;
			return fields.TryGetValue(name, out value) ? value : "";
		}

		static string[] List(Dictionary<string, string> fields, string name)
		{
			return Str(fields, name).Split(',', StringSplitOptions.RemoveEmptyEntries);
		}

		class Reply
		{
			public int Status = 200;
			public int ErrorCode;
			public object Json;
			public byte[] Bytes;
		}
	}
}
