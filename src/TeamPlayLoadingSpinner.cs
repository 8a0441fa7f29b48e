using UnityEngine;

using Rebar.Ui;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;

/// <summary>
/// A component that can activate and deactivate a spinning object when data loading begins and ends.
/// </summary>
public class TeamPlayLoadingSpinner : MonoBehaviour {
	/// <summary>
	/// Gets or sets the parent <see cref="TeamPlaySceneController"/> controller.
	/// </summary>
	public TeamPlaySceneController Controller = null;

	/// <summary>
	/// Starts this instance.
	/// </summary>
	private void Start() {
		NotificationCenter.DefaultCenter.AddObserver(this.DataLoadingChanged,
		                                 "DataLoadingChanged",
		                                 Controller);
		// Run the event once to set things up.
		DataLoadingChanged(null);
	}

	/// <summary>
	/// Triggered when loading starts and stops.
	/// </summary>
	/// <param name="note">Note.</param>
	private void DataLoadingChanged(Notification note) {
		// The spinner stays visible while any fetch is pending and hides only once the count is
		// back to 0.
		gameObject.SetActive(Controller.DataLoading != 0);
	}
}
