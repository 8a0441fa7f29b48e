using UnityEngine;

namespace Rebar.Util
{
	/// <summary>
	/// Keeps the outcome of a download for polling: Done once it ended, then either
	/// DownloadedBundle or Error is set.
	/// </summary>
	public class GetContentSimpleDelegate : IGetContentDelegate
	{
		public bool Done { get; private set; }
		public AssetBundle DownloadedBundle { get; private set; }
		public RemoteContentToken Token { get; private set; }
		public string Error { get; private set; }
		public float Percent { get; private set; }
		public int TotalSizeInBytes { get; private set; }

		public void ContentRetrieved(AssetBundle bundle, RemoteContentToken cacheToken)
		{
			DownloadedBundle = bundle;
			Token = cacheToken;
			Percent = 1;
			Done = true;
		}

		/// <summary>A failure without a message still sets Error, so a failure is never mistaken for success.</summary>
		public void ContentNotRetrieved(string error)
		{
			Error = error ?? "Content not retrieved";
			Done = true;
		}

		public void Progress(float percent, int totalSizeInBytes)
		{
			Percent = percent;
			TotalSizeInBytes = totalSizeInBytes;
		}
	}
}
