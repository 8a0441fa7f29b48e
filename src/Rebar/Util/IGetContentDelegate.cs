using UnityEngine;

namespace Rebar.Util
{
	/// <summary>
	/// Listener for a remote bundle download through RemoteBundleManager. Exactly one of
	/// ContentRetrieved and ContentNotRetrieved ends a download; Progress may come before.
	/// </summary>
	public interface IGetContentDelegate
	{
		void ContentRetrieved(AssetBundle bundle, RemoteContentToken cacheToken);

		void ContentNotRetrieved(string error);

		void Progress(float percent, int totalSizeInBytes);
	}
}
