/*
 * Names a piece of remote content by bucket and content name, with JSON round-tripping and value
 * equality; RemoteBundleManager replaces a null bucket with its default.
 */
using UnityEngine;

namespace Rebar.Util {
    public class RemoteContentIdentifier {
        public readonly string BucketName;
        public readonly string ContentName;

        /// <summary>
        /// Keys missing from the JSON leave the field null.
        /// </summary>
        public RemoteContentIdentifier(JSONObject obj)
        {
            if (obj.ContainsKey("bucketName"))
                BucketName = obj.GetString("bucketName");
            if (obj.ContainsKey("contentName"))
                ContentName = obj.GetString("contentName");
        }

        public RemoteContentIdentifier(string bucketName, string contentName)
        {
            BucketName = bucketName;
            ContentName = contentName;
        }

        public bool HasContent { get { return !string.IsNullOrEmpty(ContentName); } }

        public override string ToString()
        {
            return ToJSON().ToString();
        }

        /// <summary>
        /// Writes into the given object when one is passed and omits null fields, so the JSON
        /// constructor reads back the same identifier.
        /// </summary>
        public virtual JSONObject ToJSON(JSONObject obj = null)
        {
            if (obj == null)
                obj = new JSONObject();
            if (BucketName != null)
                obj["bucketName"] = BucketName;
            if (ContentName != null)
                obj["contentName"] = ContentName;
            return obj;
        }

        public override bool Equals(object obj)
        {
            RemoteContentIdentifier o = obj as RemoteContentIdentifier;
            return o != null && BucketName == o.BucketName && ContentName == o.ContentName;
        }

        /// <summary>
        /// Null fields hash as fixed placeholder strings, so identifiers with missing parts still
        /// hash consistently with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return (BucketName ?? "bucket").GetHashCode() ^ (ContentName ?? "content").GetHashCode();
        }
    }
}
