using System.Collections;
using Rebar.Util;

namespace Rebar.Sauron
{
	/// <summary>
	/// One entry of a server content list. Its remote bundle is named by "bucketName" and
	/// "contentName" and fetched through RemoteBundleManager.
	/// </summary>
	public class ContentListItem
	{
		protected ContentListItem(JSONObject obj)
		{
			RCI = new RemoteContentIdentifier(obj);
		}

		public int ID { get; protected set; }

		public RemoteContentIdentifier RCI { get; private set; }

		public bool HasContent { get { return RCI.HasContent; } }

		public bool IsContentDownloaded { get { return RemoteBundleManager.Instance.IsCached(RCI); } }

		public RemoteContentToken BundleToken { get { return RemoteBundleManager.Instance.GetTokenForContent(RCI); } }

		/// <summary>Coroutine that fetches the bundle and reports to the delegate.</summary>
		public IEnumerator DownloadContent(IGetContentDelegate contentDelegate, float timeout)
		{
			return RemoteBundleManager.Instance.GetContentCoroutine(RCI, contentDelegate, timeout);
		}

		public virtual JSONObject ToJSON(JSONObject obj = null)
		{
			return RCI.ToJSON(obj);
		}
	}
}
