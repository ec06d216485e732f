/*
 * Sends analytics events to both Amplitude and Flurry, adding the same common fields to each.
 * Awake initialises Amplitude with the inspector key only on the surviving instance, because a
 * duplicate returns before that point.
 */
using System;
using KHD;
using UnityEngine;

public class TelemetryController : MonoBehaviour
{
    public static TelemetryController instance;
    public string AmplitudeAPIKey;

    void Awake()
    {
        if(instance == null)
        {
            DontDestroyOnLoad(this);
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this);
            return;
        }

        Amplitude amplitude = Amplitude.Instance;
        amplitude.logging = true;

        amplitude.init(AmplitudeAPIKey);
    }

    public void LogEvent(string name, TelemetryParameters parameters = null)
    {
        // The extra fields are added to the caller's own object when one is passed.
        if(parameters == null) parameters = new TelemetryParameters();

        Amplitude.Instance.logging = true;
        parameters.Add("first_party", "GooglePlay");
        parameters.Add("is_trial", false);

        DateTime localTime = DateTime.Now;
        DateTime globalTime = DateTime.UtcNow;

        // The offset from UTC, in minutes. The two clock reads are taken a moment apart, so a
        // result of 329.9999 rounds up to 330 for UTC+5:30.
        parameters.Add("timezone_client", (int)Math.Ceiling((localTime - globalTime).TotalMinutes));

        // Flurry
		FlurryAnalytics.Instance.LogEventWithParameters(name, parameters.ToDictionary());
        Amplitude.Instance.logEvent(name, parameters.ToIDictionary());
    }
}
