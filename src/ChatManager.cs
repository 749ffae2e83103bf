using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Chat and kill messages: addMessage adds a line to the "ChatText" Text, which keeps the last
/// maxLines lines.
/// </summary>
public class ChatManager : MonoBehaviour
{
	public static int maxLines = 6;

	public static void addMessage(string text)
	{
		GameObject chat = GameObject.Find("ChatText");
		if (chat == null)
		{
			return;
		}
		Text chatText = chat.GetComponent<Text>();
		List<string> lines = new List<string>((chatText.text ?? string.Empty).Split('\n'));
		lines.RemoveAll(string.IsNullOrEmpty);
		lines.Add(text);
		if (lines.Count > maxLines)
		{
			lines.RemoveRange(0, lines.Count - maxLines);
		}
		chatText.text = string.Join("\n", lines.ToArray());
	}
}
