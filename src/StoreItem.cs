/*
 * Base store entry holding price, type, ownership and unlock data. Its name field hides Unity's
 * object name. Start collects subItems only from StoreItem components on the first child.
 */
using UnityEngine;

public class StoreItem : MonoBehaviour
{
	public bool available = true;
	public string name;
	public int cost;
	public string type;
	public bool owned;
	public StoreItem[] subItems;
	public StoreItem parent;
	public bool limited = false;
	public bool caseItem = false;
	public bool isNew = false;
	public bool levelUnlockable;
	public int levelUnlocked = 1;
	public string desc;

	public StoreItem()
	{
	}
	protected virtual void Start()
	{
		if (transform.childCount > 0)
		{
			subItems = transform.GetChild(0).GetComponents<StoreItem>();
		}
	}

	private void Update()
	{
	}
}
