/*
 * Uploads a caller's byte payload to the server and downloads stored data back by key, each as a
 * coroutine scheduled through ThreadingUtil. Both requests are built the same way: a header
 * written into a memory stream, then a gzip stream wrapped by ExtendedDataOutputStream carrying
 * UTF key/value pairs and the shared request parameters. Uploads also append the length-prefixed
 * data and read a JSON reply, while downloads scan a sequence of response objects for the game
 * data. Callers get an Error whose Type separates transport failures from server-side ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using UnityEngine;
using Rebar;
using Rebar.Util;
using Rebar.Analytics;
using Rebar.Sauron.Util;

namespace Rebar.Sauron
{
	public class GameDataTransfer
	{
		public GameDataTransfer()
		{}
			
		/// <summary>
		/// Result handed to callbacks; NoError carries a null Detail and means success.
		/// </summary>
		public struct Error
		{
			public readonly Type ErrorType;
			public readonly string Detail;
			
			public Error (Type type, string detail)
			{
				ErrorType = type;
				Detail = detail;
			}

			public static Error NoError {
				get {
					return new Error(Type.NoError, null);
				}
			}
			
			/// <summary>
			/// NetworkError is used when the request reports an error string; ServerError when a
			/// reply arrived but was unparseable, held an error, or lacked game data.
			/// </summary>
			public enum Type
			{
				NoError = 0,
				NetworkError = 1,
				ServerError = 2
			}
		}
		
		/// <summary>
		/// Eagerly created shared instance; the constructor is public, so other instances can still
		/// be made.
		/// </summary>
		static GameDataTransfer instance = new GameDataTransfer();
		public static GameDataTransfer Instance
		{
			get
			{
				return instance;
			}
		}
        
		/// <summary>
		/// Response object type carrying the downloaded payload, checked beside
		/// ResponseObject.ResponseTypeError when scanning download replies.
		/// </summary>
		const byte ResponseTypeGameData = 2;
		readonly String UploadURL = "https://" + Sauron.HostName + "/uploadGameData";
		readonly String DownloadURL = "https://" + Sauron.HostName + "/downloadGameData";
		
		/// <summary>
		/// Returns at once; the upload runs as a flattened coroutine scheduled with zero delay, and
		/// callback may be null.
		/// </summary>
		public void TransferToServer(byte[] data, bool dontReplaceData, bool shortExpirationDate, bool sendRecoveryLink, Action<Error> callback = null)
		{
			ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(DoTransferToServer(data, dontReplaceData, shortExpirationDate, sendRecoveryLink, callback)), 0);
		}

		IEnumerator DoTransferToServer(byte[] data, bool dontReplaceData, bool shortExpirationDate, bool sendRecoveryLink, Action<Error> callback)
		{
			var baseOutput = new MemoryStream();
			// The header goes in before the gzip wrapper exists, so it sits uncompressed ahead of
			// the compressed body.
			Sauron.WriteSauronHeader(baseOutput, 4, 3);
			var zipStream = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(baseOutput);
			var output = new ExtendedDataOutputStream(zipStream);
			
			// Each option is sent only when true, as its key followed by "true"; a missing key
			// stands for false.
			if (dontReplaceData) {
				output.WriteUTF("dontReplaceData");
				output.WriteUTF("true");
			}
			
			if (shortExpirationDate) {
				output.WriteUTF("shortExpirationDate");
				output.WriteUTF("true");
			}
			
			if (sendRecoveryLink) {
				output.WriteUTF("sendRecoveryLink");
				output.WriteUTF("true");
			}
			
			bool ignore;
			RequestParameters.Instance.WriteParametersToStream(output, false, false, out ignore, false);
			
			// The length prefix tells the reader where the raw bytes end; a null data array throws
			// here.
			output.WriteInt(data.Length);
			output.Write(data);
			
			// Closing finishes the gzip stream, so ToArray must come after it or the body would be
			// incomplete.
			output.Close();

			using (var request = new SauronRequest(null, UploadURL, baseOutput.ToArray ()))
			{
				yield return request.MakeRequest();
				
				// Any non-empty request error counts as a network failure and the reply body is
				// not examined.
				if (!(string.IsNullOrEmpty(request.Error)))
				{
					string error = "Failed to transfer game data to the server: " + request.Error;
					Debug.LogError (error);
					
					if (callback != null) {
						callback(new Error(Error.Type.NetworkError, error));
					}
					yield break;
				}
			
				// Replies are JSON: a null parse result or an "error" key is a server error, and
				// anything else counts as success.
				JSONObject result = JSONObject.Parse (request.Text);
				if (result == null) {
					string error = "Invalid response while transferring game data to the server";
					Debug.LogError (error);
					
					if (callback != null) {
						callback(new Error(Error.Type.ServerError, error));
					}
					yield break;
				}
			
				if (result.ContainsKey ("error")) {
					string error = "Error transferring game data to the server: " + result.GetString("error");
					Debug.LogError (error);
					
					if (callback != null) {
						callback(new Error(Error.Type.ServerError, error));
					}
					yield break;
				}
			}
			
			if (callback != null) {
				callback(Error.NoError);
			}
			yield break;
		}
			
		public void TransferFromServer(string gameDataKey, Action<byte[], Error> callback)
		{
			ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(DoTransferFromServer(gameDataKey, callback)), 0);
		}

		/// <summary>
		/// Same request layout as the upload, but sending the key instead of option flags and with
		/// no data block.
		/// </summary>
		IEnumerator DoTransferFromServer(string gameDataKey, Action<byte[], Error> callback)
		{
			var baseOutput = new MemoryStream();
			Sauron.WriteSauronHeader(baseOutput, 4, 3);
			var zipStream = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(baseOutput);
			var output = new ExtendedDataOutputStream(zipStream);
			
			output.WriteUTF("gameDataKey");
			output.WriteUTF(gameDataKey);
			
			bool ignore;
			RequestParameters.Instance.WriteParametersToStream(output, false, false, out ignore, false);
			
			output.Close();
			
			using (var request = new SauronRequest(null, DownloadURL, baseOutput.ToArray ()))
			{
				yield return request.MakeRequest();
				
				if (!(string.IsNullOrEmpty(request.Error)))
				{
					string error = "Failed to transfer game data from the server: " + request.Error;
					Debug.LogError(error);
					
					if (callback != null) {
						callback(null, new Error(Error.Type.NetworkError, error));
					}
					yield break;
				}
				
				// Objects are read in order and the first error or game data object ends the
				// coroutine, so anything after it is ignored.
				var responseObjects = ResponseObject.ReadResponseObjects(request.Bytes);
				foreach (var response in responseObjects) {
					switch (response.Type) {
					case ResponseObject.ResponseTypeError: {
						string error = "Server returned error: " + response.PayloadAsString;
						Debug.LogError(error);
						
						if (callback != null) {
							callback(null, new Error(Error.Type.ServerError, error));
						}
						yield break;
					}
					case ResponseTypeGameData: {
						if (callback != null) {
							callback(response.Payload, Error.NoError);
						}
						yield break;
					}
				}
					Debug.Log("Skipping unknown object type " + response.Type + " of length " + response.Length);
				}
				
				// Reached when the reply holds no objects or only unknown types.
				string missing = "No game data in response from the server";
				Debug.LogError(missing);
				
				if (callback != null) {
					callback(null, new Error(Error.Type.ServerError, missing));
				}
			}
		}
	}
}
