// Stand-in for the AdColony video ads plugin. No video is available here unless a test sets videoAvailable;
// videos shown are remembered.
using System.Collections.Generic;

public static class AdColony
{
    public delegate void AdAvailabilityChangeDelegate(bool available, string zoneId);

    public static AdAvailabilityChangeDelegate OnAdAvailabilityChange;
    public static bool videoAvailable = false;
    public static List<string> shownVideos = new List<string>();

    public static bool IsVideoAvailable(string zoneId) { return videoAvailable; }
    public static bool IsV4VCAvailable(string zoneId) { return videoAvailable; }
    public static string StatusForZone(string zoneId) { return videoAvailable ? "active" : "no fill"; }

    public static bool ShowVideoAd(string zoneId)
    {
        if (!videoAvailable)
            return false;
        shownVideos.Add(zoneId);
        return true;
    }
}
