/*
 * Holds the app name, build type, store and variation ID fixed at construction; AppInstanceManager
 * builds one from its constructor arguments.
 */
namespace Rebar.Analytics {
	public class AppVariation {
		public AppVariation (string appID, string buildType, AppStore storeType, short appVariationID) {
			AppName = appID;
			Build = buildType;
			Store = storeType;
			AppVariationID = appVariationID;
		}

		public string AppName { get; private set; }
		public string Build { get; private set; }
		public AppStore Store { get; private set; }
		public short AppVariationID { get; private set; }
	}
}
