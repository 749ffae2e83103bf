/*
 * Holds a named skin's texture that WeaponControl.applySkin matches by name.
 */
using UnityEngine;

public class WeaponSkin : MonoBehaviour
{
	public string name;
	public Texture texture;
	public Texture[] textures;
}
