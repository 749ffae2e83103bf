using UnityEngine;

/// <summary>
/// Tracer pool: the Bullet components of this object's children, fired in turn.
/// </summary>
public class BulletController : MonoBehaviour
{
	private Bullet[] bullets;
	private int next;

	void Awake()
	{
		bullets = GetComponentsInChildren<Bullet>();
	}

	public void shoot(Vector3 start, Vector3 dest, Quaternion rotation)
	{
		bullets[next].startBullet(start, dest, rotation);
		next = (next + 1) % bullets.Length;
	}
}
