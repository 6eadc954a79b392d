// Stand-in for the Unity engine's UnityWebRequest (not the engine): the request is handed on to
// HttpClient; a coroutine that yields the operation resumes on the first frame after it is done.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UploadHandler
	{
		internal byte[] data;
	}

	public class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data)
		{
			this.data = data;
		}
	}

	public class DownloadHandler
	{
		public byte[] data { get; internal set; }
		public string text { get { return data == null ? null : System.Text.Encoding.UTF8.GetString(data); } }
	}

	public class DownloadHandlerBuffer : DownloadHandler
	{
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal Task task;
		public override bool isDone { get { return task.IsCompleted; } }
	}

	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress, Success, ConnectionError, ProtocolError }

		/// <summary>
		/// Requests time out after 10 s here, while UnityWebRequest sets no timeout by default.
		/// </summary>
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly HttpRequestMessage message;

		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public Result result { get; private set; }
		public string error { get; private set; }

		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
		{
			this.downloadHandler = downloadHandler;
			this.uploadHandler = uploadHandler;
			message = new HttpRequestMessage(new HttpMethod(method), url);
		}

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
		}

		public void SetRequestHeader(string name, string value)
		{
			message.Headers.TryAddWithoutValidation(name, value);
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			return new UnityWebRequestAsyncOperation { task = Send() };
		}

		async Task Send()
		{
			try
			{
				if (uploadHandler != null)
				{
					message.Content = new ByteArrayContent(uploadHandler.data);
					message.Content.Headers.TryAddWithoutValidation("Content-Type", "application/json");
				}
				using (HttpResponseMessage response = await client.SendAsync(message))
				{
					downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
					result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
					if (!response.IsSuccessStatusCode)
						error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is InvalidOperationException)
			{
				result = Result.ConnectionError;
				error = e.Message;
			}
		}

		public void Dispose()
		{
			message.Dispose();
		}
	}
}
