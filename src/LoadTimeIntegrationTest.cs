/*
 * Loads three scenes in turn and fails the integration test if any load takes longer than its
 * limit in milliseconds. Update starts the next scene's coroutine whenever the previous one has
 * finished, and passes once all scenes are done.
 */
using System;
using System.Collections;
using Rebar;
using Rebar.Analytics;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadTimeIntegrationTest : MonoBehaviour
{
    static readonly string[] testScenes = {"LoadingScene", "MainMenu", "GameScene"};
    /// <summary>
    /// Limits match testScenes by index, so both arrays must stay the same length; for example,
    /// GameScene fails if it takes more than 1000 ms.
    /// </summary>
    static readonly int[] maxLoadTimes = {100, 1000, 1000};

    private int curScene = -1;
    private bool running;
    private DateTime startTime;

    void Start()
    {
        IntegrationTestHelper.DontDestroyTestRunner();
        IntegrationTestHelper.DontDestroyTestObject("Tests");
        Analytics.SetAnalytics(new NullAnalytics());
    }
  
    void Update()
    {
        if (!running)
        {
            running = true;
            
            startTime = DateTime.Now;

            curScene += 1;
            if (curScene >= testScenes.Length)
            {
                IntegrationTest.Pass(gameObject);
            }
            else
            {
                StartCoroutine (RunOnScene(testScenes[curScene], maxLoadTimes[curScene]));
            }
        }
    }

    IEnumerator RunOnScene(string scene, int maxLoadTime)
    {
        AsyncOperation load = SceneManager.LoadSceneAsync(scene);
        yield return load;

        var sceneObject = GameObject.Find(scene);
        if (sceneObject != null)
        {
            Destroy(sceneObject);
        }
        
        var endTime = DateTime.Now;
        // The measured time includes destroying the scene-named object, since endTime is read
        // after it.
        var elapsed = (int)(endTime - startTime).TotalMilliseconds;

        if (elapsed > maxLoadTime)
        {
            // running stays true after a failure, so Update never starts the remaining scenes.
            IntegrationTest.Fail(gameObject, string.Format("Took {0} milliseconds to load {1} when {2} was expected", 
                                                           elapsed, scene, maxLoadTime));
        }
        else
        {
            Debug.Log(string.Format("Took {0} milliseconds to load {1} out of {2}", elapsed, scene, maxLoadTime));
            running = false;
        }
    }
}
