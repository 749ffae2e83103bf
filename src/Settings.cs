using UnityEngine;

public class Settings : MonoBehaviour {
    public static string VERSION = "1.7.0";
}
