/*
 * Offers one toggle button per scene listed in PrefabScenes. A toggle either loads that scene
 * additively and records its PrefabInScene object, or destroys the object already recorded.
 */
using Rebar.Ui;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PrefabTestScreen : DesignConsoleScreen
{
    GameObject[] instantiated;

    public PrefabTestScreen(ShowProfilingControls controls) : base("Prefab Tests")
    {
        var prefabCount = controls.PrefabScenes.Length;
        this.instantiated = new GameObject[prefabCount];
        for (int i = 0; i < prefabCount; i ++)
        {
            // i becomes the button context, which is read back as the slot index.
            AddButton("Toggle expensive prefab " + i, ToggleExpensivePrefab, i);
        }
    }

    void ToggleExpensivePrefab(DesignConsoleButtonControl.ButtonClickParameters args)
    {
        var index = (int)args.Context;
        // Unity's object test is false both for null and for destroyed objects.
        if (instantiated[index])
        {
            UnityEngine.Object.Destroy(instantiated[index]);
            instantiated[index] = null;
        }
        else
        {
            // Temporary object that runs the two queued steps and then destroys itself.
            var runner = new GameObject();
            runner.AddAction(() => {
                SceneManager.LoadScene(ShowProfilingControls.Instance.PrefabScenes[index], LoadSceneMode.Additive);
                // LoadScene completes in a later frame, so the search is queued as a second action
                // instead of running right after the call.
                runner.AddAction(() => {
                    var go = GameObject.Find("PrefabInScene");
                    if (go == null)
                    {
                        Debug.Log("Couldn't find the instantiated object.");
                    }
                    else
                    {
                        // Renaming keeps a later search for PrefabInScene from finding this
                        // already-recorded object.
                        go.name = "Loaded";
                        instantiated[index] = go;
                    }
                    UnityEngine.Object.Destroy(runner);
                });
            });
        }
    }
}
