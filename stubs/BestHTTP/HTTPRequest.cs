// Stand-in for BestHTTP (namespace BestHTTP): HTTPRequest, HTTPMethods, HTTPResponse and the
// finished callback. It hands on to System.Net.Http.HttpClient; the callback runs on the engine
// stand-in's frame loop (the main thread). A request that gets no answer (no connection, time-out)
// reaches the callback with no response (null).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace BestHTTP
{
	public enum HTTPMethods
	{
		Get,
		Post,
	}

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public class HTTPRequest
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

		readonly OnRequestFinishedDelegate callback;
		readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

		Uri Uri { get; set; }
		public HTTPMethods MethodType { get; set; }
		public byte[] RawData { get; set; }

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback)
		{
		}

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
		{
			Uri = uri;
			MethodType = methodType;
			this.callback = callback;
		}

		/// <summary>Sets a header, replacing an earlier value of the same name.</summary>
		public void SetHeader(string name, string value)
		{
			headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
			headers.Add(new KeyValuePair<string, string>(name, value));
		}

		public HTTPRequest Send()
		{
			// Marked as work in flight until the callback is posted to the frame loop.
			UnityEngine.MainThread.BeginWork();
			Task.Run(Run);
			return this;
		}

		async Task Run()
		{
			HTTPResponse response = null;
			try
			{
				using (HttpRequestMessage message = BuildMessage())
				using (HttpResponseMessage answer = await client.SendAsync(message).ConfigureAwait(false))
				{
					byte[] data = await answer.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					response = new HTTPResponse((int)answer.StatusCode, answer.ReasonPhrase ?? string.Empty, data);
				}
			}
			catch (Exception)
			{
			}
			try
			{
				Deliver(response);
			}
			finally
			{
				UnityEngine.MainThread.EndWork();
			}
		}

		HttpRequestMessage BuildMessage()
		{
			HttpRequestMessage message = new HttpRequestMessage(MethodType == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, Uri);
			if (MethodType == HTTPMethods.Post)
			{
				message.Content = new ByteArrayContent(RawData ?? new byte[0]);
			}
			foreach (KeyValuePair<string, string> header in headers)
			{
				if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
				{
					// Content headers (Content-Type, ...) belong to the body.
					message.Content.Headers.Remove(header.Key);
					message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			}
			return message;
		}

		void Deliver(HTTPResponse response)
		{
			if (callback != null)
			{
				UnityEngine.MainThread.Post(() => callback(this, response));
			}
		}
	}

	public class HTTPResponse
	{
		readonly byte[] data;
		string dataAsText;

		internal HTTPResponse(int statusCode, string message, byte[] data)
		{
			StatusCode = statusCode;
			Message = message;
			this.data = data;
		}

		public int StatusCode { get; private set; }
		public string Message { get; private set; }
		/// <summary>A 2xx answer.</summary>
		public bool IsSuccess { get { return StatusCode >= 200 && StatusCode < 300; } }

		public string DataAsText
		{
			get
			{
				if (dataAsText == null)
				{
					dataAsText = Encoding.UTF8.GetString(data);
				}
				return dataAsText;
			}
		}
	}
}
