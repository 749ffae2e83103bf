/*
 * Store entry with weapon stats; Awake and Start, after base Start, copy the GameObject's name
 * into name.
 */
using UnityEngine;

public class StoreWeapon : StoreItem
{
	public float damage;
	public float accuracy;
	public float fireRate;
	public float range;

	public StoreWeapon()
	{
	}
	private void Awake()
	{
		name = transform.name;
	}

	protected override void Start()
	{
		base.Start();
		name = transform.name;
	}

	private void Update()
	{
	}
}
