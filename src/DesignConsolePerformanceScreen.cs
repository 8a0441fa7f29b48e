/*
 * Builds a console screen of live rendering and quality settings, plus debug tools that switch
 * parts of the running game scene on and off and spawn test targets. Each slider or toggle takes
 * its starting value from the current engine or config setting when the screen is built, and
 * writes back through a delegate on change. A nested screen walks a scene hierarchy, drawing
 * activation checkboxes with expand flags it keeps across GUI passes. Target creation uses the
 * count chosen on a slider, held in a field that the button handler reads later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rebar;
using Rebar.Util;

public class DesignConsolePerformanceScreen : DesignConsoleScreen
{
    /// <summary>
    /// Count read by CreateTargets; it starts at 10 and the 1–100 slider changes it.
    /// </summary>
    private int targetsToCreate;
    /// <summary>
    /// Scene test object, looked up once at construction and possibly null; when it is missing, the
    /// crowd, net and effects toggles and both configure buttons are never added.
    /// </summary>
    private GameScenePerformanceTests tests;

    public DesignConsolePerformanceScreen()
        : base("Performance")
    {
        targetsToCreate = 10;

        // The toggle starts on only if an object with this exact name already exists, and
        // ToggleFramerate uses the same name to find it again.
        AddToggle("Framerate Display", GameObject.Find("Framerate Displayer") != null, ToggleFramerate);

        // Slider values arrive as floats, and the cast truncates them to ints before they are
        // applied.
        AddIntSlider("Target Framerate", 1, 60, Application.targetFrameRate, delegate(float f) { Application.targetFrameRate = (int)f; });
        AddIntSlider("Vsync Count", 0, 2, QualitySettings.vSyncCount, delegate(float f) { QualitySettings.vSyncCount = (int)f; });

        AddToggle("Reflections", AutomaticQualityAdjuster.ReflectionsEnabled, SetReflections);
        // The slider works in powers of two: position n means a 2^n texture and 0 means automatic
        // sizing. A stored size of 256 starts the slider at log2(256) = 8; dragging to 9.4 rounds
        // to 9, which is shown and stored as 512. A stored size of 0 starts at 0, shown as Auto.
        AddOtherSlider("Reflection Texture Size", 0, 10, GameplayConfigurationConstants.Instance.ReflectionTextureSize > 0 ? Mathf.Log((float)GameplayConfigurationConstants.Instance.ReflectionTextureSize, 2) : 0, SetReflectionsResolution, delegate(float f) { if (Mathf.Round(f) == 0) return "Auto"; return ((int) Mathf.Pow(2, Mathf.Round(f))).ToString(); });

        // The range covers every quality level name, and the label is the name at the truncated
        // index; the true argument tells the engine to apply expensive changes as well.
        AddControl(new DesignConsoleSliderControl("Quality Level", 0, QualitySettings.names.Length - 1, delegate { return QualitySettings.GetQualityLevel(); }, delegate(float f) { QualitySettings.SetQualityLevel((int) f, true); }, delegate(float f) { return QualitySettings.names[(int)f]; }));
        AddEnumSelectionGrid("Anisotropic Filtering", delegate { return QualitySettings.anisotropicFiltering; }, delegate(AnisotropicFiltering v) { QualitySettings.anisotropicFiltering = v; });
        AddEnumSelectionGrid("BlendWeights", delegate { return QualitySettings.blendWeights; }, delegate(BlendWeights v) { QualitySettings.blendWeights = v; });
        // Slider positions 0 to 3 index this table, so only these four values are ever written.
        // Reading back uses IndexOf: a current setting of 4 gives position 2, and a setting not in
        // the table gives -1.
        int[] antiAliasingOptions = new int[] { 0, 2, 4, 8 };
        AddControl(new DesignConsoleSliderControl("Antialiasing", 0, antiAliasingOptions.Length - 1, delegate() { return Array.IndexOf(antiAliasingOptions, QualitySettings.antiAliasing); }, delegate(float f) { QualitySettings.antiAliasing = antiAliasingOptions[(int)f]; }, delegate(float f) { return antiAliasingOptions[(int)f].ToString(); }));

        tests = GameObject.FindObjectOfType<GameScenePerformanceTests>();
        if (tests)
        {
            AddToggle("Show Crowd", tests.ShowCrowd, delegate(bool b) { tests.ShowCrowd = b; });
            AddToggle("Show Net", tests.ShowNet, delegate(bool b) { tests.ShowNet = b; });
            AddToggle("Show Effects", tests.ShowEffects, delegate(bool b) { tests.ShowEffects = b; });

            AddButton("Configure Effects...", GotoEffectScreen);
            AddButton("Configure Everything...", GotoEverythingScreen);
        }
        AddButton("Fonts", GotoFontsScreen);

        AddIntSlider("Targets to create", 1, 100, targetsToCreate, delegate(float v) { targetsToCreate = (int)v; });
        AddButton("Create Targets", CreateTargets);
    }

    /// <summary>
    /// Creates or destroys the display only when its presence differs from the requested state, so
    /// calling twice with the same value does nothing the second time.
    /// </summary>
    private void ToggleFramerate(bool shouldBeOn)
    {
        GameObject obj = GameObject.Find("Framerate Displayer");
        if (obj != null && !shouldBeOn)
        {
            GameObject.Destroy(obj);
        }
        else if (obj == null && shouldBeOn)
        {
            // The new object gets a text box and an FPS label updater; the text box is aligned
            // top-right, placed, sized from the main camera's aspect, and refreshed before its
            // child MeshRenderer is looked up below.
            obj = new GameObject("Framerate Displayer", typeof(Rebar.Ui.TextBox), typeof(Rebar.Ui.UpdateFPSLabel));
            Rebar.Ui.TextBox frameRateText = obj.GetComponent<Rebar.Ui.TextBox>();
            frameRateText.HorizontalAlign = Rebar.Ui.TextBox.HorizontalAlignment.Right;
            frameRateText.VerticalAlign = Rebar.Ui.TextBox.VerticalAlignment.Top;
            frameRateText.FontSize = 12;
            frameRateText.transform.position = new Vector3(0, 7, 0);
            frameRateText.Size = new Vector2(Camera.main.aspect * 16, 1);
            frameRateText.UpdateForEditor();

            // The text mesh goes on the UI layer and UI sorting layer with a high sorting order,
            // so it sorts above lower orders in that layer.
            MeshRenderer textMesh = frameRateText.GetComponentInChildren<MeshRenderer>();
            textMesh.sortingOrder = 10000;
            textMesh.sortingLayerName = "UI";
            textMesh.gameObject.layer = LayerMask.NameToLayer("UI");
        }
    }

    /// <summary>
    /// Writes the flag that sets the starting state of the Reflections toggle the next time this
    /// screen is built.
    /// </summary>
    private void SetReflections(bool b)
    {
        AutomaticQualityAdjuster.ReflectionsEnabled = b;
        Reflector reflectorObject = GameObject.FindObjectOfType<Reflector>();
        if (reflectorObject != null)
        {
            AutomaticQualityAdjuster.ReflectionsEnabled = b;
        }
    }

    /// <summary>
    /// Turns a slider position into a stored texture size with the same rounding the display
    /// formatter uses, so the label and the stored value agree: 3.6 rounds to 4 and stores 16,
    /// while 0 stores 0 for automatic sizing.
    /// </summary>
    private void SetReflectionsResolution(float f)
    {
        float roundedValue = Mathf.Round(f);
        if (roundedValue == 0)
        {
            GameplayConfigurationConstants.Instance.ReflectionTextureSize = 0;
        }
        else
        {
            GameplayConfigurationConstants.Instance.ReflectionTextureSize = (int)Mathf.Pow(2, roundedValue);
        }
        // If the scene has a Reflector, the new size takes effect at once: in automatic mode the
        // Reflector chooses its own size, otherwise it takes the configured size.
        Reflector reflectorObject = GameObject.FindObjectOfType<Reflector>();
        if (reflectorObject != null)
        {
            if (roundedValue == 0)
            {
                reflectorObject.m_TextureSize = reflectorObject.ChooseTextureSize();
            }
            else
            {
                reflectorObject.m_TextureSize = GameplayConfigurationConstants.Instance.ReflectionTextureSize;
            }
        }
    }

    /// <summary>
    /// Screen that draws a checkbox for a GameObject and, recursively, for its children, so a
    /// tester can switch objects on and off while the scene runs.
    /// </summary>
    private class DesignConsoleConfigureObjectsScreen : DesignConsoleScreen
    {
        /// <summary>
        /// Root of the hierarchy shown; Unity's bool test on it becomes false once the object is
        /// destroyed, for example after the scene is left or reloaded.
        /// </summary>
        private GameObject Root;

        public DesignConsoleConfigureObjectsScreen(string name, GameObject root)
            : base(name + " Configuration")
        {
            Root = root;
        }

        public override void OnGUI(DesignConsoleDisplayer displayer)
        {
            if (Root)
            {
                DisplayCheckboxesForActivatedObjectsRecursively(Root, string.Empty, 0, 0);
            }
            else
            {
                DesignConsoleTextControl.DisplayOnce("You've left the game scene or reloaded it. Your current configuration was lost.");
            }
        }

        /// <summary>
        /// Expand flags indexed first by tree depth and then by a node's position among its
        /// siblings, so nodes at the same depth with the same sibling position share one flag;
        /// unset entries count as collapsed.
        /// </summary>
        private List<List<bool>> expanded = new List<List<bool>>();

        /// <summary>
        /// Runs on every GUI pass: the checkbox result goes straight back into SetActive, and
        /// children are drawn only while the object is active and its expand flag is set. Each
        /// level adds four spaces to the label prefix to indent it.
        /// </summary>
        private void DisplayCheckboxesForActivatedObjectsRecursively(GameObject go, string prefix, int level, int index)
        {
            GUILayout.BeginHorizontal();
            go.SetActive(DesignConsoleToggleControl.DisplayOnce(prefix + go.name, go.activeSelf));
            SetExpanded(level, index, DesignConsoleToggleControl.DisplayOnce("expand", GetExpanded(level, index)));
            GUILayout.EndHorizontal();

            if (go.activeSelf && GetExpanded(level, index))
            {
                int i = 0;
                foreach (Transform transform in go.transform)
                {
                    DisplayCheckboxesForActivatedObjectsRecursively(transform.gameObject, prefix + "    ", level + 1, i);
                    ++i;
                }
            }
        }

        /// <summary>
        /// Reads a flag without growing the lists; any position never set counts as collapsed.
        /// </summary>
        private bool GetExpanded(int level, int index)
        {
            if (expanded.Count > level && expanded[level].Count > index)
            {
                return expanded[level][index];
            }
            return false;
        }

        /// <summary>
        /// Pads the outer list with empty levels, and the level with false entries, until the
        /// position exists. Starting empty, SetExpanded(2, 3, true) adds three levels, pads level 2
        /// to four entries and then sets index 3.
        /// </summary>
        private void SetExpanded(int level, int index, bool value)
        {
            while (expanded.Count <= level)
            {
                expanded.Add(new List<bool>());
            }
            List<bool> levelExpanded = expanded[level];
            while (levelExpanded.Count <= index)
            {
                levelExpanded.Add(false);
            }
            expanded[level][index] = value;
        }
    }

    /// <summary>
    /// Shows the test object's own subtree; tests is not null here, because this button is added
    /// only when the object was found.
    /// </summary>
    private void GotoEffectScreen(DesignConsoleButtonControl.ButtonClickParameters args)
    {
        args.Displayer.PushScreen(new DesignConsoleConfigureObjectsScreen("Effects", tests.gameObject));
    }

    /// <summary>
    /// Shows the whole hierarchy under the root transform of the test object.
    /// </summary>
    private void GotoEverythingScreen(DesignConsoleButtonControl.ButtonClickParameters args)
    {
        args.Displayer.PushScreen(new DesignConsoleConfigureObjectsScreen("Game Scene", tests.transform.root.gameObject));
    }

    private void GotoFontsScreen(DesignConsoleButtonControl.ButtonClickParameters args)
    {
        args.Displayer.PushScreen(new DesignConsoleFontsScreen());
    }

    /// <summary>
    /// Replaces every current play in a TargetSmashGame with one play of targetsToCreate identical
    /// targets; does nothing when there is no scene controller or the game is another type.
    /// </summary>
    private void CreateTargets()
    {
        // The property searches the scene on every access, so it is read once into a local.
        GameSceneController controller = GameSceneController;
        TargetSmashGame game = controller == null ? null : controller.Game as TargetSmashGame;
        if (game != null)
        {
            Target[] targets = new Target[targetsToCreate];
            for (int i = 0; i < targetsToCreate; ++i)
            {
                targets[i] = new Target(new TargetType("Large", 1), new TargetMovement(new Vector2(0, 0.5f)));
            }
            ActivePlay play = new ActivePlay(new Play(10, targets, false, false), false);
            // Existing plays are killed before the new one is added, so only the test targets
            // remain.
            game.KillAllPlays();
            game.AddPlay(play);
        }
    }
}
