/*
 * Integration test that loads every scene in Levels in order, forces a garbage collection after
 * each one finishes loading, and passes once the list runs out. Update switches on
 * hasSimulatedLowMemory: true means the next scene should be requested, and false means the last
 * requested load has finished and a collection is due.
 */
using UnityEngine;
using System;
using Rebar;
using Rebar.Analytics;

public class LowMemoryIntegrationTestScript : MonoBehaviour {
	private int NextIndex = 0;
	private int CurrentIndex;
	/// <summary>
	/// Starts true so the first Update loads Levels[0] instead of collecting.
	/// </summary>
	private bool hasSimulatedLowMemory = true;
	private string[] Levels = new String[] {
		"LoadingScene", "MainMenu", "LockerRoomScene", "LadderScene", "ConflictScene", "GameScene"
	};

	void Start() {
		IntegrationTestHelper.DontDestroyTestRunner();
		IntegrationTestHelper.DontDestroyTestObject("Tests");
		Analytics.SetAnalytics(new NullAnalytics());
	}

	// Update is called once per frame
	void Update () {
		if (!Application.isLoadingLevel && hasSimulatedLowMemory) {
			bool hasMoreScenes = LoadNextScene();
        	if (!hasMoreScenes) {
                IntegrationTest.Pass();
            }
    	} 
    	else if (!Application.isLoadingLevel && !hasSimulatedLowMemory) {
    		// the previous scene loaded so clean up
    		GC.Collect();
    		Debug.Log("Forced GC on level " + Levels[CurrentIndex]);
    		hasSimulatedLowMemory = true;
    	}
	}

	private bool LoadNextScene() {
		if (NextIndex < Levels.Length) {
			// cleanup previous scene just cause
			GameObject previousScene = GameObject.Find(Levels[CurrentIndex]);
			// On the first call CurrentIndex is still 0, so this searches for an object named
			// LoadingScene.
			if(previousScene != null) {
				Destroy(previousScene.gameObject, 0f);
			}

			CurrentIndex = NextIndex;
			NextIndex += 1;
			// Cleared so the frame after this load completes runs the collection branch.
			hasSimulatedLowMemory = false;
			Application.LoadLevel(Levels[CurrentIndex]);
			return true;
		} 
		return false;
	}
}
