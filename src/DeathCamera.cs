using UnityEngine;

/// <summary>
/// The camera shown while dead (on "DeathCamera"); it keeps looking at the killer.
/// </summary>
public class DeathCamera : MonoBehaviour
{
	public Transform target;

	void Update()
	{
		if (target)
		{
			transform.LookAt(target);
		}
	}
}
