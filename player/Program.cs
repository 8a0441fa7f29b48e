// The start: does the Unity player's part and no more. It sets the data folder (Application.persistentDataPath),
// registers the scenes and prefabs (GameScenes), loads the first scene and runs frames until the main menu is up or the
// game quits. The log goes to the console (Debug writes there). Exit code 0 when the main menu came up, 1 otherwise.
// With --test-scene NAME it loads that integration-test scene instead, as Unity's batch runner is given its scenes: exit
// code 0 only when each of its tests passed.
using System;
using UnityEngine;

namespace PlayerHost
{
	public static class Program
	{
		public const string DefaultDataFolder = "PlayerData";

		public static int Main(string[] args)
		{
			string data = DefaultDataFolder;
			string testScene = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
				else if (args[i].StartsWith("--data=", StringComparison.Ordinal)) data = args[i].Substring("--data=".Length);
				else if (args[i] == "--test-scene" && i + 1 < args.Length) testScene = args[++i];
				else if (args[i] == "--url" && i + 1 < args.Length) EngineHost.LaunchURL = args[++i];   // the link the app is opened with
				else if (args[i] == "--test-device") EngineHost.TestDevice = true;   // one of the maker's test devices, not a phone from a shop
				else
				{
					Console.Error.WriteLine("usage: dotnet run --project player [--data DIR] [--url LINK] [--test-device] [--test-scene NAME]   (default data folder: ./" + DefaultDataFolder + ")");
					return 2;
				}
			}
			EngineHost.SetDataPath(data);
			Console.WriteLine("Data folder: " + Application.persistentDataPath);

			GameScenes.Register();
			if (testScene != null) return GameScenes.RunTestScene(testScene) ? 0 : 1;
			bool mainMenu = GameScenes.StartToMainMenu();

			// The player closes the game: scripts get OnApplicationQuit, as on a device.
			Application.Quit();
			EngineHost.RunFrame();
			Console.WriteLine(mainMenu ? "The main menu is up." : "The main menu did not come up.");
			return mainMenu ? 0 : 1;
		}
	}
}
