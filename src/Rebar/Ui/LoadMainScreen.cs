/*
 * A loading-screen coroutine that caps the frame rate, runs an overridable pre-load step, waits
 * for the base load, then announces WillLoadInitialScene and loads SceneName.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using Rebar.Util;

namespace Rebar.Ui
{
	public class LoadMainScreen : LoadMainAssets
	{
		public string movieName;
		public string SceneName;
		public Color backgroundColor = Color.black;

		protected override IEnumerator StartLoad ()
		{
			Application.targetFrameRate = 5;

			yield return RunBeforeLoadingAssetBundles( );
			Debug.Log("Running on device");

			yield return StartCoroutine( base.StartLoad() );

			// Receivers are optional, and the message goes out before the scene load starts.
			this.SendMessage("WillLoadInitialScene", this, SendMessageOptions.DontRequireReceiver);

			SceneManager.LoadScene(SceneName);
		}

		protected virtual IEnumerator RunBeforeLoadingAssetBundles()
		{
			yield break;
		}
	}
}
