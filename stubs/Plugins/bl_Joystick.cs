// Stand-in for the on-screen joystick: the start sets Horizontal and Vertical (-1..1) from its input.
using UnityEngine;

public class bl_Joystick : MonoBehaviour
{
    public float Horizontal;
    public float Vertical;

    // The stick is in use while it is pushed off centre.
    public bool active { get { return Horizontal != 0 || Vertical != 0; } }
}
