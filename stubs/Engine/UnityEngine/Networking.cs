// Stand-in for UnityEngine.Networking.UnityWebRequest, WWW and WWWForm over HttpClient: the request goes to the URL
// the game builds and finishes in the background; the coroutine that yields it resumes once it is done. Only the
// members the game calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		internal byte[] bytes = new byte[0];
		public byte[] data { get { return bytes; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public void Dispose() { }
	}
	public class DownloadHandlerBuffer : DownloadHandler { }
	public class UploadHandler : IDisposable
	{
		internal byte[] payload;
		public string contentType { get; set; }
		public void Dispose() { }
	}
	public class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { payload = data; }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal Task task;
		public UnityWebRequest webRequest { get; internal set; }
		public override bool isDone { get { return task.IsCompleted; } }
	}

	public class UnityWebRequest : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
		static int active;
		/// <summary>How many requests are on their way (the host waits for them instead of running ahead).</summary>
		public static int inFlight { get { return active; } }
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		Task task;

		public string url { get; set; }
		public string method { get; set; }
		public int timeout { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return task != null && task.IsCompleted; } }
		public bool isError { get { return isNetworkError; } }
		public bool isNetworkError { get; private set; }

		public UnityWebRequest() { }
		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

		public static UnityWebRequest Get(string url) { return new UnityWebRequest(url, "GET") { downloadHandler = new DownloadHandlerBuffer() }; }
		public static UnityWebRequest Delete(string url) { return new UnityWebRequest(url, "DELETE"); }
		public static UnityWebRequest Post(string url, string data)
		{
			return new UnityWebRequest(url, "POST")
			{
				downloadHandler = new DownloadHandlerBuffer(),
				uploadHandler = string.IsNullOrEmpty(data) ? null : new UploadHandlerRaw(Encoding.UTF8.GetBytes(Uri.EscapeDataString(data))) { contentType = "application/x-www-form-urlencoded" }
			};
		}
		public static UnityWebRequest Post(string url, WWWForm form)
		{
			return new UnityWebRequest(url, "POST") { downloadHandler = new DownloadHandlerBuffer(), uploadHandler = new UploadHandlerRaw(form.data) { contentType = form.headers["Content-Type"] } };
		}
		public static UnityWebRequest Put(string url, string data)
		{
			return new UnityWebRequest(url, "PUT") { downloadHandler = new DownloadHandlerBuffer(), uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(data ?? "")) };
		}
		public void SetRequestHeader(string name, string value) { headers[name] = value; }
		public string GetRequestHeader(string name) { string v; return headers.TryGetValue(name, out v) ? v : null; }
		public UnityWebRequestAsyncOperation Send()
		{
			Interlocked.Increment(ref active);
			task = Task.Run(() => Run()).ContinueWith(t => Interlocked.Decrement(ref active));
			return new UnityWebRequestAsyncOperation { task = task, webRequest = this };
		}

		async Task Run()
		{
			using (CancellationTokenSource cts = new CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : Timeout.InfiniteTimeSpan))
			{
				try
				{
					HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url);
					if (uploadHandler != null && uploadHandler.payload != null)
					{
						message.Content = new ByteArrayContent(uploadHandler.payload);
						string type = GetRequestHeader("Content-Type") ?? uploadHandler.contentType;
						if (type != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", type);
					}
					foreach (KeyValuePair<string, string> h in headers.Where(h => h.Key != "Content-Type"))
						message.Headers.TryAddWithoutValidation(h.Key, h.Value);
					HttpResponseMessage response = await client.SendAsync(message, cts.Token);
					responseCode = (long)response.StatusCode;
					byte[] body = await response.Content.ReadAsByteArrayAsync(cts.Token);
					if (downloadHandler != null) downloadHandler.bytes = body;
					if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
				}
				catch (OperationCanceledException) { isNetworkError = true; error = "Request timeout"; }
				catch (Exception e) { isNetworkError = true; error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message; }
			}
		}
		/// <summary>
		/// Dispose is empty here, so disposing neither aborts a running request nor frees anything,
		/// unlike Unity, where disposing a UnityWebRequest aborts it and releases its native
		/// resources.
		/// </summary>
		public void Dispose() { }
	}
}

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string name, string value) { fields.Add(new KeyValuePair<string, string>(name, value)); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); } }
		public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
	}

	/// <summary>A download by URL (http or a local file:// path), yielded until done.</summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly UnityWebRequest request;
		readonly string fileError;
		readonly byte[] fileBytes;
		public string url { get; private set; }

		public WWW(string url) : this(url, (byte[])null, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			if (url.StartsWith("file://"))
			{
				string path = url.Substring("file://".Length);
				while (path.StartsWith("//")) path = path.Substring(1);
				if (File.Exists(path)) fileBytes = File.ReadAllBytes(path);
				else fileError = "Couldn't open file " + path;
				return;
			}
			request = new UnityWebRequest(url, postData == null ? "GET" : "POST") { downloadHandler = new DownloadHandlerBuffer() };
			if (postData != null) request.uploadHandler = new UploadHandlerRaw(postData);
			if (headers != null) foreach (KeyValuePair<string, string> h in headers) request.SetRequestHeader(h.Key, h.Value);
			request.Send();
		}

		public bool isDone { get { return request == null || request.isDone; } }
		public override bool keepWaiting { get { return !isDone; } }
		public string error
		{
			get
			{
				if (request == null) return fileError;
				return !isDone ? null : request.error;
			}
		}
		public byte[] bytes { get { return request == null ? fileBytes ?? new byte[0] : request.downloadHandler.data; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public AssetBundle assetBundle { get { return url.StartsWith("file://") ? AssetBundle.LoadFromFile(url.Substring("file://".Length)) : null; } }
		public Texture2D texture { get { Texture2D t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
		public void Dispose() { }
	}
}
