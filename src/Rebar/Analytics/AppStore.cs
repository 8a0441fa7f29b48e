namespace Rebar.Analytics {
	/// <summary>
	/// The store the build is published through; AppStoreExtensions maps it to names and store pages.
	/// </summary>
	public enum AppStore {
		Google,
		Amazon,
		Apple,
		Generic,
		Fuhu
	}
}
