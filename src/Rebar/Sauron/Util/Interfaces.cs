using System.Collections;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Sauron.Util
{
	/// <summary>Captures the result of a request sent by TestServer; not all members are used in all circumstances</summary>
	public class TestResponse
	{
		public TestResponse(byte[] data, string error, Dictionary<string, string> responseHeaders)
		{
			bytes = data;
			Error = error;
			ResponseHeaders = responseHeaders;
		}
		
		public string Error { get; set; }
		public Dictionary<string, string> ResponseHeaders { get { return responseHeaders ?? (responseHeaders = new Dictionary<string, string>()); } set { responseHeaders = value; } }
		private Dictionary<string, string> responseHeaders;
		/// <summary>
		/// Setting Bytes drops the cached Text, so the next Text read decodes these bytes as UTF-8.
		/// A null array reads back as an empty one.
		/// </summary>
		public byte[] Bytes { get { return bytes ?? (bytes = new byte[0]); } set { bytes = value; text = null; } }
		/// <summary>
		/// Setting Text re-encodes Bytes at once, so both views always describe the same content.
		/// </summary>
		public string Text { get { return text ?? (text = System.Text.Encoding.UTF8.GetString(Bytes)); } set { text = value; bytes = System.Text.Encoding.UTF8.GetBytes(value); } }
		
		private byte[] bytes;
		private string text;
	}

	/// <summary>Captures a request sent to TestServer</summary>
	public class TestRequest
	{
		public TestRequest(string url, byte[] postData, Dictionary<string, string> headers)
		{
			URL = url;
			PostData = postData;
			Headers = headers;
		}
		
		public string URL { get; private set; }
		public byte[] PostData { get; private set; }
		public Dictionary<string, string> Headers { get; private set; }
	}

	/// <summary>A server that responds with pre-configured responses rather than replying to requests independently</summary>
	public class TestServer
	{
		protected TestServer()
		{
			Requests = new List<TestRequest>();
		}
		
		public TestServer(params TestResponse[] responses)
		{
			Responses = responses;
			Requests = new List<TestRequest>();
		}
		
		public List<TestRequest> Requests { get; private set; }
		private TestResponse[] Responses;
		
		/// <summary>Mostly used by subclasses, this returns the next response that was passed to the constructor, or a failure response if there are not enough</summary>
		public virtual TestResponse PrepareResponse(string url, byte[] postData, Dictionary<string, string> headers)
		{
			// The request is recorded before a response is picked, so Requests.Count - 1 is this
			// call's zero-based index. For example, the third call returns Responses[2].
			Requests.Add(new TestRequest(url, postData, headers));
			
			if (Responses.Length > Requests.Count - 1)
				return Responses[Requests.Count - 1];
			
			// Once the responses run out, every further call gets this error response with empty
			// bytes and headers.
			return new TestResponse(null, "Out of responses", null);
		}
		
		/// <summary>Runs through the enumerator, thus cascading into any cuncurrent sub-enumerators</summary>
		public void SimulateCoroutine(IEnumerator enumerator)
		{
			// Flattening first lets MoveNext step through nested enumerators as well. The loop
			// runs synchronously until all of them finish.
			enumerator = ThreadingUtil.FlattenCoroutine(enumerator);
			while (enumerator.MoveNext())
				;
		}
	}
}
