// Stand-ins for the analytics services' SDKs, Amplitude and KHD's FlurryAnalytics: they send
// nothing anywhere and print each event they are given.
using System;
using System.Collections.Generic;
using System.Linq;

public class Amplitude
{
    static readonly Amplitude instance = new Amplitude();

    public bool logging;

    public static Amplitude Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// The key is only printed here, whereas Amplitude's SDK starts its session with it.
    /// </summary>
    public void init(string apiKey)
    {
        if (logging) Console.WriteLine("[Amplitude] init " + apiKey);
    }

    public void logEvent(string eventName, IDictionary<string, object> eventProperties)
    {
        if (logging) Console.WriteLine("[Amplitude] " + eventName + " " + string.Join(", ", eventProperties.Select(p => p.Key + "=" + p.Value)));
    }
}

namespace KHD
{
    public class FlurryAnalytics
    {
        static readonly FlurryAnalytics instance = new FlurryAnalytics();

        public static FlurryAnalytics Instance
        {
            get { return instance; }
        }

        public void LogEventWithParameters(string eventName, Dictionary<string, string> parameters)
        {
            Console.WriteLine("[Flurry] " + eventName + " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)));
        }
    }
}
