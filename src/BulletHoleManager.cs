using UnityEngine;

/// <summary>
/// Bullet hole pool: each hit moves the next child of this object to the hit point.
/// </summary>
public class BulletHoleManager : MonoBehaviour
{
	public static BulletHoleManager instance;
	private int next;

	void Awake()
	{
		instance = this;
	}

	public void handle(Vector3 position, Quaternion rotation)
	{
		Transform hole = transform.GetChild(next);
		hole.position = position;
		hole.rotation = rotation;
		hole.gameObject.SetActive(true);
		next = (next + 1) % transform.childCount;
	}
}
