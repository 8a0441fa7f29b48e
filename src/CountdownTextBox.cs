/*
 * Shows a live countdown to a timestamp in a TextBox on the same object, redrawing only when the
 * whole-second count changes. The timestamp comes from TimestampFetcher, which falls back to
 * reading the public Timestamp field, so assigning either one drives the display.
 */
using UnityEngine;
using System;
using Rebar.Ui;

public class CountdownTextBox : MonoBehaviour {

    public long Timestamp;
    private Func<long> timestampFetcher;
    public Func<long> TimestampFetcher
    {
        get { return timestampFetcher; }
        set
        {
            // Assigning null installs a fetcher that reads Timestamp on every call, so later
            // changes to the field still show.
            if (value == null)
            {
                value = () => { return Timestamp; };
            }
            timestampFetcher = value;
        }
    }
    public bool ServerTimeOptional;
    public bool HideWhenTimeUp;
    public string Format = "{0}";

    private TextBox TextBox;

    private long lastSeconds;

    private void Start()
    {
        if (TimestampFetcher == null)
        {
            TimestampFetcher = () => { return Timestamp; };
        }
        TextBox = GetComponent<TextBox>();

        long timestamp = TimestampFetcher();
        long seconds = StringFormatting.SecondsUntilTimestamp(timestamp);
        UpdateText(seconds, timestamp);
    }

    private void Update()
    {
        long timestamp = TimestampFetcher();
        long seconds = StringFormatting.SecondsUntilTimestamp(timestamp);
        // Polls every frame, but reformats only when the second count differs from the last one
        // drawn.
        if (seconds != lastSeconds)
        {
            UpdateText(seconds, timestamp);
        }
    }

    private void UpdateText(long seconds, long timestamp)
    {
        lastSeconds = seconds;

        // With HideWhenTimeUp, string.Empty is passed as the fallback. An empty or null result
        // clears the text; any other result is placed into Format, which by default shows it
        // unchanged.
        string formatted = StringFormatting.FormatCountdown(timestamp, !ServerTimeOptional, HideWhenTimeUp ? string.Empty : null);
        Debug.Log(timestamp);
        if (string.IsNullOrEmpty(formatted))
        {
            TextBox.Text = string.Empty;
        } else {
            TextBox.Text = string.Format(Format, formatted);
        }
    }
}
