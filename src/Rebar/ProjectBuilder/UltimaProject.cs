namespace Rebar.ProjectBuilder
{
	/// <summary>
	/// Settings of the store archive this build is made for; the project builder sets them per archive.
	/// </summary>
	public static class UltimaProject
	{
		/// <summary>
		/// The store the archive goes to: "google" or "amazon" (SauronBehaviour compares it without case).
		/// </summary>
		public static string archiveType = "google";
	}
}
