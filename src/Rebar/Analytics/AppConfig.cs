/*
 * Pairs a config ID with its raw bytes; both fields are public and mutable.
 */
namespace Rebar.Analytics {
	public class AppConfig {

		public AppConfig (long id, byte[] data) {
			appConfigID = id;
			appConfigData = data;
		}

		public long appConfigID;
		public byte[] appConfigData;
	}
}
