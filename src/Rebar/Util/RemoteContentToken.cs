/*
 * Holds what the content service returned for one bundle: its URL, version, optional CRC and size,
 * plus an in-memory expiry flag. GenerateToken checks JSON from the service or the token file, and
 * ToJSON writes the same keys back, so tokens persist through RemoteBundleManager's file.
 */
using System;

namespace Rebar.Util {
    public sealed class RemoteContentToken {
        internal readonly string URL;
        internal readonly int version;
        internal readonly uint crc;
        internal readonly bool hasCRC;
        internal readonly int contentSize;
        internal bool stale;


        /// <summary>
        /// Turns "\/" into "/" and spaces into "+"; a missing version stays 0 and a missing size
        /// becomes -1.
        /// </summary>
        private RemoteContentToken(JSONObject jsonObj)
        {
            URL = jsonObj.GetString("contentURL");
            URL = URL.Replace("\\/", "/");
            URL = URL.Replace(" ", "+");
            if (jsonObj.ContainsKey("contentVersion"))
                version = (int)jsonObj.GetNumber("contentVersion");
            hasCRC = jsonObj.ContainsKey("contentCRC");
            if (hasCRC)
                crc = (uint)jsonObj.GetNumber("contentCRC");
            contentSize = -1;
            if (jsonObj.ContainsKey("contentSize"))
                contentSize = (int)jsonObj.GetNumber("contentSize");
        }


        public static RemoteContentToken GenerateToken(string json, out string error)
        {
            return GenerateToken(JSONObject.Parse(json), out error);
        }

        /// <summary>
        /// Returns null with a null error for null input; an "error" key takes precedence over a
        /// contentURL.
        /// </summary>
        public static RemoteContentToken GenerateToken(JSONObject obj, out string error)
        {
            error = null;
            if (obj == null)
                return null;
            if (obj.ContainsKey("error"))
            {
                error = obj.GetString("error");
                return null;
            }
            if (!obj.ContainsKey("contentURL"))
            {
                error = "No URL returned";
                return null;
            }

            return new RemoteContentToken(obj);
        }

        public override bool Equals(object obj)
        {
            RemoteContentToken o = obj as RemoteContentToken;
            // The stale flag is not compared, so an expired token equals a fresh one with the same
            // fields and still finds its loaded bundle.
            return o != null && URL.Equals(o.URL) && version == o.version && crc == o.crc && hasCRC == o.hasCRC && contentSize == o.contentSize;
        }

        public override int GetHashCode()
        {
            return URL.GetHashCode() ^ version.GetHashCode() ^ crc.GetHashCode() ^ hasCRC.GetHashCode() ^ contentSize.GetHashCode();
        }

        public override string ToString()
        {
            return ToJSON().ToString();
        }

        /// <summary>
        /// stale is not written, so tokens read back from the file start unexpired.
        /// </summary>
        public JSONObject ToJSON(JSONObject obj = null)
        {
            if (obj == null)
                obj = new JSONObject();

            obj["contentURL"] = new JSONValue(URL);
            obj["contentVersion"] = new JSONValue((double)version);
            if (hasCRC)
                obj["contentCRC"] = new JSONValue((double)crc);
            if (contentSize >= 0)
                obj["contentSize"] = new JSONValue((double)contentSize);
            return obj;
        }

        /// <summary>
        /// An expired token makes GetContentCoroutine request a new one instead of using this one.
        /// </summary>
        public void ExpireToken()
        {
            stale = true;
        }

        public bool IsExpired { get { return stale; } }
    }
}
