/*
 * Store entry for a coin or XP booster; Awake copies the GameObject's name into name.
 */
using UnityEngine;

public class StoreBooster : StoreItem
{
	public float realCost;
	public enum BoosterType
	{
		Coin,
		XP
	}
	public BoosterType boosterType;
	public int value;
	public Sprite icon;
	public string extra;

	public StoreBooster()
	{
	}
	private void Awake()
	{
		name = transform.name;
	}

	private void Update()
	{
	}
}
