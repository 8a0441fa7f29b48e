using System;
using Rebar;
using Rebar.Saving;

public class DesignConsoleCognitoScreen : DesignConsoleScreen
{
	public DesignConsoleCognitoScreen() : base("Cognito")
	{
		bool enabled = false;

#if UNITY_EDITOR
		enabled = true;
#elif UNITY_STANDALONE_OSX || UNITY_IOS || UNITY_ANDROID

		enabled = true;
#endif

		if (!enabled)
		{
			AddText("Cognito is NOT SUPPORTED on this platform (or is DISABLED due to an error or because app version is outdated.)");
		}
		else
		{
			AddText("Cognito is enabled.");
		}

		AddButton("Sync", delegate()
		{
			TelratraSaveManager.Instance.Synchronize();
		});

		AddButton("Save If Necessary", delegate()
		{
			TelratraSaveManager.Instance.SaveData(forceSave: false);
		});

		AddButton("Force Save Now", delegate()
		{
			TelratraSaveManager.Instance.SaveData(forceSave: true);
		});

		AddButton("Delete Dataset", DeleteDataset);

		AddButton("Wipe Data & Sign Out", delegate()
		{
			TelratraSaveManager.Instance.SignOutAndResetGame();
		});

		int action = 0;

		int actionCount;
		int.TryParse(Cognito.Cognito.CognitoBridgePerformDebugActions((int)Cognito.Cognito.CognitoDebugAction.GetActionsCount), out actionCount);

		AddIntSlider("Debug Action", 0, actionCount, action, (f) => { action = (int)f; });
		DesignConsoleTextControl resultText = new DesignConsoleTextControl("Result:");

		AddButton("Perform Debug Action", delegate()
		{
			string s = Cognito.Cognito.CognitoBridgePerformDebugActions(action);
			resultText.Text = "Result: " + (s ?? "<i>null</i>");
		});

		AddControl(resultText);
	}

	private void DeleteDataset(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		DesignConsoleScreen confirmScreen = new DesignConsoleScreen("Confirm delete dataset");
		confirmScreen.AddText("Are you sure?");
		confirmScreen.AddButton("Delete Dataset", ReallyDeleteDataset);
		confirmScreen.AddButton("Cancel", () =>
		{
			parameters.Displayer.PopScreen();
		});

		parameters.Displayer.PushScreen(confirmScreen);
	}

	private void ReallyDeleteDataset(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		if (!Cognito.Cognito.Supported)
		{
			return;
		}

		using (Cognito.Dataset set = Cognito.Cognito.OpenOrCreateDataset("Main"))
		{
			set.Delete();
			set.Synchronize();
		}

		parameters.Displayer.PopScreen();
	}
}
