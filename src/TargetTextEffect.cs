/*
 * Floating text that follows a world-space origin on screen, with its scale set by camera
 * distance, and that can count a number up. Each frame, Update maps the camera distance to a 0 to
 * 1 factor, places the parent at the screen point just above the origin and scales it from 0.5 to
 * 2. Once PlayCountUpAnimation sets a format, Update also moves the shown number from initial to
 * final between 0.25 and 0.75 seconds. The Text setter copies its value into every TextBox, and
 * EffectFinished destroys the parent.
 */
using UnityEngine;
using Rebar.Ui;

public class TargetTextEffect : TargetEffect
{
    private const float MaxScale = 2f;
    private const float MinScale = 0.5f;
    
    /// <summary>
    /// Nearer means larger: full scale at a distance of 1 or less, minimum scale at 10 or more.
    /// </summary>
    private const float MaxScaleDistance = 1f;
    private const float MinScaleDistance = 10f;
    
    private const float StartCountingTime = 0.25f;
    private const float FinishCountingTime = 0.75f;
    
    public ParticleSystem System;
    public TextBox[] TextBoxes;

    private string text;
    public string Text
    {
        get { return text; }
        set {
            text = value;
            foreach(TextBox box in TextBoxes) {
                box.Text = text;
            }
        }
    }

    private string format;
    private int initial;
    private int final;
    private int lastValue;
    private float time;

    private void SetCountingValue(int value)
    {
        // The text is reformatted only when the value changes, not every frame.
        if(value != lastValue)
        {
            lastValue = value;
            Text = string.Format(format, value);
        }
    }
    
    public void PlayCountUpAnimation(string format, int initial, int final)
    {
        this.format = format;
        this.initial = initial;
        this.final = final;
        // Setting lastValue to a different value makes the next call write the initial text.
        lastValue = initial + 1;
        SetCountingValue(initial);
    }

    public void StartParticles()
    {
        if(System != null)
        {
            System.Clear();
            System.Play();
        }
    }

    public void EffectFinished()
    {
        Destroy(transform.parent.gameObject);
    }
    
    public void Update()
    {
        float distance = (GameCamera.transform.position-Origin).sqrMagnitude;
        // Both bounds are squared to match the squared distance. For example, a distance of 5.5
        // gives 30.25, a factor of (30.25-100)/(1-100) ≈ 0.70, a scale of about 1.56 and a raise
        // of about 0.30.
        float scaleInterpolate = Mathf.InverseLerp(MinScaleDistance*MinScaleDistance, MaxScaleDistance*MaxScaleDistance, distance);
        scaleInterpolate = Mathf.Clamp01(scaleInterpolate);
        // Distant text is raised by up to one extra unit above the projected origin.
        transform.parent.position = WorldToScreen(Origin + new Vector3(0f, .8f, 0f)) + Vector3.up * Mathf.Lerp(1f, 0f , scaleInterpolate);
        float scale = Mathf.Lerp(MinScale, MaxScale, scaleInterpolate);
        transform.parent.localScale = new Vector3(scale, scale, 1f);
        if(format != null)
        {
            // Time accumulates only after a format is set, so the count is timed from the first
            // frame after PlayCountUpAnimation.
            time += Time.deltaTime;
            // For example, with 0 to 100 at time 0.5, the factor is 0.5, so 50 is shown; before
            // 0.25 the initial value holds, and after 0.75 the final value holds.
            SetCountingValue(Mathf.RoundToInt(Mathf.Lerp(initial, final, Mathf.InverseLerp(StartCountingTime, FinishCountingTime, time))));
        }
    }
}
