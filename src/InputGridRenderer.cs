/*
 * Draws a debug overlay of nine straight lines marking input regions around the goal, repositioned
 * every frame from the arena's goal geometry and the active input settings. Start caches the view
 * size and goal data. Update then either destroys all lines and disables itself, or creates them
 * on first use and places them. World points near the goal are projected through the game camera
 * to viewport space and then mapped into a centred space sized like the main camera's orthographic
 * view.
 */
using UnityEngine;

public class InputGridRenderer : MonoBehaviour
{
    public GameSceneController Controller;

    //Left and right forgiveness zones
    private LineRenderer leftForgivenessStartLine;
    private LineRenderer rightForgivenessStartLine;
    private LineRenderer leftForgivenessEndLine;
    private LineRenderer rightForgivenessEndLine;

    //goal lines
    private LineRenderer leftGoalLine;
    private LineRenderer rightGoalLine;

    //puck dead zones
    private LineRenderer hitGoalLineLine;
    private LineRenderer hitPostLine;
    private LineRenderer onIceLine;

    /// <summary>
    /// Full vertical and horizontal extent of the main camera's orthographic view, fixed once in
    /// Start; for example, orthographicSize 5 on a 1920x1080 screen gives 10 by about 17.78.
    /// </summary>
    private float DesignHeight;
    private float ScreenWidth;
    private Vector2 GoalSize;
    private Vector3 GoalLocation;
    private Camera Camera;

    public void Start()
    {
        DesignHeight = Camera.main.orthographicSize * 2f;
        Camera = Controller.GameCamera.GetComponent<Camera>();
        GoalSize = Controller.ArenaConstants.GoalSize;
        GoalLocation = Controller.ArenaConstants.GoalLocation;
        ScreenWidth = DesignHeight * Screen.width / Screen.height;
    }

    public void Update()
    {
        // When the grid is switched off, every line object is destroyed and the component disables
        // itself, so Update stops running until something enables it again.
        if (!GameplayConfigurationConstants.Instance.ShowInputGrid)
        {
            DestroyGameObjectAndClear(ref leftGoalLine);
            DestroyGameObjectAndClear(ref rightGoalLine);

            DestroyGameObjectAndClear(ref leftForgivenessStartLine);
            DestroyGameObjectAndClear(ref rightForgivenessStartLine);
            DestroyGameObjectAndClear(ref leftForgivenessEndLine);
            DestroyGameObjectAndClear(ref rightForgivenessEndLine);

            DestroyGameObjectAndClear(ref hitGoalLineLine);
            DestroyGameObjectAndClear(ref hitPostLine);
            DestroyGameObjectAndClear(ref onIceLine);

            enabled = false;
            return;
        }

        // All nine renderers are created and destroyed together, so leftGoalLine alone serves as
        // the test for whether they exist.
        if (leftGoalLine == null)
        {
            CreateRenderers();
        }

        GameplayConfigurationConstants.InputBounds inputBounds = GameplayConfigurationConstants.Instance.ActiveInputSettings;

        Vector2 AdjustedGoalSize = GoalSize * inputBounds.ExpandGoalFactor;

        // The first projected pair is offset along world z by plus or minus ForgivenessZoneStart
        // times the expanded goal width; the second pair uses plus or minus 0.5, the expanded
        // goal's edges.
        float ForgivenessZoneStart = GameplayConfigurationConstants.Instance.ForgivenessZoneStart;

        //goal lines
        Vector3 lli = ViewportToDesignCoordinates(Camera.WorldToViewportPoint(new Vector3(GoalLocation.x, GoalLocation.y, GoalLocation.z + AdjustedGoalSize.x * -ForgivenessZoneStart)));
        Vector3 rli = ViewportToDesignCoordinates(Camera.WorldToViewportPoint(new Vector3(GoalLocation.x, GoalLocation.y, GoalLocation.z + AdjustedGoalSize.x * ForgivenessZoneStart)));

        Vector3 lri = ViewportToDesignCoordinates(Camera.WorldToViewportPoint(new Vector3(GoalLocation.x, GoalLocation.y, GoalLocation.z + AdjustedGoalSize.x * -0.5f)));
        Vector3 rri = ViewportToDesignCoordinates(Camera.WorldToViewportPoint(new Vector3(GoalLocation.x, GoalLocation.y, GoalLocation.z + AdjustedGoalSize.x * 0.5f)));

        //hitting posts and goal lines
        Vector3 viewportWorldGoalLocation = Camera.WorldToViewportPoint(new Vector3(GoalLocation.x, GoalLocation.y, GoalLocation.z));
        Vector3 lp = ViewportToDesignCoordinates(viewportWorldGoalLocation);

        // Post and ice heights are offsets in viewport units, added to or subtracted from the
        // goal's projected y before conversion.
        Vector3 loc = ViewportToDesignCoordinates(new Vector3(viewportWorldGoalLocation.x, viewportWorldGoalLocation.y + inputBounds.ScreenYToHitTopPost));
        Vector3 lc = ViewportToDesignCoordinates(new Vector3(viewportWorldGoalLocation.x, viewportWorldGoalLocation.y - inputBounds.ScreenYToHitOnIce));


        float designBottom = DesignHeight * -0.5f;
        float designTop = DesignHeight * 0.5f;

        float designLeft = ScreenWidth * -0.5f;
        float designRight = ScreenWidth * 0.5f;

        //goal lines
        float leftGoalLineStart = lli.x;
        float rightGoalLineStart = rli.x;

        //forgiveness zone
        float leftGoalLineEnd = leftGoalLineStart - (inputBounds.ForgivenessZone * DesignHeight);
        // ForgivenessZone is a fraction of DesignHeight but is applied horizontally, pushing each
        // boundary outward from the goal: with ForgivenessZone 0.05 and DesignHeight 10, the lines
        // move 0.5 units out.
        float rightGoalLineEnd = rightGoalLineStart + (inputBounds.ForgivenessZone * DesignHeight);
        float leftStart = lri.x - (inputBounds.ForgivenessZone * DesignHeight);
        float rightStart = rri.x + (inputBounds.ForgivenessZone * DesignHeight);

        //Left forgiveness zone start line
        leftGoalLine.SetPosition(0, new Vector3(leftStart, designBottom));
        leftGoalLine.SetPosition(1, new Vector3(leftStart, designTop));

        //Right forgiveness zone start line
        rightGoalLine.SetPosition(0, new Vector3(rightStart, designBottom));
        rightGoalLine.SetPosition(1, new Vector3(rightStart, designTop));

        //Left goal line
        leftForgivenessStartLine.SetPosition(0, new Vector3(leftGoalLineStart, designBottom));
        leftForgivenessStartLine.SetPosition(1, new Vector3(leftGoalLineStart, designTop));

        //Right goal line
        rightForgivenessStartLine.SetPosition(0, new Vector3(rightGoalLineStart, designBottom));
        rightForgivenessStartLine.SetPosition(1, new Vector3(rightGoalLineStart, designTop));

        //Left goal line forgibness
        leftForgivenessEndLine.SetPosition(0, new Vector3(leftGoalLineEnd, designBottom));
        leftForgivenessEndLine.SetPosition(1, new Vector3(leftGoalLineEnd, designTop));

        //Right goal line forgiveness
        rightForgivenessEndLine.SetPosition(0, new Vector3(rightGoalLineEnd, designBottom));
        rightForgivenessEndLine.SetPosition(1, new Vector3(rightGoalLineEnd, designTop));

        // The three horizontal lines run from designLeft to designRight at the converted heights
        // of the goal centre, the post offset and the ice offset.
        float y = lp.y;
        hitGoalLineLine.SetPosition(0, new Vector3(designLeft, y));
        hitGoalLineLine.SetPosition(1, new Vector3(designRight, y));

        y = loc.y;
        hitPostLine.SetPosition(0, new Vector3(designLeft, y));
        hitPostLine.SetPosition(1, new Vector3(designRight, y));

        y = lc.y;
        onIceLine.SetPosition(0, new Vector3(designLeft, y));
        onIceLine.SetPosition(1, new Vector3(designRight, y));
    }

    /// <summary>
    /// Moves the viewport origin from the lower-left corner to the centre and scales by the design
    /// size; viewport x 0.75 with ScreenWidth 17.78 becomes 4.44. z passes through unchanged.
    /// </summary>
    private Vector3 ViewportToDesignCoordinates(Vector3 p)
    {
        p.x = (p.x - 0.5f) * ScreenWidth;
        p.y = (p.y - 0.5f) * DesignHeight;

        return p;
    }

    /// <summary>
    /// Takes the field by reference so that the field itself is nulled, which lets the leftGoalLine
    /// check in Update create the lines again later.
    /// </summary>
    private void DestroyGameObjectAndClear(ref LineRenderer lineRenderer)
    {
        if (lineRenderer != null)
        {
            GameObject.Destroy(lineRenderer.gameObject);
            lineRenderer = null;
        }
    }

    private void CreateRenderers()
    {
        leftGoalLine = CreateRenderer();
        rightGoalLine = CreateRenderer();

        leftForgivenessStartLine = CreateRenderer();
        rightForgivenessStartLine = CreateRenderer();

        leftForgivenessEndLine = CreateRenderer();
        rightForgivenessEndLine = CreateRenderer();

        hitGoalLineLine = CreateRenderer();
        hitPostLine = CreateRenderer();
        onIceLine = CreateRenderer();
    }

    private LineRenderer CreateRenderer()
    {
        // A new LineRenderer holds two positions by default, matching the two SetPosition calls
        // per line in Update; width and layer are set only here.
        GameObject g = new GameObject("Input Grid Line", typeof(LineRenderer));
        LineRenderer r = g.GetComponent<LineRenderer>();
        r.SetWidth(.03f, .03f);
        r.gameObject.layer = LayerMask.NameToLayer("UI");
        return r;
    }
}
