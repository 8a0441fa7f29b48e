/*
 * Lists the scene's root GameObjects, meaning those with no parent transform, as buttons. Pressing
 * one pushes a GameObject screen whose path holds just that object. The list is built once in the
 * constructor, so objects created later do not appear until the screen is rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;

public class DesignConsoleHierarchyBrowserRootScreen : DesignConsoleScreen {

    public DesignConsoleHierarchyBrowserRootScreen()
        : base("Root Active Game Objects") {
            GameObject[] allGameObjects = Object.FindObjectsOfType<GameObject>();

            List<GameObject> rootGameObjects = new List<GameObject>();

            foreach( GameObject go in allGameObjects ) {
                if (go.transform.parent == null) {
                    rootGameObjects.Add(go);
                }
            }

            foreach (GameObject thisObject in rootGameObjects) {
                AddButton(thisObject.name, delegate(DesignConsoleButtonControl.ButtonClickParameters parameters) {
                    parameters.Displayer.PushScreen(new DesignConsoleHierarchyBrowserGameObjectScreen(new[] { thisObject }));
                });
            }
        }
    }
