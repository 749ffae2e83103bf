using UnityEngine;

/// <summary>
/// The crosshair spread (on "Scripts"). Each shot adds to factor, which eases back to the current
/// weapon's minimum every frame; obj, the crosshair image, is sized size + factor.
/// </summary>
public class Crosshair : MonoBehaviour
{
	public float factor;
	public GameObject obj;
	public float size = 40f;
	public float recovery = 4f;
	private float minimum;

	void Update()
	{
		factor = Mathf.Lerp(factor, minimum, Time.deltaTime * recovery);
		if (obj != null)
		{
			obj.GetComponent<RectTransform>().sizeDelta = new Vector2(size + factor, size + factor);
		}
	}

	public void add(float amount)
	{
		factor += amount;
	}

	public void setMinimum(float value)
	{
		minimum = value;
	}
}
