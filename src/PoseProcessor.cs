/*
 * Renders reference screenshots of every team's uniforms. For each team it loads the home uniform
 * resource and then the road one, puts its textures on the player, helmet and pads renderers, and
 * captures the player from four angles, plus the goalie from four angles when PlayerBacksOnly is
 * off, into a screenshots folder. Start does not wait on the loads themselves; it paces them only
 * by counting frames. FinishLoading starts RenderScreenshots, which gets the current resource name
 * from Start through the TeamResourceName field.
 */
using System.IO;
using System.Collections;
using UnityEngine;
using Rebar.Util;

public class PoseProcessor: MonoBehaviour
{
	private const string ScreenshotsDir = "screenshots";

	public Renderer[] Renderers;
	public Renderer[] HelmetRenderers;
	public Renderer[] PadsRenderers;

	public GameObject UniformTextureCreatorPrefab;

	public Transform Player;
	public Transform Goalie;

	public string Name;
	public string Number;

	/// <summary>
	/// Passed to CaptureScreenshot as the supersize factor, which multiplies the screenshot
	/// resolution.
	/// </summary>
	public int ScaleFactor;
	/// <summary>
	/// When set, only the player's back view is captured and Start waits fewer frames per uniform.
	/// </summary>
	public bool PlayerBacksOnly;

	private string TeamResourceName;

	IEnumerator Start()
	{
		Directory.CreateDirectory(ScreenshotsDir);

		// Waits one frame before the first load.
		yield return new WaitForEndOfFrame();

		foreach (Team team in Team.Teams)
		{
			LoadTeamResource(team.HomeUniformSceneName, team.GoalieSceneName);
			// Each uniform gets 2 frames when only backs are rendered, or 9 frames otherwise.
			yield return new WaitForEndOfFrame();	// let it load

			// the player node takes care of 4 renders in one call...
			yield return new WaitForEndOfFrame();
        
            // ... and the goalies take 8 more renders in 8 more calls....
            if (!PlayerBacksOnly)
            {
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
            }

            LoadTeamResource(team.RoadUniformSceneName, team.GoalieSceneName);
            yield return new WaitForEndOfFrame();   // let it load

            // the player node takes care of 4 renders in one call...
            yield return new WaitForEndOfFrame();
            // ... and the goalies take 8 more renders in 8 more calls....
            if (!PlayerBacksOnly)
            {
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
            }
        }
	}

	void LoadTeamResource(string teamResourceName, string goalieScene)
	{
		// Stored so RenderScreenshots can build file names after the asynchronous load completes.
		TeamResourceName = teamResourceName;
		PrefabLoader.Load(teamResourceName, (go) => {
			go = (GameObject)GameObject.Instantiate(go);
		
			FinishLoading(go, goalieScene);
		});
	}

	void FinishLoading(GameObject obj, string goalieScene)
	{
		var uniformRes = obj.GetComponent<UniformResourceScript>();
		var block = new MaterialPropertyBlock();

		// Do we need to create a texture for it?
		const string alphabet = UniformResourceScript.CharacterOrder;
		// A full font, with one glyph per CharacterOrder character, means the shirt texture is
		// generated with Name and Number; otherwise the ready-made uniform texture is used.
		if (uniformRes.FontCharacters != null && uniformRes.FontCharacters.Length == alphabet.Length)
		{
			var textureCreator = Object.Instantiate(this.UniformTextureCreatorPrefab);
			var utc = textureCreator.GetComponent<UniformTextureCreator>();
			utc.SetTeamResources(uniformRes, Name, Number, 0);

			block.SetTexture("_MainTex", utc.Texture);
		}
		else
		{
			block.SetTexture("_MainTex", uniformRes.UniformTexture);
		}

		foreach (var renderer in Renderers)
		{
			renderer.SetPropertyBlock(block);
		}
		// The same block is reused: _MainTex is swapped to the helmet texture only after the body
		// renderers have been given the uniform texture.
		block.SetTexture("_MainTex", uniformRes.HelmetTexture);
		foreach (var renderer in HelmetRenderers)
		{
			renderer.SetPropertyBlock(block);
		}
		if (PadsRenderers != null && PadsRenderers.Length > 0)
		{
			// Pads get the goalie resource's texture once that prefab loads; the loaded copy is
			// destroyed right after its texture is taken.
			PrefabLoader.Load(goalieScene, (go) => {
				go = (GameObject)GameObject.Instantiate(go);

				GoalieResourceScript goalieRes = go.GetComponent<GoalieResourceScript>();
				block.SetTexture("_MainTex", goalieRes.GoaliePadsTexture);
				foreach (var renderer in PadsRenderers)
				{
					renderer.SetPropertyBlock(block);
				}

				GameObject.Destroy(go);
			});
		}

		Destroy(uniformRes.gameObject);  // lose the resource object

		// Started by a method-name string, so this text must match the coroutine's name.
		StartCoroutine("RenderScreenshots");
	}

	IEnumerator RenderScreenshots()
	{
		yield return new WaitForEndOfFrame();

		// Copied before the poses are shot, so a load that overwrites the field during the
		// following frames does not change this batch's file names.
		string teamResourceName = TeamResourceName;

		this.Player.gameObject.SetActive(true);
		Goalie.gameObject.SetActive(false);
			
		// home player
		Player.localEulerAngles = new Vector3(0f, 0f, 0f);
		// Each pose waits for the end of frame so the new rotation is rendered before the capture.
		yield return new WaitForEndOfFrame();
		// Example: a resource named Red gives screenshots/Red_hp_back.png; hp and hg mark home
		// player and home goalie shots.
		Application.CaptureScreenshot(ScreenshotsDir + "/" + teamResourceName + "_hp_back.png", ScaleFactor);

		if (!PlayerBacksOnly)
		{
			Player.localEulerAngles = new Vector3(0f, 90f, 0f);
			yield return new WaitForEndOfFrame();
			Application.CaptureScreenshot(ScreenshotsDir + "/" + teamResourceName + "_hp_right.png", ScaleFactor);

			Player.localEulerAngles = new Vector3(0f, 180f, 0f);
			yield return new WaitForEndOfFrame();
			Application.CaptureScreenshot(ScreenshotsDir + "/" + teamResourceName + "_hp_front.png", ScaleFactor);

			Player.localEulerAngles = new Vector3(0f, 270f, 0f);
			yield return new WaitForEndOfFrame();
			Application.CaptureScreenshot(ScreenshotsDir + "/" + teamResourceName + "_hp_left.png", ScaleFactor);

			// The player is hidden and the goalie shown so each capture contains one figure.
			this.Player.gameObject.SetActive(false);
			Goalie.gameObject.SetActive(true);

			// home goalie
			Goalie.localEulerAngles = new Vector3(0f, 0f, 0f);
			yield return new WaitForEndOfFrame();
			Application.CaptureScreenshot(ScreenshotsDir + "/" + teamResourceName + "_hg_back.png", ScaleFactor);

			Goalie.localEulerAngles = new Vector3(0f, 90f, 0f);
			yield return new WaitForEndOfFrame();
			Application.CaptureScreenshot(ScreenshotsDir + "/" + teamResourceName + "_hg_right.png", ScaleFactor);

			Goalie.localEulerAngles = new Vector3(0f, 180f, 0f);
			yield return new WaitForEndOfFrame();
			Application.CaptureScreenshot(ScreenshotsDir + "/" + teamResourceName + "_hg_front.png", ScaleFactor);

			Goalie.localEulerAngles = new Vector3(0f, 270f, 0f);
			yield return new WaitForEndOfFrame();
			Application.CaptureScreenshot(ScreenshotsDir + "/" + teamResourceName + "_hg_left.png", ScaleFactor);
		}
	}
}
