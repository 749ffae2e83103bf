using UnityEngine;

public class Settings : MonoBehaviour {
    /// <summary>
    /// Static and not readonly, so any code can reassign it at runtime.
    /// </summary>
    public static string VERSION = "1.7.0";
    // Address of the social server; the start points it at the stand-in on loopback.
    public static string SOCIAL_URL = "http://203.0.113.25/pixelstrike3d/social/";
}
