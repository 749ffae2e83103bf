// Stand-in for the damage direction indicator: remembers the object the damage came from and where it was.
using UnityEngine;

public static class bl_IndicatorUtils
{
    public static GameObject lastSource;
    public static Vector3 lastPosition;
    public static int count;

    public static void SetIndicator(GameObject source)
    {
        lastSource = source;
        lastPosition = source.transform.position;
        count++;
    }
}
