using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;
using Rebar.Sauron;
using System;

/// <summary>
/// A screen for viewing the belvaren and belvaren variables.
/// </summary>
public class DesignConsoleBelvarenScreen: DesignConsoleScreen
{
	/// <summary>
	/// Our control for displaying revision 
	/// </summary>
	DesignConsoleTextControl loadedRevisionText;
	DesignConsoleTextControl currentRevisionText;
	
	public DesignConsoleBelvarenScreen()
		: base("Belvaren")
	{
		// Both texts start empty and are filled by UpdateRevisionDisplay, which runs once here and
		// again on each belvaren or configuration load notification.
		loadedRevisionText = new DesignConsoleTextControl(string.Empty);
		currentRevisionText = new DesignConsoleTextControl(string.Empty);
		
		AddControl(loadedRevisionText);
		AddControl(currentRevisionText);
		
		UpdateRevisionDisplay();
		
		// Observers registered here are removed in OnHide and OnPop. Without that, the
		// notification center would keep updating this screen after it leaves the display.
		NotificationCenter.DefaultCenter.AddObserver(BelvarenChanged, "BelvarenLoaded", null, false);
		NotificationCenter.DefaultCenter.AddObserver(BelvarenChanged, "ConfigurationLoadedNotification", null, false);
		AddButton("Browse Values", BrowseVariables, null);
		AddButton("Redownload current revision", RefreshBelvaren);
		AddButton("Download specific revision", GotoDownloadBelvarenScreen, null);
		AddButton("Revert to built in file", Belvaren.ReloadBuiltinBelvaren);
	}
	
	/// <summary>
	/// The notification contents are ignored. Any load simply re-reads both revisions.
	/// </summary>
	void BelvarenChanged(Notification note)
	{
		UpdateRevisionDisplay();
	}
	
	void UpdateRevisionDisplay()
	{
		if (Belvaren.Instance == null)
		{
			loadedRevisionText.Text = "<color=red>No loaded belvaren!</color>";
			currentRevisionText.Text = "-";
		}
		else
		{
			// The loaded revision comes from the belvaren that is actually in use. The next line's
			// text shows the revision the app configuration asks for, so the two can be compared.
			loadedRevisionText.Text = "Loaded Revision: " + Belvaren.Instance.Revision;
			
			Sauron sauron = Sauron.Instance;
			if (sauron == null)
			{
				currentRevisionText.Text = "<color=red>Sauron unavailable</color>";
			}
			else
			{
				var belvarenSauronInfo = sauron.GetAppDictionary().Get<Dictionary<string, object>, string, object>("belvaren", null);
				// -1 is shown when the app configuration has no "revision" entry under "belvaren".
				currentRevisionText.Text = "Current (from app config): " + belvarenSauronInfo.Get<int, string, object>("revision", -1);
				string url;
				// The url is appended only when the belvaren section exists and carries one.
				if (belvarenSauronInfo != null && belvarenSauronInfo.TryGetValue("url", out url))
				{
					currentRevisionText.Text += "(" + url + ")";
				}
			}
		}
	}
	
	void BrowseVariables(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen(new DesignConsoleBelvarenListVariablesScreen());
	}
	
	void RefreshBelvaren()
	{
		Belvaren.DownloadCurrentBelvarenRevisionAgain();
	}
	
	void GotoDownloadBelvarenScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
	{
		parameters.Displayer.PushScreen(new DesignConsoleBelvarenDownloadSpecificRevision());
	}
	
	/// <summary>
	/// Observers are removed on both hide and pop, so either exit path stops updates.
	/// </summary>
	public override void OnHide()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	public override void OnPop()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	
	
	/// <summary>
	/// Chooses a revision number and a source, then downloads that revision. The URL text is
	/// refreshed whenever the revision or the source changes, so it always matches what Download
	/// will use.
	/// </summary>
	class DesignConsoleBelvarenDownloadSpecificRevision : DesignConsoleScreen
	{
		int revisionToDownload;
		DesignConsoleTextControl newURLText;
		bool test = true;
		
		public DesignConsoleBelvarenDownloadSpecificRevision()
			: base("Download new belvaren")
		{
			// The starting point is the loaded revision. This needs Belvaren.Instance to exist
			// when the screen is built.
			revisionToDownload = Belvaren.Instance.Revision;
			
			newURLText = new DesignConsoleTextControl(string.Empty);
			AddControl(newURLText);
			UpdateURLText();
			
			// The slider spans 50 revisions either side of the loaded one, clamped at 0. For
			// example, revision 30 gives a range of 0..80.
			AddIntSlider("Revision", Mathf.Max(revisionToDownload - 50, 0), revisionToDownload + 50, revisionToDownload, UpdateVersionToDownload);
			AddToggle("Use Test URL", test, delegate(bool b){test = b; UpdateURLText();});
			// The URL is read when the button is pressed, so the latest toggle and slider values
			// apply.
			AddButton("Download", delegate(){ Belvaren.Download(revisionToDownload, URL); });
		}
		
		void UpdateVersionToDownload(float newValue)
		{
			revisionToDownload = (int)newValue;
			UpdateURLText();
		}
		
		void UpdateURLText()
		{
			newURLText.Text = URL;
		}
		
		string URL
		{
			get
			{
				return string.Format(test ? "http://s3.amazonaws.com/example-game-bucket/belvaren/belvaren_{0}.plist.gz" : "http://config.example/belvaren/belvaren_{0}.plist.gz", revisionToDownload);
			}
		}
	}
	
	/// <summary>
	/// Base for screens that evaluate belvaren values at a chosen point in time. The sliders show
	/// 1-based numbers, and subclasses subtract 1 from each field except level when they build a
	/// BelvarenTime.
	/// </summary>
	class DesignConsoleBelvarenTimeScreen : DesignConsoleScreen
	{
		protected int season;
		protected int series;
		protected int game;
		protected int period;
		protected int shot;
		protected int level;
		
		public DesignConsoleBelvarenTimeScreen(string windowTitle) : base(windowTitle)
		{
			SaveGame data = TelratraSaveManager.Instance.CurrentSaveGame;
			// The save stores 0-based season and series numbers, so 1 is added for display.
			season = data.GameData.Season.SeasonNumber + 1;
			series = data.GameData.Season.SeriesNumber + 1;
			// The game number in the current series is the count of games already played plus one.
			// For example, 2 wins and 1 loss give game 4.
			game = data.GameData.Season.CurrentSeries.Wins + data.GameData.Season.CurrentSeries.Losses + 1;
			// Level is computed from experience and is used as is. It is not shifted like the
			// other fields.
			level = ExperienceManager.LevelForExperience((int)(data.GameData.PlayerAttributes.Experience));
			period = 1;
			shot = 1;
			
			AddText("View at time:");
			AddIntSlider("Season", 1, 110, season, delegate(float f){season = (int)f;});
			AddIntSlider("Series", 1, 34, series, delegate(float f){series = (int)f;});
			AddIntSlider("Game", 1, 7, game, delegate(float f){game = (int)f;});
			AddIntSlider("Period", 1, 3, period, delegate(float f){period = (int)f;});
			AddIntSlider("Shot", 1, 100, shot, delegate(float f){shot = (int)f;});
			AddIntSlider("Level", 1, 100, level, delegate(float f){level = (int)f;});
		}
	}
	
	/// <summary>
	/// Shows one variable at the chosen time and lets its value be overridden. The override slider
	/// range is from -max (or 0) up to max.
	/// </summary>
	class DesignConsoleBelvarenVariableScreen : DesignConsoleBelvarenTimeScreen
	{
		string key;
		float max;
		bool negatives;
		
		public DesignConsoleBelvarenVariableScreen(string keyToDisplay) : base(keyToDisplay)
		{
			key = keyToDisplay;
			SetupMax();
		}
		
		public override void OnGUI(DesignConsoleDisplayer displayer)
		{
			base.OnGUI(displayer);
			// Every field except level is converted back to 0-based.
			BelvarenTime belvarenTime = new BelvarenTime(season - 1, series - 1, game - 1, period - 1, shot - 1, level);
			double value = Belvaren.Instance.GetValue(key, belvarenTime, null, 0d);
			DesignConsoleTextControl.DisplayOnce(key, value.ToString());
			
			if (Belvaren.HasDesignConsoleOverride(key))
			{
				// The slider is drawn with the current evaluated value, and its result is written
				// back on every frame while an override exists.
				Belvaren.SetDesignConsoleOverride(key, DesignConsoleSliderControl.DisplayOnce("Override", negatives ? -max : 0, max, (float)value, DesignConsoleSliderControl.FloatDisplayer));
				if (DesignConsoleButtonControl.DisplayOnce("Larger Values"))
				{
					// Each press scales the range by ten. The range is capped at 1e10 in one
					// direction and floored at 1e-10 in the other.
					max = Mathf.Min(max * 10, 10000000000f);
				}
				if (DesignConsoleButtonControl.DisplayOnce("Smaller Values"))
				{
					max = Mathf.Max(max * .1f, .0000000001f);
				}
				if (DesignConsoleButtonControl.DisplayOnce(negatives ? "Positive values only" : "Negative Values"))
				{
					negatives = !negatives;
					// Switching to positive-only forces the override to its absolute value, so
					// that it fits inside the new 0..max range.
					if (!negatives)
					{
						Belvaren.SetDesignConsoleOverride(key, Mathf.Abs((float)value));
					}
				}
				
				
				if (DesignConsoleButtonControl.DisplayOnce("Remove Override"))
				{
					Belvaren.RemoveDesignConsoleOverride(key);
				}
			}
			else
			{
				if (DesignConsoleButtonControl.DisplayOnce("Override"))
				{
					Belvaren.SetDesignConsoleOverride(key, value);
					// The range is re-fitted to the value just captured by the override.
					SetupMax();
				}
			}
		}
		
		/// <summary>
		/// Sets max to the next power of ten above |value|, and allows negatives when the value is
		/// negative. For example, 37 gives log10 of about 1.57, floored to 1, so max = 100. A value
		/// of 0.05 gives floor(-1.3) = -2, so max = 0.1. Values below 1e-10 in size use 1.
		/// </summary>
		void SetupMax()
		{
			BelvarenTime belvarenTime = new BelvarenTime(season - 1, series - 1, game - 1, period - 1, shot - 1, level);
			double value = Belvaren.Instance.GetValue(key, belvarenTime, null, 0d);
			if (Mathf.Abs((float)value) < .0000000001f)
			{
				max = 1;
			}
			else
			{
				max = Mathf.Pow(10, 1 + Mathf.Floor(Mathf.Log10(Mathf.Abs((float)value))));
			}
			
			negatives = value < 0;
		}
	}
	
	/// <summary>
	/// Lists the variables directly under Prefix as buttons. Deeper names are grouped into one
	/// button per next-level prefix, and each of those opens a nested screen.
	/// </summary>
	class DesignConsoleBelvarenListVariablesScreen : DesignConsoleBelvarenTimeScreen
	{
		/// <summary>
		/// A key prefix of variables to show
		/// </summary>
		string Prefix;
		Dictionary<string, bool> displayedPrefixes = new Dictionary<string, bool>();
		
		/// <summary>
		/// Initializes a <see cref="DesignConsoleBelvarenListVariablesScreen"/> instance.
		/// </summary>
		/// <param name='prefix'>
		/// Prefix. If null, all variables will be displayed. Otherwise, only variables that start with this prefix will be displayed,
		/// and that prefix will be stripped before display. This also enables buttons that tell what variable trees can be browsed further.
		/// </param>
		public DesignConsoleBelvarenListVariablesScreen(string prefix = null) : base(prefix == null ? "Belvaren Values" : "Belvaren Values: " + prefix + "*")
		{
			Prefix = prefix;
		}
		
		public override void OnGUI(DesignConsoleDisplayer displayer)
		{
			// This is rebuilt on every GUI pass, because override state can change between frames.
			displayedPrefixes.Clear();
			
			BelvarenTime belvarenTime = new BelvarenTime(season - 1, series - 1, game - 1, period - 1, shot - 1, level);
			Belvaren belvaren = Belvaren.Instance;
			
			int prefixLength = Prefix == null ? 0 : Prefix.Length;
			foreach (var i in Belvaren.Instance.EnumerateSortedVariables)
			{
				if (Prefix == null || i.StartsWith(Prefix))
				{
					// The search starts after the current prefix. The prefix ends with a dot, so
					// this finds the next level. For example, under "goalie.", the name
					// "goalie.save.rate" groups as "goalie.save.".
					int firstDotPosition = i.IndexOf('.', prefixLength);
					if (firstDotPosition != -1)
					{
						string newPrefix = i.Substring(0, firstDotPosition + 1);
						if (Belvaren.HasDesignConsoleOverride(i))
						{
							// A group is marked as modified if any variable inside it has an
							// override. A later unmodified variable must never reset it to false.
							displayedPrefixes[newPrefix] = true;
						}
						else if (!displayedPrefixes.ContainsKey(newPrefix))
						{
							displayedPrefixes[newPrefix] = false;
						}
					}
					else
					{
						string text = i.Substring(prefixLength) + ": " + belvaren.GetValue(i, belvarenTime, null, 0d);
						
						if (Belvaren.HasDesignConsoleOverride(i))
						{
							text = GetModifiedTitle(text);
						}
						
					    if (DesignConsoleButtonControl.DisplayOnce(text))
						{
							displayer.PushScreen(new DesignConsoleBelvarenVariableScreen(i));
						}
					}
				}
			}
			
			// Group buttons are drawn after the plain variables, in dictionary order.
			foreach (KeyValuePair<string, bool> i in displayedPrefixes)
			{
				string keyPrefix = i.Key;
				// The parent prefix is stripped, so only the new segment and "*" are shown.
				string displayTitle = keyPrefix.Substring(prefixLength, keyPrefix.Length - prefixLength) + "*";
				
				if (i.Value)
				{
					displayTitle = GetModifiedTitle(displayTitle);
				}
			    if (DesignConsoleButtonControl.DisplayOnce(displayTitle))
				{
					displayer.PushScreen(new DesignConsoleBelvarenListVariablesScreen(keyPrefix));
				}
			}
		}
		
		static string GetModifiedTitle(string buttonTitle)
		{
		    return "<color=red><i>" + buttonTitle + "</i></color>";
		}
	}
}
