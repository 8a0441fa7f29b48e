// The game's servers that the start answers in-process (stubs/GameServers): the content service, which serves the away
// uniforms, and Sauron's session control, inbox, game data (uploads and recovery downloads) and house ads' list.
using System;
using GameServers;
using UnityEngine;

namespace PlayerHost
{
	public static partial class GameScenes
	{
		/// <summary>The content service the start answers: the bundles RemoteBundleManager downloads.</summary>
		public static ContentService ContentService { get; private set; }
		/// <summary>Sauron's session control, inbox, game data and house ads' list, as the start answers them.</summary>
		public static SauronServer SauronServer { get; private set; }

		static partial void ServerParts()
		{
			// The away uniforms (AwayUniforms, in RemoteResourceDownloader's bucket): each team's road uniform.
			ContentService = new ContentService();
			ContentService.Add("telratra", SceneClassificationInfo.Classifications.AwayUniforms.GetFileName(), 1,
				Array.ConvertAll(Team.Teams, team => Uniform(team.RoadUniformSceneName, false).gameObject));
			EngineHost.RegisterHost(ContentService.HostName, ContentService.Answer);

			// Sauron answers with the app config the start ships, for the app's version, and holds the inbox's messages.
			var shipped = System.IO.File.ReadAllBytes(System.IO.Path.Combine(AppContext.BaseDirectory, "AppConfig", "DefaultAndroidAppConfig.bytes"));
			SauronServer = new SauronServer(1, shipped[5..], new LimitedConcreteAnalytics.LimitedLifecycleHandler().GetCurrentAppInstance().VersionName);
			foreach (var (id, title) in new[] { (1, "Welcome to the league!"), (2, "Challenge a friend in versus mode") })
			{
				var message = new Rebar.Util.JSONObject();
				message["messageID"] = id;
				message["title"] = title;
				SauronServer.Messages.Add(message);
			}
			EngineHost.RegisterHost(Rebar.Sauron.Sauron.HostName, SauronServer.Answer);
		}

		/// <summary>A team's uniform: its textures and name plate blank.</summary>
		static UniformResourceScript Uniform(string name, bool register)
		{
			var uniform = (UniformResourceScript)Prefab(name, typeof(UniformResourceScript), register);
			uniform.UniformTexture = uniform.HelmetTexture = Blank<Texture2D>(name);
			uniform.NameBackground = uniform.NameBorder = Blank<Sprite>(name);
			return uniform;
		}
	}
}
