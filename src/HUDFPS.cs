using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the frames per second, averaged over each half second, in its Text.
/// </summary>
public class HUDFPS : MonoBehaviour
{
	public Text text;
	public float interval = 0.5f;
	private float elapsed;
	private int frames;

	void Update()
	{
		elapsed += Time.deltaTime;
		frames++;
		if (elapsed >= interval)
		{
			text.text = (frames / elapsed).ToString("F1") + " FPS";
			elapsed = 0f;
			frames = 0;
		}
	}
}
