/*
 * Static helpers for other code: invariant-culture string forms of vectors and rotations, a team
 * lookup from Photon player properties, colour conversions, and raycasts that return the nearest
 * hit that qualifies. The single instance, set in Start, holds the message box. A message
 * scheduled before that instance exists is shown once Start runs processMessage.
 */
using System.Globalization;
using System.Security.Cryptography;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class Util : MonoBehaviour {
    public GameObject messageBox;
	public static Util instance;

    public static string nextMessage = string.Empty;

	private static string fullClassName = "com.example.MiscPlugin.MiscPlugin";
	private static string mainActivityClassName = "com.unity3d.player.UnityPlayerNativeActivity"; 

	// Use this for initialization
	void Start () {
        Util.instance = this;
        processMessage();
	}

	public static Vector3 deserializeVector3(string data)
	{
		string[] parts = data.Split(",".ToCharArray());
		// Expects at least three comma-separated parts in invariant format; fewer parts throw
		// IndexOutOfRangeException and bad numbers throw FormatException.
		Vector3 deserialized = new Vector3(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
		return deserialized;
	}

	public static string serializeVector3(Vector3 pos)
	{
        // F2 rounds to two decimals with a dot separator on every locale, e.g. (1.234, -5, 0.5)
        // becomes 1.23,-5.00,0.50, which deserializeVector3 reads back.
        return  pos.x.ToString("F2", CultureInfo.InvariantCulture) + "," + pos.y.ToString("F2", CultureInfo.InvariantCulture) + "," + pos.z.ToString("F2", CultureInfo.InvariantCulture);
	}

	public static Quaternion deserializeQuaternion(string data)
	{
		string[] parts = data.Split(",".ToCharArray());
		Quaternion deserialized = new Quaternion(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture), float.Parse(parts[3], CultureInfo.InvariantCulture));
		return deserialized;
	}

	public static string serializeQuaternion(Quaternion pos)
	{
		// Each component is rounded on its own and the result is not renormalised, so a rotation
		// read back can differ slightly.
		return pos.x.ToString("F2", CultureInfo.InvariantCulture) + "," + pos.y.ToString("F2", CultureInfo.InvariantCulture) + "," + pos.z.ToString("F2", CultureInfo.InvariantCulture) + "," + pos.w.ToString("F2", CultureInfo.InvariantCulture);
	}

    public static int getPlayerTeam(PhotonPlayer player)
    {
        object team = 0;
        // The cast only succeeds when the team is stored as a boxed int; players with no team
        // property get -1.
        if(player.customProperties.TryGetValue("team", out team))
        {
            return (int)team;
        }

        return -1;
    }

    public static void showMessage(string text)
    {
        // Requires Start to have run and the message box's second child to carry a Text component.
        instance.messageBox.SetActive(true);
        instance.messageBox.transform.GetChild(1).GetComponent<Text>().text = text;
    }

    public static void scheduleMessage(string text)
    {
        // Only one message waits at a time; a later call replaces an earlier one.
        nextMessage = text;
    }

    public static void processMessage()
    {
        if (!nextMessage.Equals(string.Empty))
        {
            showMessage(nextMessage);
            nextMessage = string.Empty;
        }
    }

    public static Text getText(string name)
    {
        return GameObject.Find(name).GetComponent<Text>();
    }

    public static TextMeshProUGUI getTextPro(string name)
    {
        return GameObject.Find(name).GetComponent<TextMeshProUGUI>();
    }

    public static Color32 convertHex(int HexVal)
    {
        // Reads the value as 0xRRGGBB with full alpha, e.g. 0x3366FF gives 51, 102, 255; bits
        // above the low 24 are dropped.
        byte R = (byte)((HexVal >> 16) & 0xFF);
        byte G = (byte)((HexVal >> 8) & 0xFF);
        byte B = (byte)((HexVal) & 0xFF);
        return new Color32(R, G, B, 255);
    }

    public static Color rgbToColor(float r, float g, float b)
    {
        // Scales 0-255 channels to Unity's 0-1 range, e.g. 255, 128, 0 becomes 1, about 0.502, 0.
        return new Color(r / 255f, g / 255f, b / 255f);
    }

    public static Color rgbToColor(float r, float g, float b, float a)
    {
        return new Color(r / 255f, g / 255f, b / 255f, a/255f);
    }

	public bool callMisc()
	{
		AndroidJavaClass jc = new AndroidJavaClass(fullClassName);
		if (jc != null)
		{
			return jc.Call<bool>("isSafe");
		}
        return true;
	}

    public static bool arrayContains(string[] array, string text)
    {
        for(int i = 0; i < array.Length; i++)
        {
            if (array[i].Equals(text))
                return true;
        }
        return false;
    }

    public static Transform FindClosestHitObject(Ray ray, out Vector3 hitPoint, int dist)
    {
        // RaycastAll returns hits in no set order, so the loop tracks the nearest one itself.
        RaycastHit[] hits = Physics.RaycastAll(ray);
        Transform closestHit = null;
        float distance = 0f;
        hitPoint = Vector3.zero;

        foreach (RaycastHit hit in hits)
        {
            // Hits whose root is the local player are skipped, so a ray cast from the player does
            // not stop on its own body.
            if (!hit.transform.root.Equals(GameManager.gameShell.localPlayer))
			{
				// A hit beyond dist or on layer 2, Unity's Ignore Raycast layer, is never chosen.
				// For example, with dist 10, hits at 12 and 4 give the one at 4. With no match the
				// result is null and hitPoint stays zero.
				if (closestHit == null || hit.distance < distance)
				{
					// we have hit something that is:
					// a) the first thing we have hit
					// b) closer than the last thing we hit
					if (hit.distance <= dist && hit.transform.gameObject.layer != 2)
					{

						closestHit = hit.transform;
						distance = hit.distance;
						hitPoint = hit.point;

					}

				}
			}
        }
        return closestHit;
    }

    /// <summary>
    /// Same nearest-hit search without skipping the local player, so this ray can return the
    /// player.
    /// </summary>
    public static Transform FindClosestHitObjectAI(Ray ray, out Vector3 hitPoint, int dist)
    {
        RaycastHit[] hits = Physics.RaycastAll(ray);
        Transform closestHit = null;
        float distance = 0f;
        hitPoint = Vector3.zero;

        foreach (RaycastHit hit in hits)
        {
            if (closestHit == null || hit.distance < distance)
            {
                // we have hit something that is:
                // a) the first thing we have hit
                // b) closer than the last thing we hit
                if (hit.distance <= dist && hit.transform.gameObject.layer != 2)
                {

                    closestHit = hit.transform;
                    distance = hit.distance;
                    hitPoint = hit.point;

                }
            }
        }
        return closestHit;
    }
}
