/*
 * Shows one GameObject in the hierarchy browser, reached through a path of GameObjects that starts
 * at a root. The screen title is the path joined with slashes. OnGUI offers an Active toggle, a
 * button for each component that pushes a component screen, and a button for each child that
 * pushes another screen of this kind with the path extended by one.
 */
using System;
using UnityEngine;

public class DesignConsoleHierarchyBrowserGameObjectScreen : DesignConsoleScreen {

    GameObject[] path;
    GameObject gameObject;

    public DesignConsoleHierarchyBrowserGameObjectScreen(GameObject[] gameObjects)
        : base(GetGameObjectName(gameObjects)) {

            path = gameObjects;

            if (path.Length > 0) {
                // An empty path leaves gameObject null, so OnGUI then shows the destroyed message.
                gameObject = path[path.Length - 1];
            }
        }

        static string GetGameObjectName( GameObject[] gameObjects ) {
            string toReturn = "/";
            foreach (GameObject go in gameObjects) {
                if (go) {
                    toReturn += go.name + "/";
                }
                else    toReturn += "<Destroyed GameObject>/";
            }
            // Example: objects named A and B build "/A/B/", and trimming the last character gives
            // "/A/B". An empty array builds "/", which trims to an empty string.
            return toReturn.Substring(0, toReturn.Length - 1);
        }

        public override void OnGUI(DesignConsoleDisplayer displayer) {
            if (!gameObject) {
                DesignConsoleTextControl.DisplayOnce("This game object has been destroyed.");
            } else {

                gameObject.SetActive(DesignConsoleToggleControl.DisplayOnce("Active", gameObject.activeSelf));

                DesignConsoleTextControl.DisplayOnce("Components:");

                Component[] components = gameObject.GetComponents<Component>();
                foreach (Component component in components) {
                    string componentName = component.GetType().ToString();

                    // Disabled behaviours, and inactive children below, are drawn in grey italics
                    // with rich-text markup so they stand apart from live ones.
                    if (component is Behaviour && !((Behaviour)component).enabled) {
                        componentName = "<color=#BBB><i>" + componentName + "</i></color>";
                    }

                    if (DesignConsoleButtonControl.DisplayOnce(componentName)) {
                        displayer.PushScreen(new DesignConsoleHierarchyBrowserComponentScreen(component));
                    }
                }


                DesignConsoleTextControl.DisplayOnce("Children:");

                foreach (Transform childTransform in gameObject.transform) {
                    GameObject child = childTransform.gameObject;
                    string childName = child.name;

                    if (!child.activeSelf) {
                        childName = "<color=#BBB><i>" + childName + "</i></color>";
                    }

                    if (DesignConsoleButtonControl.DisplayOnce(childName)) {
                        // A new array is built instead of changing path, so each pushed screen
                        // keeps its own path, and going back leaves this screen's title and path
                        // unchanged.
                        GameObject[] appendedPath = new GameObject[path.Length + 1];
                        Array.Copy(path, appendedPath, path.Length);
                        appendedPath[path.Length] = child;
                        displayer.PushScreen(new DesignConsoleHierarchyBrowserGameObjectScreen(appendedPath));
                    }
                }
            }
        }
    }
