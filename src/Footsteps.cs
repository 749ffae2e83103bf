using UnityEngine;

/// <summary>
/// Marks a player that has footstep sounds; TouchControl looks it up.
/// </summary>
public class Footsteps : MonoBehaviour
{
}
