/*
 * Shows a rotatable 3D preview of the player in uniform. A dedicated camera renders the model into
 * a square render texture used by a quad material, and horizontal scrolling spins the model. Team
 * and away changes load that team's uniform resource prefab asynchronously, one load at a time.
 * Name, number and skin color changes rebuild the uniform through the uniform loader, but only
 * once the current team's resources are loaded and the render texture exists.
 */
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;

public class LockerRoomPlayerController : MonoBehaviour, IScrollable
{
    private const float DesignHeight = 16f;
    /// <summary>
    /// Horizontal page count of the scroll controller, read in Start; one full turn spans all
    /// pages.
    /// </summary>
    private float TotalPages;

    public Material PlayerQuadMaterial;
    public Camera PlayerRenderCamera;
    public GameObject PlayerRenderer;
    public GameObject PlayerDisplayer;

    public LockerRoomPlayerUniformLoader UniformLoader;
    public GameObject PlayerModel;

    private Team team;
    private string nameOnUniform;
    private string number;
    private int skinColor;
    
    private bool away;

    private GameObject loadedTeamResourceObject;
    /// <summary>
    /// Non-null while a prefab load is in flight; it also serves as the guard that keeps loads from
    /// overlapping.
    /// </summary>
    private Team loadingTeam;
    private bool loadingAway;

    private Team loadedTeam;
    private bool loadedAway;

    void IScrollable.SetScrollLocation(ScrollController scrollController, float x, float y)
    {
        // Maps scroll pages to a rotation about the vertical axis; with 4 pages, x = 1 gives 90
        // degrees and x = 2 gives 180.
        PlayerModel.transform.localRotation = Quaternion.AngleAxis(x * 360 / TotalPages, Vector3.up);
    }

    private void Start()
    {
        var scrollController = GetComponent<ScrollController>();
        scrollController.AddScrollable(this);
        TotalPages = scrollController.PageCountX;

        // Sizes the texture to the preview's on-screen size. Example: a 1080-pixel-high screen
        // gives 67.5 pixels per unit; a 4 x 6 size uses 6, so 405 pixels, rounded up to 512.
        var unitsToPixels = Screen.height / DesignHeight; // pixels per unit
        var logicalSize = GetComponent<SizeBehavior>().Size;

        var maxLogicalDimension = Mathf.Max(logicalSize.x, logicalSize.y);
        int textureSize = (int)(maxLogicalDimension * unitsToPixels);
        int powerOfTwoSize = Mathf.NextPowerOfTwo(textureSize);

        var playerRenderTexture = new RenderTexture(powerOfTwoSize, powerOfTwoSize, 16, RenderTextureFormat.ARGB32);
        PlayerQuadMaterial.SetTexture("_MainTex", playerRenderTexture);
        PlayerRenderCamera.targetTexture = playerRenderTexture;
        PlayerRenderCamera.ResetAspect();
        PlayerRenderCamera.aspect = logicalSize.x / logicalSize.y;
        
        // Both stay hidden until RemakeUniform has something to show.
        PlayerDisplayer.SetActive(false);
        PlayerRenderer.SetActive(false);

        // If resources finished loading before Start created the texture, the uniform that
        // RemakeUniform skipped then is built now.
        if (loadedTeam != null && loadedTeam == team)
            RemakeUniform();
    }

    public Team Team
    {
        get { return team; }
        set
        {
            if (team != value)
            {
                team = value;
                LoadTeamResources();
            }
        }
    }

    public string Name
    {
        get { return nameOnUniform; }
        set
        {
            if (nameOnUniform != value)
            {
                nameOnUniform = value;
                RemakeUniform();
            }
        }
    }

    public string Number
    {
        get { return number; }
        set
        {
            if (number != value)
            {
                number = value;
                RemakeUniform();
            }
        }
    }

    public int SkinColor
    {
        get { return skinColor; }
        set
        {
            if (skinColor != value)
            {
                skinColor = value;
                RemakeUniform();
            }
        }
    }

    private void LoadTeamResources()
    {
        // A load already running is not interrupted; its callback starts a new load if the wanted
        // team or away flag changed in the meantime.
        if (loadingTeam != null || team == null)
            return;

        if (loadedTeam != team || loadedAway != away)
        {
            loadingTeam = team;
            loadingAway = away;
            // Away selects the road uniform scene, otherwise the home one. The callback may run
            // after this object is destroyed, hence the this check.
            PrefabLoader.Load(away ? team.RoadUniformSceneName : team.HomeUniformSceneName, (go) =>
            {
                if (!this)
                    return;

                go = go == null ? null : Instantiate(go);
                var uniformResourceScript = go == null ? null : go.GetComponent<UniformResourceScript>();
                if (uniformResourceScript != null)
                {
                    // The previous team's resource object is destroyed before the new one replaces
                    // it.
                    if (loadedTeamResourceObject)
                    {
                        Destroy(loadedTeamResourceObject);
                        Resources.UnloadUnusedAssets(); //Required to get rid of the previous team's uniform image and other assets. 
                    }
                    loadedTeamResourceObject = go;
                    loadedTeam = loadingTeam;
                    loadedAway = loadingAway;

                    // The result is applied only if it still matches the wanted team and side;
                    // otherwise the retry below loads the right one.
                    if (loadedTeam == team && loadedAway == away)
                    {
                        UniformLoader.UniformResources = uniformResourceScript;
                        RemakeUniform();
                    }
                }
                else
                {
                    Destroy(go);
                    // A failed load for the current request sets away back to false, so a missing
                    // road uniform falls back to home.
                    if (loadingAway == away && loadingTeam == team)
                        away = false;
                }

                // If the wanted team or away flag no longer matches, the guard is cleared and
                // loading starts again; otherwise the guard is just cleared.
                if (loadingTeam != team || loadedAway != away)
                {
                    loadingTeam = null;
                    LoadTeamResources();
                }
                else
                {
                    loadingTeam = null;
                }
            }, true);
        }
    }

    public bool Away
    {
        get
        {
            return away;
        }

        set
        {
            if(away != value)
            {
                away = value;
                LoadTeamResources();
            }            
        }
    }

    private void RemakeUniform()
    {
        // Skipped until the current team's resources are loaded and Start has made the render
        // texture; both of those paths call back here when ready.
        if (loadedTeam != team || loadedTeam == null || PlayerRenderCamera.targetTexture == null)
            return;

        UniformLoader.Name = nameOnUniform;
        UniformLoader.Number = number;
        UniformLoader.SkinColor = skinColor;
        PlayerRenderer.SetActive(true);
        PlayerDisplayer.SetActive(true);
        UniformLoader.LoadUniform();
    }

    public void ShowFace()
    {
        var scrollController = GetComponent<ScrollController>();
        // Turns to the front only when the model is in the middle half of the rotation, that is,
        // roughly facing away; with 4 pages, only positions strictly between page 1 and page 3.
        if (scrollController.CurrentPageX > TotalPages * 0.25f && scrollController.CurrentPageX < TotalPages * 0.75f)
        {
            scrollController.SetTargetPageX(0, true);
        }
    }

    public void ShowBack()
    {
        var scrollController = GetComponent<ScrollController>();
        // Half of the pages is half a turn, which puts the back toward the camera.
        scrollController.SetTargetPageX((int)(TotalPages / 2.0f), true);
    }
}
